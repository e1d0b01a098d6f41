using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    ///     Untility class for maintaining a tree structure of paths.
    /// </summary>
    /// <typeparam name="T"> The type of object stored at each node </typeparam>
    class PathMapNode<T> where T:class
    {
        private String _path;
        protected static char _delimiter = InternalRefStr.Delimiter;

        public T Payload {get;set;}
        #region Constructors and Destructors

        private List<PathMapNode<T>> _leafs = new List<PathMapNode<T>>();

        public PathMapNode(String path)
        {
            _path = path;
        }

        #endregion

        #region Properties

        public String Path { get { return _path; } }

        #endregion

        #region Methods

        #region Add Leaf

        public PathMapNode<T> AddLeaf(String childPath)
        {
            foreach (PathMapNode<T> leaf in _leafs)
            {
                // Relation 1 means the new path is a prefix of this leaf. Adding it at this level
                // lets AddLeafNode move this leaf and any other descendants under the new node.
                int relation = GetPathRelation(childPath, leaf._path);
                // Leaves are searched in list order and the first related leaf decides where the
                // path goes.
                if (relation == 1)
                    break;  // no matches inside this tree so add path as a sibling
                else if (relation == 2)
                    return leaf.AddLeaf(childPath);   // child path is longer so pass onto node
                else if (relation == 0)
                    return leaf;                    // child path matches this child
            }
            // if we are here then the child path matches none of the leaves or even if it does it cannot be placed inside and needs to be added alongside the rest
            return AddLeafNode(childPath);
        }
     
        /// <summary>
        /// Stops at the first leaf that returns false, so later siblings are not visited.
        /// </summary>
        public bool TraverseChildren(String path, TraverseNodeDelegate OnMatch)
        {
            foreach (PathMapNode<T> leaf in _leafs)
                if (!leaf.Traverse(path, OnMatch))
                    return false;

            return true;
        }
     
        /// <summary>
        /// Returns false when the match delegate returns false or when this node's path is longer
        /// than the searched path. Either result ends the whole walk.
        /// </summary>
        public bool Traverse(String path, TraverseNodeDelegate OnMatch)
        {
            // Relation 1 means this node's path is a prefix of the searched path, so the match can
            // only lie among the children.
            var relation = GetPathRelation(_path, path);
            if (relation < 0)       // no relation, they are siblings so have no common ancestor
                return true;
            if (relation == 0)      // paths are identical, we have found a node matching the path so invoke the delegate
                return OnMatch(this);
            if (relation == 1)      // utilized path is longer than the tree node path, continue recursively in tree
                return TraverseChildren(path, OnMatch);

            // tree node is longer than our path so stop traversing
            return false;
        }

        public delegate bool TraverseNodeDelegate(PathMapNode<T> currentNode);
        /// <summary>
        /// compare two paths to see if either
        /// path is a child of the other path
        /// if paths are the after cut off
        /// before checking then they are the
        /// same, that is they are siblings and
        /// hence have no relation and therefore
        /// have no connection
        /// </summary>
        /// <param name="path1"></param>
        /// <param name="path2"></param>
        /// <returns>
        ///     0 if numbers are the same
        ///     1 if path1 is parent
        ///     2 if path2 is parent
        ///     -1 if no relation.
        /// </returns>
        public static int GetPathRelation(String path1, String path2)
        {

            // Comparisons are case-insensitive, so paths differing only in letter case count as
            // the same node. A null path throws here.
            int len1 = path1.Length;
            int len2 = path2.Length;

            if (len1 == len2)
            {
                // same length so need to check string match
                if (String.Compare(path1, 0, path2, 0, len1, true) != 0)
                    return -1;  // same length but not matching so no relation
                return 0;
            }

            // find the shortest of the two lengths
            int cutOff;
            // The character just past the shorter path must be the delimiter. This stops "Axis"
            // from being treated as the parent of "Axis2", where the next character is '2'.
            if(len1 > len2)
            {
                // path 1 is the longest
                if (path1[len2] != _delimiter)
                    return -1;      // cut off isn't a legal path delimiter, so no relation
                cutOff = len2;
            }
            else
            {
                // path2 is the longest
                if (path2[len1] != _delimiter)
                    return -1;      // cut off isn't a legal path delimiter, so no relation
                cutOff = len1;
            }


            // we have shortened version of one of the paths, so compare both using the sorter length as the cut off
            if (String.Compare(path1, 0, path2, 0, cutOff, true) == 0)
            {
                // Lengths differ at this point, so 2 always means path2 is the strict prefix of
                // path1 and 1 means path1 is the strict prefix of path2.
                if(len1 >= len2)
                    return 2;       // path1 is >= in length than path 2 so path 2 is the prefix
                else
                    return 1;       // path2 is longer than path1 so path1 is prefix
            }

            return -1;               // shortened versions are not a match so don't have a relation so no bindings
        }

        /// <summary>
        /// determine if pathChild is a leading part of pathParent
        /// </summary>
        /// <param name="pathChild"></param>
        /// <param name="pathParent"></param>
        /// <returns> true if pathParent lies below pathChild</returns>
        public static bool IsChildPath(String pathChild, String pathParent)
        {

            int lenParent = pathParent.Length;
            int lenChild = pathChild.Length;

            // Equal lengths are rejected, so a path is never its own child.
            if (lenChild >= lenParent)
                return false;      // cannot be child path

            // compare for the length of shortest path
            if (String.Compare(pathChild, 0, pathParent, 0, lenChild, true) != 0)
                return false;  // doesn't match so can't be child 
      
            // now check the delimiter
            return pathParent[lenChild] == _delimiter;
        }
        #endregion
        #endregion
        #region Internals
        /// <summary>
        /// Leaves that the new path is a prefix of become its children, which keeps every node
        /// directly under its nearest ancestor. Returning a leaf that already has the same path is
        /// left to AddLeaf.
        /// </summary>
        internal PathMapNode<T> AddLeafNode(String path)
        {
            PathMapNode<T> newLeaf = new PathMapNode<T>(path);

            int i = 0;
            // The index only advances when nothing is removed, because RemoveAt shifts the next
            // leaf into slot i.
            while (i < _leafs.Count)
            {
                // we need to add that path as a child of this node
                // enumerate through sibling list removing any that are child paths to this new node and relocating them
                if(GetPathRelation(path, _leafs[i]._path) == 1)
                {
                    newLeaf._leafs.Add(_leafs[i]);
                    _leafs.RemoveAt(i);
                }
                else
                    i++;
            }

            // add to list
            _leafs.Add(newLeaf);
            return newLeaf;
        }
        /// <summary>
        /// Each level prefixes the full parent path plus "-&gt;", so the indent grows with depth.
        /// </summary>
        public void Dump(String ident)
        {
            Console.WriteLine(ident + _path);
            foreach (PathMapNode<T> node in _leafs)
                node.Dump(ident + _path + "->");
        }


        #endregion

    }
}
