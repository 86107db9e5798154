// Stand-in for Mirror's SyncList and SyncDictionary: collections that report every change (not Mirror's code).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Mirror
{
    public class SyncList<T> : IList<T>, IReadOnlyList<T>
    {
        public enum Operation : byte { OP_ADD, OP_CLEAR, OP_INSERT, OP_REMOVEAT, OP_SET }
        public delegate void SyncListChanged(Operation op, int itemIndex, T oldItem, T newItem);
        /// <summary>
        /// Changes only raise Callback locally and nothing is recorded or sent. Mirror also queues
        /// each change for the next sync.
        /// </summary>
        public event SyncListChanged Callback;

        readonly List<T> items = new List<T>();

        public int Count => items.Count;
        /// <summary>
        /// Always false, so every change is accepted. Mirror's collections report read-only where
        /// they may not be written and throw when modified there.
        /// </summary>
        public bool IsReadOnly => false;

        public T this[int index]
        {
            get => items[index];
            set
            {
                T old = items[index];
                if (EqualityComparer<T>.Default.Equals(old, value)) return;
                items[index] = value;
                Callback?.Invoke(Operation.OP_SET, index, old, value);
            }
        }

        public void Add(T item)
        {
            items.Add(item);
            Callback?.Invoke(Operation.OP_ADD, items.Count - 1, default, item);
        }

        public void Insert(int index, T item)
        {
            items.Insert(index, item);
            Callback?.Invoke(Operation.OP_INSERT, index, default, item);
        }

        public void RemoveAt(int index)
        {
            T old = items[index];
            items.RemoveAt(index);
            Callback?.Invoke(Operation.OP_REMOVEAT, index, old, default);
        }

        public bool Remove(T item)
        {
            int index = items.IndexOf(item);
            if (index < 0) return false;
            RemoveAt(index);
            return true;
        }

        public void Clear()
        {
            items.Clear();
            Callback?.Invoke(Operation.OP_CLEAR, 0, default, default);
        }

        public int IndexOf(T item) => items.IndexOf(item);
        public bool Contains(T item) => items.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);
        public List<T>.Enumerator GetEnumerator() => items.GetEnumerator();
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class SyncDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        public enum Operation : byte { OP_ADD, OP_CLEAR, OP_REMOVE, OP_SET }
        public Action<Operation, TKey, TValue> OnChange;

        readonly Dictionary<TKey, TValue> items = new Dictionary<TKey, TValue>();

        public int Count => items.Count;
        /// <summary>
        /// Likewise always false, so no write is rejected here.
        /// </summary>
        public bool IsReadOnly => false;
        public ICollection<TKey> Keys => items.Keys;
        public ICollection<TValue> Values => items.Values;

        public TValue this[TKey key]
        {
            get => items[key];
            set
            {
                bool had = items.TryGetValue(key, out var old);
                if (had && EqualityComparer<TValue>.Default.Equals(old, value)) return;
                items[key] = value;
                OnChange?.Invoke(had ? Operation.OP_SET : Operation.OP_ADD, key, value);
            }
        }

        public void Add(TKey key, TValue value)
        {
            items.Add(key, value);
            OnChange?.Invoke(Operation.OP_ADD, key, value);
        }

        public bool Remove(TKey key)
        {
            if (!items.Remove(key, out var old)) return false;
            OnChange?.Invoke(Operation.OP_REMOVE, key, old);
            return true;
        }

        public void Clear()
        {
            items.Clear();
            OnChange?.Invoke(Operation.OP_CLEAR, default, default);
        }

        public bool ContainsKey(TKey key) => items.ContainsKey(key);
        public bool TryGetValue(TKey key, out TValue value) => items.TryGetValue(key, out value);
        public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);
        public bool Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)items).Contains(item);
        public bool Remove(KeyValuePair<TKey, TValue> item) => Contains(item) && Remove(item.Key);
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => ((ICollection<KeyValuePair<TKey, TValue>>)items).CopyTo(array, arrayIndex);
        public Dictionary<TKey, TValue>.Enumerator GetEnumerator() => items.GetEnumerator();
        IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}
