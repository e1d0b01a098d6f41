/*
 * Keeps the HMI designer's component libraries: each library is an XML file whose categories and
 * items are loaded into toolbox objects, and its images, previews and icons sit in a resource
 * folder beside that file. A static manager is built on first use of the class. It unpacks the
 * bundled standard pack into the data folder if needed, then loads every library XML from that
 * folder and from each subfolder of the custom library folder, merging each library's WPF
 * resources into one shared dictionary. Library files are read through Load and written back
 * through Save, both using the same element and attribute names. File deletes and replaces are
 * queued as marker files and applied only when a folder is next loaded.
 */
namespace Jalvador.PlugIns.HMIDesigner.ComponentLib {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media.Imaging;
    using System.Xml;
    using Jalvador.HMIComponents;
    using Jalvador.PlugIns.HMIDesigner.Properties;
    using Jalvador.SharedLibrary;
    using Jalvador.SharedLibrary.Pack;
    using Jalvador.SharedLibrary.ToolBox;
    using Jalvador.TGDLib;
    using static Jalvador.TGDLib.TGDData;
    using OwnResources = Jalvador.HMIComponents.Editor.Resources;

    using ICSharpCode.SharpZipLib.Zip;

    public class HMIComponentLibrary {
        /// <summary>
        /// XML element and attribute names shared by the reader and the writer, so a saved library
        /// loads back with the same structure.
        /// </summary>
        private const string _keyLibrary = "HMIComponentLib";
        private const string _keyCategory = "category";
        private const string _keyItem = "item";
        private const string _keyId = "id";
        private const string _keyCustomName = "customName";
        private const string _keyComponent = "component";
        private const string _keyResources = "resources";
        private const string _keyImages = "images";
        private const string _keyImage = "image";
        private const string _keySource = "source";
        private const string _keyCrc32 = "crc32";
        private const string _keyDescription = "description";
        private const string _keyLocalization = "localization";
        private const string _keyCulture = "culture";

        /// <summary>
        /// Written as the VerMajor and VerMinor attributes of the root element on save; loading
        /// does not read them.
        /// </summary>
        private const int VersionMajor = 1;
        private const int VersionMinor = 1;

        public const int MaxComponentIconWidth = 48;
        public const int MaxComponentIconHeight = 48;
        public const int MaxCategoryIconWidth = 24;
        public const int MaxCategoryIconHeight = 24;

        /// <summary>
        /// Only files with this extension are enumerated as library documents in a library folder.
        /// </summary>
        internal static string FileExtension = ".xml";

        internal const string LibraryPackFileExtension = "tlbpck";

        private static string ComponentsLibFolder = "ComponentLib";

        private static string StdComponentsLib = "StdLib";

        internal const string StdLibraryPackFile = "HmiStdLib.tlbpck";

        /// <summary>
        /// Together with ComponentsLibFolder, names the data subfolder whose subdirectories each
        /// hold user-defined libraries.
        /// </summary>
        private static string CustomComponentsLibFolder = "CustomLib";
        /// <summary>
        /// Used both as the subfolder name and as the file base name of the per-user custom
        /// library.
        /// </summary>
        private static string s_MyCustomLibraryFileName = "MyCustomLibrary";

        /// <summary>
        /// Collection of all loaded libraries that keeps LibraryWpfResources in step with its
        /// contents: each added library's ResourceDictionary is merged in, and each removed one is
        /// taken out again.
        /// </summary>
        public class ComponentLibraryManager : ObservableCollectionEx<HMIComponentLibrary> {
            ResourceDictionary _wpfResources = new ResourceDictionary();
            public ResourceDictionary LibraryWpfResources {
                get {
                    return _wpfResources;
                }
            }

            /// <summary>
            /// The standard library is loaded first, as not user-defined, and only when its pack
            /// was found; custom libraries follow, flagged as user-defined.
            /// </summary>
            public ComponentLibraryManager() {
                var path = UnpackStdLibrary();
                if (path != null) {
                    LoadComponentLibrariesFromFolder(Path.Combine(Path.GetDirectoryName(typeof(HMIToolBoxHelper).Assembly.Location), ComponentsLibFolder, path), this, false);
                }
                LoadComponentLibraries(GetCustomLibFolder(null), this, true);
            }

