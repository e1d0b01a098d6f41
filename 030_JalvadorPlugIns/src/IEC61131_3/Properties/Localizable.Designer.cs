namespace Jalvador.PlugIns.IEC61131_3.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public partial class Localizable {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Localizable() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Jalvador.PlugIns.IEC61131_3.Properties.Localizable", typeof(Localizable).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AnalogInput {
            get {
                return ResourceManager.GetString("AnalogInput", resourceCulture);
            }
        }
        
        public static string AnalogOutput {
            get {
                return ResourceManager.GetString("AnalogOutput", resourceCulture);
            }
        }
        
        public static string CI_BindingBitIndexOutOfRange_Description {
            get {
                return ResourceManager.GetString("CI_BindingBitIndexOutOfRange_Description", resourceCulture);
            }
        }
        
        public static string CI_BindingIndexNotSet_Description {
            get {
                return ResourceManager.GetString("CI_BindingIndexNotSet_Description", resourceCulture);
            }
        }
        
        public static string CI_BindingIndexOutOfRange_Action {
            get {
                return ResourceManager.GetString("CI_BindingIndexOutOfRange_Action", resourceCulture);
            }
        }
        
        public static string CI_BindingIndexOutOfRange_Description {
            get {
                return ResourceManager.GetString("CI_BindingIndexOutOfRange_Description", resourceCulture);
            }
        }
        
        public static string CI_DuplicatedSystemTypes_0 {
            get {
                return ResourceManager.GetString("CI_DuplicatedSystemTypes_0", resourceCulture);
            }
        }
        
        public static string CI_IOPointNotFound_Action {
            get {
                return ResourceManager.GetString("CI_IOPointNotFound_Action", resourceCulture);
            }
        }
        
        public static string CI_IOPointNotFound_Description {
            get {
                return ResourceManager.GetString("CI_IOPointNotFound_Description", resourceCulture);
            }
        }
        
        public static string CI_MissingType_Action {
            get {
                return ResourceManager.GetString("CI_MissingType_Action", resourceCulture);
            }
        }
        
        public static string CI_MissingType_Description {
            get {
                return ResourceManager.GetString("CI_MissingType_Description", resourceCulture);
            }
        }
        
        public static string CI_MissingType_Notes {
            get {
                return ResourceManager.GetString("CI_MissingType_Notes", resourceCulture);
            }
        }
        
        public static string CI_MoveRetainVariableToTask_Action {
            get {
                return ResourceManager.GetString("CI_MoveRetainVariableToTask_Action", resourceCulture);
            }
        }
        
        public static string CI_MoveRetainVariableToTask_Description {
            get {
                return ResourceManager.GetString("CI_MoveRetainVariableToTask_Description", resourceCulture);
            }
        }
        
        public static string CI_NotSupportedFunctionBlock_Action {
            get {
                return ResourceManager.GetString("CI_NotSupportedFunctionBlock_Action", resourceCulture);
            }
        }
        
        public static string CI_NotSupportedFunctionBlock_Description {
            get {
                return ResourceManager.GetString("CI_NotSupportedFunctionBlock_Description", resourceCulture);
            }
        }
        
        public static string CI_NotSupportedIOMode_Action {
            get {
                return ResourceManager.GetString("CI_NotSupportedIOMode_Action", resourceCulture);
            }
        }
        
        public static string CI_NotSupportedIOMode_Description {
            get {
                return ResourceManager.GetString("CI_NotSupportedIOMode_Description", resourceCulture);
            }
        }
        
        public static string CI_NotSupportedVarGroup_Action {
            get {
                return ResourceManager.GetString("CI_NotSupportedVarGroup_Action", resourceCulture);
            }
        }
        
        public static string CI_NotSupportedVarGroup_Description {
            get {
                return ResourceManager.GetString("CI_NotSupportedVarGroup_Description", resourceCulture);
            }
        }
        
        public static string CI_StaticBinding_Action {
            get {
                return ResourceManager.GetString("CI_StaticBinding_Action", resourceCulture);
            }
        }
        
        public static string CI_StaticBinding_Description_Format {
            get {
                return ResourceManager.GetString("CI_StaticBinding_Description_Format", resourceCulture);
            }
        }
        
        public static string CI_UnknownBindingType_Action {
            get {
                return ResourceManager.GetString("CI_UnknownBindingType_Action", resourceCulture);
            }
        }
        
        public static string CI_UnknownBindingType_Description {
            get {
                return ResourceManager.GetString("CI_UnknownBindingType_Description", resourceCulture);
            }
        }
        
        public static string Cmd_Add_AI {
            get {
                return ResourceManager.GetString("Cmd_Add_AI", resourceCulture);
            }
        }
        
        public static string Cmd_Add_AO {
            get {
                return ResourceManager.GetString("Cmd_Add_AO", resourceCulture);
            }
        }
        
        public static string Cmd_Add_DI {
            get {
                return ResourceManager.GetString("Cmd_Add_DI", resourceCulture);
            }
        }
        
        public static string Cmd_Add_DO {
            get {
                return ResourceManager.GetString("Cmd_Add_DO", resourceCulture);
            }
        }
        
        public static string Cmd_Add_TABLE {
            get {
                return ResourceManager.GetString("Cmd_Add_TABLE", resourceCulture);
            }
        }
        
        public static string Cmd_Add_VR {
            get {
                return ResourceManager.GetString("Cmd_Add_VR", resourceCulture);
            }
        }
        
        public static string Cmd_AddBitField {
            get {
                return ResourceManager.GetString("Cmd_AddBitField", resourceCulture);
            }
        }
        
        public static string Cmd_AddEnumeration {
            get {
                return ResourceManager.GetString("Cmd_AddEnumeration", resourceCulture);
            }
        }
        
        public static string Cmd_AddInput {
            get {
                return ResourceManager.GetString("Cmd_AddInput", resourceCulture);
            }
        }
        
        public static string Cmd_AddLibrary {
            get {
                return ResourceManager.GetString("Cmd_AddLibrary", resourceCulture);
            }
        }
        
        public static string Cmd_AddNewProgram {
            get {
                return ResourceManager.GetString("Cmd_AddNewProgram", resourceCulture);
            }
        }
        
        public static string Cmd_AddNewValue {
            get {
                return ResourceManager.GetString("Cmd_AddNewValue", resourceCulture);
            }
        }
        
        public static string Cmd_AddOutput {
            get {
                return ResourceManager.GetString("Cmd_AddOutput", resourceCulture);
            }
        }
        
        public static string Cmd_AddPrivate {
            get {
                return ResourceManager.GetString("Cmd_AddPrivate", resourceCulture);
            }
        }
        
        public static string Cmd_AddProject {
            get {
                return ResourceManager.GetString("Cmd_AddProject", resourceCulture);
            }
        }
        
        public static string Cmd_AddRecipe {
            get {
                return ResourceManager.GetString("Cmd_AddRecipe", resourceCulture);
            }
        }
        
        public static string Cmd_AddSpyList {
            get {
                return ResourceManager.GetString("Cmd_AddSpyList", resourceCulture);
            }
        }
        
        public static string Cmd_AddStructure {
            get {
                return ResourceManager.GetString("Cmd_AddStructure", resourceCulture);
            }
        }
        
        public static string Cmd_AddType {
            get {
                return ResourceManager.GetString("Cmd_AddType", resourceCulture);
            }
        }
        
        public static string Cmd_Build {
            get {
                return ResourceManager.GetString("Cmd_Build", resourceCulture);
            }
        }
        
        public static string Cmd_ChangeBlock {
            get {
                return ResourceManager.GetString("Cmd_ChangeBlock", resourceCulture);
            }
        }
        
        public static string Cmd_Connect {
            get {
                return ResourceManager.GetString("Cmd_Connect", resourceCulture);
            }
        }
        
        public static string Cmd_ConvertGlobal {
            get {
                return ResourceManager.GetString("Cmd_ConvertGlobal", resourceCulture);
            }
        }
        
        public static string Cmd_ConvertTask {
            get {
                return ResourceManager.GetString("Cmd_ConvertTask", resourceCulture);
            }
        }
        
        public static string Cmd_CopyType {
            get {
                return ResourceManager.GetString("Cmd_CopyType", resourceCulture);
            }
        }
        
        public static string Cmd_Debug_AddToNewSpyList {
            get {
                return ResourceManager.GetString("Cmd_Debug_AddToNewSpyList", resourceCulture);
            }
        }
        
        public static string Cmd_Debug_AddToSpyList {
            get {
                return ResourceManager.GetString("Cmd_Debug_AddToSpyList", resourceCulture);
            }
        }
        
        public static string Cmd_Debug_AddWatch {
            get {
                return ResourceManager.GetString("Cmd_Debug_AddWatch", resourceCulture);
            }
        }
        
        public static string Cmd_Debug_OnlineChange {
            get {
                return ResourceManager.GetString("Cmd_Debug_OnlineChange", resourceCulture);
            }
        }
        
        public static string Cmd_Debug_Pause {
            get {
                return ResourceManager.GetString("Cmd_Debug_Pause", resourceCulture);
            }
        }
        
        public static string Cmd_Debug_Run {
            get {
                return ResourceManager.GetString("Cmd_Debug_Run", resourceCulture);
            }
        }
        
        public static string Cmd_Debug_ShowNextStatement {
            get {
                return ResourceManager.GetString("Cmd_Debug_ShowNextStatement", resourceCulture);
            }
        }
        
        public static string Cmd_Debug_Step {
            get {
                return ResourceManager.GetString("Cmd_Debug_Step", resourceCulture);
            }
        }
        
        public static string Cmd_Debug_StepIn {
            get {
                return ResourceManager.GetString("Cmd_Debug_StepIn", resourceCulture);
            }
        }
        
        public static string Cmd_Debug_StepOut {
            get {
                return ResourceManager.GetString("Cmd_Debug_StepOut", resourceCulture);
            }
        }
        
        public static string Cmd_Debug_StepOver {
            get {
                return ResourceManager.GetString("Cmd_Debug_StepOver", resourceCulture);
            }
        }
        
        public static string Cmd_Debug_Stop {
            get {
                return ResourceManager.GetString("Cmd_Debug_Stop", resourceCulture);
            }
        }
        
        public static string Cmd_Debug_ToggleBkp {
            get {
                return ResourceManager.GetString("Cmd_Debug_ToggleBkp", resourceCulture);
            }
        }
        
        public static string Cmd_Delete {
            get {
                return ResourceManager.GetString("Cmd_Delete", resourceCulture);
            }
        }
        
        public static string Cmd_DeleteValue {
            get {
                return ResourceManager.GetString("Cmd_DeleteValue", resourceCulture);
            }
        }
        
        public static string Cmd_DelInput {
            get {
                return ResourceManager.GetString("Cmd_DelInput", resourceCulture);
            }
        }
        
        public static string Cmd_DelOutput {
            get {
                return ResourceManager.GetString("Cmd_DelOutput", resourceCulture);
            }
        }
        
        public static string Cmd_DelPrivate {
            get {
                return ResourceManager.GetString("Cmd_DelPrivate", resourceCulture);
            }
        }
        
        public static string Cmd_DisplayGrid {
            get {
                return ResourceManager.GetString("Cmd_DisplayGrid", resourceCulture);
            }
        }
        
        public static string Cmd_Edit {
            get {
                return ResourceManager.GetString("Cmd_Edit", resourceCulture);
            }
        }
        
        public static string Cmd_Edit_ClearBookmarks {
            get {
                return ResourceManager.GetString("Cmd_Edit_ClearBookmarks", resourceCulture);
            }
        }
        
        public static string Cmd_Edit_Copy {
            get {
                return ResourceManager.GetString("Cmd_Edit_Copy", resourceCulture);
            }
        }
        
        public static string Cmd_Edit_Cut {
            get {
                return ResourceManager.GetString("Cmd_Edit_Cut", resourceCulture);
            }
        }
        
        public static string Cmd_Edit_GoToDefinition {
            get {
                return ResourceManager.GetString("Cmd_Edit_GoToDefinition", resourceCulture);
            }
        }
        
        public static string Cmd_Edit_NextBookmark {
            get {
                return ResourceManager.GetString("Cmd_Edit_NextBookmark", resourceCulture);
            }
        }
        
        public static string Cmd_Edit_Paste {
            get {
                return ResourceManager.GetString("Cmd_Edit_Paste", resourceCulture);
            }
        }
        
        public static string Cmd_Edit_PrevBookmark {
            get {
                return ResourceManager.GetString("Cmd_Edit_PrevBookmark", resourceCulture);
            }
        }
        
        public static string Cmd_Edit_Print {
            get {
                return ResourceManager.GetString("Cmd_Edit_Print", resourceCulture);
            }
        }
        
        public static string Cmd_Edit_Redo {
            get {
                return ResourceManager.GetString("Cmd_Edit_Redo", resourceCulture);
            }
        }
        
        public static string Cmd_Edit_Save {
            get {
                return ResourceManager.GetString("Cmd_Edit_Save", resourceCulture);
            }
        }
        
        public static string Cmd_Edit_SelectAll {
            get {
                return ResourceManager.GetString("Cmd_Edit_SelectAll", resourceCulture);
            }
        }
        
        public static string Cmd_Edit_SwapItemStyle {
            get {
                return ResourceManager.GetString("Cmd_Edit_SwapItemStyle", resourceCulture);
            }
        }
        
        public static string Cmd_Edit_ToggleBookmark {
            get {
                return ResourceManager.GetString("Cmd_Edit_ToggleBookmark", resourceCulture);
            }
        }
        
        public static string Cmd_Edit_Undo {
            get {
                return ResourceManager.GetString("Cmd_Edit_Undo", resourceCulture);
            }
        }
        
        public static string Cmd_ExecutableInfo {
            get {
                return ResourceManager.GetString("Cmd_ExecutableInfo", resourceCulture);
            }
        }
        
        public static string Cmd_ExecutionOrder {
            get {
                return ResourceManager.GetString("Cmd_ExecutionOrder", resourceCulture);
            }
        }
        
        public static string Cmd_ExportEncryptedTask {
            get {
                return ResourceManager.GetString("Cmd_ExportEncryptedTask", resourceCulture);
            }
        }
        
        public static string Cmd_ExportProgram {
            get {
                return ResourceManager.GetString("Cmd_ExportProgram", resourceCulture);
            }
        }
        
        public static string Cmd_ExportRecipeToFile {
            get {
                return ResourceManager.GetString("Cmd_ExportRecipeToFile", resourceCulture);
            }
        }
        
        public static string Cmd_ExportTypes {
            get {
                return ResourceManager.GetString("Cmd_ExportTypes", resourceCulture);
            }
        }
        
        public static string Cmd_IECCommandsHelp {
            get {
                return ResourceManager.GetString("Cmd_IECCommandsHelp", resourceCulture);
            }
        }
        
        public static string Cmd_IECHelp {
            get {
                return ResourceManager.GetString("Cmd_IECHelp", resourceCulture);
            }
        }
        
        public static string Cmd_ImportProgram {
            get {
                return ResourceManager.GetString("Cmd_ImportProgram", resourceCulture);
            }
        }
        
        public static string Cmd_ImportRecipeFromFile {
            get {
                return ResourceManager.GetString("Cmd_ImportRecipeFromFile", resourceCulture);
            }
        }
        
        public static string Cmd_ImportTypes {
            get {
                return ResourceManager.GetString("Cmd_ImportTypes", resourceCulture);
            }
        }
        
        public static string Cmd_InsertGlobal {
            get {
                return ResourceManager.GetString("Cmd_InsertGlobal", resourceCulture);
            }
        }
        
        public static string Cmd_InsertSettings {
            get {
                return ResourceManager.GetString("Cmd_InsertSettings", resourceCulture);
            }
        }
        
        public static string Cmd_IsRetain {
            get {
                return ResourceManager.GetString("Cmd_IsRetain", resourceCulture);
            }
        }
        
        public static string Cmd_Open {
            get {
                return ResourceManager.GetString("Cmd_Open", resourceCulture);
            }
        }
        
        public static string Cmd_OpenProgramVariables {
            get {
                return ResourceManager.GetString("Cmd_OpenProgramVariables", resourceCulture);
            }
        }
        
        public static string Cmd_OpenTypesEditor {
            get {
                return ResourceManager.GetString("Cmd_OpenTypesEditor", resourceCulture);
            }
        }
        
        public static string Cmd_OpenVariables {
            get {
                return ResourceManager.GetString("Cmd_OpenVariables", resourceCulture);
            }
        }
        
        public static string Cmd_PLCOpenHelp {
            get {
                return ResourceManager.GetString("Cmd_PLCOpenHelp", resourceCulture);
            }
        }
        
        public static string Cmd_ProjectSettings {
            get {
                return ResourceManager.GetString("Cmd_ProjectSettings", resourceCulture);
            }
        }
        
        public static string Cmd_RemoveProject {
            get {
                return ResourceManager.GetString("Cmd_RemoveProject", resourceCulture);
            }
        }
        
        public static string Cmd_Rename {
            get {
                return ResourceManager.GetString("Cmd_Rename", resourceCulture);
            }
        }
        
        public static string Cmd_RenameGlobalItem {
            get {
                return ResourceManager.GetString("Cmd_RenameGlobalItem", resourceCulture);
            }
        }
        
        public static string Cmd_RenameTaskItem {
            get {
                return ResourceManager.GetString("Cmd_RenameTaskItem", resourceCulture);
            }
        }
        
        public static string Cmd_RunOnProcess {
            get {
                return ResourceManager.GetString("Cmd_RunOnProcess", resourceCulture);
            }
        }
        
        public static string Cmd_SelectBlock {
            get {
                return ResourceManager.GetString("Cmd_SelectBlock", resourceCulture);
            }
        }
        
        public static string Cmd_SelectFunctionBlock {
            get {
                return ResourceManager.GetString("Cmd_SelectFunctionBlock", resourceCulture);
            }
        }
        
        public static string Cmd_SelectReplaceSymbol {
            get {
                return ResourceManager.GetString("Cmd_SelectReplaceSymbol", resourceCulture);
            }
        }
        
        public static string Cmd_SelectVar {
            get {
                return ResourceManager.GetString("Cmd_SelectVar", resourceCulture);
            }
        }
        
        public static string Cmd_SetAUTORUN {
            get {
                return ResourceManager.GetString("Cmd_SetAUTORUN", resourceCulture);
            }
        }
        
        public static string Cmd_Show_Breakpoints {
            get {
                return ResourceManager.GetString("Cmd_Show_Breakpoints", resourceCulture);
            }
        }
        
        public static string Cmd_Show_Toolbox {
            get {
                return ResourceManager.GetString("Cmd_Show_Toolbox", resourceCulture);
            }
        }
        
        public static string Cmd_ShowOrder {
            get {
                return ResourceManager.GetString("Cmd_ShowOrder", resourceCulture);
            }
        }
        
        public static string Cmd_ShowValueText {
            get {
                return ResourceManager.GetString("Cmd_ShowValueText", resourceCulture);
            }
        }
        
        public static string Cmd_Simulation {
            get {
                return ResourceManager.GetString("Cmd_Simulation", resourceCulture);
            }
        }
        
        public static string Cmd_Sort {
            get {
                return ResourceManager.GetString("Cmd_Sort", resourceCulture);
            }
        }
        
        public static string Cmd_JalvadorFunctionBlocksHelp {
            get {
                return ResourceManager.GetString("Cmd_JalvadorFunctionBlocksHelp", resourceCulture);
            }
        }
        
        public static string Cmd_Upload {
            get {
                return ResourceManager.GetString("Cmd_Upload", resourceCulture);
            }
        }
        
        public static string Cmd_UseGlobalItem {
            get {
                return ResourceManager.GetString("Cmd_UseGlobalItem", resourceCulture);
            }
        }
        
        public static string Cmd_UseTaskItem {
            get {
                return ResourceManager.GetString("Cmd_UseTaskItem", resourceCulture);
            }
        }
        
        public static string Cmd_ZoomIn {
            get {
                return ResourceManager.GetString("Cmd_ZoomIn", resourceCulture);
            }
        }
        
        public static string Cmd_ZoomOut {
            get {
                return ResourceManager.GetString("Cmd_ZoomOut", resourceCulture);
            }
        }
        
        public static string CmdCreateFolder {
            get {
                return ResourceManager.GetString("CmdCreateFolder", resourceCulture);
            }
        }
        
        public static string CmdCreateNewConfiguration {
            get {
                return ResourceManager.GetString("CmdCreateNewConfiguration", resourceCulture);
            }
        }
        
        public static string CmdDebugAction {
            get {
                return ResourceManager.GetString("CmdDebugAction", resourceCulture);
            }
        }
        
        public static string CmdDefineAndInsertVar {
            get {
                return ResourceManager.GetString("CmdDefineAndInsertVar", resourceCulture);
            }
        }
        
        public static string CmdDefineNewMember {
            get {
                return ResourceManager.GetString("CmdDefineNewMember", resourceCulture);
            }
        }
        
        public static string CmdDefineNewVar {
            get {
                return ResourceManager.GetString("CmdDefineNewVar", resourceCulture);
            }
        }
        
        public static string CmdDeleteSelectedConfiguration {
            get {
                return ResourceManager.GetString("CmdDeleteSelectedConfiguration", resourceCulture);
            }
        }
        
        public static string CmdEditAsText {
            get {
                return ResourceManager.GetString("CmdEditAsText", resourceCulture);
            }
        }
        
        public static string CmdEditPrograms {
            get {
                return ResourceManager.GetString("CmdEditPrograms", resourceCulture);
            }
        }
        
        public static string CmdGenerateSerializeSubPrograms {
            get {
                return ResourceManager.GetString("CmdGenerateSerializeSubPrograms", resourceCulture);
            }
        }
        
        public static string CmdProtect {
            get {
                return ResourceManager.GetString("CmdProtect", resourceCulture);
            }
        }
        
        public static string CmdRenameConfiguration {
            get {
                return ResourceManager.GetString("CmdRenameConfiguration", resourceCulture);
            }
        }
        
        public static string CmdSetConfiguration {
            get {
                return ResourceManager.GetString("CmdSetConfiguration", resourceCulture);
            }
        }
        
        public static string CmdToggle {
            get {
                return ResourceManager.GetString("CmdToggle", resourceCulture);
            }
        }
        
        public static string CalratraLanguageName {
            get {
                return ResourceManager.GetString("CalratraLanguageName", resourceCulture);
            }
        }
        
        public static string CalratraLocalizationExtension {
            get {
                return ResourceManager.GetString("CalratraLocalizationExtension", resourceCulture);
            }
        }
        
        public static string DebugState_BadVersion {
            get {
                return ResourceManager.GetString("DebugState_BadVersion", resourceCulture);
            }
        }
        
        public static string DebugState_CommError {
            get {
                return ResourceManager.GetString("DebugState_CommError", resourceCulture);
            }
        }
        
        public static string DebugState_Connecting {
            get {
                return ResourceManager.GetString("DebugState_Connecting", resourceCulture);
            }
        }
        
        public static string DebugState_Disconnected {
            get {
                return ResourceManager.GetString("DebugState_Disconnected", resourceCulture);
            }
        }
        
        public static string DebugState_NoApp {
            get {
                return ResourceManager.GetString("DebugState_NoApp", resourceCulture);
            }
        }
        
        public static string DebugState_NoProject {
            get {
                return ResourceManager.GetString("DebugState_NoProject", resourceCulture);
            }
        }
        
        public static string DebugState_OtherApp {
            get {
                return ResourceManager.GetString("DebugState_OtherApp", resourceCulture);
            }
        }
        
        public static string DebugState_Run {
            get {
                return ResourceManager.GetString("DebugState_Run", resourceCulture);
            }
        }
        
        public static string DebugState_Step {
            get {
                return ResourceManager.GetString("DebugState_Step", resourceCulture);
            }
        }
        
        public static string DebugState_Stop {
            get {
                return ResourceManager.GetString("DebugState_Stop", resourceCulture);
            }
        }
        
        public static string Descr_FBD {
            get {
                return ResourceManager.GetString("Descr_FBD", resourceCulture);
            }
        }
        
        public static string Descr_FFLD {
            get {
                return ResourceManager.GetString("Descr_FFLD", resourceCulture);
            }
        }
        
        public static string Descr_IL {
            get {
                return ResourceManager.GetString("Descr_IL", resourceCulture);
            }
        }
        
        public static string Descr_LD {
            get {
                return ResourceManager.GetString("Descr_LD", resourceCulture);
            }
        }
        
        public static string Descr_LD_Old {
            get {
                return ResourceManager.GetString("Descr_LD_Old", resourceCulture);
            }
        }
        
        public static string Descr_SFC {
            get {
                return ResourceManager.GetString("Descr_SFC", resourceCulture);
            }
        }
        
        public static string Descr_ST {
            get {
                return ResourceManager.GetString("Descr_ST", resourceCulture);
            }
        }
        
        public static string DescriptionID {
            get {
                return ResourceManager.GetString("DescriptionID", resourceCulture);
            }
        }
        
        public static string DigitalInput {
            get {
                return ResourceManager.GetString("DigitalInput", resourceCulture);
            }
        }
        
        public static string DigitalOutput {
            get {
                return ResourceManager.GetString("DigitalOutput", resourceCulture);
            }
        }
        
        public static string DigitalOutputReadout {
            get {
                return ResourceManager.GetString("DigitalOutputReadout", resourceCulture);
            }
        }
        
        public static string ErrATaskOrLibWithThisNameExists {
            get {
                return ResourceManager.GetString("ErrATaskOrLibWithThisNameExists", resourceCulture);
            }
        }
        
        public static string ErrCanNotConnect {
            get {
                return ResourceManager.GetString("ErrCanNotConnect", resourceCulture);
            }
        }
        
        public static string ErrCannotOpenNoRights {
            get {
                return ResourceManager.GetString("ErrCannotOpenNoRights", resourceCulture);
            }
        }
        
        public static string ErrCantOpenIECProject {
            get {
                return ResourceManager.GetString("ErrCantOpenIECProject", resourceCulture);
            }
        }
        
        public static string ErrColumnWithSuchNameExists {
            get {
                return ResourceManager.GetString("ErrColumnWithSuchNameExists", resourceCulture);
            }
        }
        
        public static string ErrEnumValueCanNotBeEmpty {
            get {
                return ResourceManager.GetString("ErrEnumValueCanNotBeEmpty", resourceCulture);
            }
        }
        
        public static string ErrFailedToDeleteType {
            get {
                return ResourceManager.GetString("ErrFailedToDeleteType", resourceCulture);
            }
        }
        
        public static string ErrFirstDimensionEmpty {
            get {
                return ResourceManager.GetString("ErrFirstDimensionEmpty", resourceCulture);
            }
        }
        
        public static string ErrIECCanNotGoOnline {
            get {
                return ResourceManager.GetString("ErrIECCanNotGoOnline", resourceCulture);
            }
        }
        
        public static string ErrInvalidFirstDimension {
            get {
                return ResourceManager.GetString("ErrInvalidFirstDimension", resourceCulture);
            }
        }
        
        public static string ErrInvalidSecondDimension {
            get {
                return ResourceManager.GetString("ErrInvalidSecondDimension", resourceCulture);
            }
        }
        
        public static string ErrInvalidThirdDimension {
            get {
                return ResourceManager.GetString("ErrInvalidThirdDimension", resourceCulture);
            }
        }
        
        public static string ErrInvalidValueForFirstDimension {
            get {
                return ResourceManager.GetString("ErrInvalidValueForFirstDimension", resourceCulture);
            }
        }
        
        public static string ErrInvalidValueForSecondDimension {
            get {
                return ResourceManager.GetString("ErrInvalidValueForSecondDimension", resourceCulture);
            }
        }
        
        public static string ErrInvalidValueForThirdDimension {
            get {
                return ResourceManager.GetString("ErrInvalidValueForThirdDimension", resourceCulture);
            }
        }
        
        public static string ErrItemNameExists {
            get {
                return ResourceManager.GetString("ErrItemNameExists", resourceCulture);
            }
        }
        
        public static string ErrMaxArraySize_0_ {
            get {
                return ResourceManager.GetString("ErrMaxArraySize_0_", resourceCulture);
            }
        }
        
        public static string ErrMaxNameLengthExceeded_0_ {
            get {
                return ResourceManager.GetString("ErrMaxNameLengthExceeded_0_", resourceCulture);
            }
        }
        
        public static string ErrNameCanNotBeEmpty {
            get {
                return ResourceManager.GetString("ErrNameCanNotBeEmpty", resourceCulture);
            }
        }
        
        public static string ErrNameCanNotContainSpaces {
            get {
                return ResourceManager.GetString("ErrNameCanNotContainSpaces", resourceCulture);
            }
        }
        
        public static string ErrPOUMaxNameLengthExceeded_0_ {
            get {
                return ResourceManager.GetString("ErrPOUMaxNameLengthExceeded_0_", resourceCulture);
            }
        }
        
        public static string ErrSecondDimensionEmpty {
            get {
                return ResourceManager.GetString("ErrSecondDimensionEmpty", resourceCulture);
            }
        }
        
        public static string ErrSuchFileExists {
            get {
                return ResourceManager.GetString("ErrSuchFileExists", resourceCulture);
            }
        }
        
        public static string ErrSuchItemExists {
            get {
                return ResourceManager.GetString("ErrSuchItemExists", resourceCulture);
            }
        }
        
        public static string ErrSuchProgramExists {
            get {
                return ResourceManager.GetString("ErrSuchProgramExists", resourceCulture);
            }
        }
        
        public static string ErrSuchRecipeExists {
            get {
                return ResourceManager.GetString("ErrSuchRecipeExists", resourceCulture);
            }
        }
        
        public static string ErrSuchTypeExists {
            get {
                return ResourceManager.GetString("ErrSuchTypeExists", resourceCulture);
            }
        }
        
        public static string ErrSuchVarExists {
            get {
                return ResourceManager.GetString("ErrSuchVarExists", resourceCulture);
            }
        }
        
        public static string ErrThirdDimensionEmpty {
            get {
                return ResourceManager.GetString("ErrThirdDimensionEmpty", resourceCulture);
            }
        }
        
        public static string ErrTypeNameCanNotBeEmpty {
            get {
                return ResourceManager.GetString("ErrTypeNameCanNotBeEmpty", resourceCulture);
            }
        }
        
        public static string ErrTypeWithThisNameExists {
            get {
                return ResourceManager.GetString("ErrTypeWithThisNameExists", resourceCulture);
            }
        }
        
        public static string ErrValuesCanNotBeEmpty {
            get {
                return ResourceManager.GetString("ErrValuesCanNotBeEmpty", resourceCulture);
            }
        }
        
        public static string ErrValueShouldBePositive {
            get {
                return ResourceManager.GetString("ErrValueShouldBePositive", resourceCulture);
            }
        }
        
        public static string FailedToLoadCALRATRARuntime {
            get {
                return ResourceManager.GetString("FailedToLoadCALRATRARuntime", resourceCulture);
            }
        }
        
        public static string FailedToRename_X {
            get {
                return ResourceManager.GetString("FailedToRename_X", resourceCulture);
            }
        }
        
        public static string FBDAddArc {
            get {
                return ResourceManager.GetString("FBDAddArc", resourceCulture);
            }
        }
        
        public static string FBDAddBreak {
            get {
                return ResourceManager.GetString("FBDAddBreak", resourceCulture);
            }
        }
        
        public static string FBDAddCoil {
            get {
                return ResourceManager.GetString("FBDAddCoil", resourceCulture);
            }
        }
        
        public static string FBDAddComment {
            get {
                return ResourceManager.GetString("FBDAddComment", resourceCulture);
            }
        }
        
        public static string FBDAddContact {
            get {
                return ResourceManager.GetString("FBDAddContact", resourceCulture);
            }
        }
        
        public static string FBDAddCorner {
            get {
                return ResourceManager.GetString("FBDAddCorner", resourceCulture);
            }
        }
        
        public static string FBDAddFB {
            get {
                return ResourceManager.GetString("FBDAddFB", resourceCulture);
            }
        }
        
        public static string FBDAddJump {
            get {
                return ResourceManager.GetString("FBDAddJump", resourceCulture);
            }
        }
        
        public static string FBDAddLabel {
            get {
                return ResourceManager.GetString("FBDAddLabel", resourceCulture);
            }
        }
        
        public static string FBDAddLeftRail {
            get {
                return ResourceManager.GetString("FBDAddLeftRail", resourceCulture);
            }
        }
    }
}
