using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Documents;
using Jalvador.SharedLibrary;
using Localizable = Jalvador.PlugIns.HMIDesigner.Properties.Localizable;

namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
    /// <summary>
    /// View model class for ModbusServer and abstract base for ModbusTcpServer and ModbusSerialSlave
    /// </summary>
    public abstract class ModbusServerVM : ModbusDeviceVM
    {
        //
        //This is common abstraction to Modbus Client and Modbus Server
        //in both Modbus/TCO and Modbus/RTU variants
        //
        //Usually has 1 connection port, and multiple VALUE bindings,
        //with the difference that the serial slave has additionally 1 serial port

        public const int ModbusMaxServerAddress = 247;

        /// <summary>
        /// Construct server.
        /// </summary>
        /// <param name="config">Parent ModbusConfiguration instance.</param>
        /// <param name="initDefaultParams">Should default parameters be initialized</param>
        public ModbusServerVM(ModbusConfigVM config, bool initDefaultParams) : base(config, initDefaultParams)
        {
            //Instantiate collections
            RegRanges = new ModbusRegisterRangesVM(this);
            // The handler runs on every change to the collection, adding items included. That
            // keeps each binding's Server reference and its 1-based RowIndex in line with the
            // current order.
            _bindings.CollectionChanged += OnBindings_CollectionChanged;
            // The base constructor has already run at this point, so the parameter order for a new
            // server is server-only first, then the transport parameters added by the subclass.
            if(initDefaultParams) AddServerOnlyParams();
        }

        /// <summary>
        /// View model
        /// </summary>
        public override bool IsServer => true;

        /// <summary>
        /// Modbus register ranges object.
        /// </summary>
        public ModbusRegisterRangesVM RegRanges { get; }

        /// <summary>
        /// Request validation on value bindings for one range.
        /// </summary>
        /// <param name="registerType">Modbus register type.</param>
        public void ValidateBindingCountOfRange(ModbusRegisterType registerType)
        {
            // Called when a register range changes, so that bindings of that type recheck whether
            // they still fit. The string "Count" matches nameof(Count) in
            // ModbusValueBindingVM.Validate.
            foreach(var vb in this._bindings)
                if(vb.RegisterType == registerType)
                    vb.Validate("Count");
        }

        /// <summary>
        /// Custom binding collection changed event handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnBindings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Row numbers are recomputed from 1 across the whole list after any change. For
            // example, removing the second of three bindings renumbers the last one from 3 to 2.
            var rowIndex = 1;
            foreach(var item in this._bindings)
            {
                item.Server = this;
                item.RowIndex = rowIndex++;
            }
        }

        /// <summary>
        /// Value binding collection change informer object.
        /// </summary>
        public InsertInfo InsertInfo { get; } = new InsertInfo();

        /// <summary>
        /// Value bindings.
        /// </summary>
        public IReadOnlyList<ModbusValueBindingVM> Bindings => this._bindings;
        /// <summary>
        /// Bindings exposes this list read-only. Changes go through InsertBinding and
        /// RemoveBinding, which is how the CollectionChanged handler keeps Server and RowIndex set.
        /// </summary>
        private ObservableCollectionEx<ModbusValueBindingVM> _bindings = new ObservableCollectionEx<ModbusValueBindingVM>();

        /// <summary>
        /// Initialize server from data model object
        /// </summary>
        /// <param name="server">Data model object that holds Modbus server configuration.</param>
        public void FromDataModel(ModbusServer server)
        {
            //Call base implementation
            base.FromDataModel(server);

            //Validate parameter
            if(server != null)
            {
                //Import allocated register ranges
                RegRanges.FromDataModel(server.RegRanges);

                //Add bindings
                if(server.Bindings != null && server.Bindings.Length > 0)
                    foreach(var binding in server.Bindings)
                    {
                        // Server is null until Add fires the CollectionChanged handler, so the
                        // validation inside FromDataModel runs without the range checks against
                        // the server.
                        var nb = new ModbusValueBindingVM();
                        nb.FromDataModel(binding);
                        this._bindings.Add(nb);
                    }
            }
        }

        /// <summary>
        /// Copy values to backend data model object.
        /// </summary>
        /// <param name="server">Backend data model object.</param>
        protected void CopyToDataModel(ModbusServer server)
        {
            //Call base
            base.CopyToDataModel(server);

            //Null check
            if(server != null)
            {
                //Copy register ranges
                server.RegRanges = RegRanges.ToDataModel();

                //Copy bindings
                if(this._bindings.Any())
                {
                    // Bindings are saved in list order. With none, server.Bindings is left
                    // untouched.
                    server.Bindings = new ModbusValueBinding[this._bindings.Count];
                    for(int i = 0; i < this._bindings.Count; i++)
                        server.Bindings[i] = this._bindings[i].ToDataModel();
                }
            }
        }

        /// <summary>
        /// Add value binding configuration of bit or register value to the end of the register table.
        /// </summary>
        /// <param name="regType">Modbus register type.</param>
        /// <param name="type">Type of the value to exchange.</param>
        /// <param name="regStart">Modbus start offset in register.</param>
        /// <param name="start">0-based start index in value array.</param>
        /// <param name="count">Count of registers to read or write.</param>
        public ModbusValueRangeBaseVM AddBinding(ModbusRegisterType regType, ModbusValueType type, ushort regStart, int start, int count) =>
            InsertBinding(this._bindings.Count, regType, type, regStart, start, count);

        /// <summary>
        /// Insert value binding configuration of bit or register value to the specified position in the register table.
        /// </summary>
        /// <param name="pos">0-based position where the new value binding should be inserted.</param>
        /// <param name="regType">Modbus register type.</param>
        /// <param name="type">Type of the value to exchange.</param>
        /// <param name="regStart">Modbus start offset in register.</param>
        /// <param name="start">0-based start index in value array.</param>
        /// <param name="count">Count of registers to read or write.</param>
        public ModbusValueRangeBaseVM InsertBinding(int pos, ModbusRegisterType regType, ModbusValueType type, ushort regStart, int start, int count)
        {
            //Construct new instance
            ModbusValueBindingVM nvb = new ModbusValueBindingVM()
            {
                RegisterType = regType,
                ValueType = type,
                RegisterStartIndex = regStart,
                StartIndex = start,
                Count = count
            };

            //Insert new item to collection
            this._bindings.Insert(Math.Max(0, Math.Min(pos, this._bindings.Count)), nvb);

            //Signal error count change
            RaiseHasErrorsChanged();

            //Return instance
            return nvb;
        }

        /// <summary>
        /// Remove value binding.
        /// </summary>
        /// <param name="binding">Value binding view model object.</param>
        public void RemoveBinding(ModbusValueBindingVM binding)
        {
            //Validate parameter
            if(binding != null)
            {
                //Prepare for notification
                var details = binding.HasErrors;

                //Remove from collection
                this._bindings.Remove(binding);

                //Notify
                if(details) RaiseHasErrorsChanged();
            }
        }

        /// <summary>
        /// Get index of the value binding.
        /// </summary>
        /// <param name="binding">Value binding view model object.</param>
        public int IndexOfBinding(ModbusValueBindingVM binding) => this._bindings.IndexOf(binding);

        /// <summary>
        /// Requests execution of validation.
        /// </summary>
        /// <param name="propName">Optionally specify property name on which to perform validation, or default empty value.</param>
        public override void Validate([CallerMemberName] string propName = "")
        {
            //Validate local records first
            base.Validate(propName);

            //Perform validation
            var any = string.IsNullOrEmpty(propName);
            // Child items are validated only on a full pass. A single-property validation of the
            // server does not reach ranges or bindings.
            if(any)
            {
                //Validate register ranges
                this.RegRanges.Validate(propName);

                //Validate bindings
                foreach(var i in this._bindings)
                    i.Validate(propName);
            }
        }

        /// <summary>
        /// Requests execution of per-connection parameter validation.
        /// </summary>
        /// <param name="param">Parameter view model object to validate.</param>
        public override void ValidateConnParamValue(ModbusConnParamVM param)
        {
            //Validate by param
            if(param.Name == KnownParam_ServerAddress)
            {
                // TryParse failure leaves addr at 0, which is inside the range, so a non-numeric
                // value reports only the integer error.
                param.AddOrRemoveValueError(!int.TryParse(param.Value, out var addr), Localizable.StrIntegerValueExpected);
                param.AddOrRemoveValueError(addr < 0 || addr > ModbusMaxServerAddress, string.Format(Localizable.StrServer_stationAddressOutOfRange_0_0_, ModbusMaxServerAddress));
            }
        }

        /// <summary>
        /// Instance has any errors?
        /// </summary>
        public override bool HasErrors => base.HasErrors || RegRanges.HasErrors || this._bindings.Any(b => b.HasErrors);

        /// <summary>
        /// Gets all error records.
        /// </summary>
        public override IEnumerable<Inline> AllErrors
        {
            // Errors come in the order device, register ranges, then bindings in row order.
            get
            {
                //Yield all from base
                foreach(var error in base.AllErrors)
                    yield return error;

                //Yield register ranges errors
                foreach(var error in this.RegRanges.AllErrors)
                    yield return error;

                //Yield bindings errors
                foreach(var item in this._bindings)
                    foreach(var error in item.AllErrors)
                        yield return error;
            }
        }
    }
}