            protected override void
            OnCollectionChanging(NotifyCollectionChangingEventArgs e) {
                // Items are looked up by StartIndex plus offset, so a bulk change of several items
                // merges or removes each of their dictionaries; libraries whose ResourceDictionary
                // is null are skipped.
                if (e.Action == NotifyCollectionChangingAction.Add) {
                    for (int i = 0; i < e.Count; i++) {
                        var rd = this[i + e.StartIndex].ResourceDictionary;
                        if (rd != null)
                            _wpfResources.MergedDictionaries.Add(rd);
                    }
                }
                else if (e.Action == NotifyCollectionChangingAction.Remove) {
                    for (int i = 0; i < e.Count; i++) {
                        var rd = this[i + e.StartIndex].ResourceDictionary;
                        if (rd != null)
                            _wpfResources.MergedDictionaries.Remove(rd);
                    }
                }
                base.OnCollectionChanging(e);
            }
        }

        public string Name {
            get;
            set;
        }

        public string Id {
            get;
            private set;
        }

        public bool IsUserDefined {
            get;
            private set;
        }

        public string ResourceFolder {
            get;
            private set;
        }

        public string FileName {
            get;
            set;
        }

        public ResourceDictionary ResourceDictionary {
            get;
        } = new ResourceDictionary();

        public ObservableCollectionEx<HMIComponentLibraryToolBoxCategory> Categories {
            get;
            private set;
        } = new ObservableCollectionEx<HMIComponentLibraryToolBoxCategory>();

        public static ComponentLibraryManager ComponentLibraries {
            get;
        } = new ComponentLibraryManager();

        /// <summary>
        /// A resource folder is required because image, preview and icon paths are all resolved
        /// against it; name and id may be null and are filled in by Load.
        /// </summary>
        public HMIComponentLibrary(string resourceFolder, bool userDefined, string name, string id) {
            if (resourceFolder == null) {
                throw new ArgumentNullException("resourceFolder");
            }
            ResourceFolder = resourceFolder;
            IsUserDefined = userDefined;
            Name = name;
            Id = id;
        }

        public void Load(string file, UknownXmlNodeHandler issueReport) {
            // The file is opened with FileShare.None, so no other process can write it while it is
            // parsed.
            using (Stream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None)) {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(stream);
                // Only a root named HMIComponentLib sets FileName and is parsed; any other root is
                // passed to the issue handler and the library stays empty.
                if (xmlDoc.DocumentElement.Name == _keyLibrary) {
                    FileName = file;
                    Load(xmlDoc.DocumentElement, issueReport);
                }
                else {
                    SafeReportIssue(issueReport, xmlDoc.DocumentElement, null);
                }
                stream.Close();
            }
        }

        private void Load(XmlElement libraryNode, UknownXmlNodeHandler issueReport) {
            // Clears the resource dictionary before parsing, but categories read here are appended
            // to any already in Categories.
            if (ResourceDictionary != null) {
                ResourceDictionary.Clear();
            }

            string name;
            var id = libraryNode.GetAttribute(_keyId);
            Id = id;
            name = libraryNode.GetAttribute(_keyCustomName);
            // A customName attribute takes priority; without one, the display name comes from the
            // standard resources under "name" plus the id, so an id of "X" looks up "nameX".
            if (string.IsNullOrEmpty(name)) {
                name = HMIComponentLibraryStandard.ResourceManager.GetString("name" + id);
            }
            Name = name;

            // Only category children are parsed; any other element goes to the issue handler
            // rather than failing the load.
            foreach (XmlElement element in libraryNode.ChildNodes.OfType<XmlElement>()) {
                if (string.Compare(element.Name, _keyCategory) == 0) {
                    var cat = LoadCategory(element, issueReport);
                    Categories.Add(cat);
                }
                else {
                    SafeReportIssue(issueReport, element, null);
                }
            }
        }

        /// <summary>
        /// Loads an image file and registers it as a WPF resource.
        /// </summary>
        public static ResourceKey RegisterImageFileAsWpfResource(string key, ResourceDictionary rd, string imageFile) {
            // Returns null when the key is null or the file is missing, so callers must handle a
            // missing resource key.
            if (key != null && File.Exists(imageFile))
            {
                var bitmapImage = new BitmapImage(new Uri("file:///" + imageFile));
                return RegisterImageFileAsWpfResource(key, rd, bitmapImage);
            }
            return null;
        }

