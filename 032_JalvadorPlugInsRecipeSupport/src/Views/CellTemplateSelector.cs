/*
 * Picks the cell template from a RecipeValue's recipe and ingredient: "@max" and "@min" attribute
 * rows use the ingredient's max/min templates, other attribute rows use the recipe's own template,
 * and regular rows use the ingredient's template. Items of other types go to the base selector.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.RecipeSupport.Views
{
   /// <summary>
   /// Selects the correct data template for each cell in the recipe item view.
   /// </summary>
   class CellTemplateSelector : DataTemplateSelector
   {
      #region MEMBERS

      private RecipeItemEditor _editor;
      private DataTemplate _dtNone;

      #endregion MEMBERS

      #region CTORS

      public CellTemplateSelector(RecipeItemEditor editor)
      {
         _editor = editor;
         // Looked up once at construction; if the resource is absent or not a DataTemplate, this
         // stays null.
         _dtNone = editor.Resources["dtCellNone"] as DataTemplate;
      }

      #endregion CTORS

      #region METHODS

      /// <inheritdoc/>
      public override DataTemplate SelectTemplate(object item, DependencyObject container)
      {
         DataTemplate dtemplate = null;
         if (null != item)
         {
            if (item is RecipeValue val)
            {
               if (val.Recipe.IsAttributeRecipe)
               {
                  AttributeRecipe recipe = val.Recipe as AttributeRecipe;
                  // If the recipe reports IsAttributeRecipe but is not an AttributeRecipe, the
                  // cast gives null and the final else applies.
                  if (recipe?.Name == "@max")
                     dtemplate = val.Ingredient.DataTemplateMaxValue;
                  else if (recipe?.Name == "@min")
                     dtemplate = val.Ingredient.DataTemplateMinValue;
                  else
                     dtemplate = val.Recipe.DataTemplate;
               }
               else
                  dtemplate = val.Ingredient.DataTemplate;
            }
            else
               dtemplate = base.SelectTemplate(item, container);
         }
         // A null item or a null template from any branch falls back to the editor's "dtCellNone"
         // template.
         return dtemplate ?? _dtNone;
      }

      #endregion METHODS
   }
}
