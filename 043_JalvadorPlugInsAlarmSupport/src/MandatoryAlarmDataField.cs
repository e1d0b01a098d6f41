using System;
using System.ComponentModel;
using System.Windows.Data;

namespace Jalvador.PlugIns.AlarmSupport
{
    using BaseLib;
    using SharedLibrary;
    using System.Diagnostics;
    using Jalvador.PlugIns.AlarmSupport.Views.ViewModels;


    /// <summary>
    /// Provides raw data access to alarm values managed by this instance.
    /// </summary>
    [DebuggerDisplay("MandatoryAlarmDataField: Name={Name.RawValue}")]
    public class MandatoryAlarmDataField : ValueSetBase
    {
        #region Construction

        /// <summary>
        /// Gets whether the dat field is mandatory
        /// </summary>
        public override bool IsMandatory
        {
            // Marks this field as mandatory, which sends GetDefaultValue down its code/class
            // default path.
            get { return true; }
        }

        public override IMultiValueConverter Converter { get; set; }

        // can never delete manadtory attributes
        public override bool CanDelete { get; } = true;

        /// <summary>
        /// Creates an instance of the Data Field class.
        /// </summary>
        public MandatoryAlarmDataField(string name, AlarmsItemData validatorProvider)
            : base(validatorProvider)
        {
            Name = new NameValue(validatorProvider.DataFieldNames.ValueValidator, null, this, null);
            // Even though the initializer sets true, the constructor always sets CanDelete to
            // false, so mandatory fields cannot be deleted.
            CanDelete = false;
            DataTemplate = DataTemplateForCell(name);
            // The validator is picked by field name before the name is set, so the first name
            // assignment is already validated.
            ValueValidator = validatorProvider.ValidatorForDataField(name);
            Name.RawValue = name;
        }

        #endregion

        protected override void OnValuesCollection_Changing(object sender, NotifyCollectionChangingEventArgs args)
        {
            var self = (ObservableCollectionEx<DataValue>)sender;
            switch (args.Action)
            {
                case NotifyCollectionChangingAction.Add:
                    for (int i = 0; i < args.Count; ++i)
                    {
                        var attribute = self[args.StartIndex + i];
                        attribute.PropertyChanged -= Attribute_PropertyChanged;
                        attribute.PropertyChanged += Attribute_PropertyChanged;
                        // Keyed by the alarm's ObjectId, so each alarm has at most one value for
                        // this field.
                        _indexer[attribute.Alarm.ObjectId] = attribute;
                    }
                    break;

                case NotifyCollectionChangingAction.Remove:
                    for (int i = 0; i < args.Count; ++i)
                    {
                        var value = self[args.StartIndex + i];

                        // clear physical links to the values
                        value.PropertyChanged -= Attribute_PropertyChanged;
                        _indexer.Remove(value.Alarm.ObjectId);
                    }
                    break;
            }
        }

        /// <summary>
        /// Hook on ChangedPropertyNotification from the alarm attribute raw values
        /// </summary>
        /// <param name="sender">The alarm attribute dat value instance</param>
        /// <param name="e">The event arguments</param>
        void Attribute_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "RawValue")
            {
                // Any raw value edit in this column marks the field as modified; other property
                // changes do not.
                IsModified = true;
            }
        }
    }
}
