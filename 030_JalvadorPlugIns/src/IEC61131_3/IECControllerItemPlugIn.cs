/*
 * Prepares and registers the IEC 61131-3 plug-in with the host application.
 * IECControllerItemPlugInInfo describes the plug-in to the host and hands it the single IECPlugin
 * held by IECControllerItemPlugInAccessor. On initialization the plug-in sets up the native K5
 * environment in a fixed order: services first, then PATH and K5MAIN, hardware definitions and
 * K5ROOT, translations and language, the function-block filter, the runtime and the IOD DLL. Only
 * after that does it run base initialization, register every factory service and import system
 * data types. Disposal runs base disposal first, then unregisters factories and disposes the
 * services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.PlugIns.IEC61131_3.Themes;
using Jalvador.PlugIns.IEC61131_3.Views;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;

namespace Jalvador.PlugIns.IEC61131_3
{
    /// <summary>
    /// Passes the localized resource manager, the resource keys for name and description, a lambda
    /// returning the shared plug-in instance, the settings page types and the two settings objects
    /// to the base descriptor.
    /// </summary>
    internal class IECControllerItemPlugInInfo : PlugInInfoBase
    {
        public IECControllerItemPlugInInfo() : base(Localizable.ResourceManager, //
                                                    "FriendlyName",
                                                    "DescriptionID", () => IECControllerItemPlugInAccessor.Instance, //
                                                    typeof(PageSettingsGeneral),
                                                    typeof(PageSettingsEditorGeneral),
                                                    typeof(PageSettingsEditorFontsAndColors), typeof(PageSettings_Variables), EditorSettings.Default, Settings.Default)
        {
        }

        public override IEnumerable<Block> Acknowledgements
        {
            get
            {
                // Acknowledgement blocks come from the IEC resource dictionary rather than from
                // the localized strings.
                return GetAcknowledgementsFromResources(IECResourceDictionary.Instance);
            }
        }
    }

    internal static class IECControllerItemPlugInAccessor
    {
        internal static IECPlugin Instance
        {
            get
            {
                return _plugin;
            }
        }
        /// <summary>
        /// Created once when the accessor type is first used, so every caller of Instance gets this
        /// same object.
        /// </summary>
        private static IECPlugin _plugin = new IECPlugin();

        internal class IECPlugin : PlugInBase
        {
            internal IECPlugin() : base(new ResourceDictionary[] { Theme.Instance })
            {
            }

            protected override void OnInitialize()
            {
                // Install Services
                ServiceManager.InitializeDefaultServices();
                
                //---------------------------------------------
                // 1. Set environment variable path
                var environmentPath = Environment.GetEnvironmentVariable("PATH");
                var pluginFolderPath = ServiceManager.GetService<PluginFolderLocator>().Path;
                // This is a substring test on the whole PATH string, so the plug-in folder is
                // appended at most once per process.
                if (!environmentPath.Contains(pluginFolderPath))
                {
                  // Example: "C:\Win;" becomes "C:\Win;D:\Plug;". Trimming first avoids a doubled
                  // separator.
                  environmentPath = environmentPath.TrimEnd(';') + ";" + pluginFolderPath + ";";
                  System.Environment.SetEnvironmentVariable("PATH", environmentPath);
                  environmentPath = Environment.GetEnvironmentVariable("PATH");
                }

                // 2. Set environment variable K5MAIN
                var k5DataFolder = K5IniHelper.GetDataPath();
                // Ensures K5MAIN ends in a separator; the same folder is later combined with file
                // names for translations and IOD.
                if (!k5DataFolder.EndsWith("\\"))
                    k5DataFolder += "\\";
                Environment.SetEnvironmentVariable("K5MAIN", k5DataFolder, EnvironmentVariableTarget.Process);

                // 3. Install the latest HW configuration file
                ServiceManager.GetService<HWDefUpdater>().InstallUpdate();
                // Removing and then reinstalling K5ROOT leaves a fresh entry even if one was
                // already present.
                K5IniHelper.UnInstall_K5ROOT();
                K5IniHelper.Install_K5ROOT();

                // Copy translation files and select the language (intentionally ignoring errors)
                try
                {
                    // Needed before the first call to K5IniHelper.ChangeLanguage.
                    foreach(System.IO.FileInfo fileInfo in new System.IO.DirectoryInfo(ServiceManager.GetService<HWDefUpdater>().TranslationFolderPath).EnumerateFiles())
                    {
                        string destinationFile = System.IO.Path.Combine(k5DataFolder, fileInfo.Name);
                        // Copies only files that are missing or older at the destination, so
                        // unchanged translations are not rewritten on every start.
                        if (!System.IO.File.Exists(destinationFile) || fileInfo.LastWriteTimeUtc > System.IO.File.GetLastWriteTimeUtc(destinationFile))
                        {
                            System.IO.File.Copy(fileInfo.FullName, destinationFile, true);
                        }
                    }

                    K5IniHelper.ChangeLanguage(Localizable.CalratraLanguageName, Localizable.CalratraLocalizationExtension);
                    K5IniHelper.EnableUnicodeSettings();
                    K5ResApi.SelectLang(Localizable.CalratraLanguageName);
                }
                catch (System.Exception)
                {
                }

                // The filter path comes from HWDefUpdater, so this load runs after the hardware
                // update above.
                ServiceManager.GetService<SupportedFunctionBlocksFilter>().Load(ServiceManager.GetService<HWDefUpdater>().ExternalFunctionsFilterPath);

                RuntimeLoader.LoadRuntime();
                // Create K5BusShm2.dll file for IOD.
                string iodFolderPath = System.IO.Path.Combine(k5DataFolder, "IOD");
                string IODFilePath = System.IO.Path.Combine(iodFolderPath, "K5BusShm2.dll");
                System.IO.Directory.CreateDirectory(iodFolderPath);
                // The embedded DLL is written on every initialization, and the IOD folder is
                // created first so the write has a target.
                using (var input = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Jalvador.PlugIns.IEC61131_3.IOD.K5BusShm2.dll"))
                using (var output = System.IO.File.OpenWrite(IODFilePath))
                    input.CopyTo(output);

                //---------------------------------------------
                base.OnInitialize();

                // Factories are registered only after base.OnInitialize, once the default services
                // installed at the top exist.
                foreach (object service in ServiceManager.GetServices())
                {
                    if (service is IFactoryBase)
                    {
                        (service as IFactoryBase).Register();
                    }
                }

                ImportSystemTypes();
            }

            private void ImportSystemTypes()
            {
                // If no IECSystemTypesCache service is registered, the null-conditional yields
                // null and no types are imported.
                IEnumerable<ISystemDataType> serviceTypes = ServiceManager.GetService<IECSystemTypesCache>()?.Types;
                if (serviceTypes != null)
                {
                    // Ensure registered types are sorted so their UIIDs have a predictable sequence.
                    // UIID is just the index in a sorted dictionary.
                    SystemDataTypes.RegisterTypes(serviceTypes.OrderBy(item => item.Name));
                }
            }

            protected override void OnDispose()
            {
                // Base disposal runs before the factories are unregistered and the services are
                // disposed.
                base.OnDispose();

                foreach (object service in ServiceManager.GetServices())
                {
                    if (service is IFactoryBase)
                    {
                        (service as IFactoryBase).Unregister();
                    }
                }

                ServiceManager.DisposeServices();
            }
        }
    }
}
