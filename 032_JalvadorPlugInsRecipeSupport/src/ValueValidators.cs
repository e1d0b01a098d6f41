/*
 * Validators that check the raw values of a recipe, chosen either by an ingredient's numeric type
 * or by an attribute name. The numeric validators are built per ingredient and cache its Min and
 * Max limits. UpdateComponent refreshes one cached limit and reports whether it moved.
 * UpdateAllComponents re-reads both limits and revalidates the ingredient if either changed.
 * ValidateValue checks a value against the cached limits, and ValidateLimits checks the limits
 * themselves. Every result goes through SetValueError on the value, where null clears the error.
 */
using System.Linq;
using Jalvador.SharedLibrary.Properties;

namespace  Jalvador.PlugIns.RecipeSupport
{
    public abstract class ValueValidator
    {

        /// <summary>
        /// Returns null for recipes that are not attribute recipes, so callers must allow for
        /// having no validator.
        /// </summary>
        internal static ValueValidator ForRecipe(AttributeRecipe recipe)
        {
            if (!recipe.IsAttributeRecipe)
            {
                return null;
            }

            switch (recipe.Name)
            {
                case "@min":
                case "@max":
                    // Both limit attributes share one validator, which hands the check to the
                    // owning ingredient's typed validator.
                    return new MinMax_ValueValidator();

                case "@id":
                    return new Id_ValueValidator();

                case "@target":
                    return new Target_ValueValidator();

                case "@type":
                    return new Type_ValueValidator();

                default:
                    // Any other attribute name gets a validator that accepts every value.
                    return new Dummy_ValueValidator();
            }
        }
        public abstract bool UpdateComponent(string component, string value);

        public abstract void UpdateAllComponents();

        public abstract void ValidateValue(RecipeValue value);

        public abstract void ValidateLimits(RecipeValue value);
    }

    public class FLOAT_ValueValidator : ValueValidator
    {
        public FLOAT_ValueValidator(Ingredient ingr)
        {
            _ingredient = ingr;
            // The limits start at the full double range and are narrowed from the ingredient at
            // once; ValidateAll runs only if a limit moved.
            UpdateAllComponents();
        }

        public override void UpdateAllComponents()
        {
            bool validate = false;
            if (_ingredient.Min != null)
            {
                // The |= operator, unlike ||, makes sure the max limit is parsed even when the min
                // limit already changed.
                validate |= UpdateComponent("@min", _ingredient.Min.RawValue);
            }

            if (_ingredient.Max != null)
            {
                validate |= UpdateComponent("@max", _ingredient.Max.RawValue);
            }

            if (validate)
            {
                // Example: Min changing from "0" to "5" moves _min, so every value of the
                // ingredient is rechecked against the new range.
                _ingredient.ValidateAll();
            }
        }

        public override bool UpdateComponent(string component, string value)
        {
            bool isChanged = false;
            switch (component)
            {
                case "@min":
                    double minOld = _min;
                    // Empty or unparseable text resets the limit to unbounded; the parse uses the
                    // current culture.
                    if (!double.TryParse(value, out _min))
                    {
                        _min = double.MinValue;
                    }

                    // Example: with _min at 0, the text "abc" yields double.MinValue and counts as
                    // a change, while "0" again yields no change.
                    isChanged = _min != minOld;
                    break;

                case "@max":
                    double maxOld = _max;
                    if (!double.TryParse(value, out _max))
                    {
                        _max = double.MaxValue;
                    }

                    isChanged = _max != maxOld;
                    break;
            }

            return isChanged;
        }

