/*
 * Base class for the recipe editor's view models, which keep the editor's Recipes and Ingredients
 * collections, their cross-linked values and the recipe DataGrid's columns in step. New items get
 * generated names and are created and linked through Add. Removal goes through Remove, which also
 * unlinks the item's values. Moves are recorded on the editor's undo stack as one action each,
 * while the inner collection changes run with collecting switched off. Derived classes supply the
 * layout-specific parts: grid building on Activate, drag-and-drop filters, column reordering and
 * attribute visibility.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Jalvador.PlugIns.RecipeSupport.Properties;
using Jalvador.PlugIns.RecipeSupport.Views.ViewModels;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.DataGridTools;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RecipeSupport.Views.ViewModels
{
    public abstract class Base_VM
    {
        /// <summary>
        /// Shared with derived classes, which read the editor's collections, undo stack and grid
        /// through it.
        /// </summary>
        protected RecipeItemEditor _editor;

        #region Public methods


        #region Abstract members
        //Abstract members
        public abstract void AddNewDataGridColumn(int index, bool isAttribute);
        public abstract RecipeBase AddNewDataGridRow(int index, bool isAttribute);
        public abstract void DeleteDataGridRow(RecipeBase data);
        public abstract void DeleteDataGridColumn(RecipeBase data);
        #endregion
        #endregion

        #region Constructor
        public Base_VM(RecipeItemEditor editor) 
        { 
            _editor = editor; 
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Hands out names from a format template and remembers the last number it used, so that
        /// repeated calls don't rescan from zero.
        /// </summary>
        private class NameInfo
        {
            private int lastIndex = -1;
            private string nameTemplate = null;
            public NameInfo(string nTemplate)
            {
                this.lastIndex = -1;
                this.nameTemplate = nTemplate;
            }
            /// <summary>
            /// The first call seeds the counter with suggestedIndex; after that the seed is
            /// ignored. It formats names with rising numbers until one is not present in the
            /// collection. It then steps back one, so the next call retries that same number.
            /// Example: with Recipe0 and Recipe1 present and a suggestion of 2, it returns Recipe2
            /// and keeps 2. Once Recipe2 has been added, the next call skips to Recipe3.
            /// </summary>
            public string NextName(IList<RecipeBase> collection, int suggestedIndex)
            {
                if (lastIndex < 0)
                    lastIndex = suggestedIndex;
                string name = null;
                do
                {
                    name = string.Format(nameTemplate, lastIndex++);
                } while (collection.Any(x => x.Name == name));
                // Undoes the post-increment, leaving lastIndex on the number just returned.
                lastIndex--;
                return name;
            }
        }
        /// <summary>
        /// Filled by FillInsertColumnFilter in derived classes: where a dragged column may be
        /// inserted, and which kinds may go there.
        /// </summary>
        public InsertInfo ColumnInsertInfo { get; } = new InsertInfo();

        public InsertInfo RowInsertInfo { get; } = new InsertInfo();
        //Member Data
        NameInfo _lastRecipeName = new NameInfo("Recipe{0}");
        NameInfo _lastAttributeRecipeName = new NameInfo("Attribute{0}");
        NameInfo _lastIngredientName = new NameInfo("Ingredient{0}");


        //Protected Methods
        //-----------------
        protected RecipeBase CreateData(string name, int index, Type type)
        {
            //Make sure the concrete view model will handle this type.
            RecipeCollection<RecipeBase> targetCollection = null;

            RecipeBase returnValue = null;
            // The type decides the target collection. Recipes are not range-checked here, and Add
            // turns a negative index into an append.
            if (type == typeof(Recipe))
            {
                targetCollection = _editor.Recipes;
                returnValue = new Recipe(name);
            }
            else if (type == typeof(AttributeRecipe))
            {
                targetCollection = _editor.Recipes;
                // Whether an attribute recipe is mandatory is derived from its name.
                returnValue = new AttributeRecipe(name, RecipeItem.IsMandatoryName(name));
            }
            else if (type == typeof(Ingredient))
            {
                // For ingredients, the index must lie in [0, Count]; Count itself means append.
                if (index < 0 || index > _editor.Ingredients.Count)
                    throw new IndexOutOfRangeException("index");
                targetCollection = _editor.Ingredients;
                returnValue = new Ingredient(name);
            }
            else
            {//The newly added column is not an Ingredient, nor a Recipe.
                // Unsupported types create nothing and add nothing to any collection.
                return null;
            }


            // Add must run before the defaults are set, because the new item's values only exist
            // once Add has linked it to the cross collection.
            Add(returnValue, index, targetCollection);//Calls external observers

            SetDefaultValues(returnValue.Values);

            returnValue.ValidationEnabled = true;
            return returnValue;
        }

        /// <summary>
        /// Only empty or null raw values are replaced, so values that already exist are kept.
        /// </summary>
        protected void SetDefaultValues(IEnumerable<RecipeValue> items)
        {
            foreach (RecipeValue val in items)
            {
                if (string.IsNullOrEmpty(val.RawValue))
                {
                    // Requires each value's Ingredient to be an Ingredient instance; any other
                    // instance makes this cast throw.
                    Ingredient vingredient = (Ingredient)(object)val.Ingredient;
                    val.RawValue = vingredient.GetDefaultValue(val.Recipe);
                }
            }
        }

        protected virtual DataGridRecipeColumn CreateDataGridRecipeColumn(RecipeBase recipe)
        {
            if (recipe == null)
                throw new ArgumentNullException("recipe");
            // The binding path indexes the row item by the recipe's ObjectId, so each cell shows
            // the row's value for this column's recipe.
            Binding valueBinding =
                new Binding(string.Format("[{0}]", recipe.ObjectId))
                {
                    Mode = BindingMode.OneWay,
                    NotifyOnTargetUpdated = true
                };

            // Cells are read-only and have no editing template; cell content comes from the
            // template selector instead. TryFindResource yields null for a missing key, and the
            // column then falls back to default header styling.
            return new DataGridRecipeColumn(_editor, valueBinding, recipe)
            {
                CellEditingTemplate = null,
                IsReadOnly = true,
                HeaderStyle = _editor.TryFindResource("sColumnHeader") as Style,
                CellTemplateSelector = new CellTemplateSelector(_editor),
                HeaderTemplate = _editor.TryFindResource("dtRecipeName") as DataTemplate,
                Header = recipe
            };
        }

        //This is made into a function instead of a Property, because calculating the proper index should only matter relativly rarely.
        protected int GetColumnIndexOf(RecipeBase data)
        {
            // Compares recipes by reference and returns -1 when no recipe column shows data.
            int index = -1;
            for (int i = 0; i < _editor.__dgRecipes.Columns.Count; i++)
                if (_editor.__dgRecipes.Columns[i] is DataGridRecipeColumn column && column.Recipe == data)
                {
                    index = i;
                    break;
                }
            return index;
        }

        /// <summary>
        /// Generates unique name of a ingredient or a recipe.
        /// </summary>
        /// <param name="recipeType">Type of recipe. Only recipes and ingredients are generated.</param>
        /// <returns></returns>
        protected string CreateUniqueName(Type recipeType)
        {
            // The number to try first is the count of items of the same kind. For example, three
            // normal recipes and two attribute recipes give Recipe3 and Attribute2 as the first
            // candidates.
            NameInfo nameInfo = null;
            IList<RecipeBase> collection = null;
            int suggestedIndex = -1;
            if (recipeType == typeof(Recipe))
            {
                nameInfo = _lastRecipeName;
                collection = _editor.Recipes;
                suggestedIndex = collection.Count(x => !x.IsAttributeRecipe);
            }
            else if (recipeType == typeof(AttributeRecipe))
            {
                nameInfo = _lastAttributeRecipeName;
                collection = _editor.Recipes;
                suggestedIndex = collection.Count(x => x.IsAttributeRecipe);
            }
            else if (recipeType == typeof(Ingredient))
            {
                nameInfo = _lastIngredientName;
                collection = _editor.Ingredients;
                suggestedIndex = collection.Count;
            }
            else
                return string.Empty;
            // Unsupported types get an empty string, not a generated name.
            if (nameInfo == null || collection == null)
                return string.Empty;
            return nameInfo.NextName(collection, suggestedIndex);
        }

        /// <summary>
        /// Linear search from startFrom. It returns -1 when nothing matches, including when
        /// startFrom is at or past Count.
        /// </summary>
        public static int IndexOf<T>(IList<T> collection, Func<T, bool> match, int startFrom = 0)
        {
            int count = collection.Count;
            for (int i = startFrom; i < count; i++)
            {
                if (match.Invoke(collection[i]))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Keeps attribute recipes in one block at the top of the list, with normal recipes after
        /// them. An out-of-range index means append. For example, in [A, A, R], an attribute may go
        /// at index 1 or 2, because the previous item is an attribute. A normal recipe is refused
        /// at index 1, since it would land before A, but allowed at index 2 or 3.
        /// </summary>
        protected static bool CanInsertRecipe(int atIndex, bool attributeRecipe, IList<RecipeBase> list)
        {
            int index = atIndex;
            if (index < 0 || index > list.Count)//index must be in range [0; count inclusive]
                index = list.Count;
            // The start of the list counts as following an attribute, so attributes may always be
            // placed first.
            bool prevIsAttribute = true;
            if (index > 0)
                prevIsAttribute = list[index - 1].IsAttributeRecipe;
            if (attributeRecipe)
                return prevIsAttribute;
            //-------------------------------------------------------------------------------------
            if (!prevIsAttribute || list.Count == 0 || index >= list.Count)//Cannot place a normal recipe between two attribute recipes (since your previous is attribute), also normal recipe can safely be appended if the list is empty.
                return true;
            return !list[index].IsAttributeRecipe;//Cannot replace an attribute recipe with a normal recipe.
        }


        //Virtual members
        //---------------
       
        internal virtual void OnIngredientTypeChanged(Ingredient ingredient)
        {
            // Announces the new value type first; the recipe values are then fixed to fit it.
            ingredient.OnIngredientValueTypeChanged(ingredient.ValueType);
            ingredient.FixRecipeValues();
        }

        internal virtual void ClearData()
        {
            _editor.Ingredients.Clear();
            // The index advances only when nothing was removed, because RemoveAt shifts the next
            // item into position i. Recipes with CanDelete false stay.
            for (int i = 0; i < _editor.Recipes.Count; )
            {
                if (_editor.Recipes[i].CanDelete)
                    _editor.Recipes.RemoveAt(i);
                else
                    i++;
            }

            // Only recipe columns whose recipe is deletable are removed; fixed columns and columns
            // of kept recipes remain.
            for (int i = 0; i < _editor.__dgRecipes.Columns.Count;)
            {
                if (_editor.__dgRecipes.Columns[i] is DataGridRecipeColumn column && column.Recipe.CanDelete)
                    _editor.__dgRecipes.Columns.RemoveAt(i);
                else
                    i++;
            }
        }

        protected void MoveIngredient(int oldIndex, int newIndex)
        {
            RecipeBase recipeToMove = _editor.Ingredients[oldIndex];

            // Collecting is switched off for the move itself, so the collection's internal changes
            // are not recorded. A single move action is added afterwards instead.
            using (new UndoStack.UndoStackIsCollectingScope(false, _editor.UndoStack))//#in-order to avoid multiple actions beeing collected and the column displayIndex changed on every item
                _editor.Ingredients.Move(oldIndex, newIndex);     //fix error in RecipeValues + notify observers.

            // Checked after the scope has ended, so this reflects the undo stack's own collecting
            // state.
            if (_editor.UndoStack.IsCollecting)
            {
                RecipeItemEditor.RecipeMoveUndoAction undoAction =
                    new RecipeItemEditor.RecipeMoveUndoAction(recipeToMove, _editor, oldIndex, newIndex,
                    string.Format(Localizable.StrRe_orderIngredient_0_, recipeToMove.Name));
                _editor.UndoStack.AddAction(undoAction);
            }
            // Set even when no undo action was recorded.
            _editor.IsModified = true; //to mark the document that it has changed ...
        }

        protected void MoveRecipe(int oldIndex, int newIndex)
        {
            RecipeBase recipeToMove = _editor.Recipes[oldIndex];

            // Same pattern as MoveIngredient: the inner changes go unrecorded and one move action
            // is added afterwards.
            using (new UndoStack.UndoStackIsCollectingScope(false, _editor.UndoStack))//#in-order to avoid multiple actions beeing collected and the column displayIndex changed on every item
                _editor.Recipes.Move(oldIndex, newIndex);//Recipe-collection fixes the values.

            if (_editor.UndoStack.IsCollecting)
            {
                RecipeItemEditor.RecipeMoveUndoAction undoAction =
                    new RecipeItemEditor.RecipeMoveUndoAction(recipeToMove, _editor, oldIndex, newIndex,
                    string.Format(Localizable.StrRe_orderRecipe_0_, recipeToMove.Name));
                _editor.UndoStack.AddAction(undoAction);
            }
            _editor.IsModified = true; //to mark the document that it has changed ...
        }

        /// <summary>
        /// First pads the item with values made by valueFactory until it has one value per cross
        /// item. Each value is then inserted at position index into its matching cross item. The
        /// item itself is inserted last, so collection observers see it fully linked.
        /// </summary>
        private void AddAndLink(RecipeBase recipe, int index, RecipeCollection<RecipeBase> collection,
            RecipeCollection<RecipeBase> crossCollection, Func<int, RecipeValue> valueFactory)
        {
            while (recipe.ValueCount < crossCollection.Count)
            {
                int lastIndex = recipe.ValueCount;
                RecipeValue newValue = valueFactory.Invoke(lastIndex);
                recipe.AddValue(newValue);
            }
            for (int i = 0; i < recipe.ValueCount; i++)
                crossCollection[i].InsertValue(index, recipe.ValueAt(i));
            collection.Insert(index, recipe);
        }


        private void RemoveAndUnLink(int index, RecipeCollection<RecipeBase> collection, RecipeCollection<RecipeBase> crossCollection)
        {
            // Recorded before anything is removed, while the item is still at index and holds all
            // its values.
            if (_editor.UndoStack.IsCollecting)
            {
                RecipeItemEditor.RecipeAddRemoveUndoAction undoAction =
                    new RecipeItemEditor.RecipeAddRemoveUndoAction(collection[index], _editor,
                                                                   RecipeItemEditor.RecipeAddRemoveUndoAction.Action.Remove);
                _editor.UndoStack.AddAction(undoAction);
            }

            RecipeBase recipe = collection[index];
            // Expects the item to have one value per cross item; value i is removed from cross
            // item i at the item's own position.
            for (int i = 0; i < recipe.ValueCount; i++)
                crossCollection[i].RemoveValueAt(index);
            collection.RemoveAt(index);
        }

        internal virtual int Add(RecipeBase recipe, int index, RecipeCollection<RecipeBase> collection)
        {
            // A negative index means append at the end.
            int realIndex = index;
            if (index < 0)
                realIndex = collection.Count;

            using (new UndoStack.UndoStackIsCollectingScope(false, _editor.UndoStack))//#in-order to avoid multiple actions beeing collected and the column displayIndex changed on every item
            {
                // Ingredients are linked against Recipes; anything else is treated as a recipe and
                // linked against Ingredients.
                if (collection == _editor.Ingredients)
                {
                    Ingredient ingredient = recipe as Ingredient;
                    if (ingredient != null)
                    {
                        AddAndLink(recipe, realIndex, collection, _editor.Recipes, valueIndex =>
                        {
                            return new RecipeValue(ingredient, _editor.Recipes[valueIndex], null);
                        });

                        // When a recipe named "@type" exists, the new ingredient's value in that
                        // row is checked. If it is empty on a non-attribute item, the ingredient's
                        // ValueType is taken from that value's default.
                        int indexTypeCol = _editor.Recipes.IndexOf("@type");
                        if (indexTypeCol >= 0)
                        { // ... es enthält autom. @type ... auch diesen Standardwert muss man hübsch nachziehen:
                            RecipeValue typeValue = recipe.ValueAt(indexTypeCol);
                            if (!recipe.IsAttributeRecipe && string.IsNullOrEmpty(typeValue.RawValue))
                            {
                                ingredient.ValueType = typeValue.GetDefaultValue();
                            }
                        }
                    }
                }
                else//The input collection is the recipe...
                {
                    AddAndLink(recipe, realIndex, collection, _editor.Ingredients, valueIndex =>
                    {
                        return new RecipeValue(_editor.Ingredients[valueIndex], recipe, null);
                    });
                }
                //Update all raw values to indicate they have changed...
                for (int i = 0; i < recipe.ValueCount; i++)
                {
                    RecipeValue value = recipe.ValueAt(i);
                    if (value.RawValue == null)
                        value.RawValue = value.GetDefaultValue();
                }
            }


            // One Add action covers the whole insert, recorded after the collecting-off scope has
            // closed.
            if (_editor.UndoStack.IsCollecting)
            {
                RecipeItemEditor.RecipeAddRemoveUndoAction undoAction =
                    new RecipeItemEditor.RecipeAddRemoveUndoAction(recipe, _editor,
                                                                   RecipeItemEditor.RecipeAddRemoveUndoAction.Action.Add);
                _editor.UndoStack.AddAction(undoAction);
            }
            return realIndex;
        }

        internal virtual bool Remove(RecipeBase recipe, int index, RecipeCollection<RecipeBase> collection)
        {
            // Items that cannot be deleted are left in place, and false is returned.
            if (!recipe.CanDelete)
                return false;
            //Remove bundled values also.
            if (collection == _editor.Ingredients)
            {
                if (recipe is Ingredient)
                    RemoveAndUnLink(index, collection, _editor.Recipes);
            }
            else
                RemoveAndUnLink(index, collection, _editor.Ingredients);
            return true;
        }

        /// <summary>
        /// Synchronizes DataGrid columns given a collection of names.
        /// </summary>
        /// <param name="collection">Collection to be used as model.</param>
        protected void SyncColumns(IList<RecipeBase> collection)
        {
            // Ingredient columns start right after the name column. Without a name column, IndexOf
            // gives -1 and they start at 0.
            ObservableCollection<DataGridColumn> columns = _editor.__dgRecipes.Columns;
            int pivot = IndexOf(columns, x => x is DataGridNameColumn);//Index to the RecipeName column
            pivot++;//Index to the first ingredient column. It also is the index were we insert the recipe column

            // Makes column pivot+i show collection[i]. A missing column is inserted; a column in
            // the wrong place is moved from further right, or created if absent. For example,
            // [delete, reorder, name, X, Y] synced to [Y, X] moves Y from 4 to 3, after which X
            // already sits at 4. Columns past the end of the collection are not removed.
            for (int i = 0; i < collection.Count; i++)
            {
                var myCollIndex = pivot + i;//i is index in the ingredient collection.
                var ingr = collection[i];

                DataGridRecipeColumn foundColumn = 
                columns.Count > myCollIndex 
                    ? columns[myCollIndex] as DataGridRecipeColumn 
                    : null;

                if (foundColumn == null)
                {//Column is missing, and needs to be inserted, when creation finished.
                    var recipeColumn = CreateDataGridRecipeColumn(ingr);
                    _editor.__dgRecipes.Columns.Insert(myCollIndex, recipeColumn);
                    continue;
                }
                else if (foundColumn.Recipe != ingr)
                {
                    var found = IndexOf(columns, x => x is DataGridRecipeColumn dgr && dgr.Recipe == ingr, myCollIndex);
                    if (found < 0)
                    {
                        var recipeColumn = CreateDataGridRecipeColumn(ingr);
                        _editor.__dgRecipes.Columns.Insert(myCollIndex, recipeColumn);
                    }
                    else
                        columns.Move(found, myCollIndex);
                }
            }
            // Renumbers every column's DisplayIndex so that the display order matches the order in
            // Columns.
            for (int i = 0; i < columns.Count; i++)
                columns[i].DisplayIndex = i;//force new display order.
        }

        internal virtual void FocusNextErrorCell()
        {
            // Starts from the current cell's row, or from the first grid item when no row is
            // current.
            DataGridCellInfo cellInfo = _editor.__dgRecipes.CurrentCell;
            RecipeBase row = cellInfo.Item as RecipeBase;
            if (row == null)
            {
                if (_editor.__dgRecipes.Items.Count > 0)
                    row = _editor.__dgRecipes.Items[0] as RecipeBase;
            }
            if (row != null)
            {
                int rowIndex = row.ContainerCollection.IndexOf(row);
                RecipeBase startRow = row;
                RawValueBase valueItem = cellInfo.Column?.GetCellContent(row)?.DataContext as RawValueBase;
                var nextValue = NextValueWithError(valueItem as RecipeValue, row);
                // No further error in this row, so rows of the same container collection are
                // scanned forward, wrapping to index 0. The start row is scanned again last from
                // its first value, which covers the values before the current cell. With no error
                // anywhere, nextValue stays null.
                if (nextValue == null && row != null)
                {//cycle forward
                    do
                    {
                        rowIndex = row.ContainerCollection.IndexOf(row) + 1;
                        if (rowIndex >= row.ContainerCollection.Count)
                            rowIndex = 0;
                        row = row.ContainerCollection[rowIndex];
                        nextValue = NextValueWithError(null, row);
                    }
                    while (nextValue == null && row != startRow);//Stop when we have cycled all recipes.
                }
                if (nextValue != null)
                {
                    for (int colIterator = 0; colIterator < _editor.__dgRecipes.Columns.Count; colIterator++)
                    {
                        DataGridColumn checkColumn = _editor.__dgRecipes.Columns[colIterator];
                        DataGridRecipeColumn recipeColumn = checkColumn as DataGridRecipeColumn;
                        // A value belongs to a column through either its recipe or its ingredient,
                        // depending on which of the two the columns show.
                        if (recipeColumn != null && (recipeColumn.Recipe == nextValue.Recipe || recipeColumn.Recipe == nextValue.Ingredient))
                        {
                            _editor.__dgRecipes.Focus();
                            _editor.__dgRecipes.ScrollIntoView(row, recipeColumn);
                            var selUnit = _editor.__dgRecipes.SelectionUnit;
                            _editor.__dgRecipes.CurrentCell = new DataGridCellInfo(row, recipeColumn);
                            _editor.__dgRecipes.SelectedItem = row;
                            // Deferred to ContextIdle so that the cell's content exists once the
                            // scroll and the current-cell change have been processed. Focus then
                            // goes to the first text box inside the cell.
                            _editor.__dgRecipes.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                var o1 = recipeColumn.GetCellContent(row).FindVisualChild((obj, idx, usrData) =>
                                {
                                    return (obj is TextBoxBase)
                                        ? UIExtensions.TraverseTree.Match
                                        : UIExtensions.TraverseTree.Continue;
                                }, null) as FrameworkElement;
                                if (o1 != null)
                                {
                                    o1.Focus();
                                    Keyboard.Focus(o1);
                                }
                            }), DispatcherPriority.ContextIdle, null);
                        }
                    }
                }
            }
        }

        internal RecipeValue NextValueWithError(RecipeValue prev, RecipeBase container)
        {
            // Returns the first value with errors after prev in container, or from its first value
            // when prev is null; it returns null if no value has errors.
            RecipeValue nextValue = null;
            int start = 0;
            if (prev != null)
            {
                start = container.IndexOf(x => x == prev);
                start++;//Skip the current...
            }
            if (start >= 0)
            {
                for (int i = start; i < container.ValueCount; i++)
                {
                    if (container.ValueAt(i).HasErrors)
                    {
                        nextValue = container.ValueAt(i);
                        break;
                    }
                }
            }
            return nextValue;
        }
        /// <summary>
        /// Change visibility of Attribute-recipes
        /// </summary>
        /// <param name="showAll">If true every attribute is shown as well.</param>
        internal abstract void SetAttributesVisible(bool showAll);
        #endregion
        #region Special handling
        //Special handling
        //----------------
        internal abstract void Activate();
        internal abstract void Deactivate();

        /// <summary>
        /// Fills ColumnInsertInfo with the allowed kinds and the insert position for a column drag.
        /// </summary>
        internal abstract void FillInsertColumnFilter(InsertColumnControlBar.IFilterCheckArgs e); //Invoked if a column is dragging over

        internal abstract void FillInsertRowFilter(InsertRowControlBar.IFilterCheckArgs e); //Invoked if a row is dragging over

        internal abstract void ColumnReordering(object sender, DataGridColumnReorderingEventArgs e);

        internal abstract void ColumnReordered(DataGrid sender, DataGridColumnEventArgs e);

        internal abstract void RecipeRows_Drop(object sender, DragEventArgs e);
        #endregion
    }
}
