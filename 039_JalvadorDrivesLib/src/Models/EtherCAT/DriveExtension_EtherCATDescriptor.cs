/*
 * Describes one EtherCAT drive product by vendor and product ID and turns a detected device into a
 * drive extension. For a top-level device it reads the firmware version when the device reports
 * none, filters the known drive data sets, and picks the set closest at or below that version. It
 * then builds the Drive root over an EtherCAT data link if the controller supports the module. A
 * device with a parent extension instead reuses the parent's submodule at the device's index among
 * its siblings. Registered reconnectors answer axis lookups for modules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Functionalities;
using Jalvador.SharedLibrary.XSD;
using System.Windows;
using Jalvador.CommunicationsLibrary;
using Jalvador.BaseLib;
using System.Windows.Data;
using System.Globalization;
using DataType = Jalvador.CommunicationsLibrary.CO.DataType;

namespace Jalvador.DrivesLib.Models.EtherCAT
{
    public abstract class DriveExtension_EtherCATDescriptor : IntelligentDeviceExtensionDescriptorBase, IAxisProvider
    {
        private IEnumerable<driveData_t> _driveData;
        private DriveLoader _driveLoader;
        private uint _vendorID;
        private uint _productID;
        private string _productName;
        /// <summary>
        /// Each tuple holds the CANopen index, subindex and data type of one firmware field, and
        /// read values reach the converter in this order.
        /// </summary>
        private IEnumerable<Tuple<uint, uint, DataType>> _firmwareVersionInfoFields;
        /// <summary>
        /// Optional. Without it, a read firmware value is discarded and the version stays "0.0".
        /// </summary>
        private IMultiValueConverter _firmwareVersionConverter;
        private int _restartTimeoutMS;
        protected abstract IIntelligentDeviceExtension CreateDeviceExtension(Module module, IIntelligentDevice intelligentDevice, IController controller, IControllerModuleControl moduleControl);

        protected abstract IComponentFactory CreateComponentFactory(IController controller);
        
        /// <summary>
        /// When firmwareVersionInfoFields is omitted, a single string field is read. The
        /// functionality registered is keyed "EtherCAT-{VendorID}-{ProductID}" using the base
        /// properties, and it sits under the Tools path.
        /// </summary>
        public DriveExtension_EtherCATDescriptor(IEnumerable<driveData_t> driveData, uint vendorID, uint productID, string productName, DriveLoader driveLoader, int restartTimeoutMS = 0, int pollMonitorTimeoutMs =  250, IEnumerable<Tuple<uint, uint, DataType>> firmwareVersionInfoFields = null, IMultiValueConverter firmwareVersionConverter = null, DriveLoader.IDriveLoaderFilter driveLoaderFilter = null)
            : base(
                KnownModuleIDs.DriveDevice, vendorID, productID, productName)
        {
            this._driveData = driveData;
            this._driveLoader = driveLoader;
            this._vendorID = vendorID;
            this._productID = productID;
            this._productName = productName;
            this._firmwareVersionInfoFields = firmwareVersionInfoFields;
            if (this._firmwareVersionInfoFields == null)
            {
                this._firmwareVersionInfoFields = new[] { Tuple.Create<uint, uint, DataType>(0x100A, 0x00, DataType.STRING) };
            }
            this._firmwareVersionConverter = firmwareVersionConverter;
            this._restartTimeoutMS = restartTimeoutMS;
            this._pollMonitorTimeoutMs = pollMonitorTimeoutMs;
            _driveLoaderFilter = driveLoaderFilter;
            this.AddFunctionality(string.Format("EtherCAT-{0}-{1}", this.VendorID, this.ProductID), FunctionalityPath.Tools.Clone(FunctionalityPath.IntelligentDrives.Clone(FunctionalityPath.EtherCATDevices.Clone(new FunctionalityPath(Jalvador.DrivesLib.Properties.Localizable.FunctionalityPathJalvadorDrives)))));
        }

        DriveLoader.IDriveLoaderFilter _driveLoaderFilter;
        /// <summary>
        /// The constructor always overwrites this default with its own argument.
        /// </summary>
        int _pollMonitorTimeoutMs = 250;
        private List<IDriveReconnector> _reconnectors = new List<IDriveReconnector>();
        /// <summary>
        /// The list accepts duplicates, and UnregisterReconnector removes only the first
        /// occurrence.
        /// </summary>
        public void RegisterReconnector(IDriveReconnector reconnector)
        {
            this._reconnectors.Add(reconnector);
        }

        public void UnregisterReconnector(IDriveReconnector reconnector)
        {
            this._reconnectors.Remove(reconnector);
        }
        /// <summary>
        /// The first registered reconnector whose Match accepts the module wins.
        /// </summary>
        private IDriveReconnector FindReconnectorBy(Module module)
        {
            return this._reconnectors.FirstOrDefault((r) => { return r.Match(module); });
        }
        /// <summary>
        /// Throws ArgumentException when no registered reconnector matches the module.
        /// </summary>
        public IIntelligentAxis GetAxisFor(Module module)
        {
            IDriveReconnector rec = FindReconnectorBy(module);
            if (rec == null)
            {
                throw new ArgumentException("Invalid module specified.");
            }
            return rec.GetAxisFor(module);
        }

        /// <summary>
        /// Virtual so a derived descriptor can build its own Drive. The base version passes the
        /// shared DriveResetBehaviourWaitOnOff singleton as the reset behavior.
        /// </summary>
        protected virtual Drive CreateDeviceRoot(IDataLink dataLink, driveData_t driveData, DriveLoader driveLoader, IDriveControl gatewayControl, ModuleState state, IComponentFactory componentFactory, Func<module_t, bool> isModuleSupported, int ioTimeouto, int pollMonitorsTimeout, string fwVersion, string productName)
        {
            return new Drive(dataLink, driveData, driveLoader, gatewayControl, state, componentFactory, isModuleSupported, ioTimeouto, pollMonitorsTimeout, fwVersion, productName, Singleton<DriveResetBehaviourWaitOnOff>.Instance);
        }

        public override IIntelligentDeviceExtension CreateDeviceExtension(IIntelligentDevice intelligentDevice, IControllerModuleControl moduleControl, IController controller, IIntelligentDeviceExtension parent)
        {
            IController ctrl = controller;
            var alm = this;
            Module root = null;

            if (parent == null)
            {
                // This default remains when the device reports no version and the read yields no
                // converted value. "0.0" parses to 0, so only sets at or below version 0 can be
                // chosen; otherwise the first set is used.
                string driveFirmwareVersion = "0.0";
                if (intelligentDevice.FirmwareVersion.HasValue == true)
                {
                    driveFirmwareVersion = intelligentDevice.FirmwareVersion.Value.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    //Read drive version
                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
                    {
                        //Read version
                        List<object> results = new List<object>();
                        // Reads each configured field in turn. Failed reads are skipped, so the
                        // converter receives only the values that succeeded, in field order.
                        // String fields use the overload that takes 32 in place of a data type.
                        foreach (var varInfo in alm._firmwareVersionInfoFields)
                        {
                            object val = null;
                            if (varInfo.Item3 == DataType.STRING)
                            {
                                if (CO.ExecuteCANOpenRead(ctrl.CommandQueue, moduleControl.Module.Slot, intelligentDevice.Address, varInfo.Item1, varInfo.Item2, 32, out val, oc))
                                {
                                    results.Add(val);
                                }
                            }
                            else
                            {
                                if (CO.ExecuteCANOpenRead(ctrl.CommandQueue, moduleControl.Module.Slot, intelligentDevice.Address, varInfo.Item1, varInfo.Item2, varInfo.Item3, out val, oc))
                                {
                                    results.Add(val);
                                }
                            }
                        }
                        if (results.Count > 0)
                        {
                            if (alm._firmwareVersionConverter != null)
                            {
                                var res = alm._firmwareVersionConverter.Convert(results.ToArray(), null, null, null);
                                if (res != null)
                                {
                                    // Assigns the outer variable captured by the lambda, so the
                                    // converted text replaces "0.0".
                                    driveFirmwareVersion = res.ToString();
                                }
                            }
                        }

                    }, new SimpleCommunicationsContext(), 500);
                }
                Drive device = null;
                if (device == null)
                {
                    // The control also serves as the medium state that the wrapper falls back to
                    // after Delegate is called.
                    var control = new DriveControl_EtherCAT(intelligentDevice, moduleControl, controller, this, driveFirmwareVersion, _restartTimeoutMS);
                    var mediumState = new EtherCATMediumState(control);

                    var connection = new DataLink_EtherCAT(intelligentDevice.Address, moduleControl.Module.Slot, controller, mediumState);

                    // Keeps every drive data set when no filter is set. A filter may return a
                    // replacement set or drop one by returning null, and it may query the drive
                    // through connection while mediumState still reports available.
                    var drivesData = CancelableOperation.ExecuteWithResultInThread<SimpleCommunicationsContext, List<driveData_t>>((oc) =>
                    {
                        List<driveData_t> ret = new List<driveData_t>();
                        if (alm._driveData != null)
                        {
                            foreach (var driveData in alm._driveData)
                            {
                                if (alm._driveLoaderFilter == null)
                                {
                                    ret.Add(driveData);
                                }
                                else
                                {
                                    var data = this._driveLoaderFilter.PassFilter(driveData, connection, oc, alm._driveLoader.DevicesDataUpdate);
                                    if (data != null)
                                    {
                                        ret.Add(data);
                                    }
                                }
                            }
                        }
                        return ret;

                    }, new SimpleCommunicationsContext(), 500);

                    double driveVersion = 0;
                    driveData_t selectedDriveData = null;
                    // The letters A and B are turned into 0 before parsing, for example "2.1A"
                    // becomes 2.10. The parse uses the invariant culture.
                    if (double.TryParse(driveFirmwareVersion.Replace('A', '0').Replace('B', '0').Replace('a', '0').Replace('b', '0'), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out driveVersion))
                    {
                        // Example: a drive at 2.1 with sets 1.0, 2.0 and 3.0. The first set is not
                        // above 2.1, so bestDistance starts at 1.1. Set 1.0 does not beat that,
                        // 2.0 at distance 0.1 wins, and 3.0 is above the drive and skipped, so 2.0
                        // is selected. If the first set is above the drive, the start is MaxValue
                        // so any lower set can win.
                        double bestDistance = drivesData.FirstOrDefault().firmware_version > driveVersion ? double.MaxValue : Math.Abs(drivesData.FirstOrDefault().firmware_version - driveVersion);
                        foreach (var d in drivesData)
                        {
                            double distance = Math.Abs(d.firmware_version - driveVersion);
                            if (distance < bestDistance && d.firmware_version <= driveVersion)
                            {
                                selectedDriveData = d;
                                bestDistance = distance;
                            }
                        }
                        // Reached when no set lies at or below the drive version, or when the
                        // first set is already the closest one; in both cases the first set is
                        // used.
                        if (selectedDriveData == null)
                        {
                            selectedDriveData = drivesData.FirstOrDefault();
                        }
                    }
                    else
                    {
                        // A version string that cannot be parsed also selects the first set.
                        selectedDriveData = drivesData.FirstOrDefault();
                    }
                    // From here on, the medium reports the control's availability instead of
                    // always true.
                    mediumState.Delegate();
                    // If the controller does not support the selected module, no device is built,
                    // root stays null, and the NotSupportedException below is thrown.
                    if (driveDataHelper.IsModuleSupportedByController(controller, selectedDriveData.Module))
                    {
                        // The I/O timeout is twice the controller's command timeout, for example
                        // 1000 for a command timeout of 500.
                        device = this.CreateDeviceRoot(connection, selectedDriveData, this._driveLoader, control, new ModuleState(), this.CreateComponentFactory(controller), (m) =>
                        {
                            return driveDataHelper.IsModuleSupportedByController(ctrl, m);
                        }, controller.ConnectionSettings.TimeoutCommand*2, _pollMonitorTimeoutMs, driveFirmwareVersion, intelligentDevice.ProductName);
                    }
                }
                root = device;
            }
            else
            {
                // A child device reuses a submodule of the parent drive instead of building a new
                // Drive, so the parent must be a DeviceExtension_EtherCAT.
                DeviceExtension_EtherCAT masterDevice = parent as DeviceExtension_EtherCAT;
                if (masterDevice == null)
                {
                    throw new ArgumentException("parent");
                }
                int myPosition = -1;
                int fOffset = 0;
                if (((IModuleControl)intelligentDevice).Parent == null || ((IModuleControl)intelligentDevice).Parent.Children == null)
                {
                    throw new ArgumentException("intelligentDevice");
                }
                // Finds the device's zero-based index among its siblings by reference. For
                // example, the third child gives 2, which then selects Modules.ElementAt(2).
                foreach (IModuleControl v in ((IModuleControl)intelligentDevice).Parent.Children)
                {
                    if (v == intelligentDevice)
                    {
                        myPosition = fOffset;
                        break;
                    }
                    ++fOffset;
                }
                if (myPosition == -1)
                {
                    throw new ArgumentException("intelligentDevice");
                }
                // An index past the parent's submodule count means the device layout does not fit
                // the drive, so the localized unsupported-configuration error is raised.
                if (myPosition < masterDevice.Module.Modules.Count())
                {
                    root = masterDevice.Module.Modules.ElementAt(myPosition);
                }
                else
                {
                    throw new ApplicationException(Properties.Localizable.StrUnsupportedDeviceConfiguration);
                }
            }
            if (root == null)
            {
                throw new System.NotSupportedException(String.Format(Properties.Localizable.StrAdditionalFunctionalityNotSupported_0_1_2_3_, this.DisplayName, moduleControl.Module.Slot, intelligentDevice.Position, controller.FullVersionString));
            }
            // Hands the chosen root to the derived class's abstract factory, which builds the
            // concrete extension.
            return this.CreateDeviceExtension(root, intelligentDevice, controller, moduleControl);
        }



        /// <summary>
        /// Reports available until Delegate is called, then forwards to the wrapped state. The
        /// drive data filter above runs before Delegate, so it sees the medium as available
        /// whatever the control reports.
        /// </summary>
        private class EtherCATMediumState : IDataMediumState
        {
            bool _delegated = false;
            IDataMediumState _aggregated;
            public EtherCATMediumState(IDataMediumState aggregated)
            {
                this._aggregated = aggregated;
            }

            public void Delegate()
            {
                this._delegated = true;
            }

            #region IDataMediumState Members

            public bool IsAvailable
            {
                get { return !this._delegated || this._aggregated.IsAvailable; }
            }

            #endregion
        }
    }
}
