/*
 * Builds a lazily filled tree of shell namespace folders, rooted at the desktop, for a WPF tree
 * view to bind to. Each node keeps its item ID relative to its parent, and it builds its absolute
 * ID list and binds its IShellFolder only when first needed. Children are enumerated on a shared
 * STA dispatcher thread when a node is expanded, with a mark-and-sweep pass that keeps existing
 * nodes. A hidden message-only window registered for shell change notifications maps each event
 * back to a node through FindSubFolder, then updates, re-enumerates or removes it. Icons come from
 * a cache keyed by system image list and icon index, fetched by a second background STA thread. A
 * tree must be created through CreateRoot, which starts the shared thread, and disposing the root
 * stops the notifications and releases that thread.
 */
#nullable disable

namespace Jalvador.SharedLibrary.UI
{
    using Windows.Native;
    using static Windows.Native.ShellAPI;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// One node of the folder tree; the root and every descendant share one CommonProperties
    /// instance, and all shell calls on nodes are meant to run on _shellThread.
    /// </summary>
    public class ShellFolderInfo : Jalvador.BaseLib.NotifyPropertyChangedBase, IDisposable
    {
        /// <summary>
        /// Selects which parts of a node UpdateItem refreshes; All sets every bit, so every flag
        /// test inside UpdateItem passes.
        /// </summary>
        [Flags]
        enum UpdateType : uint
        {
            Icons = 1u << 0,
            Names = 1u << 1,
            Path = 1u << 2,
            Attributes = 1u << 3,
            All = UInt32.MaxValue
        }


        /// <summary>
        /// Shared by every tree in the process; Start and Stop keep a count, so the thread ends
        /// only when the last root is disposed.
        /// </summary>
        static ShellFolderThread _shellThread = new();
        CommonProperties _common;
        /// <summary>
        /// ID relative to the parent's folder (for the root, the desktop ID from
        /// SHGetFolderLocation); this node owns it and frees it in DisposeCore or when SetPIDL
        /// replaces it.
        /// </summary>
        IntPtr _childPIDL = IntPtr.Zero;
        /// <summary>
        /// Cached absolute ID list built by FullPIDL; zero means "not built yet", and ResetFullPIDL
        /// frees it and sets it back to zero.
        /// </summary>
        IntPtr _fullPIDL = IntPtr.Zero;
        /// <summary>
        /// One-slot buffer that GetAttributes fills on each call, because GetAttributesOf takes an
        /// array of child IDs.
        /// </summary>
        IntPtr[] _arrPIDL = new IntPtr[1];
        IShellFolder _shellFolder;
        /// <summary>
        /// New nodes start with the shared one-element sentinel holding null, so the view can show
        /// an expander before any enumeration; loops over children skip null entries for this
        /// reason.
        /// </summary>
        ShellFolderInfo[] _children = _childrenNotEnumerated;
        static ShellFolderInfo[] _childrenNotEnumerated = new ShellFolderInfo[1];
        static ShellFolderInfo[] _childrenEmpty = new ShellFolderInfo[0];
        /// <summary>
        /// Set only at the end of a successful EnumerateSubfoldersCore and cleared by
        /// ResetSubfolders; recursive updates, invalidation and FindSubFolder only descend into
        /// nodes where it is true.
        /// </summary>
        bool _isEnumerated = false;
        /// <summary>
        /// Mark used by EnumerateSubfoldersCore: cleared on every existing child, set on each child
        /// seen again, and any child still unmarked afterwards is disposed.
        /// </summary>
        bool _keepAfterEnumeration = false;
        bool _isRenaming;
        bool _canEnumerate = true;
        bool _isSelected;
        bool _isExpanded;
        bool _isBusy;
        string _displayName;
        string _editName;
        string _typeName = string.Empty;
        string _path = string.Empty;
        ImageSource _image;
        ImageSource _imageSelected;
        ImageSource _defaultImage;
        bool _isDisposed = false;
        bool _isDisposing = false;

        /// <summary>
        /// Small-icon size in pixels from GetSystemMetrics, read once in the static constructor.
        /// </summary>
        public static double SmallIconWidth { get; private set; }
        public static double SmallIconHeight { get; private set; }

        /// <summary>
        /// Lazily bound folder interface; the root's is set in its constructor, a child's is bound
        /// through its parent, and it stays null if the child ID is empty.
        /// </summary>
        IShellFolder ShellFolder
        {
            get
            {
                if (_shellFolder == null)
                {
                    InitShellFolder();
                }

                return _shellFolder;
            }
        }
        /// <summary>
        /// Built on first use by joining the parent's absolute list with this node's ID, recursing
        /// up to the root, which clones its own ID; for example, desktop → C: → Windows yields
        /// ILCombine(ILCombine(clone(desktop), C:), Windows).
        /// </summary>
        public IntPtr FullPIDL
        {
            get
            {
                if (_fullPIDL == IntPtr.Zero)
                {
                    _fullPIDL = Parent != null ? PIDL.ILCombine(Parent.FullPIDL, _childPIDL) : PIDL.ILClone(_childPIDL);
                }

                return _fullPIDL;
            }
        }
        public ShellFolderInfo Parent { get; private set; }
        /// <summary>
        /// The setter raises a change only when the array reference differs, so callers must assign
        /// a new array for the view to notice a change.
        /// </summary>
        public ShellFolderInfo[] Children
        {
            get { return _children; }
            set
            {
                if (_children != value)
                {
                    _children = value;
                    NotifyPropertyChanged("Children");
                }
            }
        }
        public SFGAO Attributes { get; private set; }
        /// <summary>
        /// Returns true when there is no file-system path (virtual folders), false when the
        /// directory is missing or any exception occurs. Otherwise access is granted only if no
        /// deny rule for the user shares any bit with right and some allow rule contains all of its
        /// bits; with right = Read|Write, an allow rule for Read alone fails, and a deny rule for
        /// Write alone blocks.
        /// </summary>
        public bool CheckForRight(FileSystemRights right)
        {
            try
            {
                var path = Path;
                if (string.IsNullOrWhiteSpace(path))
                {
                    return true;
                }

                if (!Directory.Exists(path))
                {
                    return false;
                }

                var rightsSecurity = Directory.GetAccessControl(path);
                if (rightsSecurity is null)
                {
                    return false;
                }

                // Explicit and inherited rules are both included, with identities as SIDs, so each
                // one can be passed to IsInRole(SecurityIdentifier).
                var rules = rightsSecurity.GetAccessRules(true, true, typeof(SecurityIdentifier)).OfType<FileSystemAccessRule>();

                var wp = Thread.CurrentPrincipal as WindowsPrincipal;
                // Only rules whose PELRORIX is in the current principal's token count; this assumes
                // Thread.CurrentPrincipal holds a WindowsPrincipal.
                var rulesOfCurrentUser = rules.Where(r => wp!.IsInRole(r.IdentityReference as SecurityIdentifier));

                // Both queries are lazy over rulesOfCurrentUser, so the role checks run again for
                // each Any call below.
                var deniedRules = rulesOfCurrentUser.Where(r => r.AccessControlType == AccessControlType.Deny);
                var allowsRules = rulesOfCurrentUser.Where(r => r.AccessControlType == AccessControlType.Allow);

                return !deniedRules.Any(r => (r.FileSystemRights & right) != 0) && allowsRules.Any(r => (r.FileSystemRights & right) == right);

            }
            catch (Exception) { }

            return false;
        }

