/*
 * Holds a shared singleton resource dictionary that defines the Status command. Its handler finds
 * the intelligent device from the view model of the element that raised the command and opens that
 * device's tool window.
 */
using System.Windows;

namespace Jalvador.PlugIns.JalraZo
{
    using Jalvador.SharedLibrary;
    using System;

    public partial class MSBusResourceDictionary : ResourceDictionary
    {
        #region singleton
        /// <summary>
        /// Owner type for the commands defined in this dictionary.
        /// </summary>
        private static Type _myType = typeof(MSBusResourceDictionary);

        private static MSBusResourceDictionary _instance = new MSBusResourceDictionary();
        public static MSBusResourceDictionary Instance => _instance;
        #endregion singleton

        #region Commands
        /// <summary>
        /// Localized label, with the field name as the command name.
        /// </summary>
        public readonly static System.Windows.Input.RoutedUICommand Cmd_Status = new System.Windows.Input.RoutedUICommand(Jalvador.SharedLibrary.Properties.Localizable.StrStatus, nameof(Cmd_Status), _myType);
        #endregion Commands

        public MSBusResourceDictionary()
        {
            InitializeComponent();
        }

        #region Commands methods
        private void Cmd_Status_Execute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Find device related to this diagram based on current view control
            if (!(e.OriginalSource is FrameworkElement uiElement) || !(uiElement.DataContext is IntelligentDeviceDiagramViewModel vm)) { return; }
            // Nothing opens when the diagram's module is not an intelligent device.
            if (!(vm.Module is IIntelligentDevice device)) { return; }

            // The originating element is passed along when the tool window is opened.
            device.OpenToolWindow(uiElement);
        }
        #endregion Commands methods
    }
}
