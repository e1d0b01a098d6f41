using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Jalvador.PlugIns.HMIDesigner.Properties;
using LocalizableStrings = Jalvador.PlugIns.HMIDesigner.Properties.Localizable;

namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
    /// <summary>
    /// View model class for ModbusPeriodicAction
    /// </summary>
    public class ModbusPeriodicActionVM : ModbusValueRangeBaseVM
    {
        /// <summary>
        /// Available set of commands.
        /// </summary>
        public static Tuple<ModbusCommand, string>[] Commands { get; } = new Tuple<ModbusCommand, string>[] {
            new Tuple<ModbusCommand, string>(ModbusCommand.Invalid, LocalizableStrings.Str_SelectCommand_),
            new Tuple<ModbusCommand, string>(ModbusCommand.Read, LocalizableStrings.StrRead),
            new Tuple<ModbusCommand, string>(ModbusCommand.Write, LocalizableStrings.StrWrite),
        };

        /// <summary>
        /// Parent ModbusTimerVM
        /// </summary>
        public ModbusTimerVM Timer { get; set; }

        /// <summary>
        /// Modbus device name for client to use for requested command.
        /// </summary>
        public string ClientName
        {
            // Setting the same value does nothing. A change notifies the UI and then revalidates
            // only ClientName.
            get { return this._clientName; }
            set
            {
                if(this._clientName != value)
                {
                    this._clientName = value;
                    NotifyPropertyChanged();
                    Validate(nameof(ClientName));
                }
            }
        }
        /// <summary>
        /// Read directly by Validate and also through the property.
        /// </summary>
        private string _clientName;

        /// <summary>
        /// Modbus command to execute.
        /// </summary>
        public ModbusCommand Command
        {
            get { return this._command; }
            set
            {
                // Invalid is the "select command" entry at the top of Commands, and Validate
                // reports it as an error.
                if(this._command != value)
                {
                    this._command = value;
                    NotifyPropertyChanged();
                    Validate(nameof(Command));
                }
            }
        }
        private ModbusCommand _command;

        /// <summary>
        /// Modbus station address. Valid for client, and server requires this address to be 0.
        /// </summary>
        public int ServerAddress
        {
            // The allowed range is 0..ModbusMaxServerAddress, checked in Validate.
            get { return this._serverAddress; }
            set
            {
                if(this._serverAddress != value)
                {
                    this._serverAddress = value;
                    NotifyPropertyChanged();
                    Validate(nameof(ServerAddress));
                }
            }
        }
        private int _serverAddress;

        /// <summary>
        /// Construct new periodic action instance.
        /// </summary>
        public ModbusPeriodicActionVM()
        {
            // Timer is still null here, so the name checks against configuration devices are
            // skipped until the action has been added to a timer and validated again.
            Validate(null);
        }

        /// <summary>
        /// Initialize object from its non-GUI associated data model.
        /// </summary>
        /// <param name="action">Modbus periodic action object from ModbusTimer.</param>
        public void FromDataModel(ModbusPeriodicAction action)
        {
            //Call base
            base.FromDataModel(action);

            //Validate parameter
            if(action != null)
            {
                //Copy local properties
                this.ClientName = action.ClientName;
                // Each setter validates on assignment, so errors reflect the loaded values as soon
                // as this method returns.
                this.Command = action.Command;
                this.ServerAddress = action.ServerAddress;
            }
        }

        /// <summary>
        /// Instantiate and copy data from GUI associated view model instance to non-GUI
        /// associated data model.
        /// </summary>
        public ModbusPeriodicAction ToDataModel()
        {
            //Create new instance of data model object
            var instance = new ModbusPeriodicAction();
            // Base fields are copied first, then the fields specific to an action.
            CopyToDataModel(instance);
            instance.ClientName = this.ClientName;
            instance.Command = this.Command;
            instance.ServerAddress = this.ServerAddress;

            //Return instance
            return instance;
        }

        /// <summary>
        /// Request validation of view model object based on locally cached data structures.
        /// </summary>
        /// <param name="propName">Optional property name to limit validation to.</param>
        public override void Validate([CallerMemberName] string propName = "")
        {
            //Handoff to base include error check for data types
            base.Validate(propName);

            //Perform validation
            var any = string.IsNullOrEmpty(propName);
            if(any || propName == nameof(ClientName))
            {
                // An empty name is reported on its own. The lookups below run even so, and with an
                // empty name the "client not found" error shows as well.
                AddOrRemoveError(string.IsNullOrEmpty(ClientName), LocalizableStrings.StrClientNotSelected, nameof(ClientName));
                // The device lookups only run once the action has a timer with a configuration.
                if(Timer?.Config != null)
                {
                    // The name must belong to a client, not a server. Matching ignores case, so
                    // "plc1" matches a server named "PLC1" and is an error.
                    AddOrRemoveError(Timer.Config.Servers.Any(s => string.Equals(s.Name, this._clientName, StringComparison.OrdinalIgnoreCase)), LocalizableStrings.StrServerDeviceWithThatNameFoundInConfiguration_ClientNameShouldBeAssigned, nameof(ClientName));
                    AddOrRemoveError(!Timer.Config.Clients.Any(c => string.Equals(c.Name, this._clientName, StringComparison.OrdinalIgnoreCase)), LocalizableStrings.StrClientDeviceWithThatNameNotFoundInConfiguration, nameof(ClientName));
                }
            }
            // Same range as the server station address parameter: 0 to 247.
            if(any || propName == nameof(ServerAddress))
                AddOrRemoveError(this._serverAddress < 0 || this._serverAddress > ModbusServerVM.ModbusMaxServerAddress, LocalizableStrings.StrInvalidStation_serverAddress, nameof(ServerAddress));
            if(any || propName == nameof(Command))
                AddOrRemoveError(this._command == ModbusCommand.Invalid, LocalizableStrings.StrSelectCommandToBeExecuted, nameof(Command));
            // Upper limits per request by register type: 2000 for coils and discrete inputs, 125
            // for input and holding registers. RegisterCount is checked, and it comes from the
            // base class.
            if(any || propName == nameof(Count))
            {
                if(RegisterType == ModbusRegisterType.DiscreteInputs)
                    AddOrRemoveError(RegisterCount > 2000, LocalizableStrings.StrValueCountLeadsToExceededMaximumAllowedDiscreteInputsInPDUOf2000, nameof(Count));
                if(RegisterType == ModbusRegisterType.Coils)
                    AddOrRemoveError(RegisterCount > 2000, LocalizableStrings.StrValueCountLeadsToExceededMaximumAllowedCoilsInPDUOf2000, nameof(Count));
                if(RegisterType == ModbusRegisterType.InputRegisters)
                    AddOrRemoveError(RegisterCount > 125, LocalizableStrings.StrValueCountLeadsToExceededMaximumAllowedInputRegistersInPDUOf125, nameof(Count));
                if(RegisterType == ModbusRegisterType.HoldingRegisters)
                    AddOrRemoveError(RegisterCount > 125, LocalizableStrings.StrValueCountLeadsToExceededMaximumAllowedHoldingRegistersInPDUOf125, nameof(Count));
            }
        }

        /// <summary>
        /// Requests that error state is re-evaluated, also on the parent timer.
        /// </summary>
        public override void RaiseHasErrorsChanged()
        {
            // Propagates to the timer, which passes it on to the configuration.
            base.RaiseHasErrorsChanged();
            Timer?.RaiseHasErrorsChanged();
        }
    }
}
