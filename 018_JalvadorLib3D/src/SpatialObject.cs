using System;
using System.Collections.Generic;
using Jalvador.Lib3D.Model;

namespace Jalvador.Lib3D
{
    /// <summary>
    /// A spatial object (i.e. an object that can exist within a <see cref="Model.IScene"/>.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Name}")]
    public class SpatialObject : ISpatialObject, IDisposable, Render.IRenderable
    {
        protected List<ISpatialObject> _children;
        private long _customState;
        private long _propagatedStateMask;
        private bool _withinAddChild;
        private ISpatialObject _withinRemoveChild;
        private ISpatialObject _parent;
        private bool _withinSetParent;
        private bool _isDisposed;

        public SpatialObject()
        {
        }

        /// <summary>
        /// Gets or sets the name of this object.
        /// </summary>
        public string Name { get; set; }

        public virtual bool HitTestVisible { get; set; } = true;

        #region Local transform

        public virtual SharpDX.Matrix LocalTransform { get; set; } = SharpDX.Matrix.Identity;

        #endregion

        #region Hidden

        /// <summary>
        /// Stored as a bit in CustomState, so changing it goes through that setter and raises
        /// SetModified and any propagation.
        /// </summary>
        public virtual bool Hidden
        {
            get { return EntityFlags.IsOn(CustomState, EntityFlags.Reserved.Hidden); }
            set
            {
                if (value)
                {
                    CustomState |= (long)EntityFlags.Reserved.Hidden;
                }
                else
                {
                    CustomState &= ~(long)EntityFlags.Reserved.Hidden;
                }
            }
        }

        #endregion

        #region ParentLocked

        public bool ParentLocked
        {
            get { return EntityFlags.IsOn(CustomState, EntityFlags.Reserved.ParentLocked); }
            set
            {
                if (value)
                {
                    CustomState |= (long)EntityFlags.Reserved.ParentLocked;
                }
                else
                {
                    CustomState &= ~(long)EntityFlags.Reserved.ParentLocked;
                }
            }
        }

        #endregion

        #region Hierarchy

        /// <summary>
        /// Gets whether this object has its own content.
        /// </summary>
        public virtual bool HasContent => false;

        /// <summary>
        /// Adds extents of this object and its children to the provided extents.
        /// </summary>
        public virtual void AddExtents(ref Extents3D ext)
        {
            if (_children != null)
            {
                foreach (ISpatialObject sp in _children)
                {
                    sp.AddExtents(ref ext);
                }
            }
        }

        #endregion

        #region CustomState

        /// <summary>
        /// Bits that are turned on here and are in the propagated mask are also turned on in the
        /// parent, and the parent's own setter then carries them further up. Bits being turned off
        /// never propagate.
        /// </summary>
        public long CustomState
        {
            get { return _customState; }
            set
            {
                if (_customState != value)
                {
                    // Only bits that change from off to on, and are in the mask, are pushed up;
                    // for example old 0b01, new 0b11, mask 0b10 gives 0b10.
                    long propagatedBitsToClear = _propagatedStateMask & value & ~_customState;
                    _customState = value;
                    SetModified();
                    if (propagatedBitsToClear != 0 && _parent != null)
                    {
                        long parentBitsToClear = ~_parent.CustomState & propagatedBitsToClear;
                        if (parentBitsToClear != 0)
                        {
                            _parent.CustomState |= parentBitsToClear;
                        }
                    }
                }
            }
        }

        public long PropagatedStateMask
        {
            get { return _propagatedStateMask; }
            set
            {
                // The old mask is kept before the new one is stored, so the expression below can
                // find the bits newly added to the mask.
                long oldPropagatedStateMask = _propagatedStateMask;
                _propagatedStateMask = value;

                SetModified();

                long propagatedBitsToClear = value & ~oldPropagatedStateMask & _customState;
                if (propagatedBitsToClear != 0 && _parent != null)
                {
                    long parentBitsToClear = ~_parent.CustomState & propagatedBitsToClear;
                    if (parentBitsToClear != 0)
                    {
                        _parent.CustomState |= parentBitsToClear;
                    }
                }
            }
        }

        #endregion

        #region ChildCollectionChanged

        protected virtual void OnChildCollectionChanged(ISpatialObject child, bool added)
        {
            ChildCollectionChanged?.Invoke(this, child, added);
        }

        public event ChildCollectionChangedHandler ChildCollectionChanged;
        #endregion

        #region Children

        public bool HasChildren => _children != null && _children.Count > 0;

