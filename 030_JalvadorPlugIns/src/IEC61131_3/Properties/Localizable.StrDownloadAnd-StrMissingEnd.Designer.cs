namespace Jalvador.PlugIns.IEC61131_3.Properties {
    using System;
    
    
    public partial class Localizable {
              
        /// <summary>
        ///   Looks up a localized string similar to Download update and install later.
        /// </summary>
        public static string StrDownloadAndInstallLaterDetails {
            get {
                return ResourceManager.GetString("StrDownloadAndInstallLaterDetails", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Download and Install now.
        /// </summary>
        public static string StrDownloadAndInstallNow {
            get {
                return ResourceManager.GetString("StrDownloadAndInstallNow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Download and Install all updates.
        /// </summary>
        public static string StrDownloadAndInstallNowDetails {
            get {
                return ResourceManager.GetString("StrDownloadAndInstallNowDetails", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you wish to proceed?.
        /// </summary>
        public static string StrDoYouWantToProceed {
            get {
                return ResourceManager.GetString("StrDoYouWantToProceed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you want Studio to update references to the libraries?.
        /// </summary>
        public static string StrDoYouWantToUpdateReferencesToTheLibraries_ {
            get {
                return ResourceManager.GetString("StrDoYouWantToUpdateReferencesToTheLibraries_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Drag and Drop Variables in Groups.
        /// </summary>
        public static string StrDragAndDropVarsInGroups {
            get {
                return ResourceManager.GetString("StrDragAndDropVarsInGroups", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Datatype with name {0}
        ///already exists..
        /// </summary>
        public static string StrDuplicateTypeName_0_ {
            get {
                return ResourceManager.GetString("StrDuplicateTypeName_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Variable name &apos;{0}&apos; is duplicated..
        /// </summary>
        public static string StrDuplicateVarName_0_ {
            get {
                return ResourceManager.GetString("StrDuplicateVarName_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit Mode.
        /// </summary>
        public static string StrEditMode {
            get {
                return ResourceManager.GetString("StrEditMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Editor.
        /// </summary>
        public static string StrEditor {
            get {
                return ResourceManager.GetString("StrEditor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Font.
        /// </summary>
        public static string StrEditorFont {
            get {
                return ResourceManager.GetString("StrEditorFont", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tab Size.
        /// </summary>
        public static string StrEditorTabSize_ {
            get {
                return ResourceManager.GetString("StrEditorTabSize_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit Range of Automatically Allocated %TABLE  Bindings.
        /// </summary>
        public static string StrEditRangeOfAutomaticallyAllocatedTABLEBindings_ {
            get {
                return ResourceManager.GetString("StrEditRangeOfAutomaticallyAllocatedTABLEBindings_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit Range of Automatically Allocated %VR Bindings.
        /// </summary>
        public static string StrEditRangeOfAutomaticallyAllocatedVRBindings_ {
            get {
                return ResourceManager.GetString("StrEditRangeOfAutomaticallyAllocatedVRBindings_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Empty ARRAY indices range expression and no default range have been detected for variable &apos;{0}&apos;.
        /// </summary>
        public static string StrEmptyArrayIndecesExpression_0_ {
            get {
                return ResourceManager.GetString("StrEmptyArrayIndecesExpression_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to (Empty).
        /// </summary>
        public static string StrEmptyPassword {
            get {
                return ResourceManager.GetString("StrEmptyPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to (Empty).
        /// </summary>
        public static string StrEmptyProfile {
            get {
                return ResourceManager.GetString("StrEmptyProfile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable.
        /// </summary>
        public static string StrEnable {
            get {
                return ResourceManager.GetString("StrEnable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable Advanced Editing.
        /// </summary>
        public static string StrEnableAdvancedEditing {
            get {
                return ResourceManager.GetString("StrEnableAdvancedEditing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable arrays of STRUCTs.
        /// </summary>
        public static string StrEnableArrayOfStructs {
            get {
                return ResourceManager.GetString("StrEnableArrayOfStructs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable Font Zooming.
        /// </summary>
        public static string StrEnableFontZooming {
            get {
                return ResourceManager.GetString("StrEnableFontZooming", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable Online Change.
        /// </summary>
        public static string StrEnableOnlineChange {
            get {
                return ResourceManager.GetString("StrEnableOnlineChange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable Snippets.
        /// </summary>
        public static string StrEnableSnippets {
            get {
                return ResourceManager.GetString("StrEnableSnippets", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enter new type&apos;s name:.
        /// </summary>
        public static string StrEnterNewTypeName {
            get {
                return ResourceManager.GetString("StrEnterNewTypeName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enumerated.
        /// </summary>
        public static string StrEnumerated {
            get {
                return ResourceManager.GetString("StrEnumerated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enumerated value &apos;{0}.{1}&apos; will be ignored because it falls outside supported range of 0 to 3..
        /// </summary>
        public static string StrEnumValue_0_1_WillBeIgnored_ {
            get {
                return ResourceManager.GetString("StrEnumValue_0_1_WillBeIgnored_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Only enumerated values between 0 and 3 are supported with this bitfield size. Enumerated value &apos;{0}&apos; which has value of &apos;{1}&apos; does not meet these criteria..
        /// </summary>
        public static string StrEnumValueMustBeBetween0And3_ {
            get {
                return ResourceManager.GetString("StrEnumValueMustBeBetween0And3_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error occurred while importing file &apos;{0}&apos;. Following error has been detectd:
        ///{1}.
        /// </summary>
        public static string StrErrImportType {
            get {
                return ResourceManager.GetString("StrErrImportType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error on line {0} column {1}.
        /// </summary>
        public static string StrErrOnLine_0_1_ {
            get {
                return ResourceManager.GetString("StrErrOnLine_0_1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error.
        /// </summary>
        public static string StrError {
            get {
                return ResourceManager.GetString("StrError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error occurred while exporting datatypes to file.
        /// </summary>
        public static string StrErrorExportingTypes {
            get {
                return ResourceManager.GetString("StrErrorExportingTypes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error occurred while importing file &apos;{0}&apos;.
        /// </summary>
        public static string StrErrorImportingTypes {
            get {
                return ResourceManager.GetString("StrErrorImportingTypes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error occurred during IEC library file {0} parsing. Error message: {1}.
        /// </summary>
        public static string StrErrorOccurredDuringDefinitionParsing_ {
            get {
                return ResourceManager.GetString("StrErrorOccurredDuringDefinitionParsing_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Task name.
        /// </summary>
        public static string StrErrTaskName {
            get {
                return ResourceManager.GetString("StrErrTaskName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Variable name.
        /// </summary>
        public static string StrErrVariableName {
            get {
                return ResourceManager.GetString("StrErrVariableName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exclude sources.
        /// </summary>
        public static string StrExcludeSources {
            get {
                return ResourceManager.GetString("StrExcludeSources", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Execution Mode:.
        /// </summary>
        public static string StrExecutionMode {
            get {
                return ResourceManager.GetString("StrExecutionMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Execution of the command {0} failure..
        /// </summary>
        public static string StrExecutionOfTheCommand_0_Failure_ {
            get {
                return ResourceManager.GetString("StrExecutionOfTheCommand_0_Failure_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Execution Type.
        /// </summary>
        public static string StrExecutionType {
            get {
                return ResourceManager.GetString("StrExecutionType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Expected array variable &apos;{0}&apos;.
        /// </summary>
        public static string StrExpectedArrayVariable_0_ {
            get {
                return ResourceManager.GetString("StrExpectedArrayVariable_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Expecting initial value but not found. Got ASSIGN token &apos;:=&apos;.
        /// </summary>
        public static string StrExpectingInitialValue {
            get {
                return ResourceManager.GetString("StrExpectingInitialValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Export.
        /// </summary>
        public static string StrExport {
            get {
                return ResourceManager.GetString("StrExport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Export ....
        /// </summary>
        public static string StrExport_ {
            get {
                return ResourceManager.GetString("StrExport_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Export Controller Static Data....
        /// </summary>
        public static string StrExportControllerStaticData__ {
            get {
                return ResourceManager.GetString("StrExportControllerStaticData__", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Export Function Blocks.
        /// </summary>
        public static string StrExportFunctionBlocks {
            get {
                return ResourceManager.GetString("StrExportFunctionBlocks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Export Types to.
        /// </summary>
        public static string StrExportTypesTo {
            get {
                return ResourceManager.GetString("StrExportTypesTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to External Objects ....
        /// </summary>
        public static string StrExternalObjects_ {
            get {
                return ResourceManager.GetString("StrExternalObjects_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error in Advanced Editing. Failed to apply editor settings.
        /// </summary>
        public static string StrFailedToApplyIECEditorSettings {
            get {
                return ResourceManager.GetString("StrFailedToApplyIECEditorSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to create structure member &apos;{0}&apos; in the type named &apos;{1}&apos;.
        /// </summary>
        public static string StrFailedToCreateMember_0_InType_1 {
            get {
                return ResourceManager.GetString("StrFailedToCreateMember_0_InType_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to create variable.
        /// </summary>
        public static string StrFailedToCreateVar {
            get {
                return ResourceManager.GetString("StrFailedToCreateVar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to create variable in struct.
        /// </summary>
        public static string StrFailedToCreateVarInStruct {
            get {
                return ResourceManager.GetString("StrFailedToCreateVarInStruct", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error in Program Delete. Failed to delete program..
        /// </summary>
        public static string StrFailedToDeleteProgram {
            get {
                return ResourceManager.GetString("StrFailedToDeleteProgram", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to get definitions path for plug-in with ID {0}. This plug-in has not been installed..
        /// </summary>
        public static string StrFailedToGetDefinitionsFilePath_0_ {
            get {
                return ResourceManager.GetString("StrFailedToGetDefinitionsFilePath_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error in IEC plug-in update process. Failed to install IEC plug-in update file {0}..
        /// </summary>
        public static string StrFailedToInstallIECUpdate_0_ {
            get {
                return ResourceManager.GetString("StrFailedToInstallIECUpdate_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error in Program Move. Failed to move program &apos;{0}&apos;.
        /// </summary>
        public static string StrFailedToMoveProgram_0_ {
            get {
                return ResourceManager.GetString("StrFailedToMoveProgram_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to read IEC Advanced Editing environment. Default values will be used..
        /// </summary>
        public static string StrFailedToReadIECEditorSettings {
            get {
                return ResourceManager.GetString("StrFailedToReadIECEditorSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to read CRC from update file {0}..
        /// </summary>
        public static string StrFailedToReadUpadteFileCRC {
            get {
                return ResourceManager.GetString("StrFailedToReadUpadteFileCRC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error in Program Rename. Failed to rename foleder.
        ///Target folder name &apos;{0}&apos; already exists..
        /// </summary>
        public static string StrFailedToRenameFolder_0_ {
            get {
                return ResourceManager.GetString("StrFailedToRenameFolder_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to save local variables changes..
        /// </summary>
        public static string StrFailedToSaveLocalVariablesChanges {
            get {
                return ResourceManager.GetString("StrFailedToSaveLocalVariablesChanges", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error in saving program changes. Failed to save program changes. Error code is {0}..
        /// </summary>
        public static string StrFailedToSaveProgramChanges_ErrorCode_0_ {
            get {
                return ResourceManager.GetString("StrFailedToSaveProgramChanges_ErrorCode_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to False.
        /// </summary>
        public static string StrFalse {
            get {
                return ResourceManager.GetString("StrFalse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to FBD.
        /// </summary>
        public static string StrFBD {
            get {
                return ResourceManager.GetString("StrFBD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Default Block Size.
        /// </summary>
        public static string StrFBD_DefaultBlockSize {
            get {
                return ResourceManager.GetString("StrFBD_DefaultBlockSize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to FBD Tools.
        /// </summary>
        public static string StrFBDTools {
            get {
                return ResourceManager.GetString("StrFBDTools", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to FFLD.
        /// </summary>
        public static string StrFFLD {
            get {
                return ResourceManager.GetString("StrFFLD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to File.
        /// </summary>
        public static string StrFile {
            get {
                return ResourceManager.GetString("StrFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to File Delimiter.
        /// </summary>
        public static string StrFileDelimiter {
            get {
                return ResourceManager.GetString("StrFileDelimiter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to File successfully saved to {0}.
        /// </summary>
        public static string StrFileSuccessfullySavedTo_0_ {
            get {
                return ResourceManager.GetString("StrFileSuccessfullySavedTo_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Find.
        /// </summary>
        public static string StrFind {
            get {
                return ResourceManager.GetString("StrFind", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Finished Compiling &apos;{0}&apos; with result {1}.
        /// </summary>
        public static string StrFinishedCompiling_0_WithResult_1_ {
            get {
                return ResourceManager.GetString("StrFinishedCompiling_0_WithResult_1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Folder &apos;{0}&apos; can not have sub-folders.
        /// </summary>
        public static string StrFolder_0_CanNotHaveSub_folders_ {
            get {
                return ResourceManager.GetString("StrFolder_0_CanNotHaveSub_folders_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fold On.
        /// </summary>
        public static string StrFoldOn {
            get {
                return ResourceManager.GetString("StrFoldOn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Font.
        /// </summary>
        public static string StrFont {
            get {
                return ResourceManager.GetString("StrFont", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Force.
        /// </summary>
        public static string StrForce {
            get {
                return ResourceManager.GetString("StrForce", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to mm:ss.
        /// </summary>
        public static string StrFormatMS {
            get {
                return ResourceManager.GetString("StrFormatMS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to FOR Statement.
        /// </summary>
        public static string StrFORStatement {
            get {
                return ResourceManager.GetString("StrFORStatement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to For Statement Description.
        /// </summary>
        public static string StrFORStatementDescription {
            get {
                return ResourceManager.GetString("StrFORStatementDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to From.
        /// </summary>
        public static string StrFrom {
            get {
                return ResourceManager.GetString("StrFrom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Function / Function Block Type Name.
        /// </summary>
        public static string StrFunction_FunctionBlock_ {
            get {
                return ResourceManager.GetString("StrFunction_FunctionBlock_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Function Blocks.
        /// </summary>
        public static string StrFunctionBlocks {
            get {
                return ResourceManager.GetString("StrFunctionBlocks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Declarations;Declarations;Array Range.
        /// </summary>
        public static string StrFunctionBlockStrings {
            get {
                return ResourceManager.GetString("StrFunctionBlockStrings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to There are functions or functions block with duplicate names detected in one or more libraries. VS IEC Editor will load first function (or function block) which it finds and ignore others. Object material to this issue are:
        ///
        ///{0}.
        /// </summary>
        public static string StrFunctionsOrFunctionBlocksWithDuplicateNamesDetected_ {
            get {
                return ResourceManager.GetString("StrFunctionsOrFunctionBlocksWithDuplicateNamesDetected_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generate ....
        /// </summary>
        public static string StrGenerate_ {
            get {
                return ResourceManager.GetString("StrGenerate_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generate Serializers....
        /// </summary>
        public static string StrGenerateSerializers_ {
            get {
                return ResourceManager.GetString("StrGenerateSerializers_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Global.
        /// </summary>
        public static string StrGlobal {
            get {
                return ResourceManager.GetString("StrGlobal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to GLOBAL bindings are not supported by the controller..
        /// </summary>
        public static string StrGlobalBindingNotSupportedByController {
            get {
                return ResourceManager.GetString("StrGlobalBindingNotSupportedByController", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit Library Preferred Items for Global Data....
        /// </summary>
        public static string StrGlobalDataPreferredItems {
            get {
                return ResourceManager.GetString("StrGlobalDataPreferredItems", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Global Defines can be edited in offline editing session, only..
        /// </summary>
        public static string StrGlobalDefinesAreLocked {
            get {
                return ResourceManager.GetString("StrGlobalDefinesAreLocked", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Global variable with name &apos;{0}&apos; already exists in file &apos;{1}&apos;.
        /// </summary>
        public static string StrGlobalVariableWithName_0_Exists_1_ {
            get {
                return ResourceManager.GetString("StrGlobalVariableWithName_0_Exists_1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Controller.
        /// </summary>
        public static string StrGroupNameController {
            get {
                return ResourceManager.GetString("StrGroupNameController", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Global.
        /// </summary>
        public static string StrGroupNameGlobal {
            get {
                return ResourceManager.GetString("StrGroupNameGlobal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Retain.
        /// </summary>
        public static string StrGroupNameRetain {
            get {
                return ResourceManager.GetString("StrGroupNameRetain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Task has more than one IEC 61131-3 program which is autorun. Rectify this and try again..
        /// </summary>
        public static string StrHasMoreThanOneProgramWhichIsAutorun {
            get {
                return ResourceManager.GetString("StrHasMoreThanOneProgramWhichIsAutorun", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable Arrays of STRUCTs.
        /// </summary>
        public static string StrHeaderForDisableArraysOfStructs {
            get {
                return ResourceManager.GetString("StrHeaderForDisableArraysOfStructs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Switch back to Text Editing Mode.
        /// </summary>
        public static string StrHeaderSwitchToTextModeAction {
            get {
                return ResourceManager.GetString("StrHeaderSwitchToTextModeAction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hide Constants.
        /// </summary>
        public static string StrHideConstants {
            get {
                return ResourceManager.GetString("StrHideConstants", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hide Constants and Keywords.
        /// </summary>
        public static string StrHideConstantsAndKeywords {
            get {
                return ResourceManager.GetString("StrHideConstantsAndKeywords", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hide Details.
        /// </summary>
        public static string StrHideDetails {
            get {
                return ResourceManager.GetString("StrHideDetails", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hide FB Instances.
        /// </summary>
        public static string StrHideFBInstances {
            get {
                return ResourceManager.GetString("StrHideFBInstances", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hide Functions.
        /// </summary>
        public static string StrHideFunctions {
            get {
                return ResourceManager.GetString("StrHideFunctions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hide Keywords.
        /// </summary>
        public static string StrHideKeywords {
            get {
                return ResourceManager.GetString("StrHideKeywords", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hide Warnings.
        /// </summary>
        public static string StrHideWarnings {
            get {
                return ResourceManager.GetString("StrHideWarnings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Horizontal Line.
        /// </summary>
        public static string StrHorizontalLine {
            get {
                return ResourceManager.GetString("StrHorizontalLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to IEC 61131-3 Task Manager.
        /// </summary>
        public static string StrIEC61131_3TaskManager {
            get {
                return ResourceManager.GetString("StrIEC61131_3TaskManager", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to IEC Files.
        /// </summary>
        public static string StrIECFiles {
            get {
                return ResourceManager.GetString("StrIECFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to IEC Item Browser Window.
        /// </summary>
        public static string StrIECItemBrowserWindow {
            get {
                return ResourceManager.GetString("StrIECItemBrowserWindow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to IEC Language.
        /// </summary>
        public static string StrIECLanguage {
            get {
                return ResourceManager.GetString("StrIECLanguage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to IF Statement.
        /// </summary>
        public static string StrIFStatement {
            get {
                return ResourceManager.GetString("StrIFStatement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to IF Statement Description.
        /// </summary>
        public static string StrIFStatementDescription {
            get {
                return ResourceManager.GetString("StrIFStatementDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import As.
        /// </summary>
        public static string StrImportAs {
            get {
                return ResourceManager.GetString("StrImportAs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import Controller Static Data....
        /// </summary>
        public static string StrImportControllerStaticData__ {
            get {
                return ResourceManager.GetString("StrImportControllerStaticData__", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import From File.
        /// </summary>
        public static string StrImportFromFile {
            get {
                return ResourceManager.GetString("StrImportFromFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import Types From.
        /// </summary>
        public static string StrImportTypesFrom {
            get {
                return ResourceManager.GetString("StrImportTypesFrom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to IN.
        /// </summary>
        public static string StrIN {
            get {
                return ResourceManager.GetString("StrIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Index.
        /// </summary>
        public static string StrIndex {
            get {
                return ResourceManager.GetString("StrIndex", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Initial Value.
        /// </summary>
        public static string StrInitialValue {
            get {
                return ResourceManager.GetString("StrInitialValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Initial Value ....
        /// </summary>
        public static string StrInitialValue_ {
            get {
                return ResourceManager.GetString("StrInitialValue_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Initial Value already specified for member &apos;{0}&apos; of scruct type &apos;{1}&apos;..
        /// </summary>
        public static string StrInitialValueAlreadySpecified {
            get {
                return ResourceManager.GetString("StrInitialValueAlreadySpecified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Initial Value Expected.
        /// </summary>
        public static string StrInitialValueExpected {
            get {
                return ResourceManager.GetString("StrInitialValueExpected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid initial value &apos;{0}&apos; specified..
        /// </summary>
        public static string StrInitialValueIsNotValidForType_0_ {
            get {
                return ResourceManager.GetString("StrInitialValueIsNotValidForType_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Initial value not set.
        /// </summary>
        public static string StrInitialValueNotSet {
            get {
                return ResourceManager.GetString("StrInitialValueNotSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Initial Value not Specified.
        /// </summary>
        public static string StrInitialValueNotSpecified {
            get {
                return ResourceManager.GetString("StrInitialValueNotSpecified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Initial values for variables of complex types are ignored.
        /// </summary>
        public static string StrInitialValuesForVariablesOfComplexTypesAreIgnored {
            get {
                return ResourceManager.GetString("StrInitialValuesForVariablesOfComplexTypesAreIgnored", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Initial values of global variables are ignored.
        /// </summary>
        public static string StrInitialValuesOfGlobalVariablesAreIgnored {
            get {
                return ResourceManager.GetString("StrInitialValuesOfGlobalVariablesAreIgnored", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Initial Step.
        /// </summary>
        public static string StrInitStep {
            get {
                return ResourceManager.GetString("StrInitStep", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &lt;in library: {0}&gt;.
        /// </summary>
        public static string StrInLib_0_ {
            get {
                return ResourceManager.GetString("StrInLib_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to INOUT.
        /// </summary>
        public static string StrINOUT {
            get {
                return ResourceManager.GetString("StrINOUT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Input &amp; Output.
        /// </summary>
        public static string StrInputAndOutput {
            get {
                return ResourceManager.GetString("StrInputAndOutput", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Input file &apos;{0}&apos; does not exist..
        /// </summary>
        public static string StrInputDoesNotExist {
            get {
                return ResourceManager.GetString("StrInputDoesNotExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Input path &apos;{0}&apos; does not exist..
        /// </summary>
        public static string StrInputPathDoesNotExist {
            get {
                return ResourceManager.GetString("StrInputPathDoesNotExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Input path can not be empty..
        /// </summary>
        public static string StrInputPathEmpty {
            get {
                return ResourceManager.GetString("StrInputPathEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Input Variables ....
        /// </summary>
        public static string StrInputVariables_ {
            get {
                return ResourceManager.GetString("StrInputVariables_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Installing Breakpoints ....
        /// </summary>
        public static string StrInstallingBreakpoints_ {
            get {
                return ResourceManager.GetString("StrInstallingBreakpoints_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Install later.
        /// </summary>
        public static string StrInstallLater {
            get {
                return ResourceManager.GetString("StrInstallLater", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Install now.
        /// </summary>
        public static string StrInstallNow {
            get {
                return ResourceManager.GetString("StrInstallNow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &lt;in task: {0}&gt;.
        /// </summary>
        public static string StrInTask_0_ {
            get {
                return ResourceManager.GetString("StrInTask_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid ARRAY definition..
        /// </summary>
        public static string StrInvalidARRAYDefinition {
            get {
                return ResourceManager.GetString("StrInvalidARRAYDefinition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid array dimension &apos;{0}&apos; specified..
        /// </summary>
        public static string StrInvalidArrayDimensionSpecified {
            get {
                return ResourceManager.GetString("StrInvalidArrayDimensionSpecified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid array dimension(s) &apos;{0}&apos; specified..
        /// </summary>
        public static string StrInvalidArrayDimensionsSpecified {
            get {
                return ResourceManager.GetString("StrInvalidArrayDimensionsSpecified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid ARRAY indices &apos;{0}&apos; specified for variable &apos;{1}&apos;.
        /// </summary>
        public static string StrInvalidArrayIndecesSpecifiedForVariable_0_ {
            get {
                return ResourceManager.GetString("StrInvalidArrayIndecesSpecifiedForVariable_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid binding &quot;{0}&quot; specified..
        /// </summary>
        public static string StrInvalidBindingSpecified {
            get {
                return ResourceManager.GetString("StrInvalidBindingSpecified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid bitfield value &apos;{0}&apos; has been specified..
        /// </summary>
        public static string StrInvalidBitFieldValueSpecified_0_ {
            get {
                return ResourceManager.GetString("StrInvalidBitFieldValueSpecified_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid bit index value &apos;{0}&apos;.
        /// </summary>
        public static string StrInvalidBitIndexValue_0_ {
            get {
                return ResourceManager.GetString("StrInvalidBitIndexValue_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid enum value &apos;{0}&apos; specified..
        /// </summary>
        public static string StrInvalidEnumValue_0_Specified_ {
            get {
                return ResourceManager.GetString("StrInvalidEnumValue_0_Specified_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid variable path &apos;{0}&apos; has been specified..
        /// </summary>
        public static string StrInvalidPathToVariableSpecified_0_ {
            get {
                return ResourceManager.GetString("StrInvalidPathToVariableSpecified_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid STRING length value specified..
        /// </summary>
        public static string StrInvalidStringLengthSpecified {
            get {
                return ResourceManager.GetString("StrInvalidStringLengthSpecified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid symbol &apos;{0}&apos; defined in the file.
        /// </summary>
        public static string StrInvalidSymbol_0_ {
            get {
                return ResourceManager.GetString("StrInvalidSymbol_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid symbol &apos;{0}&apos; detected. First occurrence of &apos;{0}&apos; has been renamed to &apos;{1}&apos;.
        /// </summary>
        public static string StrInvalidSymbolDetails_0_ {
            get {
                return ResourceManager.GetString("StrInvalidSymbolDetails_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid token &apos;{0}&apos;. Expecting IEC 61131-3 type.
        /// </summary>
        public static string StrInvalidToken_0_FollowingTypeName_ {
            get {
                return ResourceManager.GetString("StrInvalidToken_0_FollowingTypeName_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid tool name &apos;{0}&apos; in context of &apos;{1}&apos;..
        /// </summary>
        public static string StrInvalidToolName_0_InContextOf_1_ {
            get {
                return ResourceManager.GetString("StrInvalidToolName_0_InContextOf_1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Downloaded IEC plug-in update file might be corrupt. Please try downloading it again using Studio Development Manager..
        /// </summary>
        public static string StrInvalidUpdatePackageHasBeenDownloaded___ {
            get {
                return ResourceManager.GetString("StrInvalidUpdatePackageHasBeenDownloaded___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid variable path..
        /// </summary>
        public static string StrInvalidVariablePath {
            get {
                return ResourceManager.GetString("StrInvalidVariablePath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inverted Data In.
        /// </summary>
        public static string StrInvertedDataIn {
            get {
                return ResourceManager.GetString("StrInvertedDataIn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Item is protected from editing..
        /// </summary>
        public static string StrItemIsProtected {
            get {
                return ResourceManager.GetString("StrItemIsProtected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Items Protection.
        /// </summary>
        public static string StrItemsProtection {
            get {
                return ResourceManager.GetString("StrItemsProtection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Jump.
        /// </summary>
        public static string StrJump {
            get {
                return ResourceManager.GetString("StrJump", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Label.
        /// </summary>
        public static string StrLabel {
            get {
                return ResourceManager.GetString("StrLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ladder Tools.
        /// </summary>
        public static string StrLadderTools {
            get {
                return ResourceManager.GetString("StrLadderTools", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Language.
        /// </summary>
        public static string StrLanguage {
            get {
                return ResourceManager.GetString("StrLanguage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Language ....
        /// </summary>
        public static string StrLanguage_ {
            get {
                return ResourceManager.GetString("StrLanguage_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Large.
        /// </summary>
        public static string StrLarge {
            get {
                return ResourceManager.GetString("StrLarge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Launch Help.
        /// </summary>
        public static string StrLaunchHelp {
            get {
                return ResourceManager.GetString("StrLaunchHelp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to LD.
        /// </summary>
        public static string StrLD {
            get {
                return ResourceManager.GetString("StrLD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Left Rail.
        /// </summary>
        public static string StrLeftRail {
            get {
                return ResourceManager.GetString("StrLeftRail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Legacy library type.
        /// </summary>
        public static string StrLegacyLibraryType {
            get {
                return ResourceManager.GetString("StrLegacyLibraryType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Selected library type does not support debugging..
        /// </summary>
        public static string StrLegacyLibraryTypeDoesNotSupportDebugging {
            get {
                return ResourceManager.GetString("StrLegacyLibraryTypeDoesNotSupportDebugging", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Libraries.
        /// </summary>
        public static string StrLibraries {
            get {
                return ResourceManager.GetString("StrLibraries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Libraries Used by This Project.
        /// </summary>
        public static string StrLibrariesUsedByThisProject {
            get {
                return ResourceManager.GetString("StrLibrariesUsedByThisProject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Library {0} is a legacy library..
        /// </summary>
        public static string StrLibrary_0_IsALegacyLibrary {
            get {
                return ResourceManager.GetString("StrLibrary_0_IsALegacyLibrary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Library &apos;{0}&apos; not found..
        /// </summary>
        public static string StrLibrary_0_NotFound {
            get {
                return ResourceManager.GetString("StrLibrary_0_NotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Library References are Out of Date.
        /// </summary>
        public static string StrLibraryReferencesAreOutOfDate {
            get {
                return ResourceManager.GetString("StrLibraryReferencesAreOutOfDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Library references for this task are out of date and need to be updated. Do you want Jalvador Device Studio to update references to the libraries?.
        /// </summary>
        public static string StrLibraryReferencesForThisTaskAreOutOfDateAndNeedToBeUpdated_ {
            get {
                return ResourceManager.GetString("StrLibraryReferencesForThisTaskAreOutOfDateAndNeedToBeUpdated_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Library references will be updated. Please click on the Compile button..
        /// </summary>
        public static string StrLibraryReferencesWillBeUpdated_ {
            get {
                return ResourceManager.GetString("StrLibraryReferencesWillBeUpdated_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Library {0} will be converted to a debuggable library type..
        /// </summary>
        public static string StrLibraryWillBeConvertedToADebuggableLibraryType_ {
            get {
                return ResourceManager.GetString("StrLibraryWillBeConvertedToADebuggableLibraryType_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Library will be removed.
        /// </summary>
        public static string StrLibraryWillBeRemoved {
            get {
                return ResourceManager.GetString("StrLibraryWillBeRemoved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Line or Row.
        /// </summary>
        public static string StrLineOrRow {
            get {
                return ResourceManager.GetString("StrLineOrRow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Line Point.
        /// </summary>
        public static string StrLinePoint {
            get {
                return ResourceManager.GetString("StrLinePoint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ln.
        /// </summary>
        public static string StrLn {
            get {
                return ResourceManager.GetString("StrLn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Load Configuration.
        /// </summary>
        public static string StrLoadConfiguration {
            get {
                return ResourceManager.GetString("StrLoadConfiguration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Load IEC 61131-3 Library ....
        /// </summary>
        public static string StrLoadIEC61131_3Library_ {
            get {
                return ResourceManager.GetString("StrLoadIEC61131_3Library_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Load IEC 61131-3 Task ....
        /// </summary>
        public static string StrLoadIEC61131_3Task_ {
            get {
                return ResourceManager.GetString("StrLoadIEC61131_3Task_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Loading IEC Function Blocks Cache ....
        /// </summary>
        public static string StrLoadingIECFunctionBlocksCache {
            get {
                return ResourceManager.GetString("StrLoadingIECFunctionBlocksCache", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Loading {0}....
        /// </summary>
        public static string StrLoadingText_ {
            get {
                return ResourceManager.GetString("StrLoadingText_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Load Subprogram.
        /// </summary>
        public static string StrLoadSubProgram {
            get {
                return ResourceManager.GetString("StrLoadSubProgram", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Load UDFB.
        /// </summary>
        public static string StrLoadUDFB {
            get {
                return ResourceManager.GetString("StrLoadUDFB", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Local Timestamp.
        /// </summary>
        public static string StrLocalTimestamp {
            get {
                return ResourceManager.GetString("StrLocalTimestamp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Local Variables.
        /// </summary>
        public static string StrLocalVariables {
            get {
                return ResourceManager.GetString("StrLocalVariables", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Local Vars Only.
        /// </summary>
        public static string StrLocalVarsOnly {
            get {
                return ResourceManager.GetString("StrLocalVarsOnly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Local Version.
        /// </summary>
        public static string StrLocalVersion {
            get {
                return ResourceManager.GetString("StrLocalVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Main Program.
        /// </summary>
        public static string StrMainProgram {
            get {
                return ResourceManager.GetString("StrMainProgram", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Make this an Input.
        /// </summary>
        public static string StrMakeThisAnInput {
            get {
                return ResourceManager.GetString("StrMakeThisAnInput", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Make this an Output.
        /// </summary>
        public static string StrMakeThisAnOutput {
            get {
                return ResourceManager.GetString("StrMakeThisAnOutput", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Make this a Private.
        /// </summary>
        public static string StrMakeThisAPrivate {
            get {
                return ResourceManager.GetString("StrMakeThisAPrivate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage IEC 61131-3 Resources ....
        /// </summary>
        public static string StrManageIEC611313Resources {
            get {
                return ResourceManager.GetString("StrManageIEC611313Resources", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage IEC Resources ....
        /// </summary>
        public static string StrManageIECResources {
            get {
                return ResourceManager.GetString("StrManageIECResources", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage Program I/Os ....
        /// </summary>
        public static string StrManageProgramIOs {
            get {
                return ResourceManager.GetString("StrManageProgramIOs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Match Case.
        /// </summary>
        public static string StrMatchCase {
            get {
                return ResourceManager.GetString("StrMatchCase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Max Font Size.
        /// </summary>
        public static string StrMaxFontSize {
            get {
                return ResourceManager.GetString("StrMaxFontSize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum cycle time.
        /// </summary>
        public static string StrMaximumCycleTime {
            get {
                return ResourceManager.GetString("StrMaximumCycleTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum number of batch variables to create.
        /// </summary>
        public static string StrMaximumNumberOfBatchVariablesToCreate {
            get {
                return ResourceManager.GetString("StrMaximumNumberOfBatchVariablesToCreate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Measured cycle time.
        /// </summary>
        public static string StrMeasuredCycleTime {
            get {
                return ResourceManager.GetString("StrMeasuredCycleTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Medium.
        /// </summary>
        public static string StrMedium {
            get {
                return ResourceManager.GetString("StrMedium", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Member &apos;{0}&apos; of &apos;{1}&apos; is of type &apos;{2}&apos; which is unsupported user defined function block (UDFB)..
        /// </summary>
        public static string StrMember_0_of_1_IsOfType_2_UDFB {
            get {
                return ResourceManager.GetString("StrMember_0_of_1_IsOfType_2_UDFB", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Member &apos;{0}&apos; of &apos;{1}&apos; is declared to be of unknown type &apos;{2}&apos;..
        /// </summary>
        public static string StrMember_0_of_1_IsOfUnknownType_2 {
            get {
                return ResourceManager.GetString("StrMember_0_of_1_IsOfUnknownType_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Merge Tool will be launched to perform merge operation. After merge process has been finished please close merge window and perform Import From File operation again to load remaining data types..
        /// </summary>
        public static string StrMergeToolWillBeLaunched {
            get {
                return ResourceManager.GetString("StrMergeToolWillBeLaunched", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Milliseconds.
        /// </summary>
        public static string StrMilliseconds {
            get {
                return ResourceManager.GetString("StrMilliseconds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Missing bit index for bit named &apos;{0}&apos;..
        /// </summary>
        public static string StrMissingBitIndexForBitNamed_0_ {
            get {
                return ResourceManager.GetString("StrMissingBitIndexForBitNamed_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Missing closing tag &apos;END_{0}&apos; for variable definition scope starting with &apos;{0}&apos;, defined around line {1}.
        /// </summary>
        public static string StrMissingClosingTag_0_ForVariableDefinitionScope_1_ {
            get {
                return ResourceManager.GetString("StrMissingClosingTag_0_ForVariableDefinitionScope_1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Missing END_IF..
        /// </summary>
        public static string StrMissingEndIf_ {
            get {
                return ResourceManager.GetString("StrMissingEndIf_", resourceCulture);
            }
        }
    }
}
