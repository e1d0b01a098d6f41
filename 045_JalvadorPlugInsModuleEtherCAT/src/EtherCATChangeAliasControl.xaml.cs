/*
 * A WPF user control that reads an EtherCAT slave's configured station alias from its SII EEPROM
 * and its ESC register, and writes a new alias back to the EEPROM. A private context object,
 * created by Init and bound as DataContext, holds the device, both alias values and an IsOK flag.
 * The control's Loaded handler starts the read, and the Update button starts the write after the
 * user confirms. Both operations run through CancelableOperation.ExecuteInThread on the shared
 * command queue. Errors are logged and shown in message boxes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
	/// <summary>
	/// EtherCATChangeAliasControl.xaml の相互作用ロジック
	/// </summary>
	public partial class EtherCATChangeAliasControl : UserControl
	{
		private class MyContext : NotifyPropertyChangedBase
		{
			public EtherCATDevice Device { get; private set; }
			public ushort ESIValue
			{
				get
				{
					return _ESIValue;
				}
				set
				{
					if (_ESIValue != value)
					{
						_ESIValue = value;
						NotifyPropertyChanged("ESIValue");
					}
				}
			}
			public ushort ESCValue
			{
				get
				{
					return _ESCValue;
				}
				set
				{
					if (_ESCValue != value)
					{
						_ESCValue = value;
						NotifyPropertyChanged("ESCValue");
					}
				}
			}
			/// <summary>
			/// Set true only when a read finishes without cancellation. UpdateValues refuses to
			/// write while it is false.
			/// </summary>
			public bool IsOK
			{
				get
				{
					return _isOK;
				}
				set
				{
					if (_isOK != value)
					{
						_isOK = value;
						NotifyPropertyChanged("IsOK");
					}
				}
			}
			private ushort	_ESIValue;
			private ushort	_ESCValue;
			private bool	_isOK;

			/// <summary>
			/// Caches EEPROM words 0x0000 to 0x0007 from the last read so UpdateValues can
			/// recompute the checksum over them.
			/// </summary>
			private ushort[]	_originalValues = new ushort[8];

			/// <summary>
			/// The alias is EEPROM word 4 and the checksum is word 7. The ESC alias is read from
			/// register 0x0012.
			/// </summary>
			private const int _addrESIAlias = 0x0004;
			private const int _addrESICRC = 0x0007;
			private const int _addrESCAlias = 0x0012;

			public MyContext(EtherCATDevice device)
			{
				if (device == null)
					throw new ArgumentNullException("device");

				Device = device;
			}
			public bool ReadValues()
			{
				try
				{
					// Cleared first so that a failed or cancelled read leaves updating blocked.
					IsOK = false;
					EtherCATDevice device = Device;
					if (device == null)
						return false;

					CancelableOperation.ExecuteInThread((SimpleCommunicationsContext context) =>
					{
						CommandQueue commandQueue = MPSingletons.CommandQueue;
						int slot_ = device.Slot;
						uint node_ = device.Position;
						ushort value = 0;

						// Cancelling ends the loop early. The ESC read still runs, but IsOK then
						// ends up false.
						for (uint addr = 0x0000; addr < 0x0008 && !context.Cancel; ++addr)
						{
							if (!ETHERCAT.ExecuteGetESIValue(commandQueue, slot_, node_, addr, out value, context))
								throw new ApplicationException(context.Error.ErrorString);
							_originalValues[addr] = value;
							// Word 4 is the same word as _addrESIAlias.
							if (addr == 0x0004)
								ESIValue = value;
						}

						if (!ETHERCAT.ExecuteGetESCValue(commandQueue, slot_, node_, _addrESCAlias, out value, context))
							throw new ApplicationException(context.Error.ErrorString);
						ESCValue = value;

						IsOK = !context.Cancel;

					}, new SimpleCommunicationsContext(), 500);
					// True only means no exception reached this method. IsOK tells whether the
					// values were fully read.
					return true;
				}
				catch (Exception x)
				{
					Logger.LogMessage(LogMessageType.Error, x.Message, x);
					return false;
				}
			}
			public bool UpdateValues()
			{
				EtherCATDevice device;

				try
				{
					device = Device;
					if (device == null)
						return false;
					if (!IsOK)	// if initial info haven't yet been obtained from ECSlave, just return with false to forbid updamtig.
						return false;

					CancelableOperation.ExecuteInThread((SimpleCommunicationsContext context) =>
					{
						CommandQueue commandQueue = MPSingletons.CommandQueue;
						int slot_ = device.Slot;
						uint node_ = device.Position;

						// The alias word is written before its checksum word.
						if (!ETHERCAT.ExecuteSetESIValue(commandQueue, slot_, node_, _addrESIAlias, ESIValue, context))
							throw new ApplicationException(context.Error.ErrorString);

						// Works on a copy so the cache keeps the values as read. Only word 4 is
						// replaced with the new alias before the checksum is computed over all
						// eight words.
						ushort[] copied = new ushort[8];
						Array.Copy(_originalValues, copied, 8);
						copied[_addrESIAlias] = ESIValue;

						byte crcValue = ETHERCAT.CalculateSiiChecksum(copied);
						if (!ETHERCAT.ExecuteSetESIValue(commandQueue, slot_, node_, _addrESICRC, crcValue, context))
							throw new ApplicationException(context.Error.ErrorString);

					}, new SimpleCommunicationsContext(), 500);
					return true;
				}
				catch (Exception x)
				{
					Logger.LogMessage(LogMessageType.Error, x.Message, x);
					return false;
				}
			}
		}
		private MyContext	_context;

		public EtherCATChangeAliasControl()
		{
			InitializeComponent();
			Loaded += (o, e) =>
			{
				// If Init was never called, no read happens. A false result shows the
				// fetch-failure message.
				if (_context != null && !_context.ReadValues())
					MPMessageBox.Show(MPMessageBox.Outlook.Critical, Window.GetWindow(this), Localizable.StrFetchingConfiguredStationAlias, Localizable.StrFailedToFetchESIOrESCInfo_);
			};
		}
		internal void Init(EtherCATDevice device)
		{
			// Must run before the control loads, because Loaded reads through this context.
			DataContext = _context = new MyContext(device);
		}

		private void Update_Click(object sender, RoutedEventArgs e)
		{
			// Cancel is the default button. Any result other than the first (CONFIRM) button
			// aborts without writing.
			if (MPMessageBox.Show(MPMessageBox.Outlook.Warning, Window.GetWindow(this), Localizable.StrUpdatingConfiguredStatioAlias,
									Localizable.StrTheNewConfiguredStationAliasWillBeStoredInTheSlave_sEEPROM,
									new string[] { Localizable.StrCONFIRM, SharedLibrary.Properties.Localizable.StrCancel },
									Pelrorix.Windows.Controls.TaskDialogResult.Second)
								!= Pelrorix.Windows.Controls.TaskDialogResult.First)
				return;
			// Fails without device access if no successful read has set IsOK.
			if (_context.UpdateValues())
				MPMessageBox.Show(MPMessageBox.Outlook.Information, Window.GetWindow(this), Localizable.StrUpdatingConfiguredStatioAlias, Localizable.StrConfiguredStationAliasWasSuccessfullyUpdated__);
			else
				MPMessageBox.Show(MPMessageBox.Outlook.Critical, Window.GetWindow(this), Localizable.StrUpdatingConfiguredStatioAlias, Localizable.StrFailedToUpdateConfiguredStationAlias_);
		}
	}
}
