#region usings

using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml;

using Jalvador.HMI.Support;

#endregion

namespace Jalvador.HMIClient
{
	/// <summary>
	/// The client configuration file (.tgi): XML with the root element JalvadorEngineConfig and one
	/// child element per public field, named as the field (MCAddress, LocalAddress, Gateway, Port,
	/// Locale, ExtraKbdLocales ... as the designer's TGI also writes them). Elements that name no
	/// field are ignored; a missing element keeps the field's default.
	/// </summary>
	public class JalvadorEngineConfig
	{
		public const string RootElementName = "JalvadorEngineConfig";

		public enum TGIStatus
		{
			TGI_OK = 0,
			TGI_NOT_FOUND,
			TGI_UNREADABLE,
			TGI_INVALID,
		}

		/// <summary>
		/// Called by Load for each field read from the file instead of setting the field.
		/// </summary>
		public delegate void ValueChangingHandler(JalvadorEngineConfig cfg, FieldInfo fi, object newValue, object context);

		public static readonly string _DefaultExternalFlashRootDirectory = Path.Combine(Program.DISK_NAME, "External");

		#region Settings (stored)

		// connection: without a configuration, a controller (or simulator) on this machine
		public string MCAddress = "127.0.0.1";
		public string LocalAddress = "127.0.0.1";
		public string Gateway = string.Empty;
		public int Port = 10000;
		/// <summary>Port of this HMI's own TECP server; 0: no server.</summary>
		public int ServerPort = 0;
		/// <summary>Reply timeout in milliseconds.</summary>
		public ulong Timeout = 5000;
		public uint TimeoutMultiplier = 8;
		/// <summary>Seconds between reconnection attempts.</summary>
		public int ReconnectionInterval = 10;

		// asynchronous channel 9 requests
		public bool AR1Process = true;
		public bool AR1Robot = true;
		public bool AR1User = true;
		public bool AR1Compile = true;
		public bool AR1Global = true;

		// display
		public string Locale = "en-US";
		public string ExtraKbdLocales;
		public int ScreenW = 800;
		public int ScreenH = 480;
		public int DisplayInfoMode = 0;
		public bool KioskMode;
		public bool HideMouse;
		public bool TopmostWindow;
		public bool MCAddressFastUI;
		public int RamPercentage = 0;

		// files
		public string TGDDirectory = Path.Combine(Program.DISK_NAME, "TGD");
		public string ExternalFlashRootDirectory = _DefaultExternalFlashRootDirectory;
		public bool USBMounted;
		public string TeachBoxConfigFile;
		public string EcdOptions;

		// timeouts (milliseconds)
		public int ExecActionsTimeout = 5000;
		public int DesignLoadWarningTimeout = 10000;
		public int ConfigLoadWarningTimeout = 10000;

		// casing
		public string CasingUI = string.Empty;
		public bool CasingIOEnable;
		public int CasingIOEmergencyStop = -1;
		public bool CasingIOEmergencyStopActiveLow;
		public int CasingIODemandButton = -1;
		public bool CasingIODemandButtonActiveLow;
		public int CasingIOKeyPosition1 = -1;
		public bool CasingIOKeyPosition1ActiveLow;
		public int CasingIOKeyPosition2 = -1;
		public bool CasingIOKeyPosition2ActiveLow;

		// presets
		public string PresetCfg;
		public string DisabledUI;

		#endregion

		#region State (not stored)

		[NonSerialized]
		public bool DesignDeveloperMode;
		[NonSerialized]
		public TGIStatus Status = TGIStatus.TGI_NOT_FOUND;
		[NonSerialized]
		public string ConfigFilename;
		[NonSerialized]
		public int ConfigFileCRC;
		[NonSerialized]
		public readonly int _DefaultScreenH = 480;

		#endregion

		/// <summary>
		/// The channel 9 event bits (TECPClient.AR1_CHANNEL9_*) the AR1 settings ask for.
		/// </summary>
		public int AR1Mask
		{
			get
			{
				return (AR1Process ? Jalvador.TECP.TECPClient.AR1_CHANNEL9_PROCESS : 0)
					| (AR1Robot ? Jalvador.TECP.TECPClient.AR1_CHANNEL9_ROBOT : 0)
					| (AR1User ? Jalvador.TECP.TECPClient.AR1_CHANNEL9_USER : 0)
					| (AR1Compile ? Jalvador.TECP.TECPClient.AR1_CHANNEL9_COMPILE : 0)
					| (AR1Global ? Jalvador.TECP.TECPClient.AR1_CHANNEL9_GLOBAL : 0);
			}
		}

		static bool IsStored(FieldInfo fi)
		{
			return fi.IsPublic && !fi.IsStatic && !fi.IsInitOnly && !fi.IsLiteral && !fi.IsNotSerialized;
		}

		/// <summary>
		/// Reads the file into this configuration and records its name, CRC and Status.
		/// </summary>
		public TGIStatus Load(string fileName)
		{
			ConfigFilename = fileName;
			Status = Load(fileName, null, null);
			if (Status == TGIStatus.TGI_OK)
			{
				UInt16 crc;
				ConfigFileCRC = Utilities.CalculateFileCrc(fileName, out crc) ? crc : 0;
			}
			return Status;
		}

