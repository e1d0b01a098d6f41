/*
 * Watches a set of toolbox components and keeps at most one selected. When a component reports
 * IsSelected turning true, every other component is cleared and ToolSelected is raised for it.
 */
namespace Jalvador.SharedLibrary
{
    using System.ComponentModel;

    public delegate void ToolSelectedEventHandler(object sender, IToolBoxComponent component);

    public class ToolBoxComponentListener
    {
        public void AddComponent(IToolBoxComponent component)
        {
            component.PropertyChanged += component_PropertyChanged;

            _components.Add(component);
        }

        public void RemoveComponent(IToolBoxComponent component)
        {
            // Unsubscribing stops a removed component from clearing the selection of the remaining
            // ones.
            component.PropertyChanged -= component_PropertyChanged;

            _components.Remove(component);
        }

        public event ToolSelectedEventHandler ToolSelected;

        public ObservableCollectionEx<IToolBoxComponent> Components
        {
            get { return _components; }
        }

        private void component_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property name is compared as a literal string, so it must match the component's
            // notification exactly.
            if (e.PropertyName == @"IsSelected")
            {
                var item = sender as IToolBoxComponent;

                if (item != null && item.IsSelected)
                {
                    // Clearing the others re-enters this handler for each of them, but their
                    // IsSelected is false, so the handler does nothing further.
                    foreach (var tool in _components)
                    {
                        if (tool != item)
                            tool.IsSelected = false;
                    }
                    OnToolSelected(item);
                }
            }
        }

        private void OnToolSelected(IToolBoxComponent component)
        {
            if (ToolSelected != null)
            {
                ToolSelected(this, component);
            }
        }

        private ObservableCollectionEx<IToolBoxComponent> _components = new ObservableCollectionEx<IToolBoxComponent>();
    }
}
