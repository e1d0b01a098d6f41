using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Documents;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.HMIDesigner.Properties;

namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
    /// <summary>
    /// View model class for ModbusTimer
    /// </summary>
    public class ModbusTimerVM : ModbusNamedBaseVM
    {
        /// <summary>
        /// The default period in milliseconds.
        /// </summary>
        public const int DefaultPeriod = 1000;

        /// <summary>
        /// Parent ModbusConfigVM
        /// </summary>
        public ModbusConfigVM Config { get; }

        /// <summary>
        /// Period in milliseconds.
        /// </summary>
        public int Period
        {
            // Period is in milliseconds. Setting it only notifies and does not validate, so a
            // negative value is reported only when Validate runs.
            get { return this._period; }
            set
            {
                if(this._period != value)
                {
                    this._period = value;
                    NotifyPropertyChanged();
                }
            }
        }
        private int _period;

        /// <summary>
        /// Periodic actions.
        /// </summary>
        public IEnumerable<ModbusPeriodicActionVM> Actions => this._actions;

        /// <summary>
        /// Custom actions collection changed event handler.
        /// </summary>
        private void OnActions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Whenever the collection changes, the parent Timer and 1-based RowIndex are set again
            // on every action, in list order.
            var rowIndex = 1;
            foreach(var item in this._actions)
            {
                item.Timer = this;
                item.RowIndex = rowIndex++;
            }
        }

        /// <summary>
        /// Actions collection change informer object.
        /// </summary>
        public InsertInfo InsertInfo { get; } = new InsertInfo();

        /// <summary>
        /// Actions exposes this list read-only. Changes go through InsertAction and RemoveAction.
        /// </summary>
        private ObservableCollection<ModbusPeriodicActionVM> _actions = new ObservableCollection<ModbusPeriodicActionVM>();

        /// <summary>
        /// Construct new timer instance.
        /// </summary>
        /// <param name="config">Parent ModbusConfigVM object.</param>
        public ModbusTimerVM(ModbusConfigVM config)
        {
            //Initialize parent reference
            this.Config = config ?? throw new ArgumentNullException(nameof(config));
            // Assigned before the CollectionChanged handler is attached. No actions exist yet, so
            // nothing is renumbered.
            this.Period = DefaultPeriod;

            //Collection events
            this._actions.CollectionChanged += OnActions_CollectionChanged;
        }

        /// <summary>
        /// Initialize instance with named ctor.
        /// </summary>
        /// <param name="config">Parent ModbusConfigVM object.</param>
        /// <param name="name">Timer name.</param>
        public ModbusTimerVM(ModbusConfigVM config, string name) : this(config)
        {
            // Period is set to the default again, on top of the value the chained constructor
            // already set.
            this.Name = name;
            this.Period = DefaultPeriod;
        }

        /// <summary>
        /// Initialize view-model from its non-GUI associated data model.
        /// </summary>
        /// <param name="timer">Modbus commands timer object from ModbusConfig.</param>
        public void FromDataModel(ModbusTimer timer)
        {
            //Validate parameter
            if(timer != null)
            {
                //Update local properties
                this.Name = timer.Name;
                // Actions loaded here are added to whatever the timer already holds, not put in
                // place of it.
                this.Period = timer.Period;

                //Update periodic actions
                if(timer.Actions != null && timer.Actions.Length > 0)
                    foreach(var action in timer.Actions)
                    {
                        // Timer is null until Add triggers the handler, so validation during the
                        // load skips the checks against the configuration.
                        var na = new ModbusPeriodicActionVM();
                        na.FromDataModel(action);
                        this._actions.Add(na);
                    }
            }
        }

        /// <summary>
        /// Instantiate and copy data from GUI associated view model instance to non-GUI
        /// associated data model.
        /// </summary>
        public ModbusTimer ToDataModel()
        {
            //Create new instance of backend object
            var instance = new ModbusTimer();
            // With no actions, instance.Actions keeps the default of the new ModbusTimer.
            instance.Name = this.Name;
            instance.Period = this.Period;
            // Actions are saved in row order.
            if(this._actions.Any())
            {
                instance.Actions = new ModbusPeriodicAction[this._actions.Count];
                for(int i = 0; i < this._actions.Count; i++)
                    instance.Actions[i] = this._actions[i].ToDataModel();
            }

            //Return instance
            return instance;
        }

        /// <summary>
        /// Add periodic action configuration of bit or register value to the end of the register table.
        /// </summary>
        /// <param name="clientName">Modbus communications client name to use.</param>
        /// <param name="serverAddr">Modbus station address.</param>
        /// <param name="command">Modbus command to execute.</param>
        /// <param name="regType">Modbus register type.</param>
        /// <param name="valueType">Type of the value to exchange.</param>
        /// <param name="regStart">Modbus start offset in register.</param>
        /// <param name="start">0-based start index in value array.</param>
        /// <param name="count">Count of registers to read or write.</param>
        public ModbusPeriodicActionVM AddAction(string clientName, int serverAddr, ModbusCommand command, ModbusRegisterType regType, ModbusValueType valueType, ushort regStart, int start, int count) =>
            InsertAction(this._actions.Count, clientName, serverAddr, command, regType, valueType, regStart, start, count);

        /// <summary>
        /// Insert periodic action configuration of bit or register value to the specified position in the register table.
        /// </summary>
        /// <param name="pos">0-based position where the new periodic action should be inserted.</param>
        /// <param name="clientName">Modbus communications client name to use.</param>
        /// <param name="serverAddr">Modbus station address.</param>
        /// <param name="command">Modbus command to execute.</param>
        /// <param name="regType">Modbus register type.</param>
        /// <param name="valueType">Type of the value to exchange.</param>
        /// <param name="regStart">Modbus start offset in register.</param>
        /// <param name="start">0-based start index in value array.</param>
        /// <param name="count">Count of registers to read or write.</param>
        public ModbusPeriodicActionVM InsertAction(int pos, string clientName, int serverAddr, ModbusCommand command, ModbusRegisterType regType, ModbusValueType valueType, ushort regStart, int start, int count)
        {
            //Construct new instance
            ModbusPeriodicActionVM npa = new ModbusPeriodicActionVM()
            {
                ClientName = clientName,
                ServerAddress = serverAddr,
                Command = command,
                RegisterType = regType,
                ValueType = valueType,
                RegisterStartIndex = regStart,
                StartIndex = start,
                Count = count
            };

            //Insert new item to collection
            this._actions.Insert(Math.Max(0, Math.Min(pos, this._actions.Count)), npa);

            //Signal error count change
            Config?.RaiseHasErrorsChanged();

            //Return instance
            return npa;
        }

        /// <summary>
        /// Remove periodic action from this timer.
        /// </summary>
        /// <param name="action">Action view model object.</param>
        public void RemoveAction(ModbusPeriodicActionVM action)
        {
            //Validate parameter
            if(action != null)
            {
                //Prepare for notification
                var details = action.HasErrors;

                //Remove from collection
                this._actions.Remove(action);

                //Notify
                if(details) RaiseHasErrorsChanged();
            }
        }

        /// <summary>
        /// Get index of the specified periodic action.
        /// </summary>
        /// <param name="action">Action view model object.</param>
        public int IndexOfAction(ModbusPeriodicActionVM action) => this._actions.IndexOf(action);

        /// <summary>
        /// Requests execution of validation.
        /// </summary>
        /// <param name="propName">Optionally specify property name on which to perform validation, or default empty value.</param>
        public override void Validate([CallerMemberName] string propName = "")
        {
            //NOTE
            //We need to call base before we add our general validation notifications,
            //since base might wipe error and trigger [HasErrors = false] notification.

            //Validate local records first
            base.Validate(propName);

            //Perform validation
            var any = string.IsNullOrEmpty(propName);
            // Zero passes this check. Only a negative period is reported.
            if(any || propName == nameof(Period))
                AddOrRemoveError(Period < 0, Localizable.StrTimerPeriodShouldBePositiveValue, nameof(Period));
        }

        /// <summary>
        /// Requests that error state is re-evaluated, also on the parent configuration.
        /// </summary>
        public override void RaiseHasErrorsChanged()
        {
            // Propagates to the configuration so its error summary updates.
            base.RaiseHasErrorsChanged();
            Config?.RaiseHasErrorsChanged();
        }

        /// <summary>
        /// Are there any errors
        /// </summary>
        public override bool HasErrors => base.HasErrors || this._actions.Any(d => d.HasErrors);

        /// <summary>
        /// Gets all error records.
        /// </summary>
        public override IEnumerable<Inline> AllErrors
        {
            get
            {
                //Yield all locally generated errors
                foreach(var error in base.AllErrors)
                    yield return error;

                //Yield actions errors
                foreach(var item in this._actions)
                    foreach(var error in item.AllErrors)
                        yield return error;
            }
        }
    }
}
