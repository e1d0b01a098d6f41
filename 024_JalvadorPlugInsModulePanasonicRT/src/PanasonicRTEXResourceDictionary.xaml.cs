/*
 * Holds a single shared instance of the dictionary, created in a static initializer and read
 * elsewhere through Instance. It also defines the Status routed command. The handler follows the
 * clicked element's DataContext to an IntelligentDeviceDiagramViewModel and then to its Module.
 * When that module is an IIntelligentDevice, the handler asks it to open its tool window anchored
 * to the element.
 */
using System;
using System.Windows;
using System.Windows.Input;

using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.PlugIns.ModulePanasonicRTEX
{
    public partial class PanasonicRTEXResourceDictionary
    {
        /// <summary>
        /// Static initializers run in text order, so this is already set when Cmd_Status uses it as
        /// the owner type.
        /// </summary>
        static Type _myType = typeof(PanasonicRTEXResourceDictionary);

        private static PanasonicRTEXResourceDictionary _instance = new PanasonicRTEXResourceDictionary();

        public PanasonicRTEXResourceDictionary()
        {
            InitializeComponent();
        }

        public static PanasonicRTEXResourceDictionary Instance
        {
            get
            {
                return _instance;
            }
        }

        #region --- Commands ---

        #region Status

        public static readonly RoutedUICommand Cmd_Status = new RoutedUICommand(Localizable.StrStatus, "Cmd_Status", _myType);
        #endregion
        #endregion

        #region Status Command

        void Cmd_Status_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Each cast is checked. If the source, the view model or the module does not match,
            // the command silently does nothing.
            FrameworkElement element = e.OriginalSource as FrameworkElement;

            if (element != null)
            {
                IntelligentDeviceDiagramViewModel viewModel = element.DataContext as IntelligentDeviceDiagramViewModel;

                if (viewModel != null)
                {
                    IIntelligentDevice intelligentDevice = viewModel.Module as IIntelligentDevice;

                    if (intelligentDevice != null)
                    {
                        intelligentDevice.OpenToolWindow(element);
                    }
                }
            }
        }
        #endregion
    }
}
