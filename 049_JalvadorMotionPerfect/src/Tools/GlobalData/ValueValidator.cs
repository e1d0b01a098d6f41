/*
 * A WPF validation rule for editable member values. The culture-only overload always accepts. The
 * owner-aware overload checks a TextBoxWithUpDown's text against the type definition of its bound
 * structure member.
 */
using System.Globalization;
using System.Windows.Controls;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;

namespace Jalvador.MotionPerfect.Tools.GlobalData
{
    public class ValueValidator : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return new ValidationResult(true, null);;
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo, System.Windows.Data.BindingExpressionBase owner)
        {
            var txtBox = owner.Target as TextBoxWithUpDown;
            // Only TextBoxWithUpDown targets are checked, and their DataContext must be a
            // DataTypeStructureMember. Any other target reaches the base overload, which calls the
            // two-argument Validate and so accepts.
            if ((txtBox != null) && !((txtBox.DataContext as DataTypeStructureMember).TypeDefinition.IsValid(value.ToString())))
            {
                return new ValidationResult(false, SharedLibrary.Properties.Localizable.StrOutOfBoundries);
            }
            return base.Validate(value, cultureInfo, owner);
        }


    }
}
