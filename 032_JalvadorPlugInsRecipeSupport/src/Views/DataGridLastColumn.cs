using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.RecipeSupport.Views
{
   /// <summary>
   /// Describes a special column to draw normal and attribute background colors, rounded outlines etc.
   /// This one is used for the last column so that it can support a rounded corner on the upper right corner.
   /// </summary>
   public class DataGridLastColumn : DataGridTemplateColumn
   {
      #region CTORS

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="editor">The view</param>
      public DataGridLastColumn(RecipeItemEditor editor)
      {
         _editor = editor;
         // TryFindResource returns null when the style is missing, leaving the column with the
         // default cell style instead of throwing.
         CellStyle = _editor.TryFindResource("sLastColumnCellStyle") as Style;
      }

      #endregion // CTORS

      #region MEMBERS

      RecipeItemEditor _editor;

      #endregion // MEMBERS
   }
}
