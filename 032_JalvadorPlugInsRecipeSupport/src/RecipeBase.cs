/*
 * Provides the shared base for recipes and ingredients. It covers a validated name, an ordered
 * value collection whose changing event feeds a subclass-maintained lookup, a set of values with
 * errors, a modified flag, cell templates and a validator. Names are checked for emptiness and for
 * duplicates among the other items of ContainerCollection. Name editing follows a fixed sequence:
 * setting IsEditingName true saves the name, and setting it false validates and reverts an invalid
 * name. The error set drives HasValueError, which notifies only when it flips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RecipeSupport {

    public abstract class RecipeBase : NotifyPropertyChangedBase, INamed {
        public abstract bool IsAttributeRecipe { get; }

        public RecipeBase() {
            // ObjectId comes from GetHashCode at construction, never changes, and keys the other
            // side's indexer.
            _objectId=this.GetHashCode().ToString();
            // Subscribing here lets subclasses maintain _indexer on every add and remove.
            _recipeValues.CollectionChanging+=OnValuesCollection_Changing;
        }

        protected Dictionary<string, RecipeValue> _indexer = new Dictionary<string, RecipeValue>();
        /// <summary>
        /// Unknown ids give null instead of throwing.
        /// </summary>
        public RecipeValue this[string valueId]=>_indexer.TryGetValue(valueId, out var v)? v: null;

        public abstract bool CanDelete { get; }

        public abstract System.Windows.Data.IMultiValueConverter Converter { get; set; }

        protected ObservableCollectionEx<RecipeValue> _recipeValues = new ObservableCollectionEx<RecipeValue>();
        protected abstract void OnValuesCollection_Changing(object sender, NotifyCollectionChangingEventArgs args);

        private string _objectId;
        public string ObjectId=>_objectId;

        public RecipeValue ValueAt(int i)=>_recipeValues[i];
        public int ValueCount=>_recipeValues.Count;
        public IEnumerable<RecipeValue> Values => _recipeValues;

        #region basic properties
        private string _name;
        public string Name {
            get=> _name;
            set {
                if (_name!=value) {
                    // The owning editor is told before the field changes, so it sees both the
                    // current and the new name.
                    ContainerCollection?.Owner.RecipeNameChanging(this, value);
                    _name=value;
                    ValidateName();
                    NotifyPropertyChanged(nameof(Name));

                    // refresh the value tooltips showing the name
                    foreach (var v in _recipeValues) {
                        v.NotifyTooltipChanged();
                    }
                }
            }
        }

        private string _nameError;
        public bool IsNameValid => string.IsNullOrEmpty(NameError);

        public string NameError {
            get=> _nameError;
            set {
                if (_nameError!=value) {
                    _nameError=value;
                    NotifyPropertyChanged(nameof(NameError));
                    NotifyPropertyChanged(nameof(IsNameValid));
                }
            }
        }

        HashSet<RecipeValue> _valuesWithErrors = new HashSet<RecipeValue>();
        public bool HasValueError => _valuesWithErrors.Count>0;
        /// <summary>
        /// Notifies only when HasValueError flips: removing one of two erroneous values raises
        /// nothing, and removing the last one raises a change.
        /// </summary>
        public void UnregisterErrorValue(RecipeValue value) {
            bool oldErrors = this.HasValueError;
            _valuesWithErrors.Remove(value);
            if (oldErrors!=this.HasValueError)
                NotifyPropertyChanged(nameof(this.HasValueError));
        }
        public void RegisterErrorValue(RecipeValue value) {
            // Values without errors are never added, so registering a valid value is a no-op.
            if (value.HasErrors) {
                bool oldErrors = this.HasValueError;
                _valuesWithErrors.Add(value);
                if (oldErrors!=this.HasValueError)
                    NotifyPropertyChanged(nameof(this.HasValueError));
            }
        }

        private bool _isModified=false;
        public bool IsModified {
            get=> _isModified;
            set {
                if (_isModified!=value) {
                    _isModified=value;
                    NotifyPropertyChanged(nameof(IsModified));
                }
            }
        }

        private bool _isEditingName=false;
        public bool IsEditingName {
            get=> _isEditingName;
            set {
                if (_isEditingName!=value) {
                    _isEditingName=value;

                    // name edition state start in/out?
                    if (_isEditingName) {
                        // keeping old name
                        _oldName=Name;
                    } else {
                        ValidateName();
                        // if not valid, restore the old name
                        if (!IsNameValid)
                            Name =_oldName;
                    }

                    NotifyPropertyChanged(nameof(IsEditingName));
                }
            }
        }
        #endregion

        #region required properties
        private RecipeCollection<RecipeBase> _containerCollection;
        public RecipeCollection<RecipeBase> ContainerCollection {
            get=> _containerCollection;
            set {
                if (_containerCollection!=value) {
                    _containerCollection=value;
                    // Duplicate detection depends on siblings, so a new container forces
                    // revalidation.
                    ValidateName();
                }
            }
        }
        #endregion

        #region associated data
        private DataTemplate _dataTemplate;
        public DataTemplate DataTemplate {
            get=> _dataTemplate;
            set {
                if (_dataTemplate!=value) {
                    _dataTemplate=value;
                    NotifyPropertyChanged(nameof(DataTemplate));
                }
            }
        }

        private DataTemplate _dataTemplateMin;
        public DataTemplate DataTemplateMinValue {
            get=> _dataTemplateMin;
            set {
                if (_dataTemplateMin!=value) {
                    _dataTemplateMin=value;
                    NotifyPropertyChanged(nameof(DataTemplateMinValue));
                }
            }
        }
        private DataTemplate _dataTemplateMax;
        public DataTemplate DataTemplateMaxValue {
            get=> _dataTemplateMax;
            set {
                if (_dataTemplateMax!=value) {
                    _dataTemplateMax=value;
                    NotifyPropertyChanged(nameof(DataTemplateMaxValue));
                }
            }
        }

        protected static DataTemplate DataTemplateForCell(string attributeName, string valueType) {
            // ""  : default template
            // STRING: default template
            string typeOrName = "dtCell_" + (attributeName??string.Empty) + (valueType ?? String.Empty);
            var cellTemplateType = RecipeEditorResourceDictionary.Instance[typeOrName] as DataTemplate;
            if (cellTemplateType == null && valueType!=Ingredient.TypeSTRING) {
                cellTemplateType= DataTemplateForCell(null, Ingredient.TypeSTRING);
            }

            return cellTemplateType;
        }
        #endregion

        #region value validator
        private ValueValidator _valueValidator;
        public ValueValidator ValueValidator {
            get=> _valueValidator;
            set {
                if (_valueValidator!=value) {
                    _valueValidator=value;
                    NotifyPropertyChanged(nameof(ValueValidator));
                }
            }
        }

        private bool _validationEnabled=false;
        public bool ValidationEnabled {
            get=> _validationEnabled;
            set {
                if (_validationEnabled!=value) {
                    _validationEnabled=value;
                    // Enabling refreshes every validator component at once; disabling does nothing
                    // further.
                    if (_validationEnabled&&ValueValidator!=null)
                        ValueValidator.UpdateAllComponents();
                }
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// Whitespace-only names count as empty. The duplicate test uses exact, case-sensitive
        /// equality against every other item in the container.
        /// </summary>
        public void ValidateName() {
            string newError = null;
            if (String.IsNullOrWhiteSpace(Name))
                newError = Jalvador.SharedLibrary.Properties.Localizable.ErrEmptyName;
            else {
                var name = Name;
                if (ContainerCollection!=null && ContainerCollection.Any(x => x != this && x.Name==name))
                    newError = Jalvador.SharedLibrary.Properties.Localizable.StrNameAlreadyExists;
            }

            NameError = newError;
        }

        /// <summary>
        /// Only adds still-erroneous values to the error set; it never removes any.
        /// </summary>
        internal void ValidateAll() { if (ValidationEnabled) foreach (var val in Values) { val.ValidateValue(); if(val.HasErrors) RegisterErrorValue(val); } }

        public virtual void InsertValue(int index, RecipeValue value) {
            // The insert raises CollectionChanging first, so the subclass indexes the value before
            // it is registered; it enters the error set only if it already has errors.
            _recipeValues.Insert(index, value);
            RegisterErrorValue(value);
        }
        public virtual void AddValue(RecipeValue value) {
            _recipeValues.Insert(_recipeValues.Count, value);
            RegisterErrorValue(value);
        }

        public virtual void RemoveValue(RecipeValue value) { _recipeValues.Remove(value); UnregisterErrorValue(value); }

        public virtual RecipeValue RemoveValueAt(int index) {
            // ElementAt throws for an index outside the collection, before anything is removed.
            var ret = _recipeValues.ElementAt(index); 
            _recipeValues.RemoveAt(index); 
            UnregisterErrorValue(ret);
            return ret;
        }

        /// <summary>
        /// Returns the item now at newIndex, which is the one moved.
        /// </summary>
        public virtual RecipeValue MoveValue(int oldIndex, int newIndex) { _recipeValues.Move(oldIndex, newIndex); return _recipeValues[newIndex]; }

        /// <summary>
        /// Linear scan returning the first matching position, or -1.
        /// </summary>
        public int IndexOf(Func<RecipeValue, bool> match) { for (int n = 0; n<_recipeValues.Count; n++) if (match(_recipeValues[n])) return n; return -1; }

        #endregion

        /// <summary>
        /// Event raised when the name is changing. oldName is sent as event arg.
        /// </summary>
        public event NameChangingHandler NameChanging;
        protected virtual void RaiseNameChangingEvent(string oldName) {
            NameChanging?.Invoke(this, new NameChangingArgs(oldName));
        }

        /// <summary>
        /// Returns -1 when the item is in no container.
        /// </summary>
        internal int GetIndex() {
            if (ContainerCollection == null)
                return -1;
            return ContainerCollection.IndexOf(this);
        }

        private string _oldName;
        /// <summary>
        /// The name is restored before the flag is cleared, so the flag's setter revalidates the
        /// restored name.
        /// </summary>
        internal void CancelNameEdit() {
            if (IsEditingName) {
                Name=_oldName;
                IsEditingName=false;
            }
        }
    }
}
