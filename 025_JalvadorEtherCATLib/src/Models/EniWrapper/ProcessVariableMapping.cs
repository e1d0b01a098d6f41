/*
 * Holds one process-variable mapping: a target name, a CoE address and a category mask, tied to a
 * slave and optionally to a PDO, with errors reported through ErrorLogImpl. Setting Slave hooks
 * change events on the slave and its device so DisplayValue refreshes. Setting Target raises
 * change notices and reruns Validate. Validate flags another entry of the same PDO configuration
 * that maps the same target, and the same index when one is needed. Subclasses supply Clone and
 * may override Validate and DisplayValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.SharedLibrary;

namespace Jalvador.EtherCATLib.Models.EniWrapper
{
    public abstract class ProcessVariableMapping : ErrorLogImpl
    {
        /// <summary>
        /// -1 means no index is assigned; Validate counts another mapping's index as a clash only
        /// when it is 0 or more, so an unassigned index never clashes.
        /// </summary>
        private int _index = -1;

        ControllerResourceManager _resourceManager;
        Slave _slave;
        Pdo _pdo;
        string _coe_address;
        string _target;
		ProcessVariableMappingFactory.Mask _mask;
		string _typeName;
 
		/// <summary>
		/// Fields are assigned directly except Slave, which goes through its setter so the change
		/// handlers get attached; Target bypasses its setter, so no validation runs at
		/// construction.
		/// </summary>
		public ProcessVariableMapping(ControllerResourceManager resourceManager, Slave slave, string coe_address, string target, ProcessVariableMappingFactory.Mask mask, string typeName) 
            : base(typeName)
        {
			_resourceManager = resourceManager;
            Slave = slave;
            _coe_address = coe_address;
            _target = target;
			_mask = mask;
			_typeName = typeName;
        }

		public abstract ProcessVariableMapping Clone();

		/// <summary>
		/// Re-raises each logged error of source on this instance, keeping its message, type and
		/// clearability.
		/// </summary>
		protected void CopyErrorsFrom(ProcessVariableMapping source)
		{
			foreach(var e in source.ErrorLog)
			{
				RaiseError(e.Message, e.MessageType, e.CanBeCleared);
			}
		}

        /// <summary>
        /// Both the slave's and the device's PropertyChanged events arrive here; a change of
        /// SlaveType or AutoIncAddr is reported as a DisplayValue change so bindings showing it
        /// refresh.
        /// </summary>
        void OnDevicePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "SlaveType")
            {
                NotifyPropertyChanged("DisplayValue");
            }

            if( e.PropertyName == "AutoIncAddr")
			{
                NotifyPropertyChanged("DisplayValue");
            }
        }

		/// <summary>
		/// Clears earlier errors, then stops at the first other entry in this PDO's configuration
		/// whose mapping has the same Target; with NeedsIndex set, the clash counts only when both
		/// indices are equal and at least 0. Example: two DOUT mappings with index 2 each give one
		/// error, while indices 2 and 3 give none. PADDING targets and mappings without a PDO are
		/// never flagged.
		/// </summary>
		public virtual void Validate()
		{
            ClearErrors();

			if (Pdo != null && Target != "PADDING")
			{
				foreach (var pdo in Pdo.Config.Entries)
				{
                    if(pdo != Pdo && pdo.Mapping != null)
                    {
                        if(pdo.Mapping.Target == Target)
                        {
                            if (!NeedsIndex || (pdo.Mapping.Index >= 0 && Index == pdo.Mapping.Index))
                            {
                                var alreadyAssignedMessage = string.Format(Properties.Localizable.StrPDO_0_AlreadyAssignedToObject_1_, Pdo.Mapping.Target, pdo.Address);
                                RaiseError(alreadyAssignedMessage, LogMessageType.Error, false);

                                return;
                            }
                        }
                    }
				}
			}
		}

		public ControllerResourceManager ResourceManager { get { return _resourceManager; } }

        public string TypeName { get { return _typeName; } }

        public Pdo Pdo { get { return _pdo; } set { _pdo = value; } }
        /// <summary>
        /// Unsubscribes from the old slave and its device before subscribing to the new one, so a
        /// mapping moved between slaves stops reacting to the old one; assigning the same slave
        /// does nothing. A non-null slave must have a non-null Device.
        /// </summary>
        public Slave Slave
        {
            get { return _slave; }
            set
            {
                if (_slave != value)
                {
                    if(_slave != null)
                    {
                        _slave.Device.PropertyChanged -= OnDevicePropertyChanged;
                        _slave.PropertyChanged -= OnDevicePropertyChanged;
                    }

                    _slave = value;

                    if(_slave != null)
                    {
                        _slave.Device.PropertyChanged += OnDevicePropertyChanged;
                        _slave.PropertyChanged += OnDevicePropertyChanged;
                    }
                }
            }
        }
        public string CoeAddress { get { return _coe_address; } }
        /// <summary>
        /// A real change revalidates at once, so a duplicate target is flagged as soon as it is
        /// chosen; assigning an equal value raises nothing.
        /// </summary>
        public string Target 
        { 
            get 
            { 
                return _target; 
            } 
            set 
            {
                if (_target != value)
                {
                    _target = value;
                    NotifyPropertyChanged("Target");
                    NotifyPropertyChanged("DisplayValue");
                    NotifyPropertyChanged("NeedsIndex");
                    Validate();
                }
            }
        }
        public virtual string DisplayValue { get { return Target; } }

        /// <summary>
        /// Keywords whose table mask holds every bit of this mapping's mask; for example, a mask of
        /// Vr|Rx|NeedIndex yields the six TARGET_VR_* names.
        /// </summary>
        public IEnumerable<string> Targets
        {
            get
            {
                return ProcessVariableMappingFactory.ListTargets(_mask);
            }
        }
        /// <summary>
        /// Changing Index raises a notice but does not rerun Validate; only a Target change does.
        /// </summary>
        public int Index
		{
            get
			{
                return _index;
			}
            set
			{
				if (_index != value)
				{
					_index = value;
					NotifyPropertyChanged("Index");
				}
			}
        }
        public ProcessVariableMappingFactory.Mask Mask { get { return _mask; } }

        /// <summary>
        /// Both flags test for the full bit, so they follow the mask given at construction and
        /// never change afterwards.
        /// </summary>
        public bool NeedsIndex { get { return ((_mask & ProcessVariableMappingFactory.Mask.NeedIndex) == ProcessVariableMappingFactory.Mask.NeedIndex); } }
        public bool IsRxMapping { get { return (_mask & ProcessVariableMappingFactory.Mask.Rx) == ProcessVariableMappingFactory.Mask.Rx; } }
    }
}
