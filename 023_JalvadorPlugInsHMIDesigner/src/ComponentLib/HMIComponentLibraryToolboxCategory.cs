namespace Jalvador.PlugIns.HMIDesigner.ComponentLib
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media.Imaging;
    using Jalvador.BaseLib;
    using Jalvador.HMIComponents;
    using Jalvador.HMIComponents.Editor;
    using Jalvador.SharedLibrary;
    using Jalvador.SharedLibrary.ToolBox;
    using Jalvador.TGDLib;
    using OwnResources = Jalvador.HMIComponents.Editor.Resources;
    
    /// <summary>
    /// Category of a component library toolbox; it owns its custom components and, through Parent,
    /// the image and file bookkeeping for them. The icon is keyed by Id, so Id must stay stable
    /// once the icon is registered.
    /// </summary>
    [DebuggerDisplay("HMIComponentLibraryToolBoxCategory {Name} ({Components.Count})")]
    public class HMIComponentLibraryToolBoxCategory : ToolBoxCategory, ICustomizableToolBoxItem
    {
        /// <summary>Init constructor ensures initial value of MaxIconSize</summary>
        static HMIComponentLibraryToolBoxCategory()
        {
		    // Categories allow icons up to 24x24, smaller than the 48x48 allowed for components.
		    _maxIconSize = new System.Drawing.Size(24, 24);
	    }

        /// <summary>
        /// Constructs an HMI component library category.
        /// </summary>
        /// <param name="name">The name of the category.</param>
        /// <param name="parent">HMI component library containing this category.</param>
        /// <param name="components">The collection of components to be associated with this category.</param>
        /// <param name="id">Category unique ID. Must not be <c>null</c> nor blank and must be unique in the parent context.</param>
        /// <param name="icon">The icon representing this category, or <c>null</c> if not specified.</param>
        public HMIComponentLibraryToolBoxCategory(string name, HMIComponentLibrary parent, ObservableCollectionEx<IToolBoxComponent> components, string id, BitmapImage icon)
            : base(name, components, null)
        {
            Parent = parent;
            // Id is checked before IconKey is built from it, so a null id fails here and never
            // produces a key for a null resource name.
            Id = id ?? throw new ArgumentNullException("id");

            // We use an 'opaque' resource key which we can use to look up the icon resource by the id.
            IconKey = new ComponentResourceKey(GetType(), Id);
            // Icon is set after IconKey so that any handler reacting to the Icon change already
            // sees the key for this Id.
            Icon = icon;

            // Library categories are toolbox categories only and are never shown as toolbar
            // categories.
            ToolBarCategory = false;
        }

        /// <summary><inheritdoc /></summary>
        public new string Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }

        /// <summary>
        /// Retrieves the category unique ID.
        /// </summary>
        public string Id
        {
            get => _id;
            set
            {
                if (_id != value)
                {
                    _id = value;
                    NotifyPropertyChanged(nameof(Id));
                }
            }
        }

        /// <summary>
        /// Gets or sets the image used for all components in this library category. May be <c>null</c>.
        /// </summary>
        public BitmapImage Icon
        {
            get => _icon;
            set
            {
                if (_icon != value)
                {
                    _icon = value;
                    NotifyPropertyChanged(nameof(Icon));
                }
            }
        }

        /// <summary>
        /// Retrieves the category (i.e itself).
        /// </summary>
        /// <remarks>
        /// You cannot set the category on a category (which is nonsense).
        /// </remarks>
        public HMIComponentLibraryToolBoxCategory Category => this;
        
        /// <summary><inheritdoc /></summary>
        /// <description>Maximum square size allowed for the icon.</description>
        public System.Drawing.Size MaxIconSize => _maxIconSize;

        /// <summary>
        /// Gets the HMI component library containing this category.
        /// </summary>
        public HMIComponentLibrary Parent { get; private set; }

        /// <summary>
        /// Adds a custom component, or replaces itemToReplace while keeping its position, name and
        /// localized descriptions. Images used by the descriptor are registered with the parent
        /// library first. When the library returns a name other than the original to avoid a clash,
        /// the descriptor's references are rewritten to the new name, so the descriptor is changed
        /// in place.
        /// </summary>
        internal void AddCustom(ComponentDescriptor cd, System.Windows.Media.Imaging.BitmapSource preview, HMIToolBoxLibraryComponent itemToReplace, IResourceManager rm, IValidatorContext validator)
        {
            // Import component assets:
            ReferencedElementsQuery assets = new ReferencedElementsQuery
            {
                ImagesInUse = new HashSet<string>(StringComparer.OrdinalIgnoreCase),
                ColorsInUse = null,
                TypesInUse = null
            };
            // Only image usage is collected here; colours and types are left null, so they are not
            // gathered.
            assets.QueryElementsInUse(cd);
            var imageFiles = assets.ImagesInUse.ToArray();
            OwnResources customAssets = null;
            if (imageFiles.Any())
            {
                customAssets = new OwnResources { ImageSources = new List<OwnResources.Image>(imageFiles.Length) };
                for (int i = 0; i < imageFiles.Length; i++)
                {
                    // Relative image names are resolved to full paths before registration, because
                    // the library copies the file itself.
                    imageFiles[i] = rm.GetImageFullPathName(imageFiles[i]);
                    OwnResources.Image imageToImport = Parent.RegisterImage(imageFiles[i]);
                    string unambiguousName = Path.GetFileName(imageToImport.File);
                    string originalName = Path.GetFileName(imageFiles[i]);
                    if (!originalName.Equals(unambiguousName, StringComparison.OrdinalIgnoreCase))
                    {
                        cd.ReplaceUsage(validator, originalName, unambiguousName);
                    }

                    customAssets.ImageSources.Add(imageToImport);
                }
            }
            
            // Setup component properties:
            string id = null;
            string name = cd.Name;
            List<KeyValuePair<string, string>> localizedDescriptions = null;
            // Insertion defaults to the end of the list. A replaced item's own index is used
            // instead, so its position in the toolbox is kept.
            int indexInsert = Components.Count;
            if (itemToReplace != null)
            {
                name = itemToReplace.Name;
                HMIToolBoxLibraryComponent replacingReference;
                indexInsert = IndexOf(itemToReplace.Id, out replacingReference);
                // If itemToReplace is no longer in this category, indexInsert stays at -1.
                // Components.Insert(-1, ...) then fails, so a replacement item must belong to this
                // category.
                if (indexInsert >= 0)
                {
                    localizedDescriptions = new List<KeyValuePair<string, string>>(replacingReference.Descriptions);
                    // Removing the item also queues deletion of its preview and icon files. The
                    // new item gets a fresh id below, so those queued deletions do not target its
                    // new files.
                    indexInsert = RemoveCustom(itemToReplace.Id);
                }
            }
            if (id == null)
            {
                // A fresh id is always created, even when replacing. This gives a braced,
                // upper-case GUID, for example "{6F9619FF-8B86-D011-B42D-00C04FC964FF}".
                id = Guid.NewGuid().ToString("B").ToUpperInvariant();
            }

            // Save preview graphic (if specified):
            string previewFileAbsolutePathName = null;
            if (preview != null)
            {
                previewFileAbsolutePathName = Path.Combine(Parent.ResourceFolder, HMIComponentLibrary.GeneratePreviewFileName(id, null));
                ImageTools.SaveImage(preview, previewFileAbsolutePathName);

                // Keep a second, icon-sized version of the preview file.
                string sizedIconFileNameAbsolutePathName = Path.Combine(Parent.ResourceFolder, HMIComponentLibrary.GenerateIconFileName(id, null));
                // The icon file is scaled to 48x48 to match the component's MaxIconSize. It is
                // taken from the same preview image, so a component without a preview gets no icon
                // file here.
                ImageTools.SaveImage(HMIComponentLibrary.EnsureIconSize(preview, 48, 48), sizedIconFileNameAbsolutePathName);
            }

            // Create component entry:
            HMIToolBoxLibraryComponent newItem = new HMIToolBoxLibraryComponent(this, cd, name, customAssets, previewFileAbsolutePathName != null ? new Uri(previewFileAbsolutePathName, UriKind.Absolute) : null, id, localizedDescriptions);
            Components.Insert(indexInsert, newItem);
        }

        /// <summary>
        /// Linear search by exact, case-sensitive Id. It returns -1 and null when nothing matches,
        /// and skips entries that are not library components.
        /// </summary>
        internal int IndexOf(string id, out HMIToolBoxLibraryComponent found)
        {
            for(int i = 0; i < Components.Count; i++)
            {
                if (Components[i] is HMIToolBoxLibraryComponent foundComp && foundComp.Id == id)
                {
                    found = Components[i] as HMIToolBoxLibraryComponent;
                    return i;
                }
            }

            found = null;
            return -1;
        }

        /// <summary>
        /// Returns the index the item held before it was removed, or -1 if it was absent, so the
        /// caller can insert a replacement at the same place.
        /// </summary>
        internal int RemoveCustom(string id)
        {
            int insertAt = IndexOf(id, out _);
            if (insertAt >= 0)
            {
                RemoveCustom(insertAt);
            }

            return insertAt;
        }
        
        /// <summary>
        /// Removes a library component and queues deletion of its preview and icon files through
        /// Parent. The files are not deleted immediately. It returns false for a negative index or
        /// for an entry that is not a library component, and then changes nothing.
        /// </summary>
        internal bool RemoveCustom(int index)
        {
            HMIToolBoxLibraryComponent item = null;
        
            if (index >= 0)
            {
                item = Components[index] as HMIToolBoxLibraryComponent;
                if (item != null)
                {
                    Components.RemoveAt(index);
                    if (item.Preview != null)
                    {
                        Parent.RegisterFileDelete(HMIComponentLibrary.GeneratePreviewFileName(item.Id, Parent.ResourceFolder));
                    }
                    if (item.Icon != null)
                    {
                        Parent.RegisterFileDelete(HMIComponentLibrary.GenerateIconFileName(item.Id, Parent.ResourceFolder));
                    }
                }
            }
        
            return item != null;
        }

        internal IEnumerable<Tuple<string, string>> EnumResourceFiles()
        {
            // Only file-based icons are packaged; icons loaded from other URI schemes are skipped.
            // Each pair is (name inside the package, file on disk).
            if (Icon != null && Icon.UriSource.IsFile)
            {
                string relFileName = HMIComponentLibrary.GenerateIconFileName(Id, null);
                string absFileName = Icon.UriSource.LocalPath;
                yield return new Tuple<string, string>(relFileName, absFileName);
            }
            foreach (HMIToolBoxLibraryComponent component in Components.OfType<HMIToolBoxLibraryComponent>())
            {
                foreach (Tuple<string, string> item in component.EnumResourceFiles())
                {
                    yield return item;
                }
            }
        }

        /// <summary>A cached value of MaxIconSize provided via the ICustomizableToolBoxItem interface.</summary>
        private static readonly System.Drawing.Size _maxIconSize;

        /// <summary>Storage for the Id property.</summary>
        private string _id;
        /// <summary>Storage for the Icon (property) for the category.</summary>
        private BitmapImage _icon;
    }
}
