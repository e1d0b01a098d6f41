/*
 * ProfileInfo wraps one EtherCAT profile record (ProfileInfo_t) together with its vendor and
 * product identities. Its constructor builds the fixed display strings once and also builds the
 * PDO and SDO summaries through PDOConfig and SDOConfig. DisplayName joins a header with a
 * per-axis list of PDO group names, ordered by a fixed priority table. AsXml builds a report tree
 * from the same data, and the three transform methods run that tree through an XSLT stylesheet
 * from resources to produce a flow document, HTML or text. When an axis configuration is given,
 * the object listens to it so that AxisName is re-announced whenever the axis index changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Xml.Linq;
using System.Xml.Xsl;
using Jalvador.BaseLib;
using static Jalvador.CommunicationsLibrary.ETHERCAT;
using Jalvador.CommunicationsLibrary.Properties;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Themes;
using static Jalvador.SharedLibrary.ResourceMapExtensions;
using static Jalvador.SharedLibrary.Properties.AxisInfo;
using static Jalvador.SharedLibrary.XSD.axisDataHelper;
using Str = Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable;
using IoStr = Jalvador.SharedLibrary.Properties.Localizable;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.ModuleEtherCAT.DeviceDialog
{
#pragma warning restore CS1591

	/// <summary>
	///  Low level wrapper for ProfileInfo_t
	/// </summary>
	public class ProfileInfo : NotifyPropertyChangedBase
	{
		private string _vendorText;
		private string _productText;
		private string _formatedText;
		private string _axisTypeAsText;
		/// <summary>
		/// Lower numbers sort earlier in FormatPdoString; group names missing from this table get a
		/// computed priority there instead.
		/// </summary>
		private static Dictionary<string, int> PdoGroupPriorities = new Dictionary<string, int>
		{
			{ Resources.StrPdoGroup_Basic, 0 },
			{ Resources.StrPdoGroup_FollowingError, 2 },
			{ Resources.StrPdoGroup_TouchProbe, 3 },
			{ Resources.StrPdoGroup_DriveIO, 4 },
			{ Resources.StrPdoGroup_MeasuredCurrent, 5 },
			{ Resources.StrPdoGroup_Limits, 6 },
			{ Resources.StrPdoGroup_Dv, 7 },
			{ Resources.StrPdoGroup_Vr, 8 },
		};
		private string[] _IOInfoAsText;


		public NameAndId Vendor { get; private set; }
		public NameAndId Product { get; private set; }
		public ProfileInfo_t Info { get; private set; }

		public PDOConfig PDOConfig { get; private set; }

		public SDOConfig SDOConfig { get; private set; }

		public bool IsDriveProfile => Info.IsDriveProfile;

		public string VendorText => _vendorText;
		public string ProductText => _productText;
		public string FormatedText => _formatedText;
		public string AxisTypeAsText => _axisTypeAsText;
		public string[] IOInfoAsText => _IOInfoAsText;

		internal AxisIndexConfig AxisConfig { get; }

		/// <summary>
		/// The atype argument replaces Info.AxisType[0] only when it is positive, so the default of
		/// -1 or a value of 0 falls back to the profile's first axis type. The AxisConfig
		/// subscription is only made when an axis configuration is passed.
		/// </summary>
		internal ProfileInfo(NameAndId vendor, NameAndId product, ProfileInfo_t profile, AxisIndexConfig axisConfig, string[] axesNames, string displayName, int atype = -1)
		{
			_displayName = displayName;

			AxisConfig = axisConfig;
			if (AxisConfig != null)
				AxisConfig.PropertyChanged += OnAxisConfigChanged;

			Vendor = vendor;
			_vendorText = string.Format(Str.StrVendor_0_, NameAndIdToString(Vendor));
			Product = product;
			_productText = string.Format(Str.StrModel_0_, NameAndIdToString(Product));
			Info = profile;
			_axisTypeAsText = ConvertAxisTypeToText(atype > 0 ? (uint)atype : Info.AxisType[0]);
			// Three text choices, checked in order: a negative ProfileNo picks the not-implemented
			// text, then drive profiles and non-drive profiles each get their own text. The same
			// two arguments are passed to every choice.
			_formatedText =
				string.Format(Info.ProfileNo < 0 ? Str.StrNotImplemented_0_ :
				Info.IsDriveProfile ? Str.Str_0_ATYPE_1_ : Str.Str_0_NotADrive,
				Info.ProfileNo, _axisTypeAsText);
			_IOInfoAsText = new string[]
			{
				string.Format(Str.StrNumberOfAxes_0_, profile.IOInfo.NumAxes),
				string.Format(Str.StrDigitalInputs_0_, profile.IOInfo.NumDigIn ),
				string.Format(Str.StrDigitalOutputs_0_, profile.IOInfo.NumDigOut ),
				string.Format(Str.StrAnalogueInputs_0_, profile.IOInfo.NumAnaIn ),
				string.Format(Str.StrAnalogueOutputs_0_, profile.IOInfo.NumAnaOut ),
			};

			// These two objects supply both the per-axis summary in DisplayName and the PDO and
			// SDO sections of AsXml.
			PDOConfig = new PDOConfig(profile.RxPDOEntries, profile.TxPDOEntries);
			SDOConfig = new SDOConfig(profile.CoEEntries);

			_axesNames = axesNames;
		}

		/// <summary>
		/// Only an "Index" change is forwarded, because AxisName is the only property here that
		/// shows the axis index.
		/// </summary>
		private void OnAxisConfigChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Index")
				NotifyPropertyChanged("AxisName");
		}

		/// <summary>
		/// The copy shares the vendor, product, profile record, axis names and display name, but
		/// gets its own axis configuration and axis type. Through the constructor it also
		/// subscribes to the new axis.
		/// </summary>
		internal ProfileInfo Clone(AxisIndexConfig axis, int atype)
		{
			return new ProfileInfo(Vendor, Product, Info, axis, _axesNames, _displayName, atype);
		}

		/// <summary>
		/// Shared placeholder list holding one "no entries" line. PDOConfig uses it for empty PDO
		/// lists, and AsXml uses it when there are no CoE entries.
		/// </summary>
		internal static SubEntryInfo[] _noEntries = new SubEntryInfo[] { new SubEntryInfo(Str.StrNoEntries) };

		private string[] _axesNames;
		private string _displayName;

		/// <summary>
		/// Drive profiles with more than one axis that are not user-defined put the multi-line PDO
		/// summary on a new line after the header. All other profiles keep it on the same line
		/// after a colon. The summary is rebuilt on every read.
		/// </summary>
		public string DisplayName
		{
			get
			{
				if (IsDriveProfile &&
					Info.IOInfo.NumAxes > 1 &&
					!Info.IsUserDefined)
					return string.Format("{0}:\r\n{1}", DisplayNameHeader, FormatPdoString(PdoGroupPriorities));
				else
					return string.Format("{0}: {1}", DisplayNameHeader, FormatPdoString(PdoGroupPriorities));
			}
		}

		/// <summary>
		/// A non-empty display name always wins. Without one, a drive shows its axis type text with
		/// the profile number in parentheses, and any other profile shows only the number.
		/// </summary>
		private string DisplayNameHeader
		{
			get
			{
				if (IsDriveProfile)
				{
					if (!string.IsNullOrEmpty(_displayName))
						return _displayName;
					else
						return string.Format("{0}({1})", AxisTypeAsText, Info.ProfileNo);
				}
				else
				{
					if (!string.IsNullOrEmpty(_displayName))
						return _displayName;
					else
						return Info.ProfileNo.ToString();
				}
			}
		}

		/// <summary>
		/// Without an axis configuration the configuration text is shown. Otherwise the result is
		/// "Axis(n)", or the not-set text when the axis is not configured.
		/// </summary>
		public string AxisName =>
			AxisConfig == null ? Str.StrConfig :
				string.Format("Axis({0})", AxisConfig.IsConfigured ? AxisConfig.Index.ToString() : IoStr.Str_not_set);

		/// <summary>
		/// The id always prints as eight hex digits. For example, an empty name with id 255 gives
		/// "0x000000FF".
		/// </summary>
		public static string NameAndIdToString(NameAndId info)
		{
			if (!string.IsNullOrEmpty(info.Name))
				return string.Format("{0} (0x{1:X8})", info.Name, info.Id);
			else
				return string.Format("0x{0:X8}", info.Id);
		}

		/// <summary>
		/// Maps numeric axis types to short names, taken from the AxisInfo resources whose keys
		/// start with "ATYPE_s_". The uint lookup below converts implicitly to the double key.
		/// </summary>
		private static Dictionary<double, string> _typeShortNames = ResourceMapExtensions.LoadDoubleToStringMap(Jalvador.SharedLibrary.Properties.AxisInfo.ResourceManager, "ATYPE_s_");
		/// <summary>
		/// Types 0 and 65 to 69 return fixed texts. Any other type first tries the resource map and
		/// then the axis data helper's short description, falling back to the unknown text. These
		/// fallbacks append the number, so type 44 ends in " (44)".
		/// </summary>
		private static string ConvertAxisTypeToText(uint axisType)
		{
			switch (axisType)
			{
				case 0: return Str.StrNotADrive0;
				case 65: return Str.StrPosition65;
				case 66: return Str.StrSpeed66;
				case 67: return Str.StrTorque67;
				case 68: return Str.StrOpenSpeed68;
				case 69: return Str.StrEncoderIn69;
				default:
					string result;
					if (_typeShortNames.TryGetValue(axisType, out result))
						return result + " (" + axisType.ToString() + ")";
					else
					{
						var axis = axisDataHelper.GetAxis((int)axisType);
						return (axis != null ? axis.ShortDescription : IoStr.StrUnknown) + " (" + axisType.ToString() + ")";
					}
			}
		}

		/// <summary>
		/// Serialises the AsXml tree through a reader and transforms it with the named stylesheet
		/// from the plug-in's Database resource folder.
		/// </summary>
		private string ApplyXSLT(string fileName)
		{
			using (var x = AsXml().CreateReader())
				return x.TransformUsingXsltFromResource("/ModuleEtherCAT.MPPlugIn;component/Database/" + fileName, null);
		}

		/// <summary>
		/// Reads the controller, the main window title and the big logo image, so all of these must
		/// be available when this is called. The logo is fixed at 0.5 inch high, with its width
		/// scaled by the pixel aspect ratio: a 200 by 100 pixel image gives 1.0 inch wide. The SDO
		/// section holds one sub_section per state transition, or a single "no entries" line when
		/// CoEInfosByState is null.
		/// </summary>
		public XElement AsXml()
		{
			var controller = MPSingletons.Controller;
			var image = ImageHelper.LoadCurrentImageFromResources(IconSet.JalvadorLogoBig) as BitmapImage;
			return new XElement("ethercat_profile_report",
					new XAttribute("title", Str.StrEtherCATProfileDatabaseReport),
					new XElement("header",
						new XElement("motion_perfect",
							new XAttribute("title", MPSingletons.MainWindow.AppTitle),
							new XElement("logo",
								new XAttribute("image_as_png_base64", image.ImageAsBase64()),

								//Some %$£"$£ in XAML misinterprets width and height as an indication that the image is small, and hence
								//render at 96 or even 72 DPI.
								new XAttribute("width", image.PixelWidth),
								new XAttribute("height", image.PixelHeight),
								new XAttribute("widthInch", 0.5 * image.PixelWidth / image.PixelHeight),
								new XAttribute("heightInch", 0.5)
							)
						),
						new XElement("controller",
							new XAttribute("type", controller.ProductName),
							new XAttribute("firmware", controller.FullVersionString),
							new XAttribute("serial_no", controller.SerialNumber),
							new XAttribute("text_to_display", MotionPerfectReportDocumentPaginatorWrapper.GetControllerInfoString(controller))
						),
						new XElement("vendor",
							new XAttribute("name", Vendor.Name),
							new XAttribute("id", Vendor.Id),
							new XAttribute("text_to_display", _vendorText)
						),
						new XElement("product",
							new XAttribute("name", Product.Name),
							new XAttribute("id", Product.Id),
							new XAttribute("text_to_display", _productText)
						)
					),
					new XElement("profile",
							new XAttribute("no", Info.ProfileNo),
							new XAttribute("atype", Info.AxisType[0]),
							new XAttribute("text_to_display", string.Format(Str.StrControlMode_0_ProfileNo_1_, AxisTypeAsText, Info.ProfileNo)),
							new XElement("section",
								new XAttribute("name", Str.StrPDOConfig),
								new XElement("sub_section",
									new XAttribute("name", Str.StrRxPDO),
									new XElement("entries",
										from pdo in PDOConfig.RxPDOInfos
										select new XElement("entry", pdo.FormatedText))
								),
								new XElement("sub_section",
									new XAttribute("name", Str.StrTxPDO),
									new XElement("entries",
										from pdo in PDOConfig.TxPDOInfos
										select new XElement("entry", pdo.FormatedText))
								)
							),
							new XElement("section",
								new XAttribute("name", Str.StrSDOConfig),
								SDOConfig.CoEInfosByState != null ?
								from sdoGroup in SDOConfig.CoEInfosByState
								select new XElement("sub_section",
									new XAttribute("name", string.Format(Str.StrCoEWrittenOn_0_, sdoGroup.Item1)),
									new XElement("entries",
										from entry in sdoGroup.Item2
										select new XElement("entry", entry.FormatedText))) :
								new XElement[] { new XElement("entries",
									from entry in _noEntries
									select new XElement("entry", entry.FormatedText)) }
							),
							new XElement("section",
								new XAttribute("name", Str.StrIOConfig),
								new XElement("entries",
									from ioLine in IOInfoAsText
									select new XElement("entry", ioLine))
							)
						)
				);
		}

		/// <summary>
		/// The stylesheet output is parsed as XAML, and the cast throws if the root element is not
		/// a FlowDocument.
		/// </summary>
		public FlowDocument TransformToFlowDocument()
		{
			return (FlowDocument)XamlReader.Parse(ApplyXSLT("ProfileInfoToFlowDocument.xslt"));
		}

		public string CreateAsHtml()
		{
			return ApplyXSLT("ProfileInfoToHTML.xslt");
		}

		public string CreateAsText()
		{
			return ApplyXSLT("ProfileInfoToText.xslt");
		}
		/// <summary>
		/// User-defined profiles return fixed text. Otherwise the Rx and then the Tx entries are
		/// grouped by axis offset, and an empty string is returned when no group name was found.
		/// Each axis's names are sorted by priority and joined with "+", and the axis lines are
		/// joined with new lines.
		/// </summary>
		private string FormatPdoString(Dictionary<string, int> group_priority)
		{
			if (Info.IsUserDefined)
				return "Custom Profile";

			// Reduce the list of PDOs to an array of strings.
			// One per axis.
			// Then concatenate the strings.

			var ioInfo = Info.IOInfo;
			var per_axis_descriptions = new Dictionary<int, HashSet<string>>();

			if (PDOConfig != null && PDOConfig.RxPDOEntries != null)
				foreach (var pdo in PDOConfig.RxPDOEntries)
					FillPerAxisDescriptions(pdo, per_axis_descriptions);
			if (PDOConfig != null && PDOConfig.TxPDOEntries != null)
				foreach (var pdo in PDOConfig.TxPDOEntries)
					FillPerAxisDescriptions(pdo, per_axis_descriptions);

			if (!per_axis_descriptions.Any())
				return string.Empty;

			var specificDescription = new List<string>();
			int axisNo = 0;
			// Axis names are picked by how many axes have been handled so far, not by the
			// AxisOffset key. With keys 0 and 2, the second line uses _axesNames[1].
			foreach (var pad in per_axis_descriptions.Keys)
			{
				List<string> group_list = per_axis_descriptions[pad].ToList<string>();
				// Names missing from the table take the number of groups on this axis as their
				// priority. With three groups, an unknown name gets 3 and ties with the touch
				// probe group instead of always sorting last.
				int index = group_list.Count;
				group_list.Sort((a, b) =>
				{
					int pa;
					int pb;
					if (!group_priority.TryGetValue(a, out pa))
						pa = index;
					if (!group_priority.TryGetValue(b, out pb))
						pb = index;
					return pa.CompareTo(pb);
				});

				string description = group_list.Format("+");

				// If there are more than one axis und an axes name
				// list was passed to the constructor, prepend the axis name.
				if (per_axis_descriptions.Count > 1 && _axesNames != null && _axesNames.Length > axisNo)
					description = string.Format("\t{0}:{1}", _axesNames[axisNo], description);

				// The line carries the tab and axis-name prefix only when there is more than one
				// axis and the name array has an entry at this position.
				specificDescription.Add(description);
				axisNo++;
			}

			return specificDescription.Format(Environment.NewLine);
		}

		/// <summary>
		/// A negative AxisOffset counts as axis 0. A non-empty main group name is added. An
		/// empty-string group name skips the entry. A null group name falls back to the type's name
		/// and then to the entry's description, which is added if not empty. The HashSet keeps each
		/// name once per axis, however many entries share it.
		/// </summary>
		private static void FillPerAxisDescriptions(PDOEntry_t pdo, Dictionary<int, HashSet<string>> per_axis_descriptions)
		{
			HashSet<string> group_list = null;
			var aidx = Math.Max(0, pdo.AxisOffset);
			if (!per_axis_descriptions.TryGetValue(aidx, out group_list))
			{
				group_list = new HashSet<string>();
				per_axis_descriptions[aidx] = group_list;
			}

			string add = s_KnownPDOTypes.GetMainGroupName(pdo.Type);
			if (!string.IsNullOrEmpty(add))
			{
				group_list.Add(add);
			}
			else
			{
				if (add == null)
				{
					add = s_KnownPDOTypes.GetName(pdo.Type);
					if (string.IsNullOrEmpty(add))
						add = pdo.Description;
					if (!string.IsNullOrEmpty(add))
						group_list.Add(add);
				}
			}
		}
	}

	/// <summary>
	/// Contract for a complete device profile: its module configurations, device properties, and an
	/// Apply step that takes a device, a controller and a startup-configuration flag.
	/// </summary>
	public interface IDeviceProfile : IDisposable
	{
		string DisplayName { get; }
		bool IsUserDefined { get; }
		IEnumerable<IDeviceModuleProfileConfig> ModuleConfigs { get; }
		IEnumerable<IIntelligentDeviceProperty> DeviceProperties { get; }
		void Apply(IIntelligentDevice device, IController controller, bool createStartupConfig);
	}

	/// <summary>
	/// Per-module view of a profile with the same kind of data ProfileInfo exposes, plus the axis
	/// offset the module occupies.
	/// </summary>
	public interface IDeviceModuleProfileConfig : IDisposable
	{
		string DisplayName { get; }
		int AxisType { get; }
		string AxisTypeText { get; }
		int AxisOffset { get; }

		bool IsDriveProfile { get; }

		int ProfileNo { get; }
		PDOConfig PDOConfig { get; }
		SDOConfig SDOConfig { get; }

		string[] IOInfoAsText { get; }
	}

	/// <summary>
	/// Keeps the raw Rx and Tx entry lists alongside their one-line display forms.
	/// </summary>
	public class PDOConfig
	{
		public IEnumerable<PDOEntry_t> RxPDOEntries { get; private set; }
		public IEnumerable<PDOEntry_t> TxPDOEntries { get; private set; }

		public IEnumerable<SubEntryInfo> RxPDOInfos { get; private set; }
		public IEnumerable<SubEntryInfo> TxPDOInfos { get; private set; }

		/// <summary>
		/// A null or empty input returns the shared placeholder, so the Infos lists are never
		/// empty.
		/// </summary>
		static SubEntryInfo[] GetSubInfos<T>(IEnumerable<T> entries, Func<T, SubEntryInfo> creator)
		{
			return entries == null || !entries.Any() ? ProfileInfo._noEntries :
				entries.Select(entry => creator(entry)).ToArray();
		}

		public PDOConfig(IEnumerable<PDOEntry_t> RxPDOs, IEnumerable<PDOEntry_t> TxPDOs)
		{
			RxPDOEntries = RxPDOs;
			TxPDOEntries = TxPDOs;

			RxPDOInfos = GetSubInfos(RxPDOs, pdo => new SubEntryInfoPDO(pdo));
			TxPDOInfos = GetSubInfos(TxPDOs, pdo => new SubEntryInfoPDO(pdo));
		}
	}

	/// <summary>
	/// CoE entries are grouped by their state value and ordered by it, and each key becomes
	/// transition text. The property stays null when there are no entries, and AsXml checks for
	/// that.
	/// </summary>
	public class SDOConfig
	{
		public IEnumerable<Tuple<string, SubEntryInfoCoE[]>> CoEInfosByState { get; private set; }

		public SDOConfig(IEnumerable<CoEEntry_t> CoEs)
		{
			CoEInfosByState = CoEs == null || !CoEs.Any() ? null :
				CoEs.Select(coe => new { coe, CoEEntry = new SubEntryInfoCoE(coe) })
					.GroupBy(a => a.coe.State, a => a.CoEEntry)
					.OrderBy(g => g.Key)
					.Select(g => Tuple.Create(EtherCATStateConverter.StateTransitionToString(g.Key), g.ToArray()))
					.ToArray();
		}
	}

	/// <summary>
	/// Holds one finished display line, fixed at construction.
	/// </summary>
	public class SubEntryInfo
	{
		private string _formatedText;

		public string FormatedText
		{
			get { return _formatedText; }
		}

		public SubEntryInfo(string text)
		{
			_formatedText = text;
		}
	}

	public class SubEntryInfoPDO : SubEntryInfo
	{
		public PDOEntry_t Info { get; private set; }

		/// <summary>
		/// Produces "index: description, length " followed by the singular byte text when the
		/// length is 1 and the plural otherwise.
		/// </summary>
		public SubEntryInfoPDO(PDOEntry_t info) :
			base(String.Format("{0}: {1}, {2} ", info.Index, info.Description, info.Length) +
				(info.Length == 1 ? Str.StrByte : Str.StrBytes))
		{
		}
	}

	public class SubEntryInfoCoE : SubEntryInfo
	{
		public CoEEntry_t Info { get; private set; }

		/// <summary>
		/// The index prints as four hex digits, the subindex as two, the length in decimal and the
		/// data in hex sized by its length. Index 0x6060, subindex 0, length 1 and data 8 give
		/// "0x6060:00 (1) = 0x08".
		/// </summary>
		public SubEntryInfoCoE(CoEEntry_t info) :
			base(String.Format("0x{0:X4}:{1:X2} ({2}) = 0x{3}", info.Index, info.SubIndex, info.Length,
				info.Data.ToString(HexFormatFromLength(info.Length))))
		{
		}

		/// <summary>
		/// Lengths 0 and 1 give two digits, 2 gives four, and 3 and 4 give eight. Any other length
		/// prints the fewest hex digits needed.
		/// </summary>
		private static string HexFormatFromLength(uint len)
		{
			switch (len)
			{
				case 0:
				case 1:
					return "X2";
				case 2:
					return "X4";
				case 3:
				case 4:
					return "X8";
				default:
					return "X"; // don't know
			}
		}
	}

}
