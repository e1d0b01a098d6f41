/*
 * Query contract that validation objects call to check names and values against the HMI being
 * edited and its controller. It covers controls with their properties, variables and events,
 * global HMI variables, pages, programs, numeric indexes, system variables, keypad input types,
 * commands and styles. Members that take a List<ValidationBase.Error> receive the caller's error
 * list, so a failed check adds its messages to the list that ValidateAgainst cleared at the start
 * of the run. ControlValidationBase passes its _error this way.
 */
using System;
using System.Collections.Generic;

using Jalvador.CommunicationsLibrary.EDPROG;
using Jalvador.HMIComponents.Editor;

namespace Jalvador.HMIComponents
{
  public interface IBindingAndEventActionValidator
  {
    HMIEditorControl EditorControl { get; }

    /// <summary>
    /// The answer comes back as a bool. Any messages go into errorReport, which callers expose
    /// through ValidationError.
    /// </summary>
    bool HasControl(string controlName, List<ValidationBase.Error> errorReport);
    bool HasPanel(string panelName, List<ValidationBase.Error> errorReport);
    bool HasGlobalHMIVariable(string varName, out VariableType valueType);

    IEnumerable<string> GlobalVariables { get; }
    IEnumerable<System.Windows.Forms.Control> Controls { get; }

    /// <summary>
    /// As with every out parameter, an implementation must assign valueType on every return path,
    /// including a failed lookup.
    /// </summary>
    bool HasControlProperty(string controlName, string propertyName, bool bindableOnly,
                            out VariableType valueType, List<ValidationBase.Error> errorReport);
    bool HasControlVariable(string controlName, string variableName,
                            out VariableType valueType, List<ValidationBase.Error> errorReport);
    bool HasControlPropertyOrVariable(string controlName, string propVarName, bool bindableOnly,
                                      out VariableType valueType, out bool isVariable,
                                      List<ValidationBase.Error> errorReport);

    IEnumerable<Tuple<string, string, object>> EnumPropertiesOfControl(string controlName, bool bindableOnly, object marker);
    IEnumerable<Tuple<string, string, object>> EnumVariablesOfControl(string controlName, object marker);

    bool HasControlEvent(string controlName, string eventName, List<ValidationBase.Error> errorReport);
    TGDLib.HMIBindingMode GetAllowedBindingMode(string controlName, string propertyName);
    string GetDefaultWriteEvent(string controlName, string propertyName);
    bool IsValueValidForControlProperty(string value, string controlName, string propertyName);
    bool IsValueValidForGlobalVariable(string value, string variableName);

    bool HasPage(string pageName);
    IEnumerable<string> PageNames { get; }

    bool HasProgram(string programName);
    bool HasVariable(string programName, string variableName);
    bool IsProgramCompiled(string programName, bool compile);

    bool IsAxisIndexValid(int number);
    bool IsVRIndexValid(int index);
    bool IsTABLEIndexValid(int index);
    bool IsINIndexValid(int index);
    bool IsINRangeValid(int index, int endIndex);
    bool IsRefreshTimeValid(int milliseconds);
    bool IsSlotValid(int slot);
    bool IsProcessIDValid(int processID);
    IEnumerable<int> GetProcessIDs(bool addDefault);
    bool IsPortValid(int port);

    bool IsSystemVariableNameValid(string sysVariableName, string modifier, bool editableOnly);
    IEnumerable<string> GetSystemVariables(string modifier, bool editableOnly);

    IEnumerable<string> ProgramNames { get; }
    IEnumerable<VariableEntry> GetProgramVariables(string progName);

    IEnumerable<TypeUIInfo> GetMCSourceTypes(IList<Type> ignore);

    bool IsKeyPadInputTypeValid(string inputType);
    IEnumerable<string> GetKeyPadInputTypes(bool onlyWithEnterKey);

    /// <summary>
    /// Besides the bool verdict, this check hands back canCacheResult as an out flag that the
    /// caller reads with the result.
    /// </summary>
    bool IsCommandValid(string cmd, string contextControlName, bool testViaPrint, out bool canCacheResult,
                        List<ValidationBase.Error> errorReport);

    int ControllerModificationsId { get; }

    Dictionary<string, List<string>> GetAxisParameterGroups(bool writableOnly);
    bool CanInputText(string controlTypeName);

    IEnumerable<Tuple<ContentHost, IEnumerable<BaseLib.INamed>>> GetApplicableStyles(ContentHost host);
    /// <summary>
    /// Unlike the list-based checks, this one reports its reason through the out errorMessage
    /// string.
    /// </summary>
    bool IsValidStyleName(ContentHost forControl, string styleName, BaseLib.INamed exceptStyle, out string errorMessage);
  }
}
