/*
 * A leaf spatial object standing for a robot editor in the scene graph. Its extents are the union
 * of every joint's data origin from the RoboEdit it wraps. It has no children, so child operations
 * and the child-change event throw. State is a bit mask in which hidden and parent-locked occupy
 * reserved flags. Bits that become set while included in PropagatedStateMask are also set on the
 * parent. The Parent setter keeps the old and new parents' child lists in step, guarded against
 * re-entry. Dispose only drops the RoboEdit reference, which is exactly what IsDisposed reports.
 */
using System;
using System.Collections.Generic;
using EditorNodeFlags = Jalvador.Lib3D.EntityFlags.Reserved;
using SharpDX;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Model;


namespace Jalvador.PlugIns.Visualization3D.Modes
{
    class RoboEditorNode : ISpatialObject
    {
        /// <summary>
        /// Reserved entity flags reused as the hidden and parent-locked bits inside CustomState.
        /// </summary>
        const EditorNodeFlags hiddenFlag = EditorNodeFlags.Flag0;
        const EditorNodeFlags _ParentLocked = EditorNodeFlags.Flag7;

        private RoboEdit _roboEdit;

        public RoboEditorNode(RoboEdit roboEdit)
        {
            if (roboEdit == null)
                throw new ArgumentNullException("roboEdit");

            _roboEdit = roboEdit;
        }

        public string Name { get; set; }

        public virtual bool Hidden
        {
            get { return EntityFlags.IsOn(CustomState, hiddenFlag); }
            set {
                // Setting or clearing goes through CustomState, so a bit in the propagation mask
                // also reaches the parent.
                if (value)
                    CustomState |= (long)hiddenFlag;
                else
                    CustomState &= ~(long)hiddenFlag;
            }
        }

        public bool ParentLocked
        {
            get { return EntityFlags.IsOn(CustomState, _ParentLocked); }
            set
            {
                if (value)
                    CustomState |= (long)_ParentLocked;
                else
                    CustomState &= ~(long)_ParentLocked;
            }
        }

        public virtual bool HitTestVisible
        {
            get;
            set;
        }

        public virtual bool HasContent
        {
            get { return true; }
        }

        /// <summary>
        /// Adds nothing once disposed, since the RoboEdit reference is then null.
        /// </summary>
        public virtual void AddExtents(ref Extents3D ext)
        {
            if (_roboEdit != null)
            {
                foreach (JointModifier joint in _roboEdit.AllJoints)
                {
                    joint.DataOrigin.AddExtents(ref ext);
                }
            }
        }

        public virtual Matrix LocalTransform
        {
            get;
            set;
        }

        private long _customState;
        public long CustomState
        {
            get { return _customState; }
            set
            {
                if (_customState != value)
                {
                    // Only bits that are newly turned on and present in the mask propagate.
                    // Clearing a bit never propagates. For example, with mask 0b100, going from
                    // 0b001 to 0b101 pushes 0b100 to the parent.
                    long propagateToParent = _propagatedStateMask & value & ~_customState;
                    _customState = value;
                    if (propagateToParent != 0 && _parent != null)
                    {
                        // Only bits the parent lacks are OR-ed in, so the parent's setter is not
                        // invoked when it already has them.
                        long missing = ~_parent.CustomState & propagateToParent;
                        if (missing != 0)
                            _parent.CustomState |= missing;
                    }
                }
            }
        }

        private long _propagatedStateMask;
        public long PropagatedStateMask
        {
            get { return _propagatedStateMask; }
            set
            {
                // Bits newly added to the mask that are already on locally are pushed to the
                // parent at once. For example, with state 0b110, changing the mask from 0b010 to
                // 0b110 pushes 0b100.
                long propagateToParent = value & ~_propagatedStateMask & _customState;
                _propagatedStateMask = value;
                if (propagateToParent != 0 && _parent != null)
                {
                    long present = ~_parent.CustomState & propagateToParent;
                    if (present != 0)
                        _parent.CustomState |= present;
                }
            }
        }

        public event ChildCollectionChangedHandler ChildCollectionChanged
        {
            // Subscribing or unsubscribing throws, because this node never has children.
            add { throw new NotSupportedException(); }
            remove { throw new NotSupportedException(); }
        }

        public bool HasChildren
        {
            get { return false; }
        }

        public IEnumerable<ISpatialObject> Children
        {
            // Returns null rather than an empty sequence, so callers should check HasChildren
            // first.
            get { return null; }
        }

        public virtual void AddChild(ISpatialObject child)
        {
            throw new NotSupportedException();
        }

        public virtual void RemoveChild(ISpatialObject child)
        {
            throw new NotSupportedException();
        }

        public virtual bool HasChild(ISpatialObject child)
        {
            throw new NotSupportedException();
        }

        private ISpatialObject _parent;
        public ISpatialObject Parent
        {
            get { return _parent; }
            set
            {
                // The parent's AddChild or RemoveChild may set Parent back on this node. The
                // _withinSetParent flag makes such nested sets a no-op and is reset in finally
                // even if a call throws.
                if (_parent != value && !_withinSetParent)
                {
                    try
                    {
                        _withinSetParent = true;
                        ISpatialObject oldParent = _parent;
                        // The field is updated before notifying either parent, so both see the new
                        // value if they read it.
                        _parent = value;
                        if (oldParent != null)
                            oldParent.RemoveChild(this);
                        if (_parent != null)
                            _parent.AddChild(this);
                        FireParentChanged(oldParent);
                    }
                    finally
                    {
                        _withinSetParent = false;
                    }
                }
            }
        }

        private bool _withinSetParent;

        public event EventHandler<ParentChangedEventArgs> ParentChanged;
        void FireParentChanged(ISpatialObject oldParent)
        {
            ParentChanged?.Invoke(this, new ParentChangedEventArgs(oldParent, _parent));
        }

        public IScene Root
        {
            get
            {
                // Null while the node has no parent.
                return _parent?.Root;
            }
        }

        public IKinematicGroup KinematicGroup { get; set; }

        public virtual void Dispose()
        {
            _roboEdit = null;
        }

        public bool IsDisposed
        {
            get { return (_roboEdit == null); }
        }
    }
}
