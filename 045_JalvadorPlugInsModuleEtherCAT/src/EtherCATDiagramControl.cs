using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Jalvador.BaseLib;
using static Jalvador.CommunicationsLibrary.ETHERCAT;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;


namespace Jalvador.PlugIns.ModuleEtherCAT
{
    //=====================================================================================================================
    /// <summary>
    /// View for EtherCAT module diagram.
    /// </summary>
    //=====================================================================================================================
    public partial class EtherCATDiagramControl : System.Windows.Controls.UserControl, IDiagramView
    {
        // the command to enable and disable error count diagnostics
        public static RoutedCommand Cmd_Diagnostics = new RoutedUICommand(Localizable.CmdEnableDiagnostics,
                                                                          "Cmd_Diagnostics",
                                                                          typeof(EtherCATDiagramControl));


        //-------------------------------------------------------------------------------------------------------------
        /// <summary>
        /// View model for EtherCAT module diagram view.
        /// </summary>
        //-------------------------------------------------------------------------------------------------------------
        internal class ViewModel : DiagramViewModel<EtherCATDiagramControl>
        {
            // the states of the revision
            private static State_e[] _states = new State_e[]
                                                        {State_e.Reset,
                                                         State_e.Bootstrap,
                                                         State_e.Init,
                                                         State_e.PreOperational,
                                                         State_e.SafeOperational,
                                                         State_e.Operational};

            /// <summary>
            /// Exposed as an instance property so the context menu can bind its items to it; every
            /// view model shares the one static array.
            /// </summary>
            public State_e[] States
            {
                get { return _states; }
            }

            /// <summary>
            /// Kept as the concrete module type because the base class takes it only as the module
            /// control passed to its constructor.
            /// </summary>
            private EtherCATModuleControl _moduleControl;

            public EtherCATModuleControl ModuleControl
            {
                get { return _moduleControl; }
            }

            /// <summary>
            /// The constructor subscribes to the module's PropertyChanged and never unsubscribes,
            /// so the module keeps this view model alive as long as it lives.
            /// </summary>
            public ViewModel(EtherCATModuleControl moduleControl) : base(moduleControl)
            {
                _moduleControl = moduleControl;
                // subscribe to property change events from the module control
                _moduleControl.PropertyChanged += OnModulePropertyChanged;
                // if the diagnostics are turned on, re-position the devices in the network based on topology information
                if (this.ModuleControl.IsDiagnosticsEnabled == true)
                    this.PositionDevicesInNetwork();
            }


            //=========================================================================================================
            /// <summary>
            /// Event handler for property changes on the module control.
            /// If the diagnostics are turned on, re-position the devices in the network based on topology information.
            /// If the diagnostics are turned off, initialize the port and packet error counters
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            //=========================================================================================================
            private void OnModulePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                // Only the diagnostics flag matters here; other property changes are ignored.
                if (e.PropertyName == nameof(EtherCATModuleControl.IsDiagnosticsEnabled))
                {
                    // if the diagnostics are turned on, re-position the devices in the network based on topology information
                    if (this.ModuleControl.IsDiagnosticsEnabled == true)
                        this.PositionDevicesInNetwork();
                    // otherwise, initialize the port and packet error counters
                    else
                        this.ModuleControl.ResetErrorCounters(remoteReset: false);
                }
            }


            //=========================================================================================================
            /// <summary>
            /// Arrange the devices in the network diagram based on topology.  Bypassed devices are pushed up and left,
            /// depending on where they are found during the topology traversal.
            /// </summary>
            //=========================================================================================================
            public void PositionDevicesInNetwork()
            {
                // Any failure while building or walking the topology is logged as critical and
                // swallowed, so the diagram keeps whatever positions were already set.
                try
                {
                    // initialize all diagram child nodes to origin
                    if (this.Root != null && this.Root.Children != null)
                        foreach (var childModel in this.Root.Children)
                            childModel.TopologyPosition = new System.Windows.Point(0, 0);

                    // reset the network topology stuff
                    this.ModuleControl.ClearNetworkTopology();

                    // build a topology of the modules in the network and collect the maximum branch value
                    int maxBranch = 0;
                    // The callback only records the deepest branch index seen; the nodes
                    // themselves come back through the returned root.
                    var rootTopologyNode = this.ModuleControl.BuildNetworkTopology(
                        (outDevice, outPort, inDevice, branch, depth) =>
                                {
                                    // maxBranch is captured by the lambda, so it must be declared
                                    // before this call and read only after it returns.
                                    if (branch > maxBranch)
                                        maxBranch = branch;
                                }
                    );

                    // calculate the vertical position for the root node
                    int yPos = (maxBranch + 1) / 2;

                    // display the devices using the topology
                    if (rootTopologyNode != null)
                        this.TraverseTopology(rootTopologyNode, 0, yPos);
                }
                catch (Exception e)
                {
                    Logger.LogMessage(LogMessageType.Critical, e.Message, e);
                }
            }