        public override void ValidateValue(RecipeValue value)
        {
            if (string.IsNullOrEmpty(value.RawValue))
            {
                value.SetValueError(Localizable.StrAValueNeeded);
            }
            else if (!double.TryParse(value.RawValue, out var newValue))
            {
                value.SetValueError(Localizable.StrNotAValue);
            }
            else
            {
                // With no upper bound set, for example min 5 and value 3, the "greater or equal"
                // message is shown. Once both bounds are set, the "between" message is used
                // instead.
                if (newValue < _min)
                {
                    value.SetValueError(
                        _max == double.MaxValue ?
                        string.Format(Localizable.StrPleaseEnterANumberGEThan_0_, _min) :
                        string.Format(Localizable.StrValueBetween0and1Expected, _min, _max));
                }
                else if (newValue > _max)
                {
                    value.SetValueError(
                        _min == double.MinValue ?
                        string.Format(Localizable.StrPleaseEnterANumberLEThan_0_, _max) :
                        string.Format(Localizable.StrValueBetween0and1Expected, _min, _max));
                }
                else
                {
                    value.SetValueError(null);
                }
            }
        }

        public override void ValidateLimits(RecipeValue value)
        {
            // Only an inverted pair is an error, for example min 10 and max 2; equal limits pass.
            if (_min > _max)
            {
                value.SetValueError(Localizable.StrInvalidRange);
            }
            else
            {
                value.SetValueError(null);
            }
        }

        private Ingredient _ingredient;
        /// <summary>
        /// The sentinel extremes mean "no limit" and are compared against when the error message is
        /// chosen.
        /// </summary>
        private double _min = double.MinValue;
        private double _max = double.MaxValue;
    }

    /// <summary>
    /// Same scheme as the floating-point validator but on long: a value of "1.5" is rejected as not
    /// a number, and a limit given as "1.5" counts as unset.
    /// </summary>
    public class INTEGER_ValueValidator : ValueValidator
    {
        public INTEGER_ValueValidator(Ingredient ingr)
        {
            _ingredient = ingr;
            UpdateAllComponents();
        }

        public override bool UpdateComponent(string component, string value)
        {
            bool isChanged = false;
            switch (component)
            {
                case "@min":
                    long minOld = _min;
                    if (!long.TryParse(value, out _min))
                    {
                        _min = long.MinValue;
                    }

                    isChanged = _min != minOld;
                    break;

                case "@max":
                    long maxOld = _max;
                    if (!long.TryParse(value, out _max))
                    {
                        _max = long.MaxValue;
                    }

                    isChanged = _max != maxOld;
                    break;
            }

            return isChanged;
        }

        public override void UpdateAllComponents()
        {
            bool validate = false;
            if (_ingredient.Min != null)
            {
                validate |= UpdateComponent("@min", _ingredient.Min.RawValue);
            }

            if (_ingredient.Max != null)
            {
                validate |= UpdateComponent("@max", _ingredient.Max.RawValue);
            }

            if (validate)
            {
                // Runs only when a parsed limit actually differs from the cached one.
                _ingredient.ValidateAll();
            }
        }

        public override void ValidateValue(RecipeValue value)
        {
            if (string.IsNullOrEmpty(value.RawValue))
            {
                value.SetValueError(Localizable.StrAValueNeeded);
            }
            else if (!long.TryParse(value.RawValue, out var newValue))
            {
                value.SetValueError(Localizable.StrNotAValue);
            }
            else
            {
                // Example: min 1, max 10, value 12 fails the upper check and shows the "between 1
                // and 10" message.
                if (newValue < _min)
                {
                    value.SetValueError(
                        _max == long.MaxValue ?
                        string.Format(Localizable.StrPleaseEnterANumberGEThan_0_, _min) :
                        string.Format(Localizable.StrValueBetween0and1Expected, _min, _max));
                }
                else if (newValue > _max)
                {
                    value.SetValueError(
                        _min == long.MinValue ?
                        string.Format(Localizable.StrPleaseEnterANumberLEThan_0_, _max) :
                        string.Format(Localizable.StrValueBetween0and1Expected, _min, _max));
                }
                else
                {
                    value.SetValueError(null);
                }
            }
        }

        public override void ValidateLimits(RecipeValue value)
        {
            if (_min > _max)
            {
                value.SetValueError(Localizable.StrInvalidRange);
            }
            else
            {
                value.SetValueError(null);
            }
        }

        private Ingredient _ingredient;
        private long _min = long.MinValue;
        private long _max = long.MaxValue;
    }

