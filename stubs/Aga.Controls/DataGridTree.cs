// Stands in for Aga.Controls' DataGridTree (Aga.Controls.Tree): a data grid whose rows are the visible nodes
// of a tree model. The grid itself is the framework's DataGrid; the rows follow the nodes' expansion.
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;

namespace Aga.Controls.Tree
{
    public class DataGridTree : DataGrid
    {
        private readonly ObservableCollection<TreeNode> _rows = new ObservableCollection<TreeNode>();
        private ITreeModel _model;
        private TreeNode _root;

        public DataGridTree()
        {
            ItemsSource = _rows;
        }

        /// <summary>
        /// A new model replaces every row with its top-level items, collapsed.
        /// </summary>
        public ITreeModel Model
        {
            get { return _model; }
            set
            {
                _model = value;
                _rows.Clear();
                _root = new TreeNode(this, null, null);
                if (_model != null)
                {
                    foreach (TreeNode node in _root.Children)
                    {
                        _rows.Add(node);
                    }
                }
            }
        }

        /// <summary>
        /// The top-level nodes.
        /// </summary>
        public ReadOnlyCollection<TreeNode> Nodes
        {
            get { return (_root ?? (_root = new TreeNode(this, null, null))).Nodes; }
        }

        internal void InsertRowsBelow(TreeNode node)
        {
            int index = _rows.IndexOf(node);
            if (index < 0)
            {
                return;
            }
            foreach (TreeNode row in node.VisibleDescendants().ToList())
            {
                _rows.Insert(++index, row);
            }
        }

        internal void RemoveRowsBelow(TreeNode node)
        {
            int index = _rows.IndexOf(node);
            if (index < 0)
            {
                return;
            }
            while (index + 1 < _rows.Count && IsBelow(_rows[index + 1], node))
            {
                _rows.RemoveAt(index + 1);
            }
        }

        private static bool IsBelow(TreeNode row, TreeNode node)
        {
            for (TreeNode parent = row.Parent; parent != null; parent = parent.Parent)
            {
                if (parent == node)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
