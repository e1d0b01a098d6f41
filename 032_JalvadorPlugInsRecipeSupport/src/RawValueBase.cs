/*
 * Holds a raw string value and at most one validation error message, and reports changes through
 * property-change notifications. Setting RawValue to a different string calls the
 * OnRawValueChanged hook, announces the new value and then calls ValidateValue. Subclasses
 * override ValidateValue and report results through SetValueError. SetValueError raises
 * notifications and the OnHasErrorChanged hook only when the error state actually changes.
 */
using System;
using System.Collections;
using Jalvador.BaseLib;

namespace  Jalvador.PlugIns.RecipeSupport
{
    public class RawValueBase : NotifyPropertyChangedBase
    {
        private string _rawValue;
        private string[] _errors;

        public RawValueBase(string rawValue)
        {
            RawValue = rawValue;
        }

        public string RawValue
        {
            get => _rawValue;
            set
            {
                // Assigning an equal string does nothing: no hook, no notification, no validation.
                // The constructor goes through this setter, so a non-null initial value calls the
                // virtual hooks before a subclass constructor body runs.
                if (_rawValue != value)
                {
                    string old = _rawValue;
                    _rawValue = value;
                    OnRawValueChanged(this, old, value);
                    NotifyPropertyChanged(nameof(RawValue));
                    ValidateValue();
                }
            }
        }

        protected virtual void OnRawValueChanged(RawValueBase sender, string oldValue, string value)
        {
            // do nothing
        }

        public virtual string ToolTip => HasErrors ? _errors[0] : null;

        /// <summary>
        /// Raises the tooltip changed.
        /// </summary>
        public void NotifyTooltipChanged() => this.NotifyPropertyChanged(nameof(ToolTip));


        /// <summary>
        /// An allocated array whose single slot was cleared to null or empty counts as having no
        /// error.
        /// </summary>
        public bool HasErrors => _errors != null && !string.IsNullOrEmpty(_errors[0]);

        public IEnumerable GetErrors(string propertyName)
            => HasErrors ? _errors : null;


        public string Error => _errors?[0];

        /// <summary>
        /// Raises the raw value changeds.
        /// </summary>
        public void Raise_RawValueChanaged() => NotifyPropertyChanged(nameof(RawValue));

        public void SetValueError(string error)
        {
            bool changed = false;

            if (error != null)
            {
                if (_errors == null)
                {
                    _errors = new string[1];
                }

                // Setting the same message twice reports no change, so no notifications are
                // raised.
                changed = _errors[0] != error;
                if (changed)
                {
                    _errors[0] = error;
                }
            }
            else
            {
                // Clearing counts as a change only if an error was present. The array is kept and
                // only its slot is set to null.
                changed = HasErrors;

                if (_errors != null)
                {
                    _errors[0] = null;
                }
            }

            if (changed)
            {
                NotifyPropertyChanged(nameof(HasErrors));
                NotifyPropertyChanged(nameof(ToolTip));
                OnHasErrorChanged(this, EventArgs.Empty);
            }
        }

        protected virtual void OnHasErrorChanged(RawValueBase rawValueBase, EventArgs empty)
        {
        }

        public virtual void ValidateValue()
        {
            // do nothing
        }
    }
}