		/// <summary>
		/// Reads the fields stored in the file. With a handler, each value read goes to the
		/// handler (with the context) and the field is left as it is.
		/// </summary>
		public TGIStatus Load(string fileName, ValueChangingHandler handler, object context)
		{
			if (!File.Exists(fileName))
				return TGIStatus.TGI_NOT_FOUND;

			XmlDocument doc = new XmlDocument();
			try
			{
				doc.Load(fileName);
			}
			catch (Exception ex)
			{
				TelteRix.WriteLine("Cannot read {0}: {1}", fileName, ex.Message);
				return TGIStatus.TGI_UNREADABLE;
			}
			XmlElement root = doc.DocumentElement;
			if (root == null || root.Name != RootElementName)
				return TGIStatus.TGI_UNREADABLE;

			TGIStatus status = TGIStatus.TGI_OK;
			foreach (XmlNode node in root.ChildNodes)
			{
				if (node.NodeType != XmlNodeType.Element)
					continue;
				FieldInfo fi = GetType().GetField(node.Name, BindingFlags.Public | BindingFlags.Instance);
				if (fi == null || !IsStored(fi))
					continue;
				object value;
				try
				{
					value = ParseValue(fi.FieldType, node.InnerText);
				}
				catch (Exception)
				{
					TelteRix.WriteLine("Invalid value '{0}' for {1} in {2}", node.InnerText, node.Name, fileName);
					status = TGIStatus.TGI_INVALID;
					continue;
				}
				if (handler != null)
					handler(this, fi, value, context);
				else
					fi.SetValue(this, value);
			}
			return status;
		}

		static object ParseValue(Type type, string text)
		{
			if (type == typeof(string))
				return text;
			text = text.Trim();
			if (type == typeof(bool))
			{
				int n;
				if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
					return n != 0;
				return bool.Parse(text);
			}
			if (type.IsEnum)
				return Enum.Parse(type, text, true);
			return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}

		static string FormatValue(object value)
		{
			if (value == null)
				return string.Empty;
			if (value is bool)
				return (bool)value ? "true" : "false";
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Writes every stored field to the configuration file (ConfigFilename, or the
		/// program's CONFIG_PATH when none was loaded); null fields are left out.
		/// </summary>
		public void SaveConfigFile()
		{
			if (String.IsNullOrEmpty(ConfigFilename))
				ConfigFilename = Program.CONFIG_PATH;

			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.Encoding = new UTF8Encoding(false);
			using (XmlWriter xml = XmlWriter.Create(ConfigFilename, settings))
			{
				xml.WriteStartDocument();
				xml.WriteStartElement(RootElementName);
				foreach (FieldInfo fi in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
				{
					if (!IsStored(fi))
						continue;
					object value = fi.GetValue(this);
					if (value != null)
						xml.WriteElementString(fi.Name, FormatValue(value));
				}
				xml.WriteEndElement();
				xml.WriteEndDocument();
			}
			Status = TGIStatus.TGI_OK;
			UInt16 crc;
			ConfigFileCRC = Utilities.CalculateFileCrc(ConfigFilename, out crc) ? crc : 0;
		}

		/// <summary>
		/// Replaces the text of an element that the file already has; true when the file was
		/// changed.
		/// </summary>
		public static bool ReplaceExistingValue(string fileName, string elementName, string value)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(fileName);
				XmlElement root = doc.DocumentElement;
				if (root == null || root.Name != RootElementName)
					return false;
				XmlNode node = root[elementName];
				if (node == null || node.InnerText == value)
					return false;
				node.InnerText = value;
				doc.Save(fileName);
				return true;
			}
			catch (Exception ex)
			{
				TelteRix.WriteLine("Cannot update {0} in {1}: {2}", elementName, fileName, ex.Message);
				return false;
			}
		}

		/// <summary>
		/// An IPv4 address in dotted form, e.g. "192.168.0.250".
		/// </summary>
		public static bool ValidateAddress(string address)
		{
			IPAddress ip;
			return !String.IsNullOrEmpty(address)
				&& address.Trim().Split('.').Length == 4
				&& IPAddress.TryParse(address.Trim(), out ip)
				&& ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork;
		}

		public bool ValidateAddress()
		{
			return ValidateAddress(MCAddress);
		}

		/// <summary>
		/// The controller port must be a TCP port; the server port may also be 0 (no server).
		/// </summary>
		public bool ValidatePort()
		{
			return Port > 0 && Port <= 65535 && ServerPort >= 0 && ServerPort <= 65535;
		}

		/// <summary>
		/// The keyboard layouts to load: the UI locale first, then the extra ones; null for all.
		/// </summary>
		public string GetLocaleFilter()
		{
			if (String.IsNullOrEmpty(Locale))
				return String.IsNullOrEmpty(ExtraKbdLocales) ? null : ExtraKbdLocales;
			return String.IsNullOrEmpty(ExtraKbdLocales) ? Locale : Locale + ";" + ExtraKbdLocales;
		}

		/// <summary>
		/// Folder holding the preset configurations (*.preset.tgi): the program's folder.
		/// </summary>
		public static string GetPresetsFolder()
		{
			return Program.DISK_NAME;
		}
	}
}
