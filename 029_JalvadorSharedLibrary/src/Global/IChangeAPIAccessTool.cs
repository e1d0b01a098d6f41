/*
 * A single operation that sets a binding target's API access level through a given variable
 * editor.
 */
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.SharedLibrary.Global
{
  public interface IChangeAPIAccessTool
  {
    void ChangeAPIAccess(IVariableEditor editor, IBindingTarget var, apiaccess_t selectedValue);
  }
}