        public static ResourceKey RegisterImageFileAsWpfResource(string key, ResourceDictionary rd, BitmapImage image) {
            if (key != null && image != null) {
                // The key is a ComponentResourceKey with a null type id, wrapping the given
                // string; assigning it replaces any image already stored under an equal key.
                var rkey = new ComponentResourceKey(null, key);
                rd[rkey] = image;
                return rkey;
            }
            return null;
        }

        /// <summary>
        /// Both helpers throw ApplicationException, which ends the whole load; library folder
        /// loading catches it and skips that file.
        /// </summary>
        private static void ThrowMissing(string keyName) {
            throw new ApplicationException(string.Format(Localizable.StrNo_0_Specified, keyName));
        }

        private static void ThrowDuplicated(string keyName, string value) {
            throw new ApplicationException(string.Format(Localizable.StrDuplicated_0_Detected_, keyName, value));
        }

        /// <summary>
        /// Builds one toolbox category: the id attribute is required, and the icon is read from
        /// "&lt;id&gt;.png" in the resource folder when that file exists.
        /// </summary>
        private HMIComponentLibraryToolBoxCategory LoadCategory(XmlElement catNode, UknownXmlNodeHandler issueReport) {
            var items = new Dictionary<string, HMIToolBoxLibraryComponent>();
            var id = catNode.GetAttribute(_keyId);
            if (string.IsNullOrEmpty(id)) {
                ThrowMissing(_keyId);
            }

            string name;
            name = catNode.GetAttribute(_keyCustomName);
            // Same name rule as the library: customName first, then the standard resource "name"
            // plus id.
            if (string.IsNullOrEmpty(name)) {
                name = HMIComponentLibraryStandard.ResourceManager.GetString("name" + id);
            }

            var cat = new HMIComponentLibraryToolBoxCategory(name, this, new ObservableCollectionEx<IToolBoxComponent>(), id, LoadIcon(id));
            foreach (XmlElement element in catNode.ChildNodes.OfType<XmlElement>()) {
                if (string.Compare(element.Name, _keyItem) == 0) {
                    LoadItem(element, items, cat, issueReport);
                }
                else {
                    SafeReportIssue(issueReport, element, null);
                }
            }
            // Items are gathered in a dictionary keyed by id so that duplicates can be found, then
            // added to the category in one bulk call.
            cat.Components.BulkAdd(items.Values);
            return cat;
        }

        /// <summary>
        /// Parses one item element into a toolbox component and stores it under its id; a missing
        /// or repeated id throws, which aborts the library load.
        /// </summary>
        private void LoadItem(XmlElement itemNode, Dictionary<string, HMIToolBoxLibraryComponent> items, HMIComponentLibraryToolBoxCategory category, UknownXmlNodeHandler issueReport) {
            var id = itemNode.GetAttribute(_keyId);
            if (string.IsNullOrEmpty(id)) {
                ThrowMissing(_keyId);
            }

            if (items.ContainsKey(id)) {
                ThrowDuplicated(_keyId, id);
            }

            List<KeyValuePair<string, string>> tooltip = null;
            OwnResources resources = null;
            ComponentDescriptor compageDesc = null;
            HMIToolBoxLibraryComponent item;

            // Resources, component and description children may each be absent, leaving resources,
            // descriptor or tooltip null; a later child of the same kind overwrites an earlier
            // one.
            foreach (XmlElement element in itemNode.ChildNodes.OfType<XmlElement>()) {
                if (string.Compare(element.Name, _keyResources) == 0) {
                    LoadResources(element, out resources, issueReport);
                }
                else if (string.Compare(element.Name, _keyComponent) == 0) {
                    compageDesc = new ComponentDescriptor();
                    compageDesc.ReadFromXML(element, issueReport);
                }
                else if (string.Compare(element.Name, _keyDescription) == 0) {
                    LoadDescriptions(element, out tooltip, issueReport);
                }
                else {
                    SafeReportIssue(issueReport, element, null);
                }
            }

            // Name order differs from categories: the standard resource string wins over
            // customName, and the descriptor's name is used only if both are empty, which needs a
            // component element to be present.
            string name = HMIComponentLibraryStandard.ResourceManager.GetString("name" + id);
            if (string.IsNullOrEmpty(name)) {
                name = itemNode.GetAttribute(_keyCustomName);
                if (string.IsNullOrEmpty(name)) {
                    name = compageDesc.Name;
                }
            }

            // The preview is "<id>.preview.png" in the resource folder, passed on as an absolute
            // file URI, or as null when the file is missing.
            var previewFile = Path.Combine(ResourceFolder, GeneratePreviewFileName(id));
            if (File.Exists(previewFile)) {
                previewFile = "file:///" + previewFile;
            }
            else {
                previewFile = null;
            }

            item = new HMIToolBoxLibraryComponent(category, compageDesc, name, resources, previewFile != null ? new Uri(previewFile, UriKind.Absolute) : null, id, tooltip);
            items[id] = item;
        }

