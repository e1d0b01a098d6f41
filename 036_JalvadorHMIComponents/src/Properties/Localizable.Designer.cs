namespace Jalvador.HMIComponents.Properties {
    using System;
    
    
    /// <summary>
    ///   Локализованные строковые ресурсы
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Localizable {
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Localizable() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Jalvador.HMIComponents.Properties.Localizable", typeof(Localizable).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Переопределяет свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса привязки strongly typed.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0} {1} without previous conditional action...
        /// </summary>
        public static string Str_0_WithoutPrevious_1_ {
            get {
                return ResourceManager.GetString("Str_0_WithoutPrevious_1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на in.
        /// </summary>
        public static string Str_in {
            get {
                return ResourceManager.GetString("Str_in", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на MY.
        /// </summary>
        public static string Str_my {
            get {
                return ResourceManager.GetString("Str_my", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на page.
        /// </summary>
        public static string Str_page {
            get {
                return ResourceManager.GetString("Str_page", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на &lt;Not specified&gt;.
        /// </summary>
        public static string Str_Unspecified_ {
            get {
                return ResourceManager.GetString("Str_Unspecified_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на A control with such name already exists:{0}.
        /// </summary>
        public static string StrAControlWithSuchNameAlreadyExists___ {
            get {
                return ResourceManager.GetString("StrAControlWithSuchNameAlreadyExists___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Close message box: {0}.
        /// </summary>
        public static string StrActionTypeCloseMsgBox_0 {
            get {
                return ResourceManager.GetString("StrActionTypeCloseMsgBox_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Show menu: {0}.
        /// </summary>
        public static string StrActionTypeShowMenu_0 {
            get {
                return ResourceManager.GetString("StrActionTypeShowMenu_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Show message box: {0}.
        /// </summary>
        public static string StrActionTypeShowMsgBox_0 {
            get {
                return ResourceManager.GetString("StrActionTypeShowMsgBox_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Align Centers.
        /// </summary>
        public static string StrAlignCenters {
            get {
                return ResourceManager.GetString("StrAlignCenters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Align Middles.
        /// </summary>
        public static string StrAlignMiddles {
            get {
                return ResourceManager.GetString("StrAlignMiddles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Align To Bottom.
        /// </summary>
        public static string StrAlignToBottom {
            get {
                return ResourceManager.GetString("StrAlignToBottom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Align To Left.
        /// </summary>
        public static string StrAlignToLeft {
            get {
                return ResourceManager.GetString("StrAlignToLeft", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Align To Right.
        /// </summary>
        public static string StrAlignToRight {
            get {
                return ResourceManager.GetString("StrAlignToRight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Align To Top.
        /// </summary>
        public static string StrAlignToTop {
            get {
                return ResourceManager.GetString("StrAlignToTop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Append {0} with {1}.
        /// </summary>
        public static string StrAppend_0_With_1_ {
            get {
                return ResourceManager.GetString("StrAppend_0_With_1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Binding changed for {0}.
        /// </summary>
        public static string StrBindingChangedFor_0_ {
            get {
                return ResourceManager.GetString("StrBindingChangedFor_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Bitmap source cannot be null.
        /// </summary>
        public static string StrBmpSrcCannotBeNull {
            get {
                return ResourceManager.GetString("StrBmpSrcCannotBeNull", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Cannot create an instance of{0}stream: {1}.
        /// </summary>
        public static string StrCannotCreateAnInstanceOf {
            get {
                return ResourceManager.GetString("StrCannotCreateAnInstanceOf", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Cannot create component descriptor for: &quot;{0}&quot;.
        /// </summary>
        public static string StrCannotCreateComponentDescriptorFor {
            get {
                return ResourceManager.GetString("StrCannotCreateComponentDescriptorFor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Cannot create instance of type {0}(type of variable{1}).
        /// </summary>
        public static string StrCannotCreateInstanceOfType {
            get {
                return ResourceManager.GetString("StrCannotCreateInstanceOfType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Cannot create instance of type {0}.
        /// </summary>
        public static string StrCannotCreateInstanceOfType_ {
            get {
                return ResourceManager.GetString("StrCannotCreateInstanceOfType_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Cannot find the requested type, the source may be invalid:{0}.
        /// </summary>
        public static string StrCannotFindTheRequestedType {
            get {
                return ResourceManager.GetString("StrCannotFindTheRequestedType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Cannot resolve type for control {0}, type name string {1}.
        /// </summary>
        public static string StrCannotResolveType_ {
            get {
                return ResourceManager.GetString("StrCannotResolveType_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Changed {0}.
        /// </summary>
        public static string StrChanged_0_ {
            get {
                return ResourceManager.GetString("StrChanged_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Changed Z order.
        /// </summary>
        public static string StrChangedZOrder {
            get {
                return ResourceManager.GetString("StrChangedZOrder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Copy.
        /// </summary>
        public static string StrCopy {
            get {
                return ResourceManager.GetString("StrCopy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Copy {0} to {1}.
        /// </summary>
        public static string StrCopy_0_To_1_ {
            get {
                return ResourceManager.GetString("StrCopy_0_To_1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Copying hosted content of a different type - this may lead to run-time errors. Source descriptor type: {0}. Because current version doesn&apos;t support dynamic code generation these errors may only occur on trying to hook utility window as content.
        /// </summary>
        public static string StrCopyingHostedContentOfDifferentType {
            get {
                return ResourceManager.GetString("StrCopyingHostedContentOfDifferentType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Created.
        /// </summary>
        public static string StrCreated {
            get {
                return ResourceManager.GetString("StrCreated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Created instance is not a control (it&apos;s type: {0}).
        /// </summary>
        public static string StrCreatedInstanceIsNotAControl {
            get {
                return ResourceManager.GetString("StrCreatedInstanceIsNotAControl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Custom properties{0}.
        /// </summary>
        public static string StrCustomProperties_0_ {
            get {
                return ResourceManager.GetString("StrCustomProperties_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Date/Time column.
        /// </summary>
        public static string StrDateTimeColumn {
            get {
                return ResourceManager.GetString("StrDateTimeColumn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Decrement {0} by {1}.
        /// </summary>
        public static string StrDecrement_0_By_1_ {
            get {
                return ResourceManager.GetString("StrDecrement_0_By_1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Deleted.
        /// </summary>
        public static string StrDeleted {
            get {
                return ResourceManager.GetString("StrDeleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Delete selected.
        /// </summary>
        public static string StrDeleteSelected {
            get {
                return ResourceManager.GetString("StrDeleteSelected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Design screen size test.
        /// </summary>
        public static string StrDesignScreenSizeTest {
            get {
                return ResourceManager.GetString("StrDesignScreenSizeTest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ELSE statement after previous ELSE is detected.
        /// </summary>
        public static string StrELSEAfterPreviousELSE {
            get {
                return ResourceManager.GetString("StrELSEAfterPreviousELSE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ELSE IF statement after ELSE is detected.
        /// </summary>
        public static string StrELSEIFAfterELSE {
            get {
                return ResourceManager.GetString("StrELSEIFAfterELSE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на (Empty).
        /// </summary>
        public static string StrEmptyControlName {
            get {
                return ResourceManager.GetString("StrEmptyControlName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на empty expression.
        /// </summary>
        public static string StrEmptyExpression {
            get {
                return ResourceManager.GetString("StrEmptyExpression", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Error message {}TObjectStringFile}cannot be null or empty.
        /// </summary>
        public static string StrErrorMsgCannotBeNullOrEmpty {
            get {
                return ResourceManager.GetString("StrErrorMsgCannotBeNullOrEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Event actions changed for {0}.
        /// </summary>
        public static string StrEventActionsChangedFor_0_ {
            get {
                return ResourceManager.GetString("StrEventActionsChangedFor_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Execute &quot;{0}&quot;.
        /// </summary>
        public static string StrExecute_0_ {
            get {
                return ResourceManager.GetString("StrExecute_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на FOR statement has no end value expression.
        /// </summary>
        public static string StrFORStatementHasNoEndValueExpression {
            get {
                return ResourceManager.GetString("StrFORStatementHasNoEndValueExpression", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на FOR statement has no start value expression.
        /// </summary>
        public static string StrFORStatementHasNoStartValueExpression {
            get {
                return ResourceManager.GetString("StrFORStatementHasNoStartValueExpression", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Go to: {0} Page.
        /// </summary>
        public static string StrGoTo_0_Page {
            get {
                return ResourceManager.GetString("StrGoTo_0_Page", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Hide for editing.
        /// </summary>
        public static string StrHideForEditing {
            get {
                return ResourceManager.GetString("StrHideForEditing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Image column.
        /// </summary>
        public static string StrImageColumn {
            get {
                return ResourceManager.GetString("StrImageColumn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Increment {0} by {1}.
        /// </summary>
        public static string StrIncrement_0_By_1_ {
            get {
                return ResourceManager.GetString("StrIncrement_0_By_1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Invalid arithmetic operation expression.
        /// </summary>
        public static string StrInvalidArithmeticOperation {
            get {
                return ResourceManager.GetString("StrInvalidArithmeticOperation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Invalid axis index: {0}.
        /// </summary>
        public static string StrInvalidAxisIndexX {
            get {
                return ResourceManager.GetString("StrInvalidAxisIndexX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Invalid format for OpenKeyPad action: &quot;{0}&quot;.
        /// </summary>
        public static string StrInvalidFormatForOpenKeyPadAction_0_ {
            get {
                return ResourceManager.GetString("StrInvalidFormatForOpenKeyPadAction_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Invalid format for OpenPopup action: &quot;{0}&quot;.
        /// </summary>
        public static string StrInvalidFormatForOpenPopupAction_0_ {
            get {
                return ResourceManager.GetString("StrInvalidFormatForOpenPopupAction_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Invalid format for VS action: &quot;{0}&quot;.
        /// </summary>
        public static string StrInvalidFormatForVSAction_0_ {
            get {
                return ResourceManager.GetString("StrInvalidFormatForVSAction_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Invalid HMI local variable index: {0}.
        /// </summary>
        public static string StrInvalidHmiLocalVarIndexX {
            get {
                return ResourceManager.GetString("StrInvalidHmiLocalVarIndexX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Invalid input type: {0}.
        /// </summary>
        public static string StrInvalidInputTypeX {
            get {
                return ResourceManager.GetString("StrInvalidInputTypeX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Invalid IO point: {0}.
        /// </summary>
        public static string StrInvalidIOIndexX {
            get {
                return ResourceManager.GetString("StrInvalidIOIndexX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Invalid IO range: from {0} to {1}.
        /// </summary>
        public static string StrInvalidIORangeXY {
            get {
                return ResourceManager.GetString("StrInvalidIORangeXY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Invalid IO type: {0}.
        /// </summary>
        public static string StrInvalidIOTypeX {
            get {
                return ResourceManager.GetString("StrInvalidIOTypeX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Invalid port: {0}.
        /// </summary>
        public static string StrInvalidPortX {
            get {
                return ResourceManager.GetString("StrInvalidPortX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Invalid process number: {0}.
        /// </summary>
        public static string StrInvalidProcessNumberX {
            get {
                return ResourceManager.GetString("StrInvalidProcessNumberX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Invalid program variable: {0}.
        /// </summary>
        public static string StrInvalidProgramVariableX {
            get {
                return ResourceManager.GetString("StrInvalidProgramVariableX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Invalid slot: {0}.
        /// </summary>
        public static string StrInvalidSlotX {
            get {
                return ResourceManager.GetString("StrInvalidSlotX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Invalid special token: {0}.
        /// </summary>
        public static string StrInvalidSpecialToken_0_ {
            get {
                return ResourceManager.GetString("StrInvalidSpecialToken_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Invalid statement{}{0}.
        /// </summary>
        public static string StrInvalidStatementType_0_ {
            get {
                return ResourceManager.GetString("StrInvalidStatementType_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Invalid system variable: {0}.
        /// </summary>
        public static string StrInvalidSysVariableX {
            get {
                return ResourceManager.GetString("StrInvalidSysVariableX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Invalid TABLE index: {0}.
        /// </summary>
        public static string StrInvalidTABLEIndexX {
            get {
                return ResourceManager.GetString("StrInvalidTABLEIndexX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Invalid variable value: {0}.
        /// </summary>
        public static string StrInvalidValueX {
            get {
                return ResourceManager.GetString("StrInvalidValueX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Invalid VR index: {0}.
        /// </summary>
        public static string StrInvalidVRIndexX {
            get {
                return ResourceManager.GetString("StrInvalidVRIndexX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Layout for.
        /// </summary>
        public static string StrLayoutFor {
            get {
                return ResourceManager.GetString("StrLayoutFor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Layout for {0}.
        /// </summary>
        public static string StrLayoutFor_ {
            get {
                return ResourceManager.GetString("StrLayoutFor_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Loader cannot be null.
        /// </summary>
        public static string StrLoaderCannotBeNull {
            get {
                return ResourceManager.GetString("StrLoaderCannotBeNull", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Local variables changed.
        /// </summary>
        public static string StrLocalVariablesChanged {
            get {
                return ResourceManager.GetString("StrLocalVariablesChanged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Missing {0} statement.
        /// </summary>
        public static string StrMissing_0_Statement {
            get {
                return ResourceManager.GetString("StrMissing_0_Statement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Missing, or program state doesn&apos;t allow to modify user variable: {0}.
        /// </summary>
        public static string StrMissingOrUncompiledProgramX {
            get {
                return ResourceManager.GetString("StrMissingOrUncompiledProgramX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Missing tgt information for &quot;{0}&quot;:{1}.
        /// </summary>
        public static string StrMissingTGTInformationFor {
            get {
                return ResourceManager.GetString("StrMissingTGTInformationFor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Test mode: Theme selection, {0}({1}) is selected. All pages open in testing window of size: {2}. Editor shows only the part(size) inside the button test page..
        /// </summary>
        public static string StrMode_TestPageSize_Hint {
            get {
                return ResourceManager.GetString("StrMode_TestPageSize_Hint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Move.
        /// </summary>
        public static string StrMove {
            get {
                return ResourceManager.GetString("StrMove", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Move selected.
        /// </summary>
        public static string StrMoveSelected {
            get {
                return ResourceManager.GetString("StrMoveSelected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на NEXT variable ({0}) does not match FOR statement ({1}).
        /// </summary>
        public static string StrNEXTVariable_0_DoesNotMatchFOR_1_ {
            get {
                return ResourceManager.GetString("StrNEXTVariable_0_DoesNotMatchFOR_1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на no conditional expression.
        /// </summary>
        public static string StrNoConditionExpression {
            get {
                return ResourceManager.GetString("StrNoConditionExpression", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на No folder provider available.
        /// </summary>
        public static string StrNoFolderProviderAvailable {
            get {
                return ResourceManager.GetString("StrNoFolderProviderAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на No screen loaded.
        /// </summary>
        public static string StrNoPageLoaded {
            get {
                return ResourceManager.GetString("StrNoPageLoaded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на No target.
        /// </summary>
        public static string StrNoTarget {
            get {
                return ResourceManager.GetString("StrNoTarget", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на &lt;null&gt;.
        /// </summary>
        public static string StrNull {
            get {
                return ResourceManager.GetString("StrNull", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Open {0} KeyPad for {1}.
        /// </summary>
        public static string StrOpen_0_KeypadFor_1_ {
            get {
                return ResourceManager.GetString("StrOpen_0_KeypadFor_1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Page.
        /// </summary>
        public static string StrPage {
            get {
                return ResourceManager.GetString("StrPage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Page {0} exists, but not referenced(close all pages referenced, then return to the main page).
        /// </summary>
        public static string StrPageXExistsButNotReferencedY {
            get {
                return ResourceManager.GetString("StrPageXExistsButNotReferencedY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Paste.
        /// </summary>
        public static string StrPaste {
            get {
                return ResourceManager.GetString("StrPaste", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Progress column.
        /// </summary>
        public static string StrProgressColumn {
            get {
                return ResourceManager.GetString("StrProgressColumn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Resize.
        /// </summary>
        public static string StrResize {
            get {
                return ResourceManager.GetString("StrResize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Right click to edit.
        /// </summary>
        public static string StrRightClickToEdit {
            get {
                return ResourceManager.GetString("StrRightClickToEdit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Same height.
        /// </summary>
        public static string StrSameHeight {
            get {
                return ResourceManager.GetString("StrSameHeight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Same horizontal spacing.
        /// </summary>
        public static string StrSameHorizontalSpacing {
            get {
                return ResourceManager.GetString("StrSameHorizontalSpacing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Same size.
        /// </summary>
        public static string StrSameSize {
            get {
                return ResourceManager.GetString("StrSameSize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Same vertical spacing.
        /// </summary>
        public static string StrSameVerticalSpacing {
            get {
                return ResourceManager.GetString("StrSameVerticalSpacing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Same width.
        /// </summary>
        public static string StrSameWidth {
            get {
                return ResourceManager.GetString("StrSameWidth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Set {0} to {1}.
        /// </summary>
        public static string StrSet_0_To_1_ {
            get {
                return ResourceManager.GetString("StrSet_0_To_1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Style cannot be null.
        /// </summary>
        public static string StrStyleCannotBeNull {
            get {
                return ResourceManager.GetString("StrStyleCannotBeNull", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Styles{}&quot;{0}&quot;.
        /// </summary>
        public static string StrStyles_0_ {
            get {
                return ResourceManager.GetString("StrStyles_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Styles changed.
        /// </summary>
        public static string StrStylesChanged {
            get {
                return ResourceManager.GetString("StrStylesChanged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Text column.
        /// </summary>
        public static string StrTextColumn {
            get {
                return ResourceManager.GetString("StrTextColumn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Tgd load failed: {0}.
        /// </summary>
        public static string StrTGDLoadFailed {
            get {
                return ResourceManager.GetString("StrTGDLoadFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Toggle 0.
        /// </summary>
        public static string StrToggle0 {
            get {
                return ResourceManager.GetString("StrToggle0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Unknown action on line {0}.
        /// </summary>
        public static string StrUnknownActionOnLineX {
            get {
                return ResourceManager.GetString("StrUnknownActionOnLineX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Unknown action syntax for &quot;{0}&quot;.
        /// </summary>
        public static string StrUnknownActionSyntax {
            get {
                return ResourceManager.GetString("StrUnknownActionSyntax", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Unknown column.
        /// </summary>
        public static string StrUnknownColumn {
            get {
                return ResourceManager.GetString("StrUnknownColumn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Unknown MMI source BASIC syntax: &quot;{0}&quot;.
        /// </summary>
        public static string StrUnknownMCSourceBASICSyntax {
            get {
                return ResourceManager.GetString("StrUnknownMCSourceBASICSyntax", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Unknown MMI source TGD syntax: &quot;{0}&quot;.
        /// </summary>
        public static string StrUnknownMCSourceTGDSyntax {
            get {
                return ResourceManager.GetString("StrUnknownMCSourceTGDSyntax", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Unknown property or variable: {0}.
        /// </summary>
        public static string StrUnknownPropertyOrVariableX {
            get {
                return ResourceManager.GetString("StrUnknownPropertyOrVariableX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Unknown syntax for variable indexing: {0}.
        /// </summary>
        public static string StrUnknownVariableIndexingSyntax {
            get {
                return ResourceManager.GetString("StrUnknownVariableIndexingSyntax", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Unsupported Type - {0} for the variable - {1}.
        /// </summary>
        public static string StrUnsupportedType {
            get {
                return ResourceManager.GetString("StrUnsupportedType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Use %% for % and %% for %.
        /// </summary>
        public static string StrUseDoublePrecent {
            get {
                return ResourceManager.GetString("StrUseDoublePrecent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Validator cannot be null.
        /// </summary>
        public static string StrValidatorCannotBeNull {
            get {
                return ResourceManager.GetString("StrValidatorCannotBeNull", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Value{0}.
        /// </summary>
        public static string StrValue {
            get {
                return ResourceManager.GetString("StrValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Variable type {0} was not recognized or null pointer for expression.
        /// </summary>
        public static string StrVariableTypeNotRecognizedOrNull {
            get {
                return ResourceManager.GetString("StrVariableTypeNotRecognizedOrNull", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Virtual keyboard settings.
        /// </summary>
        public static string StrVirtualKeyboardSettings {
            get {
                return ResourceManager.GetString("StrVirtualKeyboardSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Wrong mode: {0}.
        /// </summary>
        public static string StrWrongModeX {
            get {
                return ResourceManager.GetString("StrWrongModeX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Wrong refresh time: {0}.
        /// </summary>
        public static string StrWrongRefreshTimeX {
            get {
                return ResourceManager.GetString("StrWrongRefreshTimeX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0} in {1}.
        /// </summary>
        public static string StrXputInY {
            get {
                return ResourceManager.GetString("StrXputInY", resourceCulture);
            }
        }
    }
}
