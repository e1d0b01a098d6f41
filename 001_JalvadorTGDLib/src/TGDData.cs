/*
 * Top-level page descriptor for a TGD document; it is itself a ComponentDescriptor whose children
 * are the page's components. Save writes a TGD root with version and compatibility attributes,
 * then a form element with page size, colour and binding refresh period, then the components. Load
 * reverses this after Clear has reset size, colour, refresh period and compatibility. Page-level
 * values live in fields and are copied into the descriptor's standard properties by
 * SetStandardPageProperties, which runs after reading when requested and before the form data is
 * written for new enough formats. GetTGDVersion and GetCompatibility read header values without
 * loading the whole file, Resize scales or recentres the components, and the static Replace is the
 * text replacement that the find and replace code in these classes shares.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Xml;
using System.Windows.Forms;
using System.Text.RegularExpressions;

using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.EDPROG;
using Jalvador.TGDLib.Properties;

namespace Jalvador.TGDLib
{
    /// <summary>
    /// This the top level chunk of data that contains the .tgd information
    /// </summary>
    public partial class TGDData : ComponentDescriptor
    {
        /// <summary>
        /// Panels Version number changes from THIS project
        /// </summary>
        public const int VersionMajor = 1;
        /// <summary>
        /// Written as the VerMajor and VerMinor attributes on save. IsFutureFormat compares a
        /// file's version against these two values.
        /// </summary>
        public const int VersionMinor = 1;
        public static readonly Version Compatibility_ValueHolder
            = new Version(1, 28); // Added explicit support for value holders

        // Known compatibility versions.
        public static readonly Version Compatibility_Panels                 = new Version(1, 25, 1, 714);
        /// <summary>
        /// Files whose compatibility is at least this version also carry the page's own descriptor
        /// inside the form element.
        /// </summary>
        public static readonly Version Compatibility_Styling                = new Version(1, 24, 6, 613);
        public static readonly Version Compatibility_BitmapButton           = new Version(1, 24, 4, 594);
        public static readonly Version Compatibility_SeializationUpdate     = new Version(1, 24, 4, 585);
        /// <summary>
        /// Compatibility assigned by Clear. It stays in place when a loaded file has no readable
        /// MinClientVersion.
        /// </summary>
        public static readonly Version Compatibility_Legacy                 = new Version(1, 24, 4, 584);

        // Format Keys:
        private const string _keyFormData           = "form";
        private const string _keyPlatform           = "platform";
        private const string _keyTop                = "top";
        private const string _keyLeft               = "left";
        private const string _keyWidth              = "width";
        private const string _keyHeight             = "height";
        private const string _keyBackColor          = "backcolor";
        private const string _keyBindingRefreshPeriod = "bindingrefreshperiod";

        public const string ConstDescriptorNamePage = "Page";
        /// <summary>
        /// Used after Clear, and whenever a refresh period read from a file is zero or negative.
        /// </summary>
        public const int DefaultPageRefreshTime = 250;
        
        public static readonly Size DefaultSize         = Size.Empty;
        public static readonly Color DefaultBackColor   = Color.FromKnownColor(KnownColor.Control);

        private const   string      _keyTGD                 = "TGD";
        private const   string      _keyVersionMajor        = "VerMajor";
        private const   string      _keyVersionMinor        = "VerMinor";
        /// <summary>
        /// Namespace given to the TGD root element on save.
        /// </summary>
        private const   string      _XSDNamespace           = "belladex:hmi:tgd";

        public const    string      _keyStyles              = "styles";
        private const   string      _keyCompatibility       = "MinClientVersion";
        private const   string      _keyDesignerVersion     = "DesignerVersion";

        public Version      Compatibility            {get; set;}
        public Version      DesignerVersion         { get; set; }

        /// <summary>
        /// A field rather than a property, so Size.Width and Size.Height can be assigned in place
        /// on the stored struct.
        /// </summary>
        public Size         Size                    = DefaultSize;
        public Color        BackColor               {get; set;}
        public int          BindingRefreshPeriod    { get; set; }

        /// <summary>
        /// Top and left are always written as 0. When compatibility is at or above
        /// Compatibility_Styling, the standard properties are refreshed from the fields and the
        /// page descriptor itself is written. For example, Compatibility_Legacy is lower, so only
        /// the plain values are written.
        /// </summary>
        public void WriteFormDataXML(IXmlWriter writer, Version compatibility, HashSet<object> filter = null)
        {
            writer.WriteStartElement(_keyFormData);

            writer.WriteElementString(_keyTop, "0");
            writer.WriteElementString(_keyLeft, "0");

            writer.WriteElementString(_keyWidth, Size.Width.ToString());
            writer.WriteElementString(_keyHeight, Size.Height.ToString());

            writer.WriteElementString(_keyBackColor, Serializers.SerializeColor(BackColor));
            writer.WriteElementString(_keyBindingRefreshPeriod, BindingRefreshPeriod.ToString());
            if (compatibility >= Compatibility_Styling)
            {
                SetStandardPageProperties();
                WriteToXML(writer, compatibility, false, filter);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Width, height, colour and refresh period values that fail to parse throw
        /// ApplicationException naming the element. Platform, top and left are passed over without
        /// effect.
        /// </summary>
        public void ReadFormDataXML(XmlElement element, UknownXmlNodeHandler issueReport, bool addStandardProperties)
        {
            foreach (XmlElement elem in element.ChildNodes.OfType<XmlElement>())
            {
                switch (elem.Name)
                {
                    case _keyWidth:
                        int     w;
                        if (! int.TryParse(elem.InnerText.Trim(), out w))
                            throw new ApplicationException(string.Format(Localizable.StrErrorParsingTGDValue_0_, _keyWidth));
                        Size.Width = w;
                        break;
                    case _keyHeight:
                        int     h;
                        if (! int.TryParse(elem.InnerText.Trim(), out h))
                            throw new ApplicationException(string.Format(Localizable.StrErrorParsingTGDValue_0_, _keyHeight));
                        Size.Height = h;
                        break;
                    case _keyBackColor:
                        Color   c = Color.Black;
                        if (! Serializers.TryParseColor(elem.InnerText, out c))
                            throw new ApplicationException(string.Format(Localizable.StrErrorParsingTGDValue_0_, _keyBackColor));
                        BackColor = c;
                        break;
                    case _keyBindingRefreshPeriod:
                        int r;
                        if (!int.TryParse(elem.InnerText.Trim(), out r))
                            throw new ApplicationException(string.Format(Localizable.StrErrorParsingTGDValue_0_, _keyBindingRefreshPeriod));
                        // Example: a stored period of 0 or -5 becomes 250.
                        if (r <= 0)
                            r = DefaultPageRefreshTime;
                        BindingRefreshPeriod = r;
                        break;
                    // The page's own descriptor, present in newer files, is read through the base
                    // ComponentDescriptor.
                    case _keyComponent:
                        ReadFromXML(elem, issueReport);
                        break;
                    case _keyPlatform:
                        break;
                    case _keyTop:
                    case _keyLeft:
                        // Do nothing.  These keys are obsolete and are ignored.
                        break;
                    default:
                        if (issueReport != null && elem.NodeType != XmlNodeType.Comment)
                            issueReport(elem, element.Name);
                        break;
                }
            }
            // Runs after all children are read, so the page name, control type and the two
            // properties reflect the form values just read.
            if (addStandardProperties)
                SetStandardPageProperties();
        }

        /// <summary>
        /// Overwrites the descriptor's name and control type, and stores the current BackColor and
        /// BindingRefreshPeriod field values into properties of the same names.
        /// </summary>
        public void SetStandardPageProperties()
        {
            Name = ConstDescriptorNamePage;
            ControlType = "Jalvador.HMIComponents.Editor.HMIEditorControl";
            SetProperty(Properties, "BackColor", "System.Drawing.Color", new SimpleValueHolder(BackColor));
            SetProperty(Properties, "BindingRefreshPeriod", "System.Int32", new SimpleValueHolder(BindingRefreshPeriod));

        }

        [DebuggerDisplay("{Name}")]
        public ComponentDescriptorList Components
        {
            // The page's components are the base descriptor's Children list.
            get { return Children; }
        }

        public TGDData() : this(true)
        {            
        }
        /// <summary>
        /// Lets derived classes build an instance without the standard page properties.
        /// </summary>
        protected TGDData(bool addStandardProperties)
        {
            Clear(addStandardProperties);
        }

        public override void Clear()
        {
            Clear(true);
        }

        /// <summary>
        /// Resets the base data first, then size, colour, refresh period and compatibility. The
        /// standard properties are added only when requested.
        /// </summary>
        public void Clear(bool addStandardProperties)
        {
            base.Clear();
            Size = DefaultSize;
            BackColor = DefaultBackColor;
            BindingRefreshPeriod = DefaultPageRefreshTime;
            Compatibility = Compatibility_Legacy;   // Always reset compatibility if lost.
            if (addStandardProperties)
                SetStandardPageProperties();
        }

        /// <summary>
        /// With a filter that does not contain this page, nothing is written and the file is not
        /// opened. FileMode.Create replaces any existing file. binary selects TGDBinWriter,
        /// otherwise TGDXmlWriter is used. Any failure, including one from the inner Save, is
        /// wrapped in ApplicationException with the localized write-failed prefix.
        /// </summary>
        public virtual void Save(string fileName, bool binary = false, HashSet<object> filter = null)
        {
            if (null != filter && ! filter.Contains(this))
                return;
            try
            {
                using (System.IO.Stream outFile = new System.IO.FileStream(fileName, System.IO.FileMode.Create,
                    System.IO.FileAccess.Write, System.IO.FileShare.None))
                {
                    var writer = binary ? (IXmlWriter) new TGDBinWriter(outFile) : new TGDXmlWriter(outFile);
                    try
                    {
                        writer.WriteStartDocument();
                        Save(writer, filter);
                        writer.WriteEndDocument();
                    }
                    finally
                    {
                        if (writer != null)
                            writer.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException(Localizable.StrTGDWriteFailed + ex.Message, ex);
            }
        }

        /// <summary>
        /// Writes the root with its namespace and version attributes, then the form data, then the
        /// components. DesignerVersion is written only when it is set.
        /// </summary>
        public void Save(IXmlWriter writer, HashSet<object> filter = null)
        {
            if (null != filter && ! filter.Contains(this))
                return;
            try
            {
                // Start with the base class's header
                writer.WriteStartElement(_keyTGD, _XSDNamespace);
                writer.WriteAttributeString(_keyVersionMajor, VersionMajor.ToString());
                writer.WriteAttributeString(_keyVersionMinor, VersionMinor.ToString());
                writer.WriteAttributeString(_keyCompatibility, Compatibility.ToString());
                if (DesignerVersion != null)
                    writer.WriteAttributeString(_keyDesignerVersion, DesignerVersion.ToString());
                WriteFormDataXML(writer, Compatibility, filter);

                // Zeroes the refresh time of every binding on the direct components, which makes
                // Binding.WriteElementsXML leave out the refreshtime element. The change stays on
                // the in-memory bindings after saving.
                OverwriteBindingsRefreshTime(0);

                Components.WriteToXML(writer, Compatibility, filter);
                // Write the closing tag of this control
                writer.WriteEndElement();
            }
            catch (Exception ex)
            {
                throw new ApplicationException(Localizable.StrTGDWriteFailed + ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns the VerMajor and VerMinor attributes of the TGD root. It returns (-1, -1) when
        /// the file cannot be read, the root is not TGD, or either attribute is missing or not a
        /// number. Example: a root with VerMajor 1 and VerMinor 1 gives (1, 1).
        /// </summary>
        public Tuple<int, int> GetTGDVersion(string fileName)
        {
            try
            {
                using (XmlTextReader textreader = new XmlTextReader(fileName))
                {
                    // External resources are not resolved while the header is read.
                    textreader.XmlResolver = null;
                    XmlReaderSettings settings = new XmlReaderSettings();
                    settings.IgnoreWhitespace = true;
                    using (XmlReader reader = XmlReader.Create(textreader, settings))
                    {
                        reader.MoveToContent();
                        if (reader.Name.Equals(_keyTGD) && reader.HasAttributes)
                        {
                            return new Tuple<int, int>(int.Parse(reader.GetAttribute(_keyVersionMajor)),
                                int.Parse(reader.GetAttribute(_keyVersionMinor)));
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return new Tuple<int, int>(-1, -1);
        }
        /// <summary>
        /// Loads the whole document into memory before reading it.
        /// </summary>
        public virtual void Load(string fileName, UknownXmlNodeHandler issueReport)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(fileName);
            Load(xmlDoc.DocumentElement, issueReport);
        }

        public virtual void Load(XmlElement tgdElement, UknownXmlNodeHandler issueReport)
        {
            Load(tgdElement, issueReport, true);
        }

        /// <summary>
        /// Throws when the element is null or not named TGD, before anything is cleared. An
        /// unparsable MinClientVersion or DesignerVersion attribute is ignored and the current
        /// value is kept, which for compatibility is Compatibility_Legacy from Clear.
        /// </summary>
        public void Load(XmlElement tgdElement, UknownXmlNodeHandler issueReport, bool addStandardProperties)
        {
            if (null == tgdElement || tgdElement.Name != _keyTGD)
                throw new ApplicationException(Localizable.StrTGDLoadFailedInvalidFormat);
            Clear(addStandardProperties);
            var compat = tgdElement.GetAttribute(_keyCompatibility);
            if (!string.IsNullOrEmpty(compat))
            {
                Version c;
                if (Version.TryParse(compat, out c))
                    Compatibility = c;
            }
            var designerVersion = tgdElement.GetAttribute(_keyDesignerVersion);
            if (!string.IsNullOrEmpty(designerVersion))
            {
                Version v;
                if (Version.TryParse(designerVersion, out v))
                    DesignerVersion = v;
            }
            // Only form and components children are read. Any other element is reported with the
            // TGD context.
            foreach (XmlElement node in tgdElement.ChildNodes.OfType<XmlElement>())
            {
                switch (node.Name)
                {
                    case _keyFormData:
                        ReadFormDataXML(node, issueReport, addStandardProperties);
                        break;
                    case "components":
                        Components.ReadFromXML(node, issueReport);
                        break;
                    default:
                        if (issueReport != null && node.NodeType != XmlNodeType.Comment)
                            issueReport(node, _keyTGD);
                        break;
                }
            }
        }

        /// <summary>
        /// Set the refresh time of every binding on the components to the given value.
        /// </summary>
        private void OverwriteBindingsRefreshTime(int milliseconds)
        {
            // Visits only the properties of the direct components; their own children are not
            // descended into.
            foreach (ComponentDescriptor component in Components)
            {
                if (null == component.Properties)
                    continue;
                foreach (var prop in component.Properties)
                {
                    if (null == prop.Binding)
                        continue;
                    prop.Binding._refreshTime = milliseconds;
                }
            }
        }

        public void UpdateCompatibility(Version compatibility)
        {
            // Null is rejected, so Save can always write the compatibility attribute.
            if (ReferenceEquals(compatibility, null))
                throw new ArgumentNullException("'compatibility' cannot be null");
            Compatibility = compatibility;
        }

        /// <summary>
        /// Example: with version 1.1, (1, 2) and (2, 0) are future formats, while (1, 1) and (0, 9)
        /// are not.
        /// </summary>
        public static bool IsFutureFormat(int major, int minor)
        {
            if (major > VersionMajor)
                return true;
            if (major == VersionMajor)
                return minor > VersionMinor;
            return false;
        }

        /// <summary>
        /// Reads MinClientVersion from the root while streaming only the start of the file. The
        /// element handler cancels at the first element below the root that is not under
        /// TGD&gt;form, so reading ends once components begins. With no attribute, or an empty one,
        /// the result is the default Version 0.0. A value that does not parse throws.
        /// </summary>
        public static void GetCompatibility(string fullFileName, out Version tgdCompatibility)
        {
            var compatibility = new Version();
            var pathForm = new XMLTraverser.Path(_keyTGD, _keyFormData);
            XMLTraverser.Run(fullFileName,
                // onAttribute
                delegate(XMLTraverser p, string n, string v)
                {
                    // Matches the attribute only while the path ends at the root, ignoring case,
                    // and returns Skip once it is handled.
                    if (p.PathEndsWith(_keyTGD) && string.Compare(n, _keyCompatibility, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        if (!string.IsNullOrEmpty(v)) // Empty version should be not found for validity test.
                        {
                            if (! Version.TryParse(v, out compatibility))
                                throw new ApplicationException(Localizable.StrErrorReadingTGD + _keyCompatibility);
                        }
                        return TGDTraverseCode.Skip;
                    }
                    return TGDTraverseCode.Continue;
                },
                // onElement
                delegate(XMLTraverser p, string n, string v)
                {
                    // Example: the path [TGD, components] has depth 2 and does not start with
                    // TGD>form, so the handler cancels.
                    if (p.Depth > 1 && ! p.PathStartsWith(pathForm))
                        return TGDTraverseCode.Cancel;
                    return TGDTraverseCode.Continue;
                },
                // onValue
                delegate(XMLTraverser p, string n, string v)
                {
                    return TGDTraverseCode.Continue;
                }
            );
            tgdCompatibility = compatibility;
        }

        /// <summary>
        /// Return a property from the specified component; If it does not exist, then
        /// create it from the specified property informatin.
        /// </summary>
        private Property GetOrCreateProperty(ComponentDescriptor c, string propName, TGT propInfo)
        {
            Property prop = c.GetProperty(propName);
            if (prop != null)
                return prop;
            var comp = propInfo.FindComponent(c.ControlType);
            if (comp == null)
                return null;
            var def = comp.GetProperty(propName);
            if (def == null)
                return null;
            prop = new Property { Name = def.Name, PropertyType = def.TypeName, Value = def.DefaultValue.Clone()};
            c.Properties.Add(prop);
            return prop;
        }

        public void Resize(int width, int height, HMIResizeMode mode, TGT propInfo)
        {
            // A null propInfo throws before the size is changed.
            if (propInfo == null)
                throw new NullReferenceException("propInfo");

            // Update the size and calculate the multipliers
            float multiplyX = 1.0f, multiplyY = 1.0f;
            float translateX = 0.0f, translateY = 0.0f;
            // Center shifts the components by half the size change, with the halving done in
            // integer arithmetic before conversion to float. Scale multiplies by the ratio of new
            // size to old size. Example: 800x600 to 1000x600 gives translateX 100 in Center mode
            // and multiplyX 1.25 in Scale mode. Other modes change no positions.
            if (mode == HMIResizeMode.Center)
            {
                translateX = (width - Size.Width) / 2;
                translateY = (height - Size.Height) / 2;
            }
            else if (mode == HMIResizeMode.Scale)
            {
                multiplyX = ((float) width) / Size.Width;
                multiplyY = ((float) height) / Size.Height;
            }
            bool shrink = Size.Width > width || Size.Height > height;
            // The new size is stored before Scale runs.
            Size.Width = width;
            Size.Height = height;

            // Update to new values.
            var update = new DummyControlContext();
            if (multiplyX != 1.0f || multiplyY != 1.0f)
            {
                Scale(multiplyX, multiplyY, propInfo, update);
            }

            // Move any children as needs be
            if (translateX != 0.0f || translateY != 0.0f || shrink)
            {
                // When shrinking without translation the loop still runs and may add missing Left,
                // Top, Width or Height properties, but it moves nothing.
                foreach (ComponentDescriptor child in Children)
                {
                    Property pLeft = GetOrCreateProperty(child, "Left", propInfo);
                    Property pTop = GetOrCreateProperty(child, "Top", propInfo);
                    Property pWidth = GetOrCreateProperty(child, "Width", propInfo);
                    Property pHeight = GetOrCreateProperty(child, "Height", propInfo);
                    if (pLeft == null || pTop == null || pWidth == null || pHeight == null)
                        continue; // Criticial properties missing? Don't move the control!
                    int[] size = { (int)pWidth.Value.ConstructValue(update), (int)pHeight.Value.ConstructValue(update) };
                    // Only the left or top value is shifted; width and height keep their values.
                    if (translateX != 0.0f)
                        pLeft.Value.TransformValue(1.0f, translateX, 1.0f, 0.0f, HMIValueScaing.Horizontal);
                    if (translateY != 0.0f)
                        pTop.Value.TransformValue(1.0f, 0.0f, 1.0f, translateY, HMIValueScaing.Vertical);
                }
            }
        }

        /// <summary>
        /// Replace and Find both defer to ComponentDescriptor.
        /// </summary>
        public bool Replace(SearchPath path, int pathNode, Regex search, string replacement,
            IValidatorContext validator, string originalText, ReplaceHandler handler)
        {
            return base.Replace(path, pathNode, search, replacement, validator, originalText, handler);
        }

        public int Find(Regex search, SearchPath path, IValidatorContext validator,
            List<FindReplaceResult> results, MatchHandler handler, bool deep)
        {
            int m = 0;

            m += base.Find(search, path, validator, results, handler, deep);
            return m;
        }

        /// <summary>
        /// Walk a component the hard way :)
        /// </summary>
        public static bool WalkControls(ComponentDescriptor parent, WalkControlHandler handler)
        {
            // Depth-first, pre-order walk: each child is handed to handler before its own
            // children. A false from handler anywhere stops the walk and gives false.
            foreach (var c in parent.Children)
            {
                if (! handler(c))
                    return false;
                if (! WalkControls(c, handler))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Visits the page itself first, then every descendant.
        /// </summary>
        public bool WalkControls(WalkControlHandler handler)
        {
            if (!handler(this))
                return false;
            return WalkControls(this, handler);
        }

        /// <summary>
        /// A supplied handler decides the whole replacement. Without one, text must still equal
        /// originalText ordinally; otherwise null signals that the value has changed since it was
        /// found, and nothing is replaced. The callers in these classes treat null as no change.
        /// Example: text ab, original ab, search b and replacement c give ac.
        /// </summary>
        public static string Replace(string text, Regex search, string replacement, string originalText, object type,
            ReplaceHandler handler)
        {
            if (null != handler)
            {
                return handler(text, search, replacement, originalText, type);
            }
            if (string.CompareOrdinal(text, originalText) != 0)
                return null;
            return search.Replace(text, replacement);
        }

        /// <summary>
        /// Called with an unexpected node and the name of the element being read. The callers in
        /// these classes ignore its return value.
        /// </summary>
        public delegate bool UknownXmlNodeHandler(XmlNode node, string context);

        /// <summary>
        /// Returning false stops WalkControls.
        /// </summary>
        public delegate bool WalkControlHandler(ComponentDescriptor c);
    }
}
