/*
 * Keeps a recipe's entries and column headers in step between the IECObjectRecipe model and the
 * editor. Entries is mirrored both ways with the model's Entries: adds and removes on either side
 * are copied to the other. Header names are persisted in the recipe's Comment as one
 * semicolon-separated CSV line, but only once headers count as user-specified. Generated names are
 * not stored and are rebuilt on load. Column operations fan out to every entry view model and then
 * adjust the header list so header count and value columns match.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IEC61131_3.Properties;
using System.IO;
using System.Windows;

namespace Jalvador.PlugIns.IEC61131_3.ViewModels
{
    public class RecipeViewModel : NotifyPropertyChangedBase, IDisposable
    {
        private readonly ObservableCollection<string> _headers = new ObservableCollection<string>();
        private IECObjectRecipe _recipe;
        /// <summary>
        /// This flag is set when headers come from the Comment or from SetColumnHeader, and it is
        /// never cleared. It decides whether headers are persisted and whether DeleteColumn
        /// renumbers them.
        /// </summary>
        private bool _isHeadersSpecifiedByUser = false;
        /// <summary>
        /// Guards the two-way mirroring: while one collection's change is copied to the other, the
        /// echo raised by the other collection is ignored, which prevents an endless add loop.
        /// </summary>
        private bool _suspendNotifications;
        

        public RecipeViewModel(IECObjectRecipe recipe)
        {
            _recipe = recipe;
            Entries = new ObservableCollection<RecipeEntryViewModel>();

            // The count starts at 1, so a recipe with no entries, or with empty ones, still gets
            // one header column.
            int maxColumnCount = 1;
            foreach (var entry in recipe.Entries)
            {
                var entryViewModel = new RecipeEntryViewModel(entry);
                Entries.Add(entryViewModel);
                maxColumnCount = Math.Max(entryViewModel.Values.Count, maxColumnCount);
            }

            _recipe.Entries.CollectionChanged += OnRecipeEntriesCollectionChanged;
            this.Entries.CollectionChanged += Entries_CollectionChanged;

            // Headers are loaded before the Headers handler is attached, so filling them from the
            // Comment does not write the Comment straight back.
            LoadHeadersFromRecipe();
            _headers.CollectionChanged += Headers_CollectionChanged;

            // When the Comment gave no headers, default names are generated. Each add fires the
            // handler, which leaves Comment empty because the flag is still false.
            if (_headers.Count == 0)
            {
                for (int hi = 0; hi < maxColumnCount; hi++)
                {
                    _headers.Add(GenerateColumnHeaderByIndex(hi));
                }
                NotifyPropertyChanged(nameof(Headers));
            }

        }

        private void Headers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            StoreColumnsHeadersToRecipe();
        }

        public ObservableCollection<RecipeEntryViewModel> Entries { get; }
        public IEnumerable<string> Headers => _headers;

        /// <summary>
        /// This marks headers as user-specified, so from now on every header change writes all
        /// headers to the Comment, generated ones included.
        /// </summary>
        public void SetColumnHeader(string header, int columnIdx)
        {
            this._isHeadersSpecifiedByUser = true;
            _headers[columnIdx] = header;
            NotifyPropertyChanged(nameof(Headers));
        }

        public string GetHeader(int columnIdx)
        {
            return _headers[columnIdx];
        }

        private void OnRecipeEntriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_suspendNotifications)
            {
                return;
            }

            try
            {
                _suspendNotifications = true;
                OnCollectionChanged<RecipeEntryViewModel>(e.NewItems, e.OldItems, e.Action, Entries,
                    obj =>
                        {
                            var model = obj as RecipeEntry;
                            if (model != null)
                            {
                                return new RecipeEntryViewModel(model);
                            }
                            return null;
                        });
            }
            finally
            {
                _suspendNotifications = false;
            }

        }

        private void Entries_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_suspendNotifications)
            {
                return;
            }

            try
            {
                _suspendNotifications = true;
                OnCollectionChanged<RecipeEntry>(e.NewItems, e.OldItems, e.Action, _recipe.Entries,
                     obj =>
                     {
                         var viewModel = obj as RecipeEntryViewModel;
                         if (viewModel != null)
                         {
                             return viewModel.Recipe;
                         }
                         return null;
                     });
            }
            finally
            {
                _suspendNotifications = false;
            }
        }

        /// <summary>
        /// Only Add and Remove are mirrored; Replace, Move and Reset leave the target unchanged.
        /// getObject maps each item of the source collection to its counterpart in the target.
        /// </summary>
        private void OnCollectionChanged<T>(System.Collections.IList newItems, System.Collections.IList oldItems,
            NotifyCollectionChangedAction action, ObservableCollection<T> target,
            Func<object, T> getObject)
        {

            switch (action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var item in newItems)
                    {
                        target.Add(getObject(item));
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (var item in oldItems)
                    {
                        target.Remove(getObject(item));
                    }
                    break;
            }
            
        }


        public void AddNewColumn()
        {
            foreach (var entry in Entries)
            {
                entry.AddNewColumn();
            }

            _headers.Add(GenerateColumnHeaderByIndex(_headers.Count));
            NotifyPropertyChanged(nameof(Headers));
        }

        /// <summary>
        /// Nothing happens when there are already at least totalColumns headers. Entries are padded
        /// first so their values match the new header count.
        /// </summary>
        public void PadColumns(int totalColumns)
        {
            if (_headers.Count < totalColumns)
            {
                foreach (var entry in this.Entries)
                {
                    entry.PadColumns(totalColumns);
                }

                while (_headers.Count < totalColumns)
                {
                    _headers.Add(GenerateColumnHeaderByIndex(_headers.Count));
                }
                NotifyPropertyChanged(nameof(Headers));
            }
        }

        public RecipeEntryViewModel GetEntryViewModelByModel(RecipeEntry entry)
        {
            return this.Entries.FirstOrDefault(item => item.Recipe == entry);
        }

        /// <summary>
        /// Every entry drops the value at columnIdx before the header goes, which keeps value and
        /// header positions aligned.
        /// </summary>
        public void DeleteColumn(int columnIdx)
        {
            foreach (var entry in Entries)
            {
                entry.DeleteColumn(columnIdx);
            }

            _headers.RemoveAt(columnIdx);
            //Reorder the headers
            if (!_isHeadersSpecifiedByUser)
            {
                // Headers are blanked first because GenerateColumnHeaderByIndex skips names
                // already in the list. For example, deleting the middle of the generated headers
                // for 0, 1 and 2 leaves those for 0 and 2. Regenerating in place would bump index
                // 0 to the name for 1, blocked by its own old name, and index 1 to the name for 3.
                // Blanking first yields the names for 0 and 1.
                for (int hi = 0; hi < _headers.Count; hi++)
                {
                    _headers[hi] = string.Empty;
                }
                for (int hi = 0; hi < _headers.Count; hi++)
                {
                    _headers[hi] = GenerateColumnHeaderByIndex(hi);
                }
            }
            NotifyPropertyChanged(nameof(Headers));
        }

        /// <summary>
        /// Formats the localized column name for idx and, while any existing header matches it
        /// ignoring case, retries with the next index. For example, with the headers for 2 and 3
        /// already present, idx 2 yields the name for 4.
        /// </summary>
        public string GenerateColumnHeaderByIndex(int idx)
        {
            // ReSharper disable once UseStringInterpolation
            var result = string.Format(Localizable.StrColumn_0, idx);

            while (Headers.Select(item => item.ToLower()).ToList().
                Contains(result.ToLower()))
            {
                idx++;
                // ReSharper disable once UseStringInterpolation
                result = string.Format(Localizable.StrColumn_0, idx);
            }

            return result;
        }

        /// <summary>
        /// The Comment is parsed as one CSV line with ';' separators, and a non-blank Comment makes
        /// the headers user-specified.
        /// </summary>
        private void LoadHeadersFromRecipe()
        {
            _headers.Clear();

            if (!string.IsNullOrWhiteSpace(_recipe.Comment))
            {
                var columns = CSVFile.ParseCSVLine(_recipe.Comment, ';');
                foreach (var colName in columns)
                {
                    _headers.Add(colName);
                }

                _isHeadersSpecifiedByUser = true;
            }
            NotifyPropertyChanged(nameof(Headers));
        }

        /// <summary>
        /// The Comment is cleared first so generated names never persist; they are regenerated from
        /// the column count on the next load.
        /// </summary>
        private void StoreColumnsHeadersToRecipe()
        {
            _recipe.Comment = string.Empty;
            if (_isHeadersSpecifiedByUser)
            {
                _recipe.Comment = CSVFile.CreateCSVLine(this.Headers, ';');
            }
        }

        /// <summary>
        /// The method is static so the export command can call it with only the recipe and the
        /// editor control. The control is used to find the owning window for error reports.
        /// </summary>
        public static void ExportRecipe(IECObjectRecipe item, System.Windows.DependencyObject dependencyObject)
        {
            try
            {
                var fileSaveDialog = new SharedLibrary.FileSaveDialog("Export")
                {
                    Title = Localizable.TitleExportRecipe,
                    Filter = $"{Localizable.StrRecipeFileExtensionTitle}" + "|" + $"*.csv",
                    FileName = System.IO.Path.GetFileNameWithoutExtension(item.FileName),
                    CheckPathExists = true
                };

                // A cancelled or closed dialog returns without exporting.
                if (fileSaveDialog.ShowDialog() != true)
                { return; }

                var fileName = fileSaveDialog.FileName;
                // Writing the file is left to the recipe's container.
                item.Container.ExportRecipe(item, fileName);
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(Window.GetWindow(dependencyObject), Localizable.TitleError, ex);
            }
        }

        /// <summary>
        /// Detaches all three handlers and disposes each entry view model, which in turn detaches
        /// from its RecipeEntry.
        /// </summary>
        public void Dispose()
        {
            if (_recipe != null)
            {
                if (_recipe.Entries != null)
                {
                    _recipe.Entries.CollectionChanged -= OnRecipeEntriesCollectionChanged;
                }


                _recipe = null;
            }

            if (Entries != null)
            {
                foreach (var item in Entries)
                {
                    item.Dispose();
                }
                Entries.CollectionChanged -= Entries_CollectionChanged;
            }

            if (_headers != null)
            {
                _headers.CollectionChanged -= Headers_CollectionChanged;
            }
        }
    }
}
