/*
 * Reads a TGM XML file into lists of pages, signed images, libraries, licences and component
 * defaults, then turns the component defaults into property setters. setupTags builds a tree of
 * TGMTag nodes that says which child elements each element may have. Load walks the XML with a
 * stack of those nodes and runs the callback of each accepted element; each callback reads
 * attributes or text from the shared m_reader. Any element not allowed under the current element
 * is skipped together with its subtree. The getters, DefaultPropertySetters, getEmbeddedLicence
 * and CalcContentHash read the collected state afterwards, so they only give meaningful results
 * once Load has run.
 */
using System;
using System.Collections.Generic;

using System.Text;
using System.Xml;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Drawing;
using System.Globalization;
using System.Security.Cryptography;

namespace Jalvador.HMI.Support
{
    /// <summary>
    /// Parser for TGM files. Also contains information which is used by the TGD parser 
    /// </summary>
    class TGM
    {
        /// <summary>
        /// One node of the element grammar. m_name is matched case-insensitively against the
        /// element name, m_possibleTags lists the elements accepted as its children, and m_callback
        /// runs when the element is accepted. If m_possibleTags is null, Load accepts no child of
        /// that element.
        /// </summary>
        public class TGMTag
        {
            public delegate void CallbackDelegate();

            public String m_name;
            public TGMTag[] m_possibleTags;
            public String[] m_possibleAttribs;
            public CallbackDelegate m_callback;


            public TGMTag(String z_name, String[] z_attribs, CallbackDelegate z_callback)
            {
                m_name = z_name;
                m_possibleAttribs = z_attribs;
                m_callback = z_callback;
            }
        }

        /// <summary>
        /// Default property values for one component type, taken from a Component element; the
        /// Property callbacks fill m_props in document order.
        /// </summary>
        public class TGTControl
        {
            public string m_type;
            public string m_assembly;
            public List<TGTProperty> m_props;

            public TGTControl()
            {
                m_props = new List<TGTProperty>();
            }
        }

        /// <summary>
        /// One Property entry. Each field stays null when its element is missing or empty.
        /// </summary>
        public class TGTProperty
        {
            public string m_type;
            public string m_name;
            public string m_defval;
        }

