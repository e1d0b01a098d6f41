/*
 * Represents one recipe holding a value per ingredient, indexed by the ingredient's ObjectId. This
 * mirrors Ingredient, which indexes the same RecipeValue by the recipe's ObjectId. Any RawValue
 * change on a held value marks the recipe modified.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RecipeSupport {
    public class Recipe : RecipeBase {
        public override bool IsAttributeRecipe => false;

        public Recipe() : base() { }
        public Recipe(string name) : this() { Name=name; }

        public override bool CanDelete => true;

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

        // index on name
        protected override void OnValuesCollection_Changing(object sender, NotifyCollectionChangingEventArgs args) {
            var collection = sender as ObservableCollectionEx<RecipeValue>;

            switch (args.Action) {
                case NotifyCollectionChangingAction.Add:
                for (int i = 0; i<args.Count; i++) {
                    var v = collection[args.StartIndex+i];
                    // Unsubscribing first means a value added twice gets only one handler.
                    v.PropertyChanged -= Attribute_PropertyChanged;
                    v.PropertyChanged+=Attribute_PropertyChanged;
                    _indexer[v.Ingredient.ObjectId]=v;
                }
                break;
                case NotifyCollectionChangingAction.Remove:
                for (int i = 0; i<args.Count; i++) {
                    var v = collection[args.StartIndex+i];
                    v.PropertyChanged-=Attribute_PropertyChanged;
                    // The indexer entry is keyed by the ingredient, so the value must still have
                    // the same Ingredient when removed.
                    _indexer.Remove(v.Ingredient.ObjectId);
                }
                break;
            }
        }

        /// <summary>
        /// Other property changes, such as error or tooltip notifications, leave IsModified
        /// untouched.
        /// </summary>
        void Attribute_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName==nameof(RecipeValue.RawValue))
                IsModified=true;
        }

    }
}
