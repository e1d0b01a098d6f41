/*
 * Dialog for editing a toolbox item's icon, name and description, with a flag for each that shows
 * whether the current value differs from the one passed to the constructor. Setting IconFile loads
 * the image, fits it to the maximum icon size through EnsureIconSize, and publishes it as the
 * read-only ItemIcon. The change callbacks of IconFile, ItemName and ItemDescription each
 * recompute their matching flag with a case-insensitive comparison. Browse and remove only assign
 * IconFile, and OK closes the dialog with DialogResult true.
 */
using System;
using System.Windows;
using System.Drawing;
using System.Windows.Media.Imaging;

using Jalvador.Themes;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.HMIDesigner.ComponentLib;

using Size = System.Drawing.Size;

namespace Jalvador.PlugIns.HMIDesigner
{
    public partial class ToolBoxItemPropertiesWindow : TWindow
    {
        public static readonly DependencyProperty IconFileProperty =
               DependencyProperty.Register("IconFile", typeof(string), typeof(ToolBoxItemPropertiesWindow),
                   new PropertyMetadata(null, OnIconFileChanged));

        public string IconFile
        {
            get { return (string)GetValue(IconFileProperty); }
            set { SetValue(IconFileProperty, value); }
        }

        /// <summary>
        /// Runs only when the value actually changes, so a null path passed to the constructor
        /// fires nothing and leaves ItemIcon at its default of null.
        /// </summary>
        private static void OnIconFileChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ToolBoxItemPropertiesWindow host = (ToolBoxItemPropertiesWindow)d;
            if (!string.IsNullOrEmpty(host.IconFile)
                && host._maxIconSize.Width > 0 && host._maxIconSize.Height > 0)
            {
                Bitmap bmp = new Bitmap(host.IconFile);
                Bitmap bmp2 = HMIComponentLibrary.EnsureIconSize(bmp, host._maxIconSize.Width, host._maxIconSize.Height);
                // EnsureIconSize may return the same bitmap or a new one, and the source is
                // disposed only when it was replaced, so the instance still in use is not freed
                // early.
                if (!object.ReferenceEquals(bmp, bmp2))
                    bmp.Dispose();
                BitmapSource bsrc = DrawingBitmapImageToBitmapSourceConverter.GetBitmapSource(bmp2);
                // The resized bitmap is disposed once it has been turned into a BitmapSource.
                bmp2.Dispose();

                host.SetValue(ItemIconPropertyKey, bsrc);
            }
            else host.SetValue(ItemIconPropertyKey, null);

            // Two nulls count as equal. For example, an original of C:\Icons\A.png against
            // c:\icons\a.png leaves IconChanged false.
            host.IconChanged = !string.Equals(host.IconFile, host._originalIcon, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Read-only to outside code: the value is set only through this key, inside
        /// OnIconFileChanged.
        /// </summary>
        internal static readonly DependencyPropertyKey ItemIconPropertyKey =
               DependencyProperty.RegisterReadOnly("ItemIcon", typeof(BitmapSource), typeof(ToolBoxItemPropertiesWindow),
                   new FrameworkPropertyMetadata());

        private BitmapSource ItemIcon { get { return (BitmapSource)GetValue(ItemIconPropertyKey.DependencyProperty); } }

        public static readonly DependencyProperty ItemIconAllowedProperty =
               DependencyProperty.Register("ItemIconAllowed", typeof(bool), typeof(ToolBoxItemPropertiesWindow), new PropertyMetadata(true));
        public bool ItemIconAllowed
        {
            get { return (bool)GetValue(ItemIconAllowedProperty); }
            set { SetValue(ItemIconAllowedProperty, value); }
        }

        public static readonly DependencyProperty ItemNameProperty =
              DependencyProperty.Register("ItemName", typeof(string), typeof(ToolBoxItemPropertiesWindow),
                  new PropertyMetadata(null, OnItemNameChanged));

        public string ItemName
        {
            get { return (string)GetValue(ItemNameProperty); }
            set { SetValue(ItemNameProperty, value); }
        }

        private static void OnItemNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ToolBoxItemPropertiesWindow host = (ToolBoxItemPropertiesWindow)d;
            // For example, an original "Pump" edited to "PUMP" leaves NameChanged false.
            host.NameChanged = !string.Equals(host.ItemName, host._originalName, StringComparison.OrdinalIgnoreCase);
        }

