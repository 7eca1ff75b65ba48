/*
 * Keeps outgoing items in a fixed-size ring keyed by a rising ulong ID, so each one can be looked
 * up by ID between headID and maxID. Add writes to slot (id - initialID) mod size, replacing any
 * existing item, and raises maxID. Add does no range check, so GapIsFull is the way to see whether
 * new IDs would land on slots still in use. Peek, Contains and GetMinObject read slots without
 * taking the lock.
 */
using ESBasic;

namespace ESFramework.Engine.Udp.EnhancedP2P
{
    /// <summary>
    /// 发送环形缓存队列
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class SendingCircleBuffer<T> where T:class
    {
        public SendingCircleBuffer(int size, ulong initialID) 
        {
            this.array = new T[size];
            this.initialIncreasingID = initialID;
            this.headID = initialID;       
            this.headIndex = 0;          
        }

        /// <summary>
        /// 如果建立了新的会话，这个BUFFER就要清空，然会呼叫这个事件
        /// </summary>
        public event CbGeneric SessionResetted = null;

        private T[] array;
        private object locker = new object();
        private int headIndex = 0;

        /// <summary>
        /// 初始ID
        /// </summary>
        private ulong initialIncreasingID = 0;  

        /// <summary>
        /// BUFFER里最小的ID
        /// </summary>
        private ulong headID = 0;

        /// <summary>
        /// Buffer里最大的ID
        /// </summary>
        private ulong maxID = 0;

        /// <summary>
        /// headID
        /// </summary>
        public ulong HeadID
        {
            get { return this.headID; }
        }

        /// <summary>
        /// 当前的最大ID
        /// </summary>
        public ulong MaxID
        {
            get { return this.maxID; }
        }

        /// <summary>
        /// 缺口headID--MaxID已经很大了，再加入newCount个后，就可能导致覆盖
        /// </summary>
        public bool GapIsFull(int newCount)
        {
            // Checks the span from head to max against the room left after newCount more items.
            // With size 16, headID 100, maxID 110 and newCount 5: 10 >= 16 - 1 - 5 = 10, so it
            // returns true.
            return (int)(this.maxID - this.headID) >= this.array.Length - 1 - newCount;
        }

        /// <summary>
        /// 容量
        /// </summary>
        public long Capacity
        {
            get { return this.array.Length; }
        }

        /// <summary>
        /// 当前已经存储的数量
        /// 这个O(n)复杂度的方法，真正实现IBuffer接口时，不能使用它
        /// </summary>
        public int Count
        {
            get 
            {
                int count = 0;
                // Walks only the IDs from headID to maxID. When maxID is still 0 and below headID,
                // the loop does not run and the count is 0.
                for (ulong id = this.headID; id <= this.maxID; id++)
                {
                    ulong index = (id - this.initialIncreasingID) % (ulong)this.array.Length;
                    if (this.array[index] != null) count++;
                }
                return count;
            }
        }             

        /// <summary>
        /// 添加
        /// 如果已经存在id,则旧对象会被丢弃，使用新对象替换掉
        /// </summary>
        /// <param name="id"></param>
        /// <param name="obj"></param>
        public void Add(ulong id, T obj)
        {
            lock (this.locker)
            {
                // The slot comes from the ID alone. An ID one full length away lands on the same
                // slot, and the item there is replaced.
                ulong index = (id - this.initialIncreasingID) % (ulong)this.array.Length; 

                this.array[index] = obj;

                if (id > this.maxID)
                {
                    this.maxID = id;
                }
            }
        }


        /// <summary>
        /// 调整HEAD以便head所在的位置不为null
        /// </summary>
        private void AdjustHead()
        {
            // Moves the head forward past empty slots. It stops at the first filled slot, or once
            // headID passes maxID, leaving the head one past the last ID.
            while (this.headID <= this.maxID && this.array[this.headIndex] == null)
            {
                this.headIndex = (this.headIndex + 1) % this.array.Length;
                this.headID++;
            }
        }

        /// <summary>
        /// 查看指定ID的对象，如果ID不在缓冲区内，则返回NULL
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>

        public T Peek(ulong id)
        {
            // IDs outside headID..maxID return null even if their slot still holds an item.
            if (id > this.maxID || id < this.headID) return null;

            ulong index = (id - this.initialIncreasingID) % (ulong)this.array.Length;
            return this.array[index];
        }

        /// <summary>
        /// 查看是否包含指定ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool Contains(ulong id)
        {
            if (id > this.maxID || id < this.headID) return false;

            ulong index = (id - this.initialIncreasingID) % (ulong)this.array.Length;
            // True only when the ID is within headID..maxID and its slot is filled.
            return this.array[index] != null;
        }

        /// <summary>
        /// 得到ID最小的那个元素
        /// </summary>
        /// <returns></returns>
        public T GetMinObject()
        {
            // Returns whatever the head slot holds, which is null when that slot is empty.
            return this.array[this.headIndex];
        }
    }
}
