// Settings class of the plug-in (the Visual Studio settings designer's output is missing):
// the IEC editors' fonts, colours (Win32 colour defaults of the older generation's EditorSettings) and editing options.
namespace Jalvador.PlugIns.IEC61131_3.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed partial class EditorSettings : global::System.Configuration.ApplicationSettingsBase {
        
        private static EditorSettings defaultInstance = ((EditorSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new EditorSettings())));
        
        public static EditorSettings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string FontFamilyName {
            get {
                return ((string)(this["FontFamilyName"]));
            }
            set {
                this["FontFamilyName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public double? FontSize {
            get {
                return ((double?)(this["FontSize"]));
            }
            set {
                this["FontSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("32")]
        public double Font_LD_Max {
            get {
                return ((double)(this["Font_LD_Max"]));
            }
            set {
                this["Font_LD_Max"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool EnableLDFontZooming {
            get {
                return ((bool)(this["EnableLDFontZooming"]));
            }
            set {
                this["EnableLDFontZooming"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool ShowLineNumbers {
            get {
                return ((bool)(this["ShowLineNumbers"]));
            }
            set {
                this["ShowLineNumbers"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public uint NewTabSize {
            get {
                return ((uint)(this["NewTabSize"]));
            }
            set {
                this["NewTabSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0, 0, 0")]
        public global::System.Drawing.Color Color_Normal {
            get {
                return ((global::System.Drawing.Color)(this["Color_Normal"]));
            }
            set {
                this["Color_Normal"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("255, 98, 98")]
        public global::System.Drawing.Color Color_TrueState {
            get {
                return ((global::System.Drawing.Color)(this["Color_TrueState"]));
            }
            set {
                this["Color_TrueState"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("147, 201, 255")]
        public global::System.Drawing.Color Color_FalseState {
            get {
                return ((global::System.Drawing.Color)(this["Color_FalseState"]));
            }
            set {
                this["Color_FalseState"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0, 128, 0")]
        public global::System.Drawing.Color Color_Comments {
            get {
                return ((global::System.Drawing.Color)(this["Color_Comments"]));
            }
            set {
                this["Color_Comments"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("255, 255, 255")]
        public global::System.Drawing.Color Color_LD_Background {
            get {
                return ((global::System.Drawing.Color)(this["Color_LD_Background"]));
            }
            set {
                this["Color_LD_Background"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("255, 239, 223")]
        public global::System.Drawing.Color Color_LD_Selection {
            get {
                return ((global::System.Drawing.Color)(this["Color_LD_Selection"]));
            }
            set {
                this["Color_LD_Selection"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("220, 220, 220")]
        public global::System.Drawing.Color Color_LD_GridLines {
            get {
                return ((global::System.Drawing.Color)(this["Color_LD_GridLines"]));
            }
            set {
                this["Color_LD_GridLines"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("220, 220, 220")]
        public global::System.Drawing.Color Color_LD_LeftMargin {
            get {
                return ((global::System.Drawing.Color)(this["Color_LD_LeftMargin"]));
            }
            set {
                this["Color_LD_LeftMargin"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("220, 220, 220")]
        public global::System.Drawing.Color Color_ST_Margin {
            get {
                return ((global::System.Drawing.Color)(this["Color_ST_Margin"]));
            }
            set {
                this["Color_ST_Margin"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0, 0, 0")]
        public global::System.Drawing.Color Color_ST_Default {
            get {
                return ((global::System.Drawing.Color)(this["Color_ST_Default"]));
            }
            set {
                this["Color_ST_Default"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("255, 255, 255")]
        public global::System.Drawing.Color Color_ST_Background {
            get {
                return ((global::System.Drawing.Color)(this["Color_ST_Background"]));
            }
            set {
                this["Color_ST_Background"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("230, 230, 255")]
        public global::System.Drawing.Color Color_IL_Background {
            get {
                return ((global::System.Drawing.Color)(this["Color_IL_Background"]));
            }
            set {
                this["Color_IL_Background"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("255, 255, 255")]
        public global::System.Drawing.Color Color_SFC_Background {
            get {
                return ((global::System.Drawing.Color)(this["Color_SFC_Background"]));
            }
            set {
                this["Color_SFC_Background"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("255, 239, 223")]
        public global::System.Drawing.Color Color_SFC_Selection {
            get {
                return ((global::System.Drawing.Color)(this["Color_SFC_Selection"]));
            }
            set {
                this["Color_SFC_Selection"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("220, 220, 220")]
        public global::System.Drawing.Color Color_SFC_GridLines {
            get {
                return ((global::System.Drawing.Color)(this["Color_SFC_GridLines"]));
            }
            set {
                this["Color_SFC_GridLines"] = value;
            }
        }
        
        // the LD and SFC editors' default text colour (black)
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0, 0, 0")]
        public global::System.Drawing.Color Color_LD_Default {
            get {
                return ((global::System.Drawing.Color)(this["Color_LD_Default"]));
            }
            set {
                this["Color_LD_Default"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0, 0, 0")]
        public global::System.Drawing.Color Color_SFC_Default {
            get {
                return ((global::System.Drawing.Color)(this["Color_SFC_Default"]));
            }
            set {
                this["Color_SFC_Default"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("255, 0, 0")]
        public global::System.Drawing.Color Color_SFC_Locked {
            get {
                return ((global::System.Drawing.Color)(this["Color_SFC_Locked"]));
            }
            set {
                this["Color_SFC_Locked"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("210, 210, 255")]
        public global::System.Drawing.Color Color_SFC_Step {
            get {
                return ((global::System.Drawing.Color)(this["Color_SFC_Step"]));
            }
            set {
                this["Color_SFC_Step"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("210, 255, 210")]
        public global::System.Drawing.Color Color_SFC_Trans {
            get {
                return ((global::System.Drawing.Color)(this["Color_SFC_Trans"]));
            }
            set {
                this["Color_SFC_Trans"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("255, 255, 255")]
        public global::System.Drawing.Color Color_ST_Selection {
            get {
                return ((global::System.Drawing.Color)(this["Color_ST_Selection"]));
            }
            set {
                this["Color_ST_Selection"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("255, 255, 255")]
        public global::System.Drawing.Color Color_FBD_Background {
            get {
                return ((global::System.Drawing.Color)(this["Color_FBD_Background"]));
            }
            set {
                this["Color_FBD_Background"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("255, 0, 0")]
        public global::System.Drawing.Color Color_FBD_ArcTypeError {
            get {
                return ((global::System.Drawing.Color)(this["Color_FBD_ArcTypeError"]));
            }
            set {
                this["Color_FBD_ArcTypeError"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("65, 105, 225")]
        public global::System.Drawing.Color Color_Constants {
            get {
                return ((global::System.Drawing.Color)(this["Color_Constants"]));
            }
            set {
                this["Color_Constants"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("128, 0, 0")]
        public global::System.Drawing.Color Color_Keywords {
            get {
                return ((global::System.Drawing.Color)(this["Color_Keywords"]));
            }
            set {
                this["Color_Keywords"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100, 149, 237")]
        public global::System.Drawing.Color Color_ST_SelectionBackground {
            get {
                return ((global::System.Drawing.Color)(this["Color_ST_SelectionBackground"]));
            }
            set {
                this["Color_ST_SelectionBackground"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool PromptForInstance {
            get {
                return ((bool)(this["PromptForInstance"]));
            }
            set {
                this["PromptForInstance"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool PromptForIOVar {
            get {
                return ((bool)(this["PromptForIOVar"]));
            }
            set {
                this["PromptForIOVar"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AutoDeclareVarInstance {
            get {
                return ((bool)(this["AutoDeclareVarInstance"]));
            }
            set {
                this["AutoDeclareVarInstance"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool AutoRemoveVars {
            get {
                return ((bool)(this["AutoRemoveVars"]));
            }
            set {
                this["AutoRemoveVars"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DefineVariablesOnStatementEnd {
            get {
                return ((bool)(this["DefineVariablesOnStatementEnd"]));
            }
            set {
                this["DefineVariablesOnStatementEnd"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DetectNewVariable {
            get {
                return ((bool)(this["DetectNewVariable"]));
            }
            set {
                this["DetectNewVariable"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool EnableSnippets {
            get {
                return ((bool)(this["EnableSnippets"]));
            }
            set {
                this["EnableSnippets"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool EnableAdvancedST {
            get {
                return ((bool)(this["EnableAdvancedST"]));
            }
            set {
                this["EnableAdvancedST"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool UseJalvadorLadderEditor {
            get {
                return ((bool)(this["UseJalvadorLadderEditor"]));
            }
            set {
                this["UseJalvadorLadderEditor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int FBD_DefaultFBSize {
            get {
                return ((int)(this["FBD_DefaultFBSize"]));
            }
            set {
                this["FBD_DefaultFBSize"] = value;
            }
        }
        
        /// <summary>
        /// Whether the FFLD editor shows its tip after a contact or coil is inserted (this
        /// build's own setting).
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowContactCoilToolTip {
            get {
                return ((bool)(this["ShowContactCoilToolTip"]));
            }
            set {
                this["ShowContactCoilToolTip"] = value;
            }
        }
        
        /// <summary>
        /// The size of a new SFC chart's cells: 0 small, 1 medium, 2 large (this build's own
        /// setting; GetCellSize_SFC gives the pixels).
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int DefaultCellSize_SFC {
            get {
                return ((int)(this["DefaultCellSize_SFC"]));
            }
            set {
                this["DefaultCellSize_SFC"] = value;
            }
        }
    }
}
