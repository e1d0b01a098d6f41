/*
 * Base model for a motion curve: it holds table, unit, offset and output settings, the chosen move
 * type with its Movement object, and the interpolator that computes the curve. Property changes
 * are queued by name and raised in batches; when a batch holds anything besides CanUndo or
 * CanRedo, the interpolator is updated once. SuppressEvents scopes stack to delay or drop those
 * batches. Several setters record undo actions in a shared UndoManager, and undo and redo run
 * inside a raising scope so their changes arrive as one batch.
 */
namespace Jalvador.ProfilesLib.Models {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    using Jalvador.BaseLib;

    using Factories;

    using Logic;

    using Jalvador.SharedLibrary;

    public abstract class Curve : NotifyPropertyChangedBase, IEditableObjectWithUndo, IEditableObject, INotifyPropertyChanged {
        /// <summary>
        /// Open suppression scopes; while any is open, notifications only accumulate in the pending
        /// set.
        /// </summary>
        private Stack<EventSuppress> _eventSuppress = new Stack<EventSuppress>();
        /// <summary>
        /// A set, so a property changed several times in one batch is raised only once.
        /// </summary>
        private HashSet<string> _pendingPropertiesChanged = new HashSet<string>();
        private IEnumerable<string> _propertiesToIgnore = new string[] { nameof(IEditableObjectWithUndo.CanUndo), nameof(IEditableObjectWithUndo.CanRedo) };

        /// <summary>
        /// Used by this class's setters and also handed to MoveFactory with every new Movement.
        /// </summary>
        protected UndoManager<Curve> _undoManager;

        uint _index = 1;
        string _name = string.Empty;
        string _id = string.Empty;
        ICurveContainer _container;
        string _programmingLanguage = "Jalvador BASIC";
        uint _tableLength = 101;
        uint _tableStart = 1000;
        string _positionUnits;
        string _acceleratioUnits;
        string _speedUnits;
        string _jerkUnits;
        OutputType _outputType;
        MovementType _moveType;
        Movement _move;
        double _offset;
        IInterpolator _interpolator;
        /// <summary>
        /// Guards UpdateCurve against re-entry while the interpolator is updating.
        /// </summary>
        bool _isUpdating;

        protected Curve(ICurveContainer container) {
            _container = container;
            // The undo manager must exist before MoveType is set below, because that setter
            // records an undo action.
            _undoManager = new UndoManager<Curve>(this);
            _undoManager.PropertyChanged += OnUndoManagerPropertyChanged;
            // Move is still null, so the setter's Move == null test creates a Movement even if the
            // field already equals None; no update runs because the base interpolator is still
            // null.
            MoveType = MovementType.None;
            // ApplyOperator dispatches to the derived override before the derived constructor body
            // runs, so the factory sees the concrete type but nothing that constructor sets.
            _interpolator = this.ApplyOperator(new InterpolatorFactory());
        }

