/*
 * Reports a variable binding whose index has not been set. It keeps the allowed minimum and
 * maximum index so that the description can show the valid range to the user.
 */
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary.Global;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public class CI_BindingIndexNotSet : CI_BindingIssueBase
    {
        private int _minimumIndex = -1;
        private int _maximumIndex = -1;
        public CI_BindingIndexNotSet(IBindingTarget var, VariableBinding binding, int minimumIndex, int maximumIndex) : base(var, binding, true)
        {
            _minimumIndex = minimumIndex;
            _maximumIndex = maximumIndex;
        }

        public override string Description
        {
            get
            {
                // With no variable or no binding there is nothing to name, so the description is
                // an empty string.
                if (_var != null && _binding != null)
                    return string.Format(Localizable.CI_BindingIndexNotSet_Description, _var.VariablePath, _binding.Title, _minimumIndex, _maximumIndex);

                return string.Empty;
            }
        }
    }
}
