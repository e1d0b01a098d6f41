/*
 * Edits a robot joint through a working copy that is shown as its own render joint, so a UI can
 * bind to string and numeric properties while the model joint stays unchanged until commit. The
 * constructor clones the target's model joint into a TempJoint, and SyncWithModelData loads the
 * nine ValueField_F parsers from that copy. Each string setter parses into its field and writes
 * into the copy only when parsing succeeds, then raises change notifications. Reparenting through
 * SetParent and part children collected as Assoc entries are recorded as Changes flags. Apply
 * writes the copy, the parent and the part associations back to the target joint and its visual.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Model;
using Jalvador.Lib3D.Render;
using Jalvador.MathLib;
using Jalvador.PlugIns.Visualization3D.Modes;
using Jalvador.SharedLibrary;
using SharpDX;
using Jalvador.PlugIns.Visualization3D;
using LocaleModel = Jalvador.PlugIns.Visualization3D.Properties.Localizable;
using SLocale = Jalvador.SharedLibrary.Properties.Localizable;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
	internal class JointModifier : RenderJoint, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;


		/// <summary>
		/// Copies the event into a local before the null check, so a handler removed between the
		/// check and the call cannot cause a null invocation. CallerMemberName lets setters omit
		/// the property name.
		/// </summary>
		protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
		{
			var handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Bit flags OR-ed into _changes for edits that the field-by-field comparison in IsModified
		/// cannot detect. ClearModifiedState keeps only NewJoint.
		/// </summary>
		[Flags]
		private enum Changes
		{
			None = 0,
			NewJoint = 1,
			Parent = 2,
			Associations = 4,
		}


		/// <summary>
		/// Working copy of a model joint that is not attached to any robot. Its SetModified reports
		/// to the engine and does not call the base implementation.
		/// </summary>
		public class TempJoint : Joint
		{
			Jalvador.Lib3D.I3DEngine _engine;

			/// <summary>
			/// With a null prototype the copy gets the default joint type, the ±60 limits and a
			/// zero of 0. Otherwise it copies the limits through the base constructor, then copies
			/// the name, type, frame and current movement. A null engine throws only after the base
			/// constructor has already run.
			/// </summary>
			public TempJoint(Joint prototype, Jalvador.Lib3D.I3DEngine engine) : base(
				(prototype == null) ? default(Joint.JointType) : prototype.Type, 
				(prototype == null) ? DefaultMaxMovement : prototype.MaxMovement, 
				(prototype == null) ? DefaultMinMovement : prototype.MinMovement, 				
				(prototype == null) ? 0.0f : prototype.ZeroMovement)
			{
				if (engine == null)
				{
					throw new ArgumentNullException("engine");
				}

				_engine = engine;

				if (prototype != null)
				{
					Name = prototype.Name;

					Type = prototype.Type;
					SetWorldToLocal(prototype.BasePoint, prototype.Axis, prototype.AxisX);
					MoveTo(prototype.Movement, true);
				}

				// Uses the same Reserved2 flag that the base point setters raise on this copy and
				// on the context's data object.
				PropagatedStateMask = (long)Jalvador.Lib3D.EntityFlags.Reserved.Reserved2;
			}


			/// <summary>
			/// The explicit cast throws InvalidCastException if the engine does not implement
			/// IModifiable.
			/// </summary>
			public override void SetModified()
			{
				if (_engine != null)
				{
					((Jalvador.SharedLibrary.IModifiable)_engine).SetModified();
				}
			}
		};

		/// <summary>
		/// Movement limits used when the TempJoint has no prototype.
		/// </summary>
		public const float DefaultMaxMovement = 60.0f;
		public const float DefaultMinMovement = -60.0f;

		/// <summary>
		/// The same object as this visual's DataOrigin. Every edit is written here, never straight
		/// to _target.
		/// </summary>
		TempJoint _tmpJoint;

		/// <summary>
		/// Parsers behind the string properties. Each one holds the text entered, a HasError flag
		/// and a Value, which Validate, IsModified and Apply read.
		/// </summary>
		ValueField_F _baseX;
		ValueField_F _baseY;
		ValueField_F _baseZ;
		ValueField_F _orientationX;
		ValueField_F _orientationY;
		ValueField_F _orientationZ;
		ValueField_F _maxMovement;
		ValueField_F _minMovement;
		ValueField_F _zeroAt;

		/// <summary>
		/// Links a model part's visual to the visual that owned it when editing began and to the
		/// visual it is attached to now. IsAssociated is true only while that current parent is a
		/// JointModifier.
		/// </summary>
		internal class Assoc : NotifyPropertyChangedBase
		{
			private Lib3D.Render.IRenderTarget _originalParentVisual;
			private Lib3D.Render.IRenderTarget _parentVisual;


			public Lib3D.Render.IRenderTarget OriginalParentVisual
			{
				get { return _originalParentVisual; }
			}

			public Lib3D.Render.IRenderTarget ParentVisual
			{
				get
				{
					return _parentVisual;
				}
			}


			/// <summary>
			/// Removes the visual from its current parent before attaching it to the new one. It is
			/// added only if it is not already a child, and then ParentVisual and IsAssociated are
			/// raised. Passing the current parent does nothing.
			/// </summary>
			public void AssociateTo(Lib3D.Render.IRenderTarget newParent)
			{
				if (_parentVisual != newParent)
				{
					if (_parentVisual != null) _parentVisual.RemoveChild(Visual);

					_parentVisual = newParent;

					if (!_parentVisual.HasChild(Visual)) _parentVisual.AddChild(Visual);

					NotifyPropertyChanged("ParentVisual");
					NotifyPropertyChanged("IsAssociated");
				}
			}

			public Lib3D.Render.IRenderTarget Visual
			{
				get;
				private set;
			}


			/// <summary>
			/// Hidden and visible are opposites, so Hidden == value means the requested state
			/// differs from the current one. Sets Hidden on both the visual and its data origin,
			/// then asks a JointModifier parent to refresh its IsVisible, which is derived from all
			/// its associations.
			/// </summary>
			public bool IsVisible
			{
				get
				{
					return !Visual.Hidden;
				}
				set
				{
					if (Visual.Hidden == value)
					{
						Visual.DataOrigin.Hidden = Visual.Hidden = !value;
						NotifyPropertyChanged("IsVisible");
						var jVisual = ParentVisual as JointModifier;
						if (jVisual != null)
							jVisual?.NotifyPropertyChanged("IsVisible");
					}
				}
			}

			/// <summary>
			/// Reads UserHighlight from CombinedCustomState but sets or clears it only in the
			/// visual's own CustomState.
			/// </summary>
			public bool IsSelected
			{
				get
				{
					return EntityFlags.IsOn(Visual.CombinedCustomState, EntityFlags.Reserved.UserHighlight);
				}
				set
				{
					if (value != IsSelected)
					{
						if (value)
							Visual.CustomState |= (long)EntityFlags.Reserved.UserHighlight;
						else
							Visual.CustomState &= ~(long)EntityFlags.Reserved.UserHighlight;
						NotifyPropertyChanged("IsSelected");
					}
				}
			}

			public long CustomState
			{
				get
				{
					return Visual.CustomState;
				}
				set
				{
					Visual.CustomState = value;
				}
			}

			public Lib3D.ISpatialObject DataOrigin
			{
				get
				{
					return Visual.DataOrigin;
				}
			}

			public bool IsAssociated
			{
				get
				{
					return ParentVisual is JointModifier;
				}
			}

			/// <summary>
			/// The visual must already be a child of originalParentVisual, otherwise
			/// ArgumentException is thrown. A null currentOwner leaves ParentVisual null, so
			/// IsAssociated is false until AssociateTo is called. The null checks run with the
			/// original parent first, then the visual.
			/// </summary>
			public Assoc(Lib3D.Render.IRenderTarget originalParentVisual, Lib3D.Render.IRenderTarget currentOwner, Lib3D.Render.IRenderTarget visual)
			{
				if (originalParentVisual == null)
				{
					throw new ArgumentNullException(null, LocaleModel.StrOriginalParentVisualCannotBeNull);
				}
				_originalParentVisual = originalParentVisual;

				if (visual == null)
				{
					throw new ArgumentNullException(null, LocaleModel.StrNewParentCannotBeNull);
				}

				if (originalParentVisual.HasChildren && originalParentVisual.HasChild(visual))
				{
					if (currentOwner != null)
					{
						_parentVisual = currentOwner;
					}

					Visual = visual;
				}
				else
				{
					throw new ArgumentException(LocaleModel.StrNoChildParentRelationshipDetected);
				}
			}
		};

		/// <summary>
		/// _parent is the visual chosen through SetParent. _target and _targetVisual are the real
		/// model joint and its visual, changed only in Apply. _targetParentVisual is the target
		/// visual's parent as given at construction.
		/// </summary>
		ObservableCollectionEx<Assoc> _associations;
		Changes _changes;
		Lib3D.Render.IRenderTarget _parent;
		Lib3D.Render.IRenderTarget _targetParentVisual;
		string _jointDefinitionError;
		RenderJoint _targetVisual;
		Jalvador.Lib3D.Model.Joint _target;
		ICadRoboEditContext _context;

		/// <summary>
		/// Edits a working copy of the target joint; the target itself changes only in Apply. A
		/// target joint without a model parent has not been added to the robot yet (NewJoint).
		/// </summary>
		public JointModifier(RenderJoint target, Lib3D.Render.IRenderTarget targetParentVisual, ICadRoboEditContext context, Jalvador.Lib3D.I3DEngine engine)
			: base(new TempJoint(target.DataOrigin as Joint, engine), engine)
		{
			// DataOrigin here is the TempJoint passed to the base constructor, so the cast
			// recovers the working copy.
			_tmpJoint = (TempJoint)DataOrigin;
			_targetVisual = target;
			_target = target.DataOrigin as Joint;
			_targetParentVisual = targetParentVisual;
			_context = context;

			_baseX = new ValueField_F();
			_baseY = new ValueField_F();
			_baseZ = new ValueField_F();
			_orientationX = new ValueField_F();
			_orientationY = new ValueField_F();
			_orientationZ = new ValueField_F();
			_maxMovement = new ValueField_F();
			_minMovement = new ValueField_F();
			_zeroAt = new ValueField_F();
			// Must run after the parsers are created, because it writes their Value from the copy.
			SyncWithModelData();

			// Apply unsubscribes both handlers, so once committed the modifier no longer tracks
			// its children.
			_associations = new ObservableCollectionEx<Assoc>();
			_associations.CollectionChanging += OnAssociationCollectionChanging;
			ChildCollectionChanged += OnChildCollectionChanged;

			// NewJoint survives ClearModifiedState. IsModified therefore stays true for a joint
			// not yet added until Apply resets _changes.
			if (_target.Parent == null)
			{
				_changes = Changes.NewJoint;
			}
		}


		public JointModifier.TempJoint Edited
		{
			get
			{
				return _tmpJoint;
			}
		}
		public ObservableCollectionEx<Assoc> Associations
		{
			get
			{
				return _associations;
			}
		}

        /// <summary>
        /// Rebuilds the local frame from the new point with the current axes and resizes the
        /// arrows. It then copies the components into the three parsers so the string views match,
        /// and sets Reserved2 on the copy and on the context's data object; orientation edits do
        /// not set this flag.
        /// </summary>
        public SharpDX.Vector3 JointBase
        {
            get
            {
                return _tmpJoint.BasePoint;
            }
            set
            {
                var newValue = value;
                if (_tmpJoint.BasePoint != newValue)
                {
                    _tmpJoint.SetWorldToLocal(newValue, _tmpJoint.Axis, _tmpJoint.AxisX);
                    UpdateArrowSize();
                    NotifyPropertyChanged();
                    _baseX.Value = _tmpJoint.BasePoint.X;
                    _baseY.Value = _tmpJoint.BasePoint.Y;
                    _baseZ.Value = _tmpJoint.BasePoint.Z;
                    NotifyPropertyChanged("JointBaseX");
                    NotifyPropertyChanged("JointBaseY");
                    NotifyPropertyChanged("JointBaseZ");
                    NotifyPropertyChanged("IsValid");
                    _tmpJoint.CustomState |= (long)EntityFlags.Reserved.Reserved2;
                    _context.DataObject.CustomState |= (long)EntityFlags.Reserved.Reserved2;
                }
            }
        }
        /// <summary>
        /// Unparsable text is still stored and raised as JointBaseX so the UI shows it. In that
        /// case the base point stays untouched and the JointBase, IsValid and Reserved2 updates are
        /// skipped. Example: entering 12.5 replaces only X, keeping the current Y and Z.
        /// </summary>
        public string JointBaseX
        {
            get
            {
                return _baseX.ValueAsString;
            }
            set
            {
                var newValue = value;
                if (_baseX.ValueAsString != newValue)
                {
                    _baseX.ValueAsString = newValue;
                    if (!_baseX.HasError)
                    {
                        var tmpV = _tmpJoint.BasePoint;
                        tmpV.X = _baseX.Value;
                        _tmpJoint.SetWorldToLocal(tmpV, _tmpJoint.Axis, _tmpJoint.AxisX);
                        UpdateArrowSize();
                    }
                    NotifyPropertyChanged();
                    if (!_baseX.HasError)
                    {
                        NotifyPropertyChanged("JointBase");
                        NotifyPropertyChanged("IsValid");
                        _tmpJoint.CustomState |= (long)EntityFlags.Reserved.Reserved2;
                        _context.DataObject.CustomState |= (long)EntityFlags.Reserved.Reserved2;
                    }
                }
            }
        }
        /// <summary>
        /// Same flow as JointBaseX, for the Y component.
        /// </summary>
        public string JointBaseY
        {
            get
            {
                return _baseY.ValueAsString;
            }
            set
            {
                var newValue = value;
                if (_baseY.ValueAsString != newValue)
                {
                    _baseY.ValueAsString = newValue;
                    if (!_baseY.HasError)
                    {
                        var tmpV = _tmpJoint.BasePoint;
                        tmpV.Y = _baseY.Value;
                        _tmpJoint.SetWorldToLocal(tmpV, _tmpJoint.Axis, _tmpJoint.AxisX);
                        UpdateArrowSize();
                    }
                    NotifyPropertyChanged();
                    if (!_baseY.HasError)
                    {
                        NotifyPropertyChanged("JointBase");
                        NotifyPropertyChanged("IsValid");
                        _tmpJoint.CustomState |= (long)EntityFlags.Reserved.Reserved2;
                        _context.DataObject.CustomState |= (long)EntityFlags.Reserved.Reserved2;
                    }
                }
            }
        }
        /// <summary>
        /// Same flow as JointBaseX, for the Z component.
        /// </summary>
        public string JointBaseZ
        {
            get
            {
                return _baseZ.ValueAsString;
            }
            set
            {
                var newValue = value;
                if (_baseZ.ValueAsString != newValue)
                {
                    _baseZ.ValueAsString = newValue;
                    if (!_baseZ.HasError)
                    {
                        var tmpV = _tmpJoint.BasePoint;
                        tmpV.Z = _baseZ.Value;
                        _tmpJoint.SetWorldToLocal(tmpV, _tmpJoint.Axis, _tmpJoint.AxisX);
                        UpdateArrowSize();
                    }
                    NotifyPropertyChanged();
                    if (!_baseZ.HasError)
                    {
                        NotifyPropertyChanged("JointBase");
                        NotifyPropertyChanged("IsValid");
                        _tmpJoint.CustomState |= (long)EntityFlags.Reserved.Reserved2;
                        _context.DataObject.CustomState |= (long)EntityFlags.Reserved.Reserved2;
                    }
                }
            }
        }
        /// <summary>
        /// Like JointBase but for the axis, passing AxisX through unchanged. The components are
        /// read back from the copy after SetWorldToLocal, so the strings show the axis as the joint
        /// holds it.
        /// </summary>
        public SharpDX.Vector3 JointOrientation
        {
            get
            {
                return _tmpJoint.Axis;
            }
            set
            {
                var newValue = value;
                if (_tmpJoint.Axis != newValue)
                {
                    _tmpJoint.SetWorldToLocal(_tmpJoint.BasePoint, newValue, _tmpJoint.AxisX);
                    UpdateArrowSize();
                    NotifyPropertyChanged();
                    _orientationX.Value = _tmpJoint.Axis.X;
                    _orientationY.Value = _tmpJoint.Axis.Y;
                    _orientationZ.Value = _tmpJoint.Axis.Z;
                    NotifyPropertyChanged("JointOrientationX");
                    NotifyPropertyChanged("JointOrientationY");
                    NotifyPropertyChanged("JointOrientationZ");
                    NotifyPropertyChanged("IsValid");
                }
            }
        }
        /// <summary>
        /// A zero component is accepted here. An axis with every component at zero is caught only
        /// by the length check in Validate.
        /// </summary>
        public string JointOrientationX
        {
            get
            {
                return _orientationX.ValueAsString;
            }
            set
            {
                var newValue = value;
                if (_orientationX.ValueAsString != newValue)
                {
                    _orientationX.ValueAsString = newValue;
                    if (!_orientationX.HasError)
                    {
                        var tmpV = _tmpJoint.Axis;
                        tmpV.X = _orientationX.Value;
                        _tmpJoint.SetWorldToLocal(_tmpJoint.BasePoint, tmpV, _tmpJoint.AxisX);
                        UpdateArrowSize();
                    }
                    NotifyPropertyChanged();
                    if (!_orientationX.HasError)
                    {
                        NotifyPropertyChanged("JointOrientation");
                        NotifyPropertyChanged("IsValid");
                    }
                }
            }
        }
        public string JointOrientationY
        {
            get
            {
                return _orientationY.ValueAsString;
            }
            set
            {
                var newValue = value;
                if (_orientationY.ValueAsString != newValue)
                {
                    _orientationY.ValueAsString = newValue;
                    if (!_orientationY.HasError)
                    {
                        var tmpV = _tmpJoint.Axis;
                        tmpV.Y = _orientationY.Value;
                        _tmpJoint.SetWorldToLocal(_tmpJoint.BasePoint, tmpV, _tmpJoint.AxisX);
                        UpdateArrowSize();
                    }
                    NotifyPropertyChanged();
                    if (!_orientationY.HasError)
                    {
                        NotifyPropertyChanged("JointOrientation");
                        NotifyPropertyChanged("IsValid");
                    }
                }
            }
        }
        public string JointOrientationZ
        {
            get
            {
                return _orientationZ.ValueAsString;
            }
            set
            {
                var newValue = value;
                if (_orientationZ.ValueAsString != newValue)
                {
                    _orientationZ.ValueAsString = newValue;
                    if (!_orientationZ.HasError)
                    {
                        var tmpV = _tmpJoint.Axis;
                        tmpV.Z = _orientationZ.Value;
                        _tmpJoint.SetWorldToLocal(_tmpJoint.BasePoint, tmpV, _tmpJoint.AxisX);
                        UpdateArrowSize();
                    }
                    NotifyPropertyChanged();
                    if (!_orientationZ.HasError)
                    {
                        NotifyPropertyChanged("JointOrientation");
                        NotifyPropertyChanged("IsValid");
                    }
                }
            }
        }

		/// <summary>
		/// Raises IsValid because Validate asks the context whether this name is acceptable for
		/// this joint.
		/// </summary>
		public string JointName
		{
			get
			{
				return _tmpJoint.Name;
			}
			set
			{
				var newValue = value;
				if (_tmpJoint.Name != newValue)
				{
					_tmpJoint.Name = newValue;
					NotifyPropertyChanged();
					NotifyPropertyChanged("IsValid");
				}
			}
		}

		/// <summary>
		/// Matches on the kinematic group of the real target, not the copy, and returns null when
		/// no group modifier matches.
		/// </summary>
		public IKinematicGroupModifier KinematicGroupModifier
		{
			get
			{
				return Context.AllKinematicGroups.FirstOrDefault(kgm => kgm.Target == _target.KinematicGroup);
			}
		}

		public Lib3D.Render.IRenderTarget Parent
		{
			get
			{
				return _parent;
			}
		}

		/// <summary>
		/// For a JointModifier parent this returns that parent's edited name, which may differ from
		/// its model name. Otherwise it returns the parent's model name, or null when there is no
		/// parent or data origin.
		/// </summary>
		public string ParentJointName
		{
			get
			{
				var pjo = _parent as JointModifier;

				if (pjo != null)
				{
					return pjo.JointName;
				}

				return _parent?.DataOrigin?.Name;
			}
		}

		/// <summary>
		/// Read from the real target, not from the copy; the same holds for SlaveJoint.
		/// </summary>
		public bool ParentLocked
		{
			get
			{
				return _target.ParentLocked;
			}
		}

		public bool SlaveJoint
		{
			get
			{
				return _target.SlaveJoint;
			}
		}

        /// <summary>
        /// Parenting a modifier to itself throws. The old parent's rename notifications are
        /// unhooked and this is removed from its children first. If RenderTarget.FindPath returns a
        /// path from the new parent to this whose top entry is that parent, and the parent is a
        /// JointModifier, it is first re-parented to the robot visual. Finally this becomes a child
        /// and the copy's model parent is set; null detaches.
        /// </summary>
        public void SetParent(Lib3D.Render.IRenderTarget parent)
        {
            if (parent == this) throw new ArgumentException("parent");
            if (_parent != parent)
            {
                if (_parent != null)
                {
                    var j = _parent as JointModifier;
                    if (j != null)
                    {
                        j.PropertyChanged -= OnParent_PropertyChanged;
                    }

                    _parent.RemoveChild(this);
                }

                _parent = parent;

                if (parent is JointModifier jm)
                {
                    jm.PropertyChanged += OnParent_PropertyChanged;
                }

                var path = RenderTarget.FindPath(parent, this);
				if (path != null)
				{
					var p = path.Pop();
					if (p == parent)
					{
						var jmp = parent as JointModifier;
                        if (jmp != null)
                        {
                            jmp.SetParent(_context.CadRoboVisual);
                        }
                    }
                }
                
                if (_parent != null)
                {
                    _parent.AddChild(this);
                    _tmpJoint.Parent = _parent.DataOrigin;
                }
                else
                {
                    _tmpJoint.Parent = null;
                }

                SetChanged(Changes.Parent);
				NotifyPropertyChanged("Parent");
				NotifyPropertyChanged("ParentJointName");
				NotifyPropertyChanged("IsValid");
            }

        }

        /// <summary>
        /// Keeps ParentJointName current when the parent joint is renamed in its own modifier.
        /// </summary>
        private void OnParent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "JointName")
            {
                NotifyPropertyChanged("ParentJointName");
            }
        }

        /// <summary>
        /// Adds flags without clearing any, then refreshes IsModified.
        /// </summary>
        private void SetChanged(Changes changes)
        {
            _changes |= changes;

            NotifyPropertyChanged("IsModified");
        }

        public Joint.JointType JointType
		{
			get
			{
				return _tmpJoint.Type;
			}
			set
			{
				if (_tmpJoint.Type != value)
				{
					_tmpJoint.Type = value;
					NotifyPropertyChanged();
					NotifyPropertyChanged("IsValid");
				}
			}
		}

		/// <summary>
		/// The parsed limit goes into the copy only when it is valid. IsValid is raised either way.
		/// Example: max "30" with min "45" makes Validate fail, because 30 &lt;= 45.
		/// </summary>
		public string MaxMovement
		{
			get
			{
				return _maxMovement.ValueAsString;
			}
			set
			{
				var newValue = value;
				if (_maxMovement.ValueAsString != newValue)
				{
					_maxMovement.ValueAsString = newValue;
					if (!_maxMovement.HasError)
					{
						_tmpJoint.MaxMovement = _maxMovement.Value;
					}
					NotifyPropertyChanged();
					NotifyPropertyChanged("IsValid");
				}
			}
		}

		public string MinMovement
		{
			get
			{
				return _minMovement.ValueAsString;
			}
			set
			{
				var newValue = value;
				if (_minMovement.ValueAsString != newValue)
				{
					_minMovement.ValueAsString = newValue;
					if (!_minMovement.HasError)
					{
						_tmpJoint.MinMovement = _minMovement.Value;
					}
					NotifyPropertyChanged();
					NotifyPropertyChanged("IsValid");
				}
			}
		}

		/// <summary>
		/// After a valid zero is stored, the copy's current movement is reapplied through MoveTo
		/// with true, as the TempJoint constructor does.
		/// </summary>
		public string ZeroPos
		{
			get
			{
				return _zeroAt.ValueAsString;
			}
			set
			{
				if (_zeroAt.ValueAsString != value)
				{
					_zeroAt.ValueAsString = value;
					if (!_zeroAt.HasError)
					{
						_tmpJoint.ZeroMovement = _zeroAt.Value;
						_tmpJoint.MoveTo(_tmpJoint.Movement,true);
					}
					NotifyPropertyChanged();
					NotifyPropertyChanged("IsValid");
				}
			}
		}

		/// <summary>
		/// Moves only the copy. Apply keeps the target's own movement and does not transfer this
		/// value.
		/// </summary>
		public float Movement
		{
			get
			{
				return _tmpJoint.Movement;
			}
			set
			{
				if (_tmpJoint.Movement != value)
				{
					_tmpJoint.MoveTo(value);
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Validate also writes JointDefinitionError, so reading IsValid can raise a
		/// JointDefinitionError change.
		/// </summary>
		public bool IsValid
		{
			get
			{
				return Validate() == null;
			}
		}

		public string JointDefinitionError
		{
			get
			{
				return _jointDefinitionError;
			}
			set
			{
				if (_jointDefinitionError != value)
				{
					_jointDefinitionError = value;
					NotifyPropertyChanged();
				}
			}
		}


		/// <summary>
		/// Vectors and type compare exactly and the name compares ordinally; the limits use
		/// NearEqual against the parsers' Value. Example: renaming Axis1 to axis1 counts as
		/// modified, since ordinal comparison is case sensitive.
		/// </summary>
		public bool IsModified
		{
			get
			{
				return _target == null ||
						_changes != Changes.None ||
						_target.BasePoint != JointBase ||
						_target.Axis != JointOrientation ||
						_target.Type != JointType ||
						!MathUtil.NearEqual(_target.MaxMovement, _maxMovement.Value) ||
						!MathUtil.NearEqual(_target.MinMovement, _minMovement.Value) ||
						!MathUtil.NearEqual(_target.ZeroMovement, _zeroAt.Value) ||
						string.CompareOrdinal(_target.Name, JointName) != 0;
			}
		}

		/// <summary>
		/// Returned object is a system object
		/// 
		/// To propagate any changes to the object, the Modifier class must be used
		/// </summary>
		public Jalvador.Lib3D.Model.Joint Target
		{
			get
			{
				return _target;
			}
		}

		/// <summary>
		/// Modifier-level selection for the UI, separate from the UserHighlight bit that each Assoc
		/// uses.
		/// </summary>
		bool _isSelected;
		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				if (_isSelected != value)
				{
					_isSelected = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Reads true when at least one association is visible. With no associations it reads
		/// false, and setting it to false does nothing. Setting true shows every association.
		/// </summary>
		public bool IsVisible
		{
			get
			{
				return Associations.Any(а => а.IsVisible);
			}
			set
			{
				if (Associations.Any(а => а.IsVisible) != value)
				{
					foreach (var a in Associations)
					{
						a.IsVisible = value;
					}
					NotifyPropertyChanged();
				}
			}
		}

		public Lib3D.Render.IRenderTarget TargetParentVisual
		{
			get
			{
				return _targetParentVisual;
			}
		}

		public RenderJoint TargetVisual
		{
			get
			{
				return _targetVisual;
			}
		}

		/// <summary>
		/// A visual counts as a model part when Reserved0 is on in its combined state. The
		/// ISpatialObject overload reads only the object's own CustomState.
		/// </summary>
		public static bool IsModelPart(Lib3D.Render.IRenderTarget rt)
		{
			return IsModelPartState(rt.CombinedCustomState);
		}

		public static bool IsModelPart(Lib3D.ISpatialObject s)
		{
			return IsModelPartState(s.CustomState);
		}

		public static bool IsModelPartState(long state)
		{
			return EntityFlags.IsOn(state, EntityFlags.Reserved.Reserved0);
		}

		/// <summary>
		/// Returns the visual cast to RenderJoint, or null when it is not one.
		/// </summary>
		public static RenderJoint IsRenderJoint(Lib3D.Render.IRenderTarget rt)
		{
			return rt as RenderJoint;
		}

		public ICadRoboEditContext Context
		{
			get
			{
				return _context;
			}
		}

		/// <summary>
		/// Runs before the collection changes and marks associations as edited. It sets _changes
		/// directly, so no IsModified notification is raised, but the next read still sees the
		/// flag.
		/// </summary>
		private void OnAssociationCollectionChanging(object sender, NotifyCollectionChangingEventArgs args)
		{
			_changes |= Changes.Associations;

			UpdateArrowSize();
		}

		/// <summary>
		/// Mirrors model-part children of this visual into _associations using the context's shared
		/// Assoc for that visual. Children that are not model parts, or that have no Assoc, are
		/// ignored. A removed part is made visible again, and HasAssociations follows the count.
		/// </summary>
		protected void OnChildCollectionChanged(Lib3D.Render.IRenderTarget sender, Lib3D.Render.IRenderTarget child, bool added)
		{
			if (IsModelPart(child))
			{

				var assoc = _context.AllParts.FirstOrDefault(x => x.Visual == child);
				if (assoc != null)
				{
					if (added)
					{
						if (!_associations.Contains(assoc))
						{
							_associations.Add(assoc);
							assoc.IsVisible &= IsVisible;
							HasAssociations = true;
						}
					}
					else
					{
						if (_associations.Contains(assoc))
						{
							_associations.Remove(assoc);
							assoc.IsVisible = true;
							HasAssociations = _associations.Count > 0;
						}
					}

				}
			}
		}

		/// <summary>
		/// Stops tracking first. Then, when anything differs, writes the parent, type and frame,
		/// limits, zero, name and propagated mask to the target, and reconciles its part children.
		/// The target visual is moved under its new parent in all cases.
		/// </summary>
		public void Apply()
		{
			_associations.CollectionChanging -= OnAssociationCollectionChanging;
			ChildCollectionChanged -= OnChildCollectionChanged;

			var up = Parent as JointModifier;
			// The new visual parent is the target visual of a JointModifier parent. For any other
			// parent, including null, it is the robot visual.
			var parVisual = (up != null) ? up.TargetVisual : _context.CadRoboVisual;

			if (IsModified)
			{
				// The target's Parent is assigned with ParentLocked off, and the previous lock
				// state is restored right after.
				var wasParentLocked = _target.ParentLocked;

				_target.ParentLocked = false;

				_target.Parent = parVisual.DataOrigin;

				_target.ParentLocked = wasParentLocked;

				_target.Type = JointType;
				_target.SetWorldToLocal(JointBase, JointOrientation, _tmpJoint.AxisX);

				_target.MaxMovement = _maxMovement.Value;
				_target.MinMovement = _minMovement.Value;
				_target.ZeroMovement = _zeroAt.Value;
				// Reapplies the target's existing movement after its limits and zero have changed.
				_target.MoveTo(_target.Movement);

				_target.Name = JointName;


				_target.PropagatedStateMask |= (long)Jalvador.Lib3D.EntityFlags.Reserved.Reserved2;

				// An Assoc whose visual is already a model-part child of the target visual is left
				// alone. Part children with no Assoc go back to the robot's model and leave the
				// target visual, and the remaining Assocs move under the target. Example: children
				// {A,B} with associations {B,C} means A returns to the robot, B stays and C is
				// added.
				var currentAssociations = _associations.ToArray();

				var currentParts = _targetVisual.HasChildren ? _targetVisual.Children.Where(x => IsModelPart(x)).ToArray() : null;

				if (currentParts != null)
				{
					for (int i = 0; i < currentAssociations.Length; ++i)
					{
						var indexOfParts = Array.IndexOf(currentParts, currentAssociations[i].Visual);
						if (indexOfParts >= 0)
						{
							// this is a keeper, no need to update
							currentAssociations[i] = null;

							// Make sure we won't be handling it twice
							currentParts[indexOfParts] = null;
						}
					}

					for (int i = 0; i < currentParts.Length; ++i)
					{
						if (currentParts[i] != null)
						{
							currentParts[i].DataOrigin.Parent = _context.CadRoboVisual.DataOrigin;
							_targetVisual.RemoveChild(currentParts[i]);
						}
					}
				}

				for (int i =  0; i < currentAssociations.Length; ++i)
				{
					if (currentAssociations[i] != null)
					{
						currentAssociations[i].DataOrigin.Parent = _target;

						// A part whose original parent is the robot visual is not removed from it
						// before AddChild.
						if (currentAssociations[i].OriginalParentVisual != _context.CadRoboVisual)
						{
							currentAssociations[i].OriginalParentVisual.RemoveChild(currentAssociations[i].Visual);
						}

						_targetVisual.AddChild(currentAssociations[i].Visual);
					}
				}
			}

			// Runs even when IsModified was false. The target visual leaves the parent it had at
			// construction when that parent differs, then joins the new parent unless it is
			// already a child there.
			if (_targetParentVisual != null && _targetParentVisual != parVisual)
			{
				if (_targetParentVisual.HasChild(TargetVisual))
				{
						_targetParentVisual.RemoveChild(_targetVisual);
				}
			}

			if (!parVisual.HasChild(_targetVisual))
			{
				parVisual.AddChild(_targetVisual);
			}

			_targetVisual.UpdateArrowSize();

			// Clears every flag, including NewJoint. The handlers removed at the start are not
			// re-added.
			_changes = Changes.None;

		}

		/// <summary>
		/// Empties the associations, unhooks rename notifications from a JointModifier parent and
		/// drops references before base disposal.
		/// </summary>
		public override void Dispose()
		{
			if (_associations != null)
			{
				_associations.Clear();
				_associations = null;
			}

			_tmpJoint = null;

			var petj = _parent as JointModifier;
			if (petj != null)
			{
				petj.PropertyChanged -= this.OnParent_PropertyChanged;
			}
			_parent = null;
			_target = null;
			_targetVisual = null;
			_context = null;

			base.Dispose();
		}

		/// <summary>
		/// Bits are set and then removed, so a bit present in both masks ends up cleared. Example:
		/// set 0b101 and remove 0b100 leaves 0b001 on and 0b100 off. This is applied to this
		/// modifier, the target visual and each association.
		/// </summary>
		public void SetCustomState(long stateSet, long stateRemove)
		{
			CustomState |= stateSet;
			CustomState &= ~stateRemove;

			if (_targetVisual != null)
			{
				_targetVisual.CustomState |= stateSet;
				_targetVisual.CustomState &= ~stateRemove;
			}

			foreach (var assoc in Associations)
			{
				assoc.CustomState |= stateSet;
				assoc.CustomState &= ~stateRemove;
			}
		}
		/// <summary>
		/// Kept up to date by OnChildCollectionChanged rather than computed from the collection.
		/// </summary>
		bool _hasAssociations;
		public bool HasAssociations
		{
			get
			{
				return _hasAssociations;
			}
			private set
			{
				if (_hasAssociations != value)
				{
					_hasAssociations = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Returns the first failure, or null, and stores the result in JointDefinitionError. The
		/// checks run in this order: context name check, limit parsing, limit order, zero parsing,
		/// zero-length axis, axis parsing, base parsing. Example: min 10 with max 10 fails, because
		/// equal limits are rejected.
		/// </summary>
		internal string Validate()
		{
			string errorMessage = Context.JointNameCheck(JointName, this);

			if (errorMessage == null)
			{
				if (_maxMovement.HasError || _minMovement.HasError)
				{
					errorMessage = string.Format(SLocale.StrInvalidValue_0, SLocale.StrMovementRange);
				}
				else if (_maxMovement.Value <= _minMovement.Value)
				{
					errorMessage = string.Format(LocaleModel.StrInvalidMovementRangeXY, MinMovement, MaxMovement);
				}
				else if (_zeroAt.HasError)
				{
					errorMessage = string.Format(SLocale.StrInvalidValue_0, LocaleModel.StrZeroAt);
				}
				else if (JointOrientation.Length() < Single.Epsilon)
				{
					errorMessage = string.Format(LocaleModel.StrInvalidOrientationXYZ, JointOrientationX, JointOrientationY, JointOrientationZ);
				}
				else if (_orientationX.HasError || _orientationY.HasError || _orientationZ.HasError)
				{
					errorMessage = string.Format(LocaleModel.StrInvalidOrientationXYZ, JointOrientationX, JointOrientationY, JointOrientationZ);
				}
				else if (_baseX.HasError || _baseY.HasError || _baseZ.HasError)
				{
					errorMessage = string.Format(LocaleModel.StrInvalidBaseXYZ, JointBaseX, JointBaseY, JointBaseZ);
				}
			}

			JointDefinitionError = errorMessage;

			return errorMessage;
		}


		/// <summary>
		/// Reloads all nine parsers from the copy, overwriting any text that did not parse, and
		/// raises every bound property. The name needs no parser because JointName reads the copy
		/// directly.
		/// </summary>
		public void SyncWithModelData()
		{
			// general information
			{
				_baseX.Value = _tmpJoint.BasePoint.X;
				_baseY.Value = _tmpJoint.BasePoint.Y;
				_baseZ.Value = _tmpJoint.BasePoint.Z;
				_orientationX.Value = _tmpJoint.Axis.X;
				_orientationY.Value = _tmpJoint.Axis.Y;
				_orientationZ.Value = _tmpJoint.Axis.Z;

				_maxMovement.Value = _tmpJoint.MaxMovement;
				_minMovement.Value = _tmpJoint.MinMovement;
				_zeroAt.Value = _tmpJoint.ZeroMovement;

				NotifyPropertyChanged("JointName");
				NotifyPropertyChanged("JointBase");
				NotifyPropertyChanged("JointBaseX");
				NotifyPropertyChanged("JointBaseY");
				NotifyPropertyChanged("JointBaseZ");
				NotifyPropertyChanged("JointOrientation");
				NotifyPropertyChanged("JointOrientationX");
				NotifyPropertyChanged("JointOrientationY");
				NotifyPropertyChanged("JointOrientationZ");
				NotifyPropertyChanged("ZeroPos");
				NotifyPropertyChanged("Movement");
				NotifyPropertyChanged("MinMovement");
				NotifyPropertyChanged("MaxMovement");

				NotifyPropertyChanged("IsModified");
				NotifyPropertyChanged("IsValid");
			}
		}

		/// <summary>
		/// Keeps only NewJoint, so field differences from the target still make IsModified true
		/// afterwards.
		/// </summary>
		public void ClearModifiedState()
		{
			_changes &= Changes.NewJoint;

			NotifyPropertyChanged("IsModified");
		}
	};

}
