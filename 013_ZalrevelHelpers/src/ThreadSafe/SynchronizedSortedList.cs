using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zalrevel.Helpers.ThreadSafe
{
    /// <summary>
    /// A sorted list that many threads may change and read at once: every access takes the same
    /// lock; Keys, Values and enumeration give snapshots in key order.
    /// </summary>
    public class SynchronizedSortedList<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        private readonly object _sync = new object();
        private readonly SortedList<TKey, TValue> _list = new SortedList<TKey, TValue>();

        public int Count { get { lock (_sync) return _list.Count; } }

        public IList<TKey> Keys { get { lock (_sync) return _list.Keys.ToList(); } }

        public IList<TValue> Values { get { lock (_sync) return _list.Values.ToList(); } }

        public void Add(TKey key, TValue value) { lock (_sync) _list.Add(key, value); }

        public bool Remove(TKey key) { lock (_sync) return _list.Remove(key); }

        public bool ContainsKey(TKey key) { lock (_sync) return _list.ContainsKey(key); }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            lock (_sync)
                return _list.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
