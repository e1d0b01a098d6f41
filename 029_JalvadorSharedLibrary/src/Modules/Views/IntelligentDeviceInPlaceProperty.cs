/*
 * Writable variant of IntelligentDeviceProperty. Reads still come from the base class's cached
 * string. A write converts the value back through the optional converter and hands it to the
 * setValue delegate. It then raises HasValue if the hasValue delegate's answer changed. The new
 * text appears only when the source raises PropertyChanged for the bound property name.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Data;

namespace Jalvador.SharedLibrary.Modules.Views
{
    public class IntelligentDeviceInPlaceProperty : IntelligentDeviceProperty
    {
        private Action<object> _setValue;
        private Func<bool> _hasValue;

        public IntelligentDeviceInPlaceProperty(string id, string displayName, string groupName,
                                               string propertyName, Func<object> provideValue,
                                               Action<object> setValue, Func<bool> hasValue,
                                               INotifyPropertyChanged source, IValueConverter converter = null)
            : base(id, displayName, groupName, propertyName, provideValue, source, converter)
        {
            _setValue = setValue;
            if (_setValue == null)
            {
                throw new ArgumentNullException("setValue");
            }

            _hasValue = hasValue;
            if (_hasValue == null)
            {
                throw new ArgumentNullException("hasValue");
            }
        }

        public override object Value
        {
            get => base.Value;
            set
            {
                // HasValue is captured before the write so the notification below fires only when
                // the write flips it.
                bool hadValue = HasValue;

                if (_converter != null)
                {
                    // ConvertBack gets a null target type and parameter and uses the UI culture.
                    value = _converter.ConvertBack(value, null, null, Thread.CurrentThread.CurrentUICulture);
                }

                _setValue(value);

                // For example, writing into an empty property makes hasValue go from false to true
                // and raises HasValue once; a second write raises nothing.
                if (hadValue != HasValue)
                {
                    NotifyPropertyChanged("HasValue");
                }
            }
        }

        public override bool SupportsInPlaceEdit => true;

        public override bool HasValue => _hasValue();
    }
}
