/*
 * Chooses the editor template for a member descriptor. The descriptor's own EditorTemplate wins;
 * otherwise resources reachable from the container are looked up by string key, by type name for
 * properties and by a fixed key for events.
 */
namespace Jalvador.SharedLibrary
{
    public class PropertyEditorTemplateSelector : System.Windows.Controls.DataTemplateSelector
    {
        /// <summary>
        /// One shared instance; the selector has no instance fields, so it can be reused.
        /// </summary>
        private static PropertyEditorTemplateSelector _instance = new PropertyEditorTemplateSelector();
        public static PropertyEditorTemplateSelector Instance
        {
            get { return _instance; }
        }

        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            IMemberItemDescriptor mid = item as IMemberItemDescriptor;
            // Items that are not member descriptors, and containers that are not framework
            // elements, get no template.
            if (mid == null) return null;

            System.Windows.FrameworkElement fe = container as System.Windows.FrameworkElement;
            if (fe == null) return null;

            System.Windows.DataTemplate tem = mid.EditorTemplate;
            if (tem != null) return tem;

            IPropertyItemDescriptor pid = item as IPropertyItemDescriptor;
            if (pid != null)
            {
                return FindPropertyDataTemplate(pid, fe);
            }

            IEventItemDescriptor eid = item as IEventItemDescriptor;
            if (eid != null)
            {
                return FindEventDataTemplate(eid, fe);
            }

            return null;
        }

        /// <summary>
        /// Walks from the property type up through its base types before using the fallback key.
        /// For an int property the keys tried are System.Int32, System.ValueType, System.Object,
        /// then defaultProperty, so resources need these full names as string keys.
        /// </summary>
        private System.Windows.DataTemplate FindPropertyDataTemplate(IPropertyItemDescriptor pid, System.Windows.FrameworkElement fe)
        {
            System.Type t = pid.Type;
            System.Windows.DataTemplate tem = TryFindDataTemplate(fe, t);
            while (tem == null && t.BaseType != null)
            {
                t = t.BaseType;
                tem = TryFindDataTemplate(fe, t);
            }
            if (tem == null) tem = TryFindDataTemplate(fe, "defaultProperty");
            return tem;
        }

        private System.Windows.DataTemplate FindEventDataTemplate(IEventItemDescriptor eid, System.Windows.FrameworkElement fe)
        {
            return TryFindDataTemplate(fe, "defaultEvent");
        }

        private System.Windows.DataTemplate TryFindDataTemplate(System.Windows.FrameworkElement fe, object baseKey)
        {
            // TryFindResource searches upward from the container and then the application
            // resources; a resource under the key that is not a DataTemplate counts as not found.
            string key = baseKey.ToString();
            return fe.TryFindResource(key) as System.Windows.DataTemplate;
        }
    }
}
