using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using SharpDX;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Model;
using static Jalvador.Lib3D.Model.Joint;
using Jalvador.Lib3D.Model.KinematicGroup;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.Visualization3D.Properties;
using static System.Math;
using Vector3 = SharpDX.Vector3;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    /// <summary>
    /// Lets the user to pick the direction vector of the active axis of a universal joint,
    /// and the points and directions of the links' axes if necessary.
    /// </summary>
    class PickUniversalJoint : ViewModeBase3D, INotifyDataErrorInfo, IKinematiGroupEditMode
    {
        // The user interface for this mode.
        private PickUniversalJointWindow _panel;

        // The mode for default user interaction.
        private PickPartInfo _defaultMode;

        // The modifier this mode modifies or creates (if null). 
        private UniversalJointModifier _modifier;

        // The scale of the axis markers.
        private readonly float _markerScale;

        // Whether the input data is coming from the modifier or from the user:
        private bool _initFromModifier;

        #region Properties

        /// <summary>
        /// Gets ICadRoboEditContext for the Create/Edit Kinematic Group Mode.
        /// </summary>
        public ICadRoboEditContext Context { get; }

        /// <summary>
        /// Gets the modifier that modifies the universal joint.
        /// </summary>
        public UniversalJointModifier Modifier => _modifier;

        //  IKinematicGroupEditMode.
        IKinematicGroupModifier IKinematiGroupEditMode.Modifier => _modifier;

        private string _title;

        /// <summary>
        /// Gets or sets the title of the user interface.
        /// </summary>
        public string Title
        {
            get => _title;
            set
            {
                // Change notification is raised only for a real change, so bindings are not
                // refreshed needlessly.
                if (_title != value)
                {
                    _title = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private string _namePrefix;

        /// <summary>
        /// Gets or sets the name prefix of the universal joint kinematic group.
        /// </summary>
        public string NamePrefix
        {
            get => _namePrefix;
            set
            {
                // While loading from the modifier the setter always runs, even if the value equals
                // the default, so notifications and the defined flags are set for every loaded
                // value.
                if (_initFromModifier || _namePrefix != value)
                {
                    _namePrefix = value;
                    NotifyPropertyChangedAndValidate();
                }
            }
        }

        private JointType _activeAxisType;

        /// <summary>
        /// Gets or sets the active axis type of the generalized universal joint.
        /// </summary>
        /// <seealso cref="FixedJointType"/>
        public JointType ActiveAxisType
        {
            get => _activeAxisType;
            set
            {
                if (_initFromModifier || _activeAxisType != value)
                {
                    _activeAxisType = value;
                    NotifyPropertyChangedAndValidate();
                }
            }
        }

        /// <summary>
        /// Gets the joint type if the active axis type is fixed by the context.
        /// The type cannot be changed by the user.
        /// </summary>
        /// <seealso cref="ActiveAxisType"/>
        public JointType? FixedJointType { get; }

        private Vector3 _activeDir;
        private bool _activeDirDefined;

        /// <summary>
        /// Gets or sets the direction vector of the active axis.
        /// </summary>
        public Vector3 ActiveDir
        {
            get => _activeDir;
            set
            {
                if (_initFromModifier || _activeDir != value)
                {
                    _activeDir = value;
                    // The defined flag separates "never set" from a zero vector, so validation can
                    // report the two cases separately.
                    _activeDirDefined = true;
                    NotifyPropertyChangedAndValidate();

                    // The active axis should always intersect both hinge axes,
                    // therefore we show it after both hinge axes are defined.
                    if (_hinge1BaseDefined && _hinge2BaseDefined && _hinge1DirDefined && _hinge2DirDefined
                        && Vector3Extensions.IntersectTwoVectors(ref _hinge1Base, ref _hinge1Dir, ref _hinge2Base, ref _hinge2Dir, out var c1, out var c2))
                    {
                        // The midpoint of the closest points on the two hinge lines serves as the
                        // joint centre; when the hinges truly intersect, c1 and c2 coincide.
                        var c = (c1 + c2) / 2;
                        ActivateAxisMarker(ref _activeMarker, ref c, ref _activeDir);
                    }
                }
            }
        }
        /// <summary>
        /// Created lazily by ActivateAxisMarker and disposed in End.
        /// </summary>
        private AxisMarker _activeMarker;

        private Vector3 _hinge1Base;
        private bool _hinge1BaseDefined;

        /// <summary>
        /// Gets or sets the origin of the first hinge.
        /// </summary>
        public Vector3 Hinge1Base
        {
            get => _hinge1Base;
            set
            {
                if (_initFromModifier || _hinge1Base != value)
                {
                    _hinge1Base = value;
                    // Setting the base marks it defined even if the value is zero, because the
                    // origin is a valid point.
                    _hinge1BaseDefined = true;
                    NotifyPropertyChangedAndValidate();

                    // Show or update the marker if both base and direction are defined
                    if (_hinge1BaseDefined && _hinge1DirDefined)
                    {
                        // The marker is shown only once both base and direction exist; before
                        // Start, ActivateAxisMarker does nothing.
                        ActivateAxisMarker(ref _hinge1Marker, ref _hinge1Base, ref _hinge1Dir);
                    }
                }
            }
        }

        private Vector3 _hinge1Dir;
        private bool _hinge1DirDefined;

        /// <summary>
        /// Gets or sets the direction vector of the first hinge.
        /// </summary>
        public Vector3 Hinge1Dir
        {
            get => _hinge1Dir;
            set
            {
                if (_initFromModifier || _hinge1Dir != value)
                {
                    _hinge1Dir = value;
                    _hinge1DirDefined = true;
                    NotifyPropertyChangedAndValidate();

                    // Show or update the marker if both base and direction are defined
                    if (_hinge1BaseDefined && _hinge1DirDefined)
                    {
                        ActivateAxisMarker(ref _hinge1Marker, ref _hinge1Base, ref _hinge1Dir);
                    }
                }
            }
        }
        private AxisMarker _hinge1Marker;

        private Vector3 _hinge2Base;
        private bool _hinge2BaseDefined;

        /// <summary>
        /// Gets or sets the origin of the second hinge.
        /// </summary>
        public Vector3 Hinge2Base
        {
            get => _hinge2Base;
            set
            {
                if (_initFromModifier || _hinge2Base != value)
                {
                    _hinge2Base = value;
                    _hinge2BaseDefined = true;
                    NotifyPropertyChangedAndValidate();

                    // Show or update the marker if both base and direction are defined
                    if (_hinge2BaseDefined && _hinge2DirDefined)
                    {
                        ActivateAxisMarker(ref _hinge2Marker, ref _hinge2Base, ref _hinge2Dir);
                    }
                }
            }
        }

        private Vector3 _hinge2Dir;
        private bool _hinge2DirDefined;

        /// <summary>
        /// Gets or sets the direction vector of the second hinge.
        /// </summary>
        public Vector3 Hinge2Dir
        {
            get => _hinge2Dir;
            set
            {
                if (_initFromModifier || _hinge2Dir != value)
                {
                    _hinge2Dir = value;
                    _hinge2DirDefined = true;
                    NotifyPropertyChangedAndValidate();

                    // Show or update the marker if both base and direction are defined
                    if (_hinge2BaseDefined && _hinge2DirDefined)
                    {
                        ActivateAxisMarker(ref _hinge2Marker, ref _hinge2Base, ref _hinge2Dir);
                    }
                }
            }
        }
        private AxisMarker _hinge2Marker;

        private Vector3 _outputDir;
        private bool _outputDirDefined;

        /// <summary>
        /// Gets or sets the direction vector of the output axis.
        /// </summary>
        public Vector3 OutputDir
        {
            get => _outputDir;
            set
            {
                if (_initFromModifier || _outputDir != value)
                {
                    _outputDir = value;
                    _outputDirDefined = true;
                    NotifyPropertyChangedAndValidate();

                    // The output axis should always intersect both hinge axes,
                    // therefore we show it after both hinge axes are defined.
                    if (_hinge1BaseDefined && _hinge2BaseDefined && _hinge1DirDefined && _hinge2DirDefined && _outputDirDefined
                        && Vector3Extensions.IntersectTwoVectors(ref _hinge1Base, ref _hinge1Dir, ref _hinge2Base, ref _hinge2Dir, out var c1, out var c2))
                    {
                        // As for the active axis, the output marker sits at the hinge crossing,
                        // e.g. closest points (0,0,0) and (0,0,2) place it at (0,0,1).
                        var c = (c1 + c2) / 2;
                        ActivateAxisMarker(ref _outputMarker, ref c, ref _outputDir);
                    }
                }
            }
        }
        private AxisMarker _outputMarker;

        private NotifyDataErrorHelper _errorHelper;

        /// <summary>
        /// Gets a value indicating and whether some properties
        /// of the object have current validation errors.
        /// </summary>
        public bool HasErrors => _errorHelper.HasErrors;

        /// <inheritdoc/>
        public virtual IEnumerable<Inline> AllErrors
        {
            get
            {
                // The errors are joined with line breaks between them, not after the last one; no
                // errors yields an empty sequence.
                var first = true;
                foreach (var error in _errorHelper.GetAllErrors())
                {
                    if (!first)
                    {
                        yield return new LineBreak();
                    }
                    first = false;
                    yield return new Run(error);
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Occurs when validation errors change.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public System.Collections.IEnumerable GetErrors(string propertyName)
        {
            return _errorHelper.GetErrors(propertyName);
        }

        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        private void RaiseHasErrorsChanged()
        {
            NotifyPropertyChanged("HasErrors");
            NotifyPropertyChanged("AllErrors");
        }

        private void Validate()
        {
            // The context checks the prefix against the existing groups; the edited modifier is
            // passed so the group's own name does not count as a clash.
            var prefixResult = Context.CheckKinematicGroupPrefixName(NamePrefix, _modifier);
            _errorHelper.ClearErrors(nameof(NamePrefix));
            if (!string.IsNullOrEmpty(prefixResult))
            {
                _errorHelper.AddError(prefixResult, nameof(NamePrefix));
            }
            // Each rule is added or removed on every pass, so a fixed input clears its old
            // message.
            _errorHelper.AddOrRemoveError(!_activeDirDefined, Localizable.StrActiveAxisDirectionNotDefined, nameof(ActiveDir));
            // A zero-length direction cannot be normalized and gives no axis, so it is rejected
            // separately from an undefined one.
            _errorHelper.AddOrRemoveError(_activeDirDefined && ActiveDir == Vector3.Zero, Localizable.StrActiveAxisHasZeroLengthDirection, nameof(ActiveDir));

            _errorHelper.AddOrRemoveError(!_hinge1BaseDefined, Localizable.StrHinge1OriginNotDefined, nameof(Hinge1Base));
            _errorHelper.AddOrRemoveError(!_hinge1DirDefined, Localizable.StrHinge1DirectionNotDefined, nameof(Hinge1Dir));
            _errorHelper.AddOrRemoveError(_hinge1DirDefined && Hinge1Dir == Vector3.Zero, Localizable.StrHinge1HasZeroLengthDirection, nameof(Hinge1Dir));
            _errorHelper.AddOrRemoveError(!_hinge2BaseDefined, Localizable.StrHinge2OriginNotDefined, nameof(Hinge2Base));
            _errorHelper.AddOrRemoveError(!_hinge2DirDefined, Localizable.StrHinge2DirectionNotDefined, nameof(Hinge2Dir));
            _errorHelper.AddOrRemoveError(_hinge2DirDefined && Hinge2Dir == Vector3.Zero, Localizable.StrHinge2HasZeroLengthDirection, nameof(Hinge2Dir));

            _errorHelper.AddOrRemoveError(!_outputDirDefined, Localizable.StrOutputDirectionNotDefined, nameof(OutputDir));
            _errorHelper.AddOrRemoveError(_outputDirDefined && OutputDir == Vector3.Zero, Localizable.StrOutputHasZeroLengthDirection, nameof(OutputDir));

            // Normalized copies make the dot product the cosine of the angle between the hinges,
            // so the 0.0001 tolerance does not depend on vector length.
            var v1 = _hinge1Dir;
            v1.Normalize();
            var v2 = _hinge2Dir;
            v2.Normalize();
            // The hinges must be perpendicular; |cos| above 0.0001 is an error. Keyed by null, so
            // the error applies to the whole object.
            _errorHelper.AddOrRemoveError(_hinge1DirDefined && _hinge2DirDefined && 
                !Vector3.Dot(v1, v2).WithinEpsilon(0, 0.0001f), 
                Localizable.StrHinge1And2AreNotPerpendicular, null);

            // The hinge lines must meet: either no closest points are found, or the points are
            // more than 0.0001 apart, and the error is raised. This is also what lets ApplyChanges
            // find a centre.
            _errorHelper.AddOrRemoveError(_hinge1BaseDefined && _hinge2BaseDefined && _hinge1DirDefined && _hinge2DirDefined
                && (!Vector3Extensions.IntersectTwoVectors(ref _hinge1Base, ref v1, ref _hinge2Base, ref v2, out var h1, out var h2) 
                || !Vector3Extensions.WithinEpsilon(ref h1, ref h2, 0.0001f)),
                Localizable.StrHinge1And2DoNotLayInASamePlane, nameof(Validate));
        }

        private void NotifyPropertyChangedAndValidate([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            NotifyPropertyChanged(propertyName);
            // Validation is skipped while loading from the modifier, because the other fields are
            // still only partly set; the constructor validates once after all of them are loaded.
            if (!_initFromModifier)
            {
                Validate();
            }
        }

        #endregion

        /// <summary>
        /// Initializes new instance of Pick Universal Joint class.
        /// </summary>
        /// <param name="context">ICadRoboEditContext context for the Create/Edit Kinematic Group Mode.</param>
        /// <param name="modifier">Wrapped group to modify or null.</param>
        /// <param name="fixedJointType">Forced active axis type, or null.</param>
        public PickUniversalJoint(ICadRoboEditContext context, UniversalJointModifier modifier, JointType? fixedJointType = null)
            : base(context?.Navigator, null, MouseButton.Left)
        {
            Context = context ?? throw new ArgumentNullException(nameof(context));
            // A null modifier means a new group is created, otherwise the given one is edited.
            Title = modifier == null ? Localizable.StrDefineUniversalJoint : Localizable.StrModifyUniversalJoint;
            Behaviour = ViewModeBehaviour.Track;
            _errorHelper = new NotifyDataErrorHelper(RaiseErrorsChanged, RaiseHasErrorsChanged);
            var sceneExtents = new Extents3D();
            Context.CadRoboVisual.DataOrigin.AddExtents(ref sceneExtents);
            // Markers are a quarter of the diagonal of the scene extents, so they scale with the
            // model; e.g. a diagonal of 2000 gives markers 500 long.
            _markerScale = sceneExtents.Volume.Length() / 4;

            if (modifier != null)
            {
                _modifier = modifier;
                // Loading order does not matter for markers here, because the mode has not started
                // yet and ActivateAxisMarker returns early; Start draws them.
                _initFromModifier = true;
                NamePrefix = modifier.Edited.Name;
                ActiveAxisType = modifier.Edited.Active.Type;
                Hinge1Base = modifier.Edited.Hinge1.BasePoint;
                Hinge1Dir = modifier.Edited.Hinge1.Axis;
                Hinge2Base = modifier.Edited.Hinge2.BasePoint;
                Hinge2Dir = modifier.Edited.Hinge2.Axis;
                ActiveDir = modifier.Edited.Active.Axis;
                OutputDir = modifier.Edited.TargetDir;
                _initFromModifier = false;
            }
            if (fixedJointType.HasValue)
            {
                // A fixed joint type overrides any loaded type and is set after loading, so it
                // wins.
                FixedJointType = fixedJointType;
                ActiveAxisType = fixedJointType.Value;
            }
            // Validate runs even without a modifier, so a new group starts with its "not defined"
            // errors and Apply disabled.
            Validate();
            _panel = new PickUniversalJointWindow(this);
        }

        /// <inheritdoc/>
        public override void Start(MouseButton? track)
        {
            base.Start(track);
            // The panel is added to the scene UI only on Start; End removes it again.
            _nav.UIHolder.Children.Add(_panel);

            if (_hinge1BaseDefined && _hinge1DirDefined)
                ActivateAxisMarker(ref _hinge1Marker, ref _hinge1Base, ref _hinge1Dir);
            if (_hinge2BaseDefined && _hinge2DirDefined)
                ActivateAxisMarker(ref _hinge2Marker, ref _hinge2Base, ref _hinge2Dir);
            if (_hinge1BaseDefined && _hinge2BaseDefined && _hinge1DirDefined && _hinge2DirDefined
                && Vector3Extensions.IntersectTwoVectors(ref _hinge1Base, ref _hinge1Dir, ref _hinge2Base, ref _hinge2Dir, out var c1, out var c2))
            {
                var c = (c1 + c2) / 2;
                if (_activeDirDefined)
                    ActivateAxisMarker(ref _activeMarker, ref c, ref _activeDir);
                if (_outputDirDefined)
                    ActivateAxisMarker(ref _outputMarker, ref c, ref _outputDir);
            }

            // A separate mode handles ordinary picking and navigation while this mode is active;
            // End ends and disposes it.
            _defaultMode = new PickPartInfo(_nav, MouseButton.Left, Context, false);
            _defaultMode.Behaviour = ViewModeBehaviour.Examine;
            _nav.ModeManager.StartMode(_defaultMode, MouseButton.Left);
        }

        /// <inheritdoc/>
        public override void End(bool cancel)
        {
            if (_defaultMode != null)
            {
                _defaultMode.End(cancel);
                _defaultMode.Dispose();
                _defaultMode = null;
            }
            // All markers are disposed and cleared so none stays in the engine after the mode
            // ends.
            _activeMarker?.Dispose();
            _activeMarker = null;
            _hinge1Marker?.Dispose();
            _hinge1Marker = null;
            _hinge2Marker?.Dispose();
            _hinge2Marker = null;
            _outputMarker?.Dispose();
            _outputMarker = null;
            if (_panel != null)
            {
                _nav.UIHolder.Children.Remove(_panel);
            }
            base.End(cancel);
        }

        #region User Tasks

        /// <summary>
        /// Lets the user to select a face, a curve edge, a linear edge or an axis
        /// to define the active axis direction.
        /// </summary>
        public void PickActiveDirection()
        {
            new PickDirectionHelper(Context, _panel,
                Localizable.StrPickActiveAxisDirection,
                () => ActiveDir, val => ActiveDir = val);
        }

        /// <summary>
        /// Lets the user to select a point to define the first hinge origin.
        /// </summary>
        public void PickHinge1Base()
        {
            new PickPointHelper(Context, _panel, Localizable.StrPickHinge1AxisOrigin, 
                () => Hinge1Base, val => Hinge1Base = val);
        }

        /// <summary>
        /// Lets the user to select a face, a curve edge, a linear edge or an
        /// axis to define the first hinge direction.
        /// </summary>
        public void PickHinge1Direction()
        {
            new PickDirectionHelper(Context, _panel, Localizable.StrPickHinge1AxisDirection,
                 () => Hinge1Dir, val => Hinge1Dir = val);
        }

        /// <summary>
        /// Lets the user to select a point to define the second hinge origin.
        /// </summary>
        public void PickHinge2Base()
        {
            new PickPointHelper(Context, _panel, Localizable.StrPickHinge2AxisOrigin, 
                () => Hinge2Base, val => Hinge2Base = val);
        }

        /// <summary>
        /// Lets the user to select a face, a curve edge, a linear edge or an
        /// axis to define the second hinge direction.
        /// </summary>
        public void PickHinge2Direction()
        {
            new PickDirectionHelper(Context, _panel, Localizable.StrPickHinge2AxisDirection,
                 () => Hinge2Dir, val => Hinge2Dir = val);
        }

        /// <summary>
        /// Lets the user to select a face, a curve edge, a linear edge or an axis
        /// to define the output direction.
        /// </summary>
        public void PickOutputDirection()
        {
            new PickDirectionHelper(Context, _panel,
                 Localizable.StrPickOutputDirection,
                () => OutputDir, val => OutputDir = val);
        }

        private void ActivateAxisMarker(ref AxisMarker marker, ref Vector3 axisBase, ref Vector3 axisDir)
        {
            // Setters can run before Start, from the constructor; without a started navigator the
            // markers are not shown.
            if (!IsStarted)
            {
                // Ignore if not active
                return;
            }
            // A zero direction hides an existing marker instead of drawing a degenerate axis.
            if (MathUtil.IsZero(axisDir.Length()))
            {
                marker?.Activate(false, _nav.Engine);
                return;
            }

            if (marker == null)
            {
                marker = new AxisMarker();
            }

            marker.SetBase(axisBase, Context.CadRoboVisual);
            // axisDir is passed by ref, so normalizing here also normalizes the caller's field,
            // such as _hinge1Dir.
            axisDir.Normalize();
            marker.SetTip(axisBase + axisDir * _markerScale);
            marker.Activate(true, _nav.Engine);
        }
        #endregion

        #region Apply

        /// <summary>
        /// Modifies or creates the kinematic group.
        /// </summary>
        public void ApplyChanges()
        {
            // A cancelled mode applies nothing.
            if (!IsCanceled)
            {
                var h1Base = Hinge1Base;
                var h1Axis = Hinge1Dir;
                var h2Base = Hinge2Base;
                var h2Axis = Hinge2Dir;
                // The second closest point is used as the centre; validation only allows applying
                // when both points agree within 0.0001.
                if (!Vector3Extensions.IntersectTwoVectors(
                        ref h1Base, // First hinge base point.
                        ref h1Axis, // First hinge direction.
                        ref h2Base, // Second hinge base point.
                        ref h2Axis, // Second hinge direction.
                        out _, out var center))
                {
                    // Thrown when the hinge lines have no closest points, such as parallel hinges.
                    throw new ApplicationException("Unable to find universal joint center.");
                }

                if (_modifier != null)
                {
                    try
                    {
                        _modifier.Edited.SetName(NamePrefix, true);
                        _modifier.Edited.SetJoints(ActiveAxisType,
                            (center + center) / 2, // Center used for active, target and output points
                            ActiveDir, // Active axis.
                            Hinge1Dir, // First hinge axis.
                            Hinge2Dir, // Second hinge axis.
                            OutputDir); // Output axis.
                        foreach (var jm in _modifier.JointsEnum)
                        {
                            jm.SyncWithModelData();
                        }
                    }
                    catch (Exception ex)
                    {
                        // An edit that fails is logged, not rethrown, so the mode still ends; the
                        // group may then be partly updated.
                        Logger.LogMessage(LogMessageType.UnHandledException, Localizable.StrEditUniversalJointFailed_ + ex.Message, 0);
                    }
                }
                else
                {
                    try
                    {
                        var uniJoint = new UniversalJoint(NamePrefix, ActiveAxisType);
                        uniJoint.SetJoints(ActiveAxisType,
                            (center + center) / 2, // Center used for active, target and output points
                            ActiveDir, // Active axis.
                            Hinge1Dir, // First hinge axis.
                            Hinge2Dir, // Second hinge axis.
                            OutputDir); // Output axis.
                        // Joint modifiers are created before the group modifier is looked up, so
                        // the group modifier can find them.
                        Context.CreateJointModifiersForKinematicGroup(uniJoint);
                        // The result stays null if the context returns another modifier type.
                        _modifier = Context.GetOrCreateKinematicGroupModifier(uniJoint) as UniversalJointModifier;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMessage(LogMessageType.UnHandledException,
                            Localizable.StrCreateUniversalJointFailed_ + ex.Message, 0);
                    }
                }
            }
        }

        #endregion
    }
}
