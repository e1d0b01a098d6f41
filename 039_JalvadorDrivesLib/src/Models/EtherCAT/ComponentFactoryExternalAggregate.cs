/*
 * Adds external jog, profile-jog and state components to non-drive modules by wrapping another
 * component factory. The wrapped factory runs first, so its output is visible when this one
 * decides what to add. Test-move controllers are built only when the controller's token table has
 * AXIS_ENABLE_OVERRIDE, and only for jog kinds not already in the list. Their settings are exposed
 * as parameters through reflection-bound values over a data link built from XML descriptors. The
 * external state component is added last, even when building the test-move components throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using Jalvador.SharedLibrary;
using d = Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.XSD;
using System.Windows;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;

namespace Jalvador.DrivesLib.Models.EtherCAT
{ 
    /// <summary>
    /// This class attaches additional components that are loaded from external data to the drive.
    /// The specialization is that the components have embedded control logic that uses axis object
    /// values to know what value should be reported as state. The component also needs to write
    /// back to the axis object to control the drive state.
    /// </summary>
    public class ComponentFactoryExternalAggregate : IComponentFactory
    {
        #region private data

        /// <summary>
        /// Inner factory; it is always called before this factory adds anything of its own.
        /// </summary>
        private IComponentFactory _aggregated;
        private IEnumerable<Parameter> _parameters;
        private ParameterResources _resources;
        /// <summary>
        /// Handed to every created component and controller so each can resolve the axis bound to
        /// the module.
        /// </summary>
        private IAxisProvider _axisNumber;
        /// <summary>
        /// Its token table decides whether test-move controllers are built, and its AxisParams go
        /// to the profile-jog component.
        /// </summary>
        private IController _controller;

        #endregion

        #region constructor

        /// <summary>
        /// Pass in the aggregated factory.
        /// </summary>
        /// <param name="aggregated">The factory that we are aggregate for extra features</param>
        public ComponentFactoryExternalAggregate(IComponentFactory aggregated, IAxisProvider axisNumber, IEnumerable<Parameter> parameters, ParameterResources resources, IController controller)
        {
            _aggregated = aggregated;
            _parameters = parameters;
            _axisNumber = axisNumber;
            _resources = resources;
            _controller = controller;
        }

        #endregion

        #region public methods

        /// <summary>
        /// This method creates any new components that we want to attach,
        /// and returns the aggregated factories abilities.
        /// </summary>
        /// <param name="module">The module</param>
        /// <param name="state">The state</param>
        /// <param name="components">Existing components.This is only provided for reference 
        /// of existing ones. The returned components are added outside this call.</param>
        /// <param name="ioTimeout">Communications timeout</param>
        /// <param name="pollMonitorsTimeoutMs">Timeout value for monitor polling</param>
        /// <param name="asyncHelper">A helper object that can be used to call off the UI thread</param>
        public void CreateComponentsFor(Module module, ModuleState state, IList<DriveComponent> components, int ioTimeout, int pollMonitorsTimeoutMs, AsyncActionHelper asyncHelper)
        {
            // Runs first and fills the same list, so the duplicate checks below also see what the
            // inner factory added.
            _aggregated.CreateComponentsFor(module, state, components, ioTimeout, pollMonitorsTimeoutMs, asyncHelper);
            // Drive modules get nothing beyond what the inner factory produced.
            if (!(module is Drive)) // ignore enable control and jog test moves for the drives
            {
                try
                {
                    // Stays null when the module has no encoder component or none with Id 58; the
                    // movers get it as their counts-per-rev source either way.
                    IInfoField encoderInfo = null;
                    Component_Encoder encoders = module.GetComponent<Component_Encoder>();
                    if (encoders != null)
                    {
                        Encoder encoder = encoders.GetEncoderInfos().FirstOrDefault(e => e.Id == 58u);
                        if (encoder != null)
                        {
                            encoderInfo = encoder;
                        }
                    }
                    ControllerJogTestMove_EtherCAT mover = null;
                    ControllerPJogTestMove_EtherCAT pjogMover = null;
                    IDataLink link = null;
                    IEnumerable<DriveValue> values = null;

                    // Both movers depend on the override token; with no token table, mover and
                    // pjogMover stay null and no test-move components are made.
                    if (_controller.TokenTable != null &&
                        _controller.TokenTable.HasToken<TokenSystemVariable_t>("AXIS_ENABLE_OVERRIDE"))
                    {
                        // Skips creating a jog controller when any Component_Jog, including a
                        // subclass, is already in the list.
                        if (null == components.FirstOrDefault(c => typeof(Component_Jog).IsInstanceOfType(c)))
                        {
                            mover = new ControllerJogTestMove_EtherCAT(encoderInfo, _controller, _axisNumber, module);
                        }

                        if (null == components.FirstOrDefault(c => typeof(Component_PJog).IsInstanceOfType(c)))
                        {
                            // The last argument records whether the controller has a MOVETEST
                            // token, which later selects between the move-test command and a plain
                            // move.
                            pjogMover = new ControllerPJogTestMove_EtherCAT(
                                encoderInfo, 
                                _controller, 
                                _axisNumber, 
                                module, 
                                _controller.TokenTable.HasToken<TokenNormal_t>("MOVETEST"));
                        }
                    }

                    // The parameter component is shared by both movers, so it is built once if
                    // either of them exists.
                    if (pjogMover != null || mover != null)
                    {
                        // Test-move descriptors come from a fixed subfolder of the XML data
                        // folder, not from the module's own data.
                        DriveLoader loader = new DriveLoader(Path.Combine(ParameterRepository.FullXMLDataFolder, @"DriveData\TestMoveConfiguration"));
                        // Takes the first supported drive in that folder and loads its module data
                        // named "DriveTestMove".
                        ModuleData data = loader.LoadModuleData(loader.SupportedDrives.FirstOrDefault(), "DriveTestMove");
                        ParameterResources resources = new ParameterResources(false, new ResourceManager[] { Properties.Parameters.ResourceManager });
                        // ToDictionary throws if two descriptors share a number, and
                        // CreateObjectLinks throws if an expected number is missing. Either way no
                        // test-move components are added, because the exception skips the rest of
                        // the try block.
                        values = CreateObjectLinks(data.ParameterDescriptors.ToDictionary(p => p.number, p => p), resources, pjogMover, mover);
                        link = new DataLink_EtherCATExtenral(values);
                        // Every value CreateObjectLinks returns is a Parameter, so OfType keeps
                        // them all for the editor.
                        components.Add(new Component_ParametersExternal(module, state, resources, values.OfType<Parameter>(), link, asyncHelper));
                    }

                    if (mover != null)
                    {
                        // ERRORMASK is passed as a method group, so the jog component queries the
                        // error mask on each call with its own communications context.
                        components.Add(new Component_JogExternal(module, _axisNumber, mover.ERRORMASK, ioTimeout, asyncHelper));
                    }
                    if (pjogMover != null)
                    {
                        components.Add(new Component_PJogExternal(module, _axisNumber, _controller.AxisParams, pjogMover.ERRORMASK, pjogMover.TestMoveSupported, ioTimeout, asyncHelper));
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged rather than rethrown, so component creation for the
                    // module continues.
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }

                // Outside the try block, so every non-drive module gets a state component even
                // when test-move setup fails.
                components.Add(new Component_ExternalState(module, _axisNumber, ioTimeout, asyncHelper));
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Expects descriptor numbers 0 to 3, 10 to 18, 21 and 22 to be present. Numbers 0 to 3 and
        /// 21 bind to the jog controller, and 10 to 18 and 22 bind to the profile-jog controller.
        /// </summary>
        private IEnumerable<DriveValue> CreateObjectLinks(Dictionary<uint,deviceParameter_t> parameterInfos, ParameterResources resources, ControllerPJogTestMove_EtherCAT pjogTestMove, ControllerJogTestMove_EtherCAT jogTestMove)
        {
            // Builds 15 parameters. The two command parameters bind a read and write method pair,
            // and the rest bind a property with the flag true. Members are found by name string,
            // so renaming a controller method or property means updating the string here.
            return new DriveValue[]
                {
                    // jog test move parameters
                    new Parameter(parameterInfos[0u],null,
                        new ExternalParameterValue(
                            parameterInfos[0u], jogTestMove,
                            typeof(ControllerJogTestMove_EtherCAT).GetMethod("readJOG_COMMAND"), typeof(ControllerJogTestMove_EtherCAT).GetMethod("writeJOG_COMMAND")), null, resources),

                    new Parameter(parameterInfos[1u],null,
                        new ExternalParameterValue(
                            parameterInfos[1u], jogTestMove,
                            typeof(ControllerJogTestMove_EtherCAT).GetProperty("JOG_SPEED"), true), null, resources),

                    new Parameter(parameterInfos[2u],null,
                        new ExternalParameterValue(
                            parameterInfos[2u], jogTestMove,
                            typeof(ControllerJogTestMove_EtherCAT).GetProperty("ACCEL"), true), null, resources), 

                    new Parameter(parameterInfos[3u],null,
                        new ExternalParameterValue(
                            parameterInfos[3u], jogTestMove,
                            typeof(ControllerJogTestMove_EtherCAT).GetProperty("DECCEL"), true), null, resources), 

                    // pjog test move parameters
                    new Parameter(parameterInfos[10u],null,
                        new ExternalParameterValue(
                            parameterInfos[10u], pjogTestMove, 
                            typeof(ControllerPJogTestMove_EtherCAT).GetMethod("readPJOG_COMMAND"), typeof(ControllerPJogTestMove_EtherCAT).GetMethod("writePJOG_COMMAND")), null, resources),

                    new Parameter(parameterInfos[11u],null,
                        new ExternalParameterValue(
                            parameterInfos[11u], pjogTestMove,
                            typeof(ControllerPJogTestMove_EtherCAT).GetProperty("Dist0"), true), null, resources), 

                    new Parameter(parameterInfos[12u],null,
                        new ExternalParameterValue(
                            parameterInfos[12u], pjogTestMove,
                            typeof(ControllerPJogTestMove_EtherCAT).GetProperty("Speed0"), true), null, resources),

                    new Parameter(parameterInfos[13u],null,
                        new ExternalParameterValue(
                            parameterInfos[13u], pjogTestMove,
                            typeof(ControllerPJogTestMove_EtherCAT).GetProperty("Accel0"), true), null, resources), 

                    new Parameter(parameterInfos[14u],null,
                        new ExternalParameterValue(
                            parameterInfos[14u], pjogTestMove,
                            typeof(ControllerPJogTestMove_EtherCAT).GetProperty("Dwell0"), true), null, resources),

                    new Parameter(parameterInfos[15u],null,
                        new ExternalParameterValue(
                            parameterInfos[15u], pjogTestMove,
                            typeof(ControllerPJogTestMove_EtherCAT).GetProperty("Dist1"), true), null, resources),

                    new Parameter(parameterInfos[16u],null,
                        new ExternalParameterValue(
                            parameterInfos[16u], pjogTestMove,
                            typeof(ControllerPJogTestMove_EtherCAT).GetProperty("Speed1"), true), null, resources),

                    new Parameter(parameterInfos[17u],null,
                        new ExternalParameterValue(
                            parameterInfos[17u], pjogTestMove,
                            typeof(ControllerPJogTestMove_EtherCAT).GetProperty("Accel1"), true), null, resources),

                    new Parameter(parameterInfos[18u],null,
                        new ExternalParameterValue(
                            parameterInfos[18u], pjogTestMove,
                            typeof(ControllerPJogTestMove_EtherCAT).GetProperty("Dwell1"), true), null, resources),

                    // jog and pjog test move shared
                    new Parameter(parameterInfos[21u],null,
                        new ExternalParameterValue(
                            parameterInfos[21u], jogTestMove,
                            typeof(ControllerJogTestMove_EtherCAT).GetProperty("FE_LIMIT"), true), null, resources),

                    new Parameter(parameterInfos[22u],null,
                        new ExternalParameterValue(
                            parameterInfos[22u], pjogTestMove,
                            typeof(ControllerPJogTestMove_EtherCAT).GetProperty("FE_LIMIT"), true), null, resources)
                };
        }

        #endregion
    }
}
