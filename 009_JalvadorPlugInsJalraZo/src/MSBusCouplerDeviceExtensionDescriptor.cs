/*
 * Registers the MS-bus coupler, vendor 734 and product 659, with the EtherCAT drive-extension base
 * class. The base class receives the ids, a display name, two version entries and the firmware
 * converter. The overrides return one MSBusCouplerDeviceExtension per device and a component
 * factory that gives Drive modules a Component_Advanced. The index and sub-index constants match
 * the literal entries read by the extension's property classes.
 */
using System;
using System.Collections.Generic;

namespace Jalvador.PlugIns.JalraZo
{
    using BaseLib;
    using DrivesLib.Models;
    using DrivesLib.Models.EtherCAT;
    using SharedLibrary;
    using SharedLibrary.XSD;
    using CommunicationsLibrary;

    internal class MSBusCouplerDeviceExtensionDescriptor : DriveExtension_EtherCATDescriptor
    {
        public const UInt32 VendorID_Jalvador = 734U;
        public const UInt32 ProductID_MS_CE = 659U;

        // MSEC firmware version major
        public const UInt32 MSEC_FW_VER_MAJ = 0x1010;
        public const UInt32 MSEC_FW_VER_MAJ_SUB = 0x3;

        // MSE firmware version minor
        public const UInt32 MSEC_FW_VER_MIN = 0x3210;
        public const UInt32 MSEC_FW_VER_MIN_SUB = 0x3;

        // MSE FPGA version
        public const UInt32 MSEC_FPGA_VER = 0x3210;
        public const UInt32 MSEC_FPGA_VER_SUB = 0x3;

        // MSE Serial No
        public const UInt32 MSEC_SERIAL_NO = 0x1010;
        public const UInt32 MSEC_SERIAL_NO_SUB = 0x4;

        /// <summary>
        /// The tuple array lists the entries read for the version, in order, and the converter
        /// formats that list; it accepts only an UNSIGNED32 major first and an UNSIGNED16 minor
        /// second.
        /// </summary>
        public MSBusCouplerDeviceExtensionDescriptor(IEnumerable<driveData_t> driveData, DriveLoader driveLoader)
            : base(driveData, VendorID_Jalvador, ProductID_MS_CE, "P659 MSEC", driveLoader,
                    5000, 
                    250,  
                    new Tuple<UInt32, UInt32, CO.DataType>[] { Tuple.Create(MSEC_FW_VER_MAJ, MSEC_FW_VER_MAJ_SUB, CO.DataType.UNSIGNED32),
                                                               Tuple.Create(MSEC_FW_VER_MIN, MSEC_FW_VER_MIN_SUB, CO.DataType.UNSIGNED16)},
                    Singleton<Views.JalvadorMSECFirmwareVersionConverter>.Instance,
                    null)
        {
        }

        /// <summary>
        /// The argument order differs from the extension's constructor, which takes the descriptor,
        /// device, module control, controller and root module.
        /// </summary>
        protected override IIntelligentDeviceExtension CreateDeviceExtension(Module module, IIntelligentDevice intelligentDevice, IController controller, IControllerModuleControl moduleControl)
        {
            return new MSBusCouplerDeviceExtension(this,
                                                  intelligentDevice, 
                                                  moduleControl, 
                                                  controller, 
                                                  module);
        }

        protected override IComponentFactory CreateComponentFactory(IController controller)
        {
            return new JalvadorMSBusCouplerComponentsFactory();
        }
        public class JalvadorMSBusCouplerComponentsFactory : IComponentFactory
        {
            /// <summary>
            /// Runs the creator and adds its component; any exception is logged and dropped, so one
            /// failing component does not stop the others from being added.
            /// </summary>
            protected static void TryAddModule<T, TModule>(IList<DriveComponent> result, TModule drive, ModuleState state, Func<TModule, ModuleState, T> creator) 
                                where T : DriveComponent where TModule : Module
            {
                DriveComponent driveComponent = null;

                try
                {
                    driveComponent = creator(drive, state);

                    result.Add(driveComponent);
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
            }

            public virtual void CreateComponentsFor(Module module, ModuleState state, IList<DriveComponent> components, 
                                                            int ioTimeout, int pollMonitorsTimeoutMs, 
                                                            AsyncActionHelper asyncHelper)
            {
                // Only a Drive gets a component: a Component_Advanced built with ioTimeout, which
                // the extension later fetches for its firmware editor.
                var drive = module as Drive;
                if (drive != null)
                {
                    TryAddModule(components, drive, state, (d, s) => new Component_Advanced(d, s, ioTimeout));
                }
            }
        }
    }
}
