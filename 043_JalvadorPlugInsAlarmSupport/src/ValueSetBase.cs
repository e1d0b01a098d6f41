/*
 * Provides the shared model for value sets: an ordered observable list of DataValue, a
 * string-keyed lookup that subclasses fill, a name, a modified flag, a display template and
 * validation state. The constructor wires the list's CollectionChanging event to the abstract
 * OnValuesCollection_Changing, where subclasses keep their lookup and subscriptions in step.
 * InsertValue, AddValue, RemoveValue and RemoveValueAt each finish in
 * DoValiadtionOnCollectionChanged. That method updates a set of values with errors and, with
 * validation enabled and a collision-checking validator, revalidates the whole list. HasValueError
 * is raised only when that set turns empty or non-empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

using Jalvador.SharedLibrary;
using Jalvador.BaseLib;
using Jalvador.PlugIns.AlarmSupport.Views;
using Jalvador.PlugIns.AlarmSupport.Views.ViewModels;

namespace Jalvador.PlugIns.AlarmSupport
{
    /// <summary>
    /// base for alarms, custom data fields, alarm classes and defined names
    /// </summary>
    public abstract class ValueSetBase : NotifyPropertyChangedBase
    {
        #region Private members

        /// <summary>
        /// Lookup by string id, filled and cleared by subclasses in their
        /// OnValuesCollection_Changing handlers; this class only reads it.
        /// </summary>
        protected Dictionary<string, DataValue> _indexer = new Dictionary<string, DataValue>();
        protected ObservableCollectionEx<DataValue> _dataValues = new ObservableCollectionEx<DataValue>();
        private string _objectId;
        private NameValue _valName;

        private bool _isModified;

        /// <summary>
        /// Gets and sets the ContainerCollection.
        /// </summary>
        private ValueSetCollectionT<ValueSetBase> _containerCollection;

        private DataTemplate _dataTemplate;

        /// <summary>
        /// Only NameSet uses the non-null validator
        /// Individual data fields, not yet, only allowed empty names.
        /// </summary>
        private ValueValidator _valueValidator;

        // this property indicates if the validation should be performed on any
        // name change
        private bool _validationEnabled;

        #endregion
        #region Abstract Properties

        public abstract bool IsMandatory { get; }

        public abstract bool CanDelete { get; }

        public abstract IMultiValueConverter Converter { get; set; }

        #endregion
        #region Public Properties

        /// <summary>
        /// Returns null for an unknown id instead of throwing.
        /// </summary>
        public DataValue this[string valueId]
        {
            get
            {
                if (_indexer.TryGetValue(valueId, out DataValue item))
                    return item;
                return null;
            }
        }

        public string ObjectId => _objectId;

        public DataValue ValueAt(int i)
        {
            return _dataValues[i];
        }

        public int ValueCount => _dataValues.Count;

        public IEnumerable<DataValue> Values => _dataValues;

        /// <summary>
        /// Gets and sets the name of the ValueSet . The property
        /// is used internally for initialization - the interface properties
        /// are predefined!
        /// </summary>
        public NameValue Name
        {
            get
            {
                return _valName;
            }
            protected set
            {
                if (!ReferenceEquals(_valName, value))
                {
                    _valName = value;
                    NotifyPropertyChanged(nameof(this.Name));
                }
            }
        }

        /// <summary>
        /// Validation support stuff
        /// </summary>
        private HashSet<int> _valuesWithErrors = new HashSet<int>();

        /// <summary>
        /// Values are tracked by hash code, not by reference; the flag stays true while at least
        /// one is recorded.
        /// </summary>
        public bool HasValueError { get { return _valuesWithErrors.Count > 0; } }

        /// <summary>
        /// Removes the value whether or not it was recorded, and notifies only when the set turns
        /// empty. With h1 and h2 recorded, removing h1 raises nothing, and removing h2 afterwards
        /// raises HasValueError.
        /// </summary>
        internal void UnregisterErrorValue(IRawValue value)
        {
            int hash = value.GetHashCode();
            bool prevError = this.HasValueError;
            _valuesWithErrors.Remove(hash);
            if (prevError != this.HasValueError)
                NotifyPropertyChanged(nameof(this.HasValueError));
        }

        /// <summary>
        /// Records a value only while it reports errors; a value already recorded leaves the count
        /// unchanged, so no notification follows.
        /// </summary>
        internal void RegisterErrorValue(IRawValue value)
        {
            if (value.HasErrors)
            {
                int hash = value.GetHashCode();
                bool prevError = this.HasValueError;

                _valuesWithErrors.Add(hash);
                if (prevError != this.HasValueError)
                    NotifyPropertyChanged(nameof(this.HasValueError));
            }
        }

        /// <summary>
        /// use to distinguish dirty alarms
        /// </summary>
        public bool IsModified
        {
            get
            {
                return _isModified;
            }
            set
            {
                if (_isModified != value)
                {
                    _isModified = value;
                    NotifyPropertyChanged(nameof(this.IsModified));
                }

            }
        }

        /// <summary>
        /// gets the container collection ownmer of this instance
        /// </summary>
        public ValueSetCollectionT<ValueSetBase> ContainerCollection
        {
            get => _containerCollection;
            // No change notification is raised for this property.
            set
            {
                if (!ReferenceEquals(_containerCollection, value))
                {
                    _containerCollection = value;
                }
            }
        }
       
        public DataTemplate DataTemplate
        {
            get => _dataTemplate;
            set
            {
                if (!ReferenceEquals(_dataTemplate, value))
                {
                    _dataTemplate = value;
                    NotifyPropertyChanged(nameof(this.DataTemplate));
                }
            }
        }

        /// <summary>
        /// Looks up "dtCell_" plus the attribute name. For "Date" it tries dtCell_Date and, if no
        /// DataTemplate is found there, falls back once to dtCell_String_Default. A null name skips
        /// the fallback and can return null.
        /// </summary>
        public static DataTemplate DataTemplateForCell(string attributeName)
        {
            string name = "dtCell_" + (attributeName ?? "String_Default");

            var result = AlarmsEditorResourceDictionary.Instance[name] as DataTemplate;
            if (result == null)
            {
                if (attributeName == null)
                    return null;
                else
                    // try default template
                    result = DataTemplateForCell(null);
            }

            return result;
        }

        internal ValueValidator ValueValidator
        {
            get
            {
                return _valueValidator;
            }
            set
            {
                if (!ReferenceEquals(_valueValidator, value))
                {
                    _valueValidator = value;
                    NotifyPropertyChanged(nameof(this.ValueValidator));
                }
            }
        }
        /// <summary>
        /// Set only by the provider constructor; it stays null for sets built with the
        /// parameterless one, such as NameSet.
        /// </summary>
        protected AlarmsItemData ValidatorProvider { get; private set; }

        public bool ValidationEnabled
        {
            get
            {
                return _validationEnabled;
            }
            set
            {
                // Turning validation on runs ValidateAll at once; turning it off leaves recorded
                // errors as they are.
                if (_validationEnabled != value)
                {
                    _validationEnabled = value;
                    NotifyPropertyChanged(nameof(this.ValidationEnabled));
                    if (ValidationEnabled)
                    {
                        // this might be removed if dynamic checking will be to costly, 
                        // then every user of this property will explicit have to call ValidateAll().
                        this.ValidateAll();
                    }
                }
            }
        }
        /// <summary>
        /// Runs only with validation enabled and a validator set. The validator updates each
        /// value's errors first, and then every value is recorded or unrecorded from its HasErrors,
        /// so the error set matches the latest check.
        /// </summary>
        public virtual void ValidateAll()
        {
            if (ValidationEnabled)
            {
                if (ValueValidator != null)
                {
                    // before check check the validators
                    ValueValidator.ValidateAll(_dataValues);
                    // reset the error state
                    foreach (var item in this.Values)
                    {
                        if (item.HasErrors)
                            this.RegisterErrorValue(item);
                        else
                            UnregisterErrorValue(item);
                    }
                }
            }
        }

        #endregion
        #region Public functions

        /// <summary>
        /// If a INameChangeValidator is set it is called first
        /// </summary>
        public event NameChangingHandler NameChanging;
        /// <summary>
        /// A new NameChangingArgs is created for each raise and holds only the old name.
        /// </summary>
        protected virtual void RaiseNameChangingEvent(string oldName)
        {
            NameChanging?.Invoke(this, new NameChangingArgs(oldName));
        }


        /// <summary>
        /// Gets the index of this instance within a container collection or -1 if the instance is not contained in a collection.
        /// </summary>
        /// <returns></returns>
        internal int GetIndex()
        {
            // Without a container the result is -1; otherwise the container's own IndexOf decides.
            if (this.ContainerCollection == null)
                return -1;
            else
                return ContainerCollection.IndexOf(this);
        }

        #endregion
        public ValueSetBase()
        {
            // The id is the decimal text of the instance's hash code at construction and is never
            // reassigned.
            this._objectId = this.GetHashCode().ToString();

            // Subscribing in the base constructor binds the subclass override, so every subclass
            // sees each change announced on _dataValues through CollectionChanging.
            this._dataValues.CollectionChanging += OnValuesCollection_Changing;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the id and the Changing subscription
        /// exist before the provider is stored.
        /// </summary>
        public ValueSetBase(AlarmsItemData validatorProvider):this()
        {
            ValidatorProvider = validatorProvider;
        }

        #region Abstract methods

        /// <summary>
        /// handle additional logic when the indexer becomes filled.
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        protected virtual bool InitKnownItem(string itemId, DataValue value)
        {
            return false;
        }

        protected abstract void OnValuesCollection_Changing(object sender, NotifyCollectionChangingEventArgs args);

        #endregion

        /// <summary>
        /// Every insert and removal path ends in DoValiadtionOnCollectionChanged, so the error set
        /// and collision checks follow the list.
        /// </summary>
        public virtual void InsertValue(int index, DataValue value)
        {
            _dataValues.Insert(index, value);
            DoValiadtionOnCollectionChanged(value, true);
        }

        public virtual void AddValue(DataValue value)
        {
            // Appends by inserting at Count, taking the same insert path as InsertValue.
            _dataValues.Insert(_dataValues.Count, value);
            DoValiadtionOnCollectionChanged(value, true);
        }

        public virtual void RemoveValue(DataValue value)
        {
            // Error bookkeeping runs even when the value was not in the list, since the result of
            // Remove is not checked.
            _dataValues.Remove(value);
            DoValiadtionOnCollectionChanged(value, false);
        }

        public virtual DataValue RemoveValueAt(int index)
        {
            // The element is read before removal so it can be unrecorded and returned.
            var val = _dataValues.ElementAt(index);
            _dataValues.RemoveAt(index);

            DoValiadtionOnCollectionChanged(val, false);
            return val;
        }

        /// <summary>
        /// Moves skip the error bookkeeping that the other paths run; the value is returned from
        /// its new index.
        /// </summary>
        public virtual DataValue MoveValue(int oldIndex, int newIndex)
        {
            _dataValues.Move(oldIndex, newIndex);
            return _dataValues[newIndex];
        }

        /// <summary>
        /// once validation is enabled check all items that might have a collision
        /// </summary>
        private void DoValiadtionOnCollectionChanged(DataValue item, bool added)
        {
            // Adding records the value only if it already has errors. With validation enabled and
            // a collision-checking validator, all values are revalidated, not only the changed
            // one.
            if (added)
                RegisterErrorValue(item);
            else
                UnregisterErrorValue(item);

            if (ValidationEnabled && this.ValueValidator != null && ValueValidator.CheckCollisions)
            {
                ValueValidator.ValidateAll(_dataValues);
            }
        }

        /// <summary>
        /// Linear scan returning the first matching position, or -1 when nothing matches or the
        /// list is empty.
        /// </summary>
        public int IndexOf(Func<DataValue, bool> match)
        {
            for (int i = 0; i < _dataValues.Count; i++)
            {
                if (match(_dataValues[i]))
                    return i;
            }
            return -1;
        }
    }

    /// <summary>
    /// Event data for NameChanging, carrying the name before the change.
    /// </summary>
    public class NameChangingArgs
    {
        public NameChangingArgs(string oldName)
        {
            OldName = oldName;
        }

        public string OldName { get; }
    }
}
