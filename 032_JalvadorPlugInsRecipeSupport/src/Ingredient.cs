/*
 * Holds one ingredient's values and keeps typed behaviour in step with its "@type" attribute.
 * Values whose recipe is named "@min", "@max", "@id", "@type", "@units" or "@target" are cached in
 * fields as they enter or leave the collection, and every value is indexed by its recipe's
 * ObjectId. A "@type" change picks cell templates and a ValueProvider from a static table. The
 * provider supplies default strings, a fix-up function that clamps or normalises raw values, and
 * an optional validator. FixRecipeValues and UpdateValidator apply that provider to the stored
 * values.
 */
using System;
using System.Linq;
using System.Windows;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RecipeSupport {

    public class Ingredient : RecipeBase {
        /// <summary>
        /// Each cached attribute value is assigned by InitKnownItem from the collection-changing
        /// hook, so it stays null until a value for the matching attribute recipe is added, and
        /// returns to null when that value is removed.
        /// </summary>
        public RecipeValue ID { get => _valId; }
        private RecipeValue _valId;
        public RecipeValue Units { get => _valUnits; }
        private RecipeValue _valUnits;
        public RecipeValue Max { get => _valMax; }
        private RecipeValue _valMax;
        public RecipeValue Min { get => _valMin; }
        private RecipeValue _valMin;
        public RecipeValue Target { get => _valTarget; }
        private RecipeValue _valTarget;

        public static readonly string TypeFLOAT = "FLOAT";
        public static readonly string TypeINTEGER = "INTEGER";
        public static readonly string TypeSTRING = "STRING";
        public static readonly string TypeBOOLEAN = "BOOLEAN";
        public static readonly string TypeTIME_MODIFIED = "TIME_MODIFIED";

        public string ValueType {
            get=> _valType?.RawValue;
            set {
                if (_valType!=null && _valType.RawValue != value) {
                    _valType.RawValue=value;
                    NotifyPropertyChanged(nameof(ValueType));
                }
            }
        }

        /// <summary>
        /// The first provider whose ValueTypeName equals the type exactly wins. An unknown or null
        /// type leaves no provider, so GetDefaultValue returns null and FixRecipeValues does
        /// nothing. STRING, BOOLEAN and TIME_MODIFIED have no validator factory, so they clear
        /// ValueValidator.
        /// </summary>
        internal void ChooseValueProvider(string valueType) {
            _defaultValueProvider = ValueProvider.Known.FirstOrDefault((x) => x.ValueTypeName==valueType);
            if (_defaultValueProvider!=null && _defaultValueProvider.CreateValidator!=null)
                ValueValidator=_defaultValueProvider.CreateValidator(this);
            else
                ValueValidator=null;
        }

        private RecipeValue _valType;

        /// <summary>
        /// Year-month-day with a 24-hour clock; used both for TIME_MODIFIED defaults and for
        /// replacement timestamps in its fix-up.
        /// </summary>
        public static readonly string Serialization_DateTime_Format = "yyyy-MM-dd HH:mm:ss";

        internal class ValueProvider {
            public readonly string ValueTypeName;
            public Func<Ingredient, RecipeBase, string> DefaultValue;
            public Func<Ingredient, RecipeBase, string> MinValue;
            public Func<Ingredient, RecipeBase, string> MaxValue;
            public Func<Ingredient, RecipeBase, string, string> ValueFix;
            public Func<Ingredient, ValueValidator> CreateValidator;
            public ValueProvider(string valueTypeName, Func<Ingredient, RecipeBase, string> defaultValue, Func<Ingredient, RecipeBase, string> minValue, Func<Ingredient, RecipeBase, string> maxValue, Func<Ingredient, RecipeBase, string, string> valueFix, Func<Ingredient, ValueValidator> createValidator) {
                this.ValueTypeName=valueTypeName;
                this.DefaultValue=defaultValue;
                this.MinValue = minValue;
                this.MaxValue = maxValue;
                this.ValueFix=valueFix;
                this.CreateValidator=createValidator;
            }

            #region helpers
            /// <summary>
            /// The helpers below return null for null, empty or unparsable input, so callers treat
            /// missing and invalid alike; parsing follows the current culture.
            /// </summary>
            public static float? TryParseFloat(string val) {
                if (string.IsNullOrEmpty(val))
                    return null;

               var res=float.TryParse(val, out var v);
                if (!res)
                    return null;
                return v;
            }
            public static int? TryParseInt(string val) {
                if (string.IsNullOrEmpty(val))
                    return null;

                var res=int.TryParse(val, out var v);
                if (!res)
                    return null;

                return v;
            }
            public static DateTime? TryParseDateTime(string val) {
                if (string.IsNullOrEmpty(val))
                    return null;

                var res=DateTime.TryParse(val, out var v);
                if (!res)
                    return null;

                return v;
            }
            #endregion

            /// <summary>
            /// Each type name appears once, so every known type maps to exactly one entry; min and
            /// max defaults are "-10000" and "10000" for the numeric types and null otherwise.
            /// </summary>
            public static ValueProvider[] Known = new ValueProvider[] {
                new ValueProvider(TypeFLOAT, (i,r) => "0", (i,r) => "-10000", (i, r) => "10000", (ingr, recipe, val)=>  {
                    // check against min/max values
                    var fval = TryParseFloat(val);
                    // Unparsable text falls back to the ingredient's "@min" raw value, which is
                    // null without a min attribute. With min "0" and max "10": "abc" gives "0",
                    // "12.5" gives "10", "3.2" is kept.
                    if (fval==null)
                        return (ingr.Min?.RawValue);

                    // A bound that is missing or unparsable is ignored, so that side is not
                    // enforced.
                    var fmin = TryParseFloat(ingr.Min?.RawValue);
                    if (fmin!=null && fval.Value < fmin.Value) return ingr.Min?.RawValue;

                    var fmax = TryParseFloat(ingr.Max?.RawValue);
                    if (fmax!=null && fval.Value > fmax.Value)
                        return (ingr.Max?.RawValue);

                    return val;
                }, (i) => new FLOAT_ValueValidator(i)),

                new ValueProvider(TypeINTEGER, (i,r) => "0", (i,r) => "-10000", (i, r) => "10000", (ingr, recipe, val)=> {
                    // check against min/max values
                    var ival = TryParseInt(val);
                    // Text that fails integer parsing but parses as a float is rounded and
                    // rewritten. "2.6" becomes "3"; Math.Round rounds halves to even, so "2.5"
                    // becomes "2".
                    if (ival==null) {
                        var fv = TryParseFloat(val);
                        if (fv!=null) {
                            ival=(int)Math.Round(fv.Value);
                            val=ival.Value.ToString();
                        }
                    }
                    if (ival==null)
                        return (ingr.Min?.RawValue);

                    // Bounds must parse as integers; a bound such as "1.5" is ignored here.
                    var imin = TryParseInt(ingr.Min?.RawValue);
                    if (imin!=null && ival.Value < imin.Value) return ingr.Min?.RawValue;

                    var imax = TryParseInt(ingr.Max?.RawValue);
                    if (imax!=null && ival.Value > imax.Value)
                        return (ingr.Max?.RawValue);

                    return val;
                }, (i) => new FLOAT_ValueValidator(i)),

                new ValueProvider(TypeSTRING, (i, r) => "",  (i, r) => null,  (i, r) => null, (ingr, recipe, val) => val, null),

                new ValueProvider(TypeBOOLEAN, (i,r) => "FALSE",  (i, r) => null,  (i, r) => null,    (ingr, recipe, val) => {
                        // Output is normalised to "TRUE" or "FALSE"; null or UnsetValue from the
                        // converter counts as false.
                        var boolVal=StringToBoolConverter.Convert(val, false);
                        if (boolVal==null || boolVal==DependencyProperty.UnsetValue)
                            return "FALSE";
                        if ((bool)boolVal)
                            return "TRUE";
                        return "FALSE";
                    }, null),

                new ValueProvider(TypeTIME_MODIFIED, (i, r) => DateTime.Now.ToString(Serialization_DateTime_Format), (i, r) => null, (i, r) => null,    (ingr, recipe, val) => {
                        // Unparsable or pre-1970 timestamps are replaced by the current local
                        // time; valid ones are returned unchanged rather than reformatted.
                        var dateVal = TryParseDateTime(val);
                        if (dateVal==null)
                            return (DateTime.Now.ToString(Serialization_DateTime_Format));
                        if (dateVal.Value.Year < 1970)
                            return (DateTime.Now.ToString(Serialization_DateTime_Format));
                        return val;
                }, null)
            };
        }

        /// <summary>
        /// Default attribute/value
        /// </summary>
        /// <param name="recipe"></param>
        /// <returns>Default value to set for a newly created value.</returns>
        internal string GetDefaultValue(RecipeBase recipe) {
            // Attribute recipes are chosen by name: "@min"/"@max" ask the provider, "@type" gives
            // FLOAT, and "@id", "@target" and "@units" get an empty string. Any other recipe gets
            // the provider's DefaultValue, e.g. "0" for FLOAT. Without a provider even "@type"
            // returns null.
            if (_defaultValueProvider!=null) {
                if (recipe.IsAttributeRecipe) {
                    if (recipe.Name == "@min") {
                        return _defaultValueProvider.MinValue(this, recipe);
                    } else if (recipe.Name == "@max") {
                        return _defaultValueProvider.MaxValue(this, recipe);
                    } else if (recipe.Name == "@type") {
                        return Ingredient.TypeFLOAT;
                    } else if (recipe.Name == "@id") {
                        return string.Empty;
                    } else if (recipe.Name == "@target") {
                        return string.Empty;
                    } else if (recipe.Name == "@units") {
                        return string.Empty;
                    }
                }

                return _defaultValueProvider.DefaultValue(this, recipe);
            }

            return null;
        }

        /// <summary>
        /// Set only by ChooseValueProvider.
        /// </summary>
        private ValueProvider _defaultValueProvider = null;

        #region value converter
        private System.Windows.Data.IMultiValueConverter _converter;
        public override System.Windows.Data.IMultiValueConverter Converter {
            get=> _converter;
            set {
                if (_converter!=value) {
                    _converter=value;
                    NotifyPropertyChanged(nameof(Converter));
                }
            }
        }
        #endregion

        public override bool IsAttributeRecipe => false;

        public Ingredient() : base() {
        }

        public Ingredient(string name) : this() {
            this.Name=name;
        }

        private string _oldType;
        public override bool CanDelete => true;

        // index on name
        protected override void OnValuesCollection_Changing(object sender, NotifyCollectionChangingEventArgs args) {
            // Affected items are read from the sender at StartIndex through StartIndex+Count-1, so
            // they must sit at those positions when the event fires.
            var collection = sender as ObservableCollectionEx<RecipeValue>;

            switch (args.Action) {
                case NotifyCollectionChangingAction.Add:
                for (int i = 0; i<args.Count; i++) {
                    var v = collection[args.StartIndex+i];
                    // Keying by the recipe's ObjectId lets this[recipe.ObjectId] find this
                    // ingredient's value for that recipe; a second value for the same recipe
                    // overwrites the entry.
                    InitKnownItem(v.Recipe.Name, v);
                    _indexer[v.Recipe.ObjectId]=v;
                }
                break;
                case NotifyCollectionChangingAction.Remove:
                for (int i = 0; i<args.Count; i++) {
                    var v = collection[args.StartIndex+i];
                    // Removal clears the cached field for that attribute name whatever value it
                    // currently holds.
                    InitKnownItem(v.Recipe.Name, null);
                    _indexer.Remove(v.Recipe.ObjectId);
                }
                break;
            }
        }

        private void InitKnownItem(string itemId, RecipeValue value) {
            if (itemId=="@max") {
                _valMax=value;
            } else if (itemId=="@min") {
                _valMin=value;
            } else if (itemId=="@id") {
                _valId=value;
            } else if (itemId=="@type") {
                _valType=value;
                OnIngredientValueTypeChanged(_valType?.RawValue);
            } else if (itemId=="@units") {
                _valUnits=value;
            } else if (itemId=="@target") {
                _valTarget=value;
            }
        }

        /// <summary>
        /// The _oldType guard makes repeated calls with the same type do nothing; templates fall
        /// back to the STRING template when none exists for the type.
        /// </summary>
        internal void OnIngredientValueTypeChanged(string newType) {
            // new type?
            if (_oldType!=newType) {
                DataTemplate=RecipeBase.DataTemplateForCell(null, newType);
                DataTemplateMinValue=RecipeBase.DataTemplateForCell("@min", newType);
                DataTemplateMaxValue=RecipeBase.DataTemplateForCell("@max", newType);
                _oldType=newType;
                // select the new validator
                ChooseValueProvider(newType);
            }
        }

        // force fix all recipe value using valuetype
        internal void FixRecipeValues() {
            // Attribute values are left alone; every other value is replaced by the fix-up result.
            // Its Ingredient is assumed to be an Ingredient.
            if (_defaultValueProvider!=null)
                foreach (RecipeValue v in _recipeValues)
                    if (!v.Recipe.IsAttributeRecipe)
                        v.RawValue=_defaultValueProvider.ValueFix((Ingredient)v.Ingredient, v.Recipe, v.RawValue);
        }

        internal void UpdateValidator(string component, string rawValue) {
            if (component=="@type")
                return;

            if (ValueValidator?.UpdateComponent(component, rawValue)==true)
                ValidateAll();
        }
    }
}
