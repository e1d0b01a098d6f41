namespace Jalvador.PlugIns.HMIDesigner.ComponentLib
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows;
    using Jalvador.SharedLibrary;
    using Jalvador.SharedLibrary.ToolBox;
    using Jalvador.Themes;
    using SettingsModel = Jalvador.SharedLibrary.ToolBox.SettingsModel;
    using IconSizing = Jalvador.SharedLibrary.ToolBox.IconSizing;
    using RoutedEventArgs = System.Windows.RoutedEventArgs;

    /// <summary>
    /// Configurable Toolbox export window for saving a configuration to a HMI component library.
    /// </summary>
    public partial class LibraryExportWindow : TWindow, IHelp
    {
        /// <summary>The static DependencyProperty for the IconSize property.</summary>
        public static readonly DependencyProperty IconSizeProperty =
            DependencyProperty.Register("IconSize", typeof(Size), typeof(LibraryExportWindow), new PropertyMetadata(new Size(0, 0)));

        /// <summary>The static IconSizing property cache.</summary>
        private static IconSizing s_iconSize = IconSizing.Medium;

        /// <summary>The static DependencyProperty for the ItemsIconSize property.</summary>
        public static readonly DependencyProperty ItemsIconSizeProperty =
             DependencyProperty.Register("ItemsIconSize", typeof(IconSizing), typeof(LibraryExportWindow),
                 new PropertyMetadata(s_iconSize, OnItemIconSize_Changed));

        /// <summary>The static DependencyProperty for the CustomPanel property.</summary>
        public static readonly DependencyProperty CustomPanelProperty =
            DependencyProperty.Register("CustomPanel", typeof(object), typeof(LibraryExportWindow), new PropertyMetadata(null));

        /// <summary>Initializes a new instance of the <see cref="LibraryExportWindow"/> class.</summary>
        /// <param name="categories">The toolbar categories from which to create the available items.</param>
        /// <param name="toolBoxDynamicDictionary">The toolbox dynamic dictionary. If <c>null</c>, dictionary simiar to that
        /// produced by the toolbox is <i>not</i> loaded. If present, the resources from the parameter are used to render the
        /// items of toolboxes.</param>
        public LibraryExportWindow(IEnumerable<ToolBoxCategory> categories, ResourceDictionary toolBoxDynamicDictionary)
        {
            // The window opens with the icon size last chosen in any instance, because s_iconSize
            // is static. IconSize is set explicitly because assigning a value equal to the default
            // does not raise the change callback.
            ItemsIconSize = s_iconSize;
            IconSize = ToolBoxResourceDictionary.GetIconSize(ItemsIconSize);

            if (categories != null)
            {
                // The left tab lists the source categories, copied as settings-model items. With
                // null categories Tab0 stays null, and the left view gets no data.
                Tab0 = new SettingsModel.Tab(null, null, null, false);
                foreach (ToolBoxCategory catSrc in categories)
                {
                    var cat = new SettingsModel.Category(catSrc, Tab0);
                    foreach (IToolBoxComponent itemSrc in catSrc.Components)
                    {
                        SettingsModel.Component item = new SettingsModel.Component(itemSrc, cat);
                        cat.Components.Add(item);
                    }

                    Tab0.Categories.Add(cat);
                }
            }

            // The custom tab starts empty; the user builds the exported toolbox in it.
            TabCustom = new SettingsModel.Tab(null, null, null, true);

            // The named elements used below exist only after InitializeComponent has run.
            InitializeComponent();

            if (toolBoxDynamicDictionary != null)
            {
                // Merged after InitializeComponent, so the toolbox's own templates and icons are
                // available for rendering items in this window.
                Resources.MergedDictionaries.Add(toolBoxDynamicDictionary);
            }

            _viewAll.DataContext = Tab0;
            _toolBoxTreeViewCustom.DataContext = TabCustom;
        }

        /// <summary>Gets the help keyword of the dialog.</summary>
        public string HelpKeyword => "MotionPerfect";

        /// <summary>Gets the bitmap size for tool boxes on this window which display icons representing items.</summary>
        public Size IconSize
        {
            get => (Size)GetValue(IconSizeProperty);
            private set => SetValue(IconSizeProperty, value);
        }

        /// <summary>Gets or sets the size of the item icons, setting causes a recalculation of the IconSize property.</summary>
        public IconSizing ItemsIconSize
        {
            get => (IconSizing)GetValue(ItemsIconSizeProperty);
            set => SetValue(ItemsIconSizeProperty, value);
        }
        
        /// <summary>Called when the ItemIconSize DependencyProeprty changes.</summary>
        /// <param name="d">The object on which the property has changed.</param>
        /// <param name="e">The old and new values.</param>
        private static void OnItemIconSize_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var thisObj = (LibraryExportWindow)d;
            // The new size is stored statically so that the next export window opens with it.
            s_iconSize = (IconSizing)e.NewValue;
            thisObj.IconSize = ToolBoxResourceDictionary.GetIconSize(s_iconSize);
        }

        /// <summary>
        /// Gets or sets controls to be displayed in the custom tab, optional.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811: Avoid uncalled private code", Justification = "Used in XAML"),
         SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Not required")]
        public object CustomPanel
        {
            get { return GetValue(CustomPanelProperty); }
            set { SetValue(CustomPanelProperty, value); }
        }
        
        /// <summary>Gets the object from which to access the root collection of categories.</summary>
        private SettingsModel.Tab Tab0 { get; set; }

        /// <summary>Gets the object from which to access the custom root collection of categories.</summary>
        private SettingsModel.Tab TabCustom { get; set; }

        /// <summary>
        /// Creates a category from a model.
        /// </summary>
        /// <param name="name">Name of the category.</param>
        /// <param name="components">The components within the category.</param>
        /// <param name="refCat">The model for the category to create.</param>
        /// <returns>A category corresponding with the values of the parameters.</returns>
        private static ToolBoxCategory CategoryFactory(string name, IEnumerable<IToolBoxComponent> components, SettingsModel.Category refCat)
        {
            string id = null;
            // An existing category keeps its id; any other reference gets a newly generated one.
            // The category is built with a null parent and no icon, and the components are filled
            // in afterwards by SyncTarget.
            if (refCat.Reference is ToolBoxCategory refToolBoxCat)
            {
                id = refToolBoxCat.Id;
            }
            else
            {
                id = HMIComponentLibrary.GererateNewGuid();
            }
            return new HMIComponentLibraryToolBoxCategory(name, null, new ObservableCollectionEx<IToolBoxComponent>(), id, null);
        }

        /// <summary>
        /// Exports the configured toolbox as a carry-on-copy tool box.
        /// </summary>
        /// <param name="sender">Control invoking the method.</param>
        /// <param name="e">Arguments.</param>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // With an empty custom tab OK does nothing and the dialog stays open.
            if (TabCustom.Categories.Count > 0)
            {
                ToolBoxContentControlEx.TabBase tab = new ToolBoxContentControlEx.TabBase(null, null, null);
                tab.Name = TabCustom.Name;
                TabCustom.SyncTarget(tab, CategoryFactory);
                // Export to file:

                bool success = HMIToolboxControlResourceDictionary.ExportToolBoxTabAsPack(tab, sender as FrameworkElement);

                // The dialog closes only when the export reports success. On failure it stays open
                // so the user can try again.
                if (success)
                {
                    DialogResult = true;
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Closes dialog with cancel (i.e. do not export).
        /// </summary>
        /// <param name="sender">Control invoking the method.</param>
        /// <param name="e">Arguments.</param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }

        /// <summary>Handle toggle buttons command binding to update zoom level radio button state.</summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Arguments.</param>
        private void OnToggleIconSize_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.Primitives.ToggleButton tb)
            {
                // The CommandParameter of each radio button in the XAML is an IconSizing value;
                // the cast relies on that.
                IconSizing size = (IconSizing)tb.CommandParameter;
                this.ItemsIconSize = size;
            }
        }

        /// <summary>Select all or none of the components in those tabs.</summary>
        /// <param name="select">Indicates to select all if <c>true</c>, no if <c>false</c>.</param>
        private void SelectAll(bool select)
        {
            // Only the custom tab is affected; the selection in the source tab is left unchanged.
            TabCustom.SelectAll(select);
        }

        /// <summary>Handles the Click event of the Select All button.</summary>
        /// <param name="sender">Object generating the event.</param>
        /// <param name="e">Event arguments.</param>
        private void OnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            SelectAll(true);
        }

        /// <summary>Handles the Click event of the Select None button.</summary>
        /// <param name="sender">Object generating the event.</param>
        /// <param name="e">Event arguments.</param>
        private void OnSelectNone_Click(object sender, RoutedEventArgs e)
        {
            SelectAll(false);
        }
    }
}
