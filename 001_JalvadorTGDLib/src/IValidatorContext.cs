/*
 * Gives validation code a view of the HMI design being checked: pages, controls, panels, their
 * properties, variables and events, binding modes and fonts, plus controller checks through MC.
 * ValidatableBase.ValidateAgainst passes one instance unchanged down the whole node tree. Most
 * Has* methods take a caller's error list next to their boolean result, and several also return
 * the matched item's VariableType through an out parameter.
 */
using System.Collections.Generic;
using System.Drawing.Text;
using static Jalvador.CommunicationsLibrary.EDPROG;

namespace Jalvador.TGDLib
{
    public interface IValidatorContext
    {
        /// <summary>
        /// Controller-side checks such as program, variable and index validity go through this
        /// object rather than the HMI design.
        /// </summary>
        IMCValidator MC { get; }
        bool HasPage(string pageName);
        IEnumerable<string> PageNames { get; }
        IEnumerable<string> GetVariablesOf(string pageName, string componentName);
        bool HasControl(string controlName, List<string> error);
        bool HasPanel(string panelName, List<string> error);
        bool HasControlProperty(string controlName, string propertyName, bool bindableOnly,
            out VariableType valueType, List<string> error);
        bool HasControlVariable(string controlName, string variableName, out VariableType valueType, List<string> error);
        bool HasControlPropertyOrVariable(string controlName, string propVarName, bool bindableOnly, out VariableType valueType,
            out bool isVariable, List<string> error);
        IEnumerable<System.Tuple<string, string, object>> EnumPropertiesOfControl(string controlName, bool bindableOnly, object marker = null);
        IEnumerable<System.Tuple<string, string, object>> EnumVariablesOfControl(string controlName, object marker = null);
        bool HasControlEvent(string controlName, string eventName, List<string> error);
        /// <summary>
        /// The result can be HMIBindingMode.None, which is -1 and so lower than ReadOnly.
        /// </summary>
        HMIBindingMode GetAllowedBindingMode(string controlName, string propertyName);
        string GetDefaultWriteEvent(string controlName, string propertyName);
        bool IsValueValidForControlProperty(string value, string controlName, string propertyName);
        FontCollection Fonts { get; }
    }
}
