/*
 * Base for curves defined by an editable list of control points. It subscribes to each point added
 * to ControlPoints and bubbles relevant point edits up as a ControlPoints change on the curve.
 * Collection changes and point edits both pass through Curve's batched notification, so one edit
 * raises ControlPoints once and triggers a single curve update. It also holds an input-error text,
 * and derived classes report whether the curve is continuous and smooth.
 */
namespace Jalvador.ProfilesLib.Models {
    using Jalvador.ProfilesLib.Logic;
    using System.Collections.ObjectModel;
    using System.Linq;

    using Jalvador.SharedLibrary;


    public abstract class BasePiecewiseCurve : Curve {
        // collection of curve control points
        protected ObservableCollection<BasePiecewiseProfileControlPoint> _controlPoints = new ObservableCollection<BasePiecewiseProfileControlPoint>();
        /// <summary>
        /// Empty means no error; HasInputError is derived from it, so both names are raised
        /// together whenever the text changes.
        /// </summary>
        string _inputError = string.Empty;

        /// <summary>
        /// Creates a new instance
        /// </summary>
        public BasePiecewiseCurve(ICurveContainer container) : base(container) {
            // to get informed if user adds or removes curve control points
            ControlPoints.CollectionChanged += OnControlPointsCollectionChanged;
        }

        /// <summary>
        /// The base Move notification runs first, outside any scope, so its curve update happens
        /// before the points are touched.
        /// </summary>
        protected override void OnMovePropertyChanged(string propertyName) {
            base.OnMovePropertyChanged(propertyName);

            // notify user interface about changed X values of the control points
            using (SuppressEvents(false)) {
                // Each point's X notification bubbles back as a ControlPoints change on this
                // curve, but the non-raising scope drops that queued change when it is the
                // outermost scope, so the curve is not updated a second time.
                foreach (BasePiecewiseProfileControlPoint item in ControlPoints) {
                    item.RaiseChangedEvent(nameof(BasePiecewiseProfileControlPoint.X));
                }
            }
        }

        // called when curve control points are added or removed
        private void OnControlPointsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            // The handler runs inside a raising scope, so a collection event carrying several
            // points still yields one ControlPoints notification and one curve update when the
            // scope ends.
            using (this.SuppressEvents(true)) {
                if (e.OldItems != null) {
                    foreach (BasePiecewiseProfileControlPoint controlPoint in e.OldItems.OfType<BasePiecewiseProfileControlPoint>()) {
                        // Unhooking removed points stops their later edits from reaching this
                        // curve.
                        controlPoint.PropertyChanged -= this.OnControlPointPropertyChanged;
                    }
                }

                if (e.NewItems != null) {
                    foreach (BasePiecewiseProfileControlPoint controlPoint in e.NewItems.OfType<BasePiecewiseProfileControlPoint>()) {
                        controlPoint.PropertyChanged += this.OnControlPointPropertyChanged;

                        // Points that arrive without _T2X are bound to this curve through
                        // AssignOnwer; points that already have one keep it.
                        if (controlPoint._T2X == null) {
                            controlPoint.AssignOnwer(this);
                        }
                    }
                }

                NotifyPropertyChanged(nameof(ControlPoints));
            }
        }

        // called if property of curve control point has changed
        private void OnControlPointPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            // bubble up the property changed event
            if (e.PropertyName == nameof(ProfileControlPoint.X) ||
                e.PropertyName == nameof(ProfileControlPoint.Position) ||
                e.PropertyName == nameof(ProfileControlPoint.Speed) ||
                e.PropertyName == nameof(ProfileControlPoint.Acceleration) ||
                e.PropertyName == nameof(BasePiecewiseProfileControlPoint.Type) ||
                e.PropertyName == nameof(BasePiecewiseProfileControlPoint.CustomSegmentType)) {

                // Only these value, type and segment changes reach the curve; any other point
                // property is ignored.
                NotifyPropertyChanged(nameof(ControlPoints));
            }
        }

        /// <summary>
        /// Lets outside code queue a notification on this curve; it follows the same suppression
        /// rules as internal changes.
        /// </summary>
        public void RaiseChangedEvent(string propertyName) {
            NotifyPropertyChanged(propertyName);
        }

        // Gets the collection of curve control points
        public ObservableCollection<BasePiecewiseProfileControlPoint> ControlPoints {
            get { return _controlPoints; }
        }

        public bool HasInputError {
            get {
                return !string.IsNullOrEmpty(_inputError);
            }
        }

        public string InputError {
            get {
                return _inputError;
            }

            // Assigning the same text again raises nothing.
            protected set {
                if (_inputError != value) {
                    _inputError = value;
                    NotifyPropertyChanged(nameof(InputError));
                    NotifyPropertyChanged(nameof(HasInputError));
                }
            }
        }

        public abstract bool IsContinuous { get; }

        public abstract bool IsSmooth { get; }

        /// <summary>
        /// Piecewise curves report every component.
        /// </summary>
        public override CurveComponent CurveComponents {
            get { return CurveComponent.All; }
        }
    }
}
