/*
 * Represents the value where one ingredient meets one recipe. Raw value changes go to the editor
 * owning the recipe's container, or the ingredient's container when the recipe has none.
 * Error-state changes are mirrored into the error sets of both the recipe and the ingredient.
 * Defaults and validators are chosen by whether the recipe is an attribute recipe and by its name.
 */
using System;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RecipeSupport {
    public class RecipeValue: RawValueBase {
        /// <summary>
        /// Without a base tooltip, shows the ingredient name and the recipe name on two lines.
        /// </summary>
        public override string ToolTip => base.ToolTip ?? this.Ingredient.Name+"\n"+this.Recipe.Name;
        public RecipeValue(RecipeBase ingredient, RecipeBase recipe, string rawValue): base(rawValue) {
            
            this.Ingredient=ingredient;
            this.Recipe=recipe;
        }

        public RecipeBase Ingredient {
            get=> _ingredient; set {
                if (_ingredient!=value) {
                    _ingredient=value;
                    NotifyPropertyChanged(nameof(Ingredient));
                }
            }
        }
        private RecipeBase _ingredient;

        public RecipeBase Recipe {
            get=> _recipe; set {
                if (_recipe!=value) {
                    _recipe=value;
                    NotifyPropertyChanged(nameof(Recipe));
                }
            }
        }
        private RecipeBase _recipe;

        /// <summary>
        /// Reports to at most one editor, trying the recipe's container first; with neither
        /// container set, nothing is reported.
        /// </summary>
        protected override void OnRawValueChanged(RawValueBase rawValueBase, string oldValue, string value) {
            // call the collection owner to indicate value is changed
            var owner = this.Recipe?.ContainerCollection;
            if (owner!=null)
                owner.Owner.RecipeValueChanged(this, oldValue);
            else {
                owner = this.Ingredient?.ContainerCollection;
                if (owner!=null)
                    owner.Owner.RecipeValueChanged(this, oldValue);
            }
        }

        internal string GetDefaultValue() {
            string defval = string.Empty;

            if (this.Recipe.IsAttributeRecipe) {
                if (Recipe.CanDelete)
                    defval=string.Empty;
                else if (Recipe.Name=="@type") {
                    defval=null;

                    int idxOfIngredient = Ingredient.GetIndex();
                    if (idxOfIngredient>=0) {
                        // try to use the type of the previous or next ingredient
                        if (idxOfIngredient>0) {
                            defval=((Ingredient)Ingredient.ContainerCollection[idxOfIngredient-1]).ValueType;
                        } else if (Ingredient.ContainerCollection.Count-1>idxOfIngredient) {
                            defval=((Ingredient)Ingredient.ContainerCollection[idxOfIngredient+1]).ValueType;
                        }
                    }

                    // No neighbour, a neighbour without a type, or a TIME_MODIFIED neighbour all
                    // fall back to FLOAT.
                    if (defval==null || defval==Jalvador.PlugIns.RecipeSupport.Ingredient.TypeTIME_MODIFIED)
                        defval=Jalvador.PlugIns.RecipeSupport.Ingredient.TypeFLOAT; // fallback value
                } else if (Recipe.Name=="@min" || Recipe.Name=="@max") {
                    defval=((Ingredient)Ingredient).GetDefaultValue(this.Recipe);
                }
            } else {
                defval =((Ingredient)Ingredient).GetDefaultValue(this.Recipe);
            }

            return defval;
        }
        #region validation
        

        /// <summary>
        /// Keeps both the recipe's and the ingredient's error sets in step with this value.
        /// </summary>
        protected override void OnHasErrorChanged(RawValueBase rawValueBase, EventArgs empty) {
            if (HasErrors) {
                Recipe.RegisterErrorValue(this);
                Ingredient.RegisterErrorValue(this);
            } else {
                Recipe.UnregisterErrorValue(this);
                Ingredient.UnregisterErrorValue(this);
            }
        }

        public override void ValidateValue() {
            // Runs only when the recipe exists and has validation enabled; the ingredient's own
            // flag is not consulted. The recipe's validator takes precedence over the
            // ingredient's, and with neither the error is cleared.
            if (Recipe != null && Recipe.ValidationEnabled)
                if (Recipe.ValueValidator!=null) // first, use recipe validator if any
                    Recipe.ValueValidator.ValidateValue(this);
                else if (Ingredient.ValueValidator!=null) // try to use ingredient validator 
                    Ingredient.ValueValidator.ValidateValue(this);
                else {                                    // no validator, set no error
                    SetValueError(null);
                }
        }

        #endregion
    }
}
