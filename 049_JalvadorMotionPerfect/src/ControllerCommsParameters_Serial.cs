/*
 * Holds a controller's serial port settings and keeps them in step with the device. The
 * constructor takes the port number from the defaults. If the controller's token table shows that
 * SETCOM can read settings, it then fetches the current ones through a cancelable operation and
 * copies them in. StoreChanges sends new settings to the device, updates the local copy and raises
 * a change notice for Current. ToSerialData turns the local copy back into the command's
 * structure.
 */
using System;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using static Jalvador.CommunicationsLibrary.SETCOM;

namespace Jalvador.MotionPerfect
{
    public class ControllerCommsParameters_Serial : ControllerCommsParameters
    {



        public ControllerCommsParameters_Serial(Controller controller, commsInterface_t defaults)
            : base(controller, defaults)
        {
            serialParameters_t defaultData = defaults.DefaultParameters.Item as serialParameters_t;
            _params.PortNumber = defaultData.PortNumber;

            // SETCOM counts only as a normal-type token that is a command with a minimum numeric
            // value of 1. Otherwise the constructor doesn't read from the device, and the settings
            // stay as taken from the defaults.
            TokenNormal_t setCom = controller.TokenTable.FindToken<TokenNormal_t>(token => token._type == TokenType_t.Normal && String.Compare(token._name, "SETCOM") == 0);
            CanBeReadFromController = setCom != null && setCom._isCommand && setCom._minNumeric == 1;

            if (CanBeReadFromController)
            {
                CancelableOperation.ExecuteInThread(oc =>
                {

                    CommunicationsParameters_t parameters = default(CommunicationsParameters_t);
                    // A failed get is raised as an exception carrying the operation's error text.
                    // On success the device's values overwrite the fields filled from the
                    // defaults.
                    if (!SETCOM.ExecuteGet(controller.CommandQueue, _params.PortNumber, out parameters, oc))
                    {
                        throw new ApplicationException(oc.Error.ErrorString);
                    }
                    CopySerialData(_params, parameters);
                }, new SimpleCommunicationsContext(), 1000);
            }
        }



        public int PortNumber
        {
            get { return _params.PortNumber; }
        }



        public serialParameters_t Current
        {
            get { return _params; }
        }



        public override bool IsEditable
        {
            get { return true; }
        }



        /// <summary>
        /// The port written to is the one this object holds, not one taken from parms.
        /// </summary>
        public void StoreChanges(CommunicationsParameters_t parms)
        {
            commsInterface_t defaults = this._defaults;
            serialParameters_t defaultData = defaults.DefaultParameters.Item as serialParameters_t;
            CancelableOperation.ExecuteInThread(oc =>
            {
                if (!SETCOM.ExecuteSet(Controller.CommandQueue, this._params.PortNumber, parms, oc))
                {
                    throw new ApplicationException(oc.Error.ErrorString);
                }
            }, new SimpleCommunicationsContext(), 1000);

            // The local copy is filled from parms, the values that were sent, and is not read back
            // from the device.
            CopySerialData(_params, parms);

            NotifyPropertyChanged("Current");
        }



        /// <summary>
        /// Each field is a plain numeric cast between the command's values and the schema enums, so
        /// both sides must use the same numeric codes.
        /// </summary>
        private static void CopySerialData(serialParameters_t @out, CommunicationsParameters_t @in)
        {
            @out.Speed = (serialBaudeRate_t)@in.baudRate;
            @out.DataBits = (serialDataBits_t)@in.dataBits;
            @out.Parity = (serialParity_t)@in.parity;
            @out.StopBits = (serialStopBits_t)@in.stopBits;
            @out.OperatingMode = (serialPortMode_t)@in.mode;
            @out.ModbusTarget = (dataArea_t)@in.variable;
            @out.Timeout_ms = @in.timeout;
            @out.LineType = (serialLine_t)@in.portMode;
        }



        /// <summary>
        /// This is the reverse of CopySerialData. The port number is not part of the result,
        /// because it goes to SETCOM as a separate argument.
        /// </summary>
        public CommunicationsParameters_t ToSerialData()
        {
            return new CommunicationsParameters_t
            {
                baudRate = (int)_params.Speed,
                dataBits = (int)_params.DataBits,
                stopBits = (int)_params.StopBits,
                parity = (int)_params.Parity,
                mode = (CommunicationsMode_t)_params.OperatingMode,
                variable = (CommunicationsModbusDestination_t)_params.ModbusTarget,
                timeout = _params.Timeout_ms,
                portMode = (CommunicationsRS485Mode_t)_params.LineType
            };
        }



        public override string UIString
        {
            get { return String.Format(StringTable.StrSerialPortX, PortNumber); }
        }



        /// <summary>
        /// Created empty, then filled from the defaults and the device. Current returns this same
        /// instance, not a copy.
        /// </summary>
        private serialParameters_t _params = new serialParameters_t();
    }
}