        /// <summary>
        /// Only an images child is recognised; resources stay null when there is no images element
        /// or it holds no image entries.
        /// </summary>
        private void LoadResources(XmlElement resNode, out OwnResources resources, UknownXmlNodeHandler issueReport) {
            List<OwnResources.Image> images = null;
            foreach (XmlElement element in resNode.ChildNodes.OfType<XmlElement>()) {
                if (Equals(element.Name, _keyImages)) {
                    LoadImages(element, out images, issueReport);
                }
                else {
                    SafeReportIssue(issueReport, element, null);
                }
            }

            resources = images != null ? new OwnResources() { ImageSources = images } : null;

        }

        /// <summary>
        /// Always returns a list, even an empty one; each localization element gives a pair of its
        /// culture attribute and its text, and a missing culture gives an empty key.
        /// </summary>
        private void LoadDescriptions(XmlElement resNode, out List<KeyValuePair<string, string>> descriptions, UknownXmlNodeHandler issueReport) {
            descriptions = new List<KeyValuePair<string, string>>();

            foreach (XmlElement element in resNode.ChildNodes.OfType<XmlElement>()) {
                if (Equals(element.Name, _keyLocalization)) {
                    var k = element.GetAttribute(_keyCulture);
                    descriptions.Add(new KeyValuePair<string, string>(k, element.InnerText));
                }
                else {
                    SafeReportIssue(issueReport, element, null);
                }
            }
        }

        /// <summary>
        /// Returns null rather than an empty list when no image element is found, so LoadResources
        /// leaves the item with no resources.
        /// </summary>
        private void LoadImages(XmlElement imgsNode, out List<OwnResources.Image> images, UknownXmlNodeHandler issueReport) {
            List<OwnResources.Image> imgs = null;
            foreach (XmlElement element in imgsNode.ChildNodes.OfType<XmlElement>()) {
                if (string.Compare(element.Name, _keyImage) == 0) {
                    var source = element.GetAttribute(_keySource);
                    if (imgs == null) {
                        imgs = new List<OwnResources.Image>();
                    }
                    // The crc32 attribute is optional and defaults to 0; a value that is present
                    // but not a valid long throws ApplicationException.
                    long crc32 = 0;
                    var crc32Val = element.GetAttribute(_keyCrc32);
                    if (!string.IsNullOrEmpty(crc32Val) && !long.TryParse(crc32Val, out crc32)) {
                        throw new ApplicationException();
                    }

                    // The source is stored as a plain file name and resolved against the resource
                    // folder here, matching the writer, which saves only Path.GetFileName.
                    string path = Path.Combine(ResourceFolder, source);
                    imgs.Add(new OwnResources.Image(path, crc32));
                }
                else {
                    SafeReportIssue(issueReport, element, null);
                }
            }

            images = imgs;
        }

        public void Save(string fileName = null) {
            // FileMode.Create truncates an existing file; without an argument the library is
            // written back to the FileName it was loaded from or given.
            using (Stream stream = new FileStream(fileName ?? FileName, FileMode.Create, FileAccess.ReadWrite)) {
                using (TGDXmlWriter xml = new TGDXmlWriter(stream)) {
                    xml.WriteStartDocument();
                    SaveToXml(xml);
                    xml.WriteEndDocument();
                }
            }
        }

        private void SaveToXml(IXmlWriter xml) {
            xml.WriteStartElement(_keyLibrary);
            xml.WriteAttributeString("xmlns", "belladex:hmi:tgd");
            xml.WriteAttributeString("VerMajor", VersionMajor.ToString());
            xml.WriteAttributeString("VerMinor", VersionMinor.ToString());
			xml.WriteAttributeString(_keyId, Id);
            // An empty name is left out, so on reload the name comes from the standard resources
            // again.
            if (!string.IsNullOrEmpty(Name)) {
                xml.WriteAttributeString(_keyCustomName, Name);
            }

            foreach (var cat in Categories) {
                WriteCategoryToXml(cat, xml);
            }

            xml.WriteEndElement();
        }