        public IEnumerable<ISpatialObject> Children => _children;

        /// <summary>
        /// Adds the child and sets this node as its parent. Calls where the child is locked, where
        /// the child would form a cycle, or that come back in from Parent are ignored.
        /// </summary>
        public virtual void AddChild(ISpatialObject child)
        {
            if (child == null)
            {
                throw new ArgumentNullException(null, Jalvador.Lib3D.Properties.Localizable.StrChildCannotBeNull);
            }
            if (child.ParentLocked)
            {
                return; // do not try to change the parent
            }
            if (IsChild(child, this))
            {
                return; // circular hierarchy - do not add it to the list.
            }
            if (_children == null)
            {
                _children = new List<ISpatialObject>();
            }

            // Setting child.Parent calls back into AddChild; this flag makes that inner call do
            // nothing so the child is not processed twice.
            if (!_withinAddChild)
            {
                try
                {
                    _withinAddChild = true;

                    // Adding a child that is already present does not duplicate it or raise the
                    // event, but it still marks ChildrenChangedBit.
                    if (!_children.Contains(child))
                    {
                        _children.Add(child);
                        SetModified();
                        OnChildCollectionChanged(child, true);
                    }

                    if (!_withinSetParent)
                    {
                        child.Parent = this;
                    }
                }
                finally
                {
                    _withinAddChild = false;
                }
                // Set after the guard is cleared, so the change bit is raised on the outer call
                // only.
                CustomState |= (long)EntityFlags.Reserved.ChildrenChangedBit;
            }
        }

        public virtual void RemoveChild(ISpatialObject child)
        {
            if (child == null)
            {
                throw new ArgumentNullException(null, Jalvador.Lib3D.Properties.Localizable.StrChildCannotBeNull);
            }
            if (child.ParentLocked)
            {
                return; // do not try to change the parent
            }
            // Parent calls RemoveChild on the old parent while this removal is still running. Only
            // that same child may come back in; any other nested removal throws.
            if (_withinRemoveChild != null)
            {
                if (child != _withinRemoveChild)
                {
                    throw new InvalidOperationException(Jalvador.Lib3D.Properties.Localizable.StrRecursiveRemoveChildCalled);
                }
                // The child has already been taken out of the list, so the nested call has nothing
                // left to do.
                return; // we can safely exit now as we already removed the child from our list.
            }

            // With no child list, nothing is removed and no change bit is set.
            if (_children != null)
            {
                try
                {
                    _withinRemoveChild = child;

                    _children.Remove(child);
                    SetModified();
                    OnChildCollectionChanged(child, false);

                    if (!_withinSetParent)
                    {
                        child.Parent = null;
                    }
                }
                finally
                {
                    _withinRemoveChild = null;
                }
                CustomState |= (long)EntityFlags.Reserved.ChildrenChangedBit;
            }
        }

        public bool HasChild(ISpatialObject child) => _children != null && _children.Contains(child);
        #endregion

        #region Parent

        public ISpatialObject Parent
        {
            get { return _parent; }
            set
            {
                // This setter, AddChild and RemoveChild call one another. The flags
                // _withinSetParent, _withinAddChild and _withinRemoveChild stop that from looping,
                // and a parent-locked object keeps its current parent.
                if (!ReferenceEquals(_parent, value) && !_withinSetParent && !ParentLocked)
                {
                    if (IsChild(this, value))
                    {
                        return; // circular hierarchy - do not change the parent
                    }
                    try
                    {
                        _withinSetParent = true;

                        // get rid of the old link
                        ISpatialObject oldParent = _parent;
                        // The field is set before the old and new parents are told, so their calls
                        // back into this setter see no change and return.
                        _parent = value;

                        // If we were called by removeChild (i.e. _withinRemoveChild == child)
                        // then there's no need to go back and remove the child from the old parent (using removeChild wouldn't do anything)
                        if (oldParent != null && _withinRemoveChild == null)
                        {
                            oldParent.RemoveChild(this);
                        }

                        // And add the new link
                        // If we're going to be called by addChild (i.e. _withinAddChild == true),
                        // then there's no need to go back an add this to the new parent.
                        if (_parent != null && !_withinAddChild)
                        {
                            _parent.AddChild(this);
                        }

                        FireParentChanged(oldParent);
                    }
                    finally
                    {
                        _withinSetParent = false;
                    }
                }
            }
        }

        public event EventHandler<ParentChangedEventArgs> ParentChanged;