        private void OnUndoManagerPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == nameof(UndoManager<Curve>.CanUndo)
                || e.PropertyName == nameof(UndoManager<Curve>.CanRedo)) {

                // Forwarded names go through the batching path but never trigger a curve update on
                // their own.
                this.NotifyPropertyChanged(e.PropertyName);
            }
        }

        public ICurveContainer Container {
            get { return _container; }
        }

        /// <summary>
        /// Index, Name, the unit strings, ID and ProgrammingLanguage only notify; in this class
        /// only OutputType, MoveType, TableLength, TableStart and Offset also push an undo action.
        /// </summary>
        public uint Index {
            get {
                return _index;
            }
            set {
                if (_index != value) {
                    _index = value;
                    NotifyPropertyChanged(nameof(Index));
                }
            }
        }

        public string Name {
            get {
                return _name;
            }
            set {
                if (_name != value) {
                    _name = value;
                    NotifyPropertyChanged(nameof(Name));
                }
            }
        }

        // Gets / sets the positon units
        public string PositionUnits {
            get {
                return _positionUnits;
            }
            set {
                if (_positionUnits != value) {
                    _positionUnits = value;
                    NotifyPropertyChanged(nameof(PositionUnits));
                }
            }
        }

        public string AccelerationUnits {
            get {
                return _acceleratioUnits;
            }
            set {
                if (_acceleratioUnits != value) {
                    _acceleratioUnits = value;
                    NotifyPropertyChanged(nameof(AccelerationUnits));
                }
            }
        }

        // Gets / sets the speed units
        public string SpeedUnits {
            get {
                return _speedUnits;
            }
            set {
                if (value != _speedUnits) {
                    _speedUnits = value;
                    NotifyPropertyChanged(nameof(SpeedUnits));
                }
            }
        }

        // Gets / sets the jerk units
        public string JerkUnits {
            get {
                return _jerkUnits;
            }
            set {
                if (value != _jerkUnits) {
                    _jerkUnits = value;
                    NotifyPropertyChanged(nameof(JerkUnits));
                }
            }
        }

        // Gets / sets the Identifier of sector
        public string ID {
            get {
                return _id;
            }
            set {
                if (_id != value) {
                    _id = value;
                    NotifyPropertyChanged(nameof(ID));
                }
            }
        }

        // Gets / sets the output type
        public virtual OutputType OutputType {
            get {
                return _outputType;
            }
            set {
                if (_outputType != value) {
                    // The action is built from the runtime type's property with the new and
                    // current values and is recorded before the field changes.
                    _undoManager.OnActionExecuted(
                            new ProfileEditAction_SetProperty<OutputType>(
                                this.GetType().GetProperty(nameof(OutputType)),
                                value,
                                _outputType)
                        );

                    _outputType = value;
                    NotifyPropertyChanged(nameof(OutputType));
                }
            }
        }

        // Gets / sets the Programming language
        public string ProgrammingLanguage {
            get {
                return _programmingLanguage;
            }
            set {
                if (_programmingLanguage != value) {
                    _programmingLanguage = value;
                    NotifyPropertyChanged(nameof(ProgrammingLanguage));
                }
            }
        }

        // Defines how a movement is performed. The motion controller calculates the curve. 
        public virtual MovementType MoveType {
            get {
                return _moveType;
            }
            set {
                // Assigning the same type still rebuilds Move while Move is null.
                if (_moveType != value || Move == null) {
                    _undoManager.OnActionExecuted(
                            new ProfileEditAction_SetProperty<MovementType>(
                                this.GetType().GetProperty(nameof(MoveType)),
                                value,
                                _moveType)
                        );

                    _moveType = value;
                    // The new Movement is built from only the type and the undo manager, replacing
                    // the previous instance.
                    Move = MoveFactory.CreateMove(_moveType, _undoManager);
                    NotifyPropertyChanged(nameof(MoveType));
                }
            }
        }

        // Gets the dependant move instance
        public Movement Move {
            get {
                return _move;
            }
            private set {
                // The old Movement is unsubscribed before the swap, then a null-name notification
                // lets overrides react, and only after that is the new one subscribed.
                if (_move != value) {
                    if (_move != null) {
                        _move.PropertyChanged -= OnMovePropertyChanged;
                    }

                    _move = value;
                    OnMovePropertyChanged(null);

                    if (_move != null) {
                        _move.PropertyChanged += OnMovePropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Derived classes extend this hook; the name is null when the whole Movement was replaced.
        /// </summary>
        protected virtual void OnMovePropertyChanged(string propertyName) {
            NotifyPropertyChanged(nameof(Move));
        }

        /// <summary>
        /// Adapts the Movement's PropertyChanged event to the virtual hook above.
        /// </summary>
        private void OnMovePropertyChanged(object sender, PropertyChangedEventArgs e) {
            OnMovePropertyChanged(e.PropertyName);
        }

        // Gets / sets the number of table entries to store the curve.
        public virtual uint TableLength {
            get {
                return _tableLength;
            }
            set {
                if (_tableLength != value) {
                    _undoManager.OnActionExecuted(
                        new ProfileEditAction_SetProperty<uint>(
                            this.GetType().GetProperty(nameof(TableLength)),
                            value,
                            _tableLength)
                    );

                    _tableLength = value;
                    NotifyPropertyChanged(nameof(TableLength));
                }
            }
        }

        // Gets / sets the table start index. The default value is 1000
        public virtual uint TableStart {
            get {
                return _tableStart;
            }
            set {
                if (_tableStart != value) {
                    _undoManager.OnActionExecuted(
                            new ProfileEditAction_SetProperty<uint>(
                                this.GetType().GetProperty(nameof(TableStart)),
                                value,
                                _tableStart)
                        );

                    _tableStart = value;
                    NotifyPropertyChanged(nameof(TableStart));
                }
            }
        }

        // Gets / sets the Offset
        public virtual double Offset {
            get {
                return _offset;
            }
            set {
                if (_offset != value) {
                    _undoManager.OnActionExecuted(
                            new ProfileEditAction_SetProperty<double>(
                                this.GetType().GetProperty(nameof(Offset)),
                                value,
                                _offset)
                        );

                    _offset = value;
                    NotifyPropertyChanged(nameof(Offset));
                }
            }
        }


        public virtual IInterpolator Interpolator {
            get { return _interpolator; }
        }

        public abstract CurveComponent CurveComponents { get; }

        // Accept operator
        public abstract T ApplyOperator<T>(ICurveOperator<T> visitor);

        // Copies the properties to another instance.
        public abstract void CopyTo(Curve other);

        public abstract CurveType ProfileClass { get; }

        public abstract double MinLogicalX { get; internal set; }

        public abstract double MaxLogicalX { get; internal set; }

        /// <summary>
        /// Every name is queued and raised straight away only when no scope is open; for example,
        /// setting Offset to 5 outside any scope raises Offset and then runs UpdateCurve once.
        /// </summary>
        protected override void NotifyPropertyChanged([CallerMemberName] string propertyName = null) {
            _pendingPropertiesChanged.Add(propertyName);

            if (_eventSuppress.Count == 0) {
                this.NotifyPropertiesChangedCore();
            }
        }


        private void NotifyPropertiesChangedCore() {
            // Checked again because Dispose calls this directly after popping, possibly while
            // outer scopes remain open.
            if (_eventSuppress.Count == 0) {
                bool notify = false;

                // The batch is taken out of the set first, so a subscriber that sets another
                // property queues it in a fresh batch instead of altering the one being raised.
                List<string> pending = new List<string>(_pendingPropertiesChanged);
                _pendingPropertiesChanged.Clear();

                foreach (string propertyName in pending) {
                    base.NotifyPropertyChanged(propertyName);

                    // A batch holding only CanUndo and CanRedo leaves notify false; one that also
                    // holds Offset sets it, and the curve updates once.
                    if (string.Compare(propertyName, nameof(IEditableObjectWithUndo.CanUndo)) != 0 && string.Compare(propertyName, nameof(IEditableObjectWithUndo.CanRedo)) != 0) {
                        notify = true;
                    }
                }

                _pendingPropertiesChanged.Clear();

                // Skipped while no interpolator exists, as during construction; update errors are
                // logged as warnings instead of being thrown back to the setter.
                if (notify && this.Interpolator != null) {
                    try {
                        this.UpdateCurve();
                    }
                    catch (Exception ex) {
                        Logger.LogMessage(LogMessageType.Warning, ex.Message, ex);
                    }
                }
            }
        }

        /// <summary>
        /// The returned scope must be disposed, usually with using, and in reverse order of
        /// creation, because each Dispose pops the top of the stack.
        /// </summary>
        public virtual IDisposable SuppressEvents(bool raiseEventsOnDispose = true) {
            return new EventSuppress(this, raiseEventsOnDispose);
        }

        protected class EventSuppress : IDisposable {
            private bool _raiseEventsOnDispose;
            private Curve _source;

            public EventSuppress(Curve source, bool raiseEventsOnDispose) {
                _source = source;
                // Pushing in the constructor makes the scope active as soon as it exists.
                _source._eventSuppress.Push(this);
                _raiseEventsOnDispose = raiseEventsOnDispose;
            }

            public void Dispose() {
                _source._eventSuppress.Pop();

                // NotifyPropertiesChangedCore does nothing while an outer scope is still open, so
                // the outermost scope decides when the batch is raised.
                if (_raiseEventsOnDispose) {
                    _source.NotifyPropertiesChangedCore();
                }
                else {
                    // Remove pending notification, only raise if they are pushed after the suppress ends.
                    if (_source._eventSuppress.Count == 0) {
                        _source._pendingPropertiesChanged.Clear();
                    }
                }
            }
        }

        #region IEditableObjectWithUndo
        // Gets the Undo Manager to enable Undo and Redo actions
        public UndoManager<Curve> UndoManager {
            get {
                return _undoManager;
            }
        }

        // Resets the Undo/Redo stack
        public void ResetUndoStack() {
            // Any notification queued during the reset is discarded when this is the outermost
            // scope.
            using (this.SuppressEvents(false)) {
                _undoManager.ResetUndoStack();
            }
        }

        void IEditableObject.BeginEdit() {
            // BeginEdit, CancelEdit and EndEdit map onto an undo group; ending passes false on
            // cancel and true on commit.
            _undoManager.BeginUndoGroup();
        }

        void IEditableObject.CancelEdit() {
            _undoManager.EndUndoGroup(false);
        }

        void IEditableObject.EndEdit() {
            _undoManager.EndUndoGroup(true);
        }

        void IEditableObjectWithUndo.ExecuteUndo() {
            // Properties restored by undo queue their names, which are raised together with one
            // curve update when the scope ends.
            using (this.SuppressEvents(true)) {
                _undoManager.ExecuteUndo();
            }
        }

        bool IEditableObjectWithUndo.CanUndo {
            get { return _undoManager.CanUndo; }
        }

        void IEditableObjectWithUndo.ExecuteRedo() {
            // Redo is batched the same way as undo.
            using (this.SuppressEvents(true)) {
                _undoManager.ExecuteRedo();
            }
        }

        bool IEditableObjectWithUndo.CanRedo {
            get { return _undoManager.CanRedo; }
        }
        #endregion

        public void UpdateCurve() {
            // Returns at once on re-entry, for example when Interpolator.Update changes a property
            // whose notification would call back here.
            if (_isUpdating) {
                return;
            }

            try {
                _isUpdating = true;
                this.Interpolator.Update();
            }
            finally {
                // Cleared in finally so that an exception from Update does not block later
                // updates.
                _isUpdating = false;
            }
        }
    }
}
