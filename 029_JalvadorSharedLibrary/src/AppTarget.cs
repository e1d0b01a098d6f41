/*
 * Holds the target-name strings the application's parts share as keys, each starting with "App."
 * and some with a further dotted segment. Because these are const, their values are copied into
 * calling assemblies at compile time, so changing a value means rebuilding every project that uses
 * it.
 */
namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Container class for application target names.
    /// </summary>
    public static class AppTarget
    {
        public const string ProjectItemDescriptions             = "App.ProjectItemDescriptions";
        public const string ProjectItemHibernation              = "App.ProjectItemHibernation";
        public const string MainWindowOpen                      = "App.MainWindowOpen";
        public const string ToolFactory                         = "App.ToolFactory";
        public const string ProjectItemProtection               = "App.ProjectItemProtection";
        public const string EncryptionTask                      = "App.EncryptionTask";
        /// <summary>
        /// The string differs from the field name because it ends in "Factories", so code must
        /// match on this constant and not on text built from the field name.
        /// </summary>
        public const string WatchToolFactory                    = "App.WatchToolFactories";
        public const string PackageManager                      = "App.PackageManager";
        public const string TemplateManager                     = "App.TemplateManager";
        public const string CodeGeneration                      = "App.CodeGeneration";
        public const string TreeViewItemStyle                   = "App.TreeViewItemStyle";
        /// <summary>
        /// Unlike most of its neighbours, this value has two segments after "App.", so a lookup
        /// that splits on dots sees three parts here.
        /// </summary>
        public const string MotionPerfectGeneralFunctionality   = "App.MotionPerfect.GeneralFunctionality";
        public const string IntelligentDevice                   = "App.IntelligentDevice";
        public const string LadderEditor                        = "App.LadderEditor";
    }
}
