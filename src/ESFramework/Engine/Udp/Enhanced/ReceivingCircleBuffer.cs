/*
 * Puts datagrams that arrive out of sequence back in order. Each item goes into a fixed array at a
 * slot set by its increasing ID, and the head (headIndex, headID) only moves forward through
 * PopHead. Add drops IDs behind the head and throws for IDs a whole array ahead, so no two live
 * IDs share a slot. GetMinVacancyID and GetVacancyIDs report the missing IDs from the head onward.
 */
using System;
using System.Collections.Generic;

namespace ESFramework.Engine.Udp.Enhanced
{
    class ReceivingCircleBuffer<T> where T : class
    {
        private T[] array = null;

        /// <summary>
        /// Moves in step with headID, so it always equals (headID - initialIncreasingID) %
        /// array.Length, the same slot Add and Peek compute for headID.
        /// </summary>
        private int headIndex = 0; //队首对应的数组下标
        private ulong initialIncreasingID = 0;//（第一个）数据包ID
        private ulong headID = 0;   //缓冲队列对首对应的自增ID
        /// <summary>
        /// Starts at 0, not at initialID, so Peek returns null for every ID until the first Add.
        /// </summary>
        private ulong maxID = 0;//当前收到的最大的自增ID

        private ulong lastPopID = 0;//上次Pop出的最后一个 自增ID


        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="size">缓冲大小</param>
        /// <param name="initialID">数据包ID(起始值)</param>
        public ReceivingCircleBuffer(int size, ulong initialID)
        {
            array = new T[size];

            this.initialIncreasingID = initialID;

            this.headIndex = 0;
            this.headID = initialID;
        }
        #endregion

        /// <summary>
        /// 获取当前接受到的最大ID
        /// </summary>
        public ulong MaxID
        {
            get
            {
                return this.maxID;
            }
        }

        /// <summary>
        /// 获取缓冲区允许的最大长度
        /// </summary>
        public long Capacity
        {
            get
            {
                return array.Length;
            }
        }


        /// <summary>
        /// 获取当前队首对应的ID
        /// </summary>
        public ulong HeadID
        {
            get
            {
                return this.headID;
            }
        }

        /// <summary>
        /// 缓冲区内的有效对象个数
        /// </summary>
        public uint Count
        {
            get
            {
                uint count = 0;
                // Scans the whole array on each call, so the cost grows with capacity, not with
                // the number of items.
                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i] != null)
                        count++;
                }
                return count;
            }
        }

        /// <summary>
        /// 向对应(ID)的位置添加一个对象 
        /// </summary>
        /// <param name="id"></param>
        /// <param name="obj"></param>
        public void Add(ulong id, T obj)
        {
            // IDs behind the head were already popped, so late duplicates are dropped quietly.
            if (id < this.headID)
            {
                //broken packet: some packets are broken and their ids are smaller than headIndex
                return;
            }
            // Example: size 8 and headID 100 accept IDs 100 to 107, and 108 throws, because its
            // slot would be the head's own.
            if (id - this.headID >= (ulong)array.Length)//id距离headID太远：序号为headID的包可能已经丢失
            {
                throw new ArgumentOutOfRangeException("Error id");
            }

            // Example: initialID 100 and size 8 put ID 105 in slot 5 and ID 109 in slot 1.
            ulong step = (id - this.initialIncreasingID) % (ulong)array.Length;
            array[step] = obj;

            if (id > this.maxID)
            {
                this.maxID = id;
            }
        }

        /// <summary>
        /// 弹出首元素
        /// </summary>
        /// <returns></returns>
        public T PopHead()
        {
            // Advances even when the head slot is empty. It then returns null and that ID is
            // skipped for good, since a later Add of it falls behind the head.
            T obj = array[this.headIndex];
            array[this.headIndex] = null;

            lastPopID = this.headID;
            this.headIndex = (this.headIndex + 1) % this.array.Length;
            this.headID++;

            return obj;
        }


        /// <summary>
        /// 查看当前首元素
        /// </summary>
        /// <returns></returns>
        public T PeekHead()
        {
            return Peek(this.headID);
        }

        /// <summary>
        /// 根据ID查找对应的元素。存在对输入ID的检查
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public T Peek(ulong id)
        {
            // IDs outside headID..maxID return null without touching the array.
            if (id > this.maxID || id < headID)
            {
                return null;
            }
            else
            {
                ulong step = (id - this.initialIncreasingID) % (ulong)array.Length;
                return array[step];
            }
        }

        #region 合法性判断

        public ulong GetMinVacancyID()
        {
            // Example: head 10 with 10 and 11 present and 12 missing returns 12. An empty head
            // slot returns headID at once.
            if (this.array[this.headIndex] == null)
                return this.headID;

            int curIndex = this.headIndex;
            ulong id = this.headID;
            // The distance bound stops the walk when every slot is filled; the result is then
            // headID plus capacity.
            while (this.array[curIndex] != null && id - this.headID < (ulong)this.array.Length)
            {
                curIndex = (curIndex + 1) % this.array.Length;
                id++;
            }
            return id;
        }


        /// <summary>
        /// Lists up to maxReturnCount missing IDs, from the head up to and including maxID + 1.
        /// </summary>
        public List<ulong> GetVacancyIDs(int maxReturnCount)
        {
            List<ulong> rsVacancyIDs = new List<ulong>();
            int curIndex = this.headIndex;
            ulong startID = this.headID;
            // Example: head 10, maxID 13, with 10, 12 and 13 present, yields 11 and 14.
            for (; startID <= this.maxID + 1; startID++)
            {
                if (array[curIndex] == null)
                {
                    rsVacancyIDs.Add(startID);//added vacancy ID
                    if (rsVacancyIDs.Count >= maxReturnCount)
                    {
                        return rsVacancyIDs;
                    }
                }
                curIndex = (curIndex + 1) % this.array.Length;
            }

            //新包连续过来，没有漏包时
            if (rsVacancyIDs.Count == 0)
            {
                // Reached only when no empty slot was found in the scan; the next expected ID is
                // still reported.
                rsVacancyIDs.Add(this.maxID + 1);
            }
            return rsVacancyIDs;
        }
        #endregion
    }
}