            //=========================================================================================================
            /// <summary>
            /// Traverse the topology of the network and arrange the devices accordingly
            /// </summary>
            /// <param name="node"></param>
            /// <param name="xPos"></param>
            /// <param name="yPos"></param>
            //=========================================================================================================
            private void TraverseTopology(TopologyNode<IModuleControl> node, int xPos, int yPos)
            {
                // post-order processing so outermost, bypassed nodes get paths of lower value

                // do branch 2
                if (node.branchPort2 != null)
                    this.TraverseTopology(node.branchPort2, xPos + 1, yPos - 1);

                // do branch 1
                if (node.branchPort1 != null)
                {
                    // if there are two branches, move this node down one so bypassed stuff is on higher path
                    if (node.branchPort2 != null && node.branchPort3 == null)
                        ++yPos;
                    // if there are no higher branches, move this node up one so bypassed stuff is on higher path
                    else if (node.branchPort3 != null && node.branchPort2 == null)
                        --yPos;
                    // The yPos changed above is also the one later stored for this node, so the
                    // node moves along with its port 1 child. Example: with ports 1 and 2 only and
                    // yPos 3, port 2 goes to row 2 and port 1 and this node go to row 4.
                    this.TraverseTopology(node.branchPort1, xPos + 1, yPos);
                }

                // do branch 3
                if (node.branchPort3 != null)
                    this.TraverseTopology(node.branchPort3, xPos + 1, yPos + 1);

                // set this device's topology position
                var deviceModel = this.Root?.Children?.FirstOrDefault(c => c.Module == node.device);
                // Topology devices with no matching diagram child are skipped and keep no
                // position.
                if (deviceModel != null)
                    deviceModel.TopologyPosition = new System.Windows.Point(xPos, yPos);
            }
        }


        //=============================================================================================================
        /// <summary>
        /// Constructor.
        /// </summary>
        //=============================================================================================================
        public EtherCATDiagramControl()
        {
            // InitializeComponent must run first, because __diagramView is created by the XAML.
            this.InitializeComponent();
            // The handler is added once here and never removed, so it lasts as long as the diagram
            // view.
            this.__diagramView.BigImagesChanged += OnBigImagesChanged;
        }


        //=============================================================================================================
        /// <summary>
        /// Event handler for the diagram image changed event.  If the diagnostics are on, re-position the modules
        /// to make sure the correct USER port comes out the right port (1=top).
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        //=============================================================================================================
        private void OnBigImagesChanged(object sender, EventArgs e)
        {
            // Until the DataContext is this control's ViewModel there is nothing to lay out.
            if ((DataContext is ViewModel viewModel) == false)
                return;

            // if the diagnostics are on, re-position the modules to make sure the correct USER port comes out
            // the right port (1=top)
            if (viewModel.ModuleControl.IsDiagnosticsEnabled == true)
                viewModel.PositionDevicesInNetwork();
        }


