using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RecipeSupport
{
   /// <summary>
   /// Describes a attribute that is not supplied by the controller, but constructed on the fly by the MPPI.
   /// </summary>
   public class AttributeRecipe : RecipeBase
   {
      #region MEMBERS

      #endregion //MEMBERS

      #region PROPERTIES

      /// <inheritdoc/>
      public override bool IsAttributeRecipe
      {
         get
         {
            return true;
         }
      }

      /// <summary>
      /// Gets/sets the object that converts the RecipeValues into a display string.
      /// E.g. convert to hex notation.
      /// </summary>
      public override System.Windows.Data.IMultiValueConverter Converter { get; set; }

      /// <inheritdoc/>
      public override bool CanDelete { get; } = true;

      #endregion //PROPERTIES

      #region CTORS

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="name">the name of the attribute</param>
      /// <param name="mandatory">if it is a non-removable attribute</param>
      public AttributeRecipe(string name, bool mandatory)
         : base()
      {
         // A mandatory attribute takes its cell template from its own name, e.g. "@min" or "@max";
         // an optional one is always edited as a string.
         Name = name;
         // This overwrites the initializer default of true, so only non-mandatory attributes can
         // be deleted.
         CanDelete = !mandatory;
         if (mandatory)
            DataTemplate = RecipeBase.DataTemplateForCell(name, null);
         else // always a string
            DataTemplate = RecipeBase.DataTemplateForCell(null, Ingredient.TypeSTRING);
         // Created last so the validator sees the final name and template.
         ValueValidator = ValueValidator.ForRecipe(this);
      }

      #endregion CTORS

      #region METHODS

      /// <summary>
      /// Called when the collection of recipe values changes.
      /// Keeps the AttributeRecipes' index ('un-indexer' collection) maintained.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="args"></param>
      protected override void OnValuesCollection_Changing(object sender, NotifyCollectionChangingEventArgs args)
      {
         // The sender is assumed to be the values collection; any other type throws here.
         ObservableCollectionEx<RecipeValue> ritems = (ObservableCollectionEx<RecipeValue>)sender;
         switch (args.Action)
         {
            case NotifyCollectionChangingAction.Add:
               // Items are read at StartIndex + i, so the event must be raised after the items are
               // in place.
               for (int i=0; i < args.Count; ++i)
               {
                  RecipeValue r = ritems[args.StartIndex + i];     //insert as part of master list
                  // Unsubscribing first keeps a value that is added twice from getting two
                  // handlers and double notifications.
                  r.PropertyChanged -= Attribute_PropertyChanged;
                  r.PropertyChanged += Attribute_PropertyChanged;
                  // Keyed by ingredient id; a second value for the same ingredient replaces the
                  // first in the index.
                  _indexer[r.Ingredient.ObjectId] = r;
               }
               break;
            case NotifyCollectionChangingAction.Remove:
               for (int i = 0; i < args.Count; ++i)
               {
                  // Removal reads the items at their old positions, so the event must be raised
                  // before they leave the collection.
                  RecipeValue r = ritems[args.StartIndex + i];
                  r.PropertyChanged -= Attribute_PropertyChanged;
                  _indexer.Remove(r.Ingredient.ObjectId);
               }
               break;
         }
      }

      private void Attribute_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
      {
         // Only raw value edits mark the recipe modified; other property changes are ignored.
         if (e.PropertyName == nameof(RecipeValue.RawValue))
            IsModified = true;  
      }

      #endregion METHODS
   }
}
