/*
 * Runs an editing mode in the 3D view that collects the geometry of a two-armed parallel robot:
 * the base direction and centre, the left and right active origins, the passive origins and the
 * effector ends. It also collects central cardan shafts and auxiliary axes. Property setters draw
 * an axis marker for each point, mark the point as defined and rerun Validate, which reports
 * missing points through INotifyDataErrorInfo. Start shows the panel, starts a part-picking
 * sub-mode and, when an existing robot is edited, loads its values through the same setters.
 * ApplyChanges writes everything into the model, either updating the given modifier or creating a
 * new robot, and then rebuilds the central and auxiliary axes. End disposes the sub-mode and
 * markers and removes the panel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using SharpDX;
using Jalvador.BaseLib;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Model;
using Jalvador.Lib3D.Model.KinematicGroup;
using Jalvador.Lib3D.Render;
using Jalvador.PlugIns.Visualization3D.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    /// <summary>
    /// The panel binds to these properties; the error interface lists the points that still have to
    /// be picked.
    /// </summary>
    internal class PickParallelRobot : ViewModeBase3D, INotifyDataErrorInfo, IKinematiGroupEditMode
    {
        /// <summary>
        /// The first eight values match the fixed JointNames entries in order, so JointNames[k]
        /// carries alias k; the i-th auxiliary axis is Aux0 + i, so aliases from 8 upward index
        /// AuxAxes.
        /// </summary>
        public enum AxisAlias
        {
            None = 0,           // 无特定轴
            Base = 1,           // 底座
            LeftActive = 2,     // 左主动轴
            LeftPassive = 3,    // 左被动轴
            LeftEffector = 4,   // 左末端执行器
            RightActive = 5,    // 右主动轴
            RightPassive = 6,   // 右被动轴
            RightEffector = 7,  // 右末端执行器
            Aux0 = 8,           // 辅助轴
        }
        /// <summary>
        /// When an existing robot is loaded this is the midpoint of the two active base points; it
        /// has no defined-flag and is never checked by Validate.
        /// </summary>
        private SharpDX.Vector3 _baseCenter = Vector3.Zero;
        /// <summary>
        /// A zero vector stands for an undefined direction, and ActivateAxisMarker hides or skips
        /// every marker while it is zero.
        /// </summary>
        private Vector3 _baseDir = Vector3.Zero;
        private Vector3 _axis1Base = Vector3.Zero;
        private Vector3 _axis2Base = Vector3.Zero;
        private Vector3 _passive1Base = Vector3.Zero;
        private Vector3 _passive2Base = Vector3.Zero;
        private Vector3 _passive1End = Vector3.Zero;
        private Vector3 _passive2End = Vector3.Zero;
        private string _title;
        private string _robotNamePrefix;
        private Joint.JointType _activeAxisType;
        private bool _isParallel;
        /// <summary>
        /// Each marker is created the first time ActivateAxisMarker gets a non-zero direction; each
        /// Defined flag becomes true the first time its setter sees a new value and stays true, and
        /// Validate reads these flags; because setters act only on a change, assigning Vector3.Zero
        /// to a fresh instance leaves its flag false.
        /// </summary>
        private AxisMarker _baseMarker;
        private bool _baseDirDefined;
        private AxisMarker _axis1Marker;
        private bool _axis1BaseDefined;
        private AxisMarker _axis2Marker;
        private bool _axis2BaseDefined;
        private AxisMarker _passive1Marker;
        private bool _passive1BaseDefined;
        private AxisMarker _passive2Marker;
        private bool _passive2BaseDefined;
        private AxisMarker _passive1EMarker;
        private bool _passive1EndDefined;
        private AxisMarker _passive2EMarker;
        private bool _passive2EndDefined;
        /// <summary>
        /// Passed as the last argument to SetJoints in both ApplyChanges paths.
        /// </summary>
        private bool _centerEffector;

        private NotifyDataErrorHelper _errorHelper;
        private PickParallelRobotWindow _panel;
        /// <summary>
        /// Part-picking sub-mode started by Start so scene parts stay pickable while this mode is
        /// active; End ends and disposes it and sets it back to null.
        /// </summary>
        private PickPartInfo _defaultMode;
        /// <summary>
        /// Length of every marker from base to tip, set in the constructor to a quarter of the
        /// scene extents.
        /// </summary>
        private float _markerScale;
        /// <summary>
        /// Null while a new robot is being defined; ApplyChanges fills it after creating the robot,
        /// so a later ApplyChanges takes the edit path.
        /// </summary>
        private ParallelRobotModifier _modifier;

        private static float cos120 = (float)Math.Cos(Math.PI * 2.0 / 3.0);
        private static SharpDX.Vector3 zero = SharpDX.Vector3.Zero;
        /// <summary>
        /// Modifiers of central axes removed in the panel; their kinematic groups are removed from
        /// the context only when ApplyCentralAxes runs.
        /// </summary>
        private List<CardanShaftModifier> _centralAxesToRemove = new List<CardanShaftModifier>();

        public ICadRoboEditContext Context { get; }

        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    NotifyPropertyChanged(nameof(Title));
                }
            }
        }

        /// <summary>
        /// The setter revalidates because the context checks the prefix name.
        /// </summary>
        public string RobotNamePrefix
        {
            get { return _robotNamePrefix; }
            set
            {
                if (_robotNamePrefix != value)
                {
                    _robotNamePrefix = value;
                    NotifyPropertyChanged(nameof(RobotNamePrefix));
                    Validate();
                }
            }
        }

        /// <summary>
        /// The setter revalidates because the active-axis origins are required only for rotary
        /// active axes.
        /// </summary>
        public Joint.JointType ActiveAxisType
        {
            get { return _activeAxisType; }
            set
            {
                if (_activeAxisType != value)
                {
                    _activeAxisType = value;
                    NotifyPropertyChanged(nameof(ActiveAxisType));
                    Validate();
                }
            }
        }

        public bool IsParallel
        {
            get { return _isParallel; }
            set
            {
                if (_isParallel != value)
                {
                    _isParallel = value;
                    NotifyPropertyChanged(nameof(IsParallel));
                }
            }
        }

        /// <summary>
        /// Unlike the point setters, this redraws only the base marker and does not revalidate.
        /// </summary>
        public Vector3 BaseCenter
        {
            get { return _baseCenter; }
            set
            {
                if (_baseCenter != value)
                {
                    _baseCenter = value;
                    NotifyPropertyChanged(nameof(BaseCenter));
                    ActivateAxisMarker(ref _baseMarker, _baseCenter, _baseDir);
                }
            }
        }

        /// <summary>
        /// Only the base marker is redrawn here; markers of points set earlier keep the direction
        /// they were drawn with until their own point changes.
        /// </summary>
        public Vector3 BaseDir
        {
            get { return _baseDir; }
            set
            {
                if (_baseDir != value)
                {
                    _baseDirDefined = true;
                    _baseDir = value;
                    NotifyPropertyChanged(nameof(BaseDir));
                    ActivateAxisMarker(ref _baseMarker, _baseCenter, _baseDir);
                }
            }
        }

        /// <summary>
        /// This and the following point setters share one pattern: mark the point defined, redraw
        /// its marker along the current BaseDir, then revalidate.
        /// </summary>
        public Vector3 Axis1Base
        {
            get { return _axis1Base; }
            set
            {
                if (_axis1Base != value)
                {
                    _axis1BaseDefined = true;
                    _axis1Base = value;
                    NotifyPropertyChanged(nameof(Axis1Base));
                    ActivateAxisMarker(ref _axis1Marker, _axis1Base, _baseDir);
                    Validate();
                }
            }
        }

        public Vector3 Axis2Base
        {
            get { return _axis2Base; }
            set
            {
                if (_axis2Base != value)
                {
                    _axis2BaseDefined = true;
                    _axis2Base = value;
                    NotifyPropertyChanged(nameof(Axis2Base));
                    ActivateAxisMarker(ref _axis2Marker, _axis2Base, _baseDir);
                    Validate();
                }
            }
        }

        public Vector3 Passive1Base
        {
            get { return _passive1Base; }
            set
            {
                if (_passive1Base != value)
                {
                    _passive1BaseDefined = true;
                    _passive1Base = value;
                    NotifyPropertyChanged(nameof(Passive1Base));
                    ActivateAxisMarker(ref _passive1Marker, _passive1Base, _baseDir);
                    Validate();
                }
            }
        }

        public Vector3 Passive2Base
        {
            get { return _passive2Base; }
            set
            {
                if (_passive2Base != value)
                {
                    _passive2BaseDefined = true;
                    _passive2Base = value;
                    NotifyPropertyChanged(nameof(Passive2Base));
                    ActivateAxisMarker(ref _passive2Marker, _passive2Base, _baseDir);
                    Validate();
                }
            }
        }

        public Vector3 Passive1End
        {
            get { return _passive1End; }
            set
            {
                if (_passive1End != value)
                {
                    _passive1EndDefined = true;
                    _passive1End = value;
                    NotifyPropertyChanged(nameof(Passive1End));
                    ActivateAxisMarker(ref _passive1EMarker, _passive1End, _baseDir);
                    Validate();
                }
            }
        }

        public Vector3 Passive2End
        {
            get { return _passive2End; }
            set
            {
                if (_passive2End != value)
                {
                    _passive2EndDefined = true;
                    _passive2End = value;
                    NotifyPropertyChanged(nameof(Passive2End));
                    ActivateAxisMarker(ref _passive2EMarker, _passive2End, _baseDir);
                    Validate();
                }
            }
        }

        public bool CenterEffector
        {
            get { return _centerEffector; }
            set
            {
                if (_centerEffector != value)
                {
                    _centerEffector = value;
                    NotifyPropertyChanged(nameof(CenterEffector));
                }
            }
        }
        #region Central axes
        /// <summary>
        /// Each entry wraps one cardan shaft; entries with a null Modifier are new and are created
        /// by ApplyCentralAxes.
        /// </summary>
        public ObservableCollectionEx<PickCardanShaft> CentralAxes { get; } = new ObservableCollectionEx<PickCardanShaft>();
        #endregion
        #region Auxiliary axes
        /// <summary>
        /// Order matters: position i here corresponds to alias Aux0 + i and to the label "Aux Axis
        /// i+1".
        /// </summary>
        public ObservableCollectionEx<AuxAxisInfo> AuxAxes { get; } = new ObservableCollectionEx<AuxAxisInfo>();
        /// <summary>
        /// Holds the eight fixed role entries added in the constructor followed by one entry per
        /// auxiliary axis, so the entry at index k always has alias k.
        /// </summary>
        public ObservableCollectionEx<Tuple<AxisAlias, string>> JointNames { get; } = new ObservableCollectionEx<Tuple<AxisAlias, string>>();

        #endregion
        #region NotifyDataErrorHelper

        public bool HasErrors
        {
            get { return _errorHelper.HasErrors; }
        }

        /// <summary>
        /// Flattens all messages into WPF inlines with a LineBreak between them; two errors yield
        /// Run, LineBreak, Run, and no errors yield nothing.
        /// </summary>
        public virtual IEnumerable<Inline> AllErrors
        {
            get
            {
                bool lb = false;
                foreach (var error in _errorHelper.GetAllErrors())
                {
                    if (lb) yield return new LineBreak();
                    lb = true;
                    yield return new Run(error);
                }
            }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public System.Collections.IEnumerable GetErrors(string propertyName)
        {
            return _errorHelper.GetErrors(propertyName);
        }

        /// <summary>
        /// Handed to the error helper in the constructor so it can raise ErrorsChanged.
        /// </summary>
        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// AllErrors is notified as well so text bound to the combined message list refreshes
        /// together with HasErrors.
        /// </summary>
        private void RaiseHasErrorsChanged()
        {
            NotifyPropertyChanged(nameof(HasErrors));
            NotifyPropertyChanged(nameof(AllErrors));
        }
        #endregion

        /// <summary>
        /// Recomputes every error entry from the current state, so it can run after any change; the
        /// prefix errors are cleared before the new check so a stale message never survives. The
        /// current modifier, null for a new robot, is passed to the context check.
        /// </summary>
        private void Validate()
        {
            var kgErrorMsg = Context.CheckKinematicGroupPrefixName(RobotNamePrefix, this._modifier);
            _errorHelper.ClearErrors(nameof(RobotNamePrefix));
            if (!string.IsNullOrEmpty(kgErrorMsg))
            {
                _errorHelper.AddError(kgErrorMsg, nameof(RobotNamePrefix));
            }
            // The missing base direction reports under BaseDir with the left active origin
            // message, kept apart from the Axis1Base entry checked on the next line.
            _errorHelper.AddOrRemoveError(!_baseDirDefined, Localizable.StrLeftActiveAxisOriginNotDefined, nameof(BaseDir));
            // For active axis types other than Rotary these two entries are always removed, so
            // linear robots need no active origins.
            _errorHelper.AddOrRemoveError(ActiveAxisType == Joint.JointType.Rotary && !_axis1BaseDefined, Localizable.StrLeftActiveAxisOriginNotDefined, nameof(Axis1Base));
            _errorHelper.AddOrRemoveError(ActiveAxisType == Joint.JointType.Rotary && !_axis2BaseDefined, Localizable.StrRightActiveAxisOriginNotDefined, nameof(Axis2Base));
            _errorHelper.AddOrRemoveError(!_passive1BaseDefined, Localizable.StrLeftPassiveAxisOriginNotDefined, nameof(Passive1Base));
            _errorHelper.AddOrRemoveError(!_passive2BaseDefined, Localizable.StrRightPassiveAxisOriginNotDefined, nameof(Passive2Base));
            _errorHelper.AddOrRemoveError(!_passive1EndDefined, Localizable.StrLeftPassiveAxisEndNotDefined, nameof(Passive1End));
            _errorHelper.AddOrRemoveError(!_passive2EndDefined, Localizable.StrRightPassiveAxisEndNotDefined, nameof(Passive2End));
        }

        public ParallelRobotModifier Modifier => _modifier;

        /// <summary>
        /// Explicit interface member so the mode can be used through IKinematiGroupEditMode with
        /// the base modifier type.
        /// </summary>
        IKinematicGroupModifier IKinematiGroupEditMode.Modifier => _modifier;

        /// <summary>
        /// The base call uses context?.Navigator so a null context reaches the
        /// ArgumentNullException below instead of failing inside the base constructor.
        /// </summary>
        public PickParallelRobot(ICadRoboEditContext context, ParallelRobotModifier modifier)
            : base(context?.Navigator, null, MouseButton.Left)
        {
            this.Context = context ?? throw new ArgumentNullException(nameof(context));
            this._modifier = modifier;
            // The helper calls back into this class to raise ErrorsChanged and the
            // HasErrors/AllErrors notifications.
            this._errorHelper = new NotifyDataErrorHelper(RaiseErrorsChanged, RaiseHasErrorsChanged);
            Title = modifier == null ? Localizable.StrDefineParallelRobot : Localizable.StrModifyParallelRobot;
            Behaviour = ViewModeBehaviour.DescribePart;
          
            // The marker length follows the scene size: for example, if the extents volume vector
            // has length 8, every marker is 2 units long.
            var extents = new Extents3D();
            Context.CadRoboVisual.DataOrigin.AddExtents(ref extents);
            _markerScale = extents.Volume.Length() / 4f;
            // The panel is built here but added to the view only in Start.
            _panel = new PickParallelRobotWindow(this);

            JointNames.AddRange(new Tuple<AxisAlias, string>[] {
                               Tuple.Create(AxisAlias.None, Localizable.StrNone),
                               Tuple.Create(AxisAlias.Base, Localizable.StrBase),
                               Tuple.Create(AxisAlias.LeftActive, Localizable.StrLeftActive),
                               Tuple.Create(AxisAlias.LeftPassive, Localizable.StrLeftPassive),
                               Tuple.Create(AxisAlias.LeftEffector, Localizable.StrLeftEffector),
                               Tuple.Create(AxisAlias.RightActive, Localizable.StrRightActive),
                               Tuple.Create(AxisAlias.RightPassive, Localizable.StrRightPassive),
                               Tuple.Create(AxisAlias.RightEffector, Localizable.StrRightEffector),
            });
        }

        #region Auxiliary axes 
        /// <summary>
        /// The index i is zero-based: i = 0 adds alias Aux0 with the label "Aux Axis 1".
        /// </summary>
        private void AddAuxAxisName(int i)
        {
            JointNames.Add(Tuple.Create(AxisAlias.Aux0 + i, "Aux Axis " + (i + 1)));
        }
        /// <summary>
        /// Matches by reference against the role joints first and then by position in
        /// robot.AuxAxes; for example, the third auxiliary joint gives Aux0 + 2, and a joint
        /// matching nothing gives None.
        /// </summary>
        private static AxisAlias JointToMainAxis(ParallelRobot robot, Joint joint)
        {
            if (joint == robot.Base) return AxisAlias.Base;
            if (joint == robot.ActiveL) return AxisAlias.LeftActive;
            if (joint == robot.ActiveR) return AxisAlias.RightActive;
            if (joint == robot.PassiveL) return AxisAlias.LeftPassive;
            if (joint == robot.PassiveR) return AxisAlias.RightPassive;
            if (joint == robot.EffectorL) return AxisAlias.LeftEffector;
            if (joint == robot.EffectorR) return AxisAlias.RightEffector;
            int j = 0;
            foreach(var refAxis in robot.AuxAxes)
            {
                if (joint == refAxis.Axis) return AxisAlias.Aux0 + j;
                j++;
            }
            return AxisAlias.None;
        }
        /// <summary>
        /// Inverse of JointToMainAxis; for auxiliary aliases the list index is the alias minus
        /// Aux0.
        /// </summary>
        private static Joint MainAxisToJoint(ParallelRobot robot, AxisAlias mainAxis)
        {
            switch(mainAxis)
            {
            case AxisAlias.Base:
                return robot.Base;
            case AxisAlias.LeftActive:
                return robot.ActiveL;
            case AxisAlias.RightActive:
                return robot.ActiveR;
            case AxisAlias.LeftPassive:
                return robot.PassiveL;
            case AxisAlias.RightPassive:
                return robot.PassiveR;
            case AxisAlias.LeftEffector:
                return robot.EffectorL;
            case AxisAlias.RightEffector:
                return robot.EffectorR;
            case AxisAlias.None:
                return null;
            default:
                // Every named value below Aux0 is handled above, so this catches only other
                // out-of-range values such as cast negative integers.
                if (mainAxis < AxisAlias.Aux0) return null;
                return robot.AuxAxes.Skip((int)mainAxis - (int)AxisAlias.Aux0).FirstOrDefault().Axis;
            }
        }
        /// <summary>
        /// Same mapping on the modifier side; ApplyAuxAxes uses it to resolve parent and reference
        /// aliases into joint modifiers.
        /// </summary>
        private static JointModifier MainAxisToJointModifier(ParallelRobotModifier robotMod, AxisAlias mainAxis)
        {
            switch (mainAxis)
            {
            case AxisAlias.Base:
                return robotMod.ModBase;
            case AxisAlias.LeftActive:
                return robotMod.ModActiveL;
            case AxisAlias.RightActive:
                return robotMod.ModActiveR;
            case AxisAlias.LeftPassive:
                return robotMod.ModPassiveL;
            case AxisAlias.RightPassive:
                return robotMod.ModPassiveR;
            case AxisAlias.LeftEffector:
                return robotMod.ModEffectorL;
            case AxisAlias.RightEffector:
                return robotMod.ModEffectorR;
            case AxisAlias.None:
                return null;
            default:
                if (mainAxis < AxisAlias.Aux0) return null;
                return robotMod.AuxAxes.Skip((int)mainAxis - (int)AxisAlias.Aux0).FirstOrDefault().Axis;
            }
        }
        /// <summary>
        /// One reference of an auxiliary axis: the alias of the followed joint with its scale
        /// (default 1) and offset; ApplyAuxAxes converts each into model and modifier references.
        /// </summary>
        public class RefAxisInfo : NotifyPropertyChangedBase
        {
            private AxisAlias _axis;
            private float _offset;
            public AuxAxisInfo AuxAxis { get; }
            public RefAxisInfo(AuxAxisInfo auxAxis)
            {
                this.AuxAxis = auxAxis;
            }
            public AxisAlias Axis
            {
                get { return _axis; }
                set
                {
                    if (_axis != value)
                    {
                        _axis = value;
                        NotifyPropertyChanged(nameof(Axis));
                    }
                }
            }
            private float _scale = 1.0f;
            public float Scale
            {
                get { return _scale; }
                set
                {
                    if (_scale != value)
                    {
                        _scale = value;
                        NotifyPropertyChanged(nameof(Scale));
                    }
                }
            }
            public float Offset
            {
                get { return _offset; }
                set
                {
                    if (_offset != value)
                    {
                        _offset = value;
                        NotifyPropertyChanged(nameof(Offset));
                    }
                }
            }
        }
        /// <summary>
        /// Panel-side record of an auxiliary axis; Modifier is null for an axis added in the panel
        /// and set for one loaded from an existing robot.
        /// </summary>
        public class AuxAxisInfo : NotifyPropertyChangedBase, IDisposable
        {
            private SharpDX.Vector3 _center = Vector3.Zero;
            private AxisMarker _marker;
            private AxisAlias _parentJoint;
            public PickParallelRobot Robot { get; }
            public ObservableCollectionEx<RefAxisInfo> Refs { get; } = new ObservableCollectionEx<RefAxisInfo>();
            public AuxAxisInfo(PickParallelRobot robot, JointModifier modifier)
            {
                Robot = robot;
                Modifier = modifier;
                // Any change to the owner's AuxAxes list renotifies Index1, because removing or
                // inserting an axis shifts the numbers of the others.
                robot.AuxAxes.CollectionChanging += (object o, NotifyCollectionChangingEventArgs e) =>
                {
                    NotifyPropertyChanged(nameof(Index1));
                };
            }
            /// <summary>
            /// One-based position for display; it yields 0 once the axis is no longer in the list,
            /// since IndexOf then returns -1.
            /// </summary>
            public int Index1
            {
                get { return Robot.AuxAxes.IndexOf(this) + 1; }
            }
            public SharpDX.Vector3 Center
            {
                get { return _center; }
                set
                {
                    if (_center != value)
                    {
                        _center = value;
                        NotifyPropertyChanged(nameof(Center));
                        // The marker is drawn along the owning robot's current base direction.
                        Robot.ActivateAxisMarker(ref _marker, _center, Robot._baseDir);
                    }
                }
            }
            public JointModifier Modifier { get; }
            public AxisAlias ParentJoint
            {
                get { return _parentJoint; }
                set
                {
                    if (_parentJoint != value)
                    {
                        _parentJoint = value;
                        NotifyPropertyChanged(nameof(ParentJoint));
                    }
                }
            }
            /// <summary>
            /// A new reference starts with alias None, scale 1 and offset 0; ApplyAuxAxes drops it
            /// until a real axis is chosen.
            /// </summary>
            public void AddRefAxis()
            {
                Refs.Add(new RefAxisInfo(this));
            }
            
            public void Dispose()
            {
                DisposeAndNull(ref _marker);
            }
        }
        #endregion Auxiliary axes 
        /// <summary>
        /// Must run before markers can appear, because ActivateAxisMarker does nothing until
        /// IsStarted is true.
        /// </summary>
        public override void Start(MouseButton? track)
        {
            base.Start(track);

            _nav.UIHolder.Children.Add(_panel);

            // The sub-mode is created only when none exists; End sets the field back to null, so a
            // restart creates a new one.
            if(_defaultMode == null)
            {
                var pickPartMode = new PickPartInfo(_nav, MouseButton.Left, Context, false);
                pickPartMode.Behaviour = ViewModeBehaviour.PickPartSingle;
                _defaultMode = pickPartMode;
                _nav.ModeManager.StartMode(pickPartMode, MouseButton.Left);
            }

            // Values are loaded through the setters after base.Start so markers are drawn and
            // flags are set. BaseDir is assigned before the points so their markers use the loaded
            // direction. BaseCenter is the midpoint of the active bases: (0,0,0) and (2,0,0) give
            // (1,0,0).
            if (_modifier != null)
            {
                var robot = _modifier.Edited;
                this.RobotNamePrefix = robot.Name;
                this.ActiveAxisType = robot.ActiveL.Type;
                this.BaseDir = robot.ActiveL.Axis;
                this.BaseCenter = (robot.ActiveL.BasePoint + robot.ActiveR.BasePoint) * .5f;
                this.Axis1Base = robot.ActiveL.BasePoint;
                this.Axis2Base = robot.ActiveR.BasePoint;
                this.Passive1Base = robot.PassiveL.BasePoint;
                this.Passive2Base = robot.PassiveR.BasePoint;
                this.Passive1End = robot.EffectorL.BasePoint;
                this.Passive2End = robot.EffectorR.BasePoint;

                // Each existing central axis is wrapped in a pick mode that keeps its modifier, so
                // ApplyCentralAxes updates it instead of creating a new one.
                foreach (var centralAxisMod in _modifier.CentralAxes)
                {
                    var pickCentralAxis = new PickCardanShaft(this.Context, centralAxisMod);
                    CentralAxes.Add(pickCentralAxis);
                }
                // Axes are added through AddAuxAxis so JointNames gets a matching entry; the
                // parent and reference joints are converted back into aliases.
                foreach (var refAxisMod in _modifier.AuxAxes)
                {
                    var refAxis = AddAuxAxis(refAxisMod.Axis);
                    refAxis.Center = refAxisMod.Axis.Edited.BasePoint;
                    refAxis.ParentJoint = JointToMainAxis(robot, (Joint)refAxisMod.Axis.Edited.Parent);
                    foreach(var rmod in refAxisMod.Refs)
                    {
                        refAxis.Refs.Add(new RefAxisInfo(refAxis) { Axis = JointToMainAxis(robot, rmod.Axis.Edited), Offset = rmod.Offset, Scale = rmod.Scale});
                    }
                }
            }
            else
            {
                // A new robot has nothing defined yet, so validating once shows every
                // missing-point error from the start.
                Validate();
            }
        }

        /// <summary>
        /// Safe to call repeatedly: after the first call the field is null and later calls do
        /// nothing.
        /// </summary>
        private static void DisposeAndNull<T>(ref T marker)
            where T: class, IDisposable
        {
            if (marker != null)
            {
                marker.Dispose();
                marker = null;
            }

        }
        /// <summary>
        /// The sub-mode is ended before disposal so it can finish with the same cancel flag; all
        /// markers, including those of auxiliary axes, are released before the panel is removed.
        /// </summary>
        public override void End(bool cancel)
        {
            base.End(cancel);
            if (_defaultMode != null)
            {
                _defaultMode.End(cancel);
                DisposeAndNull(ref _defaultMode);
            }

            DisposeAndNull(ref _baseMarker);
            DisposeAndNull(ref _axis1Marker);
            DisposeAndNull(ref _axis2Marker);
            DisposeAndNull(ref _passive1Marker);
            DisposeAndNull(ref _passive1EMarker);
            DisposeAndNull(ref _passive2Marker);
            DisposeAndNull(ref _passive2EMarker);

            foreach(var auxAxis in AuxAxes)
            {
                auxAxis.Dispose();
            }

            if (_panel != null)
            {
                _nav.UIHolder.Children.Remove(_panel);
            }
        }

        /// <summary>
        /// The helper reads and writes BaseDir and BaseCenter only through these delegates, so
        /// every pick goes through the setters and their marker updates.
        /// </summary>
        public void PickBaseDirection()
        {
            var pickDirHelper = new PickDirectionHelper(this.Context, this._panel, Localizable.StrPickBaseAxisDirection,
                () => BaseDir, v => BaseDir = v,
                () => BaseCenter, v => BaseCenter = v);
        }
        /// <summary>
        /// Each origin and end picker gives the helper a getter and a setter, so a picked point
        /// passes through the property setter, which marks it defined and revalidates.
        /// </summary>
        public void PickAxis1Origin()
        {
            var pick = new PickPointHelper(this.Context, this._panel, Localizable.StrPickLeftActiveAxisOrigin,
                () => Axis1Base, v => Axis1Base = v);
        }
        public void PickAxis2Origin()
        {
            var pick = new PickPointHelper(this.Context, this._panel, Localizable.StrPickRightActiveAxisOrigin,
                () => Axis2Base, v => Axis2Base = v);
        }

        public void PickPassive1Origin()
        {
            var pick = new PickPointHelper(this.Context, this._panel, Localizable.StrPickLeftPassiveAxisOrigin,
                () => Passive1Base, v => Passive1Base = v);
        }

        public void PickPassive2Origin()
        {
            var pick = new PickPointHelper(this.Context, this._panel, Localizable.StrPickRightActiveAxisOrigin,
                () => Passive2Base, v => Passive2Base = v);
        }
        public void PickPassive1End()
        {
            var pick = new PickPointHelper(this.Context, this._panel, Localizable.StrPickLeftPassiveAxisEnd,
                () => Passive1End, v => Passive1End = v);
        }

        public void PickPassive2End()
        {
            var pick = new PickPointHelper(this.Context, this._panel, Localizable.StrPickRightPassiveAxisEnd,
                () => Passive2End, v => Passive2End = v);
        }
        #region Central axes
        /// <summary>
        /// The new shaft's prefix is derived from the robot prefix plus "_ca" by the context; the
        /// panel is collapsed while picking, and the shaft is added only when its mode ends
        /// uncanceled.
        /// </summary>
        public void AddCentralAxis()
        {
            var pickAxis = new PickCardanShaft(this.Context, null);
            pickAxis.NamePrefix = this.Context.CreateKinematicGroupPrefixName(RobotNamePrefix + "_ca");
            pickAxis.Ended += OnPickNewCardanShaft_Ended;
            Navigator.StartMode(pickAxis);
            _panel.IsExpanded = false;
        }
        /// <summary>
        /// Edits an existing entry in place; the panel is reopened when the mode ends, whether or
        /// not it was canceled.
        /// </summary>
        public void EditCentralAxis(PickCardanShaft pickCardanShaft)
        {
            pickCardanShaft.Ended += OnPickCardanShaft_Ended;
            Navigator.StartMode(pickCardanShaft);
            _panel.IsExpanded = false;
        }
        /// <summary>
        /// The handler unsubscribes itself so a later edit of the same shaft does not run it again;
        /// a canceled new shaft is disposed and never listed.
        /// </summary>
        private void OnPickNewCardanShaft_Ended(object sender, EventArgs e)
        {
            if (sender is PickCardanShaft pickCardanShaft)
            {
                _panel.IsExpanded = true;
                pickCardanShaft.Ended -= OnPickNewCardanShaft_Ended;
                if (pickCardanShaft.IsCanceled)
                {
                    pickCardanShaft.Dispose();
                    return;
                }
                this.CentralAxes.Add(pickCardanShaft);
            }
        }

        private void OnPickCardanShaft_Ended(object sender, EventArgs e)
        {
            if (sender is PickCardanShaft pickCardanShaft)
            {
                pickCardanShaft.Ended -= OnPickCardanShaft_Ended;
                _panel.IsExpanded = true;
            }
        }

        /// <summary>
        /// A shaft that already had a modifier exists in the model, so it is queued for removal at
        /// apply time rather than removed from the context now.
        /// </summary>
        public void RemoveCentralAxis(PickCardanShaft pickCardanShaft)
        {
            pickCardanShaft.Dispose();
            CentralAxes.Remove(pickCardanShaft);
            if (pickCardanShaft.Modifier != null)
            {
                _centralAxesToRemove.Add(pickCardanShaft.Modifier);
            }
        }
        #endregion
        #region Auxiliary axes
        public void PickAuxOrigin(AuxAxisInfo auxAxis)
        {
            var pick = new PickPointHelper(this.Context, this._panel, Localizable.StrPickRightPassiveAxisEnd,
                () => auxAxis.Center, v => auxAxis.Center = v);
        }

        /// <summary>
        /// The name is added at index Count - 1 so the new alias Aux0 + index matches the axis's
        /// position in AuxAxes.
        /// </summary>
        public AuxAxisInfo AddAuxAxis(JointModifier modifier)
        {
            var auxAxis = new AuxAxisInfo(this, modifier);
            AuxAxes.Add(auxAxis);
            this.AddAuxAxisName(AuxAxes.Count - 1);
            return auxAxis;
        }

        /// <summary>
        /// The last JointNames entry is removed rather than this axis's entry because labels are
        /// positional: after removal the remaining axes are renumbered and still need names 1..n.
        /// </summary>
        public void RemoveAuxAxis(AuxAxisInfo auxAxis)
        {
            if (auxAxis != null)
            {
                auxAxis.Dispose();
                AuxAxes.Remove(auxAxis);
                JointNames.RemoveAt(JointNames.Count - 1);
            }
        }

        /// <summary>
        /// Rebuilds all auxiliary axes from the panel list: the modifier and robot lists are
        /// cleared, then every axis is re-added in panel order with fresh names and references.
        /// </summary>
        private void ApplyAuxAxes()
        {
            if (_modifier != null)
            {
                var robot = _modifier.Edited;
                _modifier.AuxAxes.Clear();
                robot.ClearAuxAxes();
                if (AuxAxes.Count > 0)
                {
                    int id = 1;
                    foreach (var auxAxis in AuxAxes)
                    {
                        // A None or unknown parent alias gives a null parent modifier; the
                        // new-joint branch below then passes no parent visual.
                        var parentAxis = MainAxisToJointModifier(_modifier, auxAxis.ParentJoint);
                        Joint aux;
                        var auxMod = auxAxis.Modifier;
                        // A panel-only axis gets a new rotary joint placed at its Center along
                        // BaseDir; its render modifier is created and registered in
                        // Context.AllJoints.
                        if (auxMod == null)
                        {
                            var newJoint = new Joint(Joint.JointType.Rotary, 60f, -60f, 0f);
                            newJoint.SetWorldToLocal(auxAxis.Center, BaseDir);
                            newJoint.Parent = parentAxis?.Target;
                            auxMod = new JointModifier(newJoint.CreateRenderTarget(Navigator.Engine) as RenderJoint, parentAxis?.TargetVisual, this.Context, Navigator.Engine);
                            Context.AllJoints.Add(auxMod);
                            aux = auxMod.Edited;
                        }
                        else
                        {
                            aux = auxAxis.Modifier.Edited;
                            aux.Parent = parentAxis?.Edited;
                            aux.SetWorldToLocal(auxAxis.Center, BaseDir);
                            auxAxis.Modifier.SyncWithModelData();
                        }
                        // Both branches finish by attaching the modifier to the resolved parent,
                        // which may be null.
                        auxMod.SetParent(parentAxis);
                        // Names follow panel order: for a robot named R the axes become R_Aux1,
                        // R_Aux2 and so on.
                        auxMod.JointName = aux.Name = $"{robot.Name}_Aux{id++}";
                        // Each reference alias is resolved to a joint modifier; aliases such as
                        // None resolve to null and are dropped by the Where.
                        var refs = auxAxis.Refs.Select(rf => new ParallelRobotModifier.RefAxisInfo
                        {
                            Axis = MainAxisToJointModifier(_modifier, rf.Axis),
                            Offset = rf.Offset,
                            Scale = rf.Scale,
                        }).Where(rf => rf.Axis != null).ToArray();
                        // The physical reference list is derived from the modifier references
                        // after resolution; references whose alias resolves to no modifier are
                        // left out above.
                        var phyRefs = refs.Select(rf => new ParallelRobot.RefAxisInfo
                        {
                            Axis = rf.Axis.Edited,
                            Offset = rf.Offset,
                            Scale = rf.Scale,
                        }).ToArray();

                        robot.AddAuxAxis(aux, phyRefs);
                        // The zero position is the sum over references of ZeroMovement × Scale +
                        // Offset: one reference with ZeroMovement 10, Scale 0.5 and Offset 2 gives
                        // 7; no references give 0.
                        float zeroPos = phyRefs.Sum(rf => rf.Axis.ZeroMovement * rf.Scale + rf.Offset);
                        auxMod.ZeroPos = zeroPos.ToString();
                        _modifier.AuxAxes.Add(new ParallelRobotModifier.AuxAxisInfo
                        {
                            Axis = auxMod,
                            Refs = refs,
                        });
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the central-axis lists of the modifier and robot from the panel list, then
        /// removes the kinematic groups queued by RemoveCentralAxis; that last step runs even
        /// without a modifier.
        /// </summary>
        private void ApplyCentralAxes()
        {
            if (_modifier != null)
            {
                _modifier.CentralAxes.Clear();
                _modifier.Edited.ClearCentralAxes();
                if (CentralAxes.Count > 0)
                {
                    foreach (var centralAxis in CentralAxes)
                    {
                        // Captured before ApplyChanges because that call gives a new shaft its
                        // modifier, after which a new shaft could no longer be told apart.
                        bool create = centralAxis.Modifier == null;
                        centralAxis.ApplyChanges();
                        _modifier.CentralAxes.Add(centralAxis.Modifier);
                        _modifier.Edited.AddCentralAxis(centralAxis.Modifier.Edited);
                        if(create)
                        {
                            // Only newly created shafts are linked to this robot and have their
                            // active joint parented to the robot base; existing shafts keep their
                            // links.
                            centralAxis.Modifier.Owner = Modifier;
                            centralAxis.Modifier.ModActive.SetParent(Modifier.ModBase);
                        }
                    }
                }
            }
            foreach(var cs in _centralAxesToRemove)
            {
                Context.RemoveKinematicGroup(cs, false);
            }
        }

        /// <summary>
        /// Before Start this does nothing. A zero direction hides an existing marker without
        /// creating one. Otherwise the tip is base plus the normalized direction times
        /// _markerScale: base (1,0,0), direction (0,0,5) and scale 2 give tip (1,0,2). axisDir is a
        /// struct copy, so normalizing it leaves the caller's field unchanged.
        /// </summary>
        private void ActivateAxisMarker(ref AxisMarker marker, Vector3 axisBase, Vector3 axisDir)
        {
            if (IsStarted)
            {
                if (MathUtil.IsZero(axisDir.Length()))
                {
                    marker?.Activate(false, this._nav.Engine);
                    return;
                }
                if (marker == null)
                {
                    marker = new AxisMarker();
                }
                marker.SetBase(axisBase, this.Context.CadRoboVisual);
                axisDir.Normalize();
                marker.SetTip(axisBase + axisDir * _markerScale);
                marker.Activate(true, this._nav.Engine);
            }
        }
        /// <summary>
        /// Does nothing after a cancel; in both paths a failure is logged with its message and not
        /// rethrown.
        /// </summary>
        public void ApplyChanges()
        {
            if (!IsCanceled)
            {
                if (_modifier != null)
                {
                    try
                    {
                        // The robot's name and joints are updated inside this helper's using
                        // block, which it is given the edited robot for; it is disposed when the
                        // block ends.
                        using (var pLock = new KinematicGroupBase.LockPassiveJointUpdateHelper(_modifier.Edited))
                        {
                            _modifier.Edited.SetName(RobotNamePrefix, true);
                            _modifier.Edited.SetJoints(ActiveAxisType, BaseDir, BaseCenter,
                                Axis1Base, Axis2Base, Passive1Base, Passive2Base,
                                Passive1End, Passive2End, CenterEffector);
                            // Each joint modifier is resynced because SetJoints changed the model
                            // joints underneath it.
                            foreach (var jmod in _modifier.JointsEnum)
                            {
                                jmod.SyncWithModelData();
                            }
                            // Central axes are applied before auxiliary axes, in the same order as
                            // in the creation path.
                            ApplyCentralAxes();
                            ApplyAuxAxes();
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogMessage(LogMessageType.Error, Localizable.StrEditParallelRobotFailed_ + e.Message);
                    }
                }
                else
                {
                    try
                    {
                        // Creation path: the robot is built, joint modifiers are created for it,
                        // and its group modifier is fetched, so the central and auxiliary axes can
                        // be applied to it.
                        var robot = new ParallelRobot(RobotNamePrefix, ActiveAxisType);
                        robot.SetJoints(ActiveAxisType, BaseDir, BaseCenter,
                                           Axis1Base, Axis2Base, Passive1Base, Passive2Base,
                                           Passive1End, Passive2End, CenterEffector);
                        Context.CreateJointModifiersForKinematicGroup(robot);
                        _modifier = Context.GetOrCreateKinematicGroupModifier(robot) as ParallelRobotModifier;
                        ApplyCentralAxes();
                        ApplyAuxAxes();
                        // Called after central and auxiliary axes are attached so the construction
                        // covers them too.
                        _modifier.Edited.UpdateConstruct();
                    }
                    catch (Exception e)
                    {
                        Logger.LogMessage(LogMessageType.Error, Localizable.StrCreateParallelRobotFailed_ + e.Message);
                    }
                }
            }
        }
    }
}
