/*
 * Registers the update component for packages. Register creates the only instance, since the
 * constructor is private, and hands it to the UpdateService singleton. The shared
 * predefined-object update logic receives the package manager and the package check, download and
 * download-page URLs from settings.
 */
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.MotionPerfect.Properties;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Updates
{
    public class PackageUpdateAction : PredefinedObjectUpdateComponent<IPackage>
    {
        public static void Register()
        {
            Singleton<UpdateService>.Instance.RegisterUpdateComponent(new PackageUpdateAction());
        }

        private PackageUpdateAction() :
            base(Singleton<ItemPackageManagerImpl>.Instance, Settings.Default.URLPackageUpdateCheck, Settings.Default.URLPackageDownload, Settings.Default.URLPackageDownloadPage)
        {
        }

        /// <summary>
        /// Reads the same IgnorePackageUpdates setting that IgnoreUpdateSettingName names, so
        /// versions skipped through IgnoreUpdate are recognised here.
        /// </summary>
        protected override bool IsIgnoredVersion(string version)
        {
            return ComponentUpdaterBase.IsIgnoredVersion(version, Settings.Default.IgnorePackageUpdates);
        }

        protected override string IgnoreUpdateSettingName
        {
            get
            {
                return "IgnorePackageUpdates";
            }
        }

        public override ResourceKey IconKey
        {
            get
            {
                return ItemPackage.s_PackageIconKey;
            }
        }

        public override string DisplayName
        {
            get
            {
                return StringTable.StrPackages;
            }
        }

        public override string Description
        {
            get
            {
                return StringTable.StrProjectComponentsContainingPredefinedFunctionality;
            }
        }
    }
}
