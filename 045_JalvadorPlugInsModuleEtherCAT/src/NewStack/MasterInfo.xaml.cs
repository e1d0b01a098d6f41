/*
 * Code-behind for a control that edits a master's cycle time when its data context is an
 * EniWrapper Master. Clicking the cycle time element opens a value editor popup below it, seeded
 * with the master's CycleTime and offering preset values. The popup calls ApplyCycleTime with the
 * edited value, which writes the parsed number straight back to CycleTime.
 */
#region Using Directives

using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Jalvador.CustomControlsLib;
using Jalvador.CustomControlsLib.ViewModels;
using Jalvador.SharedLibrary;

#endregion

namespace Jalvador.PlugIns.ModuleEtherCAT.NewStack
{
    /// <summary>
    /// Interaction logic for MasterInfo.xaml
    /// </summary>
    public partial class MasterInfo : UserControl
    {
        #region Construction

        public MasterInfo()
        {
            InitializeComponent();
        }

        #endregion

        #region Event Handlers

        private void OnCycleTimeClick(object sender, RoutedEventArgs e)
        {
            // Any other data context, including null, makes the click do nothing.
            if (DataContext is Jalvador.EtherCATLib.Models.EniWrapper.Master master)
            {
                // Both masks are Integer, and the string list supplies preset choices alongside
                // free entry.
                Popup popup = new ValueEditorPopup(Properties.Localizable.StrNetworkCycleTime_, new ValueModel(master.CycleTime), ApplyCycleTime, ValuePresenterMask.Integer, ValuePresenterMask.Integer, null, null, new List<string>() { "50", "125", "250", "500", "1000", "2000", "4000" });
                popup.Placement = PlacementMode.Bottom;
                popup.PlacementTarget = __cycleTime;
                popup.IsOpen = true;
            }
        }

        /// <summary>
        /// Runs when the popup commits; text that is not a decimal unsigned integer leaves the
        /// cycle time unchanged.
        /// </summary>
        private void ApplyCycleTime(IRawValueModel model)
        {
            uint cycleTime;
            // The data context is read again here, so a value committed after the data context
            // changed goes to the new master.
            if (uint.TryParse(model.RawValue, out cycleTime))
            {
                (DataContext as Jalvador.EtherCATLib.Models.EniWrapper.Master).CycleTime = cycleTime;
            }
        }

        #endregion
    }
}
