using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using Jalvador.PlugIns.HMIDesigner.Properties;
using Jalvador.SharedLibrary;
using SharedLocalizable = Jalvador.SharedLibrary.Properties.Localizable;

namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
	/// <summary>
	/// The viewmodel for a ModbusConfig
	/// </summary>
	public class ModbusConfigVM : ModbusNamedBaseVM
	{
		#region Private Fields

		ObservableCollectionEx<ModbusTcpServerVM> _tcpServers = new ObservableCollectionEx<ModbusTcpServerVM>();
		ObservableCollectionEx<ModbusTcpClientVM> _tcpClients = new ObservableCollectionEx<ModbusTcpClientVM>();
		ObservableCollectionEx<ModbusSerialMasterVM> _serialMasters = new ObservableCollectionEx<ModbusSerialMasterVM>();
		ObservableCollectionEx<ModbusSerialSlaveVM> _serialSlaves = new ObservableCollectionEx<ModbusSerialSlaveVM>();
		ObservableCollection<ModbusDeviceVM> _devices = new ObservableCollection<ModbusDeviceVM>();
		ObservableCollection<ModbusServerVM> _servers = new ObservableCollection<ModbusServerVM>();
		ObservableCollectionEx<ModbusClientVM> _clients = new ObservableCollectionEx<ModbusClientVM>();
		ObservableCollectionEx<ModbusTimerVM> _timers = new ObservableCollectionEx<ModbusTimerVM>();

		IEditableCollectionView _tcpServersView;
		IEditableCollectionView _tcpClientsView;
		IEditableCollectionView _serialMastersView;
		IEditableCollectionView _serialSlavesView;
		IEditableCollectionView _timersView;

		#endregion

		#region Public Properties

		/// <summary>
		/// The parent model
		/// </summary>
		public HmiModbusModelVM Model { get; private set; }

		/// <summary>
		/// Is this config the currently active config in the model?
		/// </summary>
		public bool IsActive => this == Model?.ActiveConfig;

		/// <summary>
		/// All of the TCP Servers
		/// </summary>
		public ObservableCollectionEx<ModbusTcpServerVM> TcpServers => _tcpServers;

		/// <summary>
		/// A view for the TCP Servers
		/// </summary>
		public IEditableCollectionView TcpServersView
		{
			get
			{
				if (_tcpServersView == null)
				{
					_tcpServersView = CollectionViewSource.GetDefaultView(_tcpServers) as IEditableCollectionView;
					// The placeholder at the end gives the editable view a blank row for adding
					// items. The view is created once, on first access, and reused after that; the
					// other views work the same way.
					_tcpServersView.NewItemPlaceholderPosition = NewItemPlaceholderPosition.AtEnd;
				}
				return _tcpServersView;
			}
		}

		/// <summary>
		/// All of the TCP Clients
		/// </summary>
		public ObservableCollectionEx<ModbusTcpClientVM> TcpClients => _tcpClients;

		/// <summary>
		/// A view for the TCP Clients
		/// </summary>
		public IEditableCollectionView TcpClientsView
		{
			get
			{
				if (_tcpClientsView == null)
				{
					_tcpClientsView = CollectionViewSource.GetDefaultView(_tcpClients) as IEditableCollectionView;
					_tcpClientsView.NewItemPlaceholderPosition = NewItemPlaceholderPosition.AtEnd;
				}
				return _tcpClientsView;
			}
		}

		/// <summary>
		/// All of the serial masters
		/// </summary>
		public ObservableCollectionEx<ModbusSerialMasterVM> SerialMasters => _serialMasters;

		/// <summary>
		/// A view for the serial masters
		/// </summary>
		public IEditableCollectionView SerialMastersView
		{
			get
			{
				if (_serialMastersView == null)
				{
					_serialMastersView = CollectionViewSource.GetDefaultView(_serialMasters) as IEditableCollectionView;
					_serialMastersView.NewItemPlaceholderPosition = NewItemPlaceholderPosition.AtEnd;
				}
				return _serialMastersView;
			}
		}

		/// <summary>
		/// All of the serial slaves
		/// </summary>
		public IEnumerable<ModbusSerialSlaveVM> SerialSlaves => _serialSlaves;

		/// <summary>
		/// A view for the serial slaves
		/// </summary>
		public IEditableCollectionView SerialSlavesView
		{
			get
			{
				if (_serialSlavesView == null)
				{
					_serialSlavesView = CollectionViewSource.GetDefaultView(_serialSlaves) as IEditableCollectionView;
					_serialSlavesView.NewItemPlaceholderPosition = NewItemPlaceholderPosition.AtEnd;
				}
				return _serialSlavesView;
			}
		}

		/// <summary>
		/// All of the devices, including clients and servers
		/// </summary>
		public IEnumerable<ModbusDeviceVM> Devices => _devices;

		/// <summary>
		/// All of the devices that are servers
		/// </summary>
		public IEnumerable<ModbusServerVM> Servers => _servers;

		/// <summary>
		/// All of the devices that are clients
		/// </summary>
		public IEnumerable<ModbusClientVM> Clients => _clients;

		/// <summary>
		/// Names of all of the clients
		/// </summary>
		public IEnumerable<string> ClientNames
		{
			get
			{
				// The first entry is always an empty string, so a timer action can be set to no
				// client; callers that index this list must allow for that offset.
				yield return string.Empty;
				foreach (var cli in _clients)
					yield return cli.Name;
			}
		}

		/// <summary>
		/// All of the timers
		/// </summary>
		public IEnumerable<ModbusTimerVM> Timers => _timers;

		/// <summary>
		/// A view for the timers
		/// </summary>
		public IEditableCollectionView TimersView
		{
			get
			{
				if (_timersView == null)
				{
					_timersView = CollectionViewSource.GetDefaultView(_timers) as IEditableCollectionView;
					_timersView.NewItemPlaceholderPosition = NewItemPlaceholderPosition.AtEnd;
				}
				return _timersView;
			}
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Constructs a ModbusConfigVM for the specified controller - use this before loading new specified configuration
		/// </summary>
		/// <param name="model"></param>
		public ModbusConfigVM(HmiModbusModelVM model) : base()
		{
			Model = model;
			// Hooked in the base constructor that every overload chains to, so clients loaded from
			// a config are tracked the same way.
			_clients.CollectionChanging += OnClients_CollectionChanging;
			// Any add or remove in _clients changes the name list shown to timer actions, so
			// bindings on ClientNames are refreshed.
			_clients.CollectionChanged += (o, e) => NotifyPropertyChanged(nameof(ClientNames));
		}

		/// <summary>
		/// Called when the clients collection is going to change
		/// </summary>
		/// <param name="sender">The clients collection</param>
		/// <param name="args">Collection change information</param>
		private void OnClients_CollectionChanging(object sender, NotifyCollectionChangingEventArgs args)
		{
			// Handle a removal - delete the client references in the timers
			if (args.Action == NotifyCollectionChangingAction.Remove)
			{
				// Notify the deleted items only
				for (int i = 0; i < args.Count; ++i)
				{
					// Runs before the removal takes effect, so the items are still in the
					// collection at StartIndex..StartIndex+Count-1 and their names can still be
					// read. Timer actions that name a removed client are cleared to null.
					var client = _clients[i + args.StartIndex];
					UpdateClientReferences(client.Name, null);
				}
			}
		}

		/// <summary>
		/// Constructs a ModbusConfigVM for the specified controller with the specified name
		/// </summary>
		/// <param name="model"></param>
		/// <param name="name"></param>
		public ModbusConfigVM(HmiModbusModelVM model, string name) : this(model)
		{
			Name = name;
		}

		/// <summary>
		/// Constructs a ModbusConfigVM for the specified controller from the model
		/// </summary>
		/// <param name="model"></param>
		/// <param name="config"></param>
		public ModbusConfigVM(HmiModbusModelVM model, ModbusConfig config) : this(model)
		{
			if (config != null)
			{
				Name = config.Name;

				// Add all of the servers
				if (config.Servers != null && config.Servers.Length > 0)
				{
					// Only TCP servers and serial slaves are recognised; any other server type is
					// dropped without notice. Clients below follow the same rule.
					foreach (var s in config.Servers)
					{
						var tcpServer = s as ModbusTcpServer;
						if (tcpServer != null)
							AddNewTcpServer(null, tcpServer);
						else
						{
							var serialSlave = s as ModbusSerialSlave;
							if (serialSlave != null)
								AddNewSerialSlave(null, serialSlave);
						}
					}
				}

				// Add all of the clients
				if (config.Clients != null && config.Clients.Length > 0)
				{
					foreach (var c in config.Clients)
					{
						var tcpClient = c as ModbusTcpClient;
						if (tcpClient != null)
							AddNewTcpClient(null, tcpClient);
						else
						{
							var serialMaster = c as ModbusSerialMaster;
							if (serialMaster != null)
								AddNewSerialMaster(null, serialMaster);
						}
					}
				}

				// Add the timers
				if (config.Timers != null && config.Timers.Length > 0)
				{
					foreach (var t in config.Timers)
					{
						// Timers are loaded after the clients, so the client names they refer to
						// already exist when each action is read in.
						var timerVM = new ModbusTimerVM(this);
						timerVM.FromDataModel(t);
						_timers.Add(timerVM);
					}
				}
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Add a new item to the correct collection and perform all necessary steps
		/// </summary>
		/// <param name="fe">The framework element for the inputbox</param>
		/// <param name="itemType">The type of item to add (either 'TcpServer', 'TcpClient', 'RtuMaster', 'RtuSlave', or 'Timer')</param>
		/// <returns>The added item</returns>
		public ModbusNamedBaseVM AddNewItem(FrameworkElement fe, string itemType)
		{
			// Generate and choose a name
			string name;
			switch (itemType)
			{
				case "TcpServer":
					name = GenerateNextName(itemType, Devices);
					name = ChooseName(fe, Devices, name, null,
						Localizable.StrCreateTCPServer, Localizable.StrEnterNewDeviceName);
					if (string.IsNullOrEmpty(name)) return null;
					return AddNewTcpServer(name);
				case "TcpClient":
					name = GenerateNextName(itemType, Devices);
					name = ChooseName(fe, Devices, name, null,
						Localizable.StrCreateTCPClient, Localizable.StrEnterNewDeviceName);
					if (string.IsNullOrEmpty(name)) return null;
					return AddNewTcpClient(name);
				case "RtuMaster":
					name = GenerateNextName(itemType, Devices);
					name = ChooseName(fe, Devices, name, null,
						Localizable.StrCreateRTUMaster, Localizable.StrEnterNewDeviceName);
					if (string.IsNullOrEmpty(name)) return null;
					return AddNewSerialMaster(name);
				case "RtuSlave":
					name = GenerateNextName(itemType, Devices);
					name = ChooseName(fe, Devices, name, null,
						Localizable.StrCreateRTUSlave, Localizable.StrEnterNewDeviceName);
					if (string.IsNullOrEmpty(name)) return null;
					return AddNewSerialSlave(name);
				case "Timer":
					name = GenerateNextName(itemType, _timers);
					name = ChooseName(fe, _timers, name, null,
						Localizable.StrCreateTimer, Localizable.StrEnterNewTimerName);
					// As in the device cases, an empty or cancelled name adds no timer.
					if (string.IsNullOrEmpty(name)) return null;
					return AddNewTimer(name);
			}
			return null;
		}

		/// <summary>
		/// Copy a device to create a new one
		/// </summary>
		/// <param name="fe">The framework element for the inputbox</param>
		/// <param name="original">The device to copy</param>
		/// <returns>The copied device</returns>
		public ModbusDeviceVM CopyDevice(FrameworkElement fe, ModbusDeviceVM original)
		{
			string name;

			var orgTcpServer = original as ModbusTcpServerVM;
			if (orgTcpServer != null)
			{
				// The generated name starts from the original device's name rather than its type,
				// so copies are named after what they came from.
				name = GenerateNextName(original.Name, Devices);
				name = ChooseName(fe, Devices, name, null,
					Localizable.StrCopyTCPServer, Localizable.StrEnterNewDeviceName);
				if (string.IsNullOrEmpty(name)) return null;
				return AddNewTcpServer(name, orgTcpServer.ToDataModel());
			}

			var orgTcpClient = original as ModbusTcpClientVM;
			if (orgTcpClient != null)
			{
				name = GenerateNextName(original.Name, Devices);
				name = ChooseName(fe, Devices, name, null,
					Localizable.StrCreateTCPClient, Localizable.StrEnterNewDeviceName);
				if (string.IsNullOrEmpty(name)) return null;
				return AddNewTcpClient(name, orgTcpClient.ToDataModel());
			}

			var orgSerialMaster = original as ModbusSerialMasterVM;
			if (orgSerialMaster != null)
			{
				name = GenerateNextName(original.Name, Devices);
				name = ChooseName(fe, Devices, name, null,
					Localizable.StrCreateRTUMaster, Localizable.StrEnterNewDeviceName);
				if (string.IsNullOrEmpty(name)) return null;
				return AddNewSerialMaster(name, orgSerialMaster.ToDataModel());
			}

			var orgSerialSlave = original as ModbusSerialSlaveVM;
			if (orgSerialSlave != null)
			{
				name = GenerateNextName(original.Name, Devices);
				name = ChooseName(fe, Devices, name, null,
					Localizable.StrCreateRTUSlave, Localizable.StrEnterNewDeviceName);
				if (string.IsNullOrEmpty(name)) return null;
				return AddNewSerialSlave(name, orgSerialSlave.ToDataModel());
			}
			return null;
		}

		/// <summary>
		/// Copy a timer to create a new one
		/// </summary>
		/// <param name="fe">The framework element for the inputbox</param>
		/// <param name="original">The timer to copy</param>
		/// <returns>The copied timer</returns>
		public ModbusTimerVM CopyTimer(FrameworkElement fe, ModbusTimerVM original)
		{
			var name = GenerateNextName(original.Name, _timers);
			name = ChooseName(fe, _timers, name, null,
				Localizable.StrCreateTimer, Localizable.StrEnterNewTimerName);
			// A cancelled or empty name adds no copy.
			if (string.IsNullOrEmpty(name)) return null;
			return AddNewTimer(name, original.ToDataModel());
		}

		/// <summary>
		/// Rename a device
		/// </summary>
		/// <param name="fe">The framework element for the inputbox</param>
		/// <param name="dev">The device to rename</param>
		public void RenameDevice(FrameworkElement fe, ModbusDeviceVM dev)
		{
			var orgName = dev.Name;
			var newName = ChooseName(fe, _devices, orgName, dev,
				Localizable.StrRenameDevice, Localizable.StrChooseNewDeviceName);
			if (newName != null)
			{
				// The name is set before the timer references are updated, so
				// UpdateClientReferences matches on the old name, as captured above.
				dev.Name = newName;
				if (dev is ModbusClientVM)
				{
					// Timer actions store the client by name, so a rename must be carried into
					// every action or they would point at a name that no longer exists.
					UpdateClientReferences(orgName, newName);
					// A rename does not change the _clients collection, so its CollectionChanged
					// handler does not run and the name list has to be refreshed here.
					NotifyPropertyChanged(nameof(ClientNames));
				}
			}
		}

		/// <summary>
		/// Rename a timer
		/// </summary>
		/// <param name="fe">The framework element for the inputbox</param>
		/// <param name="timer">The timer to rename</param>
		public void RenameTimer(FrameworkElement fe, ModbusTimerVM timer)
		{
			var name = ChooseName(fe, _timers, timer.Name, timer,
				Localizable.StrRenameTimer, Localizable.StrChooseNewTimerName);
			if (name != null)
				timer.Name = name;
		}

		/// <summary>
		/// Remove a device, ask the user to make sure
		/// </summary>
		/// <param name="device">The device to remove</param>
		/// <returns>TRUE if the device was removed</returns>
		public bool RemoveDevice(FrameworkElement fe, ModbusDeviceVM device)
		{
			if (device != null)
			{
				// If it's a client and it's used by one of the timers - ask again
				if (device is ModbusClientVM &&
					IsClientReferenced(device.Name) &&
					MPMessageBox.Show(default(MPMessageBox.Outlook), fe, Localizable.StrRemoveDevice,
						string.Format(Localizable.StrDevice_0_IsReferencedByPeriodicTimers_AreYouSureYouWantToRemoveIt_, device.Name),
						Pelrorix.Windows.Controls.TaskDialogButton.YesNo, Pelrorix.Windows.Controls.TaskDialogResult.No, true) != Pelrorix.Windows.Controls.TaskDialogResult.Yes)
				{
					return false;
				}

				// Does the user really want it?
				if (MPMessageBox.Show(default(MPMessageBox.Outlook), fe, Localizable.StrRemoveDevice,
					string.Format(SharedLocalizable.StrDoYouWantToRemove_0, device.Name),
					Pelrorix.Windows.Controls.TaskDialogButton.YesNo, Pelrorix.Windows.Controls.TaskDialogResult.No, true) != Pelrorix.Windows.Controls.TaskDialogResult.Yes)
				{
					return false;
				}

				// Remove it from the collection
				var hadErrors = false;
				// Read before removal, because once the device is out of _devices it no longer
				// counts toward HasErrors.
				var hasErrors = device.HasErrors;

				var client = device as ModbusTcpClientVM;
				if (client != null)
				{
					// Removing from _clients fires CollectionChanging first, which clears this
					// client's name from every timer action before the client leaves the list.
					_clients.Remove(client);
					_devices.Remove(client);
					// The result reflects only the type-specific collection; removals from
					// _clients, _devices and _servers are not checked. Every device is added to
					// all three lists by the AddNew methods, so these are expected to agree.
					hadErrors = _tcpClients.Remove(client);
				}
				else
				{
					var server = device as ModbusTcpServerVM;
					if (server != null)
					{
						_servers.Remove(server);
						_devices.Remove(server);
						hadErrors = _tcpServers.Remove(server);
					}
					else
					{
						var serialMaster = device as ModbusSerialMasterVM;
						if (serialMaster != null)
						{
							_clients.Remove(serialMaster);
							_devices.Remove(serialMaster);
							hadErrors = _serialMasters.Remove(serialMaster);
						}
						else
						{
							var serialSlave = device as ModbusSerialSlaveVM;
							if (serialSlave != null)
							{
								_servers.Remove(serialSlave);
								_devices.Remove(serialSlave);
								hadErrors = _serialSlaves.Remove(serialSlave);
							}
						}
					}
				}

				// Did we have errors but can't remove them individually?
				if (hadErrors && hasErrors)
					RaiseHasErrorsChanged();

				return hadErrors;
			}
			return false;
		}

		/// <summary>
		/// Remove a timer, ask the user to make sure
		/// </summary>
		/// <param name="timer">The timer to remove</param>
		/// <returns>TRUE if the timer was removed</returns>
		public bool RemoveTimer(FrameworkElement fe, ModbusTimerVM timer)
		{
			if (timer != null)
			{
				// Does the user really want it
				if (MPMessageBox.Show(default(MPMessageBox.Outlook), fe, Localizable.StrRemoveTimer,
					string.Format(SharedLocalizable.StrDoYouWantToRemove_0, timer.Name),
					Pelrorix.Windows.Controls.TaskDialogButton.YesNo, Pelrorix.Windows.Controls.TaskDialogResult.No, true) == Pelrorix.Windows.Controls.TaskDialogResult.Yes)
				{
					// Remove it from the collection
					var hadErrors = timer.HasErrors;
					// HasErrorsChanged is raised only when the timer was actually in the
					// collection and was removed.
					if (_timers.Remove(timer))
					{
						// Did we have errors but can't remove them individually?
						if (hadErrors)
							RaiseHasErrorsChanged();
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Add a new TCP server to the configuration
		/// </summary>
		/// <param name="name">The new name = can be NULL if not needed</param>
		/// <param name="data">The data to create it from = defaults are used if null</param>
		/// <returns></returns>
		public ModbusTcpServerVM AddNewTcpServer(string name, ModbusTcpServer data = null)
		{
			// The flag is true only when there is no data to load, so new items start from
			// defaults and loaded or copied items keep their stored values.
			var server = new ModbusTcpServerVM(this, data == null);
			server.FromDataModel(data);
			// A null or empty name keeps the name that came from the data model; this is how items
			// are loaded from a saved config.
			if (!string.IsNullOrEmpty(name))
				server.Name = name;
			// Every device goes into three lists: its type list, the server or client list, and
			// _devices. RemoveDevice must remove it from the same three lists.
			_tcpServers.Add(server);
			_servers.Add(server);
			_devices.Add(server);
			// A new item may start out invalid, so the overall error state is raised again after
			// each add.
			RaiseHasErrorsChanged();
			return server;
		}

		/// <summary>
		/// Add a new TCP client to the configuration
		/// </summary>
		/// <param name="name">The new name = can be NULL if not needed</param>
		/// <param name="data">The data to create it from = defaults are used if null</param>
		/// <returns></returns>
		public ModbusTcpClientVM AddNewTcpClient(string name, ModbusTcpClient data = null)
		{
			var client = new ModbusTcpClientVM(this, data == null);
			client.FromDataModel(data);
			if (!string.IsNullOrEmpty(name))
				client.Name = name;
			_tcpClients.Add(client);
			// Adding to _clients raises CollectionChanged, which refreshes ClientNames.
			_clients.Add(client);
			_devices.Add(client);
			RaiseHasErrorsChanged();
			return client;
		}

		/// <summary>
		/// Add a new serial master to the configuration
		/// </summary>
		/// <param name="name">The new name = can be NULL if not needed</param>
		/// <param name="data">The data to create it from = defaults are used if null</param>
		/// <returns></returns>
		public ModbusSerialMasterVM AddNewSerialMaster(string name, ModbusSerialMaster data = null)
		{
			var master = new ModbusSerialMasterVM(this, data == null);
			master.FromDataModel(data);
			if (!string.IsNullOrEmpty(name))
				master.Name = name;
			_serialMasters.Add(master);
			_clients.Add(master);
			_devices.Add(master);
			RaiseHasErrorsChanged();
			return master;
		}

		/// <summary>
		/// Add a new serial slave to the configuration
		/// </summary>
		/// <param name="name">The new name = can be NULL if not needed</param>
		/// <param name="data">The data to create it from = defaults are used if null</param>
		/// <returns></returns>
		public ModbusSerialSlaveVM AddNewSerialSlave(string name, ModbusSerialSlave data = null)
		{
			var slave = new ModbusSerialSlaveVM(this, data == null);
			slave.FromDataModel(data);
			if (!string.IsNullOrEmpty(name))
				slave.Name = name;
			_serialSlaves.Add(slave);
			_servers.Add(slave);
			_devices.Add(slave);
			RaiseHasErrorsChanged();
			return slave;
		}

		/// <summary>
		/// Add a new timer to the configuration
		/// </summary>
		/// <param name="name">The new name = can be NULL if not needed</param>
		/// <param name="data">The data to create it from = defaults are used if null</param>
		/// <returns></returns>
		public ModbusTimerVM AddNewTimer(string name, ModbusTimer data = null)
		{
			var timer = new ModbusTimerVM(this);
			timer.FromDataModel(data);
			if (!string.IsNullOrEmpty(name))
				timer.Name = name;
			_timers.Add(timer);
			RaiseHasErrorsChanged();
			return timer;
		}

		/// <summary>
		/// Convert to a data model
		/// </summary>
		/// <returns></returns>
		public ModbusConfig ToDataModel()
		{
			var model = new ModbusConfig();
			model.Name = Name;

			// Save off the servers
			if (_tcpServers.Any() || _serialSlaves.Any())
			{
				var tcpServers = _tcpServers.Count;
				var serialSlaves = _serialSlaves.Count;
				// TCP servers come first and serial slaves after them, so a round trip through the
				// constructor keeps each group in its own order. When both lists are empty Servers
				// stays null rather than becoming an empty array; Clients and Timers do the same.
				// For example, 2 TCP servers and 1 slave give indices 0–1 and 2.
				model.Servers = new ModbusServer[tcpServers + serialSlaves];
				for (int i = 0; i < tcpServers; ++i)
					model.Servers[i] = _tcpServers[i].ToDataModel();
				for (int i = 0; i < serialSlaves; ++i)
					model.Servers[i + tcpServers] = _serialSlaves[i].ToDataModel();
			}

			// Save off the clients
			if (_tcpClients.Any() || _serialMasters.Any())
			{
				var tcpClients = _tcpClients.Count;
				var serialMasters = _serialMasters.Count;
				// TCP clients fill indices 0..tcpClients-1, then serial masters follow from index
				// tcpClients.
				model.Clients = new ModbusClient[tcpClients + serialMasters];
				for (int i = 0; i < tcpClients; ++i)
					model.Clients[i] = _tcpClients[i].ToDataModel();
				for (int i = 0; i < serialMasters; ++i)
					model.Clients[i + tcpClients] = _serialMasters[i].ToDataModel();
			}

			// Save off the timers
			if (_timers.Any())
			{
				model.Timers = new ModbusTimer[_timers.Count];
				for (int i = 0; i < _timers.Count; ++i)
					model.Timers[i] = _timers[i].ToDataModel();
			}
			return model;
		}

		/// <summary>
		/// Raise the notification that the active config has changed
		/// </summary>
		public void RaiseNotifyIsActiveChanged()
		{
			NotifyPropertyChanged(nameof(IsActive));
		}

		/// <summary>
		/// Update the client references in the timers
		/// </summary>
		/// <param name="oldName">The old client's name</param>
		/// <param name="newName">The new client's name, NULL for removal</param>
		public void UpdateClientReferences(string oldName, string newName)
		{
			// Rename the client in all of the timers
			foreach (var timerVM in _timers)
				foreach (var actionVM in timerVM.Actions)
					if (actionVM.ClientName == oldName)
						actionVM.ClientName = newName;
		}

		/// <summary>
		/// Does the specified client reference one of the timers?
		/// </summary>
		/// <param name="name">The client name</param>
		/// <returns>TRUE if it is referenced</returns>
		public bool IsClientReferenced(string name)
		{
			// This test ignores case, but UpdateClientReferences matches names exactly. A
			// reference that differs only in case triggers the warning here but is not cleared on
			// removal.
			return _timers.Any(t => t.Actions.Any(a => string.Equals(a.ClientName, name, StringComparison.OrdinalIgnoreCase)));
		}

		#endregion

		#region INotifyDataErrorInfo

		/// <summary>
		/// Does this have any errors?
		/// </summary>
		public override bool HasErrors
		{
			get
			{
				// A config has errors if it has its own errors or if any device or timer does, so
				// a single invalid child marks the whole config.
				return base.HasErrors ||
				  _devices.Any(d => d.HasErrors) ||
				  _timers.Any(t => t.HasErrors);
			}
		}

		/// <summary>
		/// All of the errors on this node
		/// </summary>
		public override IEnumerable<Inline> AllErrors
		{
			get
			{
				// Return our errors with a line break separating the device or timers sections
				bool lb = false;
				foreach (var err in base.AllErrors)
				{
					lb = true;
					yield return err;
				}

				// Output a line break if we had non-empty device or timer sections
				foreach (var dev in _devices)
				{
					if (dev.HasErrors)
					{
						// A line break is written only between sections, so no blank line appears
						// before the first section or after the last.
						if (lb) yield return new LineBreak();
						lb = true;
						// Each section opens with the item's name in bold on its own line,
						// followed by that item's errors.
						yield return new Bold(new Run(dev.Name));
						yield return new LineBreak();
						foreach (var err in dev.AllErrors)
							yield return err;
					}
				}

				foreach (var timer in _timers)
				{
					if (timer.HasErrors)
					{
						if (lb) yield return new LineBreak();
						lb = true;
						yield return new Bold(new Run(timer.Name));
						yield return new LineBreak();
						foreach (var err in timer.AllErrors)
							yield return err;
					}
				}
			}
		}

		#endregion
	}
}
