namespace Jalvador.PlugIns.HMIDesigner.ComponentLib
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media.Imaging;
    using Jalvador.BaseLib;
    using Jalvador.HMIComponents;
    using Jalvador.SharedLibrary;
    using Jalvador.SharedLibrary.ToolBox;
    using Jalvador.TGDLib;
    using OwnResources = Jalvador.HMIComponents.Editor.Resources;

    /// <summary>
    /// A custom component in a library category. It carries the descriptor, icon, preview, attached
    /// resources and per-language descriptions, and it can be dragged onto a page as an
    /// IHMIComponentDescription.
    /// </summary>
    public class HMIToolBoxLibraryComponent : NotifyPropertyChangedBase, IToolBoxComponent, IDragDropSource, IHelp, IHMIComponentDescription, ICustomizableToolBoxItem
    {
        /// <summary> Init constructor ensures initial value of MaxIconSize </summary>
        static HMIToolBoxLibraryComponent()
        {
		    // Components allow icons up to 48x48, matching the size AddCustom uses when it writes
		    // the icon file.
		    _maxIconSize = new System.Drawing.Size(48,48);
	    }

        /// <summary>
        /// Constructs a HMI toolbox library component.
        /// </summary>
        /// <param name="category">The toolbox category containing <paramref name="c" />.</param>
        /// <param name="c">The TGD descriptor for this toolbox library component.</param>
        /// <param name="uiName">Name for this component (should match the value of <c>UINameAttribute</c> on
        /// <paramref name="c" />.</param>
        /// <param name="resources">Attached images and the like.</param>
        /// <param name="preview">If any, a preview image of the component.</param>
        /// <param name="id">Component unique ID. Must not be <c>null</c> nor blank and must be unique in the parent context.</param>
        /// <param name="localizedDescription">If any, the localized descriptions of the component no a per language basis.</param>
        public HMIToolBoxLibraryComponent(HMIComponentLibraryToolBoxCategory category, ComponentDescriptor c, string uiName, OwnResources resources, Uri preview, string id, IEnumerable<KeyValuePair<string, string>> localizedDescription)
        {
            Category = category;
            _componentDescription = c;
            Name = uiName;
            // The keyword alias is the id itself, so searching by keyword matches the GUID and not
            // the display name.
            Keyword = id;
            Resources = resources;
            Preview = preview;
            Id = id ?? throw new ArgumentNullException("id");

            // IconKey must be set before Icon. The Icon setter registers the bitmap in the library
            // ResourceDictionary only when a key exists, and it dereferences Category.Parent, so
            // category and parent must not be null.
            IconKey = new ComponentResourceKey(GetType(), Id);
            Icon = Category.Parent.LoadIcon(this);
            string localeId = GetCurrentLocaleId();
            _descriptions = localizedDescription != null ? new List<KeyValuePair<string,string>>(localizedDescription) : new List<KeyValuePair<string, string>>();
            // There is always at least one description entry. This keeps _descriptionIndex valid,
            // so Description never indexes an empty list.
            if (_descriptions.Count == 0)
            {
                _descriptions.Add(new KeyValuePair<string, string>(localeId, null));
            }
            _descriptionIndex = -1;
            // The entry for the current culture is chosen if there is one. Otherwise the last
            // "EN-gb" entry is used, and failing that the first entry. Keys are compared exactly,
            // so "en-GB" does not match "EN-gb".
            for(int i = 0; i < _descriptions.Count; i++)
            {
                KeyValuePair<string, string> current = _descriptions[i];
                if (current.Key == localeId)
                {
                    _descriptionIndex = i;
                    break;
                }
                else if (_descriptionIndex < 0 || current.Key == "EN-gb")
                {
                    _descriptionIndex = i;
                }
            }
        }

        /// <summary>
        /// Retrieves the category that this component belongs to.
        /// </summary>
        public HMIComponentLibraryToolBoxCategory Category { get; private set; }

        /// <summary><inheritdoc /></summary>
        /// <description>Maximum square size allowed for the icon.</description>
        public System.Drawing.Size MaxIconSize => _maxIconSize;

        /// <summary>
        /// Retrieves the toolbox component unique ID.
        /// </summary>
        public string Id { get; private set; }
        
        /// <summary><inheritdoc /></summary>
        public string Name
        {
            get => _name;
            set
            {
                if (_name != value)
                {
                    _name = value;
                    NotifyPropertyChanged(nameof(Name));
                }
            }
        }
        
        /// <summary><inheritdoc /></summary>
        public BitmapImage Icon
        {
            get => _icon;
            set
            {
                if (_icon != value)
                {
                    _icon = value;

                    // The icon is mirrored into the shared ResourceDictionary under IconKey, so
                    // XAML lookups by key follow the change. Setting the icon to null removes the
                    // entry.
                    if (IconKey != null)
                    {
                        if (_icon == null)
                        {
                            Category.Parent.ResourceDictionary.Remove(IconKey);
                        }
                        else
                        {
                            Category.Parent.ResourceDictionary[IconKey] = _icon;
                        }
                    }

                    NotifyPropertyChanged(nameof(Icon));
                }
            }
        }

        public System.Windows.ResourceKey IconKey
        {
            get => _iconKey;
            set
            {
                if (_iconKey != value)
                {
                    _iconKey = value;
                    NotifyPropertyChanged(nameof(IconKey));
                }
            }
        }

        /// <summary>
        /// Retrieves keyword (alias) for this toolbox library component.
        /// </summary>
        public string Keyword { get; private set; }

        /// <summary><inheritdoc cref="IToolBoxComponent.IsSelected" /></summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        private bool _isVisible = true;
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (value != _isVisible)
                {
                    _isVisible = value;
                    NotifyPropertyChanged(nameof(IsVisible));
                }
            }
        }

        private bool _isEnabled = true;
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (value != _isEnabled)
                {
                    _isEnabled = value;
                    NotifyPropertyChanged(nameof(IsEnabled));
                }
            }
        }
        
        /// <summary><inheritdoc cref="IHelp.HelpKeyword" /></summary>
        public string HelpKeyword => "HMI/Available_HMI_Components";

        /// <summary><inheritdoc cref="IDragDropSource.ObjectTypeDescriptor" /></summary>
        public string ObjectTypeDescriptor => "Jalvador-IHMIComponentDescription";

        /// <summary><inheritdoc cref="IDragDropSource.DoDragDrop" /></summary>
        public void DoDragDrop(DependencyObject source)
