/*
 * A template column that holds an editor, a binding and the recipe it was built for. Each display
 * cell it generates gets the binding applied to its ContentPresenter content, so the cell template
 * shows the bound value rather than the bare row item.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Jalvador.BaseLib;

namespace Jalvador.PlugIns.RecipeSupport
{
	public class DataGridRecipeColumn : DataGridTemplateColumn
	{
		private readonly RecipeItemEditor _editor;
		private readonly Binding _binding;

		public DataGridRecipeColumn(RecipeItemEditor editor, Binding binding, RecipeBase recipe)
		{
			_editor = editor;
			_binding = binding;
			Recipe = recipe;
		}
		public BindingBase Binding
		{
			get { return _binding; }
		}
		public bool IsAttributeRecipe
		{
			get { return Recipe.IsAttributeRecipe; }
		}
		public RecipeBase Recipe
		{
			get;
			private set;
		}
		/// <summary>
		/// Only the display element is rebound here, while editing elements come from the base
		/// class unchanged.
		/// </summary>
		protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
		{
			FrameworkElement element = base.GenerateElement(cell, dataItem);
			if (element != null && Binding != null)
				element.SetBinding(ContentPresenter.ContentProperty, Binding);
			return element;
		}
	}
} // namespace
