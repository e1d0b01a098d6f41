using System;
using System.Collections.Generic;
using SharpDX;
using Jalvador.Lib3D.Render;
using Jalvador.Lib3D.Properties;

namespace Jalvador.Lib3D
{
	
	/// <summary>
	/// Tree node with a two-way parent/child link; AddChild, RemoveChild and Parent call each other
	/// and use the within-call fields to stop the recursion.
	/// </summary>
	public class SpatialObject : ISpatialObject
	{
		#region Fields
		
		// State flag set whenever the children collection changes
		private const long ContentModifiedFlag = 64L;

		// All child objects, if any
		protected List<ISpatialObject> _children;

		// State flags
		private long _customState;
		
		// Propagated state mask
		private long _propagatedStateMask;
		
		// True if currently within the AddChild method
		private bool _withinAddChild;

		// If not null, points at the node that is currently passed in call to RemoveChild; otherwise null
		private ISpatialObject _withinRemoveChild;
		
		// The parent object
		private ISpatialObject _parent;
		
		// True if currently within the SetParent method
		private bool _withinSetParent;

		// True if this instance is disposed
		private bool _isDisposed;

		#endregion Fields

		#region Constructor

		/// <summary>
		/// Constructs a default SpatialObject
		/// </summary>
		public SpatialObject()
		{
			//new default transform
			HitTestVisible = true;
			LocalTransform = Matrix.Identity;
		}

		#endregion Constructor

		#region Properties

		/// <summary>
		/// this objects name
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or Sets whether this instance is hidden.
		/// When hidden, the instance does not render nor does it contribute to extents etc.
		/// </summary>
		public virtual bool Hidden
		{
			get
			{
				return EntityFlags.IsOn(CustomState, EntityFlags.Reserved.Hidden);
			}
			set
			{
				if (value) CustomState |= EntityFlags.Reserved.Hidden;
				else CustomState &= ~EntityFlags.Reserved.Hidden;
			}
		}

		/// <summary>
		/// Gets or sets whether the instance can be hit tested with a mouse click
		/// </summary>
		public virtual bool HitTestVisible { get; set;  }

		#endregion Properties

		#region Public Methods
		
		public virtual bool HasContent
		{
			get { return false; }
		}

		/// <summary>
		/// Implements ISpatialObject.AddExtents
		/// </summary>
		public virtual void AddExtents(ref Extents3D ext)
		{
			if (_children != null)
			{
				foreach (var child in _children)
				{
					child.AddExtents(ref ext);
				}
			}
		}

		/// <summary>
		/// The local transformation
		/// </summary>
		public virtual Matrix LocalTransform { get; set;  }

		/// <summary>
		/// Custom state flags
		/// </summary>
		public long CustomState
		{
			get
			{
				return _customState;
			}
			set
			{
				if (_customState == value)
				{
					// No change
					return;
				}

				// Check if we have something to propagate to the parent control
				var toPropagate = _propagatedStateMask & value & (~_customState);

				// Save new state
				_customState = value;

				if (toPropagate == 0 || _parent == null)
				{
					// Nothing to propagate
					return;
				}

				// Check to see what has already been reported back to the parent
				var toPropagateMissing = (~_parent.CustomState) & toPropagate;

				if (toPropagateMissing != 0)
				{
					// Parent was missing some of the state we should change, add them
					_parent.CustomState = _parent.CustomState | toPropagateMissing;
				}
			}
		}

		/// <summary>
		/// Indentifies which CustomState values should be propagated to Parent
		/// </summary>
		public long PropagatedStateMask
		{
			get
			{
				return _propagatedStateMask;
			}
			set
			{
				// Check if we have something to propagate to the parent control
				var toPropagate = value & (~_propagatedStateMask) & _customState;

				_propagatedStateMask = value;
				if (toPropagate == 0 || _parent == null)
				{
					// Nothing to propagate
					return;
				}

				// Check to see what has already been reported back to the parent
				var toPropagateMissing = (~_parent.CustomState) & toPropagate;

				if (toPropagateMissing != 0)
				{
					_parent.CustomState = _parent.CustomState | toPropagateMissing;
				}
			}
		}

		/// <summary>
		/// Returns true if this instance has any child objects
		/// </summary>
		public bool HasChildren
		{
			get { return _children != null && _children.Count > 0; }
		}

		/// <summary>
		/// Gets the child objects as an IEnumerable 
		/// </summary>
		public IEnumerable<ISpatialObject> Children
		{
			// Null until the first AddChild, so callers should check HasChildren first.
			get { return _children; }
		}

		/// <summary>
		/// Adds the specified child object, updating the parent to this object
		/// </summary>
		public virtual void AddChild(ISpatialObject child)
		{
			//validate
			if (child == null) throw new ArgumentNullException(null, Localizable.StrChildCannotBeNull);
			
			// Ensure children collection created
			if (_children == null)
			{
				_children = new List<ISpatialObject>();
			}

			// A reentrant call from the child's Parent setter returns here without adding twice or
			// raising the flag twice.
			if (!_withinAddChild)
			{
				try
				{
					// Mark that we're within AddChild
					_withinAddChild = true;

					// Add child
					if (!_children.Contains(child))
					{
						_children.Add(child);
					}

					// Ensure ownership iff SetParent is not in action
					if (!_withinSetParent)
					{
						// Assigning Parent detaches the child from its old parent and raises
						// ParentChanged.
						child.Parent = this;
					}
				}
				finally
				{
					_withinAddChild = false;
				}

				// NB - this can't go in the try block, since that would allow App.DispatcherUnhandledException to
				// perform tree operations.
				CustomState = CustomState | ContentModifiedFlag;
			}
		}
			

