using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.HMIComponents;
using Jalvador.HMIComponents.Editor;
using Jalvador.PlugIns.HMIDesigner.Modbus;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.TGDLib;
using static Jalvador.CommunicationsLibrary.HMI_SERVER;
using Component = Jalvador.TGDLib.Component;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// A design (or a library) of the HMI designer: a project item whose file is the package the
    /// HMI client fetches from the controller (DesignPackage). Its pages and images live in the
    /// root's working folder while the project is open.
    /// </summary>
    public partial class DesignItem : ProjectItemBase
    {
        #region Constants

        /// <summary>
        /// File extensions of designs and of libraries (this build's own names).
        /// </summary>
        public const string DesignFileExtension = "HMI";
        public const string LibraryFileExtension = "HML";

        /// <summary>
        /// HMI local variables a client keeps (this build's own count).
        /// </summary>
        public const int DefaultHmiLocalVarCount = 256;

        /// <summary>
        /// The screen a new design is made for.
        /// </summary>
        public static readonly System.Drawing.Size DefaultScreenSize = new System.Drawing.Size(800, 480);

        /// <summary>
        /// The format a design is written in when no client tells a newer one (the HMI client's
        /// engine version).
        /// </summary>
        public static readonly Version DefaultCompatibility = DesignPackage.DefaultCompatibility;

        private const string _keyIgnoredLibrary = "IgnoredLibrary";
        private const string _keyAutoPurgeImages = "AutoPurgeImages";
        private const string _keyName = "Name";
        private const string ModbusEntrySuffix = ".modbus.xml";

        #endregion

        #region Private Data

        private readonly RootItem _owner;
        private readonly bool _isLibrary;
        private readonly ObservableCollection<PageItem> _pages = new ObservableCollection<PageItem>();
        private readonly ImageItemCollection _images;
        private readonly ObservableCollection<ConnectionInfo> _connectedDevices = new ObservableCollection<ConnectionInfo>();
        private readonly HMIDesign _device = new HMIDesign { ScreenSize = DefaultScreenSize };
        private LibraryReferences _libraries;
        private List<string> _ignoredLibraryNames;
        private Version _compatibility = DefaultCompatibility;
        private PrivateTGT _privateTGT;
        private MCValidator _mcValidator;
        private HmiModbusModelVM _modbusModel;
        private string _startupPage;
        private bool _contentModified;
        private bool _autoPurgeImages;
        private bool _fileNeedsUpload = true;

        #endregion

        #region Construction

        public DesignItem(IProject project, string name, ProgramStorage_t? storage, bool isLibrary)
            : base(project, name, isLibrary ? (ItemDescriptor)HMIDesignerPlugInAccessor.HMIRootFactory._libraryItemDescriptor : HMIDesignerPlugInAccessor.HMIRootFactory._designItemDescriptor, storage)
        {
            _isLibrary = isLibrary;
            _owner = RootItem.GetOrCreate(project);
            _images = new ImageItemCollection(this);
            RuntimeObjectID = HMIObjectIDGenerator.Generate();
            _device.PropertyChanged += (s, e) => NotifyPropertyChanged(nameof(Device));
            _owner.RegisterDesign(this);
        }

        #endregion

        #region Properties

        public RootItem Owner => _owner;

        public bool IsLibrary => _isLibrary;

        /// <summary>
        /// Identifier of the design while the program runs (find results keep it).
        /// </summary>
        public long RuntimeObjectID { get; private set; }

        public ObservableCollection<PageItem> Pages => _pages;

        public ImageItemCollection Images => _images;

        /// <summary>
        /// What the project tree shows under the design: its pages, images and Modbus model.
        /// </summary>
        public DesignUISubItemCollection UISubItems => _uiSubItems ?? (_uiSubItems = new DesignUISubItemCollection(this));

        private DesignUISubItemCollection _uiSubItems;

        /// <summary>
        /// The device the design is made for: its screen and text box mode.
        /// </summary>
        public HMIDesign Device => _device;

        /// <summary>
        /// The client version whose format and components the design uses.
        /// </summary>
        public Version Compatibility => _compatibility;

        /// <summary>
        /// The page the client shows first.
        /// </summary>
        public string StartupPage
        {
            get { return _startupPage; }
            set
            {
                if (_startupPage != value)
                {
                    _startupPage = value;
                    NotifyPropertyChanged();
                    SetContentModified();
                }
            }
        }

        /// <summary>
        /// The libraries the design refers to (every library of the root it does not ignore).
        /// </summary>
        public LibraryReferences Libraries
        {
            get
            {
                if (_libraries == null)
                {
                    _libraries = new LibraryReferences(this);
                    if (_ignoredLibraryNames != null)
                    {
                        // restoring what was saved is no change
                        bool modified = _contentModified, upload = _fileNeedsUpload;
                        foreach (var name in _ignoredLibraryNames)
                        {
                            var lib = _owner.Designs.FirstOrDefault(d => d.IsLibrary && string.Equals(d.ItemName, name, StringComparison.OrdinalIgnoreCase));
                            if (lib != null)
                                _libraries.RemoveReference(lib);
                        }
                        if (!modified)
                            ClearContentModified();
                        _fileNeedsUpload = upload;
                    }
                }
                return _libraries;
            }
        }

        /// <summary>
        /// The component types the design may use: its client's components, with what the design
        /// changed on them. Made on first use, from the client library the compatibility names.
        /// </summary>
        public PrivateTGT PrivateTGT
        {
            get
            {
                if (_privateTGT == null)
                    _privateTGT = new PrivateTGT(_compatibility);
                return _privateTGT;
            }
        }

        public MCValidator MCValidator => _mcValidator ?? (_mcValidator = new MCValidator(this));

        public HmiModbusModelVM ModbusModel
        {
            get { return _modbusModel; }
            set
            {
                if (_modbusModel != value)
                {
                    _modbusModel = value;
                    NotifyPropertyChanged();
                    SetContentModified();
                }
            }
        }

        /// <summary>
        /// Unused images are removed whenever the design is saved.
        /// </summary>
        public bool AutoPurgeImages
        {
            get { return _autoPurgeImages; }
            set
            {
                if (_autoPurgeImages != value)
                {
                    _autoPurgeImages = value;
                    NotifyPropertyChanged();
                    SetContentModified();
                }
            }
        }

        /// <summary>
        /// Names of the HMI tags the pages may bind (the project's global variables).
        /// </summary>
        public IEnumerable<string> HmiTags => _owner.Tags.Select(t => t.Name);

        public int HmiLocalVarCount => DefaultHmiLocalVarCount;

        /// <summary>
        /// What the design knows of its HMI client.
        /// </summary>
        public HMIClientInfo HMIClient { get; } = new HMIClientInfo();

        /// <summary>
        /// The panels connected to the controller that show this design.
        /// </summary>
        public ObservableCollection<ConnectionInfo> ConnectedDevices => _connectedDevices;

        public override bool IsItemEncrypted => !string.IsNullOrEmpty(EncryptionGroup) || _pages.Any(p => p.Page != null && p.Page.IsEncrypted);

        public override bool IsSupportRename => true;

        public override bool CanRename => Descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanRename);

        public override bool IsEditableItem => !IsItemEncrypted;

        public override IEnumerable<IItemBase> ChildItems => _pages;

        /// <summary>
        /// Raised once the design was protected.
        /// </summary>
        public event EventHandler ItemEncrypted;

        public ResourceKey GetIcon16()
        {
            if (IsItemEncrypted)
                return _isLibrary ? RootItem.EncryptedLibraryIconKey : RootItem.EncryptedDeviceIconKey;
            return _isLibrary ? RootItem.LibraryIconKey : RootItem.DeviceIconKey;
        }

        #endregion

        #region Modified

        public bool IsModified => _contentModified;

        /// <summary>
        /// True once the design's content changed since it was last saved.
        /// </summary>
        public bool ContentModified => _contentModified;

        /// <summary>
        /// Marks the design's content as changed, so it is saved (and sent to the controller) again.
        /// </summary>
        public void SetContentModified()
        {
            _fileNeedsUpload = true;
            if (!_contentModified)
            {
                _contentModified = true;
                NotifyPropertyChanged(nameof(ContentModified));
                NotifyPropertyChanged(nameof(IsModified));
            }
            Project?.SetDirty();
        }

        private void ClearContentModified()
        {
            if (_contentModified)
            {
                _contentModified = false;
                NotifyPropertyChanged(nameof(ContentModified));
                NotifyPropertyChanged(nameof(IsModified));
            }
        }

        #endregion

        #region Pages

        public PageItem FindPageByName(string name)
        {
            return _pages.FirstOrDefault(p => p.Page != null && string.Equals(p.Page.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The pages the design's controls may show: its own and those of the libraries it refers
        /// to.
        /// </summary>
        public IEnumerable<PageItem> AccessiblePages()
        {
            var pages = new List<PageItem>(_pages);
            if (!_isLibrary)
            {
                foreach (var library in Libraries.Items)
                    pages.AddRange(library.Pages);
            }
            return pages;
        }

        /// <summary>
        /// Whether the design may show the page (its own or a referenced library's); path names the
        /// design holding it.
        /// </summary>
        public bool RefersToPage(string pageName, out string path)
        {
            path = null;
            var page = AccessiblePages().FirstOrDefault(p => string.Equals(p.ItemName, pageName, StringComparison.OrdinalIgnoreCase));
            if (page == null)
                return false;
            path = page.Design.ItemName;
            return true;
        }

        public bool RefersTo(string pageName)
        {
            string path;
            return RefersToPage(pageName, out path);
        }

        public bool RefersTo(HMIImage image)
        {
            return image != null && (_images.FindByFileName(image.FileName) != null
                || (!_isLibrary && Libraries.Items.Any(l => l.Images.FindByFileName(image.FileName) != null)));
        }

        /// <summary>
        /// Adds a new page made from a page file (a copy of it, named after the page); null when
        /// the name is taken.
        /// </summary>
        public PageItem AddPage(string pageName, string sourceFile)
        {
            string error = _owner.CanBePageName(pageName);
            if (error != null)
                throw new ApplicationException(error);
            string fileName = PageItem.FileFromPageName(pageName);
            string target = _owner.GetItemFullPathName(fileName);
            if (!string.IsNullOrEmpty(sourceFile) && File.Exists(sourceFile))
            {
                var data = new TGDData();
                data.Load(sourceFile, null);
                data.Name = pageName;
                data.UpdateCompatibility(_compatibility);
                data.Save(target, false, null);
            }
            else
            {
                HMIPage.CreateEmptyTGD(target, _device, null, _compatibility);
            }
            var item = new PageItem(this) { Page = _owner.GetOrCreatePageFor(fileName) };
            _pages.Add(item);
            if (string.IsNullOrEmpty(_startupPage) && !_isLibrary)
                _startupPage = item.Page.Name;
            SetContentModified();
            return item;
        }

        /// <summary>
        /// Takes a page of the root (one another design held) into this design.
        /// </summary>
        public PageItem AddPage(HMIPage page)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            var existing = _pages.FirstOrDefault(p => p.Page == page);
            if (existing != null)
                return existing;
            var item = new PageItem(this) { Page = page };
            _pages.Add(item);
            SetContentModified();
            return item;
        }

        /// <summary>
        /// Creates a new, empty page in the design.
        /// </summary>
        public PageItem CreatePage(string pageName, IEnumerable<TGDLib.Property> propertyDefaultValues)
        {
            string error = _owner.CanBePageName(pageName);
            if (error != null)
                throw new ApplicationException(error);
            var item = new PageItem(this) { Page = _owner.GetOrCreatePageFor(PageItem.FileFromPageName(pageName)) };
            item.CreateEmptyContent(this, propertyDefaultValues);
            _pages.Add(item);
            if (string.IsNullOrEmpty(_startupPage) && !_isLibrary)
                _startupPage = item.Page.Name;
            SetContentModified();
            return item;
        }

        /// <summary>
        /// Removes a page from the design; with deleteFile its file goes too (the page leaves the
        /// root), else it stays for the design that takes it over.
        /// </summary>
        public void RemovePage(PageItem page, bool deleteFile)
        {
            if (page == null || !_pages.Remove(page))
                return;
            if (string.Equals(_startupPage, page.Page?.Name, StringComparison.OrdinalIgnoreCase))
                _startupPage = _pages.FirstOrDefault()?.Page?.Name;
            if (deleteFile && page.Page != null)
            {
                string file = _owner.GetItemFullPathName(page.Page.FileName);
                if (File.Exists(file))
                    File.Delete(file);
                _owner.Pages.Remove(page.Page);
            }
            page.Dispose();
            SetContentModified();
        }

        public override void RemoveSubItem(ISubItem item, bool deleteLocalFiles)
        {
            RemovePage(item as PageItem, deleteLocalFiles);
        }

        /// <summary>
        /// Offers to copy the images a page brought from another folder that this design lacks;
        /// null when the user cancelled, else whether any was imported.
        /// </summary>
        public bool? SuggestToImportReferences(TGDData page, string sourceFolder)
        {
            if (page == null)
                return false;
            var missing = new List<string>();
            foreach (var image in _owner.Images)
            {
                if (_images.FindByFileName(image.FileName) == null && PageUsesImage(page, image.FileName))
                    missing.Add(image.FileName);
            }
            if (missing.Count == 0)
                return false;
            var answer = MPMessageBox.Show(MPMessageBox.Outlook.Question, Application.Current?.MainWindow, Properties.Localizable.CmdAddImage,
                string.Join(Environment.NewLine, missing), Pelrorix.Windows.Controls.TaskDialogButton.YesNoCancel, Pelrorix.Windows.Controls.TaskDialogResult.Yes);
            if (answer == Pelrorix.Windows.Controls.TaskDialogResult.Cancel || answer == Pelrorix.Windows.Controls.TaskDialogResult.None)
                return null;
            if (answer != Pelrorix.Windows.Controls.TaskDialogResult.Yes)
                return false;
            foreach (var name in missing)
                AddImage(_owner.FindImageByName(name), false);
            return true;
        }

        private static bool PageUsesImage(TGDData page, string imageName)
        {
            return ComponentDescriptor.WalkComponents(page).Concat(new ComponentDescriptor[] { page })
                .SelectMany(c => c.Properties)
                .Any(p => p.Value != null && string.Equals(p.Value.ToString(), imageName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The controls a page editor may name: those of the current page, then one entry per
        /// other accessible page holding that page's controls (getAll: every control, else those
        /// includeControl accepts).
        /// </summary>
        public List<ControlInfo> GetControlList(HMIPage page, bool getAll, Func<HMIPage, ComponentDescriptor, bool> includeControl)
        {
            var result = new List<ControlInfo>();
            foreach (var pageItem in AccessiblePages())
            {
                var data = _owner.GetPage(pageItem.ItemName);
                if (data == null || pageItem.Page == null)
                    continue;
                var controls = ComponentDescriptor.WalkComponents(data)
                    .Where(c => !string.IsNullOrEmpty(c.Name) && (getAll || includeControl == null || includeControl(pageItem.Page, c)))
                    .Select(c => new ControlInfo(pageItem.Page.Name, c, null))
                    .ToList();
                if (pageItem.Page == page)
                {
                    result.AddRange(controls);
                }
                else if (getAll || includeControl == null || includeControl(pageItem.Page, data))
                {
                    result.Add(new ControlInfo(pageItem.Page.Name, data, controls.Count > 0 ? controls : null));
                }
            }
            return result;
        }

        #endregion

        #region Images

        /// <summary>
        /// Adds image files to the root's working folder and to the design; returns the images
        /// added.
        /// </summary>
        public List<HMIImage> AddImages(string[] files)
        {
            var added = new List<HMIImage>();
            if (files == null)
                return added;
            foreach (var file in files)
            {
                string name = Path.GetFileName(file);
                string error = _owner.CanBeImageName(name);
                if (error != null)
                    throw new ApplicationException(error);
                _owner.ImportImageFile(file, name);
                var image = _owner.FindImageByName(name);
                AddImage(image, false);
                added.Add(image);
            }
            return added;
        }

        /// <summary>
        /// Adds an image of the root to the design (signed when it comes from protected content).
        /// </summary>
        public ImageItem AddImage(HMIImage image, bool signed)
        {
            if (image == null)
                throw new ArgumentNullException(nameof(image));
            var item = _images.FindByFileName(image.FileName);
            if (item == null)
            {
                item = new ImageItem(this) { Image = image };
                if (signed)
                    item.Signature = ImageSignature(_owner.GetImageFullPathName(image.FileName));
                _images.Add(item);
                SetContentModified();
            }
            return item;
        }

        public void RemoveImage(ImageItem image)
        {
            if (image != null && _images.Remove(image))
            {
                image.Dispose();
                SetContentModified();
            }
        }

        /// <summary>
        /// The signature the client checks a protected image by: its file's CRC16, low byte first,
        /// as "LL-HH".
        /// </summary>
        public static string ImageSignature(string file)
        {
            ushort crc = (ushort)(ProjectItemBaseCrc(file));
            return string.Format("{0:X2}-{1:X2}", crc & 0xFF, crc >> 8);
        }

        private static int ProjectItemBaseCrc(string file)
        {
            byte[] crc = GetFileCRC(file);
            return crc == null || crc.Length < 2 ? 0 : crc[0] | (crc[1] << 8);
        }

        #endregion

        #region Device

        /// <summary>
        /// Changes the screen a design is made for and the client version it targets; the pages
        /// are converted as the user chooses.
        /// </summary>
        public void ChangeParameters(System.Drawing.Size screenSize, Version compatibility)
        {
            var action = HMIResizeMode.Scale;
            if (_pages.Count > 0 && screenSize != _device.ScreenSize && Application.Current != null)
            {
                var dlg = new DesignConvertWindow() { Owner = Application.Current.MainWindow };
                if (dlg.ShowDialog() != true)
                    return;
                action = dlg.SelectedAction;
            }
            if (screenSize != _device.ScreenSize)
            {
                foreach (var page in _pages.Where(p => p.Page != null && !p.Page.IsEncrypted))
                {
                    string file = page.FileNameAndPath;
                    var data = new TGDData();
                    data.Load(file, null);
                    data.Resize(screenSize.Width, screenSize.Height, action, SafePrivateTGT());
                    data.UpdateCompatibility(compatibility);
                    data.Save(file, false, null);
                }
                _device.ScreenSize = screenSize;
            }
            SetCompatibility(compatibility);
            SetContentModified();
        }

        /// <summary>
        /// Moves the design to another client version: its pages are written in that version's
        /// format and its components come from that version's library.
        /// </summary>
        internal void SetCompatibility(Version compatibility)
        {
            if (compatibility == null || compatibility == _compatibility)
                return;
            _compatibility = compatibility;
            _privateTGT = null;
            foreach (var page in _pages.Where(p => p.Page != null && !p.Page.IsEncrypted))
            {
                string file = page.FileNameAndPath;
                if (!File.Exists(file))
                    continue;
                var data = new TGDData();
                data.Load(file, null);
                data.UpdateCompatibility(compatibility);
                data.Save(file, false, null);
            }
            NotifyPropertyChanged(nameof(Compatibility));
            SetContentModified();
        }

        private PrivateTGT SafePrivateTGT()
        {
            try
            {
                return PrivateTGT;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Upgrades the design to a newer client version after the user agreed.
        /// </summary>
        public void RunUpgradeDesignWizard(FrameworkElement sender, Version newVersion)
        {
            if (newVersion == null || newVersion <= _compatibility)
                return;
            ActionUpgradeDesign content = null;
            MPMessageBox.Show((sender != null ? Window.GetWindow(sender) : null) ?? Application.Current?.MainWindow, init =>
            {
                content = new ActionUpgradeDesign(init.dlg.TaskDialogWindow, null, newVersion, _compatibility);
                init.content = content;
                init.outlook = MPMessageBox.Outlook.Information;
                init.header = Properties.Localizable.Cmd_UpgradeHMIDesign;
                init.button = Pelrorix.Windows.Controls.TaskDialogButton.Cancel;
            });
            if (content != null && content.Action == ActionUpgradeDesign.UserChoice.Upgrade)
                SetCompatibility(newVersion);
        }

        /// <summary>
        /// Offers to update a connected panel's client software and sends it when the user agrees;
        /// returns the version the panel then runs, or null.
        /// </summary>
        public Version RunDeviceUpdateWizard(Version updateVersion, ref HmiClientData client, string title, string message)
        {
            var data = client;
            var con = _connectedDevices.FirstOrDefault(c => c.Connection == data) ?? new ConnectionInfo(client);
            var mode = con.ClientVer == null || con.ClientVer < updateVersion ? ActionUpdateDeviceClient.DialogMode.UpgradeOptional : ActionUpdateDeviceClient.DialogMode.MustDowngrade;
            ActionUpdateDeviceClient content = null;
            MPMessageBox.Show(Application.Current?.MainWindow, init =>
            {
                content = new ActionUpdateDeviceClient(init.dlg.TaskDialogWindow, message, con, updateVersion, mode);
                init.content = content;
                init.outlook = MPMessageBox.Outlook.Information;
                init.header = title;
                init.button = Pelrorix.Windows.Controls.TaskDialogButton.Cancel;
            });
            if (content == null || content.Action != ActionUpdateDeviceClient.UserChoice.Update)
                return null;
            var update = ClientUpdates.Find(con.ClientOS);
            if (update == null)
                return null;
            RootItem.WriteUpdateToDeviceViaFTP(update._exe, client.address, update._updateName);
            return update._version;
        }

        /// <summary>
        /// Called once a user made the design for a panel (con) that connected to the controller.
        /// </summary>
        public void OnAddedByUserEx(FrameworkElement sender, HmiClientData con)
        {
            OnAddedByUser(sender, ItemOrigin.New);
            if (con != null)
            {
                _device.ScreenSize = con.dimensions.IsEmpty ? _device.ScreenSize : con.dimensions;
                AddConnection(con);
            }
        }

        internal ConnectionInfo AddConnection(HmiClientData con)
        {
            var info = _connectedDevices.FirstOrDefault(c => c.Connection != null && c.Connection.Equals(con));
            if (info == null)
            {
                info = new ConnectionInfo(con);
                _connectedDevices.Add(info);
            }
            return info;
        }

        internal void RemoveConnection(short session)
        {
            foreach (var info in _connectedDevices.Where(c => c.Connection != null && c.Connection.session == session).ToList())
                _connectedDevices.Remove(info);
        }

        #endregion

        #region Protection

        /// <summary>
        /// Protects the design: its pages are encrypted by the service and its images signed, so
        /// the client shows them but no designer opens them again.
        /// </summary>
        public void Encrypt(IEncryptionService srvc)
        {
            if (srvc == null)
                throw new ArgumentNullException(nameof(srvc));
            foreach (var page in _pages.Where(p => p.Page != null && !p.Page.IsEncrypted).ToList())
            {
                string source = page.FileNameAndPath;
                string encryptedName = Path.ChangeExtension(page.Page.FileName, HMIPage.EncryptedPageFileExtension);
                string target = _owner.GetItemFullPathName(encryptedName);
                uint crc = 0;
                srvc.Encrypt(source, target, ref crc, true);
                File.Delete(source);
                _owner.Pages.Remove(page.Page);
                page.Page = _owner.GetOrCreatePageFor(encryptedName);
            }
            foreach (var image in _images.Where(i => !i.IsEncrypted))
                image.Signature = ImageSignature(image.FileNameAndPath);
            SetContentModified();
            NotifyPropertyChanged(nameof(IsItemEncrypted));
            ItemEncrypted?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Validation

        /// <summary>
        /// Validates every page of the design; the errors of each page are stored with it.
        /// </summary>
        public List<JalvadorValidationError> Validate()
        {
            var errors = new List<JalvadorValidationError>();
            foreach (var page in _pages.Where(p => p.Page != null && !p.Page.IsEncrypted))
            {
                page.Validate(true);
                errors.AddRange(_owner.GetValidationErrors(page));
            }
            return errors;
        }

        #endregion

        #region ProjectItemBase

        /// <summary>
        /// Project file part: the libraries this design ignores and its image purging.
        /// </summary>
        public override void SaveAsXml(XmlWriter sw)
        {
            if (_autoPurgeImages)
                sw.WriteAttributeString(_keyAutoPurgeImages, XmlConvert.ToString(true));
            if (_libraries != null && !_isLibrary)
            {
                foreach (var lib in _owner.Designs.Where(d => d.IsLibrary && d != this && !_libraries.HasReference(d)))
                {
                    sw.WriteStartElement(_keyIgnoredLibrary);
                    sw.WriteAttributeString(_keyName, lib.ItemName);
                    sw.WriteEndElement();
                }
            }
        }

        public override void LoadFromXml(XmlElement element)
        {
            _autoPurgeImages = element.GetAttribute(_keyAutoPurgeImages) == XmlConvert.ToString(true);
            _ignoredLibraryNames = element.ChildNodes.OfType<XmlElement>()
                .Where(e => e.Name == _keyIgnoredLibrary)
                .Select(e => e.GetAttribute(_keyName))
                .ToList();
        }

        /// <summary>
        /// A new design: its file, holding no page yet (the first page comes when the user adds it).
        /// </summary>
        public override bool CreateContent()
        {
            WritePackage(FileNameAndPath);
            ClearContentModified();
            return true;
        }

        /// <summary>
        /// Reads the design's file: its pages and images go to the root's working folder.
        /// </summary>
        public override void LoadContent()
        {
            string file = FileNameAndPath;
            if (!File.Exists(file))
            {
                CreateContent();
                return;
            }
            ReadPackage(file);
            ClearContentModified();
            _fileNeedsUpload = false;
        }

        public override void SaveContentTo(string path, bool contentsOnly = false)
        {
            if (_autoPurgeImages)
            {
                var used = new HashSet<string>(_owner.ImagesUsedBy(_pages.Select(p => p.Page)), StringComparer.OrdinalIgnoreCase);
                foreach (var image in _images.Where(i => !used.Contains(i.Image.FileName)).ToList())
                    _images.Remove(image);
            }
            string target = GetItemFilePathName(path);
            WritePackage(target);
            if (path == null || string.Equals(target, FileNameAndPath, StringComparison.OrdinalIgnoreCase))
                ClearContentModified();
        }

        public override void EraseContent()
        {
            foreach (var page in _pages.ToList())
                RemovePage(page, true);
            foreach (var image in _images.ToList())
                RemoveImage(image);
        }

        public override void CloseOpenedContentEditors(UserCancelEventArgs args)
        {
            _owner.CloseOpenedContentEditors(this, args);
        }

        public override void PrepareForProjectCheck(UserCancelEventArgs args)
        {
            _owner.FlushChangesInOpenedContentEditors(this, args);
            if (_contentModified && (args == null || !args.Cancel))
                SaveContentTo(null);
        }

        public override void SynchronizeMetadata(IController c, ProjectItemSyncAction action)
        {
        }

        /// <summary>
        /// The design goes to the controller again once its content changed.
        /// </summary>
        public override bool FileNeedsUpload
        {
            get { return _fileNeedsUpload; }
            set { _fileNeedsUpload = value; }
        }

        public override void OnAddedByUser(FrameworkElement sender, ItemOrigin origin)
        {
        }

        public override void OnDelete()
        {
            EraseContent();
        }

        public override void RenameContent(string newName)
        {
            string oldFile = FileNameAndPath;
            base.RenameContent(newName);
            string newFile = FileNameAndPath;
            if (File.Exists(oldFile) && !string.Equals(oldFile, newFile, StringComparison.OrdinalIgnoreCase))
            {
                if (File.Exists(newFile))
                    File.Delete(newFile);
                File.Move(oldFile, newFile);
                DesignPackage.FixTgmName(newFile);
            }
        }

        public override void Rename(FrameworkElement sender)
        {
            Project?.MainWindow?.RunTryCatchBlock(() =>
            {
                string name = DisplayName;
                ProgramStorage_t? storage = Storage;
                if (Project.MainWindow.SelectItemNameUI(sender, SharedLibrary.Properties.Localizable.StrRename_, ref name, new List<IItemDescriptorBase> { Descriptor }, ref storage, false, null))
                    Project.RenameItem(this, name);
            });
        }

        protected override void OnDispose(bool isDisposing)
        {
            if (isDisposing && !IsDisposed)
            {
                _owner.UnregisterDesign(this);
                _libraries?.Dispose();
                foreach (var page in _pages)
                    page.Dispose();
            }
            base.OnDispose(isDisposing);
        }

        #endregion

        #region Package

        /// <summary>
        /// Writes the design's file: the manifest (device, pages, images, component defaults,
        /// libraries) and the page and image files from the root's working folder.
        /// </summary>
        public void WritePackage(string file)
        {
            var files = _pages.Where(p => p.Page != null).Select(p => p.Page.FileName)
                .Concat(_images.Where(i => i.Image != null).Select(i => i.Image.FileName)).ToList();
            string modbusFile = null;
            if (_modbusModel != null && _modbusModel.HasContents)
            {
                modbusFile = Path.GetFileNameWithoutExtension(file) + ModbusEntrySuffix;
                var serializer = new XmlSerializer(typeof(HmiModbusModelRoot));
                using (var stream = File.Create(_owner.GetItemFullPathName(modbusFile)))
                    serializer.Serialize(stream, _modbusModel.ToDataModel());
                files.Add(modbusFile);
            }
            DesignPackage.Write(file, _compatibility, WriteTgmBody, _owner.WorkingFolder, files);
        }

        private void WriteTgmBody(IXmlWriter w)
        {
            // the client's reader takes the pages, component defaults, images and libraries as
            // children of Device
            DesignPackage.WriteDevice(w, _device, _startupPage, _compatibility,
                pw => { foreach (var page in _pages.Where(p => p.Page != null)) page.SaveAsXml(pw, null); },
                iw => { foreach (var image in _images.Where(i => i.Image != null)) image.SaveAsXml(iw); },
                _privateTGT,
                _isLibrary ? null : Libraries.Items.Select(l => l.FileName));
        }

        private void ReadPackage(string file)
        {
            var tgm = DesignPackage.ReadTgm(file);
            if (tgm == null)
                throw new ApplicationException(string.Format(Properties.Localizable.ErrInvalidDesignFile_0_, file));
            DesignPackage.Extract(file, _owner.WorkingFolder);
            var root = tgm.DocumentElement;

            var device = root[DesignPackage.KeyDevice];
            // pages and images sit in Device (the client's layout)
            var holder = (XmlElement)device ?? root;
            if (device != null)
            {
                var res = device.GetAttribute(DesignPackage.KeyScreenResolution).Split('x');
                int w, h;
                if (res.Length == 2 && int.TryParse(res[0], out w) && int.TryParse(res[1], out h))
                    _device.ScreenSize = new System.Drawing.Size(w, h);
                _device.LegacyTextBoxMode = string.Equals(device.GetAttribute(DesignPackage.KeyLegacyTextBoxMode), "True", StringComparison.OrdinalIgnoreCase);
                _startupPage = device.GetAttribute(DesignPackage.KeyStartupPage);
                Version compatibility;
                if (Version.TryParse(device.GetAttribute(DesignPackage.KeyCompatibility), out compatibility))
                    _compatibility = compatibility;
            }

            // the components the design uses and their defaults, from the client library of its
            // compatibility
            _privateTGT = null;
            if (device?[DesignPackage.KeyTGT] != null)
                DesignPackage.ReadComponents(device, PrivateTGT);

            _pages.Clear();
            var pages = holder[DesignPackage.KeyPages];
            if (pages != null)
            {
                foreach (var element in pages.ChildNodes.OfType<XmlElement>().Where(e => e.Name == PageItem._keyPage))
                    _pages.Add(PageItem.FromXML(this, element));
            }

            _images.Clear();
            var images = holder[DesignPackage.KeyImages];
            if (images != null)
            {
                foreach (var element in images.ChildNodes.OfType<XmlElement>().Where(e => e.Name == ImageItem._keyImage))
                    _images.Add(ImageItem.FromXML(this, element));
            }

            string modbusFile = _owner.GetItemFullPathName(Path.GetFileNameWithoutExtension(file) + ModbusEntrySuffix);
            if (File.Exists(modbusFile))
            {
                var serializer = new XmlSerializer(typeof(HmiModbusModelRoot));
                using (var stream = File.OpenRead(modbusFile))
                    _modbusModel = new HmiModbusModelVM(this, (HmiModbusModelRoot)serializer.Deserialize(stream));
            }
        }

        /// <summary>
        /// After a load under another name: the manifest in a design's file is named after it.
        /// </summary>
        public static void FixTGMNameInHMI(string file)
        {
            DesignPackage.FixTgmName(file);
        }

        /// <summary>
        /// CRC of a design's file as the project stores it (0 when the file is missing).
        /// </summary>
        public static byte[] GetItemCRC(string itemName, string extension, XmlElement serializedItem, string projectFolder)
        {
            string name = itemName.EndsWith("." + extension, StringComparison.OrdinalIgnoreCase) ? itemName : itemName + "." + extension;
            string file = Path.Combine(projectFolder ?? string.Empty, name);
            return File.Exists(file) ? GetFileCRC(file) : ItemDescriptor.ZeroCRC;
        }

        /// <summary>
        /// True when a design's file holds pages or images whose names the root already has; they
        /// are listed (null for none).
        /// </summary>
        public static bool CheckTGMForPageCollisions(string itemFile, RootItem root, out List<string> pageCollisions, out List<string> imageCollisions)
        {
            pageCollisions = null;
            imageCollisions = null;
            if (root == null || string.IsNullOrEmpty(itemFile) || !File.Exists(itemFile))
                return false;
            var tgm = DesignPackage.ReadTgm(itemFile);
            if (tgm == null)
                return false;
            foreach (XmlElement page in tgm.GetElementsByTagName(PageItem._keyPage))
            {
                string name = Path.GetFileNameWithoutExtension(page.GetAttribute(PageItem._keyFileName));
                if (root.FindPageByName(name) != null)
                    (pageCollisions ?? (pageCollisions = new List<string>())).Add(name);
            }
            foreach (XmlElement image in tgm.GetElementsByTagName(ImageItem._keyImage))
            {
                string name = image.GetAttribute(ImageItem._keyFileName);
                if (root.FindImageByName(name) != null)
                    (imageCollisions ?? (imageCollisions = new List<string>())).Add(name);
            }
            return pageCollisions != null || imageCollisions != null;
        }

        #endregion

        #region Nested types

        /// <summary>
        /// A panel connected to the controller, as the controller's HMI server reports it.
        /// </summary>
        public class ConnectionInfo : NotifyPropertyChangedBase
        {
            private Version _clientVer;

            public ConnectionInfo(HmiClientData connection)
            {
                Connection = connection;
                _clientVer = connection?.version;
            }

            public HmiClientData Connection { get; private set; }

            public System.Net.IPAddress ClientIP => Connection?.address;

            /// <summary>
            /// The client software version the panel runs (changed after an update).
            /// </summary>
            public Version ClientVer
            {
                get { return _clientVer; }
                set
                {
                    if (_clientVer != value)
                    {
                        _clientVer = value;
                        NotifyPropertyChanged();
                    }
                }
            }

            /// <summary>
            /// The panel's platform (HMI_SERVER's platform numbers).
            /// </summary>
            public int ClientOS => Connection?.platform ?? 0;

            public double ClientOsVer => Connection?.osVersion ?? 0.0;

            public System.Drawing.Size ClientScreen => Connection?.dimensions ?? System.Drawing.Size.Empty;
        }

        /// <summary>
        /// A control a page editor may name, or a page with its controls.
        /// </summary>
        public class ControlInfo
        {
            public ControlInfo(string pageName, ComponentDescriptor descriptor, List<ControlInfo> subItems)
            {
                PageName = pageName;
                ComponentDescriptor = descriptor;
                SubItems = subItems;
            }

            public string PageName { get; private set; }

            public ComponentDescriptor ComponentDescriptor { get; private set; }

            /// <summary>
            /// The controls of a page entry; null for a control.
            /// </summary>
            public List<ControlInfo> SubItems { get; private set; }

            public string Name => ComponentDescriptor is TGDData ? PageName : ComponentDescriptor?.Name;

            /// <summary>
            /// The name another page uses: "Page:Control" (":Page" for the page itself).
            /// </summary>
            public string NameWithPage => ComponentDescriptor is TGDData ? PageName : PageName + ":" + ComponentDescriptor?.Name;

            /// <summary>
            /// The control's host in an editor open on its page.
            /// </summary>
            public ControlHost FindHost(PageEditor editor)
            {
                if (editor == null || editor.Page == null || editor.Page.Name != PageName)
                    return null;
                return editor.EditorControl.FindHostByContentName(ComponentDescriptor?.Name) as ControlHost;
            }

            public override string ToString() => Name;
        }

        /// <summary>
        /// Who may run a design's exposed elements: the simulator only, or a licensed panel.
        /// </summary>
        public enum LicenceType
        {
            SimulatorOnly,
            Device
        }

        /// <summary>
        /// What the design knows of its HMI client: the keypad input types it offers (null: any
        /// type is accepted).
        /// </summary>
        public class HMIClientInfo
        {
            /// <summary>
            /// Name (upper case) and whether its keypad has an Enter key.
            /// </summary>
            public IEnumerable<Tuple<string, bool>> KeyPadInputTypes { get; set; }
        }

        /// <summary>
        /// A match of a page's content found by the page editor's search, presented like the
        /// project search's results: selecting it opens the page at the match, replacing it
        /// changes the page's file (an open editor takes the change from there).
        /// </summary>
        public class FindReplaceResultBridge : NotifyPropertyChangedBase, IFindReplaceResult
        {
            private readonly IProject _project;
            private readonly FindReplaceResult _result;
            private readonly bool _selectAsError;
            private FindReplaceResultStatus _status = FindReplaceResultStatus.Find;
            private SearchPathPresentation _presentation;

            public FindReplaceResultBridge(IProject project, FindReplaceResult result, bool selectAsError)
            {
                _project = project;
                _result = result;
                _selectAsError = selectAsError;
            }

            public FindReplaceResult Result => _result;

            private SearchPathPresentation Presentation => _presentation ?? (_presentation = new SearchPathPresentation(_project, _result?.Path, false));

            public ResourceKey DocumentIconKey => RootItem.PageIconKey;

            public string DocumentName => _result?.Path?.PageName;

            public object DocumentLocation => _result?.Path == null ? null : Presentation.DocumentLocation;

            public DataTemplate DocumentLocationTemplate => Presentation.DocumentLocationTemplate;

            public TextSegment[] Matches
            {
                get
                {
                    string text = DocumentName ?? string.Empty;
                    return _result?.Matches?.Select(m => new TextSegment(text, m.Item1, m.Item2)).ToArray() ?? new TextSegment[0];
                }
            }

            public FindReplaceResultStatus Status
            {
                get { return _status; }
                set
                {
                    if (_status != value)
                    {
                        _status = value;
                        NotifyPropertyChanged();
                    }
                }
            }

            /// <summary>
            /// Opens the page at the match.
            /// </summary>
            public bool Select()
            {
                if (_project == null || _result?.Path == null)
                {
                    Status = FindReplaceResultStatus.NotFound;
                    return false;
                }
                PageEditor.OpenEditorAndSelect(_project, _result.Path, _selectAsError);
                return true;
            }

            public void AttemptTarget(IDocumentControl dc)
            {
            }

            /// <summary>
            /// Replaces the match in the page's content and writes the page.
            /// </summary>
            public bool Replace(string replacement, ReplaceHandler handler)
            {
                bool done = false;
                if (_project != null && _result?.Path != null && _result.Search != null)
                {
                    var root = RootItem.GetOrCreate(_project);
                    var data = root.GetPage(_result.Path.PageName);
                    var page = root.FindPageByName(_result.Path.PageName);
                    if (data != null && page != null && !page.IsEncrypted)
                    {
                        var validator = root.FindOpenedPageEditor(page.Name)?.Validator;
                        done = data.Replace(_result.Path, 0, _result.Search, replacement, validator, null, handler);
                        if (done)
                        {
                            data.Save(root.GetItemFullPathName(page.FileName), false, null);
                            root.OwnerOf(page)?.SetContentModified();
                        }
                    }
                }
                Status = done ? FindReplaceResultStatus.Replaced : FindReplaceResultStatus.CannotReplace;
                return done;
            }
        }

        #endregion
    }
}
