using System;
using System.Linq;

using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    //-------------------------------------------------------------------------------------------------
    /// <summary>
    /// An adorner class to wire up the interconnections in an EtherCAT network.
    /// </summary>
    //-------------------------------------------------------------------------------------------------
    class EtherCATDiagramWiringAdorner : DiagramWiringAdorner
    {
        //=============================================================================================================
        /// <summary>
        /// Handles the traversal of the device tree hierarchy and adorns the nodes in the tree with
        /// the correct network diagram wiring.
        /// </summary>
        //=============================================================================================================
        class TreeProcessor
        {
            /// <summary>
            /// These fields are set once per render pass and checked for null, so the recursion
            /// never has to check them again.
            /// </summary>
            private readonly EtherCATDiagramWiringAdorner _adorner;
            private readonly System.Windows.Media.DrawingContext _drawingContext;
            private readonly IDiagramModuleViewModel _modelRoot;
            private readonly int _offset;


            //=========================================================================================================
            /// <summary>
            /// Constructor for TreeProcessor
            /// </summary>
            /// <param name="adorner"></param>
            /// <param name="drawingContext"></param>
            /// <param name="modelRoot"></param>
            //=========================================================================================================
            public TreeProcessor(EtherCATDiagramWiringAdorner adorner, System.Windows.Media.DrawingContext drawingContext, IDiagramModuleViewModel modelRoot)
            {
                // Any null argument throws at once, before a single wire is drawn.
                _adorner = adorner ?? throw new ArgumentNullException(nameof(adorner));
                _drawingContext = drawingContext ?? throw new ArgumentNullException(nameof(drawingContext));
                _modelRoot = modelRoot ?? throw new ArgumentNullException(nameof(modelRoot));

                // One side offset, computed once with the value 6, is shared by every branch line
                // in this pass.
                _offset = _adorner.CalcSideOffset(6);
            }

            //=========================================================================================================
            /// <summary>
            /// Recursive routine to process a network port.  If more devices lie on the other side of the connection
            /// the child device is processed as a result.
            /// </summary>
            /// <param name="outModel"></param>
            /// <param name="port"></param>
            /// <param name="inNode"></param>
            //=========================================================================================================
            private void ProcessPort(IDiagramModuleViewModel outModel, int port, TopologyNode<IModuleControl> inNode)
            {
                // An empty port means no device is attached there, so nothing is drawn.
                if (inNode == null)
                    return;

                // get outbound port connector on outbound device
                var outPort = outModel.View.Connectors?.FirstOrDefault(c => c.Index == port);
                // The connector lookup falls back in order: first by index, then by the preferred
                // name, then by the other name, and finally to a made-up "OUT" connector at the
                // module centre. Ports 1 and 3 prefer OUT and port 2 prefers TOUT.
                if (outPort == null)
                    outPort = outModel.View.Connectors?.FirstOrDefault(c => port == 1 ? c.Name == "OUT"
                                                                        : port == 2 ? c.Name == "TOUT"
                                                                        : c.Name == "OUT");
                if (outPort == null)
                    outPort = outModel.View.Connectors?.FirstOrDefault(c => port == 1 ? c.Name == "TOUT"
                                                                        : port == 2 ? c.Name == "OUT"
                                                                        : c.Name == "TOUT");
                if (outPort == null)
                    outPort = new DiagramConnector(outModel.View, "OUT", port, new System.Windows.Point(outModel.View.ModuleSize.Width * 0.5,
                                                                                                        outModel.View.ModuleSize.Height * 0.5));

                // get the model for the child device
                var inModel = _modelRoot.FindChildModel(inNode.device);
                // A topology device with no diagram model stops that branch, so nothing below it
                // is drawn.
                if (inModel == null)
                    return;

                // get inbound port connector on inbound device
                var inPort = inModel.View.Connectors?.FirstOrDefault(c => c.Index == 0);
                // The inbound connector is index 0. Failing that, it takes the name that matches
                // the outbound pair (OUT to IN, TOUT to TIN), then the other name, then a made-up
                // centre "IN" connector.
                if (inPort == null)
                    inPort = inModel.View.Connectors?.FirstOrDefault(c => outPort.Name == "OUT" ? c.Name == "IN" : c.Name == "TIN");
                if (inPort == null)
                    inPort = inModel.View.Connectors?.FirstOrDefault(c => outPort.Name == "OUT" ? c.Name == "TIN" : c.Name == "IN");
                if (inPort == null)
                    inPort = new DiagramConnector(inModel.View, "IN", 0, new System.Windows.Point(inModel.View.ModuleSize.Width * 0.5,
                                                                                                   inModel.View.ModuleSize.Height * 0.5));

                // connect the inbound port to the outbound port of the adjacent module
                var ii = outPort.Name == "TOUT" ? EtherCATModuleControl.iiTIN_TOUT
                                                : EtherCATModuleControl.iiIN_OUT;
                // IsConnectionOK receives the inbound port first, which is the reverse of the
                // order ConnectionPair uses.
                var cp = new ConnectionPair(outPort, inPort, IsConnectionOK(inPort, outPort));
                _adorner.DrawInterconnectionDirectLine(_drawingContext, ii, _offset, ref cp);

                // process the child device recursively
                ProcessNode(inModel, inNode);
            }

            //=========================================================================================================
            /// <summary>
            /// Process a given device node recursively, determining top, left right and bottom side devices.
            /// </summary>
            /// <param name="model"></param>
            /// <param name="node"></param>
            //=========================================================================================================
            public void ProcessNode(IDiagramModuleViewModel model, TopologyNode<IModuleControl> node)
            {
                // A null node ends the recursion; the topology tree limits its depth.
                if (node == null)
                    return;

                // process port 1 - will be the topmost adjacent device
                ProcessPort(model, 1, node.branchPort1);

                // process port 2 - will be the left, lower adjacent device
                ProcessPort(model, 2, node.branchPort2);

                // process port 3 - will be the bottom adjacent device
                ProcessPort(model, 3, node.branchPort3);


                // process the simple OUT->IN and TOUT->TIN relationships that all modules make
                foreach (var ii in model.Module.InterconnectionInfos.Where(ii => ii != EtherCATModuleControl.iiIN_OUT &&
                                                                                 ii != EtherCATModuleControl.iiTIN_TOUT))
                    _adorner.ProcessInterconnection(_drawingContext, model, ii);
            }
        }


        //=============================================================================================================
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="diagram"></param>
        /// <param name="view"></param>
        //=============================================================================================================
        public EtherCATDiagramWiringAdorner(EtherCATDiagramView diagram, System.Windows.UIElement view)
            : base(diagram, view)
        {

        }


        //=============================================================================================================
        /// <summary>
        /// Handle processing of the diagram when the diagnostics are active.  This means we may have a topology with
        /// more than two ports
        /// </summary>
        /// <param name="drawingContext"></param>
        /// <param name="modelDiagram"></param>
        //=============================================================================================================
        protected override void ProcessDiagram(System.Windows.Media.DrawingContext drawingContext, IDiagramViewModel modelDiagram)
        {
            // get the module control
            var moduleControl = modelDiagram?.Root?.Module as EtherCATModuleControl;

            // if the diagnostics are turned on, use the network topology to connect the modules, o.w. just
            // connect as a chain
            if (moduleControl != null && moduleControl.IsDiagnosticsEnabled == true)
            {
                var processor = new TreeProcessor(this, drawingContext, modelDiagram.Root);
                // ProcessNode checks Topology for null, so an unbuilt topology draws no branches
                // but does not throw.
                processor.ProcessNode(modelDiagram.Root, moduleControl.Topology);
            }
            else
                base.ProcessDiagram(drawingContext, modelDiagram);
        }
    }
}