		/// <summary>
		/// Removes the specified child object, updating the parent to null
		/// </summary>
		public virtual void RemoveChild(ISpatialObject child)
		{
			if (child == null)
			{
				throw new ArgumentNullException(null, Localizable.StrChildCannotBeNull);
			}

			if (_withinRemoveChild != null)
			{
				// Only a reentrant call for the same child is allowed; it comes back through
				// child.Parent = null and is ignored.
				if (child != _withinRemoveChild)
				{
					throw new InvalidOperationException(Localizable.StrRecursiveRemoveChildCalled);
				}

				return;
			}

			// When no child was ever added, nothing changes and no flag is raised.
			if (_children != null)
			{
				try
				{
					_withinRemoveChild = child;

					_children.Remove(child);

					// Clear ownership iff SetParent is not in action
					if (!_withinSetParent)
					{
						child.Parent = null;
					}
				}
				finally
				{
					_withinRemoveChild = null;
				}

				// NB - this can't go in the try block, since that would allow App.DispatcherUnhandledException to
				// perform tree operations.
				CustomState = CustomState | ContentModifiedFlag;
			}
		}

		/// <summary>
		/// The Parent framework element in the object tree.
		/// </summary>
		public ISpatialObject Parent
		{
			get
			{
				return _parent;
			}
			set
			{
				// The flag stops a second assignment while AddChild or RemoveChild calls back into
				// this setter.
				if (_parent != value && !_withinSetParent)
				{
					try
					{
						_withinSetParent = true;

						var oldParent = _parent;

						// Update parent field
						_parent = value;

						// Clear old parent if existed
						if (oldParent != null && _withinRemoveChild == null)
						{
							oldParent.RemoveChild(this);
						}

						// Set new parent
						if (_parent != null && !_withinAddChild)
						{
							_parent.AddChild(this);
						}
						
						// Fire event
						FireParentChanged(oldParent);
					}
					finally
					{
						_withinSetParent = false;
					}
				}
			}
		}

		/// <summary>
		/// Event changed when the parent of this node changes
		/// </summary>
		public event EventHandler<ParentChangedEventArgs> ParentChanged;

		void FireParentChanged(ISpatialObject oldParent)
		{
			var handler = ParentChanged;
			if (handler != null)
			{
				handler(this, new ParentChangedEventArgs(oldParent, _parent));
			}
		}
		#endregion Public Methods

		#region Rendering
		public virtual IRenderTarget CreateRendererTarget(RenderDevice device)
		{
			return new RenderSpatialObject(this, device);
		}

		#endregion Rendering
		
		#region Helpers
		
		public static string GenerateKeyName(string prefix, object obj)
		{
			// Built from the hash code, so two objects can get the same key.
			return prefix + obj.GetHashCode();
		}
		
		public static T FindParentOfType<T>(ISpatialObject obj) where T : class 
		{
			var p = obj.Parent;
			while (p != null)
			{
				if (p is T) return (T)p;
				p = p.Parent;
			}
			return null;
		}
		
		public static ISpatialObject FindChildByName(ISpatialObject root, string name, bool recursive)
		{
			if(root.HasChildren)
			{
				foreach(var child in root.Children )
				{
					// Direct children are checked before any deeper level, so the shallowest match
					// wins.
					if(string.CompareOrdinal(name, child.Name)==0) return child;
				}
				if(recursive)
				{
					foreach(var child in root.Children )
					{
						var r = FindChildByName(child, name, recursive);
						if(r != null) return r;
					}
				}
			}
			return null;
		}
		
		public delegate bool TraverseNodeDelegate<T>(ISpatialObject owner, T child);
		
		public static bool TraverseNode<T>(ISpatialObject root, TraverseNodeDelegate<T> traverse, bool recursive) where T: class, ISpatialObject
		{
			if (root == null || !root.HasChildren) return true;
			
			foreach(var child in root.Children )
			{
				var childOfType = child as T;
				if(childOfType != null)
				{
					// A false from the callback stops the whole walk and is passed up as false.
					if(!traverse(root, childOfType)) return false;
				}
			}
			
			if(recursive)
			{
				foreach(var child in root.Children )
				{
					if(!TraverseNode(child, traverse, recursive)) return false;
				}
			}
			
			return true;
		}
		
		public static T FindRoot<T>(ISpatialObject node) where T: class, ISpatialObject
		{
			// The node itself and its direct parent are never returned; the highest match above
			// that wins.
			if (node.Parent == null) return null;
			
			T root = null;
			var p = node.Parent;
			while (p.Parent != null)
			{
				if(p.Parent is T) root = p.Parent as T;
				p = p.Parent;
			}
			return root;
		}
		
		#endregion Helpers
		
		#region IDisposable interface

		/// <summary>
		/// Destroys the D3Object
		/// </summary>
		public virtual void Dispose()
		{
			_isDisposed = true;
		}

		/// <summary>
		/// Read the disposed state of the geometry
		/// </summary>
		public bool IsDisposed { get { return _isDisposed; } }

		#endregion //IDisposable interface
		
		#region Debug
		public static void DumpMatrix(string name, Matrix m)
		{
		}
		
		public static void DumpChildren(ISpatialObject root)
		{
			if (root.HasChildren)
			{
				foreach (var child in root.Children)
				{
					DumpChildren(child);
				}
			}
		}

		#endregion Debug
	}
}
