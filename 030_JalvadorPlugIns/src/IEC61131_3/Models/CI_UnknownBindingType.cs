/*
 * Reuses the unsupported-binding-type issue for a binding of unknown type. It passes false and its
 * own description text to the base class.
 */
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary.Global;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public class CI_UnknownBindingType : CI_BindingTypeNotSupported
    {
        public CI_UnknownBindingType(IBindingTarget var, VariableBinding binding) : base(var, binding, false, Localizable.CI_UnknownBindingType_Description)
        {
        }
    }
}
