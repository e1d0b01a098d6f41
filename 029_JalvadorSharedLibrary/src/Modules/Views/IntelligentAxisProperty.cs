/*
 * Property that is bound to an axis and whose visibility depends only on whether an axis was
 * supplied, not on the text of its value. On disposal it drops the axis and then lets the base
 * class unsubscribe from the device.
 */
using System;
using System.Windows.Data;

namespace Jalvador.SharedLibrary.Modules.Views
{
    public class IntelligentAxisProperty : IntelligentDeviceProperty
    {
        IIntelligentAxis _axis;

        public IntelligentAxisProperty(string id, string displayName, string groupName,
                                string propertyName, Func<object> provideValue,
                                IIntelligentDevice device, IIntelligentAxis axis, IValueConverter converter)
            : base(id, displayName, groupName, propertyName, provideValue, device, converter)
        {
            _axis = axis;
        }

        /// <summary>
        /// This replaces the base rule, so a non-null axis shows the property even when its value
        /// is blank.
        /// </summary>
        public override bool IsVisible => _axis != null;

        public override bool Showable => true;

        protected override void DisposeCore()
        {
            _axis = null;
            // The axis is cleared first, and then the base class unhooks the device's
            // PropertyChanged.
            base.DisposeCore();
        }
    }
}
