/*
 * Shows one serial port's settings from ControllerCommsParameters_Serial and writes or removes
 * that port's SETCOM command in the startup program's "Serial port section". The static
 * constructor registers one string dependency property per Parameter_t value. UpdateUIValues fills
 * these properties with display names for the XAML to bind to. GenerateCode and RemoveCode reparse
 * the current section into a SerialSettingsDump each time, so entries for other ports in the same
 * section are kept.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.StartupProgram;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.StartupProgram.Generators;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.MotionPerfect.StartupProgram
{
	/// <summary>
	//    Interaction logic for StartupProgram_SerialSettingsPanel.xaml
	/// </summary>
	public partial class StartupProgram_SerialSettingsPanel : UserControl, IStartupProgramModifier
	{
		private readonly ControllerCommsParameters_Serial _settings;

		#region IStartupProgramModifier_SerialSettings implementation

		private const string SectionName = "Serial port section";
		/// <summary>
		/// Maps each parameter to its display property, so UpdateUIValues can set every value
		/// through one lookup.
		/// </summary>
		private static readonly Dictionary<InterfaceConfigurationDlg_Serial.Parameter_t, DependencyProperty> s_properties;

		/// <summary>
		/// Each property is registered under its Parameter_t member name, so the XAML binds by
		/// those names. AddOwner lets this panel carry IsModbusApplicable as well.
		/// </summary>
		static StartupProgram_SerialSettingsPanel()
		{
			s_properties = new Dictionary<InterfaceConfigurationDlg_Serial.Parameter_t, DependencyProperty>();
			foreach (InterfaceConfigurationDlg_Serial.Parameter_t cmd in Enum.GetValues(typeof(InterfaceConfigurationDlg_Serial.Parameter_t)))
			{
				s_properties[cmd] = DependencyProperty.Register(Enum.GetName(typeof(InterfaceConfigurationDlg_Serial.Parameter_t), cmd), typeof(String), typeof(StartupProgram_SerialSettingsPanel));
			}
			InterfaceConfigurationDlg_Serial.IsModbusApplicableProperty.AddOwner(typeof(StartupProgram_SerialSettingsPanel));
		}

		private IProgramSectionEditHelper _speh;
		public StartupProgram_SerialSettingsPanel(ControllerCommsParameters_Serial settings, IProgramSectionEditHelper speh)
		{
			_speh = speh;
			SerialSettingsDump dmp = new SerialSettingsDump(_speh.GetSectionContent(SectionName));
			// Existing code counts only when the section holds content for this panel's port, not
			// for any other port.
			HasExistingCode = dmp.HasContentForPort(settings.Current.PortNumber);
			_settings = settings;
			// Values are set before InitializeComponent, so the bindings it creates read them
			// straight away.
			UpdateUIValues();
			this.DataContext = this;
			this.InitializeComponent();
		}

		/// <summary>
		/// Updates values displayed in UI when a new instance of <see cref="ControllerCommsParameters_Serial"/> is set
		/// </summary>
		private void UpdateUIValues()
		{
			// Each setting is an index into the matching name table; the value shown is the name
			// stored there.
			this.SetValue(s_properties[InterfaceConfigurationDlg_Serial.Parameter_t.Speed], InterfaceConfigurationDlg_Serial.BaudrateNames[_settings.Current.Speed]);
			this.SetValue(s_properties[InterfaceConfigurationDlg_Serial.Parameter_t.DataBits], InterfaceConfigurationDlg_Serial.DataBitNames[_settings.Current.DataBits]);
			this.SetValue(s_properties[InterfaceConfigurationDlg_Serial.Parameter_t.Parity], InterfaceConfigurationDlg_Serial.ParityNames[_settings.Current.Parity]);
			this.SetValue(s_properties[InterfaceConfigurationDlg_Serial.Parameter_t.StopBits], InterfaceConfigurationDlg_Serial.StopBitNames[_settings.Current.StopBits]);
			this.SetValue(s_properties[InterfaceConfigurationDlg_Serial.Parameter_t.OperatingMode], InterfaceConfigurationDlg_Serial.PortModeNames[_settings.Current.OperatingMode]);
			this.SetValue(s_properties[InterfaceConfigurationDlg_Serial.Parameter_t.ModbusTarget], InterfaceConfigurationDlg_Serial.ModbusTargetNames[_settings.Current.ModbusTarget]);
			// The timeout has no name table and is shown as its number.
			this.SetValue(s_properties[InterfaceConfigurationDlg_Serial.Parameter_t.Timeout_ms], _settings.Current.Timeout_ms.ToString());
			var serialdef = _settings.Defaults.DefaultParameters.Item as serialParameters_t;
			// When the default line type is RS422, LineType is set to null instead of a name.
			this.SetValue(s_properties[InterfaceConfigurationDlg_Serial.Parameter_t.LineType], serialdef.LineType == serialLine_t.RS422 ? null : InterfaceConfigurationDlg_Serial.LineTypeNames[_settings.Current.LineType]);
			// IsModbusApplicable follows the operating mode, so the Modbus fields depend on that
			// mode.
			this.SetValue(InterfaceConfigurationDlg_Serial.IsModbusApplicableProperty, BoxedBool.Box(InterfaceConfigurationDlg_Serial.IsModbusMode(_settings.Current.OperatingMode)));
		}

		#endregion

		public bool HasExistingCode
		{
			get;
			private set;
		}

		public bool CanGenerateCode => true;

		public void GenerateCode()
		{
			// A new dump is built from the existing section and the new command is loaded into it,
			// so other ports' entries go through to the output.
			string sOut = SETCOM.GenerateSetCommand(_settings.PortNumber, _settings.ToSerialData());
			SerialSettingsDump dmp = new SerialSettingsDump(_speh.GetSectionContent(SectionName));

			dmp.LoadFromProgramCode(new string[] { sOut }, true);
			var list = new List<string>();
			dmp.DumpCalls(list.Add);
			_speh.SetSectionContent(SectionName, list);
		}

		public void RemoveCode()
		{
			// RemoveCode removes only this port's content and deletes the section once nothing is
			// left.
			SerialSettingsDump dmp = new SerialSettingsDump(_speh.GetSectionContent(SectionName));
			dmp.RemoveContentFor(_settings.Current.PortNumber);
			if (!dmp.HasContent)
			{
				_speh.RemoveSection(SectionName);
			}
			else
			{
				var list = new List<string>();
				dmp.DumpCalls(list.Add);
				_speh.SetSectionContent(SectionName, list);
			}

		}

		public Control UIPanel => this;

		public string UITitle => _settings.UIString;
	}
}
