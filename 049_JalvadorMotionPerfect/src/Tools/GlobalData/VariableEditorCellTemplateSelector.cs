/*
 * Chooses the template for a row by its kind and nesting. Placeholders get an empty cell, and data
 * types and top-level variables get the parent template. Top-level type members and nested
 * variables get the member template, and nested type members get the sub-element template.
 */
namespace Jalvador.MotionPerfect.Tools.GlobalData
{
    using System.Windows;
    using System.Windows.Controls;
    using Jalvador.SharedLibrary.Global;

    public class VariableEditorCellTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ParentTemplate { get; set; }

        public DataTemplate MemberTemplate { get; set; }

        public DataTemplate VariableSubElementTemplate { get; set; }

        public DataTemplate EmptyElementTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is DataTypeNewItemPlaceHolder || item is DataTypeVariableNewItemPlaceHolder || item is VariableNewItemPlaceHolder)
                return EmptyElementTemplate;

            if(item is DataType)
                return ParentTemplate;

            if(item is DataTypeMember member)
            {
                if(member.HasParent)
                    return VariableSubElementTemplate;

                return MemberTemplate;
            }

            if(item is BaseVariable variable)
            {
                if(variable.HasParent)
                    return MemberTemplate;

                return ParentTemplate;
            }

            // Any other item gets no template from this selector.
            return null;
        }
    }
}
