/*
 * Horizontal layout of the recipe editor: recipes and attribute recipes are grid rows, and
 * ingredients are columns. Activate builds the fixed leading columns, ingredient columns through
 * SyncColumns and a trailing add-new column. It then binds the rows to Recipes and resyncs the
 * columns whenever Ingredients changes, until Deactivate unsubscribes. Dragged columns become
 * ingredient moves, and dropped rows become recipe moves that the attribute-first ordering rule
 * allows.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.DataGridTools;

namespace Jalvador.PlugIns.RecipeSupport.Views.ViewModels
{
    internal class VM_HorizontalRecipe : Base_VM
    {
        /// <summary>
        /// DisplayIndex of the column at drag start; -1 when no recipe column is being dragged.
        /// </summary>
        private int _dragColumnDisplayIndex = -1;

        #region Constructor
        public VM_HorizontalRecipe(RecipeItemEditor editor) : base(editor) { }

        #endregion

        #region Functionality
        //Functionality
        //-------------

        protected override DataGridRecipeColumn CreateDataGridRecipeColumn(RecipeBase recipe)
        {
            DataGridRecipeColumn recipeCol = base.CreateDataGridRecipeColumn(recipe);
            // Adds the horizontal cell style on top of the base column setup.
            recipeCol.CellStyle = _editor.TryFindResource("sHRecipeDataCellStyle") as Style;
            return recipeCol;
        }

        internal override int Add(RecipeBase recipe, int index, RecipeCollection<RecipeBase> collection)
        {
            // Link recipe values
            //   I. Set value at index in the rows of other collection   -->  Ok
            //  II. Add it at 'index' - shifts the rest.                 -->  Ok
            // III. Notify about changes (automatically done, by Add
            //      and insert)
            return base.Add(recipe, index, collection);
        }

        internal override bool Remove(RecipeBase data, int index, RecipeCollection<RecipeBase> collection)
        {
            bool groupCreated = false;
            try
            {
                // Unlink recipe values
                // Remove data from active collection
                if (!base.Remove(data, index, collection))
                    return false;
                // Removing an ingredient also removes its grid column, found by reference;
                // removing a recipe only removes its row through the collection.
                if (collection == _editor.Ingredients)
                { // Remove column from recipes...
                    int colIndex = GetColumnIndexOf(data);
                    if (colIndex >= 0)
                        _editor.__dgRecipes.Columns.RemoveAt(colIndex);
                }

            }
            finally
            {
                if (groupCreated)
                    _editor.UndoStack.CloseGroup();
            }
            return true; // all went ok...
        }

        //ViewModel actions
        //-----------------
        public override void AddNewDataGridColumn(int index, bool isAttribute)
        {
            // isAttribute plays no part here; a column is always an ingredient.
            Type ofType = typeof(Ingredient);

            // A negative index appends after the last ingredient, which passes CreateData's range
            // check.
            int pos = index;
            if (pos < 0)
                pos = _editor.Ingredients.Count;

            string attrName = CreateUniqueName(ofType);
            RecipeBase ingredient = CreateData(attrName, pos, ofType);
            // Opens the new column's name for editing straight away.
            ingredient.IsEditingName = true;
        }

        public override void DeleteDataGridColumn(RecipeBase data)
        {
            Remove(data, data.ContainerCollection.IndexOf(data), data.ContainerCollection);
        }

        public override RecipeBase AddNewDataGridRow(int index, bool isAttribute)
        {
            // The flag chooses between the attribute and the normal recipe kind, and with it the
            // name template.
            Type type = isAttribute ? typeof(AttributeRecipe) : typeof(Recipe);

            var objIndex = index;
            if (objIndex < 0)
                objIndex = _editor.Recipes.Count;

            var recipeName = CreateUniqueName(type);
            return CreateData(recipeName, objIndex, type);
        }

        public override void DeleteDataGridRow(RecipeBase data)
        {
            Remove(data, data.ContainerCollection.IndexOf(data), data.ContainerCollection);
        }

        internal override void Activate()
        {
            // Define DataGrid for 'Horizontal' display mode...
            //-------
            _editor.__dgRecipes.Columns.Clear();
            // Detaching the item source as well leaves the grid with no columns and no rows while
            // it is rebuilt.
            _editor.__dgRecipes.ItemsSource = null; //Clear bindings

            _editor.__dgRecipes.RowStyle = _editor.Resources["sHRecipeRowStyle"] as Style;

            DataGridTemplateColumn deleteAddRowColumn =
                _editor.TryFindResource("columnDeleteAddRow") as DataGridTemplateColumn;

            // Fixed column order: delete/add, reorder, recipe name. ColumnReordered relies on
            // these being the first three display slots.
            _editor.__dgRecipes.Columns.Add(deleteAddRowColumn);

            // Add "Reordering" support...
            DataGridTemplateColumn reorderColumn =
                _editor.TryFindResource("columnReorderRow") as DataGridTemplateColumn;
            _editor.__dgRecipes.Columns.Add(reorderColumn);

            // Add column for Recipe names..
            DataGridNameColumn recipeNames =
                _editor.TryFindResource("columnRecipeName") as DataGridNameColumn;
            _editor.__dgRecipes.Columns.Add(recipeNames);

            // Inserts the ingredient columns right after the name column; the add-new column must
            // come after them.
            SyncColumns(_editor.Ingredients);
            DataGridLastColumn lastColumnDescr = new DataGridLastColumn(_editor)
            {
                CellTemplate = null,
                CanUserReorder = false,
                HeaderTemplate = _editor.TryFindResource("dtColumn_AddNew_Header") as DataTemplate
            };
            _editor.__dgRecipes.Columns.Add(lastColumnDescr);


            _editor.__dgRecipes.ItemsSource = _editor.Recipes;
            SetAttributesVisible(_editor.ShowAll);

            // Removing first keeps repeated activations from subscribing the handler twice.
            _editor.Ingredients.CollectionChanged -= this.OnIngredientCollectionChanged;
            _editor.Ingredients.CollectionChanged += this.OnIngredientCollectionChanged;

            // disable user caret movement (since currently not supported, we must clear
            // DataGrid's internal state...)
            _editor.__dgRecipes.CurrentCell = new DataGridCellInfo();
        }

        internal override void Deactivate()
        {
            _editor.Ingredients.CollectionChanged -= this.OnIngredientCollectionChanged;
        }

        private void OnIngredientCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SyncColumns(_editor.Ingredients);
        }

        internal override void FillInsertColumnFilter(InsertColumnControlBar.IFilterCheckArgs e)
        {
            bool isAttr = false, isRecipe = false;
            int intIndex = -1;
            e.Reject = true;
            // Rejected unless the pointer is over a splitter area of a recipe column. Near inserts
            // before that column's ingredient. Far inserts after it, but not after the last
            // ingredient. For example, Far on ingredient 2 of 5 gives position 3.
            if (e.ActiveArea != InsertItemControlBar.Area.None && e.ColumnSplitter >= 0)
            {
                bool isLastColumn = e.Column.Column is DataGridLastColumn;
                if (!isLastColumn && e.Column.Column is DataGridRecipeColumn column)
                {
                    RecipeBase rbase = column.Recipe;
                    int index = rbase.GetIndex();
                    if (e.ActiveArea == InsertItemControlBar.Area.Near)
                    { // at start...
                        isRecipe = true;
                        intIndex = index;
                        e.Reject = false;
                    }
                    else if (e.ActiveArea == InsertItemControlBar.Area.Far && index < rbase.ContainerCollection.Count - 1)
                    { // in the middle of the row...
                        isRecipe = true;
                        intIndex = index + 1;
                        e.Reject = false;
                    }
                }
            }
            // isAttr is never set here, so columns can only be offered as regular ingredients.
            ColumnInsertInfo.CanInsertAttribute = (intIndex >= 0) & isAttr;
            ColumnInsertInfo.CanInsertRegular = (intIndex >= 0) & isRecipe;
            ColumnInsertInfo.InsertPos = intIndex;
        }

        internal override void FillInsertRowFilter(InsertRowControlBar.IFilterCheckArgs e)
        {
            bool isAttr = false, isRecipe = false;
            var intIndex = -1;
            e.Reject = true;
            if (e.ActiveArea != InsertItemControlBar.Area.None && e.RowSplitter >= 0)
            {
                var item = e.Row.Item as RecipeBase;
                if (item != null)
                {
                    var index = item.GetIndex();
                    // With rows [A0, A1, R2], Near on R2 allows both kinds at index 2. Near on A1
                    // allows only an attribute, and Near on A0 allows only an attribute at index
                    // 0.
                    if (e.ActiveArea == InsertItemControlBar.Area.Near)
                    { // at start...
                        // Logic:
                        // 1. Should not allow an attribute recipe before another...
                        // 2. Should not allow recipe before an att (making recipes stuck at the end of the list...)
                        // 3. Insert recipe between attributes otherwise...
                        var prevIsAttribute = index == 0 || item.ContainerCollection[index - 1].IsAttributeRecipe;
                        var isAttribute = item.ContainerCollection[index].IsAttributeRecipe;
                        isAttr = prevIsAttribute || isAttribute;
                        isRecipe = !(prevIsAttribute && isAttribute);
                        intIndex = index;
                        e.Reject = false;
                    }
                    else if (e.ActiveArea == InsertItemControlBar.Area.Far && index < item.ContainerCollection.Count - 1)
                    { // at end...
                        var isAttribute = item.ContainerCollection[index].IsAttributeRecipe;
                        var nextIsAttribute = index < item.ContainerCollection.Count - 1
                            ? item.ContainerCollection[index + 1].IsAttributeRecipe
                            : false;

                        isAttr = isAttribute || nextIsAttribute;
                        isRecipe = !(isAttribute && nextIsAttribute);
                        intIndex = index + 1;
                        e.Reject = false;
                    }
                }
            }

            RowInsertInfo.CanInsertAttribute = (intIndex >= 0) & isAttr;
            RowInsertInfo.CanInsertRegular = (intIndex >= 0) & isRecipe;
            RowInsertInfo.InsertPos = intIndex;
        }

        internal override void OnIngredientTypeChanged(Ingredient ingredient)
        {
            base.OnIngredientTypeChanged(ingredient);

            // Finds the ingredient's column by comparing recipes by reference; nothing happens if
            // the ingredient has no column.
            var column = _editor.__dgRecipes.Columns.FirstOrDefault(x => (x as DataGridRecipeColumn)?.Recipe == ingredient) as DataGridRecipeColumn;
            if (column != null)
            {
                // Setting the selector to null and back makes the grid choose the cells' templates
                // again for the new value type.
                var tmpTemplateSel = column.CellTemplateSelector;
                column.CellTemplateSelector = null;
                column.CellTemplateSelector = tmpTemplateSel;
            }
        }

        internal override void ColumnReordering(object sender, DataGridColumnReorderingEventArgs e)
        {
            DataGridColumn column = e.Column;
            // Only ingredient columns can be dragged; a drag that starts on any other column is
            // cancelled.
            if (column is DataGridRecipeColumn)
            { // Don't move any other columns other than recipe-columns
                _dragColumnDisplayIndex = column.DisplayIndex;
            }
            else
                e.Cancel = true;
        }

        internal override void ColumnReordered(DataGrid sender, DataGridColumnEventArgs e)
        {
            // Actually move column from A-D columns...
            DataGridColumn column = e.Column;
            if (column is DataGridRecipeColumn verCol && _dragColumnDisplayIndex >= 0)
            {
                // A drop onto the last display slot, the add-new column, or onto one of the three
                // fixed leading columns is undone by restoring the position from drag start.
                if (verCol.DisplayIndex == sender.Columns.Count - 1 || verCol.DisplayIndex < 3)
                {   // Do not pass last static column...
                    verCol.DisplayIndex = _dragColumnDisplayIndex;
                }
                else
                {
                    // Turns the change in display position into an ingredient move, which relies
                    // on ingredient columns being contiguous and in collection order. For example,
                    // ingredient 1 dragged from display slot 4 to slot 6 moves to index 3.
                    var index0 = verCol.Recipe.GetIndex();
                    var index1 = index0 + verCol.DisplayIndex - _dragColumnDisplayIndex;

                    MoveIngredient(index0, index1);
                }
            }
            // Cleared after every reorder, so a later reorder without a recorded start position
            // does nothing.
            _dragColumnDisplayIndex = -1;
        }

        internal override void RecipeRows_Drop(object sender, DragEventArgs e)
        {
            DragAndMoveManager<RecipeBase>.DoDrop(e, _editor.Recipes, (collection, oldIndex, newIndex) =>
            {
                // When moving down, the check uses newIndex + 1, because the rule is tested on the
                // list before the row is taken out. For example, moving row 0 to 2 lands it
                // between the current rows 2 and 3.
                if (CanInsertRecipe(newIndex > oldIndex ? newIndex + 1 : newIndex, _editor.Recipes[oldIndex].IsAttributeRecipe, _editor.Recipes))
                    MoveRecipe(oldIndex, newIndex);
            });
        }

        #region Method to make attributes visible
        /// <summary>
        /// Used as the grid's item filter; it keeps only rows that are not attribute recipes.
        /// </summary>
        private bool FilterAttributeRecipes(object recipeItem)
        {
            return !(recipeItem as RecipeBase).IsAttributeRecipe;
        }

        internal override void SetAttributesVisible(bool showAll)
        {
            // Row editing is cancelled first, because WPF does not allow a collection view's
            // Filter to be changed during an edit transaction.
            _editor.__dgRecipes.CancelEdit(DataGridEditingUnit.Row);

            // A null filter shows every recipe, attribute recipes included.
            if (showAll)
                _editor.__dgRecipes.Items.Filter = null;
            else
                _editor.__dgRecipes.Items.Filter = new Predicate<object>(this.FilterAttributeRecipes);
        }

        internal override void FocusNextErrorCell()
        {
            base.FocusNextErrorCell();
        }
        #endregion
        #endregion
    }
}
