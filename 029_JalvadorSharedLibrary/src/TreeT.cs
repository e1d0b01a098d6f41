/*
 * Generic tree whose nodes hold a value, a parent link and a child list, with a depth-first search
 * that returns the first matching node. Children are supplied only through the node constructor.
 * Giving a node a parent does not add it to that parent's Children.
 */
using System;
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    public class TreeNodeT<T>
    {
        List<TreeNodeT<T>> _children = new List<TreeNodeT<T>>();
        public TreeNodeT(TreeNodeT<T> parent)  : this(parent,  null)
        {
        }
        public TreeNodeT(TreeNodeT<T> parent, IEnumerable<TreeNodeT<T>> children)
        {
            Parent = parent;
            if (children != null)
            {
                // The children are copied into the node's own list, so later changes to the passed
                // sequence are not seen.
                _children.AddRange(children);
            }
        }

        public T Value { get; set; }
        public TreeNodeT<T> Parent { get; private set; }
        public IEnumerable<TreeNodeT<T>> Children { get { return _children; } }
    }

    public class TreeT<T>
    {
        public TreeT()
        {
            Reset();
        }

        public void Reset()
        {
            // Replaces the root with an empty node whose Value is default(T), dropping the
            // previous tree.
            Root = new TreeNodeT<T>(null);
        }

        public TreeNodeT<T> Root { get; set; }

        public TreeNodeT<T> FirstNode(T value)
        {
            // Equals is called on the argument, so a null reference-type value throws. The root's
            // default Value is compared too.
            return _FirstNode(Root, a=>value.Equals(a));
        }

        public TreeNodeT<T> FirstNode(Func<T, bool> comparer)
        {
            return _FirstNode(Root, comparer);
        }

        private TreeNodeT<T> _FirstNode(TreeNodeT<T> node, Func<T, bool> comparer)
        {
            // Pre-order search: each node is tested before its children, and children are searched
            // in list order, stopping at the first hit. Null is returned when nothing matches.
            if (comparer(node.Value)) { return node; }
            TreeNodeT<T> found = null;
            foreach (var child in node.Children)
            {
                found = _FirstNode(child, comparer); 
                if(found != null) break;            
            }
            return found;
        }

    }

}
