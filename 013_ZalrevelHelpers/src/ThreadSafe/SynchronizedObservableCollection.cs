using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Zalrevel.Helpers.ThreadSafe
{
    /// <summary>
    /// A list that many threads may change and read at once: every access takes the same lock and
    /// enumeration runs over a snapshot. Changes raise CollectionChanged after the lock is released.
    /// </summary>
    public class SynchronizedObservableCollection<T> : IList<T>, IReadOnlyList<T>, INotifyCollectionChanged
    {
        /// <summary>
        /// Every member takes this one lock. Events are raised outside it, so a handler may read or
        /// change the collection without blocking other threads.
        /// </summary>
        private readonly object _sync = new object();
        private readonly List<T> _items;

        public SynchronizedObservableCollection()
        {
            _items = new List<T>();
        }

        public SynchronizedObservableCollection(IEnumerable<T> items)
        {
            _items = items == null ? new List<T>() : new List<T>(items);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>Replaces all items at once.</summary>
        public void Reset(IEnumerable<T> items)
        {
            // The source is copied before locking. A slow or throwing source then never holds the
            // lock, and Reset(this) still works, because Clear would otherwise empty the source
            // being added. A null source gives an empty list, so Reset(null) clears.
            var newItems = items?.ToList() ?? new List<T>();
            lock (_sync)
            {
                _items.Clear();
                _items.AddRange(newItems);
            }
            // Raised after the lock is released, so another thread may already have changed the
            // list by the time a handler runs.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public T this[int index]
        {
            get { lock (_sync) return _items[index]; }
            set
            {
                T old;
                lock (_sync)
                {
                    old = _items[index];
                    _items[index] = value;
                }
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, old, index));
            }
        }

        public int Count { get { lock (_sync) return _items.Count; } }

        public bool IsReadOnly => false;

        /// <summary>
        /// -1 means append; the real index is fixed inside the lock, so the Add event reports where
        /// the item actually went.
        /// </summary>
        public void Add(T item) => Insert(-1, item);

        public void Insert(int index, T item)
        {
            lock (_sync)
            {
                // Any negative index appends. An index above Count throws from List.Insert before
                // any event is raised.
                if (index < 0)
                    index = _items.Count;
                _items.Insert(index, item);
            }
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        public bool Remove(T item)
        {
            int index;
            lock (_sync)
            {
                // Only the first item equal by default equality is removed.
                index = _items.IndexOf(item);
                // A missing item returns false and raises no event.
                if (index < 0)
                    return false;
                _items.RemoveAt(index);
            }
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
            return true;
        }

        /// <summary>
        /// Removes by value under a second lock, so with duplicates the first equal item goes and
        /// the event reports its index. An out-of-range index throws from the indexer.
        /// </summary>
        public void RemoveAt(int index) => Remove(this[index]);

        /// <summary>
        /// Clear raises a single Reset event, not one Remove per item.
        /// </summary>
        public void Clear() => Reset(null);

        public bool Contains(T item) { lock (_sync) return _items.Contains(item); }

        public int IndexOf(T item) { lock (_sync) return _items.IndexOf(item); }

        public void CopyTo(T[] array, int arrayIndex) { lock (_sync) _items.CopyTo(array, arrayIndex); }

        /// <summary>
        /// Enumerates a copy taken under the lock, so other threads changing the list never break
        /// the loop, and their changes are not seen.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            List<T> snapshot;
            lock (_sync)
                snapshot = new List<T>(_items);
            return snapshot.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
