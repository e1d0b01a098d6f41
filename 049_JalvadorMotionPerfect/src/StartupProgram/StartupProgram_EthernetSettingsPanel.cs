/*
 * Lets the user pick Ethernet settings to save in the startup program's "Ethernet port section",
 * then writes the controller's current values for them into that section. The constructor parses
 * any existing section into an EthernetSettingsDump and shows its calls as one semicolon-delimited
 * string in EthernetExportList. Check boxes add or remove text in that string. GenerateCode splits
 * the string back into calls and reads each value from the controller on a worker thread. It then
 * writes the section, with optional IP_PROTOCOL_CTRL guard lines and a matching configuration
 * change, or removes the section if no valid calls remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.StartupProgram;
using Jalvador.SharedLibrary.StartupProgram.Generators;

namespace Jalvador.MotionPerfect.StartupProgram
{
	/// <summary>
	//    Interaction logic for StartupProgram_EthernetSettingsPanel.xaml
	/// </summary>
	public partial class StartupProgram_EthernetSettingsPanel : UserControl, IStartupProgramModifier, IHelp
	{
		public string HelpKeyword => "MinoLin/IP_PROTOCOL_CTRL";

		#region IStartupProgramModifier_EthernetSettings implementation

		private EthernetSettingsDump _dmp;
		/// <summary>
		/// CallsToString uses this separator to build the displayed list and GenerateCode uses it
		/// to split the list, so the two formats always agree.
		/// </summary>
		private static char[] EthernetCallSeparator = new char[] { ';' };
		private ControllerCommsParameters_Ethernet _parms;
		private IProgramSectionEditHelper _speh;

		public StartupProgram_EthernetSettingsPanel(ControllerCommsParameters_Ethernet parms, IProgramSectionEditHelper speh)
		{
			_speh = speh;
			_parms = parms;
			// _dmp is kept for the panel's lifetime; GenerateCode clears and refills its Calls
			// rather than building a new dump.
			_dmp = new EthernetSettingsDump(speh.GetSectionContent("Ethernet port section"));
			// The string must be set before InitializeComponent and before DataContext bindings
			// attach, so the check boxes start out showing the existing code.
			string sTemp = CallsToString(_dmp.Calls, EthernetCallSeparator[0]);
			this.EthernetExportList = sTemp;
			this.HasExistingCode = _dmp.HasContent;
			this.DataContext = this;
			this.InitializeComponent();
		}

		public void ReadCodeFrom(IProgramSectionEditHelper speh)
		{ }

		public string EthernetExportList
		{
			get { return (string)base.GetValue(EthernetExportListProperty); }
			set { base.SetValue(EthernetExportListProperty, value); }
		}
		/// <summary>
		/// A check box is identified by the ConverterParameter of its IsChecked binding. This
		/// returns null when the sender is not a CheckBox or has no such parameter, and then both
		/// handlers do nothing.
		/// </summary>
		private string EthernetFunctionFromCheckBox(object sender)
		{
			CheckBox cb = sender as CheckBox;
			if (cb != null)
			{
				Binding b = BindingOperations.GetBinding(cb, CheckBox.IsCheckedProperty);
				if (b?.ConverterParameter != null)
				{
					return b.ConverterParameter.ToString();
				}
			}
			return null;
		}
		/// <summary>
		/// Appends the check box's text unchanged, with no separator added, and only when the text
		/// is not already found anywhere in the list (case-insensitive).
		/// </summary>
		private void OnEthernetAddOption(object sender, RoutedEventArgs e)
		{
			string sTo = EthernetFunctionFromCheckBox(sender);
			if (sTo != null)
			{
				String sFrom = base.GetValue(EthernetExportListProperty) as String;
				if (sFrom != null)
				{
					if ((sFrom.IndexOf(sTo, StringComparison.OrdinalIgnoreCase) < 0))
					{
						sFrom += sTo;
						SetValue(EthernetExportListProperty, sFrom);
					}
				}
			}
		}
		/// <summary>
		/// Removes only the first case-insensitive match of the check box's text; the rest of the
		/// list stays as it is.
		/// </summary>
		private void OnEthernetRemoveOption(object sender, RoutedEventArgs e)
		{
			string sTo = EthernetFunctionFromCheckBox(sender);
			if (sTo != null)
			{
				String sFrom = base.GetValue(EthernetExportListProperty) as String;
				if (sFrom != null)
				{
					int nIdx;
					if ((nIdx = sFrom.IndexOf(sTo, StringComparison.OrdinalIgnoreCase)) >= 0)
					{
						sFrom = sFrom.Remove(nIdx, sTo.Length);
						SetValue(EthernetExportListProperty, sFrom);
					}
				}
			}
		}
		private void OnMoreInfoIP_PROTOCOL_CTRL_HyperlinkClick(object sender, RoutedEventArgs e)
		{
			MainWindow.Instance.RunTryCatchBlock(() => HelpRegistry.Instance.LaunchHelp(HelpKeyword));
		}
		public static readonly DependencyProperty EthernetExportListProperty = DependencyProperty.Register("EthernetExportList", typeof(string), typeof(StartupProgram_EthernetSettingsPanel));
		/// <summary>
		/// Defaults to true, so a new panel adds the port guard lines unless the user turns them
		/// off.
		/// </summary>
		public static readonly DependencyProperty GuardEthernetSettingsProperty = DependencyProperty.Register("GuardEthernetSettings", typeof(bool), typeof(StartupProgram_EthernetSettingsPanel), new PropertyMetadata { DefaultValue = BoxedBool.True });
		public bool GuardEthernetSettings
		{
			get { return (bool)GetValue(GuardEthernetSettingsProperty); }
			set { SetValue(GuardEthernetSettingsProperty, BoxedBool.Box(value)); }
		}
		private const string IP_PROTOCOL_CTRL = "IP_PROTOCOL_CTRL";
		#region IStartupProgramModifier_EthernetSettings Members

		public bool CanGenerateCode => true;

		/// <summary>
		/// The calls are rebuilt only from the edited string, so anything removed in the UI is
		/// dropped from the section.
		/// </summary>
		public void GenerateCode()
		{
			_dmp.Calls.Clear();
			string sTemp = this.EthernetExportList;
			if (!string.IsNullOrEmpty(sTemp))
			{
				// RemoveEmptyEntries drops the empty pieces between adjacent separators:
				// ";a,b;;c,d;" splits into "a,b" and "c,d".
				string[] sTemps = sTemp.Split(EthernetCallSeparator, StringSplitOptions.RemoveEmptyEntries);
				foreach (string sCall in sTemps)
				{
					// Each piece is parsed, but only pieces longer than three characters are kept
					// as calls.
					string[] nParams = EthernetSettingsDump.GetParamList(sCall, true);
					if (sCall.Length > 3)
					{
						_dmp.Calls.Add(nParams);
					}
				}
			}
			// Controller reads run on a worker thread; T carries the operation's error, which goes
			// into the exception text when a read fails.
			CancelableOperation.ExecuteInThread(T =>
				{
					CancelableOperation.Progress.LogMessage(StringTable.StrReadingValues);
					// The index advances only when an entry is kept, because RemoveAt shifts the
					// next entry into the current slot.
					for (int io = 0; io < _dmp.Calls.Count;)
					{
						string[] nParams = _dmp.Calls[io];
						if (EthernetSettingsDump.CheckParamListOK(nParams))
						{
							// Function 14 takes its port, timeout and endpoint from positions 1, 3
							// and 4 and is read with ExecuteGetEndpointParameter instead of
							// ExecuteGet.
							if (nParams[2] == "14")
							{   // specific local incoming port
								int nPortNum = -1;
								int nTimeout = -1;
								int nEndpoint = -1;
								if (int.TryParse(nParams[1], out nPortNum) && int.TryParse(nParams[3], out nTimeout) && int.TryParse(nParams[4], out nEndpoint))
								{
									int nIP = 0;
									if (!ETHERNET.ExecuteGetEndpointParameter(MPSingletons.CommandQueue, nPortNum, nTimeout, nEndpoint, out nIP, T))
									{
										throw new ApplicationException(String.Format(StringTable.ErrCommandXFailedErrorY, "ETHERNET", T.Error.ErrorString));
									}
									// CallsToString leaves each call's last element out of the
									// displayed list, and here that slot is filled from the
									// controller's reply.
									nParams[nParams.Length - 1] = nIP.ToString();
								}
							}
							else
							{
								int nPortNum = -1;
								int nFunc = -1;
								if (int.TryParse(nParams[1], out nPortNum) && int.TryParse(nParams[2], out nFunc))
								{
									// The function number from position 2 is cast straight to
									// Function_t, with no range check.
									ETHERNET.Function_t eFunc = (ETHERNET.Function_t)nFunc;
									ETHERNET.Value_t nValue = default(ETHERNET.Value_t);
									string sParam = null;
									if (!ETHERNET.ExecuteGet(MPSingletons.CommandQueue, nPortNum, eFunc, out nValue, out sParam, T))
									{
										throw new ApplicationException(String.Format(StringTable.ErrCommandXFailedErrorY, "ETHERNET", T.Error.ErrorString));
									}
									// The read value becomes a set command and is parsed back, so
									// the stored call takes the dump's layout. If that parse
									// fails, the user's entry is kept unchanged.
									string[] newData = EthernetSettingsDump.GetParamListFromCommand(ETHERNET.GenerateSetCommand(nPortNum, eFunc, false, nValue));
									if (newData != null && EthernetSettingsDump.CheckParamListOK(newData))
									{
										_dmp.Calls[io] = newData;
									}
								}
							}

							++io;
						}
						else
						{
							// Entries that fail CheckParamListOK are dropped, not reported.
							_dmp.Calls.RemoveAt(io);
							// no increment
						}
					}
				}, new SimpleCommunicationsContext()
			);

			// If every entry was rejected or the list was empty, the whole section is removed
			// rather than left empty.
			if (_dmp.HasContent)
			{
				List<string> lsOut = new List<string>();
				_dmp.DumpCalls(lsOut.Add);

				// guard settings by disabling port
				bool bGuardEnabled = this.GuardEthernetSettings;
				// Configuration failures are reported but not rethrown, so the section is still
				// written at the end even when the configuration save fails.
				try
				{
					bool bParamsChanged = false;
					IMCConfigParameterEditor configEditor = MainWindow.Instance.Project.CreateConfigurationContext();
					IMCConfigParameter ipCtrl = configEditor.FindParameter(IP_PROTOCOL_CTRL, null);
					// With guarding on, the section ends with IP_PROTOCOL_CTRL=0 and the
					// configuration is made to hold IP_PROTOCOL_CTRL=12. The configuration is
					// changed only when that entry is missing or has a different value.
					if (bGuardEnabled)
					{
						// store guarding config to startup program
						lsOut.Add("' Enable comm port after the settings were applied");
						lsOut.Add(String.Format("' A Corresponding IP_PROTOCOL_CTRL=12 command should be present in the {0} program", "MC_CONFIG"));
						lsOut.Add(IP_PROTOCOL_CTRL + "=0");

						// guard settings by disabling port
						if (ipCtrl == null || ipCtrl.Value != "12")
						{
							configEditor.AddParameters(IP_PROTOCOL_CTRL + "=12");
							bParamsChanged = true;
						}
					}
					else if (ipCtrl != null)
					{
						// With guarding off, any existing IP_PROTOCOL_CTRL configuration entry is
						// released.
						configEditor.ReleaseParameter(ipCtrl);
						bParamsChanged = true;
					}
					// The configuration is saved only when it was actually changed.
					if (bParamsChanged)
						configEditor.Save();

				}
				catch (Exception ex)
				{
					MPErrorReport.ReportError(MainWindow.Instance, Localizable.StrError, ex);
				}

				_speh.SetSectionContent("Ethernet port section", lsOut);
			}
			else
			{
				_speh.RemoveSection("Ethernet port section");
			}
		}

		public void RemoveCode()
		{
			_speh.RemoveSection("Ethernet port section");
		}

		#endregion

		#region IStartupProgramModifier Members

		public Control UIPanel => this;

		public string UITitle => _parms.UIString;
		public bool HasExistingCode
		{
			get;
			private set;
		}

		/// <summary>
		/// Each call becomes a separator, its elements joined by commas except the last one, and a
		/// closing separator. For example, {"x","y","z"} gives ";x,y;" and no calls give an empty
		/// string.
		/// </summary>
		private static string CallsToString(IEnumerable<string[]> calls, char separator)
		{
			StringBuilder sbRet = new StringBuilder(265);
			foreach (string[] call in calls)
			{
				sbRet.Append(separator);
				for (int i = 0; i < call.Length - 1; ++i)
				{
					if (i > 0)
						sbRet.Append(',');
					sbRet.Append(call[i]);
				}
				sbRet.Append(separator);
			}
			return sbRet.ToString();
		}
		#endregion

		#endregion
	}
}
