using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.HMIComponents;
using Jalvador.SharedLibrary;
using Jalvador.TGDLib;
using static Jalvador.CommunicationsLibrary.HMI_SERVER;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// The HMI designer's root item of a project, attached to it as "HMI_RootItemObject": owner of
    /// the designs and libraries, and of the pages and images they share. The pages and images of
    /// every design are unpacked into one working folder, so their names are unique in the
    /// project; a design's file (DesignItem) packs its own back.
    /// </summary>
    public partial class RootItem : NotifyPropertyChangedBase, IResourceManager, IFileFolderContext, IDisposable
    {
        #region Constants

        /// <summary>
        /// Key under which the root is attached to its project.
        /// </summary>
        public const string AttachedObjectName = "HMI_RootItemObject";

        /// <summary>
        /// The storages of the controller with the prefix that names a file on them.
        /// </summary>
        public static readonly KeyValuePair<ProgramStorage_t, string>[] StorageNames = new KeyValuePair<ProgramStorage_t, string>[]
        {
            new KeyValuePair<ProgramStorage_t, string>(ProgramStorage_t.CNC_MEMORY, "RAM:"),
            new KeyValuePair<ProgramStorage_t, string>(ProgramStorage_t.sdcardStorage, "SD:"),
            new KeyValuePair<ProgramStorage_t, string>(ProgramStorage_t.USER_FLASH, "FLASH:"),
        };

        #endregion

        #region Private Data

        private readonly IProject _project;
        private readonly string _folder;
        private readonly ObservableCollection<DesignItem> _designs = new ObservableCollection<DesignItem>();
        private readonly ObservableCollection<HMIPage> _pages = new ObservableCollection<HMIPage>();
        private readonly ObservableCollection<HMIImage> _images = new ObservableCollection<HMIImage>();
        private readonly Dictionary<string, Tuple<DateTime, TGDData>> _loadedPages = new Dictionary<string, Tuple<DateTime, TGDData>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<object, List<JalvadorValidationError>> _validationErrors = new Dictionary<object, List<JalvadorValidationError>>();
        private ColorCollection _colorsInUse;
        private int _controllerModificationsId;
        private bool _disposed;

        #endregion

        #region Construction

        private RootItem(IProject project, string folder)
        {
            _project = project;
            _folder = folder;
            Directory.CreateDirectory(_folder);
        }

        /// <summary>
        /// The root of a project, created and attached on first request.
        /// </summary>
        public static RootItem GetOrCreate(IProject project)
        {
            if (project == null)
                throw new ArgumentNullException(nameof(project));
            var root = project.GetAttachedObject(AttachedObjectName) as RootItem;
            if (root == null)
            {
                root = new RootItem(project, NewWorkingFolder());
                project.SetAttachedObject(AttachedObjectName, root);
            }
            return root;
        }

        /// <summary>
        /// A root without a project, working in the given folder (the pages and images of a design
        /// read outside a project, as the designer's import checks do).
        /// </summary>
        public static RootItem CreateDetached(string folder)
        {
            return new RootItem(null, folder ?? NewWorkingFolder());
        }

        private static string NewWorkingFolder()
        {
            return Path.Combine(Path.GetTempPath(), "HMIDesigner", Guid.NewGuid().ToString("N"));
        }

        #endregion

        #region Properties

        public IProject Project => _project;

        /// <summary>
        /// The folder holding the unpacked pages and images of every design.
        /// </summary>
        public string WorkingFolder => _folder;

        public ObservableCollection<DesignItem> Designs => _designs;

        public int DesignCount => _designs.Count;

        /// <summary>
        /// The design the controller runs: the first one that is no library.
        /// </summary>
        public DesignItem MainDesign => _designs.FirstOrDefault(d => !d.IsLibrary);

        public ObservableCollection<HMIPage> Pages => _pages;

        public ObservableCollection<HMIImage> Images => _images;

        /// <summary>
        /// The editors open on this root's pages.
        /// </summary>
        public ObservableCollection<IDocumentContainer> OpenedDocuments { get; } = new ObservableCollection<IDocumentContainer>();

        /// <summary>
        /// Colours used on the pages, offered again by the colour pickers.
        /// </summary>
        public ColorCollection ColorsInUse => _colorsInUse ?? (_colorsInUse = new ColorCollection());

        /// <summary>
        /// Changes whenever the controller's programs change, so cached answers about them expire.
        /// </summary>
        public int ControllerModificationsId => _controllerModificationsId;

        internal void OnControllerModified()
        {
            System.Threading.Interlocked.Increment(ref _controllerModificationsId);
        }

        /// <summary>
        /// The project's HMI tags: the global data variables the pages may bind by name.
        /// </summary>
        public IEnumerable<SharedLibrary.Global.Variable> Tags
        {
            get
            {
                var globals = _project?.GlobalData;
                return globals == null ? Enumerable.Empty<SharedLibrary.Global.Variable>() : globals.Variables;
            }
        }

        public SharedLibrary.Global.Variable FindTag(string name)
        {
            return Tags.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        #region Designs

        /// <summary>
        /// Raised when a design joins the root.
        /// </summary>
        public event EventHandler<DesignRegisteredEventArgs> DesignRegistered;

        internal void RegisterDesign(DesignItem design)
        {
            if (!_designs.Contains(design))
            {
                _designs.Add(design);
                NotifyPropertyChanged(nameof(DesignCount));
                NotifyPropertyChanged(nameof(MainDesign));
                DesignRegistered?.Invoke(this, new DesignRegisteredEventArgs(design));
            }
        }

        internal void UnregisterDesign(DesignItem design)
        {
            if (_designs.Remove(design))
            {
                NotifyPropertyChanged(nameof(DesignCount));
                NotifyPropertyChanged(nameof(MainDesign));
            }
        }

        public DesignItem FindDesignByName(string name)
        {
            return _designs.FirstOrDefault(d => string.Equals(d.ItemName, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(d.DisplayName, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The design holding the page of that name, or null.
        /// </summary>
        public DesignItem OwnerOf(string pageName)
        {
            return _designs.FirstOrDefault(d => d.FindPageByName(pageName) != null);
        }

        public DesignItem OwnerOf(HMIPage page)
        {
            return _designs.FirstOrDefault(d => d.Pages.Any(p => p.Page == page));
        }

        public class DesignRegisteredEventArgs : EventArgs
        {
            public DesignRegisteredEventArgs(DesignItem item)
            {
                Item = item;
            }

            public DesignItem Item { get; private set; }
        }

        #endregion

        #region Pages

        /// <summary>
        /// The page for a file of the working folder, created (and owned by this root) on first
        /// request.
        /// </summary>
        public HMIPage GetOrCreatePageFor(string fileName)
        {
            fileName = Path.GetFileName(fileName);
            var page = _pages.FirstOrDefault(p => string.Equals(p.FileName, fileName, StringComparison.OrdinalIgnoreCase));
            if (page == null)
            {
                page = new HMIPage { FileName = fileName, Owner = this };
                _pages.Add(page);
            }
            return page;
        }

        public HMIPage FindPageByName(string name)
        {
            return _pages.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The content of a page as its file holds it (an encrypted page gives an ETGDData), or null
        /// for an unknown page.
        /// </summary>
        public TGDData GetPage(string name)
        {
            var page = FindPageByName(name);
            if (page == null)
                return null;
            string file = GetItemFullPathName(page.FileName);
            DateTime written = File.Exists(file) ? File.GetLastWriteTimeUtc(file) : DateTime.MinValue;
            Tuple<DateTime, TGDData> loaded;
            if (_loadedPages.TryGetValue(page.FileName, out loaded) && loaded.Item1 == written)
                return loaded.Item2;
            TGDData data = page.IsEncrypted ? ETGDData.Load(file) : new TGDData();
            if (!page.IsEncrypted && File.Exists(file))
                data.Load(file, null);
            data.Name = page.Name;
            _loadedPages[page.FileName] = Tuple.Create(written, data);
            return data;
        }

        /// <summary>
        /// Null when name may name a new page, else the reason it may not.
        /// </summary>
        public string CanBePageName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return SharedLibrary.Properties.Localizable.ErrEmptyName;
            if (!ComponentDescriptor.IsValidName(name))
                return string.Format(Properties.Localizable.StrInvalidName_0_, name);
            if (FindPageByName(name) != null)
                return string.Format(Properties.Localizable.StrErrorPageNameClashX, name);
            return null;
        }

        /// <summary>
        /// Renames a page and its file; with overwrite an existing page file of the new name is
        /// replaced, otherwise such a name is refused.
        /// </summary>
        public void RenamePage(HMIPage page, string newName, bool overwrite)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            if (string.Equals(page.Name, newName, StringComparison.Ordinal))
                return;
            var other = FindPageByName(newName);
            if (other != null && other != page && !overwrite)
                throw new ApplicationException(string.Format(Properties.Localizable.StrErrorPageNameClashX, newName));

            string oldName = page.Name;
            string newFile = newName + Path.GetExtension(page.FileName);
            string from = GetItemFullPathName(page.FileName);
            string to = GetItemFullPathName(newFile);
            if (!string.Equals(from, to, StringComparison.OrdinalIgnoreCase) && File.Exists(to))
                File.Delete(to);
            if (File.Exists(from))
                File.Move(from, to);
            if (other != null && other != page)
                _pages.Remove(other);
            _loadedPages.Remove(page.FileName);
            page.FileName = newFile;

            foreach (var design in _designs)
            {
                if (design.StartupPage != null && string.Equals(design.StartupPage, oldName, StringComparison.OrdinalIgnoreCase))
                    design.StartupPage = newName;
                if (design.Pages.Any(p => p.Page == page))
                    design.SetContentModified();
            }
        }

        /// <summary>
        /// The named controls of a page, each with the page's name.
        /// </summary>
        public IEnumerable<Tuple<string, ComponentDescriptor>> EnumPageControlsNames(string pageName)
        {
            var data = GetPage(pageName);
            if (data == null)
                return Enumerable.Empty<Tuple<string, ComponentDescriptor>>();
            return ComponentDescriptor.WalkComponents(data).Where(c => !string.IsNullOrEmpty(c.Name)).Select(c => Tuple.Create(pageName, c));
        }

        /// <summary>
        /// A control of a page: the page itself for an empty path, else the control at the path of
        /// control names separated by '.'.
        /// </summary>
        public ComponentDescriptor GetControlDescriptor(string pageName, string controlPath)
        {
            var data = GetPage(pageName);
            if (data == null || string.IsNullOrEmpty(controlPath))
                return data;
            ComponentDescriptor current = data;
            foreach (var name in controlPath.Split('.'))
            {
                current = ComponentDescriptor.WalkComponents(current).FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
                if (current == null)
                    return null;
            }
            return current;
        }

        /// <summary>
        /// The size a control of a page has in its file.
        /// </summary>
        public bool GetControlSize(string pageName, string controlName, out System.Drawing.Size size)
        {
            size = System.Drawing.Size.Empty;
            var cd = GetControlDescriptor(pageName, controlName);
            if (cd == null)
                return false;
            var p = cd.GetProperty("Size");
            if (p == null || p.Value == null)
                return false;
            var value = p.Value.ConstructValue(new DummyControlContext());
            if (!(value is System.Drawing.Size))
                return false;
            size = (System.Drawing.Size)value;
            return true;
        }

        /// <summary>
        /// Marks the images a page uses as in use in every design holding them.
        /// </summary>
        public void UpdateElementsInUse(string pageFileName)
        {
            var used = new HashSet<string>(ImagesUsedBy(_pages.Where(p => string.Equals(p.FileName, pageFileName, StringComparison.OrdinalIgnoreCase))), StringComparer.OrdinalIgnoreCase);
            foreach (var design in _designs)
            {
                foreach (var image in design.Images)
                {
                    if (used.Contains(image.Image.FileName))
                        image.IsInUse = true;
                }
            }
        }

        /// <summary>
        /// The image files the given pages name in their property values.
        /// </summary>
        internal IEnumerable<string> ImagesUsedBy(IEnumerable<HMIPage> pages)
        {
            var names = new HashSet<string>(_images.Select(i => i.FileName), StringComparer.OrdinalIgnoreCase);
            var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var page in pages)
            {
                if (page.IsEncrypted)
                    continue;
                string file = GetItemFullPathName(page.FileName);
                if (!File.Exists(file))
                    continue;
                foreach (var name in names)
                {
                    if (!used.Contains(name) && File.ReadAllText(file).IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                        used.Add(name);
                }
            }
            return used;
        }

        #endregion

        #region Validation errors

        /// <summary>
        /// Raised when the errors stored for a page or design change.
        /// </summary>
        public event EventHandler ValidationErrorsChanged;

        /// <summary>
        /// Replaces the errors stored for a page or a design (the list may be empty).
        /// </summary>
        public void SetValidationErrors(List<JalvadorValidationError> errors, object source)
        {
            if (source == null)
                return;
            _validationErrors[source] = errors ?? new List<JalvadorValidationError>();
            ValidationErrorsChanged?.Invoke(this, EventArgs.Empty);
        }

        public IEnumerable<JalvadorValidationError> GetValidationErrors(object source)
        {
            List<JalvadorValidationError> errors;
            return _validationErrors.TryGetValue(source, out errors) ? errors : Enumerable.Empty<JalvadorValidationError>();
        }

        #endregion

        #region Images (IResourceManager)

        public HMIImage GetOrCreateImageFor(string fileName)
        {
            fileName = Path.GetFileName(fileName);
            var image = FindImageByName(fileName);
            if (image == null)
            {
                image = new HMIImage { FileName = fileName, Owner = this };
                ReadImageInfo(image);
                _images.Add(image);
            }
            return image;
        }

        public HMIImage FindImageByName(string name)
        {
            name = Path.GetFileName(name ?? string.Empty);
            return _images.FirstOrDefault(i => string.Equals(i.FileName, name, StringComparison.OrdinalIgnoreCase));
        }

        public HMIImage FindImageByContent(long crc32)
        {
            foreach (var image in _images)
            {
                int w, h;
                long size, crc;
                DateTime time;
                GetImageInfo(image.FileName, "crc32", out w, out h, out size, out time, out crc);
                if (crc == crc32)
                    return image;
            }
            return null;
        }

        public Bitmap LoadImage(string fileName, out long filesize)
        {
            string file = GetImageFullPathName(fileName);
            filesize = File.Exists(file) ? new FileInfo(file).Length : 0;
            if (filesize == 0)
                return null;
            // a copy, so the file stays free for renames and replacements
            using (var stream = new MemoryStream(File.ReadAllBytes(file)))
            using (var loaded = new Bitmap(stream))
                return new Bitmap(loaded);
        }

        public void GetImageInfo(string fileName, string what, out int width, out int height, out long fileSize, out DateTime fileLastWriteUtc, out long crc32)
        {
            width = height = 0;
            fileSize = crc32 = 0;
            fileLastWriteUtc = DateTime.MinValue;
            string file = GetImageFullPathName(fileName);
            if (!File.Exists(file))
                return;
            var info = new FileInfo(file);
            fileSize = info.Length;
            fileLastWriteUtc = info.LastWriteTimeUtc;
            var wanted = (what ?? string.Empty).ToLowerInvariant();
            if (wanted.Contains("crc32"))
                crc32 = Crc32(File.ReadAllBytes(file));
            if (wanted.Contains("width") || wanted.Contains("height"))
            {
                try
                {
                    using (var stream = File.OpenRead(file))
                    using (var image = Image.FromStream(stream, false, false))
                    {
                        width = image.Width;
                        height = image.Height;
                    }
                }
                catch (ArgumentException)
                {
                    // not an image the framework reads: no size
                }
            }
        }

        /// <summary>
        /// Copies an image file into the working folder (under newName when given) and makes it
        /// known.
        /// </summary>
        public void ImportImageFile(string nameAndPath, string newName)
        {
            string name = string.IsNullOrEmpty(newName) ? Path.GetFileName(nameAndPath) : Path.GetFileName(newName);
            string target = GetImageFullPathName(name);
            if (!string.Equals(Path.GetFullPath(nameAndPath), Path.GetFullPath(target), StringComparison.OrdinalIgnoreCase))
                File.Copy(nameAndPath, target, true);
            var image = GetOrCreateImageFor(name);
            ReadImageInfo(image);
        }

        public void ExportImageFile(string name, string newNameAndPath)
        {
            File.Copy(GetImageFullPathName(name), newNameAndPath, true);
        }

        public string GetImageFullPathName(string imageName)
        {
            return GetItemFullPathName(imageName);
        }

        /// <summary>
        /// Null when name may name a new image, else the reason it may not.
        /// </summary>
        public string CanBeImageName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return SharedLibrary.Properties.Localizable.ErrEmptyName;
            if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || HMIImage.ImageFormatFromExtension(name) == null)
                return string.Format(Properties.Localizable.StrInvalidName_0_, name);
            return null;
        }

        /// <summary>
        /// Renames an image file and the references to it in the pages; with overwrite an existing
        /// image of the new name is replaced.
        /// </summary>
        public void RenameImage(HMIImage image, string newName, bool overwrite)
        {
            if (image == null)
                throw new ArgumentNullException(nameof(image));
            newName = Path.GetFileName(newName);
            if (string.Equals(image.FileName, newName, StringComparison.Ordinal))
                return;
            var other = FindImageByName(newName);
            if (other != null && other != image && !overwrite)
                throw new ApplicationException(string.Format(Properties.Localizable.StrErrorImageNameClashX, newName));

            string oldName = image.FileName;
            string from = GetImageFullPathName(oldName);
            string to = GetImageFullPathName(newName);
            if (!string.Equals(from, to, StringComparison.OrdinalIgnoreCase) && File.Exists(to))
                File.Delete(to);
            if (File.Exists(from))
                File.Move(from, to);
            if (other != null && other != image)
                _images.Remove(other);
            image.FileName = newName;
            ReplaceImageReferences(oldName, newName);
        }

        /// <summary>
        /// Replaces an image's content by another file, renaming it when newName differs.
        /// </summary>
        public void ReplaceImage(HMIImage image, string fileAndPath, string newName)
        {
            if (image == null)
                throw new ArgumentNullException(nameof(image));
            File.Copy(fileAndPath, GetImageFullPathName(image.FileName), true);
            if (!string.IsNullOrEmpty(newName) && !string.Equals(newName, image.FileName, StringComparison.OrdinalIgnoreCase))
                RenameImage(image, newName, true);
            ReadImageInfo(image);
            foreach (var design in _designs.Where(d => d.Images.FindByFileName(image.FileName) != null))
                design.SetContentModified();
        }

        /// <summary>
        /// Removes the images no page of the design uses, after the user agreed.
        /// </summary>
        public void RemoveUnusedImages(FrameworkElement sender, DesignItem design)
        {
            var used = new HashSet<string>(ImagesUsedBy(design.Pages.Select(p => p.Page)), StringComparer.OrdinalIgnoreCase);
            var unused = design.Images.Where(i => !i.IsEncrypted && !used.Contains(i.Image.FileName)).ToList();
            if (unused.Count == 0)
                return;
            if (sender != null && MPMessageBox.Show(MPMessageBox.Outlook.Question, sender, Properties.Localizable.CmdPurgeUnused,
                    string.Join(Environment.NewLine, unused.Select(i => i.Image.FileName)), Pelrorix.Windows.Controls.TaskDialogButton.YesNo, Pelrorix.Windows.Controls.TaskDialogResult.No) != Pelrorix.Windows.Controls.TaskDialogResult.Yes)
                return;
            foreach (var image in unused)
                design.RemoveImage(image);
        }

        private void ReplaceImageReferences(string oldName, string newName)
        {
            foreach (var page in _pages.Where(p => !p.IsEncrypted))
            {
                string file = GetItemFullPathName(page.FileName);
                if (!File.Exists(file))
                    continue;
                string text = File.ReadAllText(file);
                string replaced = text.Replace(">" + oldName + "<", ">" + newName + "<").Replace("\"" + oldName + "\"", "\"" + newName + "\"");
                if (!ReferenceEquals(text, replaced) && text != replaced)
                {
                    File.WriteAllText(file, replaced);
                    _loadedPages.Remove(page.FileName);
                    var owner = OwnerOf(page);
                    if (owner != null)
                        owner.SetContentModified();
                }
            }
        }

        private void ReadImageInfo(HMIImage image)
        {
            int w, h;
            long size, crc;
            DateTime time;
            GetImageInfo(image.FileName, "width,height,filesize", out w, out h, out size, out time, out crc);
            image.Width = w;
            image.Height = h;
            image.FileSizeInKb = (size + 1023) / 1024;
            image.Reload();
        }

        internal static long Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }

        #endregion

        #region Files

        /// <summary>
        /// Full path of a page or image file of the working folder.
        /// </summary>
        public string GetItemFullPathName(string fileName)
        {
            return Path.Combine(_folder, Path.GetFileName(fileName ?? string.Empty));
        }

        public string BuildFileLocation(string file)
        {
            return GetItemFullPathName(file);
        }

        /// <summary>
        /// Full path of a folder or file under the program's user data folder, where the designer
        /// unpacks its standard libraries and keeps the custom ones.
        /// </summary>
        public static string GetDataPath(string relativePath)
        {
            return Path.Combine(AppFolders.s_AppDataAbsFolder, relativePath);
        }

        /// <summary>
        /// A file name with the prefix of its storage ("RAM:NAME").
        /// </summary>
        public static string AddStoragePrefix(string fileName, ProgramStorage_t storage)
        {
            foreach (var s in StorageNames)
            {
                if (s.Key == storage)
                    return s.Value + fileName;
            }
            return fileName;
        }

        #endregion

        #region Cached commands

        private static readonly Dictionary<string, string> s_cachedCommands = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The controller's verdict on a command checked before (null error: valid).
        /// </summary>
        public static bool TryGetCachedCommand(string command, out string error)
        {
            lock (s_cachedCommands)
                return s_cachedCommands.TryGetValue(command ?? string.Empty, out error);
        }

        public static void SetCachedCommand(string command, string error)
        {
            lock (s_cachedCommands)
                s_cachedCommands[command ?? string.Empty] = error;
        }

        #endregion

        #region Disposing

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            if (_project != null && _project.GetAttachedObject(AttachedObjectName) == this)
                _project.SetAttachedObject(AttachedObjectName, null);
            try
            {
                if (Directory.Exists(_folder))
                    Directory.Delete(_folder, true);
            }
            catch (IOException)
            {
                // a file still open: the temporary folder stays
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        #endregion
    }
}
