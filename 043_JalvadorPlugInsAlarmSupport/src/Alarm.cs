using System;
using System.Collections.Generic;

namespace Jalvador.PlugIns.AlarmSupport
{
    using SharedLibrary;
    using System.Diagnostics;
    using System.Windows.Data;
    using Jalvador.PlugIns.AlarmSupport.Views.ViewModels;


    /// <summary>
    /// Represents an alarm.
    /// </summary>
    [DebuggerDisplay("Alarm: Code={Code.RawValue}, Name={Name.RawValue}")]
    public class Alarm : ValueSetBase
    {
        /// <summary>
        /// Each field caches the value whose data field name matches one of the known item ids; it
        /// stays null until InitKnownItem assigns it and goes back to null when that value is
        /// removed.
        /// </summary>
        DataValue   _valCode;
        DataValue   _valCondRaise;
        DataValue   _valCondClear;
        DataValue   _valIndicator;
        DataValue   _valClass;
        DataValue   _valDescription;


        IMultiValueConverter _converter;

        /// <summary>
        /// Gets the value of the alarm code
        /// </summary>
        public DataValue Code
        {
            get { return _valCode; }
        }


        /// <summary>
        /// Gets the value of the Condition Raise for the alarm
        /// </summary>
        public DataValue ConditionRaise
        {
            get { return _valCondRaise; }
        }


        /// <summary>
        /// Gets the value of the Condition Clear for the alarm
        /// </summary>
        public DataValue ConditionClear
        {
            get { return _valCondClear; }
        }


        /// <summary>
        /// Gets the value of the Alarm Indicator
        /// </summary>
        public DataValue Indicator
        {
            get { return _valIndicator; }
        }


        /// <summary>
        /// Gets the value of the Alarm class
        /// </summary>
        public DataValue Class
        {
            get { return _valClass; }
        }


        /// <summary>
        /// Gets the value of the Description
        /// </summary>
        public DataValue Description
        {
            get { return _valDescription; }
        }

        /// <summary>
        /// Only reached for values whose data field is not mandatory; no per-alarm default exists,
        /// so such values start as null.
        /// </summary>
        internal string GetDefaultValue(DataValue dv)
        {
            return null;
        }

        /// <summary>
        /// Gets or sets the MultiValueConveter used by the drop list UI component to display values.
        /// See <see cref="MultiValueConverter"/> for values provided by this object.
        /// </summary>
        public override IMultiValueConverter Converter
        {
            get { return _converter; }
            set
            {
                // Raises the notification only on a real change, so rebinding the same converter
                // does not refresh the drop list.
                if (_converter != value)
                {
                    _converter = value;
                    NotifyPropertyChanged("Converter");
                }
            }
        }

        /// <summary>
        /// Gets whether the dat field is mandatory
        /// </summary>
        public override bool IsMandatory
        {
            // Alarms are rows, not data fields, so they never count as mandatory and take the
            // non-mandatory default path.
            get { return false; }
        }

        // override to enable delete for Alarm instances
        public override bool CanDelete => true;

        /// <summary>
        /// Creates an instance of the Alarm class.
        /// </summary>
        public Alarm()
        {
        }


        /// <summary>
        /// Creates an instance of the Alarm class.
        /// </summary>
        public Alarm(string name, AlarmsItemData validatorProvider)
            : base(validatorProvider)
        {
            // The name validator is created before the name is set, so the initial name is already
            // checked against the other alarm names.
            Name = new NameValue(validatorProvider.AlarmNames.ValueValidator, this, null, null);
            Name.RawValue = name;
        }


        protected override void OnValuesCollection_Changing(object sender, NotifyCollectionChangingEventArgs args)
        {
            // The changing event fires before the collection changes, so on Add the new items are
            // already readable at StartIndex, and on Remove the old items are still there.
            var self = (ObservableCollectionEx<DataValue>)sender;
            switch (args.Action)
            {
                case NotifyCollectionChangingAction.Add:
                    for (int i = 0; i < args.Count; ++i)
                    {
                        var value = self[args.StartIndex + i];
                        // reset the physical object for the new value
                        InitKnownItem(value.DataField.Name.RawValue, value);
                        // The indexer is keyed by the data field's ObjectId, so adding a second
                        // value for the same field replaces the first.
                        _indexer[value.DataField.ObjectId] = value;
                    }
                    break;

                case NotifyCollectionChangingAction.Remove:
                    for (int i = 0; i < args.Count; ++i)
                    {
                        var value = self[args.StartIndex + i];
                        // clear physical links to the values

                        InitKnownItem(value.DataField.Name.RawValue, null);
                        _indexer.Remove(value.DataField.ObjectId);
                    }
                    break;
            }
        }


        protected override bool InitKnownItem(string itemId, DataValue value)
        {
            // Ids not known here go to the base class, whose return value tells the caller whether
            // the id was recognised.
            if (itemId == "@code")
                _valCode = value;
            else if (itemId == "@raise")
                _valCondRaise = value;
            else if (itemId == "@clear")
                _valCondClear = value;
            else if (itemId == "@description")
                _valDescription = value;
            else if (itemId == "@class")
                _valClass = value;
            else if (itemId == "@indicator")
                _valIndicator = value;
            else
                return base.InitKnownItem(itemId, value);
            return true;
        }
    }
}