        /// <summary>
        /// Only the root's value is used: IsRenaming stores the renaming node here through Root.
        /// </summary>
        public ShellFolderInfo RenamedChild { get; private set; }
        /// <summary>
        /// Walks the Parent chain up to the node that has no parent.
        /// </summary>
        ShellFolderInfo Root
        {
            get
            {
                ShellFolderInfo root = this;
                while (root.Parent != null)
                {
                    root = root.Parent;
                }

                return root;
            }
        }
        /// <summary>
        /// Entering rename mode records this node on the root; leaving it clears the record only if
        /// it still points here, so a later rename started on another node is not erased.
        /// </summary>
        public bool IsRenaming
        {
            get { return _isRenaming; }
            set
            {
                if (_isRenaming != value)
                {
                    _isRenaming = value;
                    if (_isRenaming)
                    {
                        Root.RenamedChild = this;
                    }
                    else
                    {
                        if (Root.RenamedChild == this)
                        {
                            Root.RenamedChild = null;
                        }
                    }

                    NotifyPropertyChanged("IsRenaming");
                }
            }
        }
        /// <summary>
        /// Read and cleared by the EditName setter, which uses it to turn the next assignment
        /// during a rename into a cancel that restores the previous name.
        /// </summary>
        public bool IsRenamingCancelled { get; set; }
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }
        /// <summary>
        /// Expanding queues EnumerateSubfolders on the shell thread at Normal priority, or runs it
        /// at once when already on that thread; collapsing only raises the change and keeps the
        /// children.
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    NotifyPropertyChanged("IsExpanded");
                    if (value)
                    {
                        _shellThread.Postpone(
                            System.Windows.Threading.DispatcherPriority.Normal,
                            new Action(() => EnumerateSubfolders())
                            );
                    }
                }
            }
        }
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    NotifyPropertyChanged("IsBusy");
                }
            }
        }
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                if (_displayName != value)
                {
                    _displayName = value;
                    NotifyPropertyChanged("DisplayName");
                }
            }
        }
        /// <summary>
        /// While a rename is active, assigning a new value commits it through the parent folder's
        /// SetNameOf; a nonzero HRESULT assigns the old name back. The last line always clears
        /// IsRenaming, so any assignment, including a names refresh from UpdateItem, ends rename
        /// mode on this node.
        /// </summary>
        public string EditName
        {
            get { return _editName; }
            set
            {
                if (_editName != value)
                {
                    string oldValue = _editName;
                    _editName = value;
                    NotifyPropertyChanged("EditName");
                    if (IsRenaming)
                    {
                        if (IsRenamingCancelled)
                        {
                            // Restoring the old value re-enters this setter; rename mode and the
                            // cancel flag are cleared first, so the nested call only stores it.
                            IsRenamingCancelled = false;
                            IsRenaming = false;
                            EditName = oldValue;
                        }
                        else
                        {
                            // SetNameOf runs on the shell thread because the folder objects were
                            // bound there; if the thread has no dispatcher, Invoke returns false
                            // and the new name is kept.
                            if (_shellThread.Invoke(() =>
                            {
                                IntPtr pidlAbs;
                                return Parent.ShellFolder.SetNameOf(_common.HwndOwner, _childPIDL, value, SHGNO.FOREDITING, out pidlAbs) != 0;
                            }))
                            {
                                EditName = oldValue;
                            }
                        }
                    }
                }

                IsRenaming = false;
            }
        }
        public string TypeName
        {
            get { return _typeName; }
            set
            {
                if (_typeName != value)
                {
                    _typeName = value;
                    NotifyPropertyChanged("TypeName");
                }
            }
        }


        public string Path
        {
            get { return _path; }
            set
            {
                if (_path != value)
                {
                    _path = value;
                    NotifyPropertyChanged("Path");
                }
            }
        }
        /// <summary>
        /// Fetched once from the icons cache and kept until UpdateItem with Icons clears it; the
        /// fetch blocks until the icon worker thread has answered.
        /// </summary>
        public ImageSource Image
        {
            get
            {
                if (_image == null)
                {
                    _image = _common.IconsCache.GetIcon(this, false);
                }

                return _image;
            }
        }
        public ImageSource ImageSelected
        {
            get
            {
                if (_imageSelected == null)
                {
                    _imageSelected = _common.IconsCache.GetIcon(this, true);
                }

                return _imageSelected;
            }
        }

        /// <summary>
        /// Taken from the cache by path; the default cache ignores the path and returns the shared
        /// folder icon.
        /// </summary>
        public ImageSource DefaultImage
        {
            get
            {
                if (_defaultImage == null)
                {
                    _defaultImage = _common.IconsCache.GetDefaultIcon(Path);
                }

                return _defaultImage;
            }
        }

        /// <summary>
        /// False on this node or any ancestor disables enumeration for the whole subtree;
        /// DisposeCore sets it so enumeration loops still running on the subtree stop early.
        /// </summary>
        public bool CanEnumerate
        {
            get { return _canEnumerate && (Parent == null || Parent.CanEnumerate); }
            set { _canEnumerate = value; }
        }

        static ShellFolderInfo()
        {
            SmallIconWidth = User32.GetSystemMetrics(SystemMetric.SM_CXSMICON);
            SmallIconHeight = User32.GetSystemMetrics(SystemMetric.SM_CYSMICON);
        }
        /// <summary>
        /// Start raises the thread's count and creates the thread once; the node is built on that
        /// thread so the desktop folder and the notification window belong to it. An exception from
        /// the constructor is carried back and thrown on the caller's thread, and a null result
        /// means the thread had no dispatcher.
        /// </summary>
        public static ShellFolderInfo CreateRoot(ShellFolderTreeView treeView, IShellIconsCache iconsCache, params CSIDL[] csidlsToSkip)
        {
            _shellThread.Start();
            Exception exThread = null;
            ShellFolderInfo res = _shellThread.Invoke(() =>
            {
                try
                {
                    return new ShellFolderInfo(treeView, iconsCache, csidlsToSkip);
                }
                catch (Exception ex)
                {
                    exThread = ex;
                    return null;
                }
            });

            if (exThread != null)
            {
                throw exThread;
            }

            return res;
        }
        /// <summary>
        /// The desktop folder is stored directly, which is why InitShellFolder does nothing for the
        /// root. CommonProperties is created after _childPIDL is set because it registers
        /// notifications for the root's FullPIDL.
        /// </summary>
        private ShellFolderInfo(ShellFolderTreeView treeView, IShellIconsCache iconsCache, params CSIDL[] csidlsToSkip)
        {
            Parent = null;
            if ((ShellAPI.SHGetDesktopFolder(out _shellFolder) < 0) || (_shellFolder == null))
            {
                throw new ApplicationException(Properties.Localizable.StrFailedToGetDesktopsIShellFolder);
            }

            if ((ShellAPI.SHGetFolderLocation(IntPtr.Zero, CSIDL.DESKTOP, IntPtr.Zero, 0, out _childPIDL) < 0) || (_childPIDL == IntPtr.Zero))
            {
                throw new ApplicationException(Properties.Localizable.StrFailedToGetDesktopsFullPIDL);
            }

            _common = new CommonProperties(treeView, this, iconsCache, csidlsToSkip);
            CommonInit(_childPIDL);
        }
        /// <summary>
        /// Takes ownership of childPIDL and shares the parent's CommonProperties, so the whole tree
        /// uses one notification window, icon cache and skip list.
        /// </summary>
        private ShellFolderInfo(ShellFolderInfo parent, IntPtr childPIDL)
        {
            Parent = parent;
            _common = parent._common;
            CommonInit(childPIDL);
        }
        /// <summary>
        /// Attributes must be loaded before ResetSubfolders, which picks the sentinel or the empty
        /// array from the HASSUBFOLDER bit.
        /// </summary>
        private void CommonInit(IntPtr childPIDL)
        {
            _childPIDL = childPIDL;
            UpdateItem(UpdateType.All, false);
            ResetSubfolders();
        }
        ~ShellFolderInfo()
        {
        }
        /// <summary>
        /// On the shell thread the node is torn down at once. Elsewhere, a root probes the thread
        /// with a Send-priority item and waits up to 100 ms; if that item ran, DisposeCore is
        /// queued there, otherwise the root only stops the thread. Non-root nodes disposed from
        /// another thread skip both branches.
        /// </summary>
        public void Dispose()
        {
            if (!_isDisposed && !_isDisposing)
            {
                _isDisposing = true;

                if (_shellThread.CheckAccess())
                {
                    DisposeCore();
                }
                else
                {
                    bool isWorking = false;
                    bool isRoot = (Parent == null);
                    if (isRoot)
                    {
                        _shellThread.Postpone(
                            System.Windows.Threading.DispatcherPriority.Send,
                            new Action(() => { isWorking = true; })
                            )?.Wait(TimeSpan.FromMilliseconds(100));
                    }

                    if (isWorking)
                    {
                        _shellThread.Postpone(
                            System.Windows.Threading.DispatcherPriority.Send,
                            new Action(() => DisposeCore())
                            );
                    }
                    else
                    {
                        if (isRoot)
                        {
                            _shellThread.Stop();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Enumeration is disabled first so running loops on this subtree stop, then children are
        /// disposed before this node's folder and IDs are released; only the root also disposes the
        /// shared notifications and stops the thread.
        /// </summary>
        void DisposeCore()
        {
            CanEnumerate = false;
            ResetSubfolders();
            ResetShellFolder();
            if (_childPIDL != IntPtr.Zero)
            {
                PIDL.ILFree(_childPIDL);
                _childPIDL = IntPtr.Zero;
            }

            ResetFullPIDL();
            _isDisposed = true;
            if (Parent == null)
            {
                _common.Dispose();
                GC.Collect();
                _shellThread.Stop();
            }
        }
        /// <summary>
        /// Binds the child through the parent's folder; the raw pointer from BindToObject is
        /// released once the runtime wrapper has been created, so only the wrapper keeps the object
        /// alive. The root returns without binding, and a binding failure throws.
        /// </summary>
        private void InitShellFolder()
        {
            IntPtr pShellFolder;
            if (Parent != null)
            {
                if (PIDL.IsNullOrEmpty(_childPIDL))
                {
                    return;
                }

                if ((Parent.ShellFolder.BindToObject(_childPIDL, IntPtr.Zero, ref ShellAPI.IID_IShellFolder, out pShellFolder) != 0) ||
                    (pShellFolder == IntPtr.Zero))
                {
                    throw new ApplicationException(Properties.Localizable.StrFailedToBindToIShellFolderInterface);
                }

                IShellFolder shellFolder = Marshal.GetTypedObjectForIUnknown(pShellFolder, typeof(IShellFolder)) as IShellFolder;
                Marshal.Release(pShellFolder);
                if (shellFolder == null)
                {
                    throw new ApplicationException(Properties.Localizable.StrFailedToGetIShellFolderInterface);
                }

                _shellFolder = shellFolder;
            }
        }

        /// <summary>
        /// Children read their names and attributes from the parent's folder, while the root has no
        /// parent and uses SHGetFileInfo on its absolute list, which also fills TypeName. If
        /// SHGetPathFromIDList fails, as it does for virtual folders, Path keeps its previous
        /// value. The recursive pass reaches only enumerated nodes.
        /// </summary>
        private void UpdateItem(UpdateType type, bool bRecursive)
        {
            bool bUpdateNames = (type & UpdateType.Names) > 0;
            bool bUpdateAttributes = (type & UpdateType.Attributes) > 0;
            if (bUpdateNames || bUpdateAttributes)
            {
                // Mask of the attributes requested; GetAttributesOf and SHGetFileInfo with
                // ATTR_SPECIFIED report only these bits.
                SFGAO ulAttrs = SFGAO.HASSUBFOLDER | SFGAO.READONLY | SFGAO.CANDELETE | SFGAO.CANRENAME;
                if (Parent != null)
                {
                    if (bUpdateNames)
                    {
                        STRRET str;
                        if ((Parent.ShellFolder.GetDisplayNameOf(_childPIDL, SHGNO.NORMAL, out str) == 0) &&
                            (ShellAPI.StrRetToStr(ref str, _childPIDL, out string strDisplayName) == 0) &&
                            (!string.IsNullOrEmpty(strDisplayName)))
                        {
                            DisplayName = strDisplayName;
                        }

                        STRRET strEdit;
                        if ((Parent.ShellFolder.GetDisplayNameOf(_childPIDL, SHGNO.FOREDITING, out strEdit) == 0) &&
                            (ShellAPI.StrRetToStr(ref strEdit, _childPIDL, out string strEditName) == 0) &&
                            (!string.IsNullOrEmpty(strEditName)))
                        {
                            // When no editing name is available, the display name is used instead,
                            // so EditName is set whenever names are updated.
                            EditName = strEditName;
                        }
                        else
                        {
                            EditName = DisplayName;
                        }
                    }

                    if (bUpdateAttributes)
                    {
                        SFGAO ulChildAttrs = ulAttrs;
                        if (Parent.GetAttributes(_childPIDL, ref ulChildAttrs))
                        {
                            Attributes = ulChildAttrs;
                        }
                    }
                }
                else
                {
                    SHFILEINFO sfi = new();
                    sfi.dwAttributes = ulAttrs;
                    SHGFI uFlags = SHGFI.PIDL;
                    if (bUpdateNames)
                    {
                        uFlags |= (SHGFI.DISPLAYNAME | SHGFI.TYPENAME);
                    }

                    if (bUpdateAttributes)
                    {
                        uFlags |= (SHGFI.ATTR_SPECIFIED | SHGFI.ATTRIBUTES);
                    }

                    // SHGetFileInfo returns zero on failure for these flags, and the root's data
                    // is required, so the failure throws.
                    if (ShellAPI.SHGetFileInfo(FullPIDL, FILE_ATTRIBUTE.NONE, out sfi, ShellAPI.cbFileInfo, uFlags) == IntPtr.Zero)
                    {
                        throw new ApplicationException(Properties.Localizable.StrFailedToGetFolderInfo);
                    }

                    if (bUpdateNames)
                    {
                        DisplayName = sfi.szDisplayName;
                        TypeName = sfi.szTypeName;
                    }

                    if (bUpdateAttributes)
                    {
                        Attributes = sfi.dwAttributes;
                    }
                }
            }

            if ((type & UpdateType.Path) > 0)
            {
                // Fixed buffer of MAX_PATH characters, which SHGetPathFromIDList requires as its
                // output size.
                StringBuilder sbPath = new(NativeConstants.MAX_PATH);
                if (ShellAPI.SHGetPathFromIDList(FullPIDL, sbPath))
                {
                    Path = sbPath.ToString();
                }
            }

            // Only the cached images are dropped; the change notices make bound views read Image
            // again, which fetches fresh icons.
            if ((type & UpdateType.Icons) > 0)
            {
                _image = null;
                NotifyPropertyChanged("Image");
                _imageSelected = null;
                NotifyPropertyChanged("ImageSelected");
            }

            if (bRecursive && _isEnumerated)
            {
                foreach (var child in Children)
                {
                    if (child != null)
                    {
                        child.UpdateItem(type, bRecursive);
                    }
                }
            }
        }
        /// <summary>
        /// Used for rename notifications: pidlChild points into notification memory, so
        /// SHGetRealIDL creates this node's own copy after the old ID is freed. Every absolute list
        /// and bound folder below embeds the old ID and is invalidated, paths are refreshed for the
        /// whole subtree, and names and icons only for this node. The root and empty input are
        /// ignored.
        /// </summary>
        public void SetPIDL(IntPtr pidlChild)
        {
            if ((Parent == null) || PIDL.IsNullOrEmpty(pidlChild))
            {
                return;
            }

            PIDL.ILFree(_childPIDL);
            ShellAPI.SHGetRealIDL(Parent.ShellFolder, pidlChild, out _childPIDL);
            InvalidateFullPIDLAndShellFolderRecursive();
            UpdateItem(UpdateType.Path, true);
            UpdateItem(UpdateType.Icons | UpdateType.Names, false);
        }

        private void ResetFullPIDL()
        {
            if (_fullPIDL != IntPtr.Zero)
            {
                PIDL.ILFree(_fullPIDL);
                _fullPIDL = IntPtr.Zero;
            }
        }

        private void ResetShellFolder()
        {
            if (_shellFolder != null)
            {
                // Releases the runtime wrapper at once; the next ShellFolder read binds again
                // through the parent.
                Marshal.ReleaseComObject(_shellFolder);
                _shellFolder = null;
            }
        }

        /// <summary>
        /// Descendants are reset too because their absolute lists start with this node's ID and
        /// their folders were bound through this one.
        /// </summary>
        private void InvalidateFullPIDLAndShellFolderRecursive()
        {
            ResetFullPIDL();
            ResetShellFolder();
            if (_isEnumerated)
            {
                foreach (var child in _children)
                {
                    if (child != null)
                    {
                        child.InvalidateFullPIDLAndShellFolderRecursive();
                    }
                }
            }
        }

        /// <summary>
        /// Disposes every real child (the sentinel's null is skipped), then chooses the sentinel or
        /// the empty array from the current HASSUBFOLDER bit and collapses the node. Collapsing
        /// does not start an enumeration.
        /// </summary>
        private void ResetSubfolders()
        {
            if (_children != null)
            {
                foreach (var child in _children)
                {
                    if (child != null)
                    {
                        child.Dispose();
                    }
                }
            }

            Children = ((Attributes & SFGAO.HASSUBFOLDER) != 0) ? _childrenNotEnumerated : _childrenEmpty;
            _isEnumerated = false;
            IsExpanded = false;
        }

        /// <summary>
        /// Runs synchronously on the shell thread; returns false when that thread has no
        /// dispatcher, because Invoke then returns default.
        /// </summary>
        public bool EnumerateSubfolders(bool force = false)
        {
            return _shellThread.Invoke(() => EnumerateSubfoldersCore(force));
        }

        /// <summary>
        /// All child IDs are collected first and the enumerator is released, then each ID either
        /// re-marks a matching child (its copy is freed) or becomes a new node that owns it.
        /// Unmarked children are disposed, the rest are sorted, and Children is replaced only if
        /// the order or content changed. Every path that leaves res false ends in ResetSubfolders,
        /// so a collapsed node enumerated without force loses its children.
        /// </summary>
        private bool EnumerateSubfoldersCore(bool force = false)
        {
            if (_isDisposed)
            {
                return false;
            }

            _common.TreeView.BeginWaitCursor();
            var res = false;
            try
            {
                if ((!force && !_isExpanded) || !CanEnumerate)
                {
                    return false;
                }

                IsBusy = true;

                var list = _children.Where(c => c != null).ToList();
                foreach (var existChild in list)
                {
                    existChild._keepAfterEnumeration = false;
                }

                Queue<IntPtr> childrenToAppend;
                int hResult = ShellFolder.EnumObjects(_common.HwndOwner, SHCONTF.FOLDERS, out IEnumIDList pEnum);
                if (hResult < 0)
                {
                    return false;
                }

                if (pEnum == null)
                {
                    return true;
                }

                childrenToAppend = new Queue<IntPtr>();

                // Item IDs returned by Next belong to the caller, so each one queued here must be
                // freed or handed to a node.
                while ((force || _isExpanded) && CanEnumerate && pEnum.Next(1, out var pidlChild, out int fetched) == 0)
                {
                    childrenToAppend.Enqueue(pidlChild);
                }

                Marshal.ReleaseComObject(pEnum);

                // When there were no real children before, no lookup can match, so FindChild is
                // skipped for every new ID.
                bool iterationsAllowed = list.Any();
                while (childrenToAppend.Any())
                {
                    if ((!force && !_isExpanded) || !CanEnumerate)
                    {
                        // The node was collapsed or disabled mid-way: the IDs not yet processed
                        // are freed before giving up.
                        foreach (var pidl in childrenToAppend)
                        {
                            PIDL.ILFree(pidl);
                        }

                        return false;
                    }

                    var pidlChild = childrenToAppend.Dequeue();
                    if (!CanSkipChild(pidlChild))
                    {
                        if (iterationsAllowed)
                        {
                            var child = FindChild(pidlChild);
                            if (child != null)
                            {
                                child._keepAfterEnumeration = true;
                                PIDL.ILFree(pidlChild);
                                continue;
                            }
                        }

                        var newChild = new ShellFolderInfo(this, pidlChild);
                        newChild._keepAfterEnumeration = true;
                        list.Add(newChild);
                    }
                }

                // Sweep: kept children have their mark cleared for the next run, the rest are
                // removed and disposed. The i-- after RemoveAt keeps the next item from being
                // skipped: for [A kept, B unmarked, C kept], B is removed at i=1, i drops to 0,
                // and the loop checks C at index 1.
                for (int i = 0; i < list.Count; i++)
                {
                    var child = list[i];
                    if (child == null)
                    {
                        continue;
                    }

                    if (child._keepAfterEnumeration)
                    {
                        child._keepAfterEnumeration = false;
                    }
                    else
                    {
                        list.RemoveAt(i--);
                        child?.Dispose();
                    }
                }

                // Ordered by the parent folder's CompareIDs, the same order the shell uses for
                // these items.
                list.Sort((l, r) => l.CompareMe(r._childPIDL));
                // The first enumeration always differs from the one-null sentinel, so it always
                // assigns; an empty result replaces the sentinel with the shared empty array, but
                // leaves an existing empty array alone.
                if (!list.SequenceEqual(_children))
                {
                    Children = (list.Count == 0) ? _childrenEmpty : list.ToArray();
                }

                _isEnumerated = true;
                res = true;
                return true;
            }
            finally
            {
                IsBusy = false;
                if (!res)
                {
                    ResetSubfolders();
                }

                _common.TreeView.EndWaitCursor();
            }
        }
        /// <summary>
        /// Skip-list entries are absolute IDs, so the child is joined to this node's FullPIDL
        /// before the comparison, and the temporary list is freed in the finally block.
        /// </summary>
        private bool IsChildInSkipList(IntPtr pidlChild)
        {
            var skipList = _common.PIDLsToSkip;
            if (!skipList.Any())
            {
                return false;
            }

            var pidlAbs = IntPtr.Zero;
            try
            {
                pidlAbs = PIDL.ILCombine(FullPIDL, pidlChild);
                return skipList.Any(pidl => PIDL.ILIsEqual(pidlAbs, pidl));
            }
            finally
            {
                PIDL.ILFree(pidlAbs);
            }
        }

        /// <summary>
        /// Hides items that are on the skip list or that also report the stream attribute, such as
        /// file-backed containers that the shell enumerates among folders.
        /// </summary>
        private bool CanSkipChild(IntPtr pidlChild)
        {
            if (IsChildInSkipList(pidlChild))
            {
                return true;
            }

            SFGAO attrs = SFGAO.STREAM;
            if (GetAttributes(pidlChild, ref attrs) && ((attrs & SFGAO.STREAM) == SFGAO.STREAM))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only expanded nodes act; each posted call enumerates this node on the shell thread, then
        /// asks every child to do the same, and collapsed children return at once.
        /// </summary>
        public void RefreshSubfoldersRecursive()
        {
            // we must call EnumerateSubfolders() before call EnumerateSubfolders() for which this item is root:
            // otherwise events for items, which will be initialized during EnumerateSubfolders() of sub-item, would be missed
            // because this item will be considered as not enumerated in ShellNotificationHelper.MsgHook()
            if (IsExpanded)
            {
                _shellThread.Postpone(
                    System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        EnumerateSubfolders();
                        // we must call RefreshSubfoldersRecursive() always because sub-items can be initialized - see above
                        foreach (var sf in _children)
                        {
                            sf?.RefreshSubfoldersRecursive();
                        }
                    })
                    );
            }
        }

        /// <summary>
        /// Walks the folder's enumerator until it meets the wanted child, returning the existing
        /// node when one matches or else a new node that is not added to Children. IDs that do not
        /// match are freed, and null is returned when nothing matches or enumeration is disabled.
        /// </summary>
        private ShellFolderInfo EnumerateForSubfolder(IntPtr pidlChildNeeded)
        {
            if (!CanEnumerate)
            {
                return null;
            }

            int hResult = ShellFolder.EnumObjects(_common.HwndOwner, SHCONTF.FOLDERS, out IEnumIDList pEnum);
            if ((hResult == 0) && (pEnum != null))
            {
                while (CanEnumerate && pEnum.Next(1, out var pidlChild, out int fetched) == 0)
                {
                    if (IsSameSubFolder(pidlChild, pidlChildNeeded) && !CanSkipChild(pidlChild))
                    {
                        var child = FindChild(pidlChild);
                        if (child != null)
                        {
                            PIDL.ILFree(pidlChild);
                            return child;
                        }

                        return new ShellFolderInfo(this, pidlChild);
                    }
                    else
                    {
                        PIDL.ILFree(pidlChild);
                    }
                }

                Marshal.ReleaseComObject(pEnum);
            }

            return null;
        }
        /// <summary>
        /// CompareIDs puts its result in the low 16 bits of the HRESULT; reading them as a signed
        /// short gives the order, so 0x0000FFFF becomes -1 (this item first), 0 means equal and 1
        /// means after.
        /// </summary>
        private int CompareMe(IntPtr childPIDL)
        {
            return ((short)(Parent.ShellFolder.CompareIDs(0x80000000, _childPIDL, childPIDL) & 0xffff));
        }
        public void ExpandToFolder(string path, bool ensureVisible, bool focus, bool select)
        {
            ExpandToFolderWithAction(path, null, ensureVisible, focus, select);
        }

        /// <summary>
        /// Always works from the root. The absolute ID list built from the path is owned by the
        /// queued call, where ExpandToRelPIDLWithAction frees it, and the walk runs at Background
        /// priority on the shell thread.
        /// </summary>
        public void ExpandToFolderWithAction(string path, Action<ShellFolderInfo> action, bool ensureVisible, bool focus, bool select)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            if (Parent != null)
            {
                Parent.ExpandToFolderWithAction(path, action, ensureVisible, focus, select);
                return;
            }

            var pidlAbs = ShellAPI.SHSimpleIDListFromPath(path);
            if (pidlAbs == IntPtr.Zero)
            {
                return;
            }

            _shellThread.Postpone(
                System.Windows.Threading.DispatcherPriority.Background,
                new Action(() => ExpandToAbsPIDLWithAction(pidlAbs, action, ensureVisible, focus, select))
                );
        }

        private void ExpandToSubFolder(string path)
        {
            ExpandToSubFolderWithAction(path, null, true, true, true);
        }

        /// <summary>
        /// Parses path relative to this folder; while parsing fails, the last component is cut off
        /// with GetDirectoryName and the loop tries again. Once anything has been cut, the action
        /// is dropped and only the deepest ancestor that could be parsed is expanded: for
        /// "Docs\A\B" with B missing, "Docs\A" is shown and the action does not run.
        /// </summary>
        private void ExpandToSubFolderWithAction(string path, Action<ShellFolderInfo> action, bool ensureVisible, bool focus, bool select)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            if (!CanEnumerate)
            {
                return;
            }

            IntPtr pidlAbs;

            // enumerate to the deepest base folder where can't continue enumerate
            bool isBaseFolder = false;
            do
            {
                SFGAO attrs = 0;
                if (ShellFolder.ParseDisplayName(_common.HwndOwner, IntPtr.Zero, path, out uint pchEaten, out pidlAbs, ref attrs) == 0)
                {
                    if (pidlAbs != IntPtr.Zero)
                    {
                        break;
                    }
                }

                isBaseFolder = true;
                path = System.IO.Path.GetDirectoryName(path);

            } while (CanEnumerate && !string.IsNullOrEmpty(path));

            // Still zero here when every shorter path failed to parse too, so there is nothing to
            // expand.
            if (pidlAbs == IntPtr.Zero)
            {
                return;
            }

            ExpandToRelPIDLWithAction(pidlAbs, isBaseFolder ? null : action, ensureVisible, focus, select);
        }

        private void ExpandToAbsPIDL(IntPtr pidlAbs)
        {
            ExpandToAbsPIDLWithAction(pidlAbs, null, true, true, true);
        }

        /// <summary>
        /// Runs from the root. When the path lies under the user profile or the public folder (or
        /// My Documents on older systems), the walk starts at that known folder's ID list, so the
        /// node is found under that folder in the tree instead of through the drive path; otherwise
        /// the absolute list is walked from the desktop.
        /// </summary>
        private void ExpandToAbsPIDLWithAction(IntPtr pidlAbs, Action<ShellFolderInfo> action, bool ensureVisible, bool focus, bool select)
        {
            if (Parent != null)
            {
                Parent.ExpandToAbsPIDLWithAction(pidlAbs, action, ensureVisible, focus, select);
                return;
            }

            string strPath = null;
            StringBuilder sb = new(NativeConstants.MAX_PATH);
            if (ShellAPI.SHGetPathFromIDList(pidlAbs, sb))
            {
                strPath = sb.ToString();
            }

            if (!string.IsNullOrEmpty(strPath))
            {
                // try to start from base folders
                IntPtr pidlBase = IntPtr.Zero;

                // use known folder functions for Win Vista and newer
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    // user profile folder
                    if (ShellAPI.SHGetKnownFolderIDList(ref ShellAPI.FOLDERID_UsersFiles, 0, IntPtr.Zero, out pidlBase) == 0)
                    {
                        if (ShellAPI.SHGetKnownFolderPath(ref ShellAPI.FOLDERID_Profile, 0, IntPtr.Zero, out string strBase) == 0 &&
                            CheckForBase(strPath, pidlBase, strBase, action, ensureVisible, focus, select))
                        {
                            return;
                        }
                    }

                    // Public folder (c:\users\Public)
                    if (ShellAPI.SHGetKnownFolderIDList(ref ShellAPI.FOLDERID_Public, 0, IntPtr.Zero, out pidlBase) == 0)
                    {
                        if (ShellAPI.SHGetKnownFolderPath(ref ShellAPI.FOLDERID_Public, 0, IntPtr.Zero, out string strBase) == 0 &&
                            CheckForBase(strPath, pidlBase, strBase, action, ensureVisible, focus, select))
                        {
                            return;
                        }
                    }
                }
                else
                {
                    // My Documents
                    if (ShellAPI.SHGetFolderLocation(_common.HwndOwner, CSIDL.PERSONAL, IntPtr.Zero, 0, out pidlBase) == 0)
                    {
                        if (ShellAPI.SHGetFolderPath(_common.HwndOwner, CSIDL.PERSONAL, IntPtr.Zero, SHGFP.TYPE_CURRENT, sb) == 0 &&
                            CheckForBase(strPath, pidlBase, sb.ToString(), action, ensureVisible, focus, select))
                        {
                            return;
                        }
                    }
                }
            }

            ExpandToRelPIDLWithAction(pidlAbs, action, ensureVisible, focus, select);
        }

        private bool CheckForBase(string strPath, IntPtr pidlBase, string strBase, Action<ShellFolderInfo> action, bool ensureVisible, bool focus, bool select)
        {
            if (pidlBase != IntPtr.Zero)
            {
                if (!string.IsNullOrEmpty(strBase) && strPath.StartsWith(strBase))
                {
                    var strRelPath = strPath.Substring(strBase.Length).TrimStart('\\');
                    ExpandToRelPIDLWithAction(pidlBase, (ShellFolderInfo shtvi) => shtvi.ExpandToSubFolderWithAction(strRelPath, action, ensureVisible, focus, select), false, false, false);
                    return true;
                }
                else
                {
                    PIDL.ILFree(pidlBase);
                }
            }

            return false;
        }

        /// <summary>
        /// Must run on the shell thread, where VerifyAccess throws otherwise; it frees pidlRel
        /// after the walk, so callers hand it over.
        /// </summary>
        private void ExpandToRelPIDLWithAction(IntPtr pidlRel, Action<ShellFolderInfo> action, bool ensureVisible, bool focus, bool select)
        {
            _shellThread.VerifyAccess();
            _common.TreeView.BeginWaitCursor();
            {
                ExpandToRelPIDLWithActionCore(pidlRel, action, ensureVisible, focus, select);
                PIDL.ILFree(pidlRel);
            }
            _common.TreeView.EndWaitCursor();
        }

        /// <summary>
        /// Walks one ID per level: expanding this node on the shell thread runs EnumerateSubfolders
        /// immediately, so the next lookup can find an existing child. ILGetNext points into the
        /// same buffer and needs no freeing. When the list is used up the target is reached and
        /// shown and the action runs; when a level is missing, the deepest node reached is shown
        /// but the action is skipped.
        /// </summary>
        private void ExpandToRelPIDLWithActionCore(IntPtr pidlRel, Action<ShellFolderInfo> action, bool ensureVisible, bool focus, bool select)
        {
            IsExpanded = true;

            if (PIDL.IsNullOrEmpty(pidlRel))
            {
                if (ensureVisible)
                {
                    EnsureVisible(focus, select);
                }

                action?.Invoke(this);
                return;
            }

            IntPtr child = PIDL.ILCloneFirst(pidlRel);
            var subfolder = EnumerateForSubfolder(child);
            PIDL.ILFree(child);

            if (subfolder != null)
            {
                IntPtr nextChildPIDLs = PIDL.ILGetNext(pidlRel);
                subfolder.ExpandToRelPIDLWithActionCore(nextChildPIDLs, action, ensureVisible, focus, select);
            }
            else if (ensureVisible)
            {
                EnsureVisible(focus, select);
            }
        }

        /// <summary>
        /// Notification IDs are absolute from the desktop, which is the root, so the search climbs
        /// to the root and then matches one ID per level. It returns null as soon as a node on the
        /// way was never enumerated or a level has no match; an empty list is not handled here,
        /// since callers skip it.
        /// </summary>
        private ShellFolderInfo FindSubFolder(IntPtr pidlAbs)
        {
            // trying to find by local tree
            if (pidlAbs == IntPtr.Zero)
            {
                return null;
            }

            if (Parent != null)
            {
                return Parent.FindSubFolder(pidlAbs);
            }

            var search = this;
            var relPIDLs = pidlAbs;
            while ((search != null) && !PIDL.IsNullOrEmpty(relPIDLs))
            {
                if (!search._isEnumerated)
                {
                    return null;
                }

                var child = PIDL.ILCloneFirst(relPIDLs);
                relPIDLs = PIDL.ILGetNext(relPIDLs);
                search = search.FindChild(child);
                PIDL.ILFree(child);
                if (PIDL.IsNullOrEmpty(relPIDLs))
                {
                    // found last one
                    break;
                }
            }

            return search;
        }

        /// <summary>
        /// Children's IDs are relative to this node, so the comparison uses this node's folder; the
        /// sentinel's null entry is skipped.
        /// </summary>
        public ShellFolderInfo FindChild(IntPtr pidlChild)
        {
            return _children.FirstOrDefault(sf => (sf != null) && IsSameSubFolder(pidlChild, sf._childPIDL));
        }

        public bool ContainsChild(IntPtr pidlChild)
        {
            return _children.Any(sf => (sf != null) && IsSameSubFolder(pidlChild, sf._childPIDL));
        }

        /// <summary>
        /// CANONICALONLY asks whether both IDs name the same item, ignoring display order, and a
        /// zero result means they do.
        /// </summary>
        public bool IsSameSubFolder(IntPtr pidlChild1, IntPtr pidlChild2)
        {
            return ShellFolder.CompareIDs((uint)SHCIDS.CANONICALONLY, pidlChild1, pidlChild2) == 0;
        }

        /// <summary>
        /// A new array without the node is assigned so the view sees the removal; the root is never
        /// removed because it has no parent.
        /// </summary>
        private void RemoveSubFolder(IntPtr pidlAbs)
        {
            var sf = FindSubFolder(pidlAbs);
            if (sf != null && sf.Parent != null)
            {
                sf.Parent.Children = sf.Parent.Children.Where(ch => ch != sf).ToArray();
                sf.Dispose();
            }
        }

        /// <summary>
        /// Chooses the first free name: with "New folder" and "New folder (2)" present, n goes to
        /// 2, then 3, giving "New folder (3)". Names are compared case-insensitively against
        /// existing directories that start with the default name. If creation fails, an error box
        /// shows the system message for the HRESULT.
        /// </summary>
        public void CreateNewFolder()
        {
            var wnd = Window.GetWindow(_common.TreeView);
            if (string.IsNullOrEmpty(Path))
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, wnd, Properties.Localizable.StrError, Properties.Localizable.StrCanNotCreateFolderHere, true);
                return;
            }

            var defaultNewFolderName = Properties.Localizable.StrNewFolder;
            var di = new DirectoryInfo(Path);
            var folderName = defaultNewFolderName;
            if (di.Exists)
            {
                var dirs = di.GetDirectories($"{defaultNewFolderName}*");
                var n = 1;
                while (dirs.Any(sdi_ => string.Compare(sdi_.Name, folderName, true) == 0))
                {
                    folderName = $"{defaultNewFolderName} ({++n})";
                }
            }

            var fullPath = System.IO.Path.Combine(Path, folderName);
            var hResult = ShellAPI.SHCreateDirectory(new WindowInteropHelper(wnd).Handle, fullPath);
            if (hResult != 0)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, wnd, Properties.Localizable.StrFailedToCreateNewFolder, Kernel32.GetSystemMessage(hResult), true);
                return;
            }

            _shellThread.Postpone(
                System.Windows.Threading.DispatcherPriority.Input,
                new Action(() =>
                {
                    // no refresh only because new folder could produce the relevant event for re-enumerating,
                    // and it really occured latest at the end here
                    if (IsExpanded)
                    {
                        EnumerateSubfolders();
                    }
                    else
                    {
                        IsExpanded = true;
                    }

                    {
                        SFGAO attrs = 0;
                        // The name is parsed relative to this folder, so the result is a child ID
                        // that FindChild can match directly.
                        if (ShellFolder.ParseDisplayName(_common.HwndOwner, IntPtr.Zero, folderName, out uint pchEaten, out IntPtr pidlAbs, ref attrs) == 0)
                        {
                            var sf = FindChild(pidlAbs);
                            PIDL.ILFree(pidlAbs);
                            if (sf != null)
                            {
                                sf.IsSelected = true;
                                sf.Rename();
                                return;
                            }
                        }
                    }

                    // this item must be recreated during re-enumerating, so emulate the new folder rename process here,
                    // first of all we need to expand path again
                    ExpandToFolderWithAction(fullPath, sfi => sfi.Rename(), true, true, true);
                })
                );
        }

        public void EnsureVisible(bool focus, bool select)
        {
            _common.TreeView.AsyncEnsureVisible(System.Windows.Threading.DispatcherPriority.Input, this, focus, select);
        }

        /// <summary>
        /// Queued at ApplicationIdle on the tree view's own dispatcher so pending layout and input
        /// run first; if no view container is returned, nothing happens.
        /// </summary>
        private void Rename()
        {
            _common.TreeView.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                var container = _common.TreeView.GetOrCreateView(this);
                container?.Rename();
            }));
        }
        /// <summary>
        /// pFrom must be a double-null-terminated list, hence the two trailing nulls; with Shift
        /// held the delete is permanent, otherwise it can be undone. The result is not read, and
        /// the tree changes through the DELETE and RMDIR notifications.
        /// </summary>
        public void Delete()
        {
            SHFILEOPSTRUCT shFileOp = new();
            shFileOp.hwnd = _common.HwndOwner;
            shFileOp.wFunc = FO.DELETE;
            shFileOp.pFrom = $"{Path}\0\0";
            shFileOp.pTo = null;
            shFileOp.fFlags = ((Keyboard.Modifiers & ModifierKeys.Shift) != 0) ? 0 : FOF.ALLOWUNDO;
            shFileOp.fAnyOperationsAborted = false;
            shFileOp.hNameMappings = IntPtr.Zero;
            shFileOp.lpszProgressTitle = null;
            ShellAPI.SHFileOperation(ref shFileOp);
        }

        /// <summary>
        /// Asks this node's folder, so childPIDL must be relative to this node; attributes is both
        /// the request mask and the result. Returns false when the folder can't be bound.
        /// </summary>
        private bool GetAttributes(IntPtr childPIDL, ref SFGAO attributes)
        {
            _arrPIDL[0] = childPIDL;
            return ((ShellFolder != null) && (ShellFolder.GetAttributesOf(1, _arrPIDL, ref attributes) == 0));
        }

        /// <summary>
        /// Owns the hidden window and the change registration for one tree; it is created on the
        /// shell thread inside the root constructor, so its messages, and the node updates they
        /// trigger, run on that thread.
        /// </summary>
        class ShellNotificationHelper : IDisposable
        {
            private ShellFolderInfo _root = null;
            private const int _messageID = 0x401;
            private uint _handleID = 0;
            private HwndSource _hwndSource = null;

            public IntPtr HwndOwner
            {
                get { return (_hwndSource != null) ? _hwndSource.Handle : IntPtr.Zero; }
            }

            public ShellNotificationHelper(ShellFolderInfo root)
            {
                _root = root;
                Initialize();
            }

            ~ShellNotificationHelper()
            {
            }

            private void Initialize()
            {
                HwndSourceParameters hwndSourceParams = new("HiddenMessageWindow");
                hwndSourceParams.WindowStyle = 0;
                hwndSourceParams.ExtendedWindowStyle = 0x08100000;
                hwndSourceParams.Width = 0;
                hwndSourceParams.Height = 0;
                hwndSourceParams.PositionX = 0;
                hwndSourceParams.PositionY = 0;
                // A parent of HWND_MESSAGE makes this a message-only window, which receives posted
                // messages but is never shown.
                hwndSourceParams.ParentWindow = NativeConstants.HWND_MESSAGE;
                hwndSourceParams.HwndSourceHook = MsgHook;

                _hwndSource = new HwndSource(hwndSourceParams);
                // Registers recursively on the root (the desktop) for every event type, with each
                // event posted to the hidden window as _messageID.
                _handleID = ShellAPI.SHChangeNotifyRegister(_hwndSource.Handle, SHCNRF.InterruptLevel | SHCNRF.ShellLevel, SHCNE.ALLEVENTS, _messageID, 1, new SHChangeNotifyEntry[1] { new SHChangeNotifyEntry(_root.FullPIDL, true) });
            }
            /// <summary>
            /// Deregistration happens only together with destroying the window, and _handleID is
            /// zeroed so a second call does nothing.
            /// </summary>
            public void Dispose()
            {
                if (_hwndSource != null)
                {
                    _hwndSource.Dispose();
                    _hwndSource = null;
                    if (_handleID > 0)
                    {
                        ShellAPI.SHChangeNotifyDeregister(_handleID);
                        _handleID = 0;
                    }
                }
            }

            /// <summary>
            /// wParam is read as the two item ID lists of the event and lParam as the event code.
            /// The hook always returns zero and never sets handled.
            /// </summary>
            private IntPtr MsgHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
            {
                if (msg == _messageID)
                {
                    var notifyStruct = (SHNOTIFYSTRUCT)Marshal.PtrToStructure(wParam, typeof(SHNOTIFYSTRUCT));
                    PIDL.Dump(notifyStruct.dwItem1);
                    PIDL.Dump(notifyStruct.dwItem2);

                    SHCNE shcne = (SHCNE)lParam;
                    switch (shcne)
                    {
                        case SHCNE.ATTRIBUTES:
                            if (notifyStruct.dwItem1 != IntPtr.Zero)
                            {
                                var sf = _root.FindSubFolder(notifyStruct.dwItem1);
                                sf?.UpdateItem(UpdateType.Attributes, false);
                            }
                            break;

                        // Finds the parent node by cloning the item's list and removing its last
                        // ID. An enumerated parent is enumerated again when the item is not among
                        // its children, while a parent that was never enumerated is only reset so
                        // its expander follows the updated attributes; the clone is freed at the
                        // end.
                        case SHCNE.CREATE:
                        case SHCNE.MKDIR:
                        case SHCNE.DRIVEADD:
                        case SHCNE.DRIVEADDGUI:
                            {
                                IntPtr pidl1 = notifyStruct.dwItem1;
                                if (PIDL.IsNullOrEmpty(pidl1))
                                {
                                    break;
                                }

                                IntPtr pidlLast = pidl1;
                                PIDL.ILFindLastID(pidlLast);

                                IntPtr pidlParent = PIDL.ILClone(pidlLast);
                                PIDL.ILRemoveLastID(pidlParent);

                                var sf = _root.FindSubFolder(pidlParent);
                                if (sf != null)
                                {
                                    if (sf._isEnumerated)
                                    {
                                        if (!sf.ContainsChild(pidlLast))
                                        {
                                            // re-enumerate for appended folders
                                            sf.EnumerateSubfolders();
                                        }
                                    }
                                    else
                                    {
                                        sf.ResetSubfolders();
                                    }
                                }

                                PIDL.ILFree(pidlParent);
                            }
                            break;

                        // dwItem1 is the old absolute list and dwItem2 the new one; the node found
                        // by the old list gets the new last ID, which SetPIDL copies.
                        case SHCNE.RENAMEITEM:
                        case SHCNE.RENAMEFOLDER:
                            {
                                IntPtr pidl1 = notifyStruct.dwItem1;
                                IntPtr pidl2 = notifyStruct.dwItem2;
                                if ((pidl1 != IntPtr.Zero) && (pidl2 != IntPtr.Zero))
                                {
                                    var sf = _root.FindSubFolder(pidl1);
                                    if (sf != null)
                                    {
                                        sf.SetPIDL(PIDL.ILFindLastID(pidl2));
                                    }
                                }
                            }
                            break;

                        // Removal goes through the node's parent; events for items that are not in
                        // the enumerated tree find no node and are ignored.
                        case SHCNE.DELETE:
                        case SHCNE.RMDIR:
                        case SHCNE.DRIVEREMOVED:
                            {
                                var pidl1 = notifyStruct.dwItem1;
                                if (PIDL.IsNullOrEmpty(pidl1))
                                {
                                    break;
                                }

                                _root.RemoveSubFolder(pidl1);
                            }
                            break;

                        case SHCNE.UPDATEDIR:
                        case SHCNE.UPDATEITEM:
                            {
                                IntPtr pidl1 = notifyStruct.dwItem1;
                                if (pidl1 != IntPtr.Zero)
                                {
                                    var sf = _root.FindSubFolder(pidl1);
                                    // for Root we always needs to do not 'check' but forced expanding for all sub-items,
                                    // it's because currently we are not able to test this ('hidden' attribute changes etc.);
                                    // for items we needs only tho 'check/quick' reset of their sub-items because 'hidden' attribute test is very quick
                                    if (sf != null && !sf._isDisposed)
                                    {
                                        if (sf == _root)
                                        {
                                            sf.RefreshSubfoldersRecursive();
                                        }
                                        else
                                        {
                                            if (sf._isEnumerated)
                                            {
                                                sf.EnumerateSubfolders();
                                            }
                                            else
                                            {
                                                sf.ResetSubfolders();
                                            }
                                        }
                                        // After the subfolders are handled, names, attributes,
                                        // path and icons of the node are all refreshed.
                                        sf.UpdateItem(UpdateType.All, false);
                                    }
                                }
                            }
                            break;

                        // Media changes refresh the icon and discard the children, which also
                        // collapses the node.
                        case SHCNE.MEDIAINSERTED:
                        case SHCNE.MEDIAREMOVED:
                            {
                                if (notifyStruct.dwItem1 != IntPtr.Zero)
                                {
                                    var sf = _root.FindSubFolder(notifyStruct.dwItem1);
                                    if (sf != null)
                                    {
                                        sf.UpdateItem(UpdateType.Icons, false);
                                        sf.ResetSubfolders();
                                    }
                                }
                            }
                            break;

                        case SHCNE.NETSHARE:
                        case SHCNE.NETUNSHARE:
                        case SHCNE.UPDATEIMAGE:
                            if (notifyStruct.dwItem1 != IntPtr.Zero)
                            {
                                var sf = _root.FindSubFolder(notifyStruct.dwItem1);
                                if (sf != null)
                                {
                                    sf.UpdateItem(UpdateType.Icons, false);
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }

                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Two-level cache: image list handle, then icon index including overlay bits, then a
        /// frozen bitmap. Lookups are locked, so callers on several threads share the entries.
        /// </summary>
        public class ShellIconsCache : IShellIconsCache
        {
            /// <summary>
            /// SYSICONINDEX makes SHGetFileInfo return the system image list handle used as the
            /// outer key, ICON also returns an icon handle that must be destroyed, and OVERLAYINDEX
            /// puts the overlay number in the high bits of iIcon.
            /// </summary>
            private const SHGFI _uFlagsBase = SHGFI.PIDL | SHGFI.ICON | SHGFI.SYSICONINDEX | SHGFI.OVERLAYINDEX | SHGFI.SMALLICON;
            private const int FolderIconIndex = 3;
            private const int DesktopIconIndex = 34;
            private static BitmapSource _defaultFolderIcon;
            private static BitmapSource _desktopFolderIcon;

            public static BitmapSource DefaultFolderIcon { get { return _defaultFolderIcon; } }
            public static BitmapSource DesktopFolderIcon { get { return _desktopFolderIcon; } }

            /// <summary>
            /// FileIconInit runs before the system small image list is requested; both default
            /// icons are converted to bitmaps and their handles destroyed.
            /// </summary>
            static ShellIconsCache()
            {
                ShellAPI.FileIconInit(true);
                IntPtr pimlSys;
                ShellAPI.SHGetImageList(SHIL.SYSSMALL, ref ShellAPI.IID_IImageList, out pimlSys);

                var hIcon = ShellAPI.ImageList_GetIcon(pimlSys, FolderIconIndex, ILD.NORMAL);
                if (hIcon != IntPtr.Zero)
                {
                    _defaultFolderIcon = CreateBitmapSourceFromHICON(hIcon);
                    ShellAPI.DestroyIcon(hIcon);
                }

                hIcon = ShellAPI.ImageList_GetIcon(pimlSys, DesktopIconIndex, ILD.NORMAL);
                if (hIcon != IntPtr.Zero)
                {
                    _desktopFolderIcon = CreateBitmapSourceFromHICON(hIcon);
                    ShellAPI.DestroyIcon(hIcon);
                }

                Marshal.Release(pimlSys);
            }

            /// <summary>
            /// Fetches the item's image list and icon index through the worker thread, then returns
            /// the cached bitmap for that index or creates it. Icons without an overlay are
            /// converted from the returned handle; icons with one are drawn from the image list
            /// with the overlay mask.
            /// </summary>
            public virtual BitmapSource GetIcon(ShellFolderInfo sf, bool open)
            {
                var pidlAbs = sf.FullPIDL;
                SHFILEINFO sfi;

                var uFlags = _uFlagsBase;
                if (open)
                {
                    uFlags |= SHGFI.OPENICON;
                }

                var imageList = AsyncGetFileInfoTask.AsyncGet(pidlAbs, uFlags, out sfi);

                Dictionary<int, BitmapSource> slsl;
                // The outer lock only guards adding per-list dictionaries; each inner dictionary
                // has its own lock.
                lock (_cache)
                {
                    if (!_cache.Keys.Contains(imageList))
                    {
                        _cache[imageList] = [];
                    }

                    slsl = _cache[imageList];
                }

                lock (slsl)
                {
                    BitmapSource bmp = null;
                    if (slsl.Keys.Contains(sfi.iIcon))
                    {
                        bmp = slsl[sfi.iIcon];
                    }
                    else
                    {
                        // Overlay number from bits 24–27 shifted into the ILD overlay mask
                        // position: iIcon 0x02000005 gives overlay 2, ilOverlays 0x200, and image
                        // index 5 after masking with 0x00ffffff.
                        int ilOverlays = ((sfi.iIcon >> 24) & 0x0f) << 8;
                        if ((sfi.hIcon != IntPtr.Zero) && (ilOverlays == 0))
                        {
                            slsl[sfi.iIcon] = bmp = CreateBitmapSourceFromHICON(sfi.hIcon);
                        }
                        else
                        {
                            var hIcon = ShellAPI.ImageList_GetIcon(imageList, sfi.iIcon & 0x00ffffff, ILD.NORMAL | (ILD)ilOverlays);
                            if (hIcon != IntPtr.Zero)
                            {
                                slsl[sfi.iIcon] = bmp = CreateBitmapSourceFromHICON(hIcon);
                                ShellAPI.DestroyIcon(hIcon);
                            }
                        }
                    }

                    // The icon handle from SHGetFileInfo is destroyed on every path, whether it
                    // was used or not.
                    if (sfi.hIcon != IntPtr.Zero)
                    {
                        ShellAPI.DestroyIcon(sfi.hIcon);
                    }

                    return bmp;
                }
            }

            public virtual BitmapSource GetDefaultIcon(string path)
            {
                return _defaultFolderIcon;
            }

            /// <summary>
            /// Frozen so the bitmap, built on a worker thread, can be read by the UI thread.
            /// </summary>
            public static BitmapSource CreateBitmapSourceFromHICON(IntPtr hIcon)
            {
                var bmp = Imaging.CreateBitmapSourceFromHIcon(hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                if (bmp == null)
                {
                    return null;
                }

                bmp.Freeze();
                return bmp;
            }

            /// <summary>
            /// Outer key is the image list handle, inner key the iIcon value with its overlay bits.
            /// </summary>
            protected Dictionary<IntPtr, Dictionary<int, BitmapSource>> _cache = [];

            /// <summary>
            /// A single background STA worker runs SHGetFileInfo calls; each caller enqueues a task
            /// and blocks on that task's event until the worker has filled in the results.
            /// </summary>
            private class AsyncGetFileInfoTask
            {
                private static Thread _staThread = null;
                private static Queue<AsyncGetFileInfoTask> _tasks;
                private static AutoResetEvent _startCycle;

                private readonly IntPtr pidlAbs;
                private readonly SHGFI uFlags;
                private readonly AutoResetEvent endEvent;
                private SHFILEINFO sfi;
                private IntPtr himl;

                private AsyncGetFileInfoTask(IntPtr pidlAbs, SHGFI uFlags)
                {
                    this.pidlAbs = pidlAbs;
                    this.uFlags = uFlags;
                    endEvent = new AutoResetEvent(false);
                }

                /// <summary>
                /// The worker thread and its queue are created on the first call; the return value
                /// is the image list handle, and sfi carries the index and icon handle.
                /// </summary>
                public static IntPtr AsyncGet(IntPtr pidlAbs, SHGFI uFlags, out SHFILEINFO sfi)
                {
                    // The GetFileInfo method works on the same userspace thread.
                    // This introduces 1 or 2 secs delay when doing the things such as drive detection, cd ejecting.
                    // To overcome this, we use a waiting thread, and await within it.

                    if (_staThread == null)
                    {
                        _tasks = new Queue<AsyncGetFileInfoTask>(16);
                        _startCycle = new AutoResetEvent(false);
                        _staThread = new Thread(new ThreadStart(GetFileInfoProc));
                        _staThread.SetApartmentState(ApartmentState.STA);
                        _staThread.IsBackground = true;
                        _staThread.Start();
                    }

                    var tsk = new AsyncGetFileInfoTask(pidlAbs, uFlags);
                    lock (_tasks)
                    {
                        _tasks.Enqueue(tsk);
                    }

                    _startCycle.Set();
                    tsk.endEvent.WaitOne();

                    sfi = tsk.sfi;
                    return tsk.himl;
                }

                /// <summary>
                /// The queue lock is held only while dequeuing and is released around each
                /// SHGetFileInfo so new tasks can be added meanwhile. Because the start event is
                /// auto-reset, several Sets may wake the worker once, and the inner loop then
                /// drains every queued task; the finally Exit balances the last Enter.
                /// </summary>
                private static void GetFileInfoProc()
                {
                    while (true)
                    {
                        _startCycle.WaitOne();
                        try
                        {
                            Monitor.Enter(_tasks);

                            while (_tasks.Count > 0)
                            {
                                var tsk = _tasks.Dequeue();
                                Monitor.Exit(_tasks);

                                tsk.himl = ShellAPI.SHGetFileInfo(tsk.pidlAbs, FILE_ATTRIBUTE.NONE, out tsk.sfi, ShellAPI.cbFileInfo, tsk.uFlags);
                                tsk.endEvent.Set();

                                Monitor.Enter(_tasks);
                            }
                        }
                        finally
                        {
                            Monitor.Exit(_tasks);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Implementations may be passed to CreateRoot; when null is passed, ShellIconsCache is
        /// used.
        /// </summary>
        public interface IShellIconsCache
        {
            BitmapSource GetIcon(ShellFolderInfo sf, bool open);
            BitmapSource GetDefaultIcon(string path);
        }

        /// <summary>
        /// Reference-counted STA thread running a dispatcher frame. Invoke calls wait for their
        /// result and run inline on the thread itself, Postpone queues unless already on the
        /// thread, and while the thread has no dispatcher every call returns default or null
        /// without running the action.
        /// </summary>
        private class ShellFolderThread
        {
            int _continueCount = 0;
            System.Windows.Threading.DispatcherFrame _frame;
            Thread _thread;
            System.Windows.Threading.Dispatcher _dispatcher;

            public ShellFolderThread()
            {
            }

            ~ShellFolderThread()
            {
                Stop();
            }

            /// <summary>
            /// Every call raises the count, but only the first creates the thread; the loop waits
            /// until ShellThreadLoop has assigned _dispatcher.
            /// </summary>
            public void Start()
            {
                _continueCount++;
                if (_thread == null)
                {
                    _thread = new Thread(ShellThreadLoop);
                    _thread.SetApartmentState(ApartmentState.STA);
                    _thread.Start();
                    _dispatcher = System.Windows.Threading.Dispatcher.FromThread(_thread);
                    while (_dispatcher == null)
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                }
            }
            /// <summary>
            /// Only the call that brings the count to zero ends the thread: with two roots, the
            /// first Stop only lowers the count to 1. Off the thread, the frame is ended through a
            /// queued item and the thread is joined for up to timeoutMS before it is aborted.
            /// </summary>
            public void Stop(int timeoutMS = 1000)
            {
                if (--_continueCount == 0)
                {
                    if (_thread != null)
                    {
                        if (_dispatcher.CheckAccess())
                        {
                            _frame.Continue = false;
                        }
                        else
                        {
                            var lockDispatcher = _dispatcher;
                            if (lockDispatcher != null)
                            {
                                _dispatcher.BeginInvoke(
                                    new Action(() => { _frame.Continue = false; }),
                                    System.Windows.Threading.DispatcherPriority.Background,
                                    []
                                    );
                                _dispatcher = null;
                            }

                            if (!_thread.Join(timeoutMS))
                            {
                                _thread.Abort();
                            }
                        }

                        _thread = null;
                    }

                    GC.SuppressFinalize(this);
                }
            }
            /// <summary>
            /// PushFrame blocks while the frame runs; an exception escaping a dispatched operation
            /// is logged and a new frame is pushed, so the thread lives until the count reaches
            /// zero.
            /// </summary>
            private void ShellThreadLoop()
            {
                while (_continueCount > 0)
                {
                    try
                    {
                        _dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
                        _frame = new System.Windows.Threading.DispatcherFrame();
                        System.Windows.Threading.Dispatcher.PushFrame(_frame);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                    }
                }

                _dispatcher = null;
            }
            public void Invoke(Action action)
            {
                var lockDispatcher = _dispatcher;
                if (lockDispatcher != null)
                {
                    lockDispatcher.ExecuteInUIContext(action);
                }
            }

            /// <summary>
            /// Runs inline on the thread itself and otherwise waits on the dispatcher; with no
            /// dispatcher the result is default, such as false or null.
            /// </summary>
            public TResult Invoke<TResult>(Func<TResult> action)
            {
                var lockDispatcher = _dispatcher;
                if (lockDispatcher != null)
                {
                    if (!lockDispatcher.CheckAccess())
                    {
                        return lockDispatcher.Invoke(action);
                    }

                    return action.Invoke();
                }

                return default;
            }

            /// <summary>
            /// Returns the queued operation only when it was queued; a null result means the action
            /// ran inline or the thread had no dispatcher.
            /// </summary>
            public System.Windows.Threading.DispatcherOperation Postpone(System.Windows.Threading.DispatcherPriority dispatcherPriority, Action action)
            {
                var lockDispatcher = _dispatcher;
                if (lockDispatcher != null)
                {
                    if (lockDispatcher.CheckAccess())
                    {
                        action.Invoke();
                    }
                    else
                    {
                        return lockDispatcher.BeginInvoke(dispatcherPriority, action);
                    }
                }

                return null;
            }

            /// <summary>
            /// Throws when called from another thread while the dispatcher exists, and does nothing
            /// once it is gone.
            /// </summary>
            public void VerifyAccess()
            {
                _dispatcher?.VerifyAccess();
            }

            public bool CheckAccess()
            {
                return _dispatcher?.CheckAccess() ?? false;
            }
        }

        /// <summary>
        /// One instance per tree, created by the root constructor and handed to each child, holding
        /// the view, icons cache, skip list and notification window.
        /// </summary>
        private class CommonProperties : IDisposable
        {
            ShellNotificationHelper _ShellHelper = null;
            public IShellIconsCache IconsCache { get; private set; }
            public IEnumerable<IntPtr> PIDLsToSkip { get { return _pidlsToSkip; } }
            /// <summary>
            /// The hidden window's handle serves as the owner window for shell calls that may show
            /// UI.
            /// </summary>
            public IntPtr HwndOwner { get { return _ShellHelper.HwndOwner; } }
            public ShellFolderInfo Root { get; private set; }
            public ShellFolderTreeView TreeView { get; private set; }
            private List<IntPtr> _pidlsToSkip = new List<IntPtr>();

            public CommonProperties(ShellFolderTreeView treeView, ShellFolderInfo root, IShellIconsCache iconsCache, params CSIDL[] csidlsToSkip)
            {
                TreeView = treeView;
                Root = root;
                IconsCache = iconsCache ?? new ShellIconsCache();
                _ShellHelper = new ShellNotificationHelper(root);

                foreach (var csidl in csidlsToSkip)
                {
                    AddSpecialFolderToSkipList(csidl);
                }
            }
            public void Dispose()
            {
                _ShellHelper.Dispose();
            }
            /// <summary>
            /// Absolute ID lists are stored for IsChildInSkipList; a special folder that
            /// SHGetFolderLocation can't resolve is silently not added.
            /// </summary>
            public void AddSpecialFolderToSkipList(CSIDL csidl)
            {
                IntPtr pIdl;
                if ((ShellAPI.SHGetFolderLocation(IntPtr.Zero, csidl, IntPtr.Zero, 0, out pIdl) == 0) &&
                    (pIdl != IntPtr.Zero) &&
                    (!_pidlsToSkip.Contains(pIdl)))
                {
                    _pidlsToSkip.Add(pIdl);
                }
            }
        }
    }
}
