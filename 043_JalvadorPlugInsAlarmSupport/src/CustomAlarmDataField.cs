/*
 * Represents a user-defined alarm data field: an optional, deletable value set whose values each
 * belong to one alarm. It keeps the inherited _indexer, keyed by each value's alarm ObjectId, in
 * step with values added and removed. It also marks itself modified whenever a value's RawValue
 * changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Data;

using Jalvador.SharedLibrary;
using Jalvador.PlugIns.AlarmSupport.Views.ViewModels;

namespace Jalvador.PlugIns.AlarmSupport
{
    [DebuggerDisplay("CustomAlarmDataField: Name={Name.RawValue}")]
    public class CustomAlarmDataField : ValueSetBase
    {
        #region Abstract stuff

        public override bool IsMandatory { get => false; }

        public override bool CanDelete => true;

        private IMultiValueConverter _converter;

        public override IMultiValueConverter Converter
        {
            get
            {
                return _converter;
            }
            set
            {
                // Only a different instance counts as a change; assigning the same converter again
                // raises nothing.
                if (!ReferenceEquals(_converter, value))
                {
                    _converter = value;
                    NotifyPropertyChanged(nameof(this.Converter));
                }
            }
        }

        public CustomAlarmDataField(string name, AlarmsItemData validatorProvider) : base(validatorProvider)
        {
            // The name uses the provider's field-name validator, and its text is then set through
            // RawValue.
            Name = new NameValue(validatorProvider.DataFieldNames.ValueValidator, null, this, null);
            Name.RawValue = name;
            // Uses the default cell template, which is null if the resource dictionary has no
            // DataTemplate under that key.
            this.DataTemplate = ValueSetBase.DataTemplateForCell(null);
        }
        #endregion

        protected override void OnValuesCollection_Changing(object sender, NotifyCollectionChangingEventArgs args)
        {
            // we must react on a CHANGING
            ObservableCollectionEx<DataValue> src = (ObservableCollectionEx<DataValue>)sender;

            switch (args.Action)
            {
                case NotifyCollectionChangingAction.Add:
                    for (int i = 0; i < args.Count; i++)
                    {
                        DataValue item = src[args.StartIndex + i];
                        item.PropertyChanged -= Attribute_PropertyChanged;
                        // Unsubscribing before subscribing keeps at most one handler when the same
                        // value is added again.
                        item.PropertyChanged += Attribute_PropertyChanged;

                        // An existing entry for the same alarm is overwritten, so a lookup by
                        // alarm id returns the latest value.
                        this._indexer[item.Alarm.ObjectId] = item;
                    }
                    break;
                case NotifyCollectionChangingAction.Remove:
                    for (int i = 0; i < args.Count; i++)
                    {
                        DataValue item = src[args.StartIndex + i];
                        item.PropertyChanged -= Attribute_PropertyChanged;
                        this._indexer.Remove(item.Alarm.ObjectId);
                    }
                    break;
            }
        }

        #region Event Handling
        private void Attribute_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only RawValue edits set the flag, and nothing here clears it.
            if (e.PropertyName == nameof(DataValue.RawValue))
            {
                this.IsModified = true;
            }
        }
        #endregion
    }
}
