/*
 * Registers the controller commands (motion stop, stop all programs, drives enabled, reset, and
 * the two autorun actions) with the component base under the Controller path, then reacts to each
 * configuration change. The handler maps the changed functionality key to a UI target and a
 * location key, and adds or removes a UI creator depending on the configuration's Enabled flag.
 * Each added creator looks up its element in the controller resource dictionary only when invoked.
 * Keys with no case, such as Controller.DrivesEnabled, leave the UI untouched. The private
 * constructor means the static Instance field is the only object built.
 */
using System.Windows;
using Jalvador.SharedLibrary.Functionalities;
using Jalvador.MotionPerfect.LocalResources;
using System.Windows.Controls;
using Jalvador.SharedLibrary.Themes;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    public class ControllerFunctionalities : ApplicationComponentBase
    {
        #region Private constants

        /// <summary>
        /// Each UI element has two keys: the resource key names the element inside
        /// ControllerFunctionalitiesResourceDictionary, and the location key identifies it under
        /// its target in RemoveUICreator and AddUICreator.
        /// </summary>
        private const string ToolbarButtonMotionStopResourceKey = "btnMotionStop";
        private const string ToolbarButtonMotionStopKey = "MainWindow.ToolBar.MotionStop";

        private const string MenyItemStopAllProgramsResourceKey = "miStopAllPrograms";
        private const string MenuItemStopAllProgramsKey = "MainWindow.Menu.Build/Run.StopAllPrograms";
        private const string MenuItemResetControllerResourceKey = "miResetControler";
        private const string MenuItemResetControllerKey = "MainWindow.Menu.Controller.ResetController";
        private const string MenuItemSetAutorunProgramsResourceKey = "miSetAutorun";
        private const string MenuItemSetAutorunProgramsKey = "MainWindow.Menu.Build/Run.Autorun";
        private const string menuItemRunPowerUpProgramsResourceKey = "miRunPowerUpProgram";
        private const string menuItemRunPowerUpProgramsKey = "MainWindow.Menu.Build/Run.RunAutorunPrograms";

        #endregion

        #region Private static fields

        /// <summary>
        /// Read on every lookup rather than cached, so each call goes through the dictionary's
        /// Instance getter, which is per thread.
        /// </summary>
        private static ResourceDictionary MyResources
        {
            get
            {
                return ControllerFunctionalitiesResourceDictionary.Instance;
            }
        }

        #endregion
        #region Construction

        private ControllerFunctionalities()
        {
            this.RegisterFunctionality("Controller.MotionStop", StringTable.CmdMotionStop,
                                                StringTable.ttStopProgramsAndAxesMotion,
                                                IconSet.MotionStop24,
                                                FunctionalityPath.Controller);
            this.RegisterFunctionality("Controller.StopAllPrograms", StringTable.StrHaltProgams,
                                                StringTable.StrStopAllPrograms,
                                                IconSet.ProgramStopAll_16,
                                                FunctionalityPath.Controller);
            this.RegisterFunctionality("Controller.DrivesEnabled", StringTable.CmdDrivesEnabled,
                                                null,
                                                IconSet.DrivesEnabled,
                                                FunctionalityPath.Controller);
            this.RegisterFunctionality("Controller.ResetMC", StringTable.StrResetMC,
                                                null,
                                                null,
                                                FunctionalityPath.Controller);
            // Nests an Autorun level under the Controller path, reusing its text and icon; both
            // autorun functionalities below share this one path object.
            var autorun = new FunctionalityPath(FunctionalityPath.Controller.Path, FunctionalityPath.Controller.Icon,
                                                new FunctionalityPath(StringTable.StrAutorun,
                                                                        null,
                                                                        null));
            this.RegisterFunctionality("Controller.SetAutoRunPrograms", StringTable.StrSetAutorun,
                                                null,
                                                null,
                                                autorun);
            this.RegisterFunctionality("Controller.RunAutorunPrograms", StringTable.StrRunAutorun,
                                                null,
                                                null,
                                                autorun);
            // Subscribed after all registrations, so every later configuration change for these
            // keys is routed to InstallUIComponents.
            this.OnFunctionalityConfigurationChanged += new FunctionalityConfigurationChange(
                                                ControllerFunctionalities_OnFunctionalityConfigurationChanged);
        }

        void ControllerFunctionalities_OnFunctionalityConfigurationChanged(object sender, FunctionalityConfigurationEventArgs e)
        {
            InstallUIComponents(e.FunctionalityConfiguration, e.FunctionalityAccessibility);
        }

        #endregion

        #region ApplicationComponentBase Members

        protected override string CreateComponentName()
        {
            return "ControlerGlobalFunctionalities";
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Only the five keys listed below produce UI; any other key falls to the default branch
        /// and changes nothing.
        /// </summary>
        private void InstallUIComponents(IFunctionalityConfiguration configuration,
                                            IFunctionalityAccessibilityCheck accessibilityCheck)
        {
            switch (configuration.Key)
            {
                // Motion stop is the only item placed on the main tool bar; the rest go into
                // menus.
                case "Controller.MotionStop":
                    this.RefreshUICreators("MainWindow.ToolBar", ToolbarButtonMotionStopKey,
                                            ToolbarButtonMotionStopResourceKey, configuration.Enabled);
                    break;
                case "Controller.StopAllPrograms":
                    this.RefreshUICreators("MainWindow.Menu.Build/Run", MenuItemStopAllProgramsKey, 
                                            MenyItemStopAllProgramsResourceKey, configuration.Enabled);
                    break;
                case "Controller.ResetMC":
                    this.RefreshUICreators("MainWindow.Menu.Controller", MenuItemResetControllerKey,
                                            MenuItemResetControllerResourceKey, configuration.Enabled);
                    break;
                case "Controller.SetAutoRunPrograms":
                    this.RefreshUICreators("MainWindow.Menu.Build/Run", MenuItemSetAutorunProgramsKey,
                                            MenuItemSetAutorunProgramsResourceKey, configuration.Enabled);
                    break;
                case "Controller.RunAutorunPrograms":
                    this.RefreshUICreators("MainWindow.Menu.Build/Run", menuItemRunPowerUpProgramsKey,
                                            menuItemRunPowerUpProgramsResourceKey, configuration.Enabled);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Enabled adds a creator whose lambda captures resourceKey and reads the dictionary when
        /// the UI asks for the element; disabled removes the creator registered under the same
        /// target and key pair.
        /// </summary>
        private void RefreshUICreators(string target, string key,
                                        string resourceKey,                                        
                                        bool isEnable)
        {
            if (isEnable)
                base.AddUICreator(target, key, () => { return MyResources[resourceKey]; });
            else
                base.RemoveUICreator(target, key);
        }

        #endregion

        #region Public static fields

        /// <summary>
        /// Public mutable static created when the type initialises; the constructor registers
        /// everything, so registration happens once per type load.
        /// </summary>
        public static ControllerFunctionalities Instance = new ControllerFunctionalities();

        #endregion
    }
}
