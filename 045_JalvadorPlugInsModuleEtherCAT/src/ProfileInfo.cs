/*
 * Turns one EtherCAT profile (vendor, product, profile record) into display data. The constructor
 * precomputes every localized string once and wraps the PDO and CoE entry lists in PDOConfig and
 * SDOConfig. In those wrappers each entry becomes a SubEntryInfo carrying a single formatted
 * string. AsXml assembles a report tree from these cached values plus global controller and window
 * data. The three export methods each rebuild that tree and run it through a different XSLT
 * resource. Empty PDO lists are replaced by the shared _noEntries placeholder, while an empty CoE
 * list becomes null, which AsXml then renders with the same placeholder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;

using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using Localizable = Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    #region ProfileInfo

    /// <summary>
    /// <see cref="ProfileInfo_t"/> with additional data for GUI purposes.
    /// </summary>
    internal class ProfileInfo : NotifyPropertyChangedBase
    {
        #region member fields

        private string _vendorText;
        private string _productText;
        private string _formatedText;
        private string _axisTypeAsText;
        private string[] _IOInfoAsText;

        /// <summary>
        /// One-element placeholder holding the localized "no entries" text. PDOConfig hands out
        /// this same array instance for empty lists, and AsXml uses it when there are no CoE
        /// entries, so it is shared and must not be modified.
        /// </summary>
        internal static SubEntryInfo[] _noEntries = new SubEntryInfo[] { new SubEntryInfo(Localizable.StrNoEntries) };

        /// <summary>
        /// Loaded once for the class from AxisInfo resources whose keys start with the given
        /// prefix. ConvertAxisTypeToText uses it for axis types its switch does not cover; the uint
        /// axis type is widened to double for the lookup.
        /// </summary>
        private static Dictionary<double, string> _typeShortNames = SharedLibrary.ResourceMapExtensions.LoadDoubleToStringMap(SharedLibrary.Properties.AxisInfo.ResourceManager, "ATYPE_s_");
        #endregion

        /// <summary>
        /// Vendor of the profile.
        /// </summary>
        public Jalvador.CommunicationsLibrary.ETHERCAT.NameAndId Vendor { get; private set; }

        /// <summary>
        /// Product of the profile.
        /// </summary>
        public Jalvador.CommunicationsLibrary.ETHERCAT.NameAndId Product { get; private set; }

        /// <summary>
        /// Profile info.
        /// </summary>
        public CommunicationsLibrary.ETHERCAT.ProfileInfo_t Info { get; private set; }

        /// <summary>
        /// List of PDO entries.
        /// </summary>
        public PDOConfig PDOConfig { get; private set; }

        /// <summary>
        /// List of CoE configurations.
        /// </summary>
        public SDOConfig SDOConfig { get; private set; }

        /// <summary>
        /// Gets if this is a drive profile (<see cref="Jalvador.CommunicationsLibrary.ETHERCAT.ProfileInfo_t.AxisType"/> specified.
        /// </summary>
        public bool IsDriveProfile => Info.IsDriveProfile;

        /// <summary>
        /// Gets the vendor text.
        /// </summary>
        public string VendorText => _vendorText;

        /// <summary>
        /// Gets the product text.
        /// </summary>
        public string ProductText => _productText;

        /// <summary>
        /// Gets a formated text of the profile.
        /// </summary>
        public string FormatedText => _formatedText;

        /// <summary>
        /// Gets the axis type as text.
        /// </summary>
        public string AxisTypeAsText => _axisTypeAsText;

        /// <summary>
        /// Gets the IO info formated as text.
        /// </summary>
        public string[] IOInfoAsText => _IOInfoAsText;

        /// <summary>
        /// CTOR.
        /// </summary>
        /// <param name="vendor">Vendor as id and name pair.</param>
        /// <param name="product">Product as id and name pair.</param>
        /// <param name="profile">Profile info.</param>
        public ProfileInfo(CommunicationsLibrary.ETHERCAT.NameAndId vendor, CommunicationsLibrary.ETHERCAT.NameAndId product, CommunicationsLibrary.ETHERCAT.ProfileInfo_t profile)
        {
            Vendor = vendor;
            // The vendor name and hex id from NameAndIdToString are inserted into the localized
            // vendor format; the product text below is built the same way.
            _vendorText = string.Format(Localizable.StrVendor_0_, NameAndIdToString(Vendor));
            Product = product;
            _productText = string.Format(Localizable.StrModel_0_, NameAndIdToString(Product));
            Info = profile;
            // Only the first AxisType value is used. A null or empty AxisType yields 0, which maps
            // to the not-a-drive text.
            _axisTypeAsText = ConvertAxisTypeToText(Info.AxisType?.FirstOrDefault() ?? 0);
            // Picks the format in this order: a negative ProfileNo gives the not-implemented text;
            // otherwise a drive profile gets the number plus axis-type text, and any other profile
            // gets the not-a-drive text. Both arguments are always passed, even if the chosen
            // format uses only one.
            _formatedText = string.Format(Info.ProfileNo < 0 ? Localizable.StrNotImplemented_0_ : (Info.IsDriveProfile ? Localizable.Str_0_ATYPE_1_ : Localizable.Str_0_NotADrive), Info.ProfileNo, _axisTypeAsText);
            // Five lines in a fixed order: axes, digital inputs, digital outputs, analogue inputs,
            // analogue outputs. AsXml emits them in this order as the IO section entries.
            _IOInfoAsText = new string[]
            {
                string.Format(Localizable.StrNumberOfAxes_0_, profile.IOInfo.NumAxes),
                string.Format(Localizable.StrDigitalInputs_0_, profile.IOInfo.NumDigIn),
                string.Format(Localizable.StrDigitalOutputs_0_, profile.IOInfo.NumDigOut),
                string.Format(Localizable.StrAnalogueInputs_0_, profile.IOInfo.NumAnaIn),
                string.Format(Localizable.StrAnalogueOutputs_0_, profile.IOInfo.NumAnaOut)
            };
            // Each PDO and CoE entry is formatted once here, so later exports reuse the stored
            // text instead of reformatting.
            PDOConfig = new PDOConfig(profile.RxPDOEntries, profile.TxPDOEntries);
            SDOConfig = new SDOConfig(profile.CoEEntries);
        }

        private static string NameAndIdToString(CommunicationsLibrary.ETHERCAT.NameAndId info)
        {
            // X8 pads the id to eight uppercase hex digits. For example, an id of 26 gives the
            // name followed by " (0x0000001A)".
            return string.Format("{0} (0x{1:X8})", info.Name, info.Id);
        }

        private static string ConvertAxisTypeToText(uint axisType)
        {
            // Axis types 0 and 65 to 69 have dedicated localized texts. Any other value is looked
            // up first in the resource map and then through axisDataHelper.
            switch (axisType)
            {
            case 0:
                return Localizable.StrNotADrive0;
            case 65:
                return Localizable.StrPosition65;
            case 66:
                return Localizable.StrSpeed66;
            case 67:
                return Localizable.StrTorque67;
            case 68:
                return Localizable.StrOpenSpeed68;
            case 69:
                return Localizable.StrEncoderIn69;
            default:
                string type_str;
                if (_typeShortNames.TryGetValue(axisType, out type_str))
                {
                    // For example, a map hit for type 7 returns its short name followed by " (7)".
                    return type_str + " (" + axisType.ToString() + ")";
                }
                else
                {
                    // Fallback when the resource map has no entry. A null result gives the
                    // localized unknown text, still followed by the number in parentheses, so this
                    // method never returns a bare number.
                    Axes_t.Axis_t type = axisDataHelper.GetAxis((int)axisType);
                    return (type == null ? Localizable.StrUnknown : type.ShortDescription) + " (" + axisType.ToString() + ")";
                }
            }
        }

        private string ApplyXSLT(string fileName)
        {
            // AsXml is rebuilt on every export, so the header shows the controller and window
            // state at export time. The reader is disposed once the transform returns.
            using (var reader = AsXml().CreateReader())
            {
                // The stylesheet is read from the Database folder of the plug-in assembly's
                // resources; each export method supplies only the file name.
                return reader.TransformUsingXsltFromResource("/ModuleEtherCAT.MPPlugIn;component/Database/" + fileName, null);
            }
        }

        /// <summary>
        /// Gets the profile info as a formatted XElement.
        /// </summary>
        /// <returns>Returns the profile info formatted as XML.</returns>
        public System.Xml.Linq.XElement AsXml()
        {
            // The header reads the global controller and main window singletons, so calling AsXml
            // requires both to be set.
            SharedLibrary.IController c = SharedLibrary.MPSingletons.Controller;
            // The logo is embedded in the report as base64 PNG together with its pixel size.
            var icon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/JalvadorSharedLibrary;component/Images/JalvadorLogoBig.png"));
            // Root attributes and the header element. The logo's print height is fixed at 0.5 inch
            // and its width keeps the aspect ratio: a 400×100 pixel image gives 0.5 × 400 / 100 =
            // 2.0 inches.
            object[] header_data = new object[]
            {
                new System.Xml.Linq.XAttribute("title", Localizable.StrEtherCATProfileDatabaseReport),
                new System.Xml.Linq.XElement("header",
                    new System.Xml.Linq.XElement("motion_perfect",
                        new System.Xml.Linq.XAttribute("title", SharedLibrary.MPSingletons.MainWindow.AppTitle),
                        new System.Xml.Linq.XElement("logo",
                            new System.Xml.Linq.XAttribute("image_as_png_base64", icon.ImageAsBase64()),
                            new System.Xml.Linq.XAttribute("width", icon.PixelWidth),
                            new System.Xml.Linq.XAttribute("height", icon.PixelHeight),
                            new System.Xml.Linq.XAttribute("widthInch", 0.5 * icon.PixelWidth / icon.PixelHeight),
                            new System.Xml.Linq.XAttribute("heightInch", 0.5)
                        )
                    ),
                    new System.Xml.Linq.XElement("controller",
                        new System.Xml.Linq.XAttribute("type", c.ProductName),
                        new System.Xml.Linq.XAttribute("firmware", c.OfficialVersion),
                        new System.Xml.Linq.XAttribute("serial_no", c.SerialNumber),
                        new System.Xml.Linq.XAttribute("text_to_display", SharedLibrary.MotionPerfectReportDocumentPaginatorWrapper.GetControllerInfoString(c))
                    ),
                    new System.Xml.Linq.XElement("vendor",
                        new System.Xml.Linq.XAttribute("name", Vendor.Name),
                        new System.Xml.Linq.XAttribute("id", Vendor.Id),
                        new System.Xml.Linq.XAttribute("text_to_display", _vendorText)
                    ),
                    new System.Xml.Linq.XElement("product",
                        new System.Xml.Linq.XAttribute("name", Product.Name),
                        new System.Xml.Linq.XAttribute("id", Product.Id),
                        new System.Xml.Linq.XAttribute("text_to_display", _productText)
                    )
                )
            };

            // The profile element holds the number, the axis-type attributes and a display line,
            // then three sections in order. PDO lists Rx then Tx. SDO uses one placeholder entries
            // element when CoEInfosByState is null, otherwise one sub_section per state group
            // labelled with its transition text. IO comes last.
            object[] profile_data = new object[]
            {
                new System.Xml.Linq.XAttribute("no", Info.ProfileNo),
                new System.Xml.Linq.XAttribute("atype", Info.AxisType),
                new System.Xml.Linq.XAttribute("text_to_display", string.Format(Localizable.StrControlMode_0_ProfileNo_1_, AxisTypeAsText, Info.ProfileNo)),
                new System.Xml.Linq.XElement("section", new System.Xml.Linq.XAttribute("name", Localizable.StrPDOConfig),
                    new System.Xml.Linq.XElement("sub_section", new System.Xml.Linq.XAttribute("name", Localizable.StrRxPDO),
                        new System.Xml.Linq.XElement("entries", PDOConfig.RxPDOInfos.Select(pdo => new System.Xml.Linq.XElement("entry", pdo.FormatedText)))
                    ),
                    new System.Xml.Linq.XElement("sub_section", new System.Xml.Linq.XAttribute("name", Localizable.StrTxPDO),
                        new System.Xml.Linq.XElement("entries", PDOConfig.TxPDOInfos.Select(pdo => new System.Xml.Linq.XElement("entry", pdo.FormatedText)))
                    )
                ),
                new System.Xml.Linq.XElement("section", new System.Xml.Linq.XAttribute("name", Localizable.StrSDOConfig),
                    SDOConfig.CoEInfosByState == null
                    ? new[] { new System.Xml.Linq.XElement("entries", _noEntries.Select(entry => new System.Xml.Linq.XElement("entry", entry.FormatedText))) }
                    : SDOConfig.CoEInfosByState.Select(sdoGroup => new System.Xml.Linq.XElement("sub_section", new System.Xml.Linq.XAttribute("name", string.Format(Localizable.StrCoEWrittenOn_0_, sdoGroup.Item1)),
                            new System.Xml.Linq.XElement("entries", sdoGroup.Item2.Select(entry => new System.Xml.Linq.XElement("entry", entry.FormatedText))))
                            )
                ),
                new System.Xml.Linq.XElement("section", new System.Xml.Linq.XAttribute("name", Localizable.StrIOConfig),
                    new System.Xml.Linq.XElement("entries", IOInfoAsText.Select(ioLine => new System.Xml.Linq.XElement("entry", ioLine)))
                )
        }   ;

            // XElement flattens the object arrays into its content, so the title attribute and
            // header become direct children of the root, followed by the profile element.
            return new System.Xml.Linq.XElement("ethercat_profile_report", header_data, new System.Xml.Linq.XElement("profile", profile_data));
        }


        /// <summary>
        /// Exports this profile to a FlowDocument.
        /// </summary>
        /// <returns>This profile as a FlowDocument.</returns>
        public FlowDocument TransformToFlowDocument()
        {
            // The XSLT output is parsed as XAML; the cast throws if the stylesheet's root element
            // does not produce a FlowDocument.
            return (FlowDocument)System.Windows.Markup.XamlReader.Parse(ApplyXSLT("ProfileInfoToFlowDocument.xslt"));

        }
        /// <summary>
        /// Exports this profile as html.
        /// </summary>
        /// <returns>This profile as html string.</returns>
        public string CreateAsHtml()
        {
            // Same XML source as the FlowDocument export, returned as a raw string.
            return ApplyXSLT("ProfileInfoToHTML.xslt");
        }

        /// <summary>
        /// Exports this profile as text.
        /// </summary>
        /// <returns>This profile as text string.</returns>
        public string CreateAsText()
        {
            // Text variant of the same pipeline.
            return ApplyXSLT("ProfileInfoToText.xslt");
        }
    }
    #endregion

    #region PDOConfig

    /// <summary>
    /// Holds the formatted Rx and Tx PDO entries. Neither list is ever null: empty input becomes
    /// the shared placeholder.
    /// </summary>
    internal class PDOConfig
    {
        /// <summary>
        /// Gets the PDO formated Rx Infos.
        /// </summary>
        public IEnumerable<SubEntryInfo> RxPDOInfos { get; private set; }

        /// <summary>
        /// Gets the PDO formated Tx Infos.
        /// </summary>
        public IEnumerable<SubEntryInfo> TxPDOInfos { get; private set; }

        /// <summary>
        /// A null or empty input returns the shared placeholder array. Otherwise the result is
        /// materialized with ToArray, so the creator runs exactly once per entry rather than on
        /// every enumeration.
        /// </summary>
        private static SubEntryInfo[] GetSubInfos<T>(IEnumerable<T> entries, Func<T, SubEntryInfo> creator)
        {
            if (entries == null || !entries.Any())
            {
                return ProfileInfo._noEntries;
            }
            return entries.Select(entry => creator(entry)).ToArray();
        }

        public PDOConfig(IEnumerable<CommunicationsLibrary.ETHERCAT.PDOEntry_t> RxPDOs, IEnumerable<CommunicationsLibrary.ETHERCAT.PDOEntry_t> TxPDOs)
        {
            // Rx and Tx are formatted the same way; they differ only in which XML sub_section
            // AsXml puts them under.
            RxPDOInfos = GetSubInfos(RxPDOs, pdo => new SubEntryInfoPDO(pdo));
            TxPDOInfos = GetSubInfos(TxPDOs, pdo => new SubEntryInfoPDO(pdo));
        }
    }

    #endregion

    #region SDOConfig

    /// <summary>
    /// Groups CoE entries by the EtherCAT state transition in which they are written.
    /// </summary>
    internal class SDOConfig
    {
        /// <summary>
        /// Gets the CAN over Ethernet parameters.
        /// </summary>
        public IEnumerable<Tuple<string, SubEntryInfoCoE[]>> CoEInfosByState { get; private set; }
        public SDOConfig(IEnumerable<CommunicationsLibrary.ETHERCAT.CoEEntry_t> CoEs)
        {
            // Unlike PDOConfig, an empty or null list is stored as null; AsXml checks for null and
            // substitutes the placeholder itself.
            if (CoEs == null || !CoEs.Any())
            {
                CoEInfosByState = null;
            }
            else
            {
                // Each raw entry is paired with its formatted version and grouped by State. Groups
                // are ordered ascending by state value and labelled with the converted transition
                // text. GroupBy keeps the input order within a group, and ToArray fixes the result
                // so the query is not re-run on each enumeration.
                CoEInfosByState = (from coe in CoEs
                                   select new { coe, CoEEntry = new SubEntryInfoCoE(coe) }
                                  ).GroupBy(a => a.coe.State, a => a.CoEEntry).OrderBy(g => g.Key).Select(g => Tuple.Create(EtherCATStateConverter.StateTransitionToString(g.Key), g.ToArray())).ToArray();
            }
        }
    }

    #endregion

    #region SubEntryInfo

    /// <summary>
    /// Base display item holding one preformatted line; AsXml reads only FormatedText from any
    /// entry type.
    /// </summary>
    internal class SubEntryInfo
    {
        private string _formatedText;
        public string FormatedText => _formatedText;
        public SubEntryInfo(string text)
        {
            _formatedText = text;
        }
    }

    #region SubEntryInfoPDO

    /// <summary>
    /// A PDO formated for displaying.
    /// </summary>
    internal class SubEntryInfoPDO : SubEntryInfo
    {
        /// <summary>
        /// Gets the pdo entry.
        /// </summary>
        public CommunicationsLibrary.ETHERCAT.PDOEntry_t Info { get; private set; }
        /// <summary>
        /// Index and length are printed in decimal, and a length of 1 picks the singular unit word.
        /// For example, index 5 with length 2 gives "5: description, 2 " followed by the plural
        /// bytes text.
        /// </summary>
        public SubEntryInfoPDO(CommunicationsLibrary.ETHERCAT.PDOEntry_t info) : base(
            string.Format("{0}: {1}, {2} ", info.Index, info.Description, info.Length) + (info.Length == 1 ? Localizable.StrByte : Localizable.StrBytes)
        )
        { }
    }

    #endregion

    #region SubEntryInfoCoE

    /// <summary>
    /// A SDO entry formated for display.
    /// </summary>
    internal class SubEntryInfoCoE : SubEntryInfo
    {
        /// <summary>
        /// Gets the SDO info.
        /// </summary>
        public CommunicationsLibrary.ETHERCAT.CoEEntry_t Info { get; private set; }
        /// <summary>
        /// Index and subindex are printed as 4 and 2 hex digits, and the data is padded according
        /// to the byte length. For example, index 0x6060, subindex 0, length 1 and data 8 give
        /// "0x6060:00 (1) = 0x08".
        /// </summary>
        public SubEntryInfoCoE(CommunicationsLibrary.ETHERCAT.CoEEntry_t info) : base(
            string.Format("0x{0:X4}:{1:X2} ({2}) = 0x{3}", info.Index, info.SubIndex, info.Length, info.Data.ToString(HexFormatFromLength(info.Length)))
        )
        { }
        /// <summary>
        /// Two hex digits per byte for lengths up to 4: a length of 1 or less (including 0) gives
        /// X2, 2 gives X4, and 3 or 4 gives X8. Anything longer gets no padding.
        /// </summary>
        private static string HexFormatFromLength(uint len)
        {
            if (len <= 1)
                return "X2";
            if (len <= 2)
                return "X4";
            if (len <= 4)
                return "X8";
            return "X";
        }
    }
    #endregion

    #endregion
}