        private void WriteCategoryToXml(HMIComponentLibraryToolBoxCategory c, IXmlWriter xml) {
            xml.WriteStartElement(_keyCategory);
            xml.WriteAttributeString(_keyId, c.Id);
            if (!string.IsNullOrEmpty(c.Name)) {
                xml.WriteAttributeString(_keyCustomName, c.Name);
            }

            foreach (HMIToolBoxLibraryComponent item in c.Components) {
                WriteItemToXml(item, xml);
            }

            xml.WriteEndElement();
        }

        private void WriteItemToXml(HMIToolBoxLibraryComponent item, IXmlWriter xml) {
            xml.WriteStartElement(_keyItem);
            xml.WriteAttributeString(_keyId, item.Id);
            // customName is written only when it differs from the component's own name, which
            // keeps plain items tied to the component name.
            if (!string.IsNullOrEmpty(item.Name) && item.Name != item.ComponentName) {
                xml.WriteAttributeString(_keyCustomName, item.Name);
            }

            WriteItemResourcesToXml(item.Resources, xml);

            // The version passed to the component writer is always null here.
            Version ver = null;
            var cd = item.ComponentDescriptor as ComponentDescriptor;
            if (cd != null) {
                cd.WriteToXML(xml, ver, true, null);
            }

            // The description element is written even when an item has no descriptions; the reader
            // then returns an empty list.
            xml.WriteStartElement(_keyDescription);
            foreach (var k in item.Descriptions) {
                xml.WriteStartElement(_keyLocalization);
                xml.WriteAttributeString(_keyCulture, k.Key);
                xml.WriteValue(k.Value);
                xml.WriteEndElement();
            }
            xml.WriteEndElement();

            xml.WriteEndElement();
        }

        /// <summary>
        /// Null resources write nothing, which matches the reader leaving resources null when the
        /// element is absent.
        /// </summary>
        private void WriteItemResourcesToXml(OwnResources resource, IXmlWriter xml) {
            if (resource != null) {
                xml.WriteStartElement(_keyResources);
                xml.WriteStartElement(_keyImages);
                foreach (var img in resource.ImageSources) {
                    xml.WriteStartElement(_keyImage);
                    xml.WriteAttributeString(_keySource, Path.GetFileName(img.File));
                    xml.WriteAttributeString(_keyCrc32, img.Crc32.ToString());
                    xml.WriteEndElement();
                }
                xml.WriteEndElement();
                xml.WriteEndElement();
            }
        }


        /// <summary>
        /// Builds "&lt;id&gt;.preview.png", for example "abc" gives "abc.preview.png"; a given path
        /// is joined in front.
        /// </summary>
        public static string GeneratePreviewFileName(string id, string path = null) {
            var name = id + ".preview.png";
            if (path != null) {
                return Path.Combine(path, name);
            }
            return name;
        }

        /// <summary>
        /// Same pattern as the preview name without the ".preview" part, for example "abc" gives
        /// "abc.png".
        /// </summary>
        public static string GenerateIconFileName(string id, string path = null) {
            var name = id + ".png";
            if (path != null) {
                return Path.Combine(path, name);
            }
            return name;
        }

        /// <summary>
        /// Lets loaders run with a null handler: unknown nodes are then ignored without any report.
        /// </summary>
        private static void SafeReportIssue(UknownXmlNodeHandler issueReport, XmlNode node, string context) {
            if (issueReport != null) {
                issueReport(node, context);
            }
        }

