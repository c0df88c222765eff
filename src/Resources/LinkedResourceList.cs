/*
 * Keeps a list of ids matched against one base id, a property type and a resource type, where -1
 * for the resource type accepts any. The constructor takes the base id from baseRes.A() and the
 * store from tf.B(), and fills the list from initList. Only when ascending is true are Added and
 * Deleted registered with the store, so that later store events pass through MatchThisList.
 */
using Database;

namespace Resources
{
    class LinkedResourceList : tq
    {
        tf _store;
        int _baseResourceID;
        int _resTypeID;

        int _propType;
        int _reversePropType;

        internal LinkedResourceList(tl baseRes, int resType, int propType, bool ascending, bool checkDirect, C.G initList)
            : base(ascending)
        {
            _baseResourceID = baseRes.A();
            _store = tf.B();

            if (ascending)
            {
                _store.A(new global::B.Y(Added));
                _store.B(new global::B.Y(Deleted));
            }

            _propType = propType;
            // Normally equal to _propType; when checkDirect is false and _store.e(propType) holds,
            // it is the negated type, and MatchThisList accepts either value.
            _reversePropType = propType;
            if (!checkDirect)
            {
                if (_store.e(_propType))
                {
                    _reversePropType = -propType;
                }
            }
            _resTypeID = resType;

            // With resource type -1 the whole initList goes to base.A; otherwise only ids whose
            // _store.J(id) equals _resTypeID are passed to C, with initList locked while it is
            // walked.
            if (initList != null)
            {
                if (_resTypeID == -1)
                {
                    base.A(initList);
                }
                else
                {
                    lock (initList)
                    {
                        foreach (int id in initList)
                        {
                            if (_store.J(id) == _resTypeID)
                            {
                                this.C(id);
                            }
                        }
                    }
                }
            }

            // The comparer is on "ID" and is passed true whatever ascending was.
            _lastComparer = new tq.ts(this, "ID", true);
        }

        public override void Dispose()
        {
            _store.a(new global::B.Y(Added));
            _store.b(new global::B.Y(Deleted));
        }

        private void Added(object sender, global::B.V args)
        {
            if (MatchThisList(args))
            {
                if (!C(args.a()))
                {
                    B(args.a());
                }
            }
        }
        private void Deleted(object sender, global::B.V args)
        {
            if (MatchThisList(args))
            {
                if (C(args.a()))
                {
                    b(args.a());
                }
            }
        }

        /// <summary>
        /// Three checks in turn: args.A().A() must equal the base id, args.B() must be one of the
        /// two property types, and args.a().B() must equal the resource type unless that is -1.
        /// </summary>
        private bool MatchThisList(global::B.V args)
        {
            if (args.A().A() == _baseResourceID)
            {
                if ((args.B() == _propType) || (args.B() == _reversePropType))
                {
                    return ((_resTypeID == -1) || (_resTypeID == args.a().B()));
                }
            }
            return false;
        }

        protected internal override string Describe()
        {
            return "LinkedResourceList(" + _baseResourceID + "," + _store.B(_propType) + "," + _resTypeID + ")";
        }
    }

}
