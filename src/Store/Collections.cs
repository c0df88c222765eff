using System.Collections;
using System.Collections.Generic;

namespace C
{
    /// <summary>
    /// A map that enumerates its entries in the order their keys were first added, so a table's
    /// columns keep one order in the file.
    /// </summary>
    class WorkerTimeTable<K, V> : IEnumerable<WorkerTimeTable<K, V>.ux>
    {
        internal class ux
        {
            public K Key { get; internal set; }
            public V Value { get; internal set; }
        }

        List<ux> _entries = new List<ux>();
        Dictionary<K, ux> _map = new Dictionary<K, ux>();

        public int Count
        {
            get
            {
                return _entries.Count;
            }
        }

        public void A(K key, V value)
        {
            ux entry;
            if (_map.TryGetValue(key, out entry))
            {
                entry.Value = value;
                return;
            }
            a(key, value);
        }

        public void a(K key, V value)
        {
            ux entry = new ux { Key = key, Value = value };
            _map.Add(key, entry);
            _entries.Add(entry);
        }

        /// <summary>
        /// default(V) when the key is absent.
        /// </summary>
        public V B(K key)
        {
            ux entry;
            return _map.TryGetValue(key, out entry) ? entry.Value : default(V);
        }

        public bool a(K key)
        {
            return _map.ContainsKey(key);
        }

        public void b(K key)
        {
            ux entry;
            if (_map.Remove(key, out entry))
            {
                _entries.Remove(entry);
            }
        }

        public IEnumerator<ux> GetEnumerator()
        {
            return _entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A list of ints: record offsets or resource ids.
    /// </summary>
    class G : List<int>
    {
        public G()
        {
        }

        public G(ICollection items)
        {
            foreach (object item in items)
            {
                Add((int)item);
            }
        }

        public void A(int item)
        {
            Add(item);
        }

        public int C(int i)
        {
            return this[i];
        }

        public void C()
        {
            Sort();
        }

        public object Clone()
        {
            return new G(this);
        }

        public static G a(G x, G y)
        {
            return a(x, y, Comparer.Default);
        }

        /// <summary>
        /// The ints found in both lists, walking the two in step; both must be sorted by comparer.
        /// </summary>
        public static G a(G x, G y, IComparer comparer)
        {
            G result = new G();
            int i = 0;
            int j = 0;
            while (i < x.Count && j < y.Count)
            {
                int order = comparer.Compare(x[i], y[j]);
                if (order == 0)
                {
                    result.Add(x[i]);
                    i++;
                    j++;
                }
                else if (order < 0)
                {
                    i++;
                }
                else
                {
                    j++;
                }
            }
            return result;
        }
    }
}
