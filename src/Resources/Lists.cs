using System;
using System.Collections;
using System.Collections.Generic;

namespace B
{
    interface R
    {
        int A();
        int B();
    }

    /// <summary>
    /// A list's added and removed events.
    /// </summary>
    interface S
    {
        void A(w handler);
        void B(w handler);
    }

    delegate void w(object sender, t e);

    class t : EventArgs
    {
        R _resource;

        internal t(R resource)
        {
            _resource = resource;
        }

        public R A()
        {
            return _resource;
        }
    }

    delegate void Y(object sender, V args);

    /// <summary>
    /// A link event as seen from one end: the resource it is on, the property type (negative on the
    /// far end of a directed link) and the other end.
    /// </summary>
    class V : EventArgs
    {
        R _resource;
        int _propType;
        R _other;

        internal V(R resource, int propType, R other)
        {
            _resource = resource;
            _propType = propType;
            _other = other;
        }

        public R A()
        {
            return _resource;
        }

        public int B()
        {
            return _propType;
        }

        public R a()
        {
            return _other;
        }
    }
}

namespace Database
{
    /// <summary>
    /// A list of resource ids. Once sorted by a comparer it stays in that order, and it tells its
    /// listeners of each resource added and removed.
    /// </summary>
    class tq : global::B.S, IDisposable
    {
        bool _live;
        protected C.G _list = new C.G();
        protected ts _lastComparer;
        global::B.w _added;
        global::B.w _removed;

        internal tq(bool live)
        {
            _live = live;
        }

        public bool f()
        {
            return _live;
        }

        public void e()
        {
            _live = true;
        }

        public C.G F()
        {
            return _list;
        }

        public IComparer G()
        {
            return _lastComparer;
        }

        /// <summary>
        /// True when both lists are sorted by the same property in the same direction.
        /// </summary>
        public static bool A(tq x, tq y)
        {
            return x._lastComparer != null && y._lastComparer != null && x._lastComparer._property == y._lastComparer._property && x._lastComparer._ascending == y._lastComparer._ascending;
        }

        public bool C(global::B.R resource)
        {
            return _list.Contains(resource.A());
        }

        public void C(int id)
        {
            _list.A(id);
        }

        public void A(ICollection ids)
        {
            foreach (int id in ids)
            {
                _list.A(id);
            }
        }

        public void B(global::B.R resource)
        {
            int at = _list.Count;
            if (_lastComparer != null)
            {
                at = 0;
                while (at < _list.Count && _lastComparer.Compare(_list[at], resource.A()) < 0)
                {
                    at++;
                }
            }
            _list.Insert(at, resource.A());
            _added?.Invoke(this, new global::B.t(resource));
        }

        public void b(global::B.R resource)
        {
            _list.Remove(resource.A());
            _removed?.Invoke(this, new global::B.t(resource));
        }

        public void A(global::B.w handler)
        {
            _added += handler;
        }

        public void B(global::B.w handler)
        {
            _removed += handler;
        }

        public virtual void Dispose()
        {
            Dispose(true);
        }

        public virtual void Dispose(bool disposing)
        {
        }

        protected internal virtual bool AllSourcesAvailable()
        {
            return true;
        }

        protected internal virtual int FindIndex(global::B.R item)
        {
            return _list.IndexOf(item.A());
        }

        protected internal virtual string Describe()
        {
            return "ResourceList(" + string.Join(",", _list) + ")";
        }

        /// <summary>
        /// Orders ids by a resource property; "ID" is the id itself.
        /// </summary>
        internal class ts : IComparer
        {
            internal string _property;
            internal bool _ascending;

            internal ts(tq list, string property, bool ascending)
            {
                _property = property;
                _ascending = ascending;
            }

            public int Compare(object x, object y)
            {
                int order = ((int)x).CompareTo((int)y);
                return _ascending ? order : -order;
            }
        }
    }

    /// <summary>
    /// A resource: an id with a type.
    /// </summary>
    class tl : global::B.R
    {
        int _id;
        int _type;

        internal tl(int id, int type)
        {
            _id = id;
            _type = type;
        }

        public int A()
        {
            return _id;
        }

        public int B()
        {
            return _type;
        }
    }

    /// <summary>
    /// The resource store, one per process: resources, link types and links. Adding or deleting a
    /// link raises its event once for each end.
    /// </summary>
    class tf
    {
        static tf _store = new tf();
        Dictionary<int, tl> _resources = new Dictionary<int, tl>();
        List<string> _linkNames = new List<string>();
        List<bool> _directed = new List<bool>();
        List<int[]> _links = new List<int[]>();
        global::B.Y _linkAdded;
        global::B.Y _linkDeleted;

        public static tf B()
        {
            return _store;
        }

        public void A(global::B.Y handler)
        {
            _linkAdded += handler;
        }

        public void B(global::B.Y handler)
        {
            _linkDeleted += handler;
        }

        public void a(global::B.Y handler)
        {
            _linkAdded -= handler;
        }

        public void b(global::B.Y handler)
        {
            _linkDeleted -= handler;
        }

        public bool e(int propType)
        {
            return _directed[propType - 1];
        }

        public int J(int id)
        {
            return _resources[id].B();
        }

        public string B(int propType)
        {
            return _linkNames[propType - 1];
        }

        public tl NewResource(int type)
        {
            tl resource = new tl(_resources.Count + 1, type);
            _resources.Add(resource.A(), resource);
            return resource;
        }

        /// <summary>
        /// Link types are numbered from 1, so that -type can stand for the far end of a link.
        /// </summary>
        public int NewLinkType(string name, bool directed)
        {
            _linkNames.Add(name);
            _directed.Add(directed);
            return _linkNames.Count;
        }

        public void AddLink(tl from, int propType, tl to)
        {
            _links.Add(new int[] { from.A(), propType, to.A() });
            Raise(_linkAdded, from, propType, to);
        }

        public void DeleteLink(tl from, int propType, tl to)
        {
            if (_links.RemoveAll(link => link[0] == from.A() && link[1] == propType && link[2] == to.A()) > 0)
            {
                Raise(_linkDeleted, from, propType, to);
            }
        }

        void Raise(global::B.Y handler, tl from, int propType, tl to)
        {
            handler?.Invoke(this, new global::B.V(from, propType, to));
            handler?.Invoke(this, new global::B.V(to, e(propType) ? -propType : propType, from));
        }

        /// <summary>
        /// The ids linked to the resource by the property type, ascending: those it links to and,
        /// unless the type is directed and checkDirect is set, those that link to it.
        /// </summary>
        public C.G LinkedIds(tl resource, int propType, bool checkDirect)
        {
            C.G ids = new C.G();
            foreach (int[] link in _links)
            {
                if (link[1] == propType && link[0] == resource.A())
                {
                    ids.A(link[2]);
                }
                else if (link[1] == propType && link[2] == resource.A() && !(checkDirect && e(propType)))
                {
                    ids.A(link[0]);
                }
            }
            ids.C();
            return ids;
        }
    }
}