        /// <summary>
        /// Adds an image file to the resource folder, reusing an existing copy when any item
        /// already holds an image with the same CRC32, and returns the path and CRC32 that an item
        /// should refer to.
        /// </summary>
        internal OwnResources.Image RegisterImage(string imageFilePath) {

            long crc32;
            int width, height;
            long size;
            DateTime modified;
            // Only the CRC32 from the image info is used below; width, height, size and date are
            // discarded.
            ImageTools.GetImageInfo(imageFilePath, "c", out width, out height, out size, out modified, out crc32);

            string newName = Path.GetFileName(imageFilePath);
            var name = newName;

            var sameName = false;

            // Check for existing image
            foreach (var cat in Categories) {
                foreach (HMIToolBoxLibraryComponent component in cat.Components) {
                    if (component.Resources != null) {
                        // A CRC32 match returns the existing file at once without copying, so
                        // identical images are stored only once across the library.
                        var img = component.Resources.ImageSources.FirstOrDefault(x => x.Crc32 == crc32);
                        if (img != null) {
                            // found
                            return new OwnResources.Image(img.File, crc32);
                        }
                        else {
                            // check if same name (but different crc32)
                            sameName |= component.Resources.ImageSources.Any(x => x.MatchFileOnly(newName));
                        }
                    }
                }
            }

            // A different image with the same file name gets a hex counter prefix starting at 10,
            // for example "A-pic.png", then "B-pic.png", until no such file is in the resource
            // folder.
            if (sameName) {
                // image with same name and different crc32 found
                // -> create new unique name
                for (uint i = 10; ; i++) {
                    var finalNewName = string.Format("{0:X}-{1}", i, name);
                    newName = finalNewName;
                    if (!File.Exists(Path.Combine(ResourceFolder, finalNewName))) {
                        break;
                    }
                }
            }

            // When no name clash is seen, the original file name is kept even if that file is
            // already in the folder; the copy below overwrites it.
            var result = new OwnResources.Image(Path.Combine(ResourceFolder, newName), crc32);

            // Copy image
            File.Copy(imageFilePath, result.File, true);

            return result;
        }

        /// <summary>
        /// A null target name keeps the source file name; an existing file of the same name in the
        /// resource folder is overwritten.
        /// </summary>
        public void AddResourceFile(string filePath, string targetName) {
            if (targetName == null) {
                targetName = Path.GetFileName(filePath);
            }
            File.Copy(filePath, Path.Combine(ResourceFolder, targetName), true);
        }

        /// <summary>
        /// The "B" format gives braces around the hyphenated GUID, for example "{0A1B...}",
        /// upper-cased after formatting.
        /// </summary>
        public static string GererateNewGuid() {
            return Guid.NewGuid().ToString("B").ToUpperInvariant();
        }

        /// <summary>
        /// Categories are matched by display name, not id; a new category gets a fresh GUID id and
        /// no icon, and is appended to Categories.
        /// </summary>
        public HMIComponentLibraryToolBoxCategory GetOrCreateCategory(string categoryName) {
            var ret = Categories.FirstOrDefault(x => x.Name == categoryName);
            if (ret == null) {
                var id = GererateNewGuid();
                ret = new HMIComponentLibraryToolBoxCategory(categoryName, this, new ObservableCollectionEx<IToolBoxComponent>(), id, null);
                Categories.Add(ret);
            }
            return ret;
        }

        /// <summary>
        /// Returns the data folder holding the unpacked standard library, or null when the pack is
        /// not installed next to the assembly.
        /// </summary>
        private static string UnpackStdLibrary() {
            var file = Path.Combine(Path.GetDirectoryName(typeof(HMIToolBoxHelper).Assembly.Location), ComponentsLibFolder, StdComponentsLib, StdLibraryPackFile);
            if (File.Exists(file)) {
                var targetFolder = RootItem.GetDataPath(Path.Combine(ComponentsLibFolder, StdComponentsLib));
                if (!Directory.Exists(targetFolder)) {
                    Directory.CreateDirectory(targetFolder);
                }

                var spi = SimplePackInfo.CreateFor(file);
                // The marker file sits beside the target folder, named after it plus ".unpack",
                // and records the pack info of the last extraction.
                var unpackmarkerFile = targetFolder + ".unpack";
                var spiTgt = SimplePackInfo.Load(unpackmarkerFile);
                // The folder is cleared and re-extracted only when the installed pack no longer
                // matches the marker, so unchanged packs are not unpacked again on each start.
                if (!spi.Match(spiTgt)) {
                    DirectoryCleanupList.CleanupFolder(targetFolder);
                    var fz = new FastZip();
                    fz.ExtractZip(file, targetFolder, null);
                    spi.Write(unpackmarkerFile);
                }

                return targetFolder;
            }

            return null;
        }

