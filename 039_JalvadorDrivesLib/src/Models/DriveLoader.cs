/*
 * Reads drive description files from a folder into driveData_t records and update files from its
 * Update subfolder into deviceDataUpdate_t records, keeping only records with a non-zero vendor
 * ID. LoadModuleData splits one drive's parameters into per-type lists for a module and takes that
 * module's settings from the drive's module tree, with defaults when no module matches.
 * LoadConfigFile first picks the highest firmware version among the loaded drives that match a
 * vendor and product ID and pass an optional filter. If firmware-version parameters are given, it
 * then reads them over the data link and switches to the closest file not newer than the drive.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Data;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.DrivesLib.Models
{
    /// <summary>
    /// Loads and discovers the Drive(s) config file
    /// </summary>
    public class DriveLoader
    {
        /// <summary>
        /// Errors never escape the constructor: a file that fails to read is logged and skipped,
        /// and a failure to list the folder is logged too, which leaves the lists empty or partly
        /// filled. Directory.GetFiles does not recurse, so files inside Update are not read as
        /// drive files.
        /// </summary>
        public DriveLoader(String configFilesFolderPath)
        {
            // Both lists are created before the try, so the properties never return null even when
            // reading fails.
            _discoveredDeviceConfigurations = new List<driveData_t>();
            _discoveredDeviceDataUpdateConfiguration = new List<deviceDataUpdate_t>();

            try
            {
                var configFilesFolder = configFilesFolderPath;
                var driveFiles = Directory.GetFiles(configFilesFolder);
                foreach (var file in driveFiles)
                {
                    try
                    {
                        driveData_t driveData = null;
                        driveDataHelper.Read(file, out driveData);
                        // A record with vendorID zero is dropped rather than listed. A null record
                        // throws here and is logged by the catch below.
                        if (driveData.vendorID == 0)
                            continue;
                        this._discoveredDeviceConfigurations.Add(driveData);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                    }
                }

                // Update files sit in a subfolder named Update, and a missing subfolder is not an
                // error.
                var upgradeConfigFilesFolder = Path.Combine(configFilesFolder, "Update");
                if (Directory.Exists(upgradeConfigFilesFolder))
                {
                    foreach (var file in Directory.GetFiles(upgradeConfigFilesFolder))
                    {
                        try
                        {
                            deviceDataUpdate_t deviceUpdate = null;
                            driveDataUpdateHelper.Read(file, out deviceUpdate);
                            if (deviceUpdate.vendorID == 0)
                                continue;

                            this._discoveredDeviceDataUpdateConfiguration.Add(deviceUpdate);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
            }
        }

        /// <summary>
        /// List of supported drives
        /// </summary>
        public IEnumerable<driveData_t> SupportedDrives
        {
            get
            {
                // Returns the internal list itself, filled once by the constructor in directory
                // listing order.
                return _discoveredDeviceConfigurations;
            }
        }

        /// <summary>
        /// Update records in listing order; LoadConfigFile hands them to the drive filter.
        /// </summary>
        public IEnumerable<deviceDataUpdate_t> DevicesDataUpdate
        {
            get
            {
                return _discoveredDeviceDataUpdateConfiguration;
            }
        }

        /// <summary>
        /// Load the module data for a module
        /// </summary>
        /// <param name="driveData">The drive data</param>
        /// <param name="moduleID">The moudule ID or empty string for no module</param>
        /// <returns>Module data for module</returns>
        public ModuleData LoadModuleData(driveData_t driveData, String moduleID)
        {
            List<deviceParameter_t> driveParams = new List<deviceParameter_t>();
            List<deviceParameter_t> driveMonitors = new List<deviceParameter_t>();
            List<deviceParameter_t> driveAlarms = new List<deviceParameter_t>();
            List<deviceParameter_t> driveInfos = new List<deviceParameter_t>();
            List<deviceParameter_t> driveFunctions = new List<deviceParameter_t>();
            List<deviceParameter_t> driveScopes = new List<deviceParameter_t>();
            List<deviceParameter_t> drivePdos = new List<deviceParameter_t>();
            List<deviceParameter_t> driveGroups = new List<deviceParameter_t>();

            // A null or empty moduleID selects only parameters that have no module. Otherwise
            // module names match case-insensitively, so "axis1" matches "AXIS1". Parameters whose
            // type is not one of the eight checked are dropped.
            var blankModule = String.IsNullOrEmpty(moduleID);
            foreach (var driveParam in driveData.parameters)
            {
                if ((blankModule && String.IsNullOrEmpty(driveParam.module)) ||
                    (!blankModule && String.Compare(moduleID, driveParam.module, true) == 0))
                {
                    // Categorise each parameter
                    if (driveParam.type == deviceParameterType_t.Parameter)
                        driveParams.Add(driveParam);
                    else if (driveParam.type == deviceParameterType_t.Monitor)
                        driveMonitors.Add(driveParam);
                    else if (driveParam.type == deviceParameterType_t.alarm)
                        driveAlarms.Add(driveParam);
                    else if (driveParam.type == deviceParameterType_t.Info)
                        driveInfos.Add(driveParam);
                    else if (driveParam.type == deviceParameterType_t.function)
                        driveFunctions.Add(driveParam);
                    else if (driveParam.type == deviceParameterType_t.scope)
                        driveScopes.Add(driveParam);
                    else if (driveParam.type == deviceParameterType_t.pdo)
                        drivePdos.Add(driveParam);
                    else if (driveParam.type == deviceParameterType_t.group)
                        driveGroups.Add(driveParam);
                }
            }

            // Parameters sorts online by increasing number
            driveParams.Sort(CompareNumberAndIndex);
            // Monitors are also ordered by number, then index, then sub-parameter flag; other
            // lists keep file order.
            driveMonitors.Sort(CompareNumberAndIndex);

            // Get module
            var module = FindModule(moduleID, driveData.Module);

            // When the module tree has no node with this ID, defaults are used: mandatory, default
            // used, PDO auto-detect on, absolute addressing off, all four PDO limits -1 and module
            // type None.
            return new ModuleData(driveParams,
                driveMonitors,
                driveAlarms,
                driveInfos,
                driveFunctions,
                driveScopes,
                drivePdos,
                driveGroups,
                (module != null) ? module.isMandatory : true,
                (module != null) ? module.defaultIsUsed : true,
                (module != null) ? module.defaultControlMode : string.Empty,
                (module != null) ? module.controlModeValues : Enumerable.Empty<string>(),
                (module != null) ? module.autoDetectPdo : true,
                (module != null) ? module.rxPdoMapping : string.Empty,
                (module != null) ? module.txPdoMapping : string.Empty,
                (module != null) ? module.absoluteAddressing : false,
                (module != null) ? module.maxRxPdoObjects : -1,
                (module != null) ? module.maxTxPdoObjects : -1,
                (module != null) ? module.maxRxPdoLength : -1,
                (module != null) ? module.maxTxPdoLength : -1,
                (module != null) ? module.ModuleType : moduleType_t.None);
        }

        /// <summary>
        /// Search for a module by moduleID
        /// </summary>
        /// <param name="moduleID"></param>
        /// <param name="root"></param>
        /// <returns></returns>
        private static module_t FindModule(String moduleID, module_t root)
        {
            // Searches depth-first, parent before children, and the first match wins. The string
            // comparison is exact and case-sensitive, unlike the module match in LoadModuleData.
            if (root == null)
                return null;
            if (root.id == moduleID)
                return root;
            if (root.modules != null)
            {
                foreach (var child in root.modules)
                {
                    module_t result = FindModule(moduleID, child);
                    if (result != null)
                        return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Ties on number fall back to index, then to isSubParameter. For example, number 5 with
        /// index 2 sorts before number 5 with index 3, and both sort after any number 4. List.Sort
        /// is unstable, so items equal on all three keys have no guaranteed order.
        /// </summary>
        private static int CompareNumberAndIndex(deviceParameter_t a, deviceParameter_t b)
        {
            int result = a.number.CompareTo(b.number);
            if (result != 0)
                return result;
            result = a.index.CompareTo(b.index);
            if (result != 0)
                return result;
            return a.isSubParameter.CompareTo(b.isSubParameter);
        }

        public static driveData_t LoadConfigFile(DriveLoader driveLoader,
                                                 uint vendorId,
                                                 uint productId,
                                                 IDriveLoaderFilter driveTypeFilter,
                                                 IDataLink dataLink,
                                                 IEnumerable<deviceParameter_t> fwVersionParamInfo,
                                                 IMultiValueConverter valueConverter,
                                                 ICommunicationsContext oc,
                                                 out string firmware_version_str)
        {
            // Keeps "0.0" only when the firmware read below throws before any assignment.
            firmware_version_str = "0.0";
            driveData_t device = null;
            foreach (var driveData in driveLoader.SupportedDrives.Where(
                                        d => d.vendorID == vendorId && d.productID == productId))
            {
                // With no filter, each matching drive counts as it is. A filter returns null to
                // reject a drive, or returns the record that is then compared.
                var filteredValue = driveTypeFilter != null ? driveTypeFilter.PassFilter(
                    driveData,
                    dataLink,
                    oc,
                    driveLoader.DevicesDataUpdate.Where(
                        d => d.vendorID == vendorId && d.productID == productId)) : driveData;
                if (filteredValue == null)
                    continue;
                // The comparison is strict, so on equal versions the earlier file stays.
                if (device == null || device.firmware_version < filteredValue.firmware_version)
                {
                    device = filteredValue;
                }
            }

            if (device == null)
            {
                throw new ApplicationException("Configuration file is missing!");
            }

            // Without firmware parameters, the else branch formats the chosen file's version with
            // the current culture.
            if (fwVersionParamInfo != null && fwVersionParamInfo.Any())
            {
                // The DriveValue objects are made once, so the values read in the loop below are
                // the ones the converter sees.
                var paramValues = fwVersionParamInfo.Select(
                    pi => new DriveValue(pi, new ParameterValue_Direct(pi, null), null)).ToList();
                try
                {
                    foreach (DriveValue fwValue in paramValues)
                    {
                        // Each read fills its DriveValue using the caller's context. A failing
                        // read jumps to the catch and keeps the first-pass choice.
                        dataLink.ReadObjectValue(fwValue, oc);
                    }
                    double value = 0.0;
                    // A converter combines every read display value into one string. Without a
                    // converter, only the first value's display text is used.
                    if (valueConverter != null)
                        firmware_version_str = valueConverter.Convert(paramValues.Select(
                            fwValue => fwValue.Value.DisplayValue).ToArray(), typeof(String), null,
                            null).ToString();
                    else
                    firmware_version_str = paramValues.FirstOrDefault()?.Value?.DisplayValue;
                    // Letters are mapped before parsing: 'A' and 'B' become a decimal point, and
                    // 'a' and 'b' become zero. So "2A10" parses as 2.10 and "1a5" as 105. The
                    // invariant culture makes '.' the separator. If parsing fails, the first-pass
                    // device is kept. A null string throws and is logged by the catch.
                    if (Double.TryParse(firmware_version_str
                                            .Replace('A', '.')
                                            .Replace('B', '.')
                                            .Replace('a', '0')
                                            .Replace('b', '0'),
                                        NumberStyles.Float,
                                        CultureInfo.InvariantCulture,
                                        out value))
                    {
                        // Starts from no distance limit and only accepts closer ones. If the drive
                        // is older than every file, the newest one is kept.
                        double fdiff = double.MaxValue;
                        // The closest file whose version is not above the drive's wins. With files
                        // 1.0, 2.0 and 3.0 and a drive at 2.5, 2.0 is chosen, and on a tie the
                        // earlier file stays. Unlike the first pass, here the filter receives
                        // every update record, not only those for this vendor and product.
                        foreach (var driveData in driveLoader.SupportedDrives.Where(
                            d => d.vendorID == vendorId && d.productID == productId))
                        {
                            var filteredValue = driveTypeFilter != null ? driveTypeFilter.PassFilter(
                                driveData,
                                dataLink,
                                oc,
                                driveLoader.DevicesDataUpdate) : driveData;

                            if (filteredValue == null)
                                continue;
                            var fd = Math.Abs(filteredValue.firmware_version - value);
                            if (fd < fdiff && filteredValue.firmware_version <= value)
                            {
                                device = filteredValue;
                                fdiff = fd;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
            }
            else
            {
                firmware_version_str = device.firmware_version.ToString();
            }

            return device;
        }
        #region DriveFilters

        /// <summary>
        /// Returns the record to use, or null to reject it. LoadConfigFile calls it once per drive
        /// that matches the vendor and product in each pass.
        /// </summary>
        public interface IDriveLoaderFilter
        {
            driveData_t PassFilter(driveData_t driveData,
                                  IDataLink dataLink,
                                  ICommunicationsContext context,
                                  IEnumerable<deviceDataUpdate_t> devicesDataUpdate = null);
        }

        public class EtherCATDriveFilter : Singleton<EtherCATDriveFilter>, IDriveLoaderFilter
        {
            #region IDriveLoaderFilter Members

            /// <summary>
            /// Keeps only EtherCAT IEC 61800 drive records and returns them unchanged. The link,
            /// context and update records are not used.
            /// </summary>
            public driveData_t PassFilter(driveData_t file,
                                         IDataLink dataLink,
                                         ICommunicationsContext context,
                                         IEnumerable<deviceDataUpdate_t> devicesDataUpdate = null)
            {
                if (file.Type != deviceType_t.IEC61800_Drive_EtherCAT)
                    return null;
                return file;
            }  

          

            #endregion
        }
        #endregion DriveFilters

        #region Private Members

        /// <summary>
        /// Written only by the constructor.
        /// </summary>
        private List<driveData_t> _discoveredDeviceConfigurations;
        private List<deviceDataUpdate_t> _discoveredDeviceDataUpdateConfiguration;

        #endregion Private Members
    }
}
