// Stand-in for the outside ESBasic library: a thread-safe keyed store of objects.
using System.Collections;
using System.Collections.Generic;

namespace ESBasic.ObjectManagement.Managers
{
    public class ObjectManager<TKey, TValue> : IEnumerable<TValue>
    {
        private Dictionary<TKey, TValue> objects = new Dictionary<TKey, TValue>();

        public int Count
        {
            get { lock (this.objects) { return this.objects.Count; } }
        }

        public void Add(TKey key, TValue obj)
        {
            lock (this.objects) { this.objects[key] = obj; }
        }

        public void Remove(TKey key)
        {
            lock (this.objects) { this.objects.Remove(key); }
        }

        public bool ContainsKey(TKey key)
        {
            lock (this.objects) { return this.objects.ContainsKey(key); }
        }

        /// <summary>
        /// The object under key, or default(TValue) where there is none.
        /// </summary>
        public TValue SearchByKey(TKey key)
        {
            TValue obj;
            lock (this.objects) { this.objects.TryGetValue(key, out obj); }
            return obj;
        }

        /// <summary>
        /// Walks a copy, so the store may change while a caller walks it.
        /// </summary>
        public IEnumerator<TValue> GetEnumerator()
        {
            lock (this.objects) { return new List<TValue>(this.objects.Values).GetEnumerator(); }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
