/*
 * Tracks where a value sits: design and page names and IDs, plus an ordered list of nodes such as
 * component, property and value that callers push with Add before descending and pop with
 * RemoveLast after. Each Add must be matched by one RemoveLast so the path stays in step with the
 * walk. Removed nodes are kept in a private stock and handed out again by later Add calls, so a
 * Node obtained from Add may be overwritten once removed. Clone makes a separate snapshot, and the
 * extension class lets a walk run with a null path or node.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Jalvador.TGDLib
{
    /// <summary>
    /// Represents a search path for a control object across device rows,
    /// pages, components, and properties, events and/or variable variables.
    /// </summary>
    public class SearchPath
    {
        /// <summary>
        /// One step of a path: NodeName gives the kind of level, Selector optionally qualifies it,
        /// and Selected holds the item chosen there, such as a component or property name.
        /// </summary>
        [DebuggerDisplay("{NodeName}:{Selector}:{Selected}")]
        public class Node
        {
            public string NodeName;
            public string Selector;
            public Object Selected;

            public Node(string nodeName, string selector = null, object selected = null)
            {
                Set(nodeName, selector, selected);
            }

            /// <summary>
            /// Selected is shared by reference with the copy, not copied itself.
            /// </summary>
            internal Node Clone()
            {
                return new Node(NodeName, Selector, Selected);
            }
            public void Set(string nodeName, string selector = null, object selected = null)
            {
                NodeName = nodeName;
                Selector = selector;
                Selected = selected;
            }

            /// <summary>
            /// Converts Selected to an integer or returns false.
            /// </summary>
            public bool SelectedToInt(out int result)
            {
                // A boxed int is unboxed directly; any other non-null object goes through ToString
                // and Int32.TryParse, so "12" gives 12 and true, "abc" gives 0 and false, and null
                // gives 0 and false.
                int x = 0;
                bool ok = false;
                if (Selected != null)
                {
                    if (Selected is int)
                    {
                        x = (int)Selected;
                        ok = true;
                    }
                    else
                    {
                        ok = Int32.TryParse(Selected.ToString(), out x);
                    }
                }
                result = x;
                return ok;
            }
            /// <summary>
            /// Converts Selected to an unsigned integer or returns false.
            /// </summary>
            public bool SelectedToUInt(out uint result)
            {
                uint x = 0;
                bool ok = false;
                if (Selected != null)
                {
                    // Only a boxed uint is unboxed; a boxed int 5 takes the string path and parses
                    // as 5, while -1 fails and leaves result 0.
                    if (Selected is uint)
                    {
                        x = (uint)Selected;
                        ok = true;
                    }
                    else
                    {
                        ok = UInt32.TryParse(Selected.ToString(), out x);
                    }
                }
                result = x;
                return ok;
            }

            public string SelectedToString()
            {
                if (Selected == null) { return null; }
                return Selected.ToString();
            }
        }

        /// <summary>
        /// Values stored in NodeName; every comparison in this class uses ordinal ==, so case
        /// matters: nValue is "Value" while nProperty is "property".
        /// </summary>
        public const string nUpEvent = "@UpEvent";
        public const string nDownEvent = "@DownEvent";
        public const string nArray = "@Array";
        public const string nActions = "@Actions";
        public const string nKeyHook = "keyhooklist";
        public const string nKeyCode = "#KeyCode";

        public const string sIndex = "#";
        public const string nProperty = "property";
        public const string nEvent = "event";
        public const string nVariable = "variable";
        public const string nComponent = "component";
        public const string nAction = "action";
        public const string nStyle = "style";
        public const string nBinding = "binding";
        public const string nValue = "Value";
        public const string nName = "Name";

        /// <summary>
        /// These four live outside ValuePath: Dump prints the names, Clone copies all four, and
        /// IsDefaultValueLocation reads PageID.
        /// </summary>
        public string DesignName;
        public long DesignID;
        public string PageName;
        public long PageID;
        public readonly List<Node> ValuePath;
        /// <summary>
        /// Nodes removed by RemoveLast, waiting for reuse by Add; created on the first removal.
        /// </summary>
        private Stack<Node> _nodeStock;
        public Node LastNode
        {
            get
            {
                // Null on an empty path, otherwise the node from the most recent Add that is still
                // on the path.
                if (ValuePath == null || ValuePath.Count <= 0) { return null; }
                return ValuePath[ValuePath.Count - 1];
            }
        }

        public SearchPath() { ValuePath = new List<Node>(8); }
        /// <summary>
        /// Used by Clone; each node is copied, so setting fields on the copy's nodes leaves the
        /// origin unchanged. The copy starts with no node stock.
        /// </summary>
        protected SearchPath(List<Node> origin)
        {
            ValuePath = new List<Node>(origin.Count);
            foreach(var node in origin)
            {
                ValuePath.Add(node.Clone());
            }
        }
        /// <summary>
        /// Design and page parts appear only when non-empty and end with a newline, or a comma when
        /// multiline is false. A component node selecting "Btn" then a property node selecting
        /// "Text" gives [component]="Btn"-&gt;[property]="Text"-&gt;; a null Selector prints as
        /// nothing.
        /// </summary>
        public string Dump(bool multiline=true)
        {
            StringBuilder sb = new StringBuilder(128);
            if(!string.IsNullOrEmpty(DesignName)) { sb.AppendFormat("Design:{0}", DesignName); if(multiline) { sb.AppendLine(); } else { sb.Append(","); } }
            if (!string.IsNullOrEmpty(PageName)) { sb.AppendFormat("Page:{0}", PageName); if (multiline) { sb.AppendLine(); } else { sb.Append(","); } }
            foreach(var node in ValuePath)
            {
                if(node.Selected!=null)
                {
                    sb.AppendFormat("[{0}]{1}=\"{2}\"->", node.NodeName, node.Selector, node.Selected);
                }
                else
                {
                    sb.AppendFormat("[{0}]{1}->", node.NodeName, node.Selector);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Does nothing on an empty path; the removed node goes into the stock, so any reference a
        /// caller kept to it may later be refilled by Add.
        /// </summary>
        public void RemoveLast()
        {
            if (ValuePath.Count > 0)
            {
                ReturnToStock(ValuePath[ValuePath.Count - 1]);
                ValuePath.RemoveAt(ValuePath.Count - 1);
            }
        }

        private void ReturnToStock(Node n)
        {
            if (_nodeStock == null) { _nodeStock = new Stack<Node>(8); }
            _nodeStock.Push(n);
        }
        /// <summary>
        /// A reused node gets all three fields overwritten, so no old selector or selection carries
        /// over.
        /// </summary>
        private Node GetFromStock(string nodeName, string selector = null, object selected = null)
        {
            Node rval;
            if (_nodeStock == null || _nodeStock.Count == 0)
            {
                rval = new Node(nodeName, selector, selected);
            }
            else
            {
                rval = _nodeStock.Pop();
                rval.NodeName = nodeName;
                rval.Selector = selector;
                rval.Selected = selected;
            }
            return rval;
        }

        /// <summary>
        /// The node is returned so a loop can change its Selected on each pass without adding
        /// again, then remove it once at the end.
        /// </summary>
        public Node Add(string nodeName, string selector = null, object selected = null)
        {
            Node n = GetFromStock(nodeName, selector, selected);
            ValuePath.Add(n);
            return n;
        }

        /// <summary>
        /// The snapshot is unaffected by later Add and RemoveLast calls on this path.
        /// </summary>
        public SearchPath Clone()
        {
            return new SearchPath(ValuePath)
            {
                DesignName = DesignName,
                DesignID = DesignID,
                PageName = PageName,
                PageID = PageID
            };
        }

        /// <summary>
        /// Forward search uses FindNodeIndex with no selector; backward scans from start down to 0
        /// for the nearest match, and start must be below the node count. A null result can mean
        /// either no match or a match whose Selected is null; pos tells them apart, being -1 only
        /// when nothing matched.
        /// </summary>
        public string FindSelectedValue(string nodeName, int start, out int pos, bool searchForward)
        {
            if (searchForward)
            {
                pos = FindNodeIndex(nodeName, start);
                if (pos >= 0)
                {
                    if (ValuePath[pos].Selected == null) { return null; }
                    return ValuePath[pos].Selected.ToString();
                }
            }
            else
            {
                for (int i = start; i >= 0; i--)
                {
                    if (ValuePath[i].NodeName == nodeName)
                    {
                        pos = i;
                        if (ValuePath[i].Selected == null) { return null; }
                        return ValuePath[i].Selected.ToString();
                    }
                }
            }
            pos = -1;
            return null;
        }

        public int FindNodeIndex(string nodeName, int start)
        {
            return FindNodeIndex(ValuePath, nodeName, null, start);
        }

        /// <summary>
        /// Only the first node with that name from start onward is looked at: if a selector is
        /// given and that node's selector differs, the search stops with -1 instead of trying later
        /// nodes. For nodes property:A then property:B, asking for selector B returns -1.
        /// </summary>
        public static int FindNodeIndex(List<Node> path, string nodeName, string selector, int start = 0)
        {
            for (int i = start; i < path.Count; i++)
            {
                if (path[i].NodeName == nodeName)
                {
                    if (selector != null && selector != path[i].Selector)
                    {
                        break;
                    }
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Same first-match rule as FindNodeIndex, over any sequence of nodes, returning the node
        /// or null.
        /// </summary>
        public static Node FindNode(IEnumerable<Node> path, string nodeName, string selector, int start = 0)
        {
            foreach (var node in path)
            {
                if (node.NodeName == nodeName)
                {
                    if (selector != null && selector != node.Selector)
                    {
                        break;
                    }
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// A new path also counts as a default value location, since PageID starts at 0.
        /// </summary>
        public bool IsDefaultValueLocation
        {
            get { return PageID==0; }
        }
    }

    public static class SearchPath_Extensions
    {
        /// <summary>
        /// The index of the first node of that name at or after start (-1: none, or its selector
        /// differs from a given one), as SearchPath.FindNodeIndex finds it.
        /// </summary>
        public static int FindNodeIndex(this List<SearchPath.Node> path, string nodeName, string selector, int start = 0)
        {
            return SearchPath.FindNodeIndex(path, nodeName, selector, start);
        }

        /// <summary>
        /// Set replaces all three fields, so any argument left out becomes null.
        /// </summary>
        public static void SafeSet(this SearchPath.Node node, string nodeName = null, string selector = null, object selected = null)
        {
            if (node != null) { node.Set(nodeName, selector, selected); }
        }
        public static void SafeSetName(this SearchPath.Node node, string name)
        {
            if (node != null) { node.NodeName = name; }
        }
        public static void SafeSetSelector(this SearchPath.Node node, string selector)
        {
            if (node != null) { node.Selector = selector; }
        }
        public static void SafeSetSelected(this SearchPath.Node node, object selected)
        {
            if (node != null) { node.Selected = selected; }
        }

        public static void SafeAdd(this List<string> lst, string str)
        {
            if (lst != null) { lst.Add(str); }
        }
        /// <summary>
        /// A null path yields a null node, which the SafeSet methods and SafeRemoveLast accept, so
        /// a walk can be run with no path at all.
        /// </summary>
        public static SearchPath.Node SafeAdd(this SearchPath path, string nodeName = null, string selector = null, object selected = null)
        {
            if (path != null) { return path.Add(nodeName, selector, selected); }
            return null;
        }
        /// <summary>
        /// Returns the node that was last before removal; it is already back in the stock.
        /// </summary>
        public static SearchPath.Node SafeRemoveLast(this SearchPath path)
        {
            if(path!=null)
            {
                var last = path.LastNode;
                path.RemoveLast();
                return last;
            }
            return null;
            
        }
        /// <summary>
        /// Only the previous page name is returned for restoring; the previous page ID is not.
        /// </summary>
        public static string SafeSetPage(this SearchPath path, string pageName, long pageID)
        {
            if (path != null)
            {
                string curPage = path.PageName;
                path.PageName = pageName;
                path.PageID = pageID;
                return curPage;
            }
            return null;
        }

        public static string SafeSetDesign(this SearchPath path, string designName, long designID)
        {
            if (path != null)
            {
                string curDesign = path.DesignName;
                path.DesignName = designName;
                path.DesignID = designID;
                return curDesign;
            }
            return null;
        }
    }
}
