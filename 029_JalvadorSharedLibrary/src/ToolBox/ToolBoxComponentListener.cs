using System.ComponentModel;

namespace Jalvador.SharedLibrary.ToolBox
{
   /// <summary>
   /// Helper class for monitoring the selected tool in a collection of IToolBoxComponents.
   /// </summary>
   public class ToolBoxComponentListener
   {
      // Components to monitor
      private ObservableCollectionEx<IToolBoxComponent> _components = new ObservableCollectionEx<IToolBoxComponent>();

      /// <summary>
      /// The constructor.
      /// </summary>
      public ToolBoxComponentListener()
      {
         // Set up monitoring for changes in collection
         _components.CollectionChanging += OnComponentsCollectionChanging;
      }

      /// <summary>
      /// Processes a collection change, making sure that we are monitoring for tool selection on added items
      /// and removing that monitoring for removed items.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="args"></param>
      private void OnComponentsCollectionChanging(object sender, NotifyCollectionChangingEventArgs args)
      {
         // Only Add and Remove are handled, so items that arrive or leave by any other action keep
         // or lack the selection hook as they were.
         switch (args.Action)
         {
            case NotifyCollectionChangingAction.Add:
               // The range StartIndex to StartIndex + Count is read straight from _components, so
               // those positions must hold the affected items when this event is raised;
               // StartIndex 2 and Count 3 hook items 2, 3 and 4.
               for (int i = args.StartIndex, n = args.StartIndex + args.Count; i < n; i++)
               {
                  _components[i].PropertyChanged += component_PropertyChanged;
               }
               break;

            case NotifyCollectionChangingAction.Remove:
               // Unhooking uses the same index range, so the removed items must still be in
               // _components when this event is raised, or the wrong items lose their handler.
               for (int i = args.StartIndex, n = args.StartIndex + args.Count; i < n; i++)
               {
                  _components[i].PropertyChanged -= component_PropertyChanged;
               }
               break;
         }
      }

      /// <summary>
      /// The tool components to monitor
      /// </summary>
      public ObservableCollectionEx<IToolBoxComponent> Components
      {
         get { return _components; }
      }

      /// <summary>
      /// Handles changes in a component's properties so that it can tell when a tool has been selected.
      /// When that happens it will unselect all other tools and notify that a tool as been selected.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void component_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         // Other property changes are ignored, so only a selection change can deselect siblings or
         // raise ToolSelected.
         if (e.PropertyName == nameof(IToolBoxComponent.IsSelected))
         {
            // Check the tool that just changed  to see if it has been selected
            if (sender is IToolBoxComponent component && component.IsSelected)
            {
               // Deselect all other tools
               foreach (IToolBoxComponent comp in _components)
               {
                  // Setting the others to false raises IsSelected changes again, but those carry
                  // false and stop at the IsSelected check, so the loop does not recurse.
                  if (comp != component)
                  {
                     comp.IsSelected = false;
                  }
               }

               // Notify the selection
               OnToolSelected(component);
            }
         }
      }

      /// <summary>
      /// Called when a tool has been selected
      /// </summary>
      /// <param name="component">The tool that was selected</param>
      private void OnToolSelected(IToolBoxComponent component)
      {
         // Raised after the siblings are cleared, so handlers see at most one selected tool in
         // this collection.
         ToolSelected?.Invoke(this, component);
      }

      /// <summary>
      /// Raised when a tool has been selected.
      /// </summary>
      public event ToolSelectedEventHandler ToolSelected;
   }
}