        public static readonly DependencyProperty NameChangedProperty =
              DependencyProperty.Register("NameChanged", typeof(bool), typeof(ToolBoxItemPropertiesWindow), new PropertyMetadata(false));
        public bool NameChanged
        {
            get { return (bool)GetValue(NameChangedProperty); }
            set { SetValue(NameChangedProperty, value); }
        }

        public static readonly DependencyProperty ItemDescriptionProperty =
             DependencyProperty.Register("ItemDescription", typeof(string), typeof(ToolBoxItemPropertiesWindow),
                 new PropertyMetadata(null, OnItemDescriptionChanged));

        public string ItemDescription
        {
            get { return (string)GetValue(ItemDescriptionProperty); }
            set { SetValue(ItemDescriptionProperty, value); }
        }

        private static void OnItemDescriptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ToolBoxItemPropertiesWindow host = (ToolBoxItemPropertiesWindow)d;
            host.DescriptionChanged = !string.Equals(host.ItemDescription, host._originalDescription, StringComparison.OrdinalIgnoreCase);
        }

        public static readonly DependencyProperty IconChangedProperty =
              DependencyProperty.Register("IconChanged", typeof(bool), typeof(ToolBoxItemPropertiesWindow), new PropertyMetadata(false));
        public bool IconChanged
        {
            get { return (bool)GetValue(IconChangedProperty); }
            set { SetValue(IconChangedProperty, value); }
        }

        public static readonly DependencyProperty DescriptionChangedProperty =
              DependencyProperty.Register("DescriptionChanged", typeof(bool), typeof(ToolBoxItemPropertiesWindow), new PropertyMetadata(false));
        public bool DescriptionChanged
        {
            get { return (bool)GetValue(DescriptionChangedProperty); }
            set { SetValue(DescriptionChangedProperty, value); }
        }

        /// <summary>
        /// These originals are the baselines for the three *Changed flags and must be assigned
        /// before the dependency properties are set.
        /// </summary>
        string _originalIcon;
        string _originalName;
        string _originalDescription;
        Size _maxIconSize;

        public ToolBoxItemPropertiesWindow(string name, string iconImageFile, Size maxIconSize, string description)
        {
            // The originals and _maxIconSize are stored first, because assigning IconFile,
            // ItemName and ItemDescription below fires callbacks that read them.
            _originalIcon = iconImageFile;
            _originalName = name;
            _maxIconSize = maxIconSize;
            _originalDescription = description;
            // Icons are allowed only when both maximum dimensions are positive.
            ItemIconAllowed = _maxIconSize.Width > 0 && _maxIconSize.Height > 0;
            IconFile = iconImageFile;
            ItemName = name;
            ItemDescription = description;
            InitializeComponent();
            // Applied after InitializeComponent, because __IconHolder exists only once the markup
            // has been loaded.
            __IconHolder.MaxWidth = maxIconSize.Width;
            __IconHolder.MaxHeight = maxIconSize.Height;
        }

        private void OnIconBrowse_Click(object sender, RoutedEventArgs e)
        {
            // Only the first returned path is used, and a null or empty result leaves the current
            // icon as it is.
            var arr = RootItem.BrowseForImages(false, this);
            if (arr != null && arr.Length > 0)
            {
                IconFile = arr[0];
            }
        }

        private void OnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void OnIconRemove_Click(object sender, RoutedEventArgs e)
        {
            // Null clears ItemIcon through the change callback, and IconChanged becomes true
            // whenever the original path was non-null.
            IconFile = null;
        }
    }
}
