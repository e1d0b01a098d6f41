/*
 * Registers project templates as an update component, built from the project template manager
 * singleton and the template URLs in settings. All checking and installing comes from the base
 * class, and ignored versions are looked up in the IgnoreTemplateUpdates setting.
 */
using Jalvador.MotionPerfect.Properties;

namespace Jalvador.MotionPerfect.Updates
{
    public class ProjectTemplatesUpdateAction : Jalvador.MotionPerfect.Updates.PredefinedObjectUpdateComponent<Jalvador.SharedLibrary.IPredefinedObject>
    {
        public static void Register()
        {
            // The constructor is private, so Register is the only way to create an instance, and
            // each call registers a new one.
            Jalvador.BaseLib.Singleton<Jalvador.SharedLibrary.UpdateService>.Instance.RegisterUpdateComponent(new Jalvador.MotionPerfect.Updates.ProjectTemplatesUpdateAction());
        }

        private ProjectTemplatesUpdateAction() : 
                base(Jalvador.BaseLib.Singleton<Jalvador.MotionPerfect.Templates.ProjectTemplateManagerImpl>.Instance, Settings.Default.URLTemplateUpdateCheck, Settings.Default.URLTemplateDownload, Settings.Default.URLTemplateDownloadPage)
        {
        }

        protected override bool IsIgnoredVersion(string version)
        {
            // Matches the formatted version against the list stored in the IgnoreTemplateUpdates
            // setting using the shared static helper.
            return Jalvador.MotionPerfect.Updates.ComponentUpdaterBase.IsIgnoredVersion(version, Jalvador.MotionPerfect.Properties.Settings.Default.IgnoreTemplateUpdates);
        }

        protected override string IgnoreUpdateSettingName
        {
            get
            {
                // Names the same setting that IsIgnoredVersion reads.
                return "IgnoreTemplateUpdates";
            }
        }

        private static System.Windows.ResourceKey _iconProject = Jalvador.MotionPerfect.Themes.IconSet.ProjectFolder_32;
        public override System.Windows.ResourceKey IconKey
        {
            get
            {
                return _iconProject;
            }
        }
        public override string DisplayName
        {
            get
            {
                return LocalResources.StringTable.StrProjectTemplates;
            }
        }

        public override string Description
        {
            get 
            {
                return LocalResources.StringTable.StrTemplatesUsedForCreatingNewMotionPerfectProjectsWithPredefinedContent;
            }
        }
    }
}