    /// <summary>
    /// Accepts empty text; otherwise the script must resolve to a target whose validity check
    /// accepts it.
    /// </summary>
    public class Target_ValueValidator : ValueValidator
    {
        /// <summary>
        /// Holds no limits, so limit updates never report a change.
        /// </summary>
        public override bool UpdateComponent(string component, string value) => false;

        public override void UpdateAllComponents()
        {
            // no reciever updates
        }

        public override void ValidateValue(RecipeValue value)
        {
            if (string.IsNullOrEmpty(value.RawValue))
            {
                value.SetValueError(null);
            }
            else
            {
                RecipeEditorResourceDictionary.MCTarget env = RecipeEditorResourceDictionary.MCTarget.FindMCTargetFromScript(value.RawValue);
                if (env != null && env.IsScriptValid(value.RawValue))
                {
                    value.SetValueError(null);
                }
                else
                {
                    value.SetValueError(Localizable.StrNotRecognized);
                }
            }
        }

        public override void ValidateLimits(RecipeValue value)
        {
            value.SetValueError(null);
        }
    }

    public class Id_ValueValidator : ValueValidator
    {
        public override bool UpdateComponent(string component, string value) => false;

        public override void UpdateAllComponents()
        {
            // no reciever updates
        }

        public override void ValidateValue(RecipeValue value)
        {
            string newValue = value.RawValue;
            if (!string.IsNullOrEmpty(newValue))
            {
                // Anything that parses as a double, such as "12" or "1e3", is refused as an id.
                if (double.TryParse(newValue, out double _))
                {
                    value.SetValueError(Localizable.StrCannotBeANumber);
                    return;
                }

                // Duplicates are found by a linear scan over every value of the same recipe. Empty
                // ids skip both the number check and the duplicate check.
                foreach (RecipeValue v in value.Recipe.Values)
                {
                    // The object cast forces a reference comparison, so the value only skips
                    // itself, not an equal-looking sibling.
                    if ((object)v != value && v.RawValue == newValue)
                    {
                        value.SetValueError(Localizable.StrValueDuplicated);
                        return;
                    }
                }
            }

            value.SetValueError(null);
        }

        public override void ValidateLimits(RecipeValue value)
        {
            value.SetValueError(null);
        }
    }

    public class MinMax_ValueValidator : ValueValidator
    {
        public override bool UpdateComponent(string component, string value) => false;

        public override void UpdateAllComponents()
        {
            // no reciever updates
        }

        public override void ValidateValue(RecipeValue value)
        {
            // A min or max value is judged by ValidateLimits on the ingredient's typed validator,
            // so an inverted pair flags this value. Without an ingredient or validator, the value
            // is accepted.
            if (value.Ingredient is Ingredient ingredient && ingredient.ValueValidator != null)
            {
                ingredient.ValueValidator.ValidateLimits(value);
            }
            else
            {
                value.SetValueError(null);
            }
        }

        public override void ValidateLimits(RecipeValue value) => value.SetValueError(null);
    }

    public class Type_ValueValidator : ValueValidator
    {
        public override bool UpdateComponent(string component, string value) => false;

        public override void UpdateAllComponents()
        {
            // no receiver updates
        }

        public override void ValidateValue(RecipeValue value)
        {
            // The raw value must exactly equal the ValueTypeName of one known provider; any other
            // text, including null or empty, fails unless a provider has that same name.
            if (Ingredient.ValueProvider.Known.Any(v => v.ValueTypeName == value.RawValue))
            {
                value.SetValueError(null);
            }
            else
            {
                value.SetValueError(Localizable.StrUn_supportedType);
            }
        }

        public override void ValidateLimits(RecipeValue value)
        {
            value.SetValueError(null);
        }
    }

    /// <summary>
    /// Accepts every value and ignores limit updates, so unknown attributes never show an error.
    /// </summary>
    public class Dummy_ValueValidator : ValueValidator
    {
        public override bool UpdateComponent(string component, string value) => false;

        public override void UpdateAllComponents()
        {
            // no reciever updates
        }

        public override void ValidateValue(RecipeValue value)
        {
            value.SetValueError(null);
        }

        public override void ValidateLimits(RecipeValue value)
        {
            value.SetValueError(null);
        }
    }
}