=> DragDrop.DoDragDrop(source, new DataObject(ObjectTypeDescriptor, this), DragDropEffects.Copy);
        
        /// <summary><inheritdoc cref="IHMIComponentDescription.Comment" /></summary>
        public string Comment => Name;

        /// <summary><inheritdoc cref="IHMIComponentDescription.Description" /></summary>
        public string Description
        {
            // Reads and writes only the active language entry chosen in the constructor; the other
            // languages are left untouched.
            get => _descriptions[_descriptionIndex].Value;
            set
            {
                if (_descriptions[_descriptionIndex].Value != value)
                {
                    // KeyValuePair is immutable, so the entry is replaced with the same key and
                    // the new value.
                    _descriptions[_descriptionIndex] = new KeyValuePair<string, string>(_descriptions[_descriptionIndex].Key, value);
                    NotifyPropertyChanged(nameof(Description));
                }
            }
        }

        /// <summary> <inheritdoc cref="IHMIComponentDescription.Descriptions" /> </summary>
        public IEnumerable<KeyValuePair<string, string>> Descriptions => _descriptions;

        /// <summary><inheritdoc cref="IHMIComponentDescription.Filter" /></summary>
        public IFindReplaceTextParams Filter
        {
            get => _filter;
            set
            {
                if (_filter != value)
                {
                    _filter = value;
                    // A null filter or an empty search string matches everything. Otherwise the
                    // match is a case-insensitive substring test on Name; for example "mot"
                    // matches "Motor Panel". The match is computed once here, so a later change to
                    // Name does not update MatchesFilter.
                    _matchFilter = (_filter == null || string.IsNullOrEmpty(_filter.SearchString)) || Name.ToUpper().Contains(_filter.SearchString.ToUpper());
                    NotifyPropertyChanged(nameof(Filter));
                    // MatchesFilter has no setter, so it has to be announced here along with
                    // Filter.
                    NotifyPropertyChanged(nameof(MatchesFilter));
                }
            }
        }

        /// <summary> <inheritdoc cref="IHMIComponentDescription.MatchesFilter" /> </summary>
        public bool MatchesFilter => _matchFilter;
        
        /// <summary> <inheritdoc cref="IHMIComponentDescription.ComponentDescriptor" /> </summary>
        public object ComponentDescriptor => _componentDescription;

        /// <summary><inheritdoc cref="IHMIComponentDescription.ComponentTypeName" /></summary>
        public string ComponentTypeName => _componentDescription.ControlType;

        /// <summary><inheritdoc cref="IHMIComponentDescription.ComponentName" /></summary>
        public string ComponentName => _componentDescription.Name;
        /// <summary><inheritdoc cref="IHMIComponentDescription.ComponentAssemblyName" /></summary>
        public string ComponentAssemblyName => _componentDescription.AssemblyName;


        /// <summary><inheritdoc cref="IHMIComponentDescription.Preview" /></summary>
        public Uri Preview { get; private set; }

        /// <summary><inheritdoc cref="IHMIComponentDescription.Resources" /></summary>
        public OwnResources Resources { get; private set; }

        /// <summary>
        /// Retrieves a sequence of name pairs which represent resource files referenced by this component item.
        /// </summary>
        /// <returns>A sequence of name pairs. For each item, the first component is the name of the resource file (usually
        /// a path relative to the library package root, the second component is the file name of the actual resource file.
        /// </returns>
        public IEnumerable<Tuple<string, string>> EnumResourceFiles()
        {
            // Pairs are (name inside the package, file on disk). The icon and preview are named
            // after Id, so they follow the id if it changes.
            var category = Category;
            
            if (Icon != null && Icon.UriSource.IsFile)
            {
                // The icon file is named after the component ID.
                string relFileName = HMIComponentLibrary.GenerateIconFileName(Id, null);
                string absFileName = Icon.UriSource.LocalPath;
                yield return new Tuple<string, string>(relFileName, absFileName);
            }

            // Preview may exist as a file, only included if it actually exists.
            if (Preview != null && Preview.IsFile)
            {
                string relFileName = HMIComponentLibrary.GeneratePreviewFileName(Id, null);
                string absFileName = Preview.LocalPath;
                // Checked at enumeration time, so a preview file that was deleted from disk is
                // silently left out of the package.
                if (File.Exists(absFileName))
                {
                    yield return new Tuple<string, string>(relFileName, absFileName);
                }
            }

            if (Resources != null)
            {
                foreach (Tuple<string,string> item in Resources.EnumResourceFiles())
                {
                    yield return item;
                }
            }
        }

        /// <summary>Gets the name of the culture of the current thread.</summary>
        /// <returns>The current culture name.</returns>
        private static string GetCurrentLocaleId() => System.Threading.Thread.CurrentThread.CurrentCulture.Name;


        /// <summary>A cached value of MaxIconSize provided via the ICustomizableToolBoxItem interface.</summary>
        private static readonly System.Drawing.Size _maxIconSize;
        
        /// <summary>Storage for the ComponentDescriptor property.</summary>
        private ComponentDescriptor _componentDescription;
        /// <summary>Storage for the Icon property.</summary>
        private BitmapImage _icon;
        /// <summary>Storage for the Name property.</summary>
        private string _name;
        /// <summary>The resource key for the icon.</summary>
        private ResourceKey _iconKey;
        /// <summary>A cache for the IsSelected property.</summary>
        private bool _isSelected;

        /// <summary>Current language descriptor for the component.</summary>
        private List<KeyValuePair<string, string>> _descriptions;
        /// <summary>Active index in the descriptor list (i.e active language zero-based index).</summary>
        private int _descriptionIndex;
        /// <summary>Storage for the Filter property.</summary>
        private IFindReplaceTextParams _filter;
        /// <summary>The cached Matches filter state.</summary>
        private bool _matchFilter = true;
    }
}
