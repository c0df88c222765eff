using System;
using System.Collections;
using ni.db;

namespace Database
{
    /// <summary>
    /// A result set: the offsets of the records found. It holds the table's lock from when it is
    /// made until it is disposed.
    /// </summary>
    class tb : B.f
    {
        Table _table;
        C.G _list;

        internal tb(Table table, C.G offsets)
        {
            global::b.S.A(table);
            _table = table;
            _list = offsets;
        }

        internal tb(Table table, string name, object value, SortOrder order, Restriction restriction)
            : this(table, Range(table, name, false, value, value, order))
        {
        }

        internal tb(Table table, string name, SortOrder order)
            : this(table, Range(table, name, true, null, null, order))
        {
        }

        internal tb(Table table, string name, object from, object to, SortOrder order)
            : this(table, Range(table, name, false, from, to, order))
        {
        }

        /// <summary>
        /// The offsets of every key of the column's index, or of the keys from..to. A compound
        /// index found by its first column matches on its primary part alone.
        /// </summary>
        static C.G Range(Table table, string name, bool every, object from, object to, SortOrder order)
        {
            bool byFirstColumn;
            B.D index = table.GetIndex(name, out byFirstColumn);
            C.G result = new C.G();
            if (every)
            {
                index.A(result, null, null);
            }
            else if (byFirstColumn)
            {
                index.A(result, new Gameplay.z(new B.O(index.c().A(from), null)), new Gameplay.z(new B.O(index.c().A(to), null)));
            }
            else
            {
                index.A(result, index.C().A(from), index.C().A(to));
            }
            if (order == SortOrder.Desc)
            {
                result.Reverse();
            }
            return result;
        }

        public int Count
        {
            get
            {
                return _list.Count;
            }
        }

        public C.G A()
        {
            return _list;
        }

        public B.G A(int i)
        {
            return _table.GetRecord(_list.C(i));
        }

        public void Dispose()
        {
            global::b.S.a(_table);
        }

        bool ICollection.IsSynchronized
        {
            get
            {
                return false;
            }
        }

        object ICollection.SyncRoot
        {
            get
            {
                return _table;
            }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)_list).CopyTo(array, index);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }
}
