/*
 * Wraps one RecipeEntry for the recipe grid, exposing its Path and its value columns through a
 * RecipeValuesModel built over the entry's own Values collection. Column changes go through Values
 * and then raise a Values change so bindings reread the row. Path changes made directly on the
 * model are forwarded as well. Dispose detaches from the model.
 */
using System;
using Jalvador.BaseLib;
using Jalvador.PlugIns.IEC61131_3.Models;

namespace Jalvador.PlugIns.IEC61131_3.ViewModels
{
    public class RecipeEntryViewModel : NotifyPropertyChangedBase, IDisposable
    {
        public RecipeEntryViewModel() : this(new RecipeEntry())
        {
        }

        public RecipeEntryViewModel(RecipeEntry model)
        {
            Recipe = model;
            // Forwarding the model's Path change lets edits made straight on the RecipeEntry reach
            // bindings. Dispose removes this handler, so the view model must be disposed to
            // release the model.
            Recipe.PropertyChanged += RecipeEntry_PropertyChanged;
            // Values wraps the model's own collection, so columns added or removed here change the
            // RecipeEntry directly.
            Values = new RecipeValuesModel(Recipe.Values);
        }

        public RecipeEntry Recipe { get; private set; }

        private void RecipeEntry_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Path))
            {
                NotifyPropertyChanged(nameof(Path));
            }
        }

        public RecipeValuesModel Values { get; private set; }

        public void AddNewColumn()
        {
            Values.AddValue();
            NotifyPropertyChanged(nameof(Values));
        }

        /// <summary>
        /// Padding only grows the row: an entry that already has totalColumns or more values is
        /// left as is, though Values is still announced.
        /// </summary>
        public void PadColumns(int totalColumns)
        {
            while (Values.Count < totalColumns)
            {
                Values.AddValue();
            }

            NotifyPropertyChanged(nameof(Values));
        }
        public void DeleteColumn(int idx)
        {
            Values.DeleteValue(idx);
            NotifyPropertyChanged(nameof(Values));
        }

        public string Path
        {
            get { return Recipe.Path; }
            set
            {
                if (Recipe.Path != value)
                {
                    Recipe.Path = value;
                    NotifyPropertyChanged(nameof(Path));
                }
            }

        }

        /// <summary>
        /// The entry starts with one value, the same single-column minimum that RecipeViewModel
        /// assumes.
        /// </summary>
        public static RecipeEntryViewModel CreateNew()
        {
            return new RecipeEntryViewModel(new RecipeEntry()
            {
                Values = { new RecipeValue() }
            });
        }

        /// <summary>
        /// For example, valueColumnsCount 3 adds two columns to the initial one, while 0 or 1 still
        /// leaves one.
        /// </summary>
        public static RecipeEntryViewModel CreateNew(int valueColumnsCount)
        {
            var result = CreateNew();
            while (result.Values.Count < valueColumnsCount)
            {
                result.AddNewColumn();
            }
            return result;
        }

        public void Dispose()
        {
            if (Recipe != null)
            {
                Recipe.PropertyChanged -= RecipeEntry_PropertyChanged;
                Recipe = null;
            }
            if (Values != null)
            {
                Values.Dispose();
            }

        }
    }

}