        //=============================================================================================================
        /// <summary>
        /// Event handler to the execution of the command to turn on diagnostics.
        /// If the diagnostics are turned on, re-position the devices in the network based on topology information.
        /// If the diagnostics are turned off, clear the port and packet error counters
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        //=============================================================================================================
        private void Cmd_Diagnostics_Execute(object obj, ExecutedRoutedEventArgs e)
        {
            // The command is ignored while no ViewModel is attached, and in that case Handled
            // stays false.
            if ((this.DataContext is ViewModel viewModel) == false)
                return;

            // 0 turns diagnostics off, 1 turns them on without active counting, and above 1 also
            // offers a counter reset and keeps counting. A null parameter, or one that is not an
            // integer, counts as 0.
            int diagnosticsState = 0; // disabled
            if (e.Parameter != null && int.TryParse(e.Parameter.ToString(), out diagnosticsState) == false)
                diagnosticsState = 0; // disabled

            // Errors from the module are reported to the user instead of being thrown out of the
            // command handler.
            try
            {
                switch (diagnosticsState)
                {
                    // turn off diagnostics
                    case 0:
                        // Setting this false makes the view model reset the counters with
                        // reset_active_counters false through OnModulePropertyChanged.
                        viewModel.ModuleControl.IsDiagnosticsEnabled = false;
                        break;

                    // turn diagnostics on
                    default:
                        // display a critical warning to the user if not enabling from menu
                        if (viewModel.ModuleControl.IsDiagnosticsEnabled == false &&
                            MPMessageBox.Show(MPMessageBox.Outlook.Critical,
                                              Window.GetWindow(this),
                                              Localizable.StrEnableDiagnostics,
                                              Localizable.StrEnablingDiagnosticsMayOverloadCommunications,
                                              Pelrorix.Windows.Controls.TaskDialogButton.OKCancel,
                                              Pelrorix.Windows.Controls.TaskDialogResult.OK) != Pelrorix.Windows.Controls.TaskDialogResult.OK)
                        {
                            // Cancelling the warning leaves the state unchanged and returns before
                            // Handled is set.
                            return;
                        }

                        // The reset question is asked only when the state is above 1, so the value
                        // is false for state 1 and for a cancelled question.
                        bool changeActiveMessageCounters = false;
                        // ask them if they want to reset counters
                        if (diagnosticsState > 1 &&
                            MPMessageBox.Show(MPMessageBox.Outlook.Question,
                                              Window.GetWindow(this),
                                              Localizable.StrResetErrorCounters,
                                              Localizable.StrResettingErrorCounters,
                                              Pelrorix.Windows.Controls.TaskDialogButton.OKCancel,
                                              Pelrorix.Windows.Controls.TaskDialogResult.OK) == Pelrorix.Windows.Controls.TaskDialogResult.OK)
                        {
                            changeActiveMessageCounters = true;
                        }

                        // collect port and packet error counters
                        viewModel.ModuleControl.ResetErrorCounters(remoteReset: changeActiveMessageCounters);
                        // Counters are reset and tracking is set before the flag changes, so the
                        // layout triggered by enabling starts from fresh counters.
                        viewModel.ModuleControl.ActiveCountersTracking = diagnosticsState > 1; // if we counted the error, keep collecting, o.w. stop

                        // turn on the diagnostics
                        viewModel.ModuleControl.IsDiagnosticsEnabled = true;
                        // The warning appears only when diagnostics are currently off; re-sending
                        // the command while they are on skips it.
                        break;
                }

            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(this, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
            }
            // Reached after a success and after a reported error, but not after a cancel or an
            // early return.
            e.Handled = true;
        }


        //=============================================================================================================
        /// <summary>
        /// Event handler to the execution of the command to set state if the user selects new state from context menu.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="args"></param>
        //=============================================================================================================
        private void StateSelected_Click(object obj, RoutedEventArgs args)
        {
            // Menu clicks before a ViewModel is attached do nothing.
            if ((this.DataContext is ViewModel viewModel) == false)
                return;

            // make sure we are not given context that isn't a State_e
            if (!(obj is System.Windows.FrameworkElement sourceControl) || !(sourceControl.DataContext is State_e))
                return;

            // The pattern checks above ensure this cast cannot fail.
            State_e chosenState = (State_e)sourceControl.DataContext;
            try
            {

                // Failures are reported against the menu item that was clicked, not against this
                // control.
                viewModel.ModuleControl.SetNewState(chosenState);
            }
            catch (Exception e)
            {
                MPErrorReport.ReportError(obj, Jalvador.SharedLibrary.Properties.Localizable.StrError, e);
            }
        }


        //=============================================================================================================
        /// <summary>
        /// The view attached to this view-model must conform to the geometry provided by DiagramControl.
        /// </summary>
        //=============================================================================================================
        System.Windows.Media.GeneralTransform IView.TransformToVisual(System.Windows.Media.Visual visual) { return TransformToVisual(visual); }
    }
}
