/*
 * Provides an interactive 3D view mode for defining a new Cardan shaft or editing an existing one.
 * The shaft is described by an active axis, two universal joints of two hinges each, a linear axis
 * and an output axis. Each picked point or direction goes through a property setter that marks the
 * value as defined, raises a change notification, reruns Validate and redraws the affected axis
 * markers. Markers only appear after Start, which also shows the PickCardanShaftWindow panel and
 * runs a nested PickPartInfo mode. ApplyChanges turns each hinge pair into a joint center by
 * intersecting the hinge lines, then updates the edited shaft or creates a new one.
 */
using System;
using System.Windows.Documents;
using System.Windows.Input;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Model;
using Jalvador.Lib3D.Model.KinematicGroup;
using Jalvador.PlugIns.Visualization3D.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    using System.Collections;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    using global::SharpDX;

    /// <summary>
    /// View mode that gathers the geometry of a Cardan shaft and reports missing or inconsistent
    /// input through INotifyDataErrorInfo. The PickCardanShaftWindow it creates receives this
    /// instance.
    /// </summary>
    class PickCardanShaft : ViewModeBase3D, INotifyDataErrorInfo, IKinematiGroupEditMode
    {
        static float cos120 = (float)Math.Cos(2 * Math.PI / 3);
        /// <summary>
        /// Panel created once in the constructor; Start adds it to the navigator's UI holder and
        /// End removes it again.
        /// </summary>
        PickCardanShaftWindow _panel;

        public ICadRoboEditContext Context { get; }
        /// <summary>
        /// Null while a new shaft is being defined, until ApplyChanges creates the shaft and stores
        /// its modifier here.
        /// </summary>
        public CardanShaftModifier Modifier => _modifier;
        IKinematicGroupModifier IKinematiGroupEditMode.Modifier => _modifier;

        public string Title
        {
            get => _title;
            // Notifies only on a real change; the constructor sets it once, choosing the define or
            // modify text by whether a modifier was passed.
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
        /// Nested PickPartInfo mode that Start runs on the left button for the lifetime of this
        /// mode; End ends and disposes it.
        /// </summary>
        PickPartInfo _defaultMode;
        CardanShaftModifier _modifier;
        /// <summary>
        /// Length in model units of every axis marker drawn by ActivateAxisMarker, derived from the
        /// size of the whole visual in the constructor.
        /// </summary>
        float              _markerScale;
        /// <summary>
        /// True only while the constructor copies values from the edited shaft. Setters then skip
        /// their equality test and NotifyPropertyChangedAndValidate skips Validate.
        /// </summary>
        bool               _initFromModifier;

        public PickCardanShaft(ICadRoboEditContext context, CardanShaftModifier modifier) : base(
            context?.Navigator, null, MouseButton.Left)
        {
            // The base constructor has already received context?.Navigator, so a null context
            // reaches the base as a null navigator before this throw.
            Context = context ?? throw new ArgumentNullException("context");

            Title    = modifier == null ? Localizable.StrDefineCardanShaft : Localizable.StrModifyCardanShaft;
            Behaviour = ViewModeBehaviour.CaptureMouse | ViewModeBehaviour.KeepFocus;

            _errorHelper = new NotifyDataErrorHelper(RaiseErrorsChanged, RaiseHasErrorsChanged);

            Extents3D extents = new Extents3D();

            // Collects the extents of everything under the data origin so the marker length scales
            // with the model: a Volume vector of (3, 4, 0) has length 5, giving markers 1.25 long.
            Context.CadRoboVisual.DataOrigin.AddExtents(ref extents);
            _markerScale = extents.Volume.Length() / 4f;

            _modifier = modifier;
            // Editing an existing shaft: copy its stored geometry into the setters so each value
            // counts as defined. Because _initFromModifier is set, a value equal to the field's
            // default (for example a zero vector) is still stored and flagged as defined instead
            // of being skipped as "unchanged".
            if (modifier != null)
            {
                _initFromModifier = true;

                NamePrefix  = modifier.Edited.Name;
                ActiveDir   = modifier.Edited.Active.Axis;
                Hinge1Base  = modifier.Edited.Hinge1.BasePoint;
                Hinge1Dir   = modifier.Edited.Hinge1.Axis;
                Hinge2Base  = modifier.Edited.Hinge2.BasePoint;
                Hinge2Dir   = modifier.Edited.Hinge2.Axis;
                LinearDir   = modifier.Edited.Linear.Axis;
                Hinge3Base  = modifier.Edited.Hinge3.BasePoint;
                Hinge3Dir   = modifier.Edited.Hinge3.Axis;
                Hinge4Base  = modifier.Edited.Hinge4.BasePoint;
                Hinge4Dir   = modifier.Edited.Hinge4.Axis;
                OutputDir   = modifier.Edited.TargetDir;

                // Cleared before Validate below, so later user edits go through the normal change
                // test and revalidate on every set.
                _initFromModifier = false;
            }

            // Runs once after all values are in place, producing the initial error list for both
            // the edit and the create case; in the create case every "not defined" error shows.
            Validate();

            // Markers requested during the setters above were ignored because the mode was not
            // started yet; Start draws them.
            _panel = new PickCardanShaftWindow(this);
        }

        public override void Start(MouseButton? track)
        {
            base.Start(track);
            // The cast selects the window type so it can be added as a UI element to the
            // navigator's children collection.
            _nav.UIHolder.Children.Add((PickCardanShaftWindow)_panel);

            // Redraws every marker whose inputs are already defined, covering values set in the
            // constructor before IsStarted became true. The active, linear and output helpers
            // check their own preconditions.
            if (_hinge1BaseDefined && _hinge1DirDefined)
                ActivateAxisMarker(ref _hinge1Marker, ref _hinge1Base, ref _hinge1Dir);
            if (_hinge2BaseDefined && _hinge2DirDefined)
                ActivateAxisMarker(ref _hinge2Marker, ref _hinge2Base, ref _hinge2Dir);
            if (_hinge3BaseDefined && _hinge3DirDefined)
                ActivateAxisMarker(ref _hinge3Marker, ref _hinge3Base, ref _hinge3Dir);
            if (_hinge4BaseDefined && _hinge4DirDefined)
                ActivateAxisMarker(ref _hinge4Marker, ref _hinge4Base, ref _hinge4Dir);
            ActivateActiveAxisMarker();
            ActivateLinearAxisMarker();
            ActivateOutputAxisMarker();

            // Starts a part-picking mode on the left button with KeepFocus, so the user can still
            // inspect parts while this mode is active.
            _defaultMode = new PickPartInfo(_nav, MouseButton.Left, Context, false) { Behaviour = ViewModeBehaviour.KeepFocus };
            _nav.ModeManager.StartMode(_defaultMode, MouseButton.Left);
        }

        public override void End(bool cancel)
        {
            // The nested mode is ended with the same cancel flag before it is disposed and
            // cleared, so a second End call skips it.
            if (_defaultMode != null)
            {
                _defaultMode.End(cancel);
                _defaultMode.Dispose();
                _defaultMode = null;
            }

            // Each marker is disposed and nulled, so a later Start recreates it through
            // ActivateAxisMarker instead of reusing a disposed one.
            if (_activeMarker != null)
            {
                _activeMarker.Dispose();
                _activeMarker = null;
            }

            if (_hinge1Marker != null)
            {
                _hinge1Marker.Dispose();
                _hinge1Marker = null;
            }

            if (_hinge2Marker != null)
            {
                _hinge2Marker.Dispose();
                _hinge2Marker = null;
            }

            if (_linearMarker != null)
            {
                _linearMarker.Dispose();
                _linearMarker = null;
            }

            if (_hinge3Marker != null)
            {
                _hinge3Marker.Dispose();
                _hinge3Marker = null;
            }

            if (_hinge4Marker != null)
            {
                _hinge4Marker.Dispose();
                _hinge4Marker = null;
            }


            if (_outputMarker != null)
            {
                _outputMarker.Dispose();
                _outputMarker = null;
            }

            if (_panel != null)
            {
                _nav.UIHolder.Children.Remove((PickCardanShaftWindow)_panel);
            }

            // Base End runs last, after all markers and the panel have been removed.
            base.End(cancel);
        }

        public void PickActiveDirection()
        {
            // The helper receives a getter and a setter for the property. The value it writes goes
            // through the ActiveDir setter, so validation and the marker update run as for any
            // other edit. The helper instance itself is not kept here.
            new PickDirectionHelper(Context, _panel, Localizable.StrPickActiveAxisDirection,
                () => ActiveDir,
                val => ActiveDir = val);
        }

        public void PickHinge1Base()
        {
            // Same pattern as PickActiveDirection, but for a point: the picked origin is written
            // through Hinge1Base.
            new PickPointHelper(Context, _panel, Localizable.StrPickHinge1AxisOrigin,
                () => Hinge1Base,
                val => Hinge1Base = val);
        }

        public void PickHinge1Direction()
        {
            new PickDirectionHelper(Context, _panel, Localizable.StrPickHinge1AxisDirection,
                () => Hinge1Dir,
                val => Hinge1Dir = val);
        }

        public void PickHinge2Base()
        {
            new PickPointHelper(Context, _panel, Localizable.StrPickHinge2AxisOrigin,
                () => Hinge2Base,
                val => Hinge2Base = val);
        }

        public void PickHinge2Direction()
        {
            new PickDirectionHelper(Context, _panel, Localizable.StrPickHinge2AxisDirection,
                () => Hinge2Dir,
                val => Hinge2Dir = val);
        }

        public void PickLinearDirection()
        {
            new PickDirectionHelper(Context, _panel, Localizable.StrPickLinearAxisDirection,
                () => LinearDir,
                val => LinearDir = val);
        }

        public void PickHinge3Base()
        {
            new PickPointHelper(Context, _panel, Localizable.StrPickHinge3AxisOrigin,
                () => Hinge3Base,
                val => Hinge3Base = val);
        }

        public void PickHinge3Direction()
        {
            new PickDirectionHelper(Context, _panel, Localizable.StrPickHinge3AxisDirection,
                () => Hinge3Dir,
                val => Hinge3Dir = val);
        }

        public void PickHinge4Base()
        {
            new PickPointHelper(Context, _panel, Localizable.StrPickHinge4AxisOrigin,
                () => Hinge4Base,
                val => Hinge4Base = val);
        }

        public void PickHinge4Direction()
        {
            new PickDirectionHelper(Context, _panel, Localizable.StrPickHinge4AxisDirection,
                () => Hinge4Dir,
                val => Hinge4Dir = val);
        }

        public void PickOutputDirection()
        {
            new PickDirectionHelper(Context, _panel, Localizable.StrPickOutputDirection,
                () => OutputDir,
                val => OutputDir = val);
        }
        
        /// <summary>
        /// Nothing is written when the mode was canceled. Intersection failures throw out of this
        /// method, while errors raised while writing the model are only logged.
        /// </summary>
        public void ApplyChanges()
        {
            if (!IsCanceled)
            {
                var h1base = Hinge1Base;
                var h1dir  = Hinge1Dir;
                var h2base = Hinge2Base;
                var h2dir  = Hinge2Dir;

                // Finds the closest points of the two hinge lines of the first joint. Their
                // midpoint is used as the joint center; for lines that really meet, p1 and p2
                // coincide.
                if (!Vector3Extensions.IntersectTwoVectors(ref h1base, ref h1dir, ref h2base, ref h2dir, out var p1, out var p2))
                    throw new ApplicationException("Unable to find center of first universal joint of Cardan shaft.");

                var h3base = Hinge3Base;
                var h3dir  = Hinge3Dir;
                var h4base = Hinge4Base;
                var h4dir  = Hinge4Dir;

                // Same construction for the second joint from hinges 3 and 4. Like the first
                // check, it runs before either branch below, so neither joint is written unless
                // both centers can be found.
                if (!Vector3Extensions.IntersectTwoVectors(ref h3base, ref h3dir, ref h4base, ref h4dir, out var p3, out var p4))
                    throw new ApplicationException("Unable to find center of second universal joint of Cardan shaft.");

                // Edit path: this branch is also taken after a first ApplyChanges has created a
                // shaft and stored its modifier.
                if (_modifier != null)
                {
                    try
                    {
                        // The name is written before the geometry, and both happen inside the try,
                        // so a failure in either is logged as critical and not rethrown.
                        _modifier.Edited.SetName(NamePrefix, true);
                        // Directions are passed as stored, while each joint is passed as a single
                        // center point built from the averaged closest points.
                        _modifier.Edited.SetJoints(ActiveDir, (p1 + p2) / 2, Hinge1Dir, Hinge2Dir, (p3 + p4) / 2, Hinge3Dir, Hinge4Dir, OutputDir);

                        // Pushes the new model data into each joint modifier so their state
                        // matches the changed shaft.
                        foreach (var jmod in _modifier.JointsEnum)
                            jmod.SyncWithModelData();
                    }
                    catch (Exception e)
                    {
                        Jalvador.SharedLibrary.Logger.LogMessage(SharedLibrary.LogMessageType.Critical, "Edit Cardan shaft failed: " + e.Message);
                    }
                }
                else
                {
                    try
                    {
                        // Create path: builds a shaft named by NamePrefix with the same joint data
                        // as the edit path.
                        var newShaft = new Jalvador.Lib3D.Model.CardanShaft(NamePrefix);
                        newShaft.SetJoints(ActiveDir, (p1 + p2) / 2, Hinge1Dir, Hinge2Dir, (p3 + p4) / 2, Hinge3Dir, Hinge4Dir, OutputDir);

                        // Joint modifiers are created before the group modifier is requested. The
                        // as cast leaves _modifier null if the returned modifier is not a
                        // CardanShaftModifier.
                        Context.CreateJointModifiersForKinematicGroup(newShaft);
                        _modifier = Context.GetOrCreateKinematicGroupModifier(newShaft) as CardanShaftModifier;
                    }
                    catch (Exception e)
                    {
                        Jalvador.SharedLibrary.Logger.LogMessage(SharedLibrary.LogMessageType.Critical, "Create Cardan shaft failed: " + e.Message);
                    }
                }
            }
        }

        #region Active Axis Definition
        /// <summary>
        /// Direction of the input axis; its marker sits at the center of the first universal joint.
        /// </summary>
        SharpDX.Vector3  _activeDir;
        bool             _activeDirDefined;
        AxisMarker       _activeMarker;

        public SharpDX.Vector3 ActiveDir
        {
            get => _activeDir;
            set
            {
                // Every axis setter follows this pattern: store, set the defined flag, notify and
                // validate, then redraw the dependent markers.
                if (_initFromModifier || _activeDir != value)
                {
                    _activeDir = value;
                    _activeDirDefined = true;
                    NotifyPropertyChangedAndValidate();

                    ActivateActiveAxisMarker();
                }
            }
        }

        void ActivateActiveAxisMarker()
        {
            // Needs all four first-joint values and the active direction, and the hinge lines must
            // yield closest points. If any of this is missing, an existing marker is left as it
            // was.
            if (_hinge1BaseDefined && _hinge2BaseDefined && _hinge1DirDefined && _hinge2DirDefined && _activeDirDefined && Vector3Extensions.IntersectTwoVectors(ref _hinge1Base, ref _hinge1Dir, ref _hinge2Base, ref _hinge2Dir, out Vector3 h1, out Vector3 h2))
            {
                // Midpoint of the closest points of hinges 1 and 2; for hinges along (1,0,0)
                // through (0,0,0) and (0,1,0) through (0,0,0) this is the origin.
                var avg = (h1 + h2) / 2;
                ActivateAxisMarker(ref _activeMarker, ref avg, ref _activeDir);
            }
        }
        #endregion
        #region First Universal Joint
        /// <summary>
        /// Each hinge is a line given by a base point and a direction, with separate defined flags
        /// because base and direction are picked separately.
        /// </summary>
        SharpDX.Vector3 _hinge1Base;
        bool            _hinge1BaseDefined;

        SharpDX.Vector3 _hinge1Dir;
        bool            _hinge1DirDefined;
        AxisMarker      _hinge1Marker;

        SharpDX.Vector3 _hinge2Base;
        bool            _hinge2BaseDefined;

        SharpDX.Vector3 _hinge2Dir;
        bool            _hinge2DirDefined;
        AxisMarker      _hinge2Marker;

        public SharpDX.Vector3 Hinge1Base
        {
            get { return _hinge1Base; }
            set
            {
                if (_initFromModifier || _hinge1Base != value)
                {
                    _hinge1Base         = value;
                    _hinge1BaseDefined  = true;
                    NotifyPropertyChangedAndValidate();

                    // The base flag was just set, so this only waits for the direction. The active
                    // marker is redrawn as well because its position depends on the first joint
                    // center.
                    if (_hinge1BaseDefined && _hinge1DirDefined)
                    {
                        ActivateAxisMarker(ref _hinge1Marker, ref _hinge1Base, ref _hinge1Dir);
                        ActivateActiveAxisMarker();
                    }
                }
            }
        }
        public SharpDX.Vector3 Hinge1Dir
        {
            get { return _hinge1Dir; }
            set
            {
                if (_initFromModifier || _hinge1Dir != value)
                {
                    _hinge1Dir         = value;
                    _hinge1DirDefined  = true;
                    NotifyPropertyChangedAndValidate();

                    // Mirror of Hinge1Base: a direction change moves the hinge marker and may move
                    // the first joint center used by the active marker.
                    if (_hinge1BaseDefined && _hinge1DirDefined)
                    {
                        ActivateAxisMarker(ref _hinge1Marker, ref _hinge1Base, ref _hinge1Dir);
                        ActivateActiveAxisMarker();
                    }
                }
            }
        }

        public SharpDX.Vector3 Hinge2Base
        {
            get { return _hinge2Base; }
            set
            {
                if (_initFromModifier || _hinge2Base != value)
                {
                    _hinge2Base         = value;
                    _hinge2BaseDefined  = true;
                    NotifyPropertyChangedAndValidate();

                    // Hinge 2 takes part in the same first joint center, so the active marker is
                    // refreshed here as well.
                    if (_hinge2BaseDefined && _hinge2DirDefined)
                    {
                        ActivateAxisMarker(ref _hinge2Marker, ref _hinge2Base, ref _hinge2Dir);
                        ActivateActiveAxisMarker();
                    }
                }
            }
        }

        public SharpDX.Vector3 Hinge2Dir
        {
            get { return _hinge2Dir; }
            set
            {
                if (_initFromModifier || _hinge2Dir != value)
                {
                    _hinge2Dir         = value;
                    _hinge2DirDefined  = true;
                    NotifyPropertyChangedAndValidate();

                    if (_hinge2BaseDefined && _hinge2DirDefined)
                    {
                        ActivateAxisMarker(ref _hinge2Marker, ref _hinge2Base, ref _hinge2Dir);
                        ActivateActiveAxisMarker();
                    }
                }
            }
        }
        #endregion
        #region Linear Axis Definition
        /// <summary>
        /// Direction of the intermediate shaft; its marker is drawn at the second joint center.
        /// </summary>
        SharpDX.Vector3  _linearDir;
        bool             _linearDirDefined;
        AxisMarker       _linearMarker;

        public SharpDX.Vector3 LinearDir
        {
            get => _linearDir;
            set
            {
                if (_initFromModifier || _linearDir != value)
                {
                    _linearDir = value;
                    _linearDirDefined = true;
                    NotifyPropertyChangedAndValidate();

                    ActivateLinearAxisMarker();
                }
            }
        }

        void ActivateLinearAxisMarker()
        {
            // Same preconditions as the active marker, but based on hinges 3 and 4 of the second
            // joint.
            if (_hinge3BaseDefined && _hinge4BaseDefined && _hinge3DirDefined && _hinge4DirDefined && _linearDirDefined && Vector3Extensions.IntersectTwoVectors(ref _hinge3Base, ref _hinge3Dir, ref _hinge4Base, ref _hinge4Dir, out Vector3 h1, out Vector3 h2))
            {
                var avg = (h1 + h2) / 2;
                ActivateAxisMarker(ref _linearMarker, ref avg, ref _linearDir);
            }
        }
        #endregion
        #region Second Universal Joint
        SharpDX.Vector3 _hinge3Base;
        bool            _hinge3BaseDefined;

        SharpDX.Vector3 _hinge3Dir;
        bool            _hinge3DirDefined;
        AxisMarker      _hinge3Marker;

        SharpDX.Vector3 _hinge4Base;
        bool            _hinge4BaseDefined;

        SharpDX.Vector3 _hinge4Dir;
        bool            _hinge4DirDefined;
        AxisMarker      _hinge4Marker;

        public SharpDX.Vector3 Hinge3Base
        {
            get { return _hinge3Base; }
            set
            {
                if (_initFromModifier || _hinge3Base != value)
                {
                    _hinge3Base         = value;
                    _hinge3BaseDefined  = true;
                    NotifyPropertyChangedAndValidate();

                    if (_hinge3BaseDefined && _hinge3DirDefined)
                    {
                        // A change to hinge 3 or 4 can move the second joint center, so both
                        // markers anchored there, linear and output, are redrawn.
                        ActivateAxisMarker(ref _hinge3Marker, ref _hinge3Base, ref _hinge3Dir);
                        ActivateLinearAxisMarker();
                        ActivateOutputAxisMarker();
                    }
                }
            }
        }
        public SharpDX.Vector3 Hinge3Dir
        {
            get { return _hinge3Dir; }
            set
            {
                if (_initFromModifier || _hinge3Dir != value)
                {
                    _hinge3Dir         = value;
                    _hinge3DirDefined  = true;
                    NotifyPropertyChangedAndValidate();

                    if (_hinge3BaseDefined && _hinge3DirDefined)
                    {
                        ActivateAxisMarker(ref _hinge3Marker, ref _hinge3Base, ref _hinge3Dir);
                        ActivateLinearAxisMarker();
                        ActivateOutputAxisMarker();
                    }
                }
            }
        }

        public SharpDX.Vector3 Hinge4Base
        {
            get { return _hinge4Base; }
            set
            {
                if (_initFromModifier || _hinge4Base != value)
                {
                    _hinge4Base         = value;
                    _hinge4BaseDefined  = true;
                    NotifyPropertyChangedAndValidate();

                    if (_hinge4BaseDefined && _hinge4DirDefined)
                    {
                        ActivateAxisMarker(ref _hinge4Marker, ref _hinge4Base, ref _hinge4Dir);
                        ActivateLinearAxisMarker();
                        ActivateOutputAxisMarker();
                    }
                }
            }
        }

        public SharpDX.Vector3 Hinge4Dir
        {
            get { return _hinge4Dir; }
            set
            {
                if (_initFromModifier || _hinge4Dir != value)
                {
                    _hinge4Dir         = value;
                    _hinge4DirDefined  = true;
                    NotifyPropertyChangedAndValidate();

                    if (_hinge4BaseDefined && _hinge4DirDefined)
                    {
                        ActivateAxisMarker(ref _hinge4Marker, ref _hinge4Base, ref _hinge4Dir);
                        ActivateLinearAxisMarker();
                        ActivateOutputAxisMarker();
                    }
                }
            }
        }
        #endregion
        #region Output Axis Definition
        /// <summary>
        /// Direction of the driven axis; its marker also sits at the second joint center.
        /// </summary>
        SharpDX.Vector3  _outputDir;
        bool             _outputDirDefined;
        AxisMarker       _outputMarker;

        public SharpDX.Vector3 OutputDir
        {
            get => _outputDir;
            set
            {
                if (_initFromModifier || _outputDir != value)
                {
                    _outputDir = value;
                    _outputDirDefined = true;
                    NotifyPropertyChangedAndValidate();
                    ActivateOutputAxisMarker();
                }
            }
        }

        /// <summary>
        /// Identical to ActivateLinearAxisMarker except for the direction and the marker field it
        /// draws.
        /// </summary>
        void ActivateOutputAxisMarker()
        {
            if (_hinge3BaseDefined && _hinge4BaseDefined && _hinge3DirDefined && _hinge4DirDefined && _outputDirDefined && Vector3Extensions.IntersectTwoVectors(ref _hinge3Base, ref _hinge3Dir, ref _hinge4Base, ref _hinge4Dir, out Vector3 h1, out Vector3 h2))
            {
                var avg = (h1 + h2) / 2;
                ActivateAxisMarker(ref _outputMarker, ref avg, ref _outputDir);
            }
        }
        #endregion

        #region INotifyDataErrorInfo Members
        private NotifyDataErrorHelper _errorHelper;

        /// <summary>
        /// Delegates to the helper, which calls RaiseHasErrorsChanged so that bindings to HasErrors
        /// and AllErrors refresh.
        /// </summary>
        public bool HasErrors => _errorHelper.HasErrors;
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public IEnumerable GetErrors(string propertyName)
        {
            return _errorHelper.GetErrors(propertyName);
        }

        void RaiseErrorsChanged(string propertyName)
        {
            // Forwarded from the helper whenever the errors of one property key change.
            this.ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        void RaiseHasErrorsChanged()
        {
            NotifyPropertyChanged(nameof(HasErrors));
            NotifyPropertyChanged(nameof(AllErrors));
        }

        /// <summary>
        /// Builds the error list for display as WPF inlines, one Run per message with a LineBreak
        /// between runs. Errors "A" and "B" yield Run A, LineBreak, Run B, and no errors yield
        /// nothing. Because this is an iterator, every enumeration reads the helper's current
        /// errors again.
        /// </summary>
        public virtual System.Collections.Generic.IEnumerable<Inline> AllErrors
        {
            get
            {
                bool lb = false;
                foreach (var e in _errorHelper.GetAllErrors())
                {
                    // The flag puts the break only between messages, never before the first or
                    // after the last.
                    if (lb)
                    {
                        yield return new LineBreak();
                    }

                    lb = true;
                    yield return new Run(e);
                }
            }
        }

        #endregion
        #region Property Validation
        string _title;
        string _namePrefix;

        /// <summary>
        /// Name prefix of the kinematic group. It has no defined flag; Validate checks it only
        /// through the context's name check.
        /// </summary>
        public string NamePrefix
        {
            get => _namePrefix;
            set
            {
                if (_initFromModifier || _namePrefix != value)
                {
                    _namePrefix = value;
                    NotifyPropertyChangedAndValidate();
                }
            }
        }

        void Validate()
        {
            // The current modifier is passed along with the name. A null or empty result means the
            // name is acceptable.
            var errInfo = Context.CheckKinematicGroupPrefixName(NamePrefix, _modifier);

            // The name errors are cleared and rebuilt here instead of being toggled, because the
            // context returns one message text per call.
            _errorHelper.ClearErrors(nameof(NamePrefix));
            if (!System.String.IsNullOrEmpty(errInfo))
                _errorHelper.AddError(errInfo, nameof(NamePrefix));

            // Each call passes a condition, a message and the property key it belongs to, so every
            // rule is reevaluated on every run. A defined but zero direction is flagged separately
            // from an undefined one.
            _errorHelper.AddOrRemoveError(!_activeDirDefined, Localizable.StrActiveAxisDirectionNotDefined, nameof(this.ActiveDir));
            _errorHelper.AddOrRemoveError(_activeDirDefined && this.ActiveDir == Vector3.Zero, Localizable.StrActiveAxisHasZeroLengthDirection, nameof(this.ActiveDir));

            #region Validate first universal joint
            _errorHelper.AddOrRemoveError(!_hinge1BaseDefined, Localizable.StrHinge1OriginNotDefined, nameof(this.Hinge1Base));
            _errorHelper.AddOrRemoveError(!_hinge1DirDefined,  Localizable.StrHinge1DirectionNotDefined, nameof(this.Hinge1Dir));
            _errorHelper.AddOrRemoveError(_hinge1DirDefined && this.Hinge1Dir == Vector3.Zero,  Localizable.StrHinge1HasZeroLengthDirection, nameof(this.Hinge1Dir));

            _errorHelper.AddOrRemoveError(!_hinge2BaseDefined, Localizable.StrHinge2OriginNotDefined, nameof(this.Hinge2Base));
            _errorHelper.AddOrRemoveError(!_hinge2DirDefined,  Localizable.StrHinge2DirectionNotDefined, nameof(this.Hinge2Dir));
            _errorHelper.AddOrRemoveError(_hinge2DirDefined && this.Hinge2Dir == Vector3.Zero, Localizable.StrHinge2HasZeroLengthDirection, nameof(this.Hinge2Dir));

            // Copies are normalized so the perpendicularity and intersection tests are independent
            // of the picked lengths; the stored fields are not changed here.
            var h1Dir = _hinge1Dir;
            h1Dir.Normalize();
            var h2Dir = _hinge2Dir;
            h2Dir.Normalize();
            // Initialized because the && chains below can skip IntersectTwoVectors, leaving these
            // out values unassigned, while the linear-axis check later reads all four.
            var h1Check = Vector3.Zero;
            var h2Check = Vector3.Zero;
            var h3Check = Vector3.Zero;
            var h4Check = Vector3.Zero;

            // Hinges of one joint must be perpendicular: the dot product of the unit directions
            // must be within 0.0001 of zero. (1,0,0) and (0,1,0) pass; (1,1,0) and (1,0,0) give
            // about 0.707 and fail. The null key stores the message as an error of the whole
            // object.
            _errorHelper.AddOrRemoveError(_hinge1DirDefined && _hinge2DirDefined && !Vector3.Dot(h1Dir, h2Dir).WithinEpsilon(0, 0.0001f), Localizable.StrHinge1And2AreNotPerpendicular, null); 
            // The two hinge lines must actually meet: the intersection has to succeed and its two
            // closest points must agree within 0.0001. Skew lines give distinct closest points and
            // raise this error under the "Validate" key.
            _errorHelper.AddOrRemoveError(_hinge1BaseDefined && _hinge2BaseDefined && _hinge1DirDefined && _hinge2DirDefined
                                          && (!Vector3Extensions.IntersectTwoVectors(ref _hinge1Base, ref h1Dir, ref _hinge2Base, ref h2Dir, out h1Check, out h2Check)
                                                || !h1Check.WithinEpsilon(ref h2Check, 0.0001f)),
                                          Localizable.StrHinge1And2DoNotLayInASamePlane, "Validate");
            #endregion
            #region Validate linear axis
            _errorHelper.AddOrRemoveError(!_linearDirDefined, Localizable.StrLinearAxisDirectionNotDefined, nameof(this.LinearDir));
            _errorHelper.AddOrRemoveError(_linearDirDefined && this.LinearDir == Vector3.Zero, Localizable.StrLinearAxisHasZeroLengthDirection, nameof(this.LinearDir));
            #endregion
            #region Validate second universal joint
            _errorHelper.AddOrRemoveError(!_hinge3BaseDefined, Localizable.StrHinge3OriginNotDefined, nameof(this.Hinge3Base));
            _errorHelper.AddOrRemoveError(!_hinge3DirDefined,  Localizable.StrHinge3DirectionNotDefined, nameof(this.Hinge3Dir));
            _errorHelper.AddOrRemoveError(_hinge3DirDefined && this.Hinge3Dir == Vector3.Zero,  Localizable.StrHinge3HasZeroLengthDirection, nameof(this.Hinge3Dir));

            _errorHelper.AddOrRemoveError(!_hinge4BaseDefined, Localizable.StrHinge4OriginNotDefined, nameof(this.Hinge4Base));
            _errorHelper.AddOrRemoveError(!_hinge4DirDefined,  Localizable.StrHinge4DirectionNotDefined, nameof(this.Hinge4Dir));
            _errorHelper.AddOrRemoveError(_hinge4DirDefined && this.Hinge4Dir == Vector3.Zero, Localizable.StrHinge4HasZeroLengthDirection, nameof(this.Hinge4Dir));

            var h3Dir = _hinge3Dir;
            h3Dir.Normalize();
            var h4Dir = _hinge4Dir;
            h4Dir.Normalize();

            // Same perpendicularity rule for the second joint.
            _errorHelper.AddOrRemoveError(_hinge3DirDefined && _hinge4DirDefined && !Vector3.Dot(h3Dir, h4Dir).WithinEpsilon(0,0.0001f), Localizable.StrHinge3And4AreNotPerpendicular, null); 
            // Same meeting-lines rule for hinges 3 and 4; the closest points land in h3Check and
            // h4Check for the next test.
            _errorHelper.AddOrRemoveError(_hinge3BaseDefined && _hinge4BaseDefined && _hinge3DirDefined && _hinge4DirDefined
                                          && (!Vector3Extensions.IntersectTwoVectors(ref _hinge3Base, ref h3Dir, ref _hinge4Base, ref h4Dir, out h3Check, out h4Check)
                                                || !h3Check.WithinEpsilon(ref h4Check, 0.0001f)),
                                          Localizable.StrHinge3And4DoNotLayInASamePlane, "Validate");
            #endregion
            #region Linear axis validations
            // The difference of the summed closest points equals twice the vector from the second
            // joint center to the first. After normalizing, it must match the unit linear
            // direction in sense as well as line. With the first center at (0,0,10) and the second
            // at (0,0,0), p becomes (0,0,1), so a LinearDir of (0,0,5) passes and (0,0,-5) fails.
            var p = (h1Check + h2Check - (h3Check + h4Check));
            p.Normalize();
            var lDir = _linearDir;
            lDir.Normalize();
            // Only evaluated once all eight hinge values are defined, so the check-point values
            // come from actual intersections.
            _errorHelper.AddOrRemoveError(
                _hinge1BaseDefined && _hinge2BaseDefined && _hinge1DirDefined && _hinge2DirDefined && _hinge3BaseDefined && _hinge4BaseDefined && _hinge3DirDefined && _hinge4DirDefined 
                && !p.WithinEpsilon(ref lDir, 0.0001f), Localizable.StrLinearAxisIsNotCo_linearWithTheCentersOfTheTwoUniversalJoints, "Validate");
            #endregion
            #region Validate output axis
            _errorHelper.AddOrRemoveError(!_outputDirDefined,             Localizable.StrOutputAxisDirectionNotDefined, nameof(this.OutputDir));
            _errorHelper.AddOrRemoveError(_outputDirDefined && this.OutputDir == Vector3.Zero, Localizable.StrOutputAxisHasZeroLengthDirection, nameof(this.OutputDir));
            #endregion
        }

        /// <summary>
        /// CallerMemberName supplies the calling setter's name, for example "Hinge1Base", so each
        /// setter notifies under its own property.
        /// </summary>
        private void NotifyPropertyChangedAndValidate([CallerMemberName] string propertyName = "")
        {
            this.NotifyPropertyChanged(propertyName);

            // During constructor initialization validation is deferred to the single Validate call
            // at its end.
            if (!_initFromModifier)
                Validate();
        }
        #endregion

        #region Draw axis markers

        private void ActivateAxisMarker(ref AxisMarker marker, ref Vector3 axisBase, ref Vector3 axisDir)
        {
            // Before Start there is no engine to draw into, so the request is dropped; Start
            // repeats it for each defined axis.
            if (!IsStarted) return;

            // A zero-length direction cannot give a tip, so any existing marker is hidden but
            // kept, and no new one is created.
            if (MathUtil.IsZero(axisDir.Length()))
            {
                marker?.Activate(false, _nav.Engine);
                return;
            }

            // Markers are created lazily on first use and reused for every later update until End
            // disposes them.
            if (marker == null)
                marker = new AxisMarker();

            marker.SetBase(axisBase, Context.CadRoboVisual);
            // axisDir is passed by ref, so this Normalize rewrites the caller's vector. For the
            // hinge, active, linear and output markers that is the stored direction field, which
            // becomes unit length without a change notification.
            axisDir.Normalize();
            // Tip is the base plus the unit direction scaled by _markerScale. A base of (1,2,3), a
            // direction of (0,0,2) and a scale of 1.25 give a tip at (1,2,4.25).
            marker.SetTip(axisBase + axisDir * _markerScale);

            // Shows the marker in the navigator's engine; calling this again after SetBase and
            // SetTip redraws an existing marker at its new position.
            marker.Activate(true, _nav.Engine);
        }

        #endregion
    }
}
