/*
 * Keeps sent items until they are acknowledged, in a fixed array indexed by increasing ID, as the
 * receiving buffer does. Add stores an item at its ID's slot, and Remove clears an acknowledged
 * ID. AdjustHead then moves the head past every cleared slot, so the window headID..maxID only
 * shrinks from the front. GapIsFull reports when that window spans the whole array. Only Remove
 * and AdjustHead take the locker.
 */
using System.Collections.Generic;

namespace ESFramework.Engine.Udp.Enhanced
{
    class SendingCircleBuffer<T> where T : class
    {
        private T[] array = null;
        private int headIndex = 0; //队首对应的数组下标
        private ulong initialIncreasingID = 0;//（第一个）数据包ID
        private ulong headID = 0;   //缓冲队列对首对应的自增ID
        /// <summary>
        /// Starts at 0, not at initialID, so lookups return nothing until the first Add.
        /// </summary>
        private ulong maxID = 0;//当前收到的最大的自增ID

        private object locker = new object();

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="size">缓冲大小</param>
        /// <param name="initialID">数据包ID(起始值)</param>
        public SendingCircleBuffer(int size, ulong initialID)
        {
            array = new T[size];

            this.initialIncreasingID = initialID;
            this.headID = initialID;
            this.headIndex = 0;
        }

        public event ESBasic.CbGeneric SessionResetted;

        /// <summary>
        /// 获取当前缓冲队列中头包的ID
        /// </summary>
        public ulong HeadID
        {
            get
            {
                return this.headID;
            }
        }

        public ulong MaxID
        {
            get { return this.maxID; }
        }

        public bool GapIsFull
        {
            // Example: size 8, headID 100 and maxID 107 is full, because the next ID would reuse
            // the head's slot.
            get { return (int)(this.maxID - this.headID) == array.Length - 1; }
        }

        public long Capacity
        {
            get
            {
                return array.Length;
            }
        }

        /// <summary>
        /// 要发送缓冲区内数据包的个数
        /// </summary>
        public int Count
        {
            get
            {
                int count = 0;
                // Counts only non-null slots inside the window, since acknowledged items in the
                // middle have already been cleared.
                for (ulong j = this.headID; j <= this.maxID; j++)
                {
                    ulong step = (j - this.initialIncreasingID) % (ulong)array.Length;
                    if (array[step] != null)
                    {
                        count++;
                    }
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
            // There is no range check: an ID equal to headID + capacity lands on the head's slot
            // and overwrites it, so callers have to check GapIsFull first.
            ulong step = (id - this.initialIncreasingID) % (ulong)array.Length;
            array[step] = obj;

            if (id > this.maxID)
            {
                this.maxID = id;
            }
        }

        /// <summary>
        /// 向后搜索直到非信元素，更新headID。
        /// 通过移动headIndex ，当队列已经存满，并且没有其他包，尝试继续添加时有用。
        /// </summary>
        private void AdjustHead()
        {
            lock (this.locker)
            {
                // Stops at maxID + 1 once everything is acknowledged, which leaves headID one past
                // maxID.
                while (this.headID <= this.maxID && this.array[this.headIndex] == null)
                {
                    this.headIndex = (this.headIndex + 1) % this.array.Length;
                    this.headID++;
                }
            }
        }

        /// <summary>
        /// 移除已被确认的包，并调整队首。
        /// </summary>
        public void Remove(ulong id)
        {
            // Example: with 100 to 103 held, Remove(101) leaves the head at 100, and a later
            // Remove(100) moves it to 102.
            lock (this.locker)
            {
                // An ID outside the window or already cleared changes nothing except running the
                // head adjustment.
                if (this.Contains(id))
                {
                    this.array[(id - this.initialIncreasingID) % (ulong)this.array.Length] = null;
                }
                this.AdjustHead();
            }
        }

        /// <summary>
        /// 根据ID查找对应的元素。
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public T Peek(ulong id)
        {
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

        /// <summary>
        /// 指定id的包当前在缓冲队列中存在
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool Contains(ulong id)
        {
            if (id > this.maxID || id < headID)
            {
                return false;
            }
            else
            {
                ulong step = (id - this.initialIncreasingID) % (ulong)array.Length;
                return array[step] != null;
            }
        }

        /// <summary>
        /// 取得当前headID对应的元素
        /// </summary>
        /// <returns></returns>
        public T GetMinObject()
        {
            // Returns null when the head item was already removed.
            return array[this.headIndex];
        }

        public List<T> GetObjects()
        {
            List<T> list = new List<T>();
            int index = this.headIndex;
            // Returns the held items in ID order from the head, skipping acknowledged gaps.
            for (int j = 0; j <= (int)(this.maxID - this.headID); j++)
            {
                int curIndex = (index + j) % array.Length;
                if (array[curIndex] != null)
                {
                    list.Add(array[curIndex]);
                }
            }
            return list;
        }
    }
}