        private void FireParentChanged(ISpatialObject oldParent)
        {
            EventHandler<ParentChangedEventArgs> eventHandler = ParentChanged;
            eventHandler?.Invoke(this, new ParentChangedEventArgs(oldParent, _parent));
        }

        /// <summary>
        /// Only a scene node can give a non-null root; a chain with no scene at the top gives null,
        /// and then SetModified does nothing.
        /// </summary>
        public virtual Model.IScene Root => _parent?.Root;

        public IKinematicGroup KinematicGroup { get; set; }

        public virtual void SetModified()
        {
            Root?.SetModified();
        }

        #endregion

        #region Renderable

        public virtual Render.IRenderTarget CreateRenderTarget(I3DEngine engine)
        {
            return new Render.RenderSpatialObject(this, engine);
        }

        #endregion

        #region Utility functions

        /// <summary>
        /// The hash code is cast to uint so negative hashes give no minus sign in the key.
        /// </summary>
        public static string GenerateKeyName(string prefix, object obj)
        {
            return prefix + (uint)obj.GetHashCode();
        }

        public static T FindParentOfType<T>(ISpatialObject obj) where T : class
        {
            for (ISpatialObject par = obj.Parent; par != null; par = par.Parent)
            {
                if (par is T)
                {
                    return (T)(object)par;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches one level breadth-first before going deeper, so a direct child wins over a
        /// deeper match with the same name.
        /// </summary>
        public static ISpatialObject FindChildByName(ISpatialObject root, string name, bool recursive)
        {
            if (root.HasChildren)
            {
                foreach (ISpatialObject child in root.Children)
                {
                    if (String.CompareOrdinal(name, child.Name) == 0)
                    {
                        return child;
                    }
                }
                if (recursive)
                {
                    foreach (ISpatialObject child in root.Children)
                    {
                        ISpatialObject match = FindChildByName(child, name, recursive);
                        if (match != null)
                        {
                            return match;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Represents a delegate that's used to traverse the node contents.
        /// The parameters are the traversed scene owner and the currently visited scene child.
        /// </summary>
        public delegate bool TraverseNodeDelegate<T>(ISpatialObject owner, T child);

        /// <summary>
        /// Traverses the node contents by calling the traverse delegate.
        /// </summary>
        public static bool TraverseNode<T>(ISpatialObject root, TraverseNodeDelegate<T> traverse, bool recursive) where T : class, ISpatialObject
        {
            if (root == null || !root.HasChildren)
            {
                return true;
            }

            // All direct children are visited before any grandchildren; returning false from the
            // delegate stops the whole walk.
            foreach (ISpatialObject child in root.Children)
            {
                if (child is T tchild && !traverse(root, tchild))
                {
                    return false;
                }
            }
            if (recursive)
            {
                foreach (ISpatialObject child in root.Children)
                {
                    if (!TraverseNode(child, traverse, recursive))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the topmost ancestor of type T, starting from the grandparent; the direct parent
        /// is never tested, so a T that is the immediate parent alone gives null.
        /// </summary>
        public static T FindRoot<T>(ISpatialObject node) where T : class, ISpatialObject
        {
            if (node.Parent == null)  // if parent == null it has no grandparent and so null is correct to return.
            {
                return null;
            }
            T root = null;

            // navigate through the parenthood structure searching for nodes of class T.
            for (ISpatialObject treeNode = node.Parent; treeNode.Parent != null; treeNode = treeNode.Parent)
            {
                if (treeNode.Parent is T)
                {
                    root = treeNode.Parent as T;
                }
            }
            return root;
        }

        /// <summary>
        /// Marks this object as disposed.
        /// </summary>
        public virtual void Dispose()
        {
            _isDisposed = true;
        }

        public bool IsDisposed => _isDisposed;

        /// <summary>
        /// True when parent is child itself or one of its ancestors, so attaching child under it
        /// would form a cycle.
        /// </summary>
        public static bool IsChild(ISpatialObject parent, ISpatialObject child)
        {
            // First check if child is actually a child of the parent,
            // if not then we're bound to introduce circular references.
            for (ISpatialObject value = child; value != null; value = value.Parent)
            {
                if (parent == value)
                {
                    return true;
                }
            }
            return false;
        }

        public static void DumpMatrix(string name, SharpDX.Matrix m)
        {
        }

        public static void DumpChildren(ISpatialObject root)
        {
            if (root.HasChildren)
            {
                foreach (ISpatialObject child in root.Children)
                {
                    DumpChildren(child);
                }
            }
        }

        #endregion
    }
}