        /// <summary>
        /// An empty or null folder gives the root custom library folder; otherwise the named
        /// subfolder below it.
        /// </summary>
        private static string GetCustomLibFolder(string folder) {
            if (!string.IsNullOrEmpty(folder)) {
                return RootItem.GetDataPath(Path.Combine(ComponentsLibFolder, CustomComponentsLibFolder, folder));
            }
            else {
                return RootItem.GetDataPath(Path.Combine(ComponentsLibFolder, CustomComponentsLibFolder));
            }
        }

        /// <summary>
        /// Queued replace and delete markers are applied first so the XML files read next are
        /// current; every library file in the folder shares that folder as its resource folder.
        /// </summary>
        private static void LoadComponentLibrariesFromFolder(string libFolder, ObservableCollection<HMIComponentLibrary> componentLibraries, bool isUserDefined) {
            if (Directory.Exists(libFolder)) {
                RunFolderCleanup(libFolder);

                foreach (string file in Directory.EnumerateFiles(libFolder, "*" + FileExtension)) {
                    // Any failure while loading one file, such as a missing id or malformed XML,
                    // drops only that library; the rest still load.
                    try {
                        HMIComponentLibrary library = new HMIComponentLibrary(libFolder, isUserDefined, null, null);
                        library.Load(file, null);
                        componentLibraries.Add(library);
                    }
                    catch (Exception) {
					}
                }
            }
        }

        /// <summary>
        /// Only direct subdirectories are scanned, one library folder each; files placed directly
        /// in the root custom folder are not loaded.
        /// </summary>
        private static void LoadComponentLibraries(string libPath, ObservableCollection<HMIComponentLibrary> componentLibraries, bool isUserDefined) {
            if (Directory.Exists(libPath)) {
                foreach (var dir in Directory.EnumerateDirectories(libPath)) {
                    LoadComponentLibrariesFromFolder(dir, componentLibraries, isUserDefined);
                }
            }
        }

        /// <summary>
        /// Looks up the per-user custom library by its full file path and, if missing, creates an
        /// empty one with a new GUID id and adds it to ComponentLibraries; nothing is written to
        /// disk here.
        /// </summary>
        public static HMIComponentLibrary GetMyCustomLibrary() {

            var myCustomLibPath = GetCustomLibFolder(s_MyCustomLibraryFileName);
            var myCustomLibFileName = Path.Combine(myCustomLibPath, s_MyCustomLibraryFileName + FileExtension);
            var library = ComponentLibraries.FirstOrDefault(x => x.FileName == myCustomLibFileName);
            if (library == null) {
				var id = GererateNewGuid();
                library = new HMIComponentLibrary(myCustomLibPath, true, Localizable.StrCustomLibrary, id);
                library.FileName = myCustomLibFileName;
                ComponentLibraries.Add(library);
			}

            return library;
        }

        internal void RegisterFileDelete(string localPath) {
            try {
                // The unchecked cast turns a negative TickCount into a large positive number, so
                // the marker name holds only digits and matches the cleanup pattern; for example
                // -1 becomes 4294967295.
                var t = unchecked((uint)Environment.TickCount);
                // Creates an empty "<path>.<tick>.delete" marker; the real delete happens in
                // RunFolderCleanup when the folder is next loaded, and any error is swallowed.
                using (File.Create(string.Format("{0}.{1}.delete", localPath, t))) { }
            }
            catch(Exception) { }
        }

        /// <summary>
        /// Copies the new content to "&lt;path&gt;.&lt;tick&gt;.replace" and returns that path, or
        /// null on any failure; the target is swapped in during the next cleanup.
        /// </summary>
        internal string RegisterFileReplace(string localPath, string sourcePath) {
            try {
                var t = unchecked((uint)Environment.TickCount);
                var path = string.Format("{0}.{1}.replace", localPath, t);
                File.Copy(sourcePath, path, true);
                return path;
            }
            catch(Exception) { }
            return null;
        }

