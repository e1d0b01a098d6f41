/*
 * Drives a recipe grid laid out vertically: each recipe (regular or attribute) is a DataGrid
 * column and each ingredient is a row bound through ItemsSource. Activate must run first; it
 * rebuilds the columns in a fixed order, binds Ingredients and subscribes to
 * Recipes.CollectionChanged so SyncColumns keeps columns matched to recipes until Deactivate
 * unsubscribes. Adding and deleting columns or rows goes through CreateData and Remove, and Remove
 * wraps its changes in one undo group when undos are being collected. The insert filters publish
 * where a new column or row may go into ColumnInsertInfo and RowInsertInfo. Column drags are a
 * two-step exchange: ColumnReordering records the start position in _dragColumnDisplayIndex and
 * ColumnReordered uses it to move the recipe or undo the visual move.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using Jalvador.PlugIns.RecipeSupport.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.DataGridTools;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Jalvador.PlugIns.RecipeSupport.Views.ViewModels
{
	/**************************************************************************
	* Class: VM_VerticalRecipe                                                  *
	\**************************************************************************/
	/// <summary>
	/// Vertical Recipe ViewModel.
	/// </summary>
	internal class VM_VerticalRecipe : Base_VM
	{
		#region Fields *************************************************************

		/// <summary>
		/// Display index of the recipe column whose drag began, or -1 when no valid drag is
		/// underway; set in ColumnReordering, consumed and reset in ColumnReordered.
		/// </summary>
		private int _dragColumnDisplayIndex = -1;
		#endregion // Fields

		public VM_VerticalRecipe(RecipeItemEditor editor) : base(editor)
		{ }

		#region VM methods to be overriden in derived classes *****************************

		/*************************************************************************\
		* method: CreateDataGridRecipeColumn                                        *
		\*************************************************************************/
		protected override DataGridRecipeColumn CreateDataGridRecipeColumn(RecipeBase recipe)
		{
			DataGridRecipeColumn dataGridRecipeColumn = base.CreateDataGridRecipeColumn(recipe);
			// TryFindResource yields null when the key is missing, so the as-cast leaves the cell
			// style null instead of throwing.
			dataGridRecipeColumn.CellStyle = _editor.TryFindResource("sVRecipeDataCellStyle") as Style;
			return dataGridRecipeColumn;
		}

		/*************************************************************************\
		* method: Add                                                               *
		\*************************************************************************/
		internal override int Add(RecipeBase recipe, int index, RecipeCollection<RecipeBase> collection)
		{
			return base.Add(recipe, index, collection);
		}

		/*************************************************************************\
		* method: Remove                                                            *
		\*************************************************************************/
		internal override bool Remove(RecipeBase data, int index, RecipeCollection<RecipeBase> collection)
		{
			// Records whether an undo group was opened, so the finally block closes a group only
			// when this call opened one.
			bool result = false;
			try
			{
				// if we are collecting undos, open a group and remove all
				// depending data (or none)
				if (_editor.UndoStack.IsCollecting)
				{
					bool isAttr = data.IsAttributeRecipe;
					result = _editor.UndoStack.OpenGroup(isAttr ? Localizable.StrRemoveAttributeData : Localizable.StrRemoveRecipe);
				}

				// Returning here still runs the finally block, so an opened undo group is closed
				// even when the base removal fails.
				if (!base.Remove(data, index, collection))
				{
					return false;
				}

				// if we are deleting the data in the recipe containment
				// remove the corresponding data grid column
				if (collection == _editor.Recipes)
				{
					// A negative result means no column shows this recipe, so nothing is removed
					// from the grid.
					int i = GetColumnIndexOf(data);
					if (i >= 0)
					{
						_editor.__dgRecipes.Columns.RemoveAt(i);
					}
				}
			}
			finally
			{
				// close the group if we opened one
				if (result)
				{
					_editor.UndoStack.CloseGroup();
				}
			}
			// Reports success whenever the base removal succeeded, whether or not undos were
			// collected or a column existed.
			return true;
		}

		/*************************************************************************\
		* method: AddNewDataGridColumn                                              *
		\*************************************************************************/
		public override void AddNewDataGridColumn(int index, bool isAttribute)
		{
			// create new unique recipe to add
			Type type = (isAttribute ? typeof(AttributeRecipe) : typeof(Recipe));

			// update index
			int newIndex = index;
			// A negative index means append: with 4 recipes, index -1 becomes 4.
			if (index < 0)
			{
				newIndex = _editor.Recipes.Count;
			}
			string name = CreateUniqueName(type);
			// The new recipe is not returned; turning on IsEditingName lets the user rename it
			// straight away.
			RecipeBase data = CreateData(name, newIndex, type);

			// start name eediting
			data.IsEditingName = true;
		}

		/*************************************************************************\
		* method: DeleteDataGridColumn                                              *
		\*************************************************************************/
		public override void DeleteDataGridColumn(RecipeBase data)
		{
			// The index is looked up in the item's own container collection, so the call works
			// whichever collection holds it.
			Remove(data, data.ContainerCollection.IndexOf(data), data.ContainerCollection);
		}

		/*************************************************************************\
		* method: AddNewDataGridRow                                                 *
		\*************************************************************************/
		public override RecipeBase AddNewDataGridRow(int index, bool isAttribute)
		{
			// create new unique ingredient to add
			Type type = typeof(Ingredient);

			// update index
			int newIndex = index;
			if (index < 0)
			{
				// A negative index appends after the last ingredient, matching the column case.
				newIndex = _editor.Ingredients.Count;
			}
			string name = CreateUniqueName(type);
			RecipeBase data = CreateData(name, newIndex, type);

			// Unlike the column version, the new ingredient is returned and name editing is not
			// started.
			return data;
		}

		/*************************************************************************\
		* method: DeleteDataGridRow                                                 *
		\*************************************************************************/
		public override void DeleteDataGridRow(RecipeBase data)
		{
			Remove(data, data.ContainerCollection.IndexOf(data), data.ContainerCollection);
		}

		/*************************************************************************\
		* method: Activate                                                          *
		\*************************************************************************/
		internal override void Activate()
		{
			// clear the recipe columns
			_editor.__dgRecipes.Columns.Clear();

			// make sure nothing is bound currently
			_editor.__dgRecipes.ItemsSource = null;

			// Set row style
			_editor.__dgRecipes.RowStyle = _editor.Resources["sVRecipeRowStyle"] as Style;


			// ---------------------------------------------------------------------
			// the DataGridRecipeColumns are added dynamically based on the 
			// content of the recipes collection

			// get the stock DataGridColumns
			DataGridTemplateColumn dataGridDeleteAddRowColumn = _editor.TryFindResource("columnDeleteAddRow") as DataGridTemplateColumn;
			// Columns are added in a fixed order: delete/add, reorder and name columns first, then
			// one per recipe, then the add-new column last; ColumnReordered relies on that last
			// position.
			_editor.__dgRecipes.Columns.Add(dataGridDeleteAddRowColumn);

			DataGridTemplateColumn dataGridReorderRowColumn = _editor.TryFindResource("columnReorderRow") as DataGridTemplateColumn;
			_editor.__dgRecipes.Columns.Add(dataGridReorderRowColumn);


			// get the RecipeColumn template
			DataGridNameColumn dataGridRecipeNameColumn = _editor.TryFindResource("columnRecipeName") as DataGridNameColumn;
			_editor.__dgRecipes.Columns.Add(dataGridRecipeNameColumn);

			// create a data grid column for each recipe
			SyncColumns(_editor.Recipes);

			// add the "add new recipe" column
			DataGridLastColumn dataGridAddNewRecipeColumn = new DataGridLastColumn(_editor) 
			{ 
				CellTemplate = null,
				CanUserReorder = false,
				HeaderTemplate = _editor.TryFindResource("dtColumn_AddNew_Header") as DataTemplate
			};
			// Added after SyncColumns so it stays the final column.
			_editor.__dgRecipes.Columns.Add(dataGridAddNewRecipeColumn);


			// bind the Ingredients collection to the DataGrid ItemsSource property
			_editor.__dgRecipes.ItemsSource = _editor.Ingredients;

			// make attribute recipes and ingredients visible
			SetAttributesVisible(_editor.ShowAll);

			// unregister and register ccollection change event
			_editor.Recipes.CollectionChanged -= OnRecipesCollectionChanged;
			// Removing before adding keeps exactly one subscription when Activate runs several
			// times without Deactivate.
			_editor.Recipes.CollectionChanged += OnRecipesCollectionChanged;

			// set current cell to null
			_editor.__dgRecipes.CurrentCell = new DataGridCellInfo();
		}

		/*************************************************************************\
		* method: Deactivate                                                        *
		\*************************************************************************/
		internal override void Deactivate()
		{
			// unregister collection change event
			_editor.Recipes.CollectionChanged -= OnRecipesCollectionChanged;
		}

		/*************************************************************************\
		* method: OnRecipesCollectionChanged                                        *
		\*************************************************************************/
		private void OnRecipesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// synchronize data grid columns with recipe collection
			SyncColumns(_editor.Recipes);
		}

		/*************************************************************************\
		* method: FillInsertColumnFilter                                            *
		\*************************************************************************/
		internal override void FillInsertColumnFilter(InsertColumnControlBar.IFilterCheckArgs e)
		{
			bool canInsertAttribute = false;
			bool canInsertRegular = false;
			int insertPos = -1;

			// The drop is refused by default and allowed only when an insert position is found
			// below.
			e.Reject = true;

			// Without an active area or splitter, insertPos stays -1 and both flags end up false.
			if(e.ActiveArea != InsertItemControlBar.Area.None && e.ColumnSplitter >= 0)
			{
				DataGridRecipeColumn DataGridRecipeColumn = e.Column.Column as DataGridRecipeColumn;
				if (DataGridRecipeColumn != null)
				{
					RecipeBase recipe = DataGridRecipeColumn.Recipe;
					// A negative index means the recipe is not in its container, so the area stays
					// rejected.
					int filterIndex = recipe.GetIndex();
					if (filterIndex >= 0)
					{
						if (e.ActiveArea == InsertItemControlBar.Area.Near)
						{
							// Near area inserts before the column at filterIndex. Attribute is
							// allowed when the left neighbor is an attribute (or there is none) or
							// the right one is; regular is allowed unless both are. For [attr,
							// regular] at index 1: left true, right false, so both kinds may go in
							// at position 1.
							bool canInsertLeftAttribute = filterIndex == 0 || recipe.ContainerCollection[filterIndex - 1].IsAttributeRecipe;
							bool canInsertRightAttribute = recipe.ContainerCollection[filterIndex].IsAttributeRecipe;
							canInsertAttribute = canInsertLeftAttribute | canInsertRightAttribute;
							canInsertRegular = !(canInsertLeftAttribute & canInsertRightAttribute);
							insertPos = filterIndex;
							e.Reject = false;
						}
						else if (e.ActiveArea == InsertItemControlBar.Area.Far && filterIndex < recipe.ContainerCollection.Count - 1)
						{
							bool canInsertLeftAttribute = recipe.ContainerCollection[filterIndex].IsAttributeRecipe;
							bool canInsertRightAttribute = (filterIndex < recipe.ContainerCollection.Count - 1) ? recipe.ContainerCollection[filterIndex + 1].IsAttributeRecipe : false;
							canInsertAttribute = canInsertLeftAttribute | canInsertRightAttribute;
							canInsertRegular = !(canInsertLeftAttribute & canInsertRightAttribute);
							insertPos = filterIndex + 1;
							e.Reject = false;
						}
					}
				}
			}

			// Non-short-circuit & on bools; both flags become false whenever no position was
			// found.
			ColumnInsertInfo.CanInsertAttribute = insertPos >= 0 & canInsertAttribute;
			ColumnInsertInfo.CanInsertRegular = insertPos >= 0 & canInsertRegular;
			ColumnInsertInfo.InsertPos = insertPos;
		}

		/*************************************************************************\
		* method: FillInsertRowFilter                                              *
		\*************************************************************************/
		internal override void FillInsertRowFilter(InsertRowControlBar.IFilterCheckArgs e)
		{
			bool canInsertAttribute = false;
			bool canInsertRegular = false;
			int insertPos = -1;

			e.Reject = true;

			if (e.ActiveArea != InsertItemControlBar.Area.None && e.RowSplitter >= 0)
			{
				// Rows are ingredients; only regular items may be inserted, so CanInsertAttribute
				// stays false for rows.
				RecipeBase ingredient = e.Row.Item as RecipeBase;
				if (ingredient != null)
				{
					// Ingredient
					int filterIndex = ingredient.GetIndex();

					if (e.ActiveArea == InsertItemControlBar.Area.Near)
					{
						canInsertRegular = true;
						insertPos = filterIndex;
						e.Reject = false;
					}
					else if (e.ActiveArea == InsertItemControlBar.Area.Far && filterIndex < ingredient.ContainerCollection.Count - 1)
					{
						canInsertRegular = true;
						insertPos = filterIndex + 1;
						e.Reject = false;
					}
				}
			}

			RowInsertInfo.CanInsertAttribute = insertPos >= 0 & canInsertAttribute;
			RowInsertInfo.CanInsertRegular = insertPos >= 0 & canInsertRegular;
			RowInsertInfo.InsertPos = insertPos;
		}

		/*************************************************************************\
		* method: OnIngredientTypeChanged                                           *
		\*************************************************************************/
		internal override void OnIngredientTypeChanged(Ingredient ingredient)
		{
			// The base handling runs before the cells are rebound.
			base.OnIngredientTypeChanged(ingredient);

			int index = ingredient.GetIndex();

			// for Vertical Recipe update rows when data type changed
			foreach (var col in _editor.__dgRecipes.Columns.OfType<DataGridRecipeColumn>())
			{
				// get the current content binding
				FrameworkElement elem = col.GetCellContent(ingredient);

				if(elem != null)
				{ 
					BindingExpression oldBinding = elem.GetBindingExpression(ContentPresenter.ContentProperty);

					// Bindings do not reevaluate even with PropertyChanged, new binding needed
					if (oldBinding != null && oldBinding.ParentBinding == col.Binding)
					{
						// Setting an empty binding first and then the column binding forces a
						// fresh evaluation, so the cell picks up content for the new data type.
						elem.SetBinding(ContentPresenter.ContentProperty, new Binding());
						elem.SetBinding(ContentPresenter.ContentProperty, col.Binding);
					}
				}
			}
		}

		/*************************************************************************\
		* method: ColumnReordering                                                 *
		\*************************************************************************/
		internal override void ColumnReordering(object sender, System.Windows.Controls.DataGridColumnReorderingEventArgs e)
		{
			DataGridRecipeColumn DataGridRecipeColumn = e.Column as DataGridRecipeColumn;
			// Only columns showing a recipe may be dragged; other columns cancel the drag and
			// clear the stored start index.
			if (DataGridRecipeColumn != null && DataGridRecipeColumn.Recipe != null)
			{
				_dragColumnDisplayIndex = e.Column.DisplayIndex;
				return;
			}
			_dragColumnDisplayIndex = -1;
			e.Cancel = true;
		}

		/*************************************************************************\
		* method: ColumnReordered                                                  *
		\*************************************************************************/
		internal override void ColumnReordered(DataGrid sender, DataGridColumnEventArgs e)
		{
			DataGridRecipeColumn DataGridRecipeColumn = e.Column as DataGridRecipeColumn;
			if (DataGridRecipeColumn != null && DataGridRecipeColumn.Recipe != null && _dragColumnDisplayIndex >= 0)
			{
				// Dropping onto the final display slot would land past the add-new column, so the
				// column goes back to where the drag began.
				if (DataGridRecipeColumn.DisplayIndex == sender.Columns.Count - 1)
				{
					DataGridRecipeColumn.DisplayIndex = _dragColumnDisplayIndex;
				}
				else
				{
					int displayIndex = e.Column.DisplayIndex;
					int currentPos = DataGridRecipeColumn.Recipe.GetIndex();
					// The display offset is applied to the recipe's collection position: dragged
					// from display 4 to 6 while at position 1, the new position is 3.
					int newPos = currentPos + (displayIndex - _dragColumnDisplayIndex);

					if (newPos >= 0 && newPos <= _editor.Recipes.Count)
					{
						// The check runs while the recipe is still in the collection, so a move to
						// the right tests the slot after the target: from 1 to 3 it tests index 4.
						if (CanInsertRecipe(newPos > currentPos ? newPos + 1 : newPos, DataGridRecipeColumn.Recipe.IsAttributeRecipe, _editor.Recipes))
						{
							MoveRecipe(currentPos, newPos);
						}
						else // move back
						{
							// Insertion not allowed there, so the visual move is undone.
							DataGridRecipeColumn.DisplayIndex = _dragColumnDisplayIndex;
						}
					}
					else // out of range, move back
					{
						DataGridRecipeColumn.DisplayIndex = _dragColumnDisplayIndex;
					}
				}
			}
			// Cleared in every case so a later reorder without a recorded start is ignored.
			_dragColumnDisplayIndex = -1;
		}

		/*************************************************************************\
		* method: RecipeRows_Drop                                                  *
		\*************************************************************************/
		internal override void RecipeRows_Drop(object sender, System.Windows.DragEventArgs e)
		{
			// everything works only with Ingredients - we cannot allow to change the display order
			DragAndMoveManager<RecipeBase>.DoDrop(e, 
				_editor.Ingredients,
				(collection, oldIndex,newIndex) => MoveIngredient(oldIndex, newIndex));
		}

		/*************************************************************************\
		* method: SetAttributesVisible                                             *
		\*************************************************************************/
		internal override void SetAttributesVisible(bool showAll)
		{
			// clear any currently Edit action
			_editor.__dgRecipes.CancelEdit(DataGridEditingUnit.Row);

			// iterate through the columns
			foreach (var col in _editor.__dgRecipes.Columns.OfType<DataGridRecipeColumn>())
			{
				if (showAll)
				{
					// if ShowAttributes is true, no columns are collapsed by visibility
					col.Visibility = Visibility.Visible;
				}
				else
				{
					// With showAll off, attribute recipe columns are hidden and regular ones
					// shown.
					col.Visibility = col.Recipe.IsAttributeRecipe ? Visibility.Collapsed : Visibility.Visible;
				}
			}
		}

		/*************************************************************************\
		* method: FocusNextErrorCell                                                *
		\*************************************************************************/
		internal override void FocusNextErrorCell()
		{
			// Adds nothing to the base behavior.
			base.FocusNextErrorCell();
		}
		#endregion // VM methods to be overriden in derived classes
	}
}
