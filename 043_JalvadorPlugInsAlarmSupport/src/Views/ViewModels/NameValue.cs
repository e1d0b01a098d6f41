/*
 * Wraps an in-place editable name for an alarm or a data field. Entering edit mode stores the
 * current raw value, and leaving it runs validation through the optional validator. CancelEdit
 * puts the stored value back before it ends the edit.
 */
namespace Jalvador.PlugIns.AlarmSupport.Views.ViewModels
{
    public class NameValue : DataValue
    {
        bool _isEditing;
        string _oldName; //prelevate name, so that if invalid name is set, it can be restored
        ValueValidator _validator;

        /// <summary>
        /// The alarm takes precedence when both the alarm and the data field are set.
        /// </summary>
        public ValueSetBase Owner => this.Alarm ?? this.DataField;

        public bool IsEditing
        {
            get => _isEditing;
            set
            {
                if(_isEditing != value)
                {
                    _isEditing = value;
                    if(_isEditing)
                    {
                        _oldName = RawValue;
                    }
                    else
                    {
                        ValidateValue();
                    }

                    NotifyPropertyChanged(nameof(IsEditing));
                }
            }
        }

        /// <summary>
        /// The name is restored before IsEditing is cleared, so the validation that runs on exit
        /// checks the restored name. Outside edit mode this does nothing.
        /// </summary>
        internal void CancelEdit()
        {
            if(IsEditing)
            {
                RawValue = _oldName;
                IsEditing = false;
            }
        }

        public NameValue(ValueValidator validator, Alarm alarm, ValueSetBase dataField, string rawValue)
            : base(alarm, dataField, rawValue)
        {
            _validator = validator;
        }

        public override void ValidateValue()
        {
            _validator?.ValidateValue(this);
        }
    }
}
