/*
 * Fills a module's component list with drive components, choosing one set for modules that are
 * Drive and another set for all other modules. Each component is built through TryAddModule, which
 * logs any construction exception and skips that component, so one failure does not stop the rest.
 * Components whose data depends on descriptors are added only when the module data has matching
 * parameter, monitor or alarm descriptors. Components are added to the list in the order of the
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.BasicSetup;
using Jalvador.DrivesLib.Models.Parameters.Export.Basic;
using Jalvador.DrivesLib.Properties;
using Jalvador.DrivesLib.Views.BasicSetup;
using Jalvador.PlugIns.AgileDrive.Models.Known;
using Jalvador.PlugIns.AgileDrive.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.UIBuilder.Configuration;
using Jalvador.SharedLibrary.XSD;
using Parameters = Jalvador.PlugIns.AgileDrive.Properties.Parameters;
using Localizable = Jalvador.PlugIns.AgileDrive.Properties.Localizable;

namespace Jalvador.PlugIns.AgileDrive.Models
{
    public class SolnoZoComponentsFactory : IComponentFactory
    {
        /// <summary>
        /// Passed unchanged to every SolnoZoComponent_Scope this factory creates, in both branches.
        /// </summary>
        private SolnoZoComponent_Scope.TransferCapturedDataHandler _scopeDataTransferHandler;
        /// <summary>
        /// Manifest resource name of the basic-setup XML, which is read from this factory's
        /// assembly when a Component_Setup is built.
        /// </summary>
        private const string BasicSetupConfigurationFilePathName =
            "Jalvador.PlugIns.AgileDrive.XMLData.DriveData.Agile.JalvadorDX5BasicSetup.xml";

        internal SolnoZoComponentsFactory(SolnoZoComponent_Scope.TransferCapturedDataHandler scopeDataTransferHandler)
        {
            _scopeDataTransferHandler = scopeDataTransferHandler;
        }

        /// <summary>
        /// Adds the creator's result only when the creator does not throw; a null result would
        /// still be added. Exceptions are logged as errors with their message and are not rethrown.
        /// </summary>
        private static void TryAddModule<T, TModule>(IList<DriveComponent> result, TModule drive,
            ModuleState state, Func<TModule, ModuleState, T> creator) where T : DriveComponent
                                                                      where TModule : Module
        {
            DriveComponent module = null;

            try
            {
                module = creator(drive, state);
                result.Add(module);
            }
            catch (Exception e)
            {
                Logger.LogMessage(LogMessageType.Error, e.Message, e);
            }
        }

        public void CreateComponentsFor(Module module, ModuleState state, IList<DriveComponent> components,
            int ioTimeout, int pollMonitorsTimeoutMs, AsyncActionHelper asyncHelper)
        {
            // Modules that match Drive take the drive branch; every other module takes the else
            // branch.
            if (module is Drive drive)
            {
                TryAddModule(components, module, state, (d, s) =>
                {
                    return new SolnoZoComponent_DriveState(d, s, pollMonitorsTimeoutMs);
                });
                TryAddModule(components, drive, state, (d, s) =>
                {
                    // CreateInfoComponent throws when it collects no info fields. TryAddModule
                    // then logs the error, and no info component is added.
                    return CreateInfoComponent(d, s, asyncHelper);
                });

                // A parameters component is added only when descriptors exist and the list is not
                // empty. A null list and an empty list are both skipped.
                if ((module.ModuleData.ParameterDescriptors != null) && module.ModuleData.ParameterDescriptors.Any())
                {
                    TryAddModule(components, module, state, (d, s) =>
                    {
                        return new Component_Parameters(d, state, new ParameterResources(true, Parameters.ResourceManager), true, asyncHelper);
                    });
                }

                // A monitor component is added only if at least one monitor descriptor is
                // showable. A list where every descriptor is hidden adds nothing.
                if (module.ModuleData.MonitorDescritors != null)
                {
                    if (module.ModuleData.MonitorDescritors.Any(d => d.showable))
                    {
                        TryAddModule(components, drive, state, (d, s) =>
                        {
                            return new Component_Monitor(d, pollMonitorsTimeoutMs, new MonitorResources(Monitors.ResourceManager),
                                                         null, asyncHelper);
                        });
                    }
                }

                // Alarms use the same rule as parameters, so the descriptor list must be non-null
                // and non-empty.
                if ((module.ModuleData.AlarmDescriptors != null) && module.ModuleData.AlarmDescriptors.Any())
                {
                    TryAddModule(components, drive, state, (d, s) =>
                    {
                        return new Component_Alarms(d, state, new AlarmResources(true, DXAlarms.ResourceManager),
                                                    pollMonitorsTimeoutMs, asyncHelper);
                    });
                }

                TryAddModule(components, drive, state, (d, s) =>
                {
                    return new Component_Advanced(d, s, ioTimeout);
                });

                TryAddModule(components, drive, state, (d, s) =>
                {
                    return new SolnoZoComponent_Scope(d, _scopeDataTransferHandler, pollMonitorsTimeoutMs);
                });
            }
            else
            {
                TryAddModule(components, module, state, (d, s) =>
                {
                    return new SolnoZoComponent_MotorState(d, s, 832, pollMonitorsTimeoutMs);
                });

                TryAddModule(components, module, state, (d, s) =>
                {
                    return new Component_MotorInfo(d, asyncHelper,
                        new InfoField(module, RalvaToInfoConstants.MOTOR_MODEL_FIRST_CHAR)
                    );
                });

                if ((module.ModuleData.ParameterDescriptors != null) && module.ModuleData.ParameterDescriptors.Any())
                {
                    TryAddModule(components, module, state, (d, s) =>
                    {
                        // The setup configuration is loaded and localized from the embedded XML
                        // each time this creator runs. The localizer receives this plugin's
                        // BasicSetup resources and the DXBasicSetup resources.
                        return new Component_Setup(d,
                            UISetupConfigurationLoader.GetUISetupConfiguration<BasicSetupConfiguration>(this.GetType().Assembly,
                                    BasicSetupConfigurationFilePathName,
                                    new BasicSetupConfigurationLocalizer(Properties.BasicSetup.ResourceManager, DXBasicSetup.ResourceManager )),
                            new BasicProgramExportDrive());
                    });
                }

                // This is the same descriptor check as the setup component, made again, so the
                // parameters component comes after setup in the list.
                if ((module.ModuleData.ParameterDescriptors != null) && module.ModuleData.ParameterDescriptors.Any())
                {
                    TryAddModule(components, module, state, (d, s) =>
                    {
                        return new Component_Parameters(d, state, new ParameterResources(true, Properties.Parameters.ResourceManager), true, asyncHelper);
                    });
                }

                TryAddModule(components, module, state, (d, s) =>
                {
                    return new Component_LED(d, DX5Parameters.Instance.AxisBlink, pollMonitorsTimeoutMs);
                });

                if (module.ModuleData.MonitorDescritors != null)
                {
                    if (module.ModuleData.MonitorDescritors.Any(d => d.showable))
                    {
                        TryAddModule(components, module, state, (d, s) =>
                        {
                            return new Component_Monitor(d, pollMonitorsTimeoutMs, new MonitorResources(Properties.Monitors.ResourceManager), null, asyncHelper);
                        });
                    }
                }

                if ((module.ModuleData.AlarmDescriptors != null) && module.ModuleData.AlarmDescriptors.Any())
                {
                    TryAddModule(components, module, state, (d, s) =>
                    {
                        return new Component_Alarms(d, state, new AlarmResources(true, DXAlarms.ResourceManager),
                                                    pollMonitorsTimeoutMs, asyncHelper);
                    });
                }

                // Tuning also requires parameter descriptors, so a module without them gets no
                // tuning component.
                if ((module.ModuleData.ParameterDescriptors != null) && module.ModuleData.ParameterDescriptors.Any())
                {
                    TryAddModule(components, module, state, (d, s) =>
                    {
                        return new SolnoZoComponent_Tuning(d);
                    });
                }

                TryAddModule(components, module, state, (d, s) =>
                {
                    return new SolnoZoComponent_Encoder(d, state);
                });

                TryAddModule(components, module, state, (d, s) =>
                {
                    // Its constructor throws when the parameters component or the cable-break
                    // parameters are missing, and TryAddModule then leaves it out.
                    return new SolnoZoComponent_CableBreakProtection(d, pollMonitorsTimeoutMs);
                });

                TryAddModule(components, module, state, (d, s) =>
                {
                    return new SolnoZoComponent_Jog(d, ioTimeout, asyncHelper);
                });

                TryAddModule(components, module, state, (d, s) =>
                {
                    return new SolnoZoComponent_Scope(d, _scopeDataTransferHandler, pollMonitorsTimeoutMs);
                });
            }
        }

        /// <summary>
        /// Tries each info field on its own and drops any whose construction throws, keeping the
        /// rest in the order shown. For example, if only the part-number field fails,
        /// Component_Info gets four fields. If all five fail, a localized ApplicationException is
        /// thrown.
        /// </summary>
        private DriveComponent CreateInfoComponent(Drive d, ModuleState state, AsyncActionHelper asyncHelper)
        {
            List<IInfoField> infoFields = new List<IInfoField>();

            try
            {
                infoFields.Add(new InfoField(d, RalvaToInfoConstants.DRIVE_MODEL_FIRST_CHAR));
            }
            catch (Exception)
            {
            }

            try
            {
                infoFields.Add(new InfoField(d, RalvaToInfoConstants.iPartNumber));
            }
            catch (Exception)
            {
            }

            try
            {
                infoFields.Add(new InfoField(d, RalvaToInfoConstants.DSP_VER));
            }
            catch (Exception)
            {
            }

            try
            {
                infoFields.Add(new InfoField(d, RalvaToInfoConstants.iFWStatus));
            }
            catch (Exception)
            {
            }

            try
            {
                infoFields.Add(new InfoField(d, RalvaToInfoConstants.iHWStatus));
            }
            catch (Exception)
            {
            }

            // At least one field is needed; with none, the exception below signals that the info
            // configuration is missing.
            if (infoFields.Any())
            {
                return new Component_Info(d, asyncHelper, infoFields.ToArray());
            }
            else
            {
                throw new ApplicationException(Localizable.StrMissingInfoConfiguration);
            }
        }

    }
}
