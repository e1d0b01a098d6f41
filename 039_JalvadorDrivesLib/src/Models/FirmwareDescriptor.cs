/*
 * Builds the settings for a firmware upgrade of one drive from its info descriptors: the target
 * file name on the device, a file-name filter, a password, two restart flags and the display
 * texts. The constructor looks descriptors up by number in drive.ModuleData.InfoDescriptors. It
 * throws ApplicationException when a required descriptor is missing or is not of string type.
 * BuildFilter may read live info fields from the drive on a worker thread to choose between
 * several filter descriptors that share one number, and records the outcome in
 * FileNameFilterMatching. All results are exposed as settable properties once construction
 * finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.MathLib.Encryption;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.DrivesLib.Models
{
    public class FirmwareDescriptor
    {
        public FirmwareDescriptor(
            Drive drive, 
            RalvaToInfoConstants fileNameOnDevice,
            RalvaToInfoConstants fileFilter,
            RalvaToInfoConstants password, 
            RalvaToInfoConstants deviceAutoRestarts, 
            RalvaToInfoConstants deviceNeedsRestart, 
            string fileFilterFormat, 
            string procedureName, 
            string successMessage, 
            string failureMessage, 
            string warningShort, 
            string warningLong)
        {
            // Only the first descriptor with this number is used; a missing descriptor and a
            // non-string one throw different localized messages, and once the type is String the
            // Item is read as stringValue_t.
            deviceParameter_t fileNameOnDeviceParameter = drive.ModuleData.InfoDescriptors.FirstOrDefault(d => d.number == (uint)fileNameOnDevice);
            if (fileNameOnDeviceParameter == null)
            {
                throw new ApplicationException(Properties.Localizable.StrNoConfigurationForFirmwareUpgrade);
            }
            if (fileNameOnDeviceParameter.dataType != paramDataType_t.String)
            {
                throw new ApplicationException(Properties.Localizable.StrInvalidConfigurationForFirmwareUpgrade);
            }
            FileNameOnDevice = (fileNameOnDeviceParameter.Item as stringValue_t).@default;

            // Runs before the password lookup, so a filter configuration problem throws first; it
            // also sets FileNameFilter and FileNameFilterMatching.
            BuildFilter(drive, fileFilter, fileFilterFormat);

            deviceParameter_t passwordParameter = drive.ModuleData.InfoDescriptors.FirstOrDefault(d => d.number == (uint)password);
            if (passwordParameter == null)
            {
                throw new ApplicationException(Properties.Localizable.StrNoConfigurationForFirmwareUpgrade);
            }
            if (passwordParameter.dataType != paramDataType_t.String)
            {
                throw new ApplicationException(Properties.Localizable.StrInvalidConfigurationForFirmwareUpgrade);
            }
            Password = (passwordParameter.Item as stringValue_t).@default;
            // An empty default and the literal "0" both end as "0", so callers never see an empty
            // password; any other value is first passed through XORSymmetricEncryption.Decrypt.
            if (!string.IsNullOrEmpty(Password) && Password != "0")
            {
                Password = XORSymmetricEncryption.Decrypt(Password, "<DECRYPTION_KEY>");
            }
            else
            {
                Password = "0";
            }

            // ProcedureName becomes procedureName with {0} replaced by the drive model field's
            // Value, e.g. "Upgrade {0}" with "X" gives "Upgrade X"; without the info component or
            // the field it is empty rather than the unformatted text.
            Component_Info infoComponent = drive.GetComponent<Component_Info>();
            if (infoComponent != null)
            {
                IInfoField driveModel = infoComponent.GetField(RalvaToInfoConstants.DRIVE_MODEL_FIRST_CHAR, true);
                if (driveModel != null)
                {
                    ProcedureName = string.Format(procedureName, driveModel.Value);
                }
                else
                {
                    ProcedureName = string.Empty;
                }
            }
            else
            {
                ProcedureName = string.Empty;
            }
            
            MessageOnSuccess = successMessage;
            MessageOnFailure = failureMessage;
            WarningShort = warningShort;
            WarningLong = warningLong;

            // Both restart flags default to true when the descriptor is missing or its Item is not
            // a byteValue_t; otherwise any non-zero byte default counts as true, e.g. 0 gives
            // false and 2 gives true.
            deviceParameter_t deviceAutoRestartsParameter = drive.ModuleData.InfoDescriptors.FirstOrDefault(d => d.number == (uint)deviceAutoRestarts);
            if (deviceAutoRestartsParameter != null && deviceAutoRestartsParameter.Item is byteValue_t)
            {
                DeviceAutoRestarts = (deviceAutoRestartsParameter.Item as byteValue_t).@default != 0;
            }
            else
            {
                DeviceAutoRestarts = true;
            }

            deviceParameter_t deviceNeedsRestartParameter = drive.ModuleData.InfoDescriptors.FirstOrDefault(d => d.number == (uint)deviceNeedsRestart);
            if (deviceNeedsRestartParameter != null && deviceNeedsRestartParameter.Item is byteValue_t)
            {
                DeviceNeedsRestart = (deviceNeedsRestartParameter.Item as byteValue_t).@default != 0;
            }
            else
            {
                DeviceNeedsRestart = true;
            }
        }

        /// <summary>
        /// Chooses the descriptor whose string default feeds FileNameFilter. The starting choice is
        /// the first descriptor with no dependencies, else the first one with this number; the
        /// device-read step below may replace it with a dependent descriptor whose condition
        /// matches.
        /// </summary>
        private void BuildFilter(Drive drive, RalvaToInfoConstants fileFilter, string fileFilterFormat)
        {
            // Null afterwards means no descriptor with this number had a Dependencies array; false
            // means at least one did but none matched; true means one matched.
            FileNameFilterMatching = null;
            IEnumerable<deviceParameter_t> infoFilters = drive.ModuleData.InfoDescriptors.Where(d => d.number == (uint)fileFilter);
            if (infoFilters == null)
            {
                throw new ApplicationException(Properties.Localizable.StrNoConfigurationForFirmwareUpgrade);
            }

            deviceParameter_t infoFilter = infoFilters.FirstOrDefault(f => f.Dependencies == null || f.Dependencies.Length == 0);
            if (infoFilter == null)
            {
                infoFilter = infoFilters.FirstOrDefault();
            }
            if (infoFilter == null)
            {
                throw new ApplicationException(Properties.Localizable.StrNoConfigurationForFirmwareUpgrade);
            }
            if (infoFilter.dataType != paramDataType_t.String)
            {
                throw new ApplicationException(Properties.Localizable.StrInvalidConfigurationForFirmwareUpgrade);
            }

            // The loop runs through CancelableOperation.ExecuteInThread with a new
            // SimpleCommunicationsContext; the oc it supplies is what each ReadValue call
            // receives. Its only effects are on infoFilter and FileNameFilterMatching, which are
            // read right after the call.
            CancelableOperation.ExecuteInThread(
                (oc) =>
                {
                    foreach (deviceParameter_t info in infoFilters)
                    {
                        if (info.Dependencies != null)
                        {
                            // Set as soon as a descriptor with a Dependencies array is seen, even
                            // an empty array, so the flag turns false instead of staying null.
                            if (!FileNameFilterMatching.HasValue)
                            {
                                FileNameFilterMatching = false;
                            }

                            // Only the first dependency counts: it must be an info-type parameter
                            // with a string value, and its default is used as a regular expression
                            // against the live value of the info field with the same number.
                            deviceParameter_t matcher = info.Dependencies.FirstOrDefault();
                            if (matcher != null && 
                                matcher.Item is stringValue_t matcherStringValue &&
                                matcher.type == deviceParameterType_t.info)
                            {
                                Component_Info matcherComponent = drive.GetComponent<Component_Info>();
                                if (matcherComponent != null)
                                {
                                    IInfoField matcherField = matcherComponent.GetField((RalvaToInfoConstants)matcher.number, true);
                                    if (matcherField != null)
                                    {
                                        try
                                        {
                                            // A failed read or an invalid pattern is logged and
                                            // the loop moves on to the next descriptor instead of
                                            // aborting the filter build.
                                            string matcherFieldValue = matcherField.ReadValue(oc);
                                            // The match is case-insensitive and not anchored
                                            // unless the pattern itself is, so a pattern "AB"
                                            // matches the value "xABy".
                                            Regex matcherFieldRegx = new Regex(matcherStringValue.defaultAsString, RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);
                                            if (matcherFieldRegx.Match(matcherFieldValue).Success)
                                            {
                                                // The first matching descriptor wins; later
                                                // descriptors are not tried.
                                                infoFilter = info;
                                                FileNameFilterMatching = true;
                                                break;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    },
                new SimpleCommunicationsContext(),
                500);

            // fileFilterFormat is formatted with the chosen descriptor's string default, e.g.
            // "*{0}*.bin" with "A1" gives "*A1*.bin"; a null Item yields an empty filter.
            FileNameFilter = infoFilter.Item != null ? string.Format(fileFilterFormat, (infoFilter.Item as stringValue_t).@default) : string.Empty;
        }

        public string FileNameOnDevice { get; set; }
        public string FileNameFilter { get; set; }
        public bool? FileNameFilterMatching { get; set; }
        /// <summary>
        /// Holds the decrypted password, or "0" when none is configured.
        /// </summary>
        public string Password { get; set; }

        public string ProcedureName { get; set; }
        public string MessageOnSuccess { get; set; }
        public string MessageOnFailure { get; set; }
        public string WarningShort { get; set; }
        public string WarningLong { get; set; }
        public bool DeviceAutoRestarts { get; set; }
        public bool DeviceNeedsRestart { get; set; }
    }
}
