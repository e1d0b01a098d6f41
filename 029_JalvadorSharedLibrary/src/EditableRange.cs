/*
 * Holds an integer range, defaulting to 1 through 5, that WPF bindings can edit while it reports
 * validation errors through INotifyDataErrorInfo. Each setter stores the value, runs Validate with
 * its own property name, and only then raises PropertyChanged, so errors are current when
 * listeners react. Error storage is delegated to NotifyDataErrorHelper. The helper is handed
 * callbacks that raise ErrorsChanged and a HasErrors change notification. Validate is virtual so a
 * subclass can add rules after the base ones.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    public class EditableRange : System.ComponentModel.INotifyPropertyChanged, System.ComponentModel.INotifyDataErrorInfo
    {
        internal readonly NotifyDataErrorHelper _notifyDataErrorHelper;
        /// <summary>Initializes a new instance</summary>
        public EditableRange()
        {
            _notifyDataErrorHelper = new NotifyDataErrorHelper(RaiseErrorsChanged, RaiseHasErrorsChanged);
        }

        private int _rangeFrom = 1;
        public int RangeFrom
        {
            get
            {
                return _rangeFrom;
            }
            set
            {
                // Setting the current value again skips both validation and notification.
                if (_rangeFrom == value)
                {
                    return;
                }

                _rangeFrom = value;
                Validate();
                NotifyPropertyChanged();
            }
        }

        private int _rangeTo = 5;
        public int RangeTo
        {
            get
            {
                return _rangeTo;
            }
            set
            {
                if (_rangeTo == value)
                {
                    return;
                }

                _rangeTo = value;
                Validate();
                NotifyPropertyChanged();
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #region INotifyDataErrorInfo
        public virtual bool HasErrors => _notifyDataErrorHelper.HasErrors;

        public event EventHandler<System.ComponentModel.DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// A null or empty name, which asks for errors of the whole object, returns null, so only
        /// per-property errors are reported.
        /// </summary>
        public System.Collections.IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return null;
            }

            return _notifyDataErrorHelper.GetErrors(propertyName);
        }

        void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new System.ComponentModel.DataErrorsChangedEventArgs(propertyName));
        }

        void RaiseHasErrorsChanged()
        {
            NotifyPropertyChanged(nameof(HasErrors));
        }

        /// <summary>
        /// propName comes from CallerMemberName, so a call from a setter validates that setter's
        /// property.
        /// </summary>
        internal virtual void Validate([CallerMemberName] string propName = "")
        {
            if (string.IsNullOrEmpty(propName) ||
                propName == nameof(RangeFrom) ||
                propName == nameof(RangeTo))
            {
                // Reads the edited property back by reflection, so propName must name an int
                // property on this type.
                int value = (int)GetType().GetProperty(propName).GetValue(this);
                // Adds the out-of-range message when the value is negative and removes it
                // otherwise.
                _notifyDataErrorHelper.AddOrRemoveError(value < 0 || value > int.MaxValue,
                                                        String.Format(Localizable.StrValueNotInRange, 0, int.MaxValue), propName);

                // The ordering error is kept only on the property edited last. Example: with From
                // 1, setting To to 0 puts the error on RangeTo. Setting From to 3 then moves it to
                // RangeFrom. Setting From to 0 clears it from both.
                if (RangeFrom > RangeTo)
                {
                    if (propName == nameof(RangeFrom))
                    {
                        _notifyDataErrorHelper.ClearError(Localizable.StrRangeStartValueMustBeGreater, nameof(RangeTo));
                    }

                    if (propName == nameof(RangeTo))
                    {
                        _notifyDataErrorHelper.ClearError(Localizable.StrRangeStartValueMustBeGreater, nameof(RangeFrom));
                    }

                    _notifyDataErrorHelper.AddError(Localizable.StrRangeStartValueMustBeGreater, propName);
                }
                else
                {
                    _notifyDataErrorHelper.ClearError(Localizable.StrRangeStartValueMustBeGreater, nameof(RangeFrom));
                    _notifyDataErrorHelper.ClearError(Localizable.StrRangeStartValueMustBeGreater, nameof(RangeTo));
                }
            }
        }
        #endregion

    }
}
