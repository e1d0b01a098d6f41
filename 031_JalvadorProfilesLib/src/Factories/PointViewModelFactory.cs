/*
 * Supplies per-quantity view models that read and write one field of a profile point or an import
 * point. CreatePointViewModel hands a shared visitor to the request, which calls back one of the
 * Return methods to choose position, speed, acceleration or jerk. Each private view model pairs
 * that field's getter and setter for both point types with a property name, a localized display
 * name and a control mask.
 */
using Jalvador.ProfilesLib.Models;
using Jalvador.ProfilesLib.Properties;

namespace Jalvador.ProfilesLib.Factories
{
    public static class PointViewModelFactory
    {
        /// <summary>
        /// One instance serves all calls; it holds no fields, so sharing it carries no state
        /// between requests.
        /// </summary>
        private static ViewModelFactory _viewModelFactory = new ViewModelFactory();

        /// <summary>
        /// The request object decides which Return method is called. No check is made here, so a
        /// null view throws NullReferenceException.
        /// </summary>
        public static PointViewModel CreatePointViewModel(IPointModelRequest<PointViewModel> view)
        {
            return view.Request(_viewModelFactory);
        }

        /// <summary>
        /// Each Return method ignores its view argument and creates a fresh view model, so callers
        /// never share one instance.
        /// </summary>
        private class ViewModelFactory : IPointModel<PointViewModel>
        {
            public PointViewModel ReturnPosition(IPointModelRequest<PointViewModel> view)
            {
                return new PositionPointViewModel();
            }
            public PointViewModel ReturnSpeed(IPointModelRequest<PointViewModel> view)
            {
                return new SpeedPointViewModel();
            }
            public PointViewModel ReturnAcceleration(IPointModelRequest<PointViewModel> view)
            {
                return new AccelerationPointViewModel();
            }
            public PointViewModel ReturnJerk(IPointModelRequest<PointViewModel> view)
            {
                return new JerkPointViewModel();
            }
        }


        /// <summary>
        /// Reads and writes Position on both ProfilePoint and ImportPoint; there are separate
        /// overloads because the two point types are distinct.
        /// </summary>
        private class PositionPointViewModel : PointViewModel
        {
            public override double GetValue(ProfilePoint point)
            {
                return point.Position;
            }
            public override double GetValue(ImportPoint point)
            {
                return point.Position;
            }
            public override void SetValue(ProfilePoint point, double value)
            {
                point.Position = value;
            }
            public override void SetValue(ImportPoint point, double value)
            {
                point.Position = value;
            }

            /// <summary>
            /// The literal string equals the name of the property used in GetValue and SetValue,
            /// and renaming that property does not update it.
            /// </summary>
            public override string PropertyName
            {
                get
                {
                    return "Position";
                }
            }

            /// <summary>
            /// The text comes from the Localizable resource class rather than a literal, unlike
            /// PropertyName.
            /// </summary>
            public override string PropertyDisplayName
            {
                get 
                { 
                    return Localizable.StrPosition;
                }
            }

            /// <summary>
            /// Identifies the CurveComponent this quantity corresponds to; each of the four classes
            /// returns a different member.
            /// </summary>
            public override CurveComponent ControlMask
            {
                get
                {
                    return CurveComponent.PositionControl;
                }
            }
        }

        /// <summary>
        /// Has the same shape as the position model, bound to Speed and to
        /// CurveComponent.SpeedControl.
        /// </summary>
        private class SpeedPointViewModel : PointViewModel
        {
            public override double GetValue(ProfilePoint point)
            {
                return point.Speed;
            }
            public override double GetValue(ImportPoint point)
            {
                return point.Speed;
            }
            public override void SetValue(ProfilePoint point, double value)
            {
                point.Speed = value;
            }
            public override void SetValue(ImportPoint point, double value)
            {
                point.Speed = value;
            }

            public override string PropertyName
            {
                get
                {
                    return "Speed";
                }
            }

            public override string PropertyDisplayName
            {
                get
                {
                    return Localizable.StrSpeed;
                }
            }

            public override CurveComponent ControlMask
            {
                get
                {
                    return CurveComponent.SpeedControl;
                }
            }
        }

        /// <summary>
        /// Bound to Acceleration. The getter and setter overloads must name the same property for
        /// both point types, or SetValue would write a field that GetValue does not read.
        /// </summary>
        private class AccelerationPointViewModel : PointViewModel
        {
            public override double GetValue(ProfilePoint point)
            {
                return point.Acceleration;
            }
            public override double GetValue(ImportPoint point)
            {
                return point.Acceleration;
            }
            public override void SetValue(ProfilePoint point, double value)
            {
                point.Acceleration = value;
            }
            public override void SetValue(ImportPoint point, double value)
            {
                point.Acceleration = value;
            }

            public override string PropertyName
            {
                get
                {
                    return "Acceleration";
                }
            }

            public override string PropertyDisplayName
            {
                get
                {
                    return Localizable.StrAcceleration;
                }
            }

            public override CurveComponent ControlMask
            {
                get
                {
                    return CurveComponent.AccelerationControl;
                }
            }
        }

        /// <summary>
        /// Bound to Jerk, so ImportPoint and ProfilePoint must both expose a settable Jerk for
        /// these overrides to compile.
        /// </summary>
        private class JerkPointViewModel : PointViewModel
        {
            public override double GetValue(ProfilePoint point)
            {
                return point.Jerk;
            }
            public override double GetValue(ImportPoint point)
            {
                return point.Jerk;
            }
            public override void SetValue(ProfilePoint point, double value)
            {
                point.Jerk = value;
            }
            public override void SetValue(ImportPoint point, double value)
            {
                point.Jerk = value;
            }

            /// <summary>
            /// PropertyName, PropertyDisplayName and ControlMask are computed on each read and
            /// never change for an instance.
            /// </summary>
            public override string PropertyName
            {
                get
                {
                    return "Jerk";
                }
            }

            public override string PropertyDisplayName
            {
                get
                {
                    return Localizable.StrJerk;
                }
            }

            public override CurveComponent ControlMask
            {
                get
                {
                    return CurveComponent.JerkControl;
                }
            }
        }
    
    }
 
}