        public TGM()
        {
            // The tag tree is built once and reused by every Load. The Windows Forms assembly is
            // loaded by its full display name so that DefaultPropertySetters can look up control
            // types in it.
            rootTag = setupTags();

            tagStack = new Stack<TGM.TGMTag>();
            m_pageFileList = new List<String>();
            m_imageFileList = new List<string>();
            m_defaults = new List<TGTControl>();
            m_WinFormAsm = Assembly.Load("System.Windows.Forms, Version=2.0.50727.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
        }

        /// <summary>
        /// Loads and parses a TGM file
        /// </summary>
        /// <param name="z_AbsolutePath">The TGM file to load.</param>
        /// <returns></returns>
        public TGD.ErrorCode Load(string z_AbsolutePath)
        {
            // I/O failures return READ_EXCEPTION and malformed XML returns XML_READ_ERROR.
            // Exceptions thrown by tag callbacks, such as FormatException from ImageTagCallback or
            // parse errors from TGMTagCallback, are not caught here and reach the caller; the
            // finally block still closes the reader.
            XmlTextReader xmlRead = null;
            try
            {
                {
                    if (TelteRix.IsLogging(LogFlags.Information))
                    {
                        TelteRix.WriteLine("Reading {0}", z_AbsolutePath);
                    }
                    try
                    {
                        xmlRead = new XmlTextReader(z_AbsolutePath);
                    }
                    catch (IOException e)
                    {
                        TelteRix.WriteLine("IOException occurred when opening file {0}", z_AbsolutePath);
                        TelteRix.WriteLine(e.ToString());
                        if (xmlRead != null)
                        {
                            xmlRead.Close();
                        }
                        return TGD.ErrorCode.READ_EXCEPTION;
                    }
                    // A null resolver stops the reader from fetching external resources, such as
                    // DTDs, that the file refers to.
                    xmlRead.XmlResolver = null;
                    XmlReaderSettings set = new XmlReaderSettings();
                    set.IgnoreWhitespace = true;
                    // Whitespace-only nodes are dropped. The ReadStartElement calls in the
                    // callbacks therefore land on real content, not on indentation.
                    m_reader = XmlReader.Create(xmlRead, set);
                    m_reader.MoveToContent();
                    // ourDepth is the depth of the most recently accepted element, or -1 before
                    // the root. After each accept or pop, the stack holds ourDepth + 2 nodes: the
                    // base node plus one for each accepted level.
                    int ourDepth = -1;
                    if (TelteRix.IsLogging(LogFlags.Information))
                    {
                        TelteRix.WriteLine("Reader.Name TGD?{0} Depth={1}", m_reader.Name, m_reader.Depth);
                    }
                    // The stack starts with only the base node, whose one accepted child is TGM.
                    // If the root element has any other name, the whole document is skipped.
                    tagStack.Clear();
                    tagStack.Push(rootTag);
                    do
                    {
                        if (m_reader.IsStartElement())
                        {
                            // we're at a start element, see if it's a valid tag
                            if (m_reader.Depth <= ourDepth)
                            {
                                // we've exited a subtag, so pop the stuff at the top of the stack
                                for (int i = ourDepth - m_reader.Depth + 1; i > 0; --i)
                                {
                                    // Example: after a Page is accepted at depth 3 (TGM 0, Device
                                    // 1, Pages 2), an Images element at depth 2 pops 3 - 2 + 1 = 2
                                    // nodes, Page and Pages. That leaves Device on top and sets
                                    // ourDepth to 1. The base node is never popped.
                                    tagStack.Pop();
                                }
                                ourDepth = m_reader.Depth - 1;
                            }
                            TGMTag tagFound = null;
                            // Names are matched only against the children of the node on top of
                            // the stack. This is how the two elements named Type are told apart:
                            // under Component it is the component type, under Property it is the
                            // property type.
                            TGMTag[] acceptedTags = tagStack.Peek().m_possibleTags;
                            if (acceptedTags != null)
                            {
                                foreach (TGMTag t in acceptedTags)
                                {
                                    if (String.Compare(t.m_name, m_reader.Name, StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        tagFound = t;
                                        break;
                                    }
                                }
                            }
                            if (tagFound != null)
                            {
                                // the tag is valid, record it's depth and run the callback if present
                                ourDepth = m_reader.Depth;
                                tagStack.Push(tagFound);
                                if (tagFound.m_callback != null)
                                {
                                    // Callbacks read m_reader while it sits on the start element.
                                    // Several of them move it into or past the element's content,
                                    // and the outer loop's Read continues from wherever they leave
                                    // it.
                                    tagFound.m_callback();
                                }
                            }
                            else
                            {
                                // the tag is not valid, skip this subtree and continue
                                int nodeDepth = m_reader.Depth;
                                // An empty element has no end tag, so nothing is read. Otherwise
                                // reading stops on the end tag at the same depth, and the loop's
                                // Read then moves past it.
                                if (!m_reader.IsEmptyElement)
                                {
                                    do
                                    {
                                        m_reader.Read();
                                    }
                                    while (m_reader.Depth != nodeDepth);
                                }
                                TelteRix.WriteLine("Found unknown tag {0} as child of {1}", m_reader.Name, tagStack.Count > 0 ? tagStack.Peek().m_name : "root");
                                // Inside a do-while, continue jumps to the Read condition, so
                                // parsing resumes after the skipped subtree.
                                continue;
                            }
                            if (TelteRix.IsLogging(LogFlags.Information))
                            {
                                TelteRix.WriteLine("Reader.Name 673{0} Depth={1}", m_reader.Name, m_reader.Depth);
                            }
                        }
                    }
                    while (m_reader.Read());
                    // Set only when the whole document was read without an exception, so a failed
                    // Load leaves LoadedFile at its earlier value.
                    m_LoadedFile = z_AbsolutePath;
                }
            }
            catch (XmlException o)
            {
                TelteRix.WriteLine("Exception occurred while parsing TGM file");
                TelteRix.WriteLine(o.ToString());
                return TGD.ErrorCode.XML_READ_ERROR;
            }
            catch (IOException e)
            {
                TelteRix.WriteLine("IOException occurred when opening file {0}", z_AbsolutePath);
                TelteRix.WriteLine(e.ToString());
                return TGD.ErrorCode.READ_EXCEPTION;
            }
            finally
            {
                if (xmlRead != null)
                {
                    xmlRead.Close();
                }
            }

            return TGD.ErrorCode.NO_ERROR;
        }

        /// <summary>
        /// Returns a list of page files to load
        /// </summary>
        /// <returns>a list of page files to load</returns>
        public List<string> getPageFilesToLoad()
        {
            return m_pageFileList;
        }

        public string getStartPage()
        {
            return m_startupPage;
        }

        public bool getLegacyTextBoxMode()
        {
            return m_legacyTextBoxMode;
        }

        /// <summary>
        /// Returns the name of the page at the specified index.
        /// </summary>
        /// <param name="z_PageIdx">the index of the page whose name to look up</param>
        /// <returns></returns>
        public String getPageName(int z_PageIdx)
        {
            // An index out of range gives an empty string. Otherwise the result is the page path's
            // file name without directory or extension; for example, sub/Main.page gives Main.
            if (z_PageIdx >= 0 && z_PageIdx < m_pageFileList.Count)
            {
                return Path.GetFileNameWithoutExtension(m_pageFileList[z_PageIdx]);
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns a list of library filenames as specified in the TGM file
        /// </summary>
        /// <returns></returns>
        public List<string> getLibraries()
        {
            // Returns null, not an empty list, when the file had no Library element, because
            // LibraryTagCallback creates the list on first use.
            return m_Libraries;
        }

        /// <summary>
        /// Returns the embedded licence for the authority and device if one if found.
        /// </summary>
        /// <param name="authority">Authority component of the licence</param>
        /// <param name="dev">Device component of the licence</param>
        /// <param name="devLen">Length of valid data in the device component</param>
        /// <returns>A TLF object or null if no matching TLF could be found</returns>
        public TLF getEmbeddedLicence(string authority, byte[] dev, int devLen)
        {
            // m_Licences stays null unless a Tplg element was read, and in that case nothing
            // matches.
            if (m_Licences != null)
            {
                // Returns the first entry whose Authority equals the argument exactly (ordinal, so
                // case matters) and whose Device has exactly devLen bytes, each equal to the
                // matching byte of dev. dev may be longer than devLen.
                for (int i = 0; i < m_Licences.Count; ++i)
                {
                    TLF tlf = m_Licences[i];
                    if (tlf.Authority == authority)
                    {
                        if (devLen == tlf.Device.Length)
                        {
                            bool match = true;
                            for (int j = 0; j < devLen; ++j)
                            {
                                if (dev[j] != tlf.Device[j])
                                {
                                    match = false;
                                    break;
                                }
                            }
                            if (match)
                            {
                                return tlf;
                            }
                        }
                    }
                }
            }
            return null;
        }

        public void deviceTagCallback()
        {
            // Runs on the Device element. GetAttribute returns null for an absent attribute, so
            // missing values stay null.
            m_platform = m_reader.GetAttribute(ATTR_DEVICE_PLATFORM);
            m_screenRes = m_reader.GetAttribute(ATTR_DEVICE_SCREENRESOLUTION);
            m_startupPage = m_reader.GetAttribute(ATTR_DEVICE_STARTUPPAGE);
            // Only a value equal to True, in any letter case, turns the mode on; a missing or
            // different value gives false.
            m_legacyTextBoxMode = string.Equals(m_reader.GetAttribute(ATTR_DEVICE_LEGACYTEXTBOXMODE), "True", StringComparison.OrdinalIgnoreCase);

            // The Ecd values come from attributes of the Device element. m_ecdTimestamp also feeds
            // CalcContentHash.
            m_ecdAuthority = m_reader.GetAttribute(ATTR_ECD_AUTHORITY);
            m_ecdOptions = m_reader.GetAttribute(ATTR_ECD_OPTIONS);
            m_ecdTimestamp = m_reader.GetAttribute(ATTR_ECD_TIMESTAMP);
        }

        public void pagesTagCallback()
        {
        }

        public void pageTagCallback()
        {
            // Pages are kept in document order. getPageName indexes that order and CalcContentHash
            // hashes it.
            m_pageFileList.Add(m_reader.GetAttribute(ATTR_FILE));
        }

        public void ImageTagCallback()
        {
            // verify we are not trying to use the images from frankensteined assemblies
            String sig = m_reader.GetAttribute(ATTR_IMAGE_SIGNATURE);
            // An image without a Signature attribute is neither recorded in m_imageFileList nor
            // checked.
            if (!String.IsNullOrEmpty(sig))
            {
                // format: AB-CD
                string relativeFileName = m_reader.GetAttribute(ATTR_FILE);
                m_imageFileList.Add(relativeFileName);

                String[] parts = sig.Split('-');
                if (parts.Length != 2)
                {
                    throw new FormatException("Image signature not in correct format");
                }
                // The second hex part is the high byte: Signature 12-34 gives (0x34 << 8) | 0x12 =
                // 0x3412.
                ushort expectedCrc = (ushort)((ushort.Parse(parts[1], NumberStyles.AllowHexSpecifier) << 8) | ushort.Parse(parts[0], NumberStyles.AllowHexSpecifier));
                String absFileName = ObjectFactory.GetImageFile(relativeFileName);
                ushort actualCrc;
                // The relative File path is resolved through ObjectFactory.GetImageFile. A false
                // return from Utilities.CalculateFileCrc is reported as a missing image.
                if (!Utilities.CalculateFileCrc(absFileName, out actualCrc))
                {
                    throw new Exception("Missing image: " + relativeFileName);
                }
                // A mismatch throws, and Load does not catch it, so the whole load fails.
                if (actualCrc != expectedCrc)
                {
                    throw new FormatException("Protected content has been modified");
                }
            }
        }

        public void TGTTagCallback()
        {
        }

        public void ComponentTagCallback()
        {
            // Each Component element starts a new entry. The Type and Property callbacks always
            // fill the last entry, which the tag tree guarantees exists because those elements are
            // only accepted inside a Component.
            m_defaults.Add(new TGTControl());
        }

        public void ComponentTypeTagCallback()
        {
            // ReadStartElement steps into the content, so Value is the type name text. An empty
            // element leaves m_type null.
            if (!m_reader.IsEmptyElement)
            {
                m_reader.ReadStartElement();
                m_defaults[m_defaults.Count - 1].m_type = m_reader.Value;
            }
        }

        public void ComponentAssemblyTagCallback()
        {
            if (!m_reader.IsEmptyElement)
            {
                m_reader.ReadStartElement();
                m_defaults[m_defaults.Count - 1].m_assembly = m_reader.Value.Trim().Split(',')[0];
            }
        }

        public void ComponentPropertiesTagCallback()
        {
        }

        public void ComponentPropertyTagCallback()
        {
            // Adds a blank property for the Name, Type and DefaultValue callbacks to fill; each of
            // them writes to the last property of the last component.
            m_defaults[m_defaults.Count - 1].m_props.Add(new TGTProperty());
        }

        public void PropertyNameCallback()
        {
            if (!m_reader.IsEmptyElement)
            {
                m_reader.ReadStartElement();
                m_defaults[m_defaults.Count - 1].m_props[m_defaults[m_defaults.Count - 1].m_props.Count - 1].m_name = m_reader.Value;
            }
        }

        public void PropertyTypeCallback()
        {
            if (!m_reader.IsEmptyElement)
            {
                m_reader.ReadStartElement();
                m_defaults[m_defaults.Count - 1].m_props[m_defaults[m_defaults.Count - 1].m_props.Count - 1].m_type = m_reader.Value;
            }
        }

        public void PropertyDefaultCallback()
        {
            if (!m_reader.IsEmptyElement)
            {
                m_reader.ReadStartElement();
                string valueStr;
                // Plain text is taken as it is. When the first content node is markup,
                // ReadOuterXml keeps it as serialized XML; a nested element, for example, is
                // stored with its tags.
                switch (m_reader.NodeType)
                {
                    case XmlNodeType.Text:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.SignificantWhitespace:
                        valueStr = m_reader.Value;
                        break;
                    default:
                        valueStr = m_reader.ReadOuterXml();
                        break;
                }
                m_defaults[m_defaults.Count - 1].m_props[m_defaults[m_defaults.Count - 1].m_props.Count - 1].m_defval = valueStr;
            }
        }

        public void TGMTagCallback()
        {
            // uint.Parse throws on a missing or non-numeric VerMajor or VerMinor, and Load passes
            // that exception on to its caller.
            m_VerMajor = uint.Parse(m_reader.GetAttribute(ATTR_VERMAJOR));
            m_VerMinor = uint.Parse(m_reader.GetAttribute(ATTR_VERMINOR));
        }

        public void AssembliesTagCallback()
        {
        }
        public void AssemblyTagCallback()
        {
        }
        public void ComponentsTagCallback()
        {
        }
        public void ExternalsTagCallback()
        {
        }
        public void ImagesTagCallback()
        {
        }

        public void LibraryTagCallback()
        {
            if (m_Libraries == null)
            {
                m_Libraries = new List<string>();
            }
            // The library file name is read from an attribute named Name, reusing the
            // TAG_PROPERTY_NAME constant.
            string lib = m_reader.GetAttribute(TAG_PROPERTY_NAME);
            m_Libraries.Add(lib);
        }

        public void TplgTagCallback()
        {
            // Creating the list records that a Tplg section was seen; TLFTagCallback only adds
            // entries once the list exists.
            if (m_Licences == null)
            {
                m_Licences = new List<TLF>();
            }
        }

        public void TLFTagCallback()
        {
            if (m_Licences != null)
            {
                TLF tlf = null;
                try
                {
                    // ReadElementContentAsString reads the element's text and moves past its end
                    // tag. Any failure there or in TLF.FromString is swallowed, so a bad entry is
                    // logged and dropped instead of failing Load.
                    string content = m_reader.ReadElementContentAsString();
                    tlf = TLF.FromString(content);
                }
                catch { }
                if (tlf == null)
                {
                    TelteRix.WriteLine("TLF content not recognized in TGM file!");
                    return;
                }
                m_Licences.Add(tlf);
            }
        }

        /// <summary>
        /// Creates a list of acceptable tags and their callbacks
        /// </summary>
        /// <returns>The base tag (root node)</returns>
        public TGMTag setupTags()
        {
            // Each node is bound to an instance callback of this object, so the tree belongs to
            // one TGM and its callbacks write into that instance's fields.
            TGMTag tag_TGM = new TGMTag(TAG_TGM, new String[] { ATTR_VERMAJOR, ATTR_VERMINOR }, TGMTagCallback);
            TGMTag tag_Device = new TGMTag(TAG_DEVICE, new String[] { ATTR_DEVICE_PLATFORM, ATTR_DEVICE_SCREENRESOLUTION, ATTR_DEVICE_STARTUPPAGE }, deviceTagCallback);
            TGMTag tag_Pages = new TGMTag(TAG_PAGES, null, pagesTagCallback);
            TGMTag tag_Page = new TGMTag(TAG_PAGE, new String[] { ATTR_FILE }, pageTagCallback);
            TGMTag tag_Images = new TGMTag(TAG_IMAGES, null, ImagesTagCallback);
            TGMTag tag_Image = new TGMTag(TAG_IMAGE, new String[] { ATTR_IMAGE_SIGNATURE }, ImageTagCallback);
            TGMTag tag_TGT = new TGMTag(TAG_TGT, null, TGTTagCallback);
            TGMTag tag_Externals = new TGMTag(TAG_EXTERNALS, null, ExternalsTagCallback);
            TGMTag tag_Library = new TGMTag(TAG_LIBRARY, new String[] { TAG_PROPERTY_NAME }, LibraryTagCallback);
            TGMTag tag_Tplg = new TGMTag(TAG_TPLG, null, TplgTagCallback);
            TGMTag tag_Tlf = new TGMTag(TAG_TLF, null, TLFTagCallback);

            TGMTag tag_Assemblies = new TGMTag(TAG_ASSEMBLIES, null, AssembliesTagCallback);
            TGMTag tag_Assembly = new TGMTag(TAG_ASSEMBLY, null, AssemblyTagCallback);
            TGMTag tag_Components = new TGMTag(TAG_COMPONENTS, null, ComponentsTagCallback);
            TGMTag tag_Component = new TGMTag(TAG_COMPONENT, null, ComponentTagCallback);
            TGMTag tag_ComponentType = new TGMTag(TAG_COMPONENT_TYPE, null, ComponentTypeTagCallback);
            TGMTag tag_ComponentProperties = new TGMTag(TAG_PROPERTIES, null, ComponentPropertiesTagCallback);
            TGMTag tag_ComponentProperty = new TGMTag(TAG_PROPERTY, null, ComponentPropertyTagCallback);
            TGMTag tag_PropertyType = new TGMTag(TAG_PROPERTY_TYPE, null, PropertyTypeCallback);
            TGMTag tag_PropertyName = new TGMTag(TAG_PROPERTY_NAME, null, PropertyNameCallback);
            TGMTag tag_PropertyDefault = new TGMTag(TAG_PROPERTY_DEFAULTVALUE, null, PropertyDefaultCallback);

            // The base node has no name or callback and accepts only TGM; it is the node Load
            // pushes first.
            TGMTag tag_base = new TGMTag(null, null, null);
            // Resulting grammar: TGM holds Device and Tplg; Device holds Pages, TGT, Images and
            // Externs; TGT nests Assemblies, Assembly, Components and Component; Component holds
            // Properties and Type; Property holds Name, Type and DefaultValue. Load skips any
            // other element together with its children.
            tag_base.m_possibleTags = new TGMTag[] { tag_TGM };
            tag_TGM.m_possibleTags = new TGMTag[] { tag_Device, tag_Tplg };
            tag_Device.m_possibleTags = new TGMTag[] { tag_Pages, tag_TGT, tag_Images, tag_Externals };
            tag_Images.m_possibleTags = new TGMTag[] { tag_Image };
            tag_Pages.m_possibleTags = new TGMTag[] { tag_Page };
            tag_TGT.m_possibleTags = new TGMTag[] { tag_Assemblies };
            tag_Assemblies.m_possibleTags = new TGMTag[] { tag_Assembly };
            tag_Assembly.m_possibleTags = new TGMTag[] { tag_Components };
            tag_Components.m_possibleTags = new TGMTag[] { tag_Component };
            tag_Component.m_possibleTags = new TGMTag[] { tag_ComponentProperties, tag_ComponentType };
            tag_ComponentProperties.m_possibleTags = new TGMTag[] { tag_ComponentProperty };
            tag_ComponentProperty.m_possibleTags = new TGMTag[] { tag_PropertyName, tag_PropertyType, tag_PropertyDefault };
            tag_Externals.m_possibleTags = new TGMTag[] { tag_Library };
            tag_Tplg.m_possibleTags = new TGMTag[] { tag_Tlf };

            return tag_base;
        }

        /// <summary>
        /// Returns the default setter list in Page.AllSetters format
        /// </summary>
        public Dictionary<Type, List<PropSetter>> DefaultPropertySetters
        {
            get
            {
                // Built on first access and cached. Later calls return the same dictionary without
                // reading m_defaults again, so it reflects the component data present at that
                // first access.
                if (m_propSetters != null)
                {
                    return m_propSetters;
                }

                if (m_defaults == null)
                {
                    throw new InvalidOperationException("Cannot obtain defaults before loading TGM!");
                }

                m_propSetters = new Dictionary<Type, List<PropSetter>>();

                foreach (TGTControl ctrlDefault in m_defaults)
                {
                    Type ctrlType;
                    if ("Jalvador.HMIComponents.Editor.HMIEditorControl".Equals(ctrlDefault.m_type, StringComparison.OrdinalIgnoreCase))
                    {
                        // map to the correct Page class for HMIClient
                        ctrlType = typeof(Page);
                    }
                    else
                    {
                        // Other type names are looked up first in the Windows Forms assembly, then
                        // in the executing assembly. GetType returns null when the type is not
                        // found, which leads to the log branch.
                        ctrlType = m_WinFormAsm.GetType(ctrlDefault.m_type);
                        if (ctrlType == null)
                        {
                            ctrlType = Assembly.GetExecutingAssembly().GetType(ctrlDefault.m_type);
                        }
                    }

                    if (ctrlType != null)
                    {
                        List<PropSetter> setters = new List<PropSetter>(ctrlDefault.m_props.Count);
                        foreach (TGTProperty propDefault in ctrlDefault.m_props)
                        {
                            // Properties that the type does not expose are dropped without a
                            // message.
                            PropertyInfo propInfo = ComponentMetadata.GetProperties(ctrlType).Get(propDefault.m_name);
                            if (propInfo != null)
                            {
                                object baseObj;
                                // Values whose type is a key hook list stay as their raw string.
                                // Other values are converted using the invariant culture, and a
                                // null result falls back to the raw string, so every property
                                // found on the type gets a setter.
                                if (KeyHookData.IsKeyHookListTypeName(propDefault.m_type))
                                {
                                    baseObj = propDefault.m_defval;
                                }
                                else
                                {
                                    baseObj = ObjectFactory.CreateObjectFromString(propDefault.m_defval, propInfo.PropertyType, CultureInfo.InvariantCulture, false) ?? propDefault.m_defval;
                                }
                                setters.Add(new PropSetter(propInfo, baseObj));
                            }
                        }
                        // Dictionary.Add throws ArgumentException when two Component entries
                        // resolve to the same Type.
                        m_propSetters.Add(ctrlType, setters);
                    }
                    else
                    {
                        //tracing that we cannot find type ctrlDefault.m_type
                        TelteRix.WriteLine("Type {0} cannot be loaded, TGM info ignored", ctrlDefault.m_type);
                    }
                }
                return m_propSetters;
            }
        }

        public uint MinorVersion
        {
            get
            {
                return m_VerMinor;
            }
        }

        public uint MajorVersion
        {
            get
            {
                return m_VerMajor;
            }
        }

        public String EcdAuthority
        {
            get
            {
                return m_ecdAuthority;
            }
        }

        public String EcdOptions
        {
            get
            {
                return m_ecdOptions;
            }
        }

        public String EcdTimestamp
        {
            get
            {
                return m_ecdTimestamp;
            }
        }

        public string LoadedFile
        {
            get
            {
                return m_LoadedFile;
            }
        }

        public byte[] CalcContentHash()
        {
            // MD5 over these inputs, in order: the EcdTimestamp UTF-8 bytes if present, each page
            // path upper-cased, each signed image path upper-cased, and last the loaded file's
            // name without its directory, upper-cased. The items are joined with no separators.
            using (MD5 md5 = MD5.Create())
            {
                if (!String.IsNullOrEmpty(m_ecdTimestamp))
                {
                    byte[] tsBytes = Encoding.UTF8.GetBytes(m_ecdTimestamp);
                    md5.TransformBlock(tsBytes, 0, tsBytes.Length, tsBytes, 0);
                }

                foreach (string page in m_pageFileList)
                {
                    byte[] pagePathBytes = Encoding.UTF8.GetBytes(page.ToUpper());
                    md5.TransformBlock(pagePathBytes, 0, pagePathBytes.Length, pagePathBytes, 0);
                }

                foreach (string frankenstein in m_imageFileList)
                {
                    byte[] imageFileNameBytes = Encoding.UTF8.GetBytes(frankenstein.ToUpper());
                    md5.TransformBlock(imageFileNameBytes, 0, imageFileNameBytes.Length, imageFileNameBytes, 0);
                }

                // Needs a successful Load, because LoadedFile is only set then. Upper-casing makes
                // the hash ignore letter case in all these names.
                string tgmFileName = Path.GetFileName(LoadedFile).ToUpper();
                byte[] tgmFileNameBytes = Encoding.UTF8.GetBytes(tgmFileName);
                md5.TransformFinalBlock(tgmFileNameBytes, 0, tgmFileNameBytes.Length);

                return md5.Hash;
            }
        }


        #region consts
        public const String TAG_TGM = "TGM";
        public const String TAG_DEVICE = "Device";
        public const String TAG_PAGES = "Pages";
        public const String TAG_PAGE = "Page";
        public const String TAG_TGT = "TGT";
        public const String TAG_COMPONENTS = "Components";
        public const String TAG_COMPONENT = "Component";
        /// <summary>
        /// Same text as TAG_PROPERTY_TYPE. The two are told apart only by their parent element in
        /// the tag tree.
        /// </summary>
        public const String TAG_COMPONENT_TYPE = "Type";
        public const String TAG_ASSEMBLIES = "Assemblies";
        public const String TAG_ASSEMBLY = "Assembly";
        public const String TAG_PROPERTIES = "Properties";
        public const String TAG_PROPERTY = "Property";
        public const String TAG_PROPERTY_TYPE = "Type";
        public const String TAG_PROPERTY_NAME = "Name";
        public const String TAG_PROPERTY_DEFAULTVALUE = "DefaultValue";
        public const String TAG_IMAGES = "Images";
        public const String TAG_IMAGE = "Image";
        /// <summary>
        /// The element name is Externs, which differs from the constant's name.
        /// </summary>
        public const String TAG_EXTERNALS = "Externs";
        public const string TAG_LIBRARY = "Library";
        public const String TAG_TPLG = "Tplg";
        public const String TAG_TLF = "TLF";

        public const String ATTR_ECD_AUTHORITY = "EcdAuthority";
        public const String ATTR_ECD_OPTIONS = "EcdOptions";
        public const String ATTR_ECD_TIMESTAMP = "EcdTimestamp";
        public const String ATTR_VERMAJOR = "VerMajor";
        public const String ATTR_VERMINOR = "VerMinor";
        public const String ATTR_DEVICE_PLATFORM = "Platform";
        public const String ATTR_DEVICE_SCREENRESOLUTION = "ScreenResolution";
        public const String ATTR_DEVICE_LEGACYTEXTBOXMODE = "LegacyTextBoxMode";
        public const String ATTR_DEVICE_STARTUPPAGE = "StartupPage";
        public const String ATTR_FILE = "File";
        public const string ATTR_IMAGE_SIGNATURE = "Signature";

        public const String FILE_EXTENSION = ".tgm";
        #endregion consts

        #region variables - private
        String m_platform; // m_ = member variable, z_ = in parameter, o_ = out parameter, io_ = in-out parameter
        String m_screenRes;
        UInt32 m_VerMajor;
        UInt32 m_VerMinor;
        String m_startupPage;
        bool m_legacyTextBoxMode;
        List<string> m_pageFileList;
        /// <summary>
        /// Holds only images that carry a Signature, in document order.
        /// </summary>
        List<string> m_imageFileList;
        /// <summary>
        /// Cleared at the start of each Load.
        /// </summary>
        Stack<TGMTag> tagStack;
        /// <summary>
        /// Valid only while Load runs; callbacks read from it and some of them advance it.
        /// </summary>
        XmlReader m_reader; // holds the file being parsed
        List<TGTControl> m_defaults;
        Dictionary<Type, List<PropSetter>> m_propSetters; // holds the same data as m_defaults, but in a Page.AllSetters compatible format
        Assembly m_WinFormAsm; // holds a reference to the assembly containing the standard winform controls
        List<string> m_Libraries; // holds component libraries referenced by this screen
        String m_LoadedFile; // the file this object was read from, if Load() was called
        #endregion variables - private

        #region variables - public
        public readonly TGMTag rootTag;
        /// <summary>
        /// Null until a Tplg element is read.
        /// </summary>
        public List<TLF> m_Licences;
        String m_ecdAuthority;
        String m_ecdOptions;
        String m_ecdTimestamp;
        #endregion variables - public
    }
}
