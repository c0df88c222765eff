using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ni.db;

namespace B
{
    interface G
    {
        string a(string name);
        int B(string name);
        double C(string name);
        Stream b(string name);
        DateTime c(string name);
    }

    interface e
    {
    }

    interface F
    {
    }

    interface E
    {
    }

    /// <summary>
    /// A result set: the records it found, by position.
    /// </summary>
    interface f : ICollection, IDisposable
    {
        G A(int i);
    }

    /// <summary>
    /// A table's structure, with the count that hands out record ids.
    /// </summary>
    class p
    {
        string _name;
        DatabaseMode _mode;
        bool _fixed;
        bool _changed;
        int _nextId;

        internal p(string name, DatabaseMode mode, bool fixedStructure)
        {
            _name = name;
            _mode = mode;
            _fixed = fixedStructure;
        }

        public string B()
        {
            return _name;
        }

        public DatabaseMode b()
        {
            return _mode;
        }

        public bool C()
        {
            return _fixed;
        }

        public void A(bool changed)
        {
            _changed = changed;
        }

        public int a()
        {
            return _nextId++;
        }

        public void A()
        {
            _nextId = 0;
        }
    }

    /// <summary>
    /// A column and its current value. Each value is stored as a flag for null, then the value.
    /// </summary>
    class sy
    {
        string _name;
        ColumnType _type;
        D _index;
        protected object _value;

        internal sy(string name, ColumnType type)
        {
            _name = name;
            _type = type;
        }

        public string C()
        {
            return _name;
        }

        public ColumnType b()
        {
            return _type;
        }

        public void A(object value)
        {
            _value = value;
        }

        public object B()
        {
            return _value;
        }

        /// <summary>
        /// Returns the value itself, which is the key the column's index takes.
        /// </summary>
        public object A(BinaryWriter writer)
        {
            writer.Write(_value != null);
            if (_value != null)
            {
                WriteValue(writer);
            }
            return _value;
        }

        public void A(BinaryReader reader)
        {
            _value = reader.ReadBoolean() ? ReadValue(reader) : null;
        }

        protected virtual void WriteValue(BinaryWriter writer)
        {
            switch (_type)
            {
                case ColumnType.Int:
                    writer.Write((int)_value);
                    break;
                case ColumnType.Double:
                    writer.Write((double)_value);
                    break;
                case ColumnType.DateTime:
                    writer.Write(((DateTime)_value).ToBinary());
                    break;
                default:
                    writer.Write((string)_value);
                    break;
            }
        }

        protected virtual object ReadValue(BinaryReader reader)
        {
            switch (_type)
            {
                case ColumnType.Int:
                    return reader.ReadInt32();
                case ColumnType.Double:
                    return reader.ReadDouble();
                case ColumnType.DateTime:
                    return DateTime.FromBinary(reader.ReadInt64());
                default:
                    return reader.ReadString();
            }
        }

        public void A(global::C.WorkerTimeTable<string, object> fields)
        {
            fields.A(_name, _value);
        }

        public void A(D index)
        {
            _index = index;
        }

        public D c()
        {
            return _index;
        }

        public Behaviours.Z a()
        {
            return new Behaviours.Z();
        }
    }

    /// <summary>
    /// An index, plain on one column or compound on two.
    /// </summary>
    interface D
    {
        string F();
        string f();
        string G();
        Behaviours.Z c();
        Behaviours.Z D();
        Behaviours.Z C();
        int d();
        void e();
        void B();
        void A(object key, int offset);
        void A(Behaviours.Z key, int offset);
        Behaviours.Z A(Behaviours.Z key);
        void A(global::C.G result, Behaviours.Z from, Behaviours.Z to);
    }

    /// <summary>
    /// A sorted set of keys, each carrying the offsets of the records stored under it. A compound
    /// index keys on a B.O of its two columns' keys.
    /// </summary>
    class Index : D
    {
        string _name;
        string _first;
        string _second;
        Behaviours.Z _firstKey;
        Behaviours.Z _secondKey;
        SortedSet<Behaviours.Z> _keys = new SortedSet<Behaviours.Z>();
        int _count;

        internal Index(sy column)
        {
            _name = column.C();
            _first = _name;
            _firstKey = column.a();
        }

        internal Index(sy first, sy second)
        {
            _name = first.C() + "#" + second.C();
            _first = first.C();
            _second = second.C();
            _firstKey = first.a();
            _secondKey = second.a();
        }

        public string F()
        {
            return _name;
        }

        public string f()
        {
            return _first;
        }

        public string G()
        {
            return _second;
        }

