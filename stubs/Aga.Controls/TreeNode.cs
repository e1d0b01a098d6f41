// Stands in for Aga.Controls' TreeNode (Aga.Controls.Tree): one item of a tree view's model, with its child
// nodes (read from the model when first needed) and its expansion, which shows or hides the children's rows.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Aga.Controls.Tree
{
    public sealed class TreeNode : INotifyPropertyChanged
    {
        private readonly DataGridTree _tree;
        private List<TreeNode> _children;
        private bool _isExpanded;

        internal TreeNode(DataGridTree tree, TreeNode parent, object tag)
        {
            _tree = tree;
            Parent = parent;
            Tag = tag;
        }

        /// <summary>
        /// The model item this node shows (null for the hidden root).
        /// </summary>
        public object Tag { get; private set; }

        /// <summary>
        /// The node above; top-level nodes have the hidden root as parent.
        /// </summary>
        public TreeNode Parent { get; private set; }

        public int Level
        {
            get { return Parent == null ? -1 : Parent.Level + 1; }
        }

        public bool HasChildren
        {
            get { return _tree.Model != null && _tree.Model.HasChildren(Tag); }
        }

        public ReadOnlyCollection<TreeNode> Nodes
        {
            get { return Children.AsReadOnly(); }
        }

        internal List<TreeNode> Children
        {
            get
            {
                if (_children == null)
                {
                    _children = new List<TreeNode>();
                    if (_tree.Model != null && (Parent == null || HasChildren))
                    {
                        foreach (object child in _tree.Model.GetChildren(Tag) ?? Enumerable.Empty<object>())
                        {
                            _children.Add(new TreeNode(_tree, this, child));
                        }
                    }
                }
                return _children;
            }
        }

        /// <summary>
        /// Expanding shows the children's rows under this node's row, collapsing hides them.
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded == value)
                {
                    return;
                }
                _isExpanded = value;
                if (value)
                {
                    _tree.InsertRowsBelow(this);
                }
                else
                {
                    _tree.RemoveRowsBelow(this);
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsExpanded)));
            }
        }

        /// <summary>
        /// The rows this node shows below itself: its children and, for the expanded ones, theirs.
        /// </summary>
        internal IEnumerable<TreeNode> VisibleDescendants()
        {
            foreach (TreeNode child in Children)
            {
                yield return child;
                if (child.IsExpanded)
                {
                    foreach (TreeNode descendant in child.VisibleDescendants())
                    {
                        yield return descendant;
                    }
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
