/*
 * Holds incoming items keyed by a rising ulong ID in a fixed-size ring, so items that arrive out
 * of order can be placed and later drained in ID order. Add puts an item in slot (id - initialID)
 * mod size. It drops IDs below the head and throws for IDs a full buffer length or more ahead.
 * PopHead takes the head slot and advances headID and headIndex together. The two vacancy scans
 * list empty IDs between the head and maxID. A private lock guards Add, PopHead and both scans.
 */
using System;
using System.Collections.Generic;

namespace ESFramework.Engine.Udp.EnhancedP2P
{
    /// <summary>
    /// 接收环形缓冲区
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class ReceivingCircleBuffer<T> where T : class
    {
        public ReceivingCircleBuffer(int size, ulong initialID) 
        {
            this.array = new T[size];
            this.initialIncreasingID = initialID;
            // Starting headIndex at 0 with headID at initialID makes the head slot equal (headID -
            // initialID) mod size. With size 8 and initialID 100, ID 100 maps to slot 0.
            this.headIndex = 0;
            this.headID = initialID;
        }

        private T[] array;
        private object locker = new object();
        private int headIndex = 0;

        /// <summary>
        /// 初始ID
        /// </summary>
        private ulong initialIncreasingID = 0;

        /// <summary>
        /// 我当前收到的
        /// </summary>
        private ulong headID = 0;  

        /// <summary>
        /// 对方当前最大的ID
        /// </summary>
        private ulong maxID = 0;

        /// <summary>
        /// 上一个被弹出的包ID
        /// </summary>
        private ulong lastPopID = 0;

        /// <summary>
        /// maxID starts at zero rather than at the initial ID and only rises in Add, so before the
        /// first Add it is below headID.
        /// </summary>
        public ulong MaxID
        {   
            get { return this.maxID; }
        }

        public long Capacity
        {
            get { return this.array.Length; }
        }

        public ulong HeadID
        {
            get { return this.headID; }
        }

        /// <summary>
        /// Scans every slot, so the cost grows with the buffer size, not with how many items are
        /// stored.
        /// </summary>
        public uint Count
        {
            get 
            {
                uint count = 0;
                for (int i = 0; i < this.array.Length; i++)
                {
                    if (this.array[i] != null) count++;
                }
                return count;
            }
        }

        /// <summary>
        /// 添加  注意如果id<head,直接丢弃
        /// </summary>
        /// <param name="id"></param>
        /// <param name="obj"></param>
        public void Add(ulong id, T obj)
        {
            lock (this.locker)
            {
                if (id < this.headID) return;
                // id >= headID here, so the subtraction cannot wrap. With size 8 and headID 100,
                // ID 107 is accepted and ID 108 throws, since 108 - 100 = 8.
                if (id - this.headID >= (ulong)this.array.Length)
                {
                    string message = string.Format(StringDecoder.Decode("agBpAGQAOgAgACIAewAwAH0AIgAgAGkAcwAgAG8AdQB0ACAAbwBmACAAdABoAGUAIAByAGUAYwBlAGkAdgBpAG4AZwAgAGIAdQBmAGYAZQByAC4AIABIAGUAYQBkACAAaQBkADoAIAB7ADEAfQAsACAAYgB1AGYAZgBlAHIAIABzAGkAegBlADoAewAyAH0A"), id, this.headID, this.array.Length);
                    throw new ArgumentOutOfRangeException(message);
                }
                // Slots are keyed from the initial ID, not from the head, so an ID keeps its slot
                // while the head moves. With size 8 and initialID 100, ID 109 goes to slot 1.
                ulong index = (id - this.initialIncreasingID) % (ulong)this.array.Length;
                this.array[index] = obj;

                if (id > this.maxID)
                {
                    this.maxID = id;
                }
            }
        }

        /// <summary>
        /// 弹出头部元素(先进先出)，弹出后,槽会置null,head向后移动一位
        /// </summary>
        /// <returns></returns>
        public T PopHead()
        {
            lock (this.locker)
            {
                // If the head slot is empty this returns null, yet the head still advances, so
                // that ID is passed over.
                T val = this.array[this.headIndex];
                this.array[this.headIndex] = null;
                this.lastPopID = this.headID;

                // headIndex and headID must advance together to keep the slot mapping used by Add
                // and Peek.
                this.headIndex = (this.headIndex + 1) % this.array.Length;
                this.headID++;

                return val;
            }
        }

        /// <summary>
        /// 查看头部元素, 不会置null, 头指针也不会移动
        /// </summary>
        /// <returns></returns>
        public T PeekHead()
        {
            return this.array[this.headIndex];
        }

        public T Peek(ulong id)
        {
            // Only IDs from headID through maxID are looked up, so stale slots outside that window
            // are not read.
            if (id > this.maxID || id < this.headID) return null;

            ulong index = (id - this.initialIncreasingID) % (ulong)this.array.Length;
            return this.array[index];
        }


        /// <summary>
        /// 得到ID列表里有哪些是空的, 排序由小到大, 从缓存区的head查起，找满足maxReturnCount的
        /// </summary>
        /// <param name="maxReturnCount">最大返回条数</param>
        /// <param name="theMinID">查找时的headID</param>
        /// <param name="theMaxID">查找时的maxID</param>
        /// <returns></returns>
        public List<ulong> GetVacancyIDs(int maxReturnCount, out ulong theMinID, out ulong theMaxID)
        {
            lock (this.locker)
            {
                theMinID = this.headID;
                theMaxID = this.maxID;

                List<ulong> ret = new List<ulong>();
                int i = this.headIndex;
                // The scan goes one ID past maxID, so the next expected ID is reported when its
                // slot is empty. For example, head 100 and maxID 102 with 100 to 102 filled gives
                // [103].
                for (ulong id = this.headID; id <= this.maxID + 1; id++)
                {
                    if (this.array[i] == null)
                    {
                        ret.Add(id);
                        if (ret.Count >= maxReturnCount) break;
                    }
                    i = (i + 1) % this.array.Length;
                }

                // An empty result is treated as an error and throws instead of returning an empty
                // list.
                if (ret.Count == 0)
                {
                    throw new Exception(StringDecoder.Decode("SQB0ACcAcwAgAGkAbQBwAG8AcwBzAGkAYgBsAGUAIAB0AGgAYQB0ACAAVgBhAGMAYQBuAGMAeQBJAEQAIABMAGkAcwB0ACAAaQBzACAAZQBtAHAAdAB5ACAAIQA="));
                }

                return ret;
            }           
        }

        /// <summary>
        /// 得到ID列表里有哪些是空的, 排序由大到小, 从缓存区的maxID查起，一直到head，找满足maxReturnCount的
        /// </summary>
        /// <param name="maxReturnCount">最大返回条数</param>
        /// <param name="theMinID">查找时的headID</param>
        /// <param name="theMaxID">查找时的maxID</param>
        /// <returns></returns>
        public List<ulong> GetDescendingVacancyIDs(int maxReturnCount, out ulong theMinID, out ulong theMaxID)
        {
            lock (this.locker)
            {
                theMinID = this.headID;
                theMaxID = this.maxID;

                List<ulong> ret = new List<ulong>();

                // If nothing has been added, maxID is still 0 and below the initial ID. The method
                // then returns an empty list before the slot arithmetic could wrap.
                if (maxID < this.initialIncreasingID)
                {
                    return ret;
                }

                int i = (int)((maxID - this.initialIncreasingID) % (ulong)this.array.Length);
                //从最大id向小了扫描
                for (ulong id = this.maxID; id >= this.headID && id <= this.maxID; id--)
                {
                    if (this.array[i] == null)
                    {
                        ret.Add(id);
                        if (ret.Count >= maxReturnCount) break;
                    }
                    // Adding the length before the remainder keeps the index non-negative when
                    // stepping back from slot 0.
                    i = (i - 1 + this.array.Length) % this.array.Length;
                }


                return ret;
            }
        }

    }
}
