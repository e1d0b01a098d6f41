/*
 * Resource dictionary that hosts the routed command for starting the driver install wizard.
 * Instance is created lazily once per thread because the field is ThreadStatic. The command
 * handler runs the wizard inside the main window's try/catch wrapper.
 */
using System;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Windows.Input;

using Jalvador.SharedLibrary;

using Jalvador.CommunicationsLibrary;

using Jalvador.PlugIns.ComboDrive.Properties;

namespace Jalvador.PlugIns.ComboDrive.Views.DriversInstallWizard
{
    public partial class InstallDriversResourceDictionary : ResourceDictionary
    {
        public static RoutedCommand Cmd_InstallDrivers = new RoutedUICommand(Localizable.StrInstallDX3Drivers, "Cmd_InstallDrivers", typeof(InstallDriversResourceDictionary));

        [ThreadStatic]
        private static InstallDriversResourceDictionary _instance;

        public InstallDriversResourceDictionary()
        {
            InitializeComponent();
        }

        public static InstallDriversResourceDictionary Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new InstallDriversResourceDictionary();
                }

                return _instance;
            }
        }

        #region Event Handlers

        /// <summary>
        /// The wizard is started with a null target connection, so its commission step opens its
        /// own gateway. The dialog result is not used.
        /// </summary>
        private void Cmd_InstallDrivers_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var mw = MPSingletons.MainWindow;

            mw.RunTryCatchBlock(() =>
            {
                var drive = DriversInstallWizard.Run(mw, null);
            });
        }

        #endregion
    }
}
