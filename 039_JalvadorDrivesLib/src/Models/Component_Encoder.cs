/*
 * Shows encoder information read from the drive and runs the drive's encoder-error and multi-turn
 * clear commands. The constructor creates each clear command only when the module's function
 * descriptors list it, and it wraps up to three info descriptors in Encoder objects with a
 * formatter each. FillEncoderInformation reads them all with retries and caches success until the
 * module state reports a disconnect. The clear methods refuse while the servo is on, and the
 * CanClear methods let callers test the same conditions first without talking to the drive.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.DrivesLib.Models
{
    /// <summary>
    /// Represents a component that monitors encoder information and clears encoder errors.
    /// </summary>
    public class Component_Encoder : DriveComponent
    {
        /// <summary>
        /// The value written to both clear commands.
        /// </summary>
        private const string ClearErrorValue = "1";
        /// <summary>
        /// Raw encoder type values recognised by TypeEncoderFormat.
        /// </summary>
        private const string EncoderTypeIncremental = "0";
        private const string EncoderTypeAbsolute = "1";

        #region Public Members

        /// <summary>
        /// Gets the help keyword for this component.
        /// </summary>
        public override string HelpKeyword
        {
            get { return "MotionPerfect/EtherCAT_Drive_Motor_Info"; }
        }

        #endregion
        #region Protected Members - Overrideable Members

        /// <summary>
        /// Filled by AddInfo in the constructor, read by FillEncoderInformation and disposed in
        /// Dispose.
        /// </summary>
        protected ObservableCollectionEx<Encoder> _encoderInfos =
            new ObservableCollectionEx<Encoder>();

        #endregion

        #region Private Members

        private Command _cmdClearEncoderErrors;
        /// <summary>
        /// Becomes true only when every info value was read; a disconnect resets it to false.
        /// </summary>
        private bool _encoderInfoRead = false;
        private Command _cmdClearMultiTurn;
        private ModuleState _moduleState;
        #endregion

        #region Constructor

            /// <summary>
            /// Initializes a new instance of an {Component_Encoder} object.
            /// </summary>
            /// <param name="module"></param>
            public Component_Encoder(Module module, ModuleState moduleState) : base(Jalvador.DrivesLib.Properties.Localizable.StrEncoder, module, 0, null)
            {
                // The subscription is removed in Dispose.
                _moduleState = moduleState;
                _moduleState.PropertyChanged += OnModuleStatePropertyChanged;

                // A command stays null when its function descriptor is missing; the matching clear
                // method then throws NotSupportedException and the CanClear method returns false.
                if (module.ModuleData.FunctionDescriptors.FirstOrDefault(f => f.number == 3) != null)
                {
                    _cmdClearEncoderErrors =
                        new Command(module, RalvaToFunctionConstants.ClearEncoderErrors);
                        
                }
                if (module.ModuleData.FunctionDescriptors.FirstOrDefault(f => f.number == 4) != null)
                {
                    _cmdClearMultiTurn =
                        new Command(module, RalvaToFunctionConstants.ClearEncoderMultiTurn);
                }

                // Info descriptors missing from the module data are skipped, so the list can hold
                // fewer than three entries.
                AddInfo(29u, TypeEncoderFormat, Localizable.StrEncoderType);
                AddInfo(30u, EncoderResolutionFormat, Jalvador.DrivesLib.Properties.Localizable.StrSingleTurnResolution);
                AddInfo(31u, EncoderResolutionFormat, Jalvador.DrivesLib.Properties.Localizable.StrMultiTurnResolution);                
            }
        #endregion

        #region IDriveComponent implementation

        private void OnModuleStatePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsConnected")
            {
                if (_moduleState.IsConnected == false)
                {
                    _encoderInfoRead = false;
                }
            }
        }

        /// <summary>
        /// Uses the first info descriptor with the given number; a missing one passes null on, and
        /// the overload ignores it.
        /// </summary>
        private void AddInfo(uint number, Func<string, deviceParameter_t, string> formatFunction, string localizedName)
        {
            AddInfo(this.Module.ModuleData.InfoDescriptors.FirstOrDefault(item => item.number == number),
                formatFunction, localizedName);
        }

        /// <summary>
        /// Each Encoder gets its own EncoderValue, whose formatter applies formatFunction to the
        /// raw value read from the drive.
        /// </summary>
        protected void AddInfo(deviceParameter_t info, Func<string, deviceParameter_t, string> formatFunction, string localizedName)
        {
            if(info != null)
            {
                _encoderInfos.Add( new Encoder(info, new EncoderValue(info, new EncoderValue_Formatter(info, formatFunction)), localizedName ));
            }
        }

        /// <summary>
        /// Each info gets maxRetryCount + 1 attempts, and success sets retry to -1. With
        /// maxRetryCount 2, three failures leave retry at 0 and make the result false. It returns
        /// false when the medium is unavailable and true when the list is empty.
        /// </summary>
        public bool FillEncoderInformation(ICommunicationsContext oc, int maxRetryCount = 0)
        {
            if (_encoderInfoRead == true)
                return true;

            bool encoder = false;
            if (this.Module.DataLink.IsMediumAvailable)
            {
                encoder = true;
                CancelableOperation.Progress.LogMessage(Localizable.StrReadingEncoderInfo_);
                foreach (Encoder encoderInfo in _encoderInfos)
                {
                    int retry = maxRetryCount + 1;
                    while (retry > 0)
                    {
                        try
                        {
                            // Objects the data link supports are read through it; other objects
                            // read their own value.
                            if (this.Module.DataLink.IsObjectSupported(encoderInfo))
                            {
                                this.Module.DataLink.ReadObjectValue(encoderInfo, oc);
                            }
                            else
                            {
                                encoderInfo.ReadValue(oc);
                            }
                            retry = -1;
                        }
                        catch (Exception e)
                        {
                            Logger.LogMessage(LogMessageType.Warning, e.Message, e);
                            retry--;
                        }
                    }
                    encoder = encoder && (retry < 0);
                }
            }
            // The assignment both caches the outcome and returns it.
            return _encoderInfoRead = encoder;
        }

        public override T AcceptModuleVisitor<T>(IComponentVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <summary>
        /// The servo-on check runs inside the operation at execution time. The success text is
        /// returned after ExecuteInThread returns.
        /// </summary>
        public string ClearEncoderErrors()
        {
            if (_cmdClearEncoderErrors == null)
            {
                throw new NotSupportedException(Localizable.StrAbsoluteEncoderResetNotSupported);
            }
            else
            {
                CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
                {
                    if (this.Module.State.IsSON)
                    {
                        throw new ApplicationException(Localizable.StrAbsoluteEncoderResetNotPossibleServoOn);
                    }
                    CancelableOperation.Progress.LogMessage(Localizable.StrClearEncoderErrors_);
                    _cmdClearEncoderErrors.Execute(ClearErrorValue, oc);
                }, new SimpleCommunicationsContext(), 500);
                return Localizable.StrAbsoluteEncoderAlarmsReset;
            }
        }
        /// <summary>
        /// Checks the same preconditions as ClearEncoderErrors without communicating. A missing
        /// command or module state gives the not-supported reason, servo on gives the servo-on
        /// reason, and reason stays empty when the result is true.
        /// </summary>
        public bool CanClearEncoderErrors(out string reason)
        {
            reason = string.Empty;
            if (_cmdClearEncoderErrors == null)
            {
                reason = Localizable.StrAbsoluteEncoderResetNotSupported;
                return false;
            }
            else
            {
                IModuleState moduleState = this.Module?.State;
                if (moduleState == null)
                {
                    reason = Localizable.StrAbsoluteEncoderResetNotSupported;
                    return false;
                }
                else
                {
                    if (moduleState.IsSON == true)
                    {
                        reason = Localizable.StrAbsoluteEncoderResetNotPossibleServoOn;
                        return false;
                    }
                    else
                        return true;
                }
            }
        }
        public string DescriptionSuccessMessage()
        {
            return Localizable.StrOperationCompletedSuccessfullyNeedRestart;
        }

        public string DescriptionClearMultiTurn()
        {
            return Localizable.StrMultiTurnErrorClearDescription;
        }
        
        /// <summary>
        /// Follows the same pattern as ClearEncoderErrors, using the multi-turn command and its own
        /// messages.
        /// </summary>
        public string ClearMultiTurnError()
        {
            if (_cmdClearMultiTurn == null)
            {
                throw new NotSupportedException(Localizable.StrAbsoluteMultiTurnResetNotSupported);
            }
            else
            {
                CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
                {
                    if (this.Module.State.IsSON)
                    {
                        throw new ApplicationException(Localizable.StrAbsoluteMultiTurnResetNotPossibleServoOn);
                    }
                    CancelableOperation.Progress.LogMessage(Localizable.StrClearEncoderMultiTurnError_);
                    _cmdClearMultiTurn.Execute(ClearErrorValue, oc);
                }, new SimpleCommunicationsContext(), 500);
                return Localizable.StrAbsoluteEncoderMultiTurnReset;
            }
        }

        /// <summary>
        /// Runs the same checks as CanClearEncoderErrors, against the multi-turn command.
        /// </summary>
        public bool CanClearMultiTurnError(out string reason)
        {
            reason = string.Empty;
            if (_cmdClearMultiTurn == null)
            {
                reason = Localizable.StrAbsoluteMultiTurnResetNotSupported;
                return false;
            }
            else
            {
                IModuleState moduleState = this.Module?.State;
                if (moduleState == null)
                {
                    reason = Localizable.StrAbsoluteMultiTurnResetNotSupported;
                    return false;
                }
                else
                {
                    if (moduleState.IsSON == true)
                    {
                        reason = Localizable.StrAbsoluteMultiTurnResetNotPossibleServoOn;
                        return false;
                    }
                    else
                        return true;
                }
            }
        }
        public IEnumerable<Encoder> GetEncoderInfos()
        {
            return _encoderInfos;
        }

        /// <summary>
        /// Null or empty values give the shared N/A text, "0" gives incremental, "1" gives
        /// absolute, and any other value gives unknown.
        /// </summary>
        protected static string TypeEncoderFormat(string value, deviceParameter_t info)
        {
            string result = Jalvador.SharedLibrary.Properties.Localizable.StrNA;
            if (!string.IsNullOrEmpty(value))
            {
                switch (value)
                {
                    case EncoderTypeIncremental:
                        result = Localizable.StrIncrementalencode;
                        break;
                    case EncoderTypeAbsolute:
                        result = Localizable.StrAbsoluteEncoder;
                        break;
                    default:
                        result = Localizable.StrUnknown;
                        break;
                }
            }
            return result;
        }
        /// <summary>
        /// Units are appended with no separator, so "17" with units "bit" gives "17bit".
        /// </summary>
        protected static string EncoderResolutionFormat(string value, deviceParameter_t info)
        {
            string result = value;
            if (!string.IsNullOrWhiteSpace(info.units))
            {
                result += info.units;
            }
            return result;
        }

        /// <summary>
        /// Unsubscribes from the module state first, then disposes and clears the encoder entries
        /// before the base disposal.
        /// </summary>
        public override void Dispose()
        {
            if (_moduleState != null)
            {
                _moduleState.PropertyChanged -= OnModuleStatePropertyChanged;
                _moduleState = null;
            }
            foreach (Encoder item in _encoderInfos)
            {
                item.Dispose();
            }
            this._encoderInfos.Clear();
            base.Dispose();
        }
        #endregion
    }
}