        /// <summary>
        /// Applies queued markers in a folder: for "a.png.123.delete" the groups are target
        /// "a.png", tick "123" and kind "delete".
        /// </summary>
        private static void RunFolderCleanup(string folder) {
            // cleanup
            var regex = new System.Text.RegularExpressions.Regex(@"(.*)\.(\d+)\.(replace|delete)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            var deleteFiles = new List<string>();
            deleteFiles.AddRange(Directory.GetFiles(folder, "*.replace"));
            deleteFiles.AddRange(Directory.GetFiles(folder, "*.delete"));
            if (deleteFiles.Count > 0) {

                // Files that do not match the pattern are skipped and left in place.
                var deleteFilesInfo = new List<Tuple<long, string, string>>(deleteFiles.Count);
                foreach (var f in deleteFiles) {
                    var m = regex.Match(f);
                    if (m.Success) {
                        deleteFilesInfo.Add(new Tuple<long, string, string>(long.Parse(m.Groups[2].Value), m.Groups[1].Value, f));
                    }
                }

                // sort in order 'oldest -> newest'
                deleteFilesInfo.Sort((x, y) => x.Item1.CompareTo(y.Item1));

                // The first exception stops all processing, and markers not yet handled stay on
                // disk for the next load.
                try {
                    foreach (var v in deleteFilesInfo) {
                        if (v.Item3.EndsWith(".delete", StringComparison.OrdinalIgnoreCase)) {
                            if (File.Exists(v.Item2)) {
                                File.Delete(v.Item2);
                            }
                            File.Delete(v.Item3);
                        }
                        else if (v.Item3.EndsWith(".replace", StringComparison.OrdinalIgnoreCase)) {
                            if (File.Exists(v.Item2)) {
                                File.Delete(v.Item2);
                            }
                            // The old target is deleted first because File.Move fails when the
                            // destination exists.
                            File.Move(v.Item3, v.Item2);
                        }
                    }
                }
                catch(Exception) { }
            }
        }

        /// <summary>
        /// Both overloads look for "&lt;id&gt;.png" in the resource folder and return null when it
        /// is missing; this one takes the id from a toolbox item.
        /// </summary>
        internal BitmapImage LoadIcon(IToolBoxItem item) {
            var name = GenerateIconFileName(item.Id, ResourceFolder);
            if (File.Exists(name)) {
                return new BitmapImage(new Uri("file:///" + name));
            }
            return null;
        }

        internal BitmapImage LoadIcon(string id) {
            var name = GenerateIconFileName(id, ResourceFolder);
            if (File.Exists(name)) {
                return new BitmapImage(new Uri("file:///" + name));
            }
            return null;
        }

        /// <summary>
        /// Scales the image file in place only when it exceeds the limits; the result is saved
        /// after the source bitmap is disposed, because a System.Drawing bitmap keeps its file open
        /// while alive.
        /// </summary>
        public static void EnsureIconSize(string srcFile, int maxWidth, int maxHeight) {
            System.Drawing.Bitmap newbmp = null;
            using (var bmp = new System.Drawing.Bitmap(srcFile)) {
                var scaled = EnsureIconSize(bmp, maxWidth, maxHeight);
                // The bitmap overload returns the same instance when no scaling is needed, so a
                // reference check tells whether a new image was made.
                if (scaled != bmp) {
                    newbmp = scaled;
                }
            }
            if (newbmp != null) {
                newbmp.Save(srcFile);
            }
        }

        /// <summary>
        /// Returns the input unchanged when both sides fit; otherwise scales proportionally, for
        /// example 96x48 with a 48x48 limit is expected to give 48x24.
        /// </summary>
        public static System.Drawing.Bitmap EnsureIconSize(System.Drawing.Bitmap bmp, int maxWidth, int maxHeight) {
            if (bmp.Width > maxWidth || bmp.Height > maxHeight) {
                return ImageTools.ScaleProportional(bmp, maxWidth, maxHeight);
            }
            return bmp;
        }

        /// <summary>
        /// Same rule as the System.Drawing overload but for WPF bitmaps; the size is compared using
        /// the Width and Height properties.
        /// </summary>
        public static BitmapSource EnsureIconSize(BitmapSource bmp, int maxWidth, int maxHeight) {
            if (bmp.Width > maxWidth || bmp.Height > maxHeight) {
                return ImageTools.ScaleProportional(bmp, maxWidth, maxHeight);
            }
            return bmp;
        }

        /// <summary>
        /// Lazily chains the resource file pairs of each category in category order; it is
        /// re-evaluated on each enumeration, so it follows the current Categories.
        /// </summary>
        public IEnumerable<Tuple<string, string>> EnumResourceFiles() {
            foreach (var cat in Categories) {
                foreach (var r in cat.EnumResourceFiles()) {
                    yield return r;
                }
            }
        }
    }
}
