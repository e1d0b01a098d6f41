using System.Windows.Controls;
using Jalvador.BaseLib;

namespace Jalvador.PlugIns.RecipeSupport.Views
{
   /// <summary>
   /// Describes the Command Parameter object to transmit enable and insert position information.
   /// </summary>
   public class InsertInfo : NotifyPropertyChangedBase
   {
      #region MEMBERS

      int _insertPos;
      bool _canInsertAttribute;
      bool _canInsertRegular;

      #endregion //MEMBERS

      #region PROPERTIES

      /// <summary>
      /// Gets/sets the position to insert
      /// </summary>
      public int InsertPos
      {
         get => _insertPos;
         set
         {
            if (_insertPos != value)
            {
               _insertPos = value;
               NotifyPropertyChanged(nameof(InsertPos));
            }
         }
      }

      /// <summary>
      /// Gets/sets if inserting an attribute enabled.
      /// </summary>
      public bool CanInsertAttribute
      {
         get => _canInsertAttribute;
         set
         {
            if (_canInsertAttribute != value)
            {
               _canInsertAttribute = value;
               NotifyPropertyChanged(nameof(CanInsertAttribute));
            }
         }
      }

      /// <summary>
      /// Gets/sets if inserting a regular recipe enabled.
      /// </summary>
      public bool CanInsertRegular
      {
         get => _canInsertRegular;
         set
         {
            if (_canInsertRegular != value)
            {
               _canInsertRegular = value;
               NotifyPropertyChanged(nameof(CanInsertRegular));
            }
         }
      }

      #endregion //PROPERTIES

      #region CTORS

      /// <summary>
      /// Initializes the instance.
      /// </summary>
      public InsertInfo() : base()
      {
         // -1 marks "no insert position yet"; going through the setter raises a change
         // notification only when the value differs.
         InsertPos = -1;
      }

      #endregion // CTORS

      #region METHODS

      /// <summary>
      /// Reuses an existing InsertInfo on the button so bindings to its enable flags stay attached;
      /// only the position is updated.
      /// </summary>
      public static void SetCommandParameter(Button btn, int insertAt)
      {
         // Any other parameter type, or null, is replaced by a new InsertInfo whose enable flags
         // start false.
         if (!(btn.CommandParameter is InsertInfo ii))
         {
            ii = new InsertInfo();
            btn.CommandParameter = ii;
         }
         ii.InsertPos = insertAt;
      }

      #endregion METHODS
   }
}
