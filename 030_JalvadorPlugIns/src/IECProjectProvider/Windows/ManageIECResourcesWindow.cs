/*
 * Builds a window that lets the user choose which toolbox function blocks are supported, and that
 * turns IEC resource files into XML. The tree of categories and components comes from the
 * constructor's collection, and it starts fully selected. The category and item checkbox handlers
 * keep the two levels consistent through UpdateParent and the _isManuallySelectingParent guard.
 * Import reads an XML file of selected blocks and rebuilds the selection and a per-block version
 * map, and export writes them back under the same root name and namespace. Two nested static
 * writers turn a library folder tree or an INI message file into data/value XML, save it to the
 * chosen output path, and return the saved text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Jalvador.PlugIns.IECProjectProvider.Controls;
using Jalvador.PlugIns.IECProjectProvider.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IECProjectProvider.Windows
{
    /// <summary>
    /// Interaction logic for ManageIECResourcesWindow.xaml
    /// </summary>
    public partial class ManageIECResourcesWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The category collection given to the constructor. Categories returns it unchanged, and
        /// every search and bulk operation skips items that are not ToolBoxCategory.
        /// </summary>
        private IEnumerable _collection;
        /// <summary>
        /// Set only while UpdateParent changes a category's IsActive. If that change raises
        /// OnCategoryChecked through the bound checkbox, the handler returns at once, so one item's
        /// change is not pushed down to all of its siblings.
        /// </summary>
        private bool _isManuallySelectingParent;

        /// <summary>
        /// Backing fields for the function-block generator: the source folder, the target XML file,
        /// and the text produced by the last run.
        /// </summary>
        private string _functionBlocksInput;
        private string _functionBlocksOutput;
        private string _functionBlocks;

        /// <summary>
        /// Backing fields for the compiler-message generator: the source INI file, the target XML
        /// file, and the text produced by the last run.
        /// </summary>
        private string _compilerMessagesInput;
        private string _compilerMessagesOutput;
        private string _compilerMessages;

        public ManageIECResourcesWindow(IEnumerable collection)
        {
            _collection = collection;
            // The DataContext is set before InitializeComponent so that bindings in the markup
            // resolve against this window's properties as soon as they are created. OnSelectAll
            // then marks every category and component as selected. A null collection makes OfType
            // throw from inside the constructor.
            this.DataContext = this;

            InitializeComponent();
            this.OnSelectAll(null, null);
        }

        /// <summary>
        /// Writes one data/value entry per library folder, then one per function block found in
        /// that library's "neutral" subfolder.
        /// </summary>
        private static class FunctionBlocksWriter
        {
            private static void TraverseDirectory(DirectoryInfo dir, XmlWriter writer)
            {
                // Writes the library's own entry and then looks for its "neutral" subfolder. For a
                // folder named "math", the name attribute is "LIB_MATH" and the value is "math".
                // Only the first subfolder whose name is exactly "neutral" (a case-sensitive
                // comparison) is traversed, and a library without one adds only its own entry.
                var name = dir.Name;

                writer.WriteStartElement("data");
                writer.WriteAttributeString("name", string.Format("Lib_{0}", name.ToUpper()).ToUpper());
                writer.WriteAttributeString("xml:space", "preserve");
                writer.WriteElementString("value", name);
                writer.WriteEndElement();


                foreach (var item in dir.GetDirectories())
                {
                    if (string.Compare(item.Name, "neutral") == 0)
                    {
                        TraverseBlocks(item, writer);
                        break;
                    }
                }
            }

            /// <summary>
            /// Collects block texts by block name from two sources. First come the keys of the
            /// "desc" section of blocks.com, then the contents of each *.blt file, which replace a
            /// description under the same name through the indexer. The names are sorted and
            /// written as entries such as "FB_TON". If blocks.com is missing or unreadable, or a
            /// key repeats so that Add throws, the empty catch keeps whatever has been gathered so
            /// far and the .blt files are still read.
            /// </summary>
            private static void TraverseBlocks(DirectoryInfo lib, XmlWriter writer)
            {
                var dictionary = new Dictionary<string, string>();
                var ini = new INIFile();
                var file = Path.Combine(lib.FullName, "blocks.com");
                try
                {
                    ini.Read(file);

                    var section = ini.GetSection("desc");
                    if (section != null)
                    {
                        foreach (var key in section.Keys)
                        {
                            dictionary.Add(key, section[key]);
                        }
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    foreach (var item in lib.GetFiles("*.blt"))
                    {
                        using (var sr = item.OpenText())
                        {
                            var name = item.Name;
                            // Replace removes every ".blt" in the name, not only the extension, so
                            // "ADD.blt" becomes the key "ADD".
                            name = name.Replace(".blt", string.Empty);
                            dictionary[name] = sr.ReadToEnd();
                        }
                    }
                }
                catch (Exception)
                {
                }

                // The keys are sorted with the default string comparer so that the output order
                // does not depend on the order of the INI section or the directory listing.
                var fbs = dictionary.Keys.ToList();
                fbs.Sort();

                foreach (var fb in fbs)
                {
                    writer.WriteStartElement("data");
                    writer.WriteAttributeString("name", string.Format("FB_{0}", fb.ToUpper()).ToUpper());
                    writer.WriteAttributeString("xml:space", "preserve");
                    writer.WriteElementString("value", dictionary[fb]);
                    writer.WriteEndElement();
                }
            }

            /// <summary>
            /// Writes the FunctionBlockData document to outputFile, overwriting it, then reads the
            /// file back and returns its text. A missing input folder throws, but any failure while
            /// writing or reading is returned as the exception message in place of the XML, so the
            /// caller gets a string in both cases.
            /// </summary>
            public static string Write(string inputPath, string outputFile)
            {
                if (!Directory.Exists(inputPath))
                {
                    throw new ApplicationException(Localizable.StrInputDoesNotExist);
                }

                DirectoryInfo directory;
                try
                {
                    // The writer and stream are disposed before the file is reopened below, which
                    // makes sure the whole document has been flushed to disk before it is read
                    // back.
                    using (FileStream fs = new FileStream(outputFile, FileMode.Create, FileAccess.ReadWrite))
                    {
                        using (XmlTextWriter writer = new XmlTextWriter(fs, Encoding.UTF8))
                        {
                            writer.Formatting = Formatting.Indented;
                            writer.Indentation = 4;
                            writer.WriteStartDocument();

                            writer.WriteStartElement("FunctionBlockData");
                            directory = new DirectoryInfo(inputPath);
                            foreach (var dir in directory.GetDirectories())
                            {
                                // Every top-level folder except ".svn" is treated as a library.
                                // Loose files directly in the input folder are ignored.
                                if (string.Compare(dir.Name, ".svn") != 0)
                                {
                                    TraverseDirectory(dir, writer);
                                }
                            }

                            writer.WriteEndElement();
                            writer.WriteEndDocument();
                        }
                    }

                    using (StreamReader reader = File.OpenText(outputFile))
                    {
                        string fileAsString = reader.ReadToEnd();
                        return fileAsString;
                    }
                }
                catch (Exception exp)
                {
                    return exp.Message;
                }
            }
        }

        /// <summary>
        /// Turns the "Messages" section of an INI file into one data/value entry per key, under a
        /// CompilerData root.
        /// </summary>
        private static class CompilerMessagesWriter
        {
            /// <summary>
            /// The key, uppercased, becomes the name attribute and its INI value becomes the
            /// element text. If the file cannot be read or parsed, the empty catch leaves the root
            /// element empty and the document is still completed.
            /// </summary>
            private static void ReadFile(string fileName, XmlWriter writer)
            {
                var ini = new INIFile();
                try
                {
                    ini.Read(fileName);
                    var section = ini.GetSection("Messages");
                    if (section != null)
                    {
                        foreach (var key in section.Keys)
                        {
                            writer.WriteStartElement("data");
                            writer.WriteAttributeString("name", string.Format("{0}", key.ToUpper()).ToString());
                            writer.WriteAttributeString("xml:space", "preserve");
                            writer.WriteElementString("value", section[key]);
                            writer.WriteEndElement();
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// Follows the same pattern as FunctionBlocksWriter.Write. A missing input file throws,
            /// the output file is created or overwritten, the saved text is returned, and any later
            /// exception comes back as its message text.
            /// </summary>
            public static string Write(string inputPath, string outputFile)
            {
                if (!File.Exists(inputPath))
                {
                    throw new ApplicationException(Localizable.StrInputDoesNotExist);
                }

                try
                {
                    using (FileStream fs = new FileStream(outputFile, FileMode.Create, FileAccess.ReadWrite))
                    {
                        using (XmlTextWriter writer = new XmlTextWriter(fs, Encoding.UTF8))
                        {
                            writer.Formatting = Formatting.Indented;
                            writer.Indentation = 4;
                            writer.WriteStartDocument();

                            writer.WriteStartElement("CompilerData");
                            ReadFile(inputPath, writer);
                            writer.WriteEndElement();
                            writer.WriteEndDocument();
                        }
                    }

                    using (StreamReader reader = File.OpenText(outputFile))
                    {
                        return reader.ReadToEnd();
                    }
                }
                catch (Exception exp)
                {
                    return exp.Message;
                }
            }
        }

        /// <summary>
        /// Element names used by LoadFromXml and SaveAsXml. Import and export both reset BlockTag
        /// and BlockNameTag to "Function" and "Name" before using them.
        /// </summary>
        private string _rootTag = "SupportedBlocks";
        private string _version = string.Empty;
        private string _blockTag = "Block";
        private string _blockNameTag = "BlockName";
        private string _libNameTag = "LibName";
        private string _libTag = "Library";
        /// <summary>
        /// The namespace URI of the imported root element. Export reuses it, and it stays empty if
        /// nothing has been imported.
        /// </summary>
        private string _rootNamespace = string.Empty;
        /// <summary>
        /// Maps block names to the Min version read on import. SaveAsXml prefers this value over
        /// the Version property, so the imported per-block versions survive a round trip.
        /// </summary>
        private Dictionary<string, string> _versionMap = new Dictionary<string, string>();

        /// <summary>
        /// Copies the category's IsActive state onto each of its components, so checking a category
        /// selects all of its blocks and unchecking it clears them. It does nothing while
        /// UpdateParent is changing the category.
        /// </summary>
        private void OnCategoryChecked(object sender, RoutedEventArgs e)
        {
            if (this._isManuallySelectingParent)
            {
                return;
            }

            var control = sender as FrameworkElement;
            if (control == null)
            {
                return;
            }

            var category = control.DataContext as ToolBoxCategory;
            if (category == null)
            {
                return;
            }

            foreach (var component in category.Components)
            {
                component.IsSelected = category.IsActive;
            }
        }

        /// <summary>
        /// Returns the first category whose Components contains this exact component, or null.
        /// </summary>
        private ToolBoxCategory FindCategoryOf(IToolBoxComponent c)
        {
            foreach (var cat in this.Categories.OfType<ToolBoxCategory>())
            {
                if (cat.Components.Contains(c))
                {
                    return cat;
                }
            }

            return null;
        }

        /// <summary>
        /// Case-insensitive match on the category name. The first match wins.
        /// </summary>
        private ToolBoxCategory FindCategory(string libName)
        {
            foreach (var cat in this.Categories.OfType<ToolBoxCategory>())
            {
                if (string.Compare(cat.Name, libName, true) == 0)
                {
                    return cat;
                }
            }

            return null;
        }

        private IToolBoxComponent FindComponent(string name, ToolBoxCategory category)
        {
            foreach (var component in category.Components)
            {
                if (string.Compare(component.Name, name, true) == 0)
                {
                    return component;
                }
            }

            return null;
        }

        /// <summary>
        /// With a library name, only that category is searched, and an unknown library gives null.
        /// With an empty name, every category is scanned in order and the first component whose
        /// name matches case-insensitively is returned, so a name that appears in two categories
        /// resolves to the earlier one.
        /// </summary>
        private IToolBoxComponent FindComponent(string name, string libName)
        {
            if (!string.IsNullOrEmpty(libName))
            {
                var category = FindCategory(libName);
                if (category != null)
                {
                    foreach (var component in category.Components)
                    {
                        if (string.Compare(component.Name, name, true) == 0)
                        {
                            return component;
                        }
                    }
                }
            }
            else
            {
                foreach (var cat in this.Categories.OfType<ToolBoxCategory>())
                {
                    foreach (var component in cat.Components)
                    {
                        if (string.Compare(component.Name, name, true) == 0)
                        {
                            return component;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Keeps a category's IsActive in step with its items. Selecting any item activates the
        /// category. Deselecting an item deactivates it only once no item is left selected: with A
        /// and B selected, clearing A leaves the category active, and clearing B then deactivates
        /// it. The guard flag is raised around each change so that OnCategoryChecked does not push
        /// the new state back down to the items.
        /// </summary>
        private void UpdateParent(IToolBoxComponent c)
        {
            var parent = FindCategoryOf(c);

            if (parent == null)
            {
                return;
            }

            if (c.IsSelected)
            {
                this._isManuallySelectingParent = true;
                parent.IsActive = true;
                this._isManuallySelectingParent = false;
                return;
            }

            var allItemsUnselected = true;
            foreach (var component in parent.Components)
            {
                if (component.IsSelected)
                {
                    allItemsUnselected = false;
                    break;
                }
            }

            if (allItemsUnselected)
            {
                this._isManuallySelectingParent = true;
                parent.IsActive = false;
                this._isManuallySelectingParent = false;
            }
        }

        /// <summary>
        /// Ignores senders whose DataContext is not an IToolBoxComponent, then lets UpdateParent
        /// adjust that item's category.
        /// </summary>
        private void OnItemChecked(object sender, RoutedEventArgs e)
        {
            var control = sender as FrameworkElement;
            if (control == null)
            {
                return;
            }

            var item = control.DataContext as IToolBoxComponent;
            if (item == null)
            {
                return;
            }

            UpdateParent(item);
        }

        /// <summary>
        /// Activates each category and selects each of its components. The constructor calls it
        /// too, so the window opens with everything selected.
        /// </summary>
        private void OnSelectAll(object sender, RoutedEventArgs e)
        {
            foreach (var category in this.Categories.OfType<ToolBoxCategory>())
            {
                category.IsActive = true;
                foreach (var component in category.Components)
                {
                    component.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Clears every component and then every category. Import calls it first so that only the
        /// blocks named in the file end up selected.
        /// </summary>
        private void OnDeselectAll(object sender, RoutedEventArgs e)
        {
            foreach (var category in this.Categories.OfType<ToolBoxCategory>())
            {
                foreach (var component in category.Components)
                {
                    component.IsSelected = false;
                }
                category.IsActive = false;
            }
        }

        /// <summary>
        /// The root element name used for export. It may carry a prefix, as in "sd:Controller",
        /// which export splits at the colon.
        /// </summary>
        public string RootTag
        {
            get
            {
                return this._rootTag;
            }
            set
            {
                if (this._rootTag != value)
                {
                    this._rootTag = value;
                    this.NotifyPropertyChanged("RootTag");
                }
            }
        }

        /// <summary>
        /// The default Min version written for selected blocks that have no entry in _versionMap.
        /// An empty value means no Version element is written for those blocks.
        /// </summary>
        public string Version
        {
            get
            {
                return this._version;
            }
            set
            {
                if (this._version != value)
                {
                    this._version = value;
                    this.NotifyPropertyChanged("Version");
                }
            }
        }

        public string BlockTag
        {
            get
            {
                return this._blockTag;
            }
            set
            {
                if (this._blockTag != value)
                {
                    this._blockTag = value;
                    this.NotifyPropertyChanged("BlockTag");
                }
            }
        }

        public string BlockNameTag
        {
            get
            {
                return this._blockNameTag;
            }
            set
            {
                if (this._blockNameTag != value)
                {
                    this._blockNameTag = value;
                    this.NotifyPropertyChanged("BlockNameTag");
                }
            }
        }

        /// <summary>
        /// When not empty, SaveAsXml tries to add the block's library name under this name. Export
        /// clears it before writing.
        /// </summary>
        public string LibNameTag
        {
            get
            {
                return this._libNameTag;
            }
            set
            {
                if (this._libNameTag != value)
                {
                    this._libNameTag = value;
                    this.NotifyPropertyChanged("LibNameTag");
                }
            }
        }

        public string LibTag
        {
            get
            {
                return this._libTag;
            }
            set
            {
                if (this._libTag != value)
                {
                    this._libTag = value;
                    this.NotifyPropertyChanged("LibTag");
                }
            }
        }

        /// <summary>
        /// Exposes the constructor's collection itself rather than a copy.
        /// </summary>
        public IEnumerable Categories
        {
            get
            {
                return this._collection;
            }
        }

        public string FunctionBlocksInput
        {
            get
            {
                return _functionBlocksInput;
            }
            set
            {
                if (value != this._functionBlocksInput)
                {
                    this._functionBlocksInput = value;
                    NotifyPropertyChanged("FunctionBlocksInput");
                }
            }
        }

        public string FunctionBlocksOutput
        {
            get
            {
                return _functionBlocksOutput;
            }
            set
            {
                if (value != this._functionBlocksOutput)
                {
                    this._functionBlocksOutput = value;
                    NotifyPropertyChanged("FunctionBlocksOutput");
                }
            }
        }

        /// <summary>
        /// Holds the text returned by FunctionBlocksWriter.Write, which is either the generated XML
        /// or an exception message.
        /// </summary>
        public string FunctionBlocks
        {
            get
            {
                return _functionBlocks;
            }
            set
            {
                if (value != this._functionBlocks)
                {
                    this._functionBlocks = value;
                    NotifyPropertyChanged("FunctionBlocks");
                }
            }
        }

        public string CompilerMessagesInput
        {
            get
            {
                return _compilerMessagesInput;
            }
            set
            {
                if (value != this._compilerMessagesInput)
                {
                    this._compilerMessagesInput = value;
                    NotifyPropertyChanged("CompilerMessagesInput");
                }
            }
        }

        public string CompilerMessagesOutput
        {
            get
            {
                return _compilerMessagesOutput;
            }
            set
            {
                if (value != this._compilerMessagesOutput)
                {
                    this._compilerMessagesOutput = value;
                    NotifyPropertyChanged("CompilerMessagesOutput");
                }
            }
        }

        /// <summary>
        /// Holds the text returned by CompilerMessagesWriter.Write, which is either the generated
        /// XML or an exception message.
        /// </summary>
        public string CompilerMessages
        {
            get
            {
                return _compilerMessages;
            }
            set
            {
                if (value != this._compilerMessages)
                {
                    this._compilerMessages = value;
                    NotifyPropertyChanged("CompilerMessages");
                }
            }
        }


        /// <summary>
        /// Orders components by Name with the culture-sensitive string CompareTo. A component with
        /// a null Name would throw during the sort.
        /// </summary>
        private static Comparison<IToolBoxComponent> CompareToolBoxComponent = new Comparison<IToolBoxComponent>((IToolBoxComponent a, IToolBoxComponent b) => { return a.Name.CompareTo(b.Name); });

        /// <summary>
        /// Reads the direct children of root whose name matches BlockTag case-insensitively. In
        /// each one, the last BlockNameTag child gives the name and a "Version" child's Min
        /// attribute gives the version. For example, Function/Name "TON" with Version Min "2.1"
        /// stores _versionMap["TON"] = "2.1" and selects TON in whichever category holds it first.
        /// A version is stored even when no component matches the name, and a missing Min attribute
        /// reads as an empty string and is not stored.
        /// </summary>
        private void LoadFromXml(XmlElement root)
        {
            // The map is cleared first so that versions from an earlier import do not carry over
            // to blocks absent from this file.
            _versionMap.Clear();

            foreach (XmlElement block in root.ChildNodes.OfType<XmlElement>())
            {
                if (string.Compare(block.Name, BlockTag, true) == 0)
                {
                    string name = null;
                    string version = null;

                    foreach (XmlElement element in block.ChildNodes.OfType<XmlElement>())
                    {
                        if (string.Compare(element.Name, BlockNameTag, true) == 0)
                        {
                            name = element.InnerText;
                        }
                        else if (string.Compare(element.Name, "Version", true) == 0)
                        {
                            version = element.GetAttribute("Min");
                        }
                    }

                    if (!string.IsNullOrEmpty(name))
                    {
                        if (!string.IsNullOrEmpty(version))
                        {
                            _versionMap[name] = version;
                        }

                        var component = FindComponent(name, string.Empty);
                        if (component != null)
                        {
                            component.IsSelected = true;
                            this.UpdateParent(component);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes one BlockTag element per component that is selected and belongs to an active
        /// category, sorted by name. A selected component in an inactive category is left out.
        /// </summary>
        private void SaveAsXml(XmlWriter sw)
        {
            var selectedComponents = new List<IToolBoxComponent>();
            foreach (ToolBoxCategory category in this.Categories.OfType<ToolBoxCategory>())
            {
                if (category.IsActive)
                {
                    foreach (IToolBoxComponent component in category.Components)
                    {
                        if (component.IsSelected)
                        {
                            selectedComponents.Add(component);
                        }
                    }
                }
            }

            selectedComponents.Sort(CompareToolBoxComponent);

            foreach (var component in selectedComponents)
            {
                sw.WriteStartElement(BlockTag);
                sw.WriteElementString(BlockNameTag, component.Name);

                // The per-block version from the last import wins. Otherwise the Version property
                // is used, and no Version element is written if both are empty.
                var version = _versionMap.ContainsKey(component.Name) ? _versionMap[component.Name] : Version;
                if (!string.IsNullOrEmpty(version))
                {
                    sw.WriteStartElement("Version");
                    sw.WriteAttributeString("Min", version);
                    sw.WriteEndElement();
                }

                if (!string.IsNullOrEmpty(LibNameTag))
                {
                    var ib = component as FunctionBlockToolBoxComponent;
                    if (ib != null)
                    {
                        sw.WriteAttributeString(LibNameTag, ib.FunctionBlock.LibName);
                    }
                }
                sw.WriteEndElement();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged so that bindings on this window refresh. It does nothing when no
        /// handler is attached.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region Events

        #region Buttons
        /// <summary>
        /// Lets the user pick an XML file and rebuilds the selection from its IEC61131/Functions
        /// element. Any load or format error is shown through MPErrorReport.
        /// </summary>
        private void OnImportStaticData(object sender, RoutedEventArgs e)
        {
            FileOpenDialog dialog = new FileOpenDialog("Export");

            dialog.Filter = Localizable.StrXmlFiles + "|*.xml";
            
            if (dialog.ShowDialog() == true)
            {
                try
                {
                    var doc = new XmlDocument();
                    // With the resolver set to null, Load does not fetch external resources that
                    // the file refers to.
                    doc.XmlResolver = null;
                    doc.Load(dialog.FileName);

                    // Everything is cleared before the root is checked, so only blocks listed in
                    // the file end up selected. A rejected or unreadable file leaves the tree
                    // fully deselected, and the catch below reports the error.
                    OnDeselectAll(null, null);

                    // These are set before the root is checked, so even a rejected file leaves
                    // BlockTag and BlockNameTag at "Function" and "Name".
                    this.BlockTag = "Function";
                    this.BlockNameTag = "Name";

                    // DocumentElement.Name includes any prefix, so only the literal names
                    // "sd:Controller" and "Features" are accepted.
                    if (doc.DocumentElement == null || (doc.DocumentElement.Name != "sd:Controller" && doc.DocumentElement.Name != "Features"))
                    {
                        throw new ApplicationException(Localizable.StrUnexpectedContent);
                    }

                    // The root's name and namespace are remembered so that export writes the same
                    // root element back.
                    this.RootTag = doc.DocumentElement.Name;
                    this._rootNamespace = doc.DocumentElement.NamespaceURI;

                    // Only the first IEC61131 child, matched case-insensitively, is looked at, and
                    // only the first Functions element inside it is loaded. If that IEC61131 has
                    // no Functions, nothing is selected, even when a later IEC61131 would have
                    // one.
                    foreach (XmlElement b in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
                    {
                        if (string.Compare(b.Name, "IEC61131", true) == 0)
                        {
                            foreach (XmlElement c in b.ChildNodes.OfType<XmlElement>())
                            {
                                if (string.Compare(c.Name, "Functions", true) == 0)
                                {
                                    this.LoadFromXml(c);
                                    break;
                                }
                            }
                            break;
                        }
                    }
                }
                catch (Exception exp)
                {
                    MPErrorReport.ReportError(this, "Error", exp);
                }
            }
        }

        /// <summary>
        /// Saves the current selection as Root/IEC61131/Functions in the chosen file, overwriting
        /// it. Errors are reported through MPErrorReport.
        /// </summary>
        private void OnExportStaticData(object sender, RoutedEventArgs e)
        {
            FileSaveDialog dialog = new FileSaveDialog("Export");

            dialog.Filter = Localizable.StrXmlFiles + "|*.xml";

            if (dialog.ShowDialog() == true)
            {
                try
                {
                    using (FileStream fs = new FileStream(dialog.FileName, FileMode.Create, FileAccess.ReadWrite))
                    {
                        using (XmlTextWriter writer = new XmlTextWriter(fs, Encoding.UTF8))
                        {
                            writer.Formatting = Formatting.Indented;
                            writer.Indentation = 4;
                            writer.WriteStartDocument();

                            // Without a prior import, the root defaults to "Features" and
                            // _rootNamespace is empty.
                            if (string.IsNullOrEmpty(this.RootTag))
                            {
                                this.RootTag = "Features";
                            }

                            this.BlockTag = "Function";
                            this.BlockNameTag = "Name";
                            // LibTag and LibNameTag are cleared, so SaveAsXml writes no
                            // library-name attribute in this export.
                            this.LibTag = string.Empty;
                            this.LibNameTag = string.Empty;

                            // "sd:Controller" splits into prefix "sd" and local name "Controller",
                            // bound to the stored namespace. A name with no colon, or with more
                            // than one, is written whole.
                            var rootParts = this.RootTag.Split(':');
                            if (rootParts.Length == 2)
                            {
                                writer.WriteStartElement(rootParts[0], rootParts[1], this._rootNamespace);
                            }
                            else
                            {
                                writer.WriteStartElement(this.RootTag, this._rootNamespace);
                            }
                            writer.WriteStartElement("IEC61131");
                            writer.WriteStartElement("Functions");
                            SaveAsXml(writer);
                            // The three end calls close Functions, IEC61131 and the root, in that
                            // order.
                            writer.WriteEndElement();
                            writer.WriteEndElement();
                            writer.WriteEndElement();

                            writer.Flush();
                            writer.WriteEndDocument();
                        }
                    }
                }
                catch (Exception exp)
                {
                    MPErrorReport.ReportError(this, "Error", exp);
                }
            }
        }

        /// <summary>
        /// Opens the folder picker at the current input path and stores the new folder only if the
        /// user confirms.
        /// </summary>
        private void ChooseFunctionBlockInput_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog("IECResources");
            dialog.SelectedPath = FunctionBlocksInput;

            if (dialog.ShowDialog() == true)
            {
                FunctionBlocksInput = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// Proposes the current output path, and replaces it only if the dialog returns true.
        /// </summary>
        private void ChooseFunctionBlockOutput_Click(object sender, RoutedEventArgs e)
        {
            FileSaveDialog dialog = new FileSaveDialog(string.Empty);

            dialog.FileName = FunctionBlocksOutput;
            dialog.Filter = Localizable.StrXmlFiles + "|*.xml";

            if (dialog.ShowDialog(this) == true)
            {
                FunctionBlocksOutput = dialog.FileName;
            }
        }

        /// <summary>
        /// Only one existing file can be chosen. A cancelled dialog leaves CompilerMessagesInput
        /// unchanged.
        /// </summary>
        private void ChooseCompilerMessagesInput_Click(object sender, RoutedEventArgs e)
        {
            FileOpenDialog dialog = new FileOpenDialog(string.Empty);
            dialog.FileName = CompilerMessagesInput;
            dialog.Filter = Localizable.StrAllFiles + "|*.*";
            dialog.Multiselect = false;
            dialog.CheckFileExists = true;
            if (dialog.ShowDialog(this) == true)
            {
                CompilerMessagesInput = dialog.FileName;
            }
        }

        private void ChooseCompilerMessagesOutput_Click(object sender, RoutedEventArgs e)
        {
            FileSaveDialog dialog = new FileSaveDialog(string.Empty);

            dialog.FileName = CompilerMessagesOutput;
            dialog.Filter = Localizable.StrXmlFiles + "|*.xml";

            if (dialog.ShowDialog(this) == true)
            {
                CompilerMessagesOutput = dialog.FileName;
            }
        }

        /// <summary>
        /// Checks the input and output paths in order and reports the first problem as an error. A
        /// run that starts shows either the generated XML or, if writing failed, the exception text
        /// in CompilerMessages.
        /// </summary>
        private void GenerateCompilerMessages_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(CompilerMessagesInput))
                {
                    throw new ApplicationException(Localizable.StrInputPathEmpty);
                }

                if (!File.Exists(CompilerMessagesInput))
                {
                    throw new ApplicationException(Localizable.StrInputPathDoesNotExist);
                }

                if (string.IsNullOrEmpty(CompilerMessagesOutput))
                {
                    throw new ApplicationException(Localizable.StrOutputPathEmpty);
                }

                CompilerMessages = CompilerMessagesWriter.Write(CompilerMessagesInput, CompilerMessagesOutput);
            }
            catch (Exception exception)
            {
                MPErrorReport.ReportError(this, Localizable.StrError, exception);
            }
        }

        /// <summary>
        /// Runs the same checks against a folder input and then passes both paths to
        /// FunctionBlocksWriter.Write. Failures inside the writer come back as text in
        /// FunctionBlocks rather than through the error report.
        /// </summary>
        private void GenerateFunctionBlocks_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(FunctionBlocksInput))
                {
                    throw new ApplicationException(Localizable.StrInputPathEmpty);
                }

                if (!Directory.Exists(FunctionBlocksInput))
                {
                    throw new ApplicationException(Localizable.StrInputPathDoesNotExist);
                }

                if (string.IsNullOrEmpty(FunctionBlocksOutput))
                {
                    throw new ApplicationException(Localizable.StrOutputPathEmpty);
                }

                FunctionBlocks = FunctionBlocksWriter.Write(FunctionBlocksInput, FunctionBlocksOutput);
            }
            catch (Exception exception)
            {
                MPErrorReport.ReportError(this, Localizable.StrError, exception);
            }
        }
        #endregion

        #endregion
    }
}
