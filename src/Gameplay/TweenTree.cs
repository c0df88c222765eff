/*
 * Keeps tweens in a list sorted by a comparer, each wrapped in a TweenNode. Inserting and looking
 * up share one binary search. The list stays in comparer order only while no node's tween is
 * swapped for one that sorts elsewhere.
 */
using System.Collections;
using System.Collections.Generic;

namespace b
{
    /// <summary>
    /// Tweens kept in the order of a comparer, each in a node.
    /// </summary>
    class TweenTree
    {
        IComparer _comparer;
        List<TweenNode> _nodes = new List<TweenNode>();

        internal TweenTree(IComparer comparer)
        {
            _comparer = comparer;
        }

        /// <summary>
        /// The position of the node whose tween compares equal, or the complement of where it would go.
        /// </summary>
        int Find(object tween)
        {
            int low = 0;
            int high = _nodes.Count - 1;
            while (low <= high)
            {
                int middle = (low + high) / 2;
                int order = _comparer.Compare(_nodes[middle].A(), tween);
                if (order == 0)
                {
                    return middle;
                }
                if (order < 0)
                {
                    low = middle + 1;
                }
                else
                {
                    high = middle - 1;
                }
            }
            // ~low is negative for every low of 0 or more (for example, ~2 is -3), so callers tell
            // a miss from a hit by its sign and recover the insertion point with ~.
            return ~low;
        }

        public void b(object tween)
        {
            int at = Find(tween);
            // A tween that compares equal to one already present goes in at that node's position,
            // ahead of it, so duplicates are kept.
            _nodes.Insert(at < 0 ? ~at : at, new TweenNode(tween));
        }

        public TweenNode A(object tween)
        {
            int at = Find(tween);
            return at < 0 ? null : _nodes[at];
        }

        public TweenNode D()
        {
            // The node with the lowest order, or null when the tree is empty.
            return _nodes.Count == 0 ? null : _nodes[0];
        }

        public void A(TweenNode node)
        {
            _nodes.Remove(node);
        }

        public void A()
        {
            _nodes.Clear();
        }
    }

    class TweenNode
    {
        object _tween;

        internal TweenNode(object tween)
        {
            _tween = tween;
        }

        public object A()
        {
            return _tween;
        }

        public void A(object tween)
        {
            _tween = tween;
        }
    }
}
