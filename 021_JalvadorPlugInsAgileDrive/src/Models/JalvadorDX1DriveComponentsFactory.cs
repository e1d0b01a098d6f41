using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Properties;
using Jalvador.PlugIns.AgileDrive.Properties;
using Jalvador.SharedLibrary;
using Parameters = Jalvador.PlugIns.AgileDrive.Properties.Parameters;

namespace Jalvador.PlugIns.AgileDrive.Models
{
    /// <summary>
    /// Builds the screen components of the FSD (DX1) drive and of its axes: the DX1's own state, jog and tuning
    /// components, and the ones it shares with the DX5 (SolnoZoComponentsFactory). Any module that is not a Drive is
    /// an axis.
    /// </summary>
    public class JalvadorDX1DriveComponentsFactory : IComponentFactory
    {
        private SolnoZoComponent_Scope.TransferCapturedDataHandler _scopeDataTransferHandler;

        internal JalvadorDX1DriveComponentsFactory(SolnoZoComponent_Scope.TransferCapturedDataHandler scopeDataTransferHandler)
        {
            _scopeDataTransferHandler = scopeDataTransferHandler;
        }

        /// <summary>
        /// A component whose constructor throws is logged and left out; the others are still built.
        /// </summary>
        private static void TryAddModule(IList<DriveComponent> result, Func<DriveComponent> creator)
        {
            try
            {
                result.Add(creator());
            }
            catch (Exception e)
            {
                Logger.LogMessage(LogMessageType.Error, e.Message, e);
            }
        }

        /// <summary>
        /// The order of the calls is the order of the components: the jog and cable-break protection look up the
        /// state, parameter and alarm components added before them.
        /// </summary>
        public void CreateComponentsFor(Module module, ModuleState state, IList<DriveComponent> components,
            int ioTimeout, int pollMonitorsTimeoutMs, AsyncActionHelper asyncHelper)
        {
            var hasParameters = module.ModuleData.ParameterDescriptors != null && module.ModuleData.ParameterDescriptors.Any();

            if (module is Drive drive)
            {
                TryAddModule(components, () => new JalvadorDX1DriveComponent_DriveState(drive, state, pollMonitorsTimeoutMs));
                TryAddModule(components, () => new Component_Info(drive, asyncHelper,
                    new InfoField(drive, RalvaToInfoConstants.DRIVE_MODEL_FIRST_CHAR), new InfoField(drive, RalvaToInfoConstants.DSP_VER)));
            }
            else
            {
                TryAddModule(components, () => new JalvadorDX1DriveComponent_MotorState(module, state, pollMonitorsTimeoutMs));
                TryAddModule(components, () => new Component_MotorInfo(module, asyncHelper, new InfoField(module, RalvaToInfoConstants.MOTOR_MODEL_FIRST_CHAR)));
            }

            if (hasParameters)
            {
                TryAddModule(components, () => new Component_Parameters(module, state, new ParameterResources(true, Parameters.ResourceManager), true, asyncHelper));
            }

            if (module.ModuleData.MonitorDescritors != null && module.ModuleData.MonitorDescritors.Any(d => d.showable))
            {
                TryAddModule(components, () => new Component_Monitor(module, pollMonitorsTimeoutMs, new MonitorResources(Monitors.ResourceManager), null, asyncHelper));
            }

            if (module.ModuleData.AlarmDescriptors != null && module.ModuleData.AlarmDescriptors.Any())
            {
                TryAddModule(components, () => new Component_Alarms(module, state, new AlarmResources(true, DXAlarms.ResourceManager), pollMonitorsTimeoutMs, asyncHelper));
            }

            if (module is Drive)
            {
                TryAddModule(components, () => new Component_Advanced(module as Drive, state, ioTimeout));
            }
            else
            {
                if (hasParameters)
                {
                    TryAddModule(components, () => new JalvadorDX1DriveComponent_Tuning(module));
                }
                TryAddModule(components, () => new SolnoZoComponent_CableBreakProtection(module, pollMonitorsTimeoutMs));
                TryAddModule(components, () => new JalvadorDX1DriveComponent_Jog(module, ioTimeout, asyncHelper));
            }

            TryAddModule(components, () => new SolnoZoComponent_Scope(module, _scopeDataTransferHandler, pollMonitorsTimeoutMs));
        }
    }
}
