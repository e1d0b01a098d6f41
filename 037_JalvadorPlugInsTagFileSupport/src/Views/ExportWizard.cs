/*
 * Collects variable bindings from the open project and starts a three-page wizard for exporting
 * tag files. Run first checks that a project exists and probes the active Ethernet endpoint,
 * warning the user when the probe gives an unexpected value. All three pages share one Context.
 * The Context holds the selectable binding entries, the chosen HMI format and the device name, and
 * writes the format and name back to the plug-in settings as they change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using Jalvador.CommunicationsLibrary;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;
using Jalvador.PlugIns.TagFileSupport.DataModels;
using Jalvador.PlugIns.TagFileSupport.Properties;
using Microsoft.Win32;
using Settings = Jalvador.PlugIns.TagFileSupport.Properties.Settings;

namespace Jalvador.PlugIns.TagFileSupport.Views
{
	public static class ExportWizard
	{
		public static string FileName { get; set; }

		public class CustomerInfo
		{
			public string Name { get; set; }

			public HMITypeEnum Identity { get; set; }

			public string Note { get; set; }
		}

		/// <summary>
		/// Pairs one binding with the display name of the project item it came from.
		/// </summary>
		public class ExportVaribaleBindingInfo
		{
			public VariableBindingInfo VaribaleBinding { get; set; }

			public string DisplayName { get; set; }
		}

		/// <summary>
		/// One instance is shared by every wizard page, so a change made on one page is visible on
		/// the others.
		/// </summary>
		public class Context : NotifyPropertyChangedBase
		{
			#region Entry

			public class Entry : NotifyPropertyChangedBase
			{
				public VariableBindingInfo BindingInfo { get; set; }

				/// <summary>
				/// Entries start selected, so the whole binding list is exported unless the user
				/// clears some of them.
				/// </summary>
				private bool _isSelected = true;
				public bool IsSelected
				{
					get { return _isSelected; }
					set
					{
						if (_isSelected != value)
						{
							_isSelected = value;
							NotifyPropertyChanged("IsSelected");
						}
					}
				}

				private bool _isVisible = true;
				public bool IsVisible
				{
					get { return _isVisible; }
					set
					{
						_isVisible = value;
						NotifyPropertyChanged("IsVisible");
					}
				}

				private string _displayName;
				public string DisplayName
				{
					get { return _displayName; }
					set
					{
						_displayName = value;
						NotifyPropertyChanged("DisplayName");
					}
				}
			}

			#endregion

			#region fields

			private string _fileName;
			private string _deviceName;
			private string _deviceTypeInfo;

			private int _activeValue;

			#endregion

			#region constructor

			/// <summary>
			/// The _entries field initializer runs before this body, so AddRange fills the initial
			/// collection. One Entry is added per binding, in input order.
			/// </summary>
			public Context(IEnumerable<ExportVaribaleBindingInfo> bindings)
			{
				this._entries.AddRange(bindings.Select(binding => new Entry
				{
					BindingInfo = binding.VaribaleBinding,
					DisplayName = binding.DisplayName,
				}));
			}

			#endregion

			#region Properties

			private ObservableCollection<Entry> _entries = new ObservableCollection<Entry>();
			public ObservableCollection<Entry> Selection
			{
				get { return _entries; }
				set
				{
					_entries = value;
					NotifyPropertyChanged("Selection");
				}
			}

			public string FileName
			{
				get { return _fileName; }
				set
				{
					if (_fileName != value)
					{
						_fileName = value;
						NotifyPropertyChanged("FileName");
					}
				}
			}

			private ObservableCollection<CustomerInfo> _formatSource = new ObservableCollection<CustomerInfo>();
			public ObservableCollection<CustomerInfo> FormatSource
			{
				get { return _formatSource; }
				set
				{
					_formatSource = value;
					NotifyPropertyChanged("FormatSource");
				}
			}

			/// <summary>
			/// The starting format is read from the saved settings. Because this is a field
			/// initializer, it does not run the setter, so DeviceName must be set separately.
			/// </summary>
			private HMITypeEnum _formatSelectedIndex = (HMITypeEnum)Settings.Default.FormatSelectedIndex;
			public HMITypeEnum FormatSelectedIndex
			{
				get
				{
					return _formatSelectedIndex;
				}
				set
				{
					if (_formatSelectedIndex != value)
					{
						// The field is assigned before DeviceName is set, so the DeviceName
						// setter's switch sees the new format. It therefore stores the name it
						// just loaded back under that format, and the previous format's name is
						// left untouched. Estun2 and any unlisted value fall through to the Estun
						// name.
						_formatSelectedIndex = value;

						switch (_formatSelectedIndex)
						{
							case HMITypeEnum.Estun:
								DeviceName = Settings.Default.EstunDeviceName;
								break;

							case HMITypeEnum.Weinview:
								DeviceName = Settings.Default.WeinviewDeviceName;
								break;

							case HMITypeEnum.XINJE:
								DeviceName = Settings.Default.XINJEDeviceName;
								break;

							default:
								DeviceName = Settings.Default.EstunDeviceName;
								break;
						}

						// The format choice is saved immediately, so the next run of the wizard
						// starts on the same format.
						Settings.Default.FormatSelectedIndex = (int)value;
						Settings.Default.Save();

						NotifyPropertyChanged("FormatSelectedIndex");
					}
				}
			}

			public IProject Project { get; set; }

			private int _exportType = 3;
			public int ExportType
			{
				get { return _exportType; }
				set
				{
					_exportType = value;
					NotifyPropertyChanged("ExportType");
				}
			}

			public string DeviceName
			{
				get { return _deviceName; }
				set
				{
					// Only Estun and Weinview have a settings key written here. For XINJE and
					// Estun2, the edited name is held only in this context, although Save still
					// runs.
					if (_deviceName != value)
					{
						_deviceName = value;

						switch (FormatSelectedIndex)
						{
							case HMITypeEnum.Estun:
								Settings.Default.EstunDeviceName = value;
								break;

							case HMITypeEnum.Weinview:
								Settings.Default.WeinviewDeviceName = value;
								break;
						}

						Settings.Default.Save();
						NotifyPropertyChanged("DeviceName");
					}
				}
			}

			public string DeviceTypeInfo
			{
				get
				{
					return _deviceTypeInfo;
				}
				set
				{
					_deviceTypeInfo = value;
					NotifyPropertyChanged("DeviceTypeInfo");
				}
			}

			/// <summary>
			/// Holds the endpoint value probed in Run, so the pages can read it.
			/// </summary>
			public int ActiveValue
			{
				get
				{
					return _activeValue;
				}
				set
				{
					_activeValue = value;
					NotifyPropertyChanged("ActiveValue");
				}
			}

			#endregion
		}

		/// <summary>
		/// Returns false without showing the wizard when there is no project or the user cancels
		/// the endpoint warning. Otherwise it returns the dialog's result.
		/// </summary>
		public static bool? Run(IMainWindow parent)
		{
			var bindings = new List<ExportVaribaleBindingInfo>();

			IMainWindow mw;

			mw = MPSingletons.MainWindow;

			IProject project = mw.Project;

			//若当前未创建工程则弹出消息提示框
			if (project == null || !project.IsProject)
			{
				MPMessageBox.Show(MPMessageBox.Outlook.OK, mw.Window, SharedLibrary.Properties.Localizable.StrWarning,
					Localizable.NoSyncStr);

				return false;
			}

			// Only items that implement IVariableBindingInfoService contribute. Bindings whose
			// text contains "DigitalOutputReadout" are dropped. For example, one item offering 3
			// bindings, one of them a readout, adds 2 entries, each tagged with that item's
			// DisplayName.
			foreach (var program in project.Items)
			{
				if (program is IVariableBindingInfoService variable)
				{
					var result = new List<VariableBindingInfo>();

					result.AddRange(variable.GetBindings().Where(x => !x.Binding.Contains("DigitalOutputReadout")));

					result.ForEach(x => bindings.Add(new ExportVaribaleBindingInfo()
					{
						VaribaleBinding = x,
						DisplayName = program.DisplayName
					}));
				}
			}

			int activeValue = 0;
			// The probe runs through CancelableOperation with a 500 argument, and its out value is
			// copied into the captured local. If the operation does not complete, activeValue
			// stays 0.
			CancelableOperation.ExecuteInThread(oc =>
			{
				int value = 0;
				ETHERNET.ExecuteGetEndpointParameter(MPSingletons.CommandQueue, -2, (int)EETHERNET_COMMAND.FIND_FIRST, -3,
					out value, oc);
				activeValue = value;
			}, new SimpleCommunicationsContext(), 500);

			//由于没有提供获取重载端口的方法，所以EActiveEndpoint枚举中的常量值不能正确赋值
			//但实验证明Active的端口的值在3,8间
			if (activeValue < 3 || activeValue > 8)
			{
				if (MPMessageBox.Show(MPMessageBox.Outlook.OK, mw.Window,
						SharedLibrary.Properties.Localizable.StrWarning, Localizable.NoActiveStr,
						Pelrorix.Windows.Controls.TaskDialogButton.OK | Pelrorix.Windows.Controls.TaskDialogButton.Cancel,
						Pelrorix.Windows.Controls.TaskDialogResult.Cancel) !=
					Pelrorix.Windows.Controls.TaskDialogResult.OK)
				{
					return false;
				}
			}

			// Uses the same mapping as the FormatSelectedIndex setter. It is needed because the
			// initial format comes from a field initializer that never runs that setter.
			Func<HMITypeEnum, string> PropertyGetter = selectedIndex =>
			{
				switch ((HMITypeEnum)selectedIndex)
				{
					case HMITypeEnum.Estun:
						return Settings.Default.EstunDeviceName;
					case HMITypeEnum.Weinview:
						return Settings.Default.WeinviewDeviceName;
					case HMITypeEnum.XINJE:
						return Settings.Default.XINJEDeviceName;
					default:
						return Settings.Default.EstunDeviceName;
				}
			};

			// The initializer assigns properties in the order written. DeviceName therefore goes
			// through its setter with the saved format already in place, which writes the name
			// back under that format's key and saves.
			var context = new Context(bindings)
			{
				Project = project,
				FileName = String.Empty,
				ActiveValue = activeValue,
				DeviceName = PropertyGetter((HMITypeEnum)Settings.Default.FormatSelectedIndex),
				FormatSource = new ObservableCollection<CustomerInfo>()
				{
					new CustomerInfo {Name = Localizable.StrEstun, Identity = HMITypeEnum.Estun, Note = Localizable.StrEstunNote},
					new CustomerInfo {Name = Localizable.StrWeinView, Identity = HMITypeEnum.Weinview, Note = Localizable.StrWeinviewNote},
					new CustomerInfo {Name = Localizable.StrXinJe, Identity = HMITypeEnum.XINJE, Note = Localizable.StrXinJeNote},
					new CustomerInfo {Name = Localizable.StrEstun2, Identity = HMITypeEnum.Estun2},
				}
			};

			var wizard = new WizardDialog();
			wizard.Title = Localizable.mhTagFileExport;
			wizard.Height = 460;

			// The pages are shown in the order they are added: setup, then binding selection, then
			// file choice. Each page receives the same wizard and context.
			wizard.AddPage(new PageSetup(wizard, context));
			wizard.AddPage(new PageSelection(wizard, context));
			wizard.AddPage(new PageFile(wizard, context));
			return parent.ShowChildDialog(parent.Window, wizard);
		}
	}
}
