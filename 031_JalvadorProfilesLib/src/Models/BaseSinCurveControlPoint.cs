/*
 * Mirrors one named property of a BaseSinCurve target as a draggable control point. The
 * constructor subscribes to the target's PropertyChanged event, and whenever the watched property
 * changes the point re-raises X, T and DirectValue so that bindings re-read them. X starts
 * unlocked and Y locked. Subclasses supply Copy and the DirectValue accessors.
 */
using System.ComponentModel;
using System.Windows;
using System.Xml.Linq;
using Jalvador.SharedLibrary;
using Jalvador.BaseLib;
using Jalvador.ProfilesLib.Properties;
using Jalvador.ProfilesLib.Logic;

namespace Jalvador.ProfilesLib.Models
{
    public abstract class BaseSinCurveControlPoint : ProfileControlPoint
    {
        #region Ctor

        protected BaseSinCurveControlPoint(ICoordTransform scale, BaseSinCurve target, string propertyName, string displayName, bool showNameInGraph)
            : base(0.0, scale, 0.0, 0.0, 0.0, displayName, showNameInGraph)
        {
            _propertyName = propertyName;
            _target = target;
            IsXLocked = false;
            IsYLocked = true;

            // With a null target nothing is subscribed, so the point never re-raises its values.
            if (target != null)
                target.PropertyChanged += OnTargetPropertyChanged;
        }

        #endregion

        #region Member Functions

        private void OnTargetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to any other property of the target are ignored.
            if (e.PropertyName == _propertyName)
            {
                NotifyPropertyChanged("X");
                NotifyPropertyChanged("T");
                NotifyPropertyChanged("DirectValue");
            }
        }

        protected BaseSinCurve _target;
        private string _propertyName;

        #endregion

        #region Overriden Properties
        public abstract override ProfilePoint Copy(Curve owner);

        public abstract double DirectValue
        {
            get;
            set;
        }

        #endregion
    }
}
