/*
 * Builds a tree of deferred import steps that can be displayed, switched off and then executed in
 * order. Add attaches a child to a parent node. With a null parent it runs the action immediately
 * instead, so the same import code can either preview or apply changes. ExecuteRecursive runs
 * enabled nodes depth-first, each node's action before its children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.BaseLib;

namespace Jalvador.TGDLib
{
    public class ImportAction : NotifyPropertyChangedBase
    {
        private bool _isEnabled = true;

        private List<ImportAction> _children = new List<ImportAction>();

        private ImportActionFlags _flags;

        /// <summary>
        /// Depth in the tree: the public constructor gives 0 and each Add gives the parent's level
        /// plus 1.
        /// </summary>
        public int Level { get; private set; }

        public string Title { get; private set; }

        /// <summary>
        /// Appends the titles of direct children, skipping untitled ones. For example, "Width" with
        /// children "Update enum type" and "Update attribs" gives "Width - Update enum type, Update
        /// attribs".
        /// </summary>
        public string TitleWithChildren
        {
            get
            {
                string title = Title;

                if (_children.Count > 0)
                {
                    bool isFirst = true;

                    foreach (ImportAction action in _children)
                    {
                        if (action.Title != null)
                        {
                            title += (isFirst) ? " - " : ", ";
                            title += action.Title;

                            isFirst = false;
                        }
                    }
                }

                return title;
            }
        }

        public Action Action { get; private set; }

        public bool CanDisable
        {
            get { return _flags.HasFlag(ImportActionFlags.Optional); }
        }

        /// <summary>
        /// True when this node or any descendant carries the Change flag; IsWarning below works the
        /// same way.
        /// </summary>
        public bool IsChange
        {
            get
            {
                return (_flags.HasFlag(ImportActionFlags.Change) || _children.Any(c => c.IsChange));
            }
        }

        public bool IsWarning
        {
            get
            {
                return (_flags.HasFlag(ImportActionFlags.Warning) || _children.Any(c => c.IsWarning));
            }
        }

        public ImportActionFlags Flags
        {
            get { return _flags; }
        }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;

                    NotifyPropertyChanged("IsEnabled");
                }
            }
        }

        /// <summary>
        /// An untitled node is never shown; a titled node is shown only when it has an action or
        /// some visible descendant.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return (Title != null) && ((Action != null) || Children.Any(a => a.IsVisible));
            }
        }

        public List<ImportAction> Children
        {
            get { return _children; }
        }

        public ImportAction() : this(null, ImportActionFlags.None, 0, null) { }
        private ImportAction(Action action, ImportActionFlags flags, int level, string title)
        {
            Action = action;
            Title = title;
            Level = level;
            _flags = flags;
        }

        /// <summary>
        /// Returns the new child, or null when parent is null. A caller that nests further Adds
        /// under that null result therefore also runs those actions immediately.
        /// </summary>
        public static ImportAction Add(ImportAction parent, ImportActionFlags flags, string title, Action action = null)
        {
            if (parent != null)
            {
                ImportAction action2 = new ImportAction(action, flags, parent.Level + 1, title);

                parent._children.Add(action2);

                return action2;
            }

            action?.Invoke();

            return null;
        }
        /// <summary>
        /// Arguments are captured now and passed when the node executes, so a queued action acts on
        /// the objects given at queue time.
        /// </summary>
        public static ImportAction Add<T>(ImportAction parent, ImportActionFlags flags, string title, Action<T> action, T p)
        {
            return Add(parent, flags, title, () => action(p));
        }
        public static ImportAction Add<T1, T2>(ImportAction parent, ImportActionFlags flags, string title, Action<T1, T2> action, T1 p1, T2 p2)
        {
            return Add(parent, flags, title, () => action(p1, p2));
        }
        public static ImportAction Add<T1, T2, T3>(ImportAction parent, ImportActionFlags flags, string title, Action<T1, T2, T3> action, T1 p1, T2 p2, T3 p3)
        {
            return Add(parent, flags, title, () => action(p1, p2, p3));
        }

        /// <summary>
        /// A disabled node skips both its own action and its whole subtree.
        /// </summary>
        public void ExecuteRecursive()
        {
            if (_isEnabled)
            {
                Action?.Invoke();

                foreach (ImportAction action in _children)
                {
                    action.ExecuteRecursive();
                }
            }
        }
    }
}
