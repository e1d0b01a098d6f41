/*
 * Declares the enums and contracts that TGD controls are built and checked with: binding and
 * resize modes, value-scaling axes, a context for looking up sibling controls, images and fonts,
 * and IMCValidator, which converts and checks TGD action and MC source text against the
 * controller's programs, variables, tags and index ranges. Validators reach an IMCValidator
 * through IValidatorContext.MC.
 */
using System.Collections.Generic;
using System.Drawing.Text;
using static Jalvador.CommunicationsLibrary.EDPROG;

namespace Jalvador.TGDLib
{
    public enum HMIBindingMode
    {
        /// <summary>
        /// No binding is allowed (an unknown control or property), below ReadOnly so that a mode
        /// limited to it is none (this build's own value).
        /// </summary>
        None = -1,
        /// <summary>
        /// ReadOnly is 0 and ReadWrite is 1, so a larger value allows more binding.
        /// </summary>
        ReadOnly,
        ReadWrite,
    }

    public enum HMIResizeMode
    {
        /// <summary>
        /// NoMove is 0, so default(HMIResizeMode) is NoMove; the other two members have explicit
        /// values.
        /// </summary>
        NoMove,
        Center = 2,
        Scale = 3,
    }

    /// <summary>
    /// Identifies axis part of TGD control that can be scaled
    /// </summary>
    public enum HMIValueScaing
    {
        None,
        Horizontal,
        Vertical,
        /// <summary>
        /// Both is numerically 3, the same as Horizontal | Vertical, although the enum is not
        /// marked Flags.
        /// </summary>
        Both,
    }

    public interface IControlContext
    {
        /// <summary>
        /// Returns object, so callers must cast the result to the control type they expect.
        /// </summary>
        object FindSiblingControl(string name);
        System.Drawing.Bitmap FindImage(string name);

        event ImageUpdatedHandler ImageUpdated;
        /// <summary>
        /// Takes the same old and new image pair as ImageUpdatedHandler, the delegate type of the
        /// ImageUpdated event.
        /// </summary>
        void FireImageUpdated(System.Drawing.Image oldImage, System.Drawing.Image newImage);
        FontCollection FontCollection { get; }
    }
    public delegate void ImageUpdatedHandler(System.Drawing.Image oldImage, System.Drawing.Image newImage);

    public interface IMCValidator
    {
        /// <summary>
        /// These four methods convert in both directions between expression text and the TGD action
        /// and MC source string forms.
        /// </summary>
        string TGDActionToExpression(string tgdAction);
        string ExpressionToTGDAction(string expr);
        string MCSourceToExpression(string tgdMcSource);
        string ExpressionToMCSource(string expr);

        /// <summary>
        /// Returns an IValidatable, so the parsed action or source can be checked through
        /// ValidateAgainst like any other node.
        /// </summary>
        IValidatable TGDActionToValidatable(string tgdAction);
        IValidatable MCSourceToValidatable(string tgdMcSource);

        /// <summary>
        /// Reports the variable's type through valueType alongside the found flag.
        /// </summary>
        bool HasGlobalHmiVariable(string varName, out VariableType valueType);
        IEnumerable<string> GlobalVariables { get; }
        bool IsValueValidForGlobalVariable(string value, string variableName);
        IEnumerable<string> HmiTags { get; }
        bool HasHmiTag(string varName);

        bool HasProgram(string programName);
        IEnumerable<string> ProgramNames { get; }
        bool HasVariable(string programName, string variableName);
        bool IsProgramCompiled(string programName, bool compile);
        /// <summary>
        /// Each Is*Valid method checks a single number against the range that its resource kind
        /// allows.
        /// </summary>
        bool IsAxisIndexValid(int number);
        bool IsVRIndexValid(int index);
        bool IsTABLEIndexValid(int index);
        bool IsINIndexValid(int index);
        bool IsAINIndexValid(int index);
        bool IsINRangeValid(int index, int endIndex);
        bool IsRefreshTimeValid(int milliseconds);
        bool IsSlotValid(int slot);
        bool IsProcessIDValid(int processID);
        IEnumerable<int> GetProcessIDs(bool addDefault);
        bool IsPortValid(int port);
        /// <summary>
        /// Checks if value is in range DV0-DV511
        /// </summary>
        bool IsDV_IndexValue(int index);
        IEnumerable<string> GetDV_Names(bool editableOnly);
        bool IsSystemVariableNameValid(string sysVariableName, string modifier, bool editableOnly);
        IEnumerable<string> GetSystemVariables(string modifier, bool editableOnly = false);

        IEnumerable<VariableEntry> GetProgramVariables(string progName, out string errorMessage);
        VariableEntry GetProgramVariable(string progName, string variableName, out string errorMessage);
        bool IsKeyPadInputTypeValid(string inputType);
        IEnumerable<string> GetKeyPadInputTypes(bool onlyWithEnterKey);

        int ControllerModificationsId { get; }
        Dictionary<string, List<string>> GetAxisParameterGroups(bool writableOnly);

        bool CanInputText(string controlTypeName);

        /// <summary>
        /// Takes the IValidatorContext as well, so command checks can resolve HMI controls, and
        /// adds to a list that the caller supplies.
        /// </summary>
        bool IsCommandValid(IValidatorContext validator, string cmd, string contextControlName, bool testViaPrint, List<string> errorReport);
        bool IsLocalFunction(string functionName, bool writableOnly);
        bool IsHmiLocalVarIndexValid(int index);
    }
}
