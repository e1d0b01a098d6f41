/*
 * Code-behind for a WPF control whose data context is expected to be an ENIContentModel. Whenever
 * that data context changes to such a model, the embedded topology view gets a new view model
 * built from the model's root and project. Clicking the cycle time element opens a value editor
 * popup below it, seeded with the master configuration's current cycle time and offering preset
 * choices. When the popup commits, the entered text is parsed and written back to the master
 * configuration.
 */
#region Using Directives

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using Jalvador.CustomControlsLib;
using Jalvador.CustomControlsLib.ViewModels;
using Jalvador.SharedLibrary;

#endregion

namespace Jalvador.PlugIns.ModuleEtherCAT.NewStack
{
    /// <summary>
    /// Interaction logic for Master.xaml
    /// </summary>
    public partial class Master : UserControl
    {
        #region Construction

        public Master()
        {
            // Hook up to the data context changed event
            DataContextChanged += OnMasterDataContextChanged;

            InitializeComponent();
        }

        #endregion

        #region Event Handlers

        private void OnMasterDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A null data context or one of another type leaves the topology view's existing data
            // context as it was.
            ENIContentModel model = DataContext as ENIContentModel;
            if (model != null)
            {
                // Wire up the topology view to the data context
                __topologyView.DataContext = new Topology.TopologyViewModel(model.Root, model.Project);
            }
        }

        private void OnCycleTimeClick(object sender, RoutedEventArgs e)
        {
            ENIContentModel model = DataContext as ENIContentModel;
            if (model != null)
            {
                Popup popup = new ValueEditorPopup(Properties.Localizable.StrNetworkCycleTime_, new ValueModel(model.Root.MasterConfig.CycleTime), ApplyCycleTime, ValuePresenterMask.Integer, ValuePresenterMask.Integer, null, null, new List<string>() { "50", "125", "250", "500", "1000", "2000", "4000" });
                popup.Placement = PlacementMode.Bottom;
                popup.PlacementTarget = __cycleTime;
                popup.IsOpen = true;
            }
        }

        private void ApplyCycleTime(IRawValueModel model)
        {
            uint cycleTime;
            // The data context is read again at commit time, so if it changed while the popup was
            // open, the value goes to the new model.
            if (uint.TryParse(model.RawValue, out cycleTime))
            {
                (DataContext as ENIContentModel).Root.MasterConfig.CycleTime = cycleTime;
            }
        }

        #endregion
    }
}