        public Behaviours.Z c()
        {
            return _firstKey;
        }

        public Behaviours.Z D()
        {
            return _secondKey;
        }

        public Behaviours.Z C()
        {
            return _firstKey;
        }

        public int d()
        {
            return _count;
        }

        public void e()
        {
            _keys.Clear();
            _count = 0;
        }

        public void B()
        {
            e();
        }

        public void A(object key, int offset)
        {
            Behaviours.Z entry = key is O ? new Gameplay.z((O)key) : _firstKey.A(key);
            Behaviours.Z stored;
            if (!_keys.TryGetValue(entry, out stored))
            {
                stored = entry;
                _keys.Add(stored);
            }
            stored.b().A(offset);
            _count++;
        }

        /// <summary>
        /// Removes one offset under the key; a missing entry leaves the count as it is.
        /// </summary>
        public void A(Behaviours.Z key, int offset)
        {
            Behaviours.Z stored;
            if (_keys.TryGetValue(key, out stored) && stored.b().Remove(offset))
            {
                _count--;
                if (stored.b().Count == 0)
                {
                    _keys.Remove(stored);
                }
            }
        }

        public Behaviours.Z A(Behaviours.Z key)
        {
            Behaviours.Z stored;
            return _keys.TryGetValue(key, out stored) ? stored : null;
        }

        /// <summary>
        /// Appends the offsets of every key from..to, in key order; with no bounds (null), of every
        /// key.
        /// </summary>
        public void A(global::C.G result, Behaviours.Z from, Behaviours.Z to)
        {
            IEnumerable<Behaviours.Z> keys = from == null ? _keys : _keys.GetViewBetween(from, to);
            foreach (Behaviours.Z key in keys)
            {
                result.AddRange(key.b());
            }
        }
    }

    /// <summary>
    /// A compound key, ordered by primary, then secondary. A key with no secondary stands for every
    /// key with its primary, so a range bounded by such keys takes them all.
    /// </summary>
    class O : IComparable
    {
        internal Behaviours.Z _primary;
        internal Behaviours.Z _secondary;

        internal O()
        {
        }

        internal O(Behaviours.Z primary, Behaviours.Z secondary)
        {
            _primary = primary;
            _secondary = secondary;
        }

        public int CompareTo(object obj)
        {
            O other = (O)obj;
            int order = _primary.CompareTo(other._primary);
            if (order != 0 || _secondary == null || other._secondary == null)
            {
                return order;
            }
            return _secondary.CompareTo(other._secondary);
        }
    }

    /// <summary>
    /// A BLOB value: a copy of the bytes it was given. The streams it hands out are registered with
    /// its table under this BLOB's own name, and A() closes them.
    /// </summary>
    class C : MemoryStream
    {
        static int _count;
        Database.Table _table;
        string _name;

        internal C(Database.Table table, Stream source) : base(ReadAll(source), false)
        {
            _table = table;
            _name = "BLOB" + Interlocked.Increment(ref _count);
        }

        static byte[] ReadAll(Stream source)
        {
            if (source is MemoryStream)
            {
                return ((MemoryStream)source).ToArray();
            }
            MemoryStream copy = new MemoryStream();
            source.CopyTo(copy);
            return copy.ToArray();
        }

        public Stream b()
        {
            Stream stream = new MemoryStream(ToArray(), false);
            _table.AddBlobStream(_name, stream);
            return stream;
        }

        public void A()
        {
            _table.CloseBlobStreams(_name);
        }
    }

    static class P
    {
        public static string A(string folder, string databaseName, string tableName)
        {
            return Path.Combine(folder, databaseName + "." + tableName + ".tbl");
        }

        public static void A(string path, FileMode mode, out FileStream file, out BufferedStream buffered)
        {
            file = new FileStream(path, mode, FileAccess.ReadWrite);
            buffered = new BufferedStream(file);
        }
    }

    class g
    {
        public readonly string Name;
        public readonly ColumnType Type;

        internal g(string name, ColumnType type)
        {
            Name = name;
            Type = type;
        }
    }

    class m : Exception
    {
        internal m(string message) : base("Index counts differ. " + message)
        {
        }
    }

    class i : Exception
    {
        internal i(string name) : base("No index named '" + name + "'")
        {
        }
    }

    class k : Exception
    {
        internal k(string message, string name) : base(message + ": " + name)
        {
        }
    }

    class M : Exception
    {
        internal M(string message) : base(message)
        {
        }
    }

    class L : Exception
    {
        internal L(string message) : base(message)
        {
        }
    }
}
