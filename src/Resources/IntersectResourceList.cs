/*
 * Maintains a list derived from two or more tq source lists, combined when built and whenever
 * AddSource adds one, then updated as sources report changes. Construction combines x and y with
 * C.G.a using x's G() when tq.A(x, y) holds, and otherwise through Intersect. SourceAdded and
 * SourceRemoved are then registered with every source through its A and B methods. FindIndex and
 * AllSourcesAvailable consult the sources before the base class.
 */
using Database;
using System;
using System.Text;

namespace Resources
{
    class IntersectResourceList : tq
    {
        tq[] _sourceLists;
        internal IntersectResourceList(tq x, tq y) : base(x.f() || y.f())
        {
            _sourceLists = new tq[] { x, y };
            using (new global::b.s(x, y))
            {
                if (tq.A(x, y))
                {
                    _list = global::C.G.a(x.F(), y.F(), x.G());
                    _lastComparer = ((tq.ts)(x.G()));
                }
                else
                {
                    _list = Intersect(x.F(), y.F());
                }
            }
            foreach (tq source in _sourceLists)
            {
                source.A(new global::B.w(SourceAdded));
                source.B(new global::B.w(SourceRemoved));
            }
        }

        /// <summary>
        /// Sources are disposed only when disposing is true.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (tq l in _sourceLists)
                {
                    l.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Grows the source array by one, combines _list with the new source the same way the
        /// constructor combines x and y, and registers the handlers. As in the constructor, whose
        /// base flag is x.f() || y.f(), e() is called when this list's f() is false and the new
        /// source's f() is true.
        /// </summary>
        internal void AddSource(tq l)
        {
            tq[] newSourceLists = new tq[_sourceLists.Length + 1];

            Array.Copy(_sourceLists, 0, newSourceLists, 0, _sourceLists.Length);
            newSourceLists[_sourceLists.Length] = l;
            _sourceLists = newSourceLists;
            using (new global::b.s(this, l))
            {
                if (tq.A(this, l))
                {
                    _list = global::C.G.a(_list, l.F(), G());
                }
                else
                {
                    _list = Intersect(_list, l.F());
                }
                l.A(new global::B.w(SourceAdded));
                l.B(new global::B.w(SourceRemoved));
                if ((!f()) && l.f())
                {
                    e();
                }
            }
        }

        /// <summary>
        /// Calls C() on the Clone() results of both inputs rather than on the inputs, then combines
        /// them with C.G.a.
        /// </summary>
        static C.G Intersect(C.G first, C.G second)
        {
            C.G mergedList = (C.G)first.Clone();
            C.G mergeWith = (C.G)second.Clone();

            mergedList.C();
            mergeWith.C();

            return global::C.G.a(mergedList, mergeWith);
        }

        /// <summary>
        /// An item reported by one source is passed to B only when C holds for it in every other
        /// source, with the sender skipped by reference. Example: with three sources, an item from
        /// the second is checked in the first and third, and the first miss ends the handler.
        /// </summary>
        private void SourceAdded(object sender, global::B.t e)
        {
            global::B.S source = (global::B.S)sender;
            for (int i = 0; i < _sourceLists.Length; i++)
            {
                tq l = _sourceLists[i];
                if (!Object.ReferenceEquals(l, source))
                {
                    if (!l.C(e.A()))
                    {
                        return;
                    }
                }
            }
            B(e.A());
        }
        /// <summary>
        /// A removal in any single source is enough: b runs whenever C holds for the item in this
        /// list.
        /// </summary>
        private void SourceRemoved(object sender, global::B.t e)
        {
            if (C(e.A()))
            {
                b(e.A());
            }
        }
        protected internal override bool AllSourcesAvailable()
        {
            for (int i = 0; i < _sourceLists.Length; i++)
            {
                if (!_sourceLists[i].AllSourcesAvailable())
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Sources whose AllSourcesAvailable is false are skipped; any other source returning -1
        /// gives -1 without consulting the base class.
        /// </summary>
        protected internal override int FindIndex(global::B.R item)
        {
            for (int i = 0; i < _sourceLists.Length; i++)
            {
                tq l = _sourceLists[i];
                if (l.AllSourcesAvailable())
                {
                    if (l.FindIndex(item) == -1)
                    {
                        return -1;
                    }
                }
            }
            return base.FindIndex(item);
        }
        protected internal override string Describe()
        {
            StringBuilder sb = new StringBuilder("IntersectResourceList( ");
            
            foreach (tq x in _sourceLists)
            {
                sb.Append(x.Describe());
                sb.Append(" ");
            }
            sb.Append(")");

            return sb.ToString();
        }
    }
}
