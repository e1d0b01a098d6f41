/*
 * Chooses the cell template for an initial-value column. Placeholder rows and data type rows get
 * an empty cell. Simple, non-array members and variables get an editor template looked up by
 * DataTemplateName. Other entries get either the empty template or the parent template.
 */
namespace Jalvador.MotionPerfect.Tools.GlobalData
{
    using System.Windows;
    using System.Windows.Controls;
    using Jalvador.SharedLibrary.Global;
    using Jalvador.SharedLibrary;

    public class IntialValueEditorCellTemplateSelector : DataTemplateSelector
    {
        public DataTemplate InitialValueParentTemplate { get; set; }

        public DataTemplate EmptyElementTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // DataType rows are caught here, so only members and variables reach the checks below.
            if (item is DataTypeNewItemPlaceHolder || item is DataTypeVariableNewItemPlaceHolder || item is DataType || item is VariableNewItemPlaceHolder)
                return EmptyElementTemplate;

            if (item is DataTypeStructureMember sm)
            {
                // A member with non-empty Dimensions is treated as compound even if its type is
                // simple, and falls through to the later branches.
                if (sm.TypeDefinition?.IsSimpleType == true && string.IsNullOrEmpty(sm.Dimensions))
                {
                    // The template comes from the resources of the nearest enclosing UserControl,
                    // so that control must define a resource keyed by each simple type's
                    // DataTemplateName.
                    UserControl parent = container.FindVisualParent<UserControl>();
                    return parent.Resources[sm.TypeDefinition.DataTemplateName] as DataTemplate;
                }
                else if (((DataTypeMember)sm).HasMembers && sm.Parent != null)
                {
                    // A nested member that has members of its own shows an empty cell; top-level
                    // or array members fall through to the parent template.
                    return EmptyElementTemplate;
                }

                return InitialValueParentTemplate;
            }

            // Variables follow the same rules as structure members.
            if(item is BaseVariable v)
            {
                if(v.TypeDefinition?.IsSimpleType == true && string.IsNullOrEmpty(v.Dimensions))
                {
                    UserControl parent = container.FindVisualParent<UserControl>();
                    return parent.Resources[v.TypeDefinition.DataTemplateName] as DataTemplate;
                }
                else if (v.HasMembers && v.Parent != null)
                {
                    return EmptyElementTemplate;
                }

                return InitialValueParentTemplate;
            }

            return EmptyElementTemplate;
        }
    }
}
