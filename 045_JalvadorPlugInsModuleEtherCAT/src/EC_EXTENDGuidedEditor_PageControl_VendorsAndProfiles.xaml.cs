/*
 * Shows a shared comment tooltip for grid entries, keeps the vendors-and-profiles page's profile
 * list in step with vendor changes, and routes that page's button and menu clicks to add,
 * duplicate, remove, navigate and vendor-assignment actions. ShowCommentsToolTipConverter is used
 * only for its side effect: it opens one reused tooltip under the element whose entry owns a given
 * XML comment, closes it after three seconds and returns Binding.DoNothing. The page control
 * subscribes to the model's ProfileVendorChanged event and defers the list refresh to the
 * dispatcher. Adding a vendor is also deferred, and a flag lets only one add dialog run at a time.
 * VendorDataTemplateSelector picks each vendor-menu item's template, including a sentinel object
 * that stands for the "add new vendor" entry.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml.Linq;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XmlContentModel;
using static Jalvador.PlugIns.ModuleEtherCAT.EC_EXTENDContentModel;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    public class ShowCommentsToolTipConverter : Jalvador.BaseLib.Singleton<ShowCommentsToolTipConverter>, System.Windows.Data.IMultiValueConverter
    {
        /// <summary>
        /// The converter is a singleton, so every conversion shares this one tooltip, and a new hit
        /// moves it to the latest target instead of opening a second one.
        /// </summary>
        System.Windows.Controls.ToolTip toolTip;
        /// <summary>
        /// Created on first display; its tick closes the tooltip and stops the timer, so it fires
        /// once per Start.
        /// </summary>
        System.Windows.Threading.DispatcherTimer timer;
        
        /// <summary>
        /// values[0] must be an element whose DataContext is an EntryBase and values[1] the
        /// XComment; a bool true parameter also accepts a comment placed just before a child
        /// entry's element.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values != null)
            {
                if (values.Length >= 2)
                {
                    FrameworkElement targetElement = values[0] as FrameworkElement;
                    if (targetElement != null)
                    {
                        EC_EXTENDContentModel.EntryBase eb = targetElement.DataContext
                            as EC_EXTENDContentModel.EntryBase;

                        if (eb != null)
                        {
                            XComment comment = values[1] as XComment;

                            // eb is passed by ref because the match may be a child entry, and then
                            // the tooltip shows that child instead.
                            if (comment != null && EntryOrChildContainsComment(ref eb, comment, parameter))
                            {
                                if(toolTip == null)
                                {
                                    toolTip = new System.Windows.Controls.ToolTip()
                                    {
                                        Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
                                        ContentTemplate = EC_EXTENDGuidedEditor_ResourceDictionary.CommentTooltipTemplate,
                                        Effect = new System.Windows.Media.Effects.DropShadowEffect { ShadowDepth = 1 }
                                    };
                                }
                                else
                                {
                                    // Closing before the new PlacementTarget is set and the
                                    // tooltip is reopened makes it reposition under the new
                                    // element.
                                    toolTip.IsOpen = false;
                                }

                                toolTip.PlacementTarget = targetElement;
                                toolTip.Content = eb;
                                toolTip.IsOpen = true;

                                if(timer == null)
                                {
                                    // The timer is bound to the dispatcher of the element that
                                    // first needed it; later calls reuse that same timer.
                                    timer = new System.Windows.Threading.DispatcherTimer(TimeSpan.FromSeconds(3), System.Windows.Threading.DispatcherPriority.Background, (sender, e) => 
                                    {
                                        toolTip.IsOpen = false;
                                        timer.Stop();
                                    }, targetElement.Dispatcher);
                                }

                                // Stop before Start restarts the countdown, so each new hit keeps
                                // the tooltip open for a full three seconds.
                                timer.Stop();
                                timer.Start();
                            }
                        }
                    }
                }
            }
            return System.Windows.Data.Binding.DoNothing;
        }

        /// <summary>
        /// True at once if the entry's own Comments hold the comment. Otherwise, with parameter
        /// true, the comment must lie inside the entry's RawXML, and the first element after it
        /// among its siblings must map to an entry through GetEntry; that entry then replaces eb.
        /// Example: comment, whitespace text node, element: the text node is skipped and the
        /// element is looked up.
        /// </summary>
        bool EntryOrChildContainsComment(ref EC_EXTENDContentModel.EntryBase eb, XComment comment, object parameter)
        {
            if (eb.Comments.Contains(comment))
            {
                return true;
            }
            else if(parameter is bool allowFromChild && allowFromChild)
            {
                bool currentParentIsEb = false;
                // Walks every ancestor, so a comment nested at any depth inside the entry's XML
                // counts.
                for (XElement currentParent = comment.Parent; currentParent != null; currentParent = currentParent.Parent)
                {
                    if (currentParent == eb.RawXML)
                    {
                        currentParentIsEb = true;
                        break;
                    }
                }

                if (currentParentIsEb)
                {
                    for (XNode nextNode = comment.NextNode; nextNode != null; nextNode = nextNode.NextNode)
                    {
                        if (nextNode is XElement)
                        {
                            EC_EXTENDContentModel.EntryBase feb = eb.Model.GetEntry(nextNode);

                            // Only the first following element is tried; if it has no entry the
                            // loop ends and the method returns false.
                            if (feb == null)
                                break;

                            eb = feb;
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    public partial class EC_EXTENDGuidedEditor_PageControl_VendorsAndProfiles : EC_EXTENDGuidedEditor_PageControl_Base<EC_EXTENDGuidedEditor_PageModel_VendorsAndProfiles>
	{
        /// <summary>
        /// Set while the add-vendor dialog is open; checked both before queuing and inside the
        /// queued action, so repeated clicks open just one dialog.
        /// </summary>
        bool _addNewVendorInProgress;

		public EC_EXTENDGuidedEditor_PageControl_VendorsAndProfiles()
		{
			InitializeComponent();

            // Model can still be null before a DataContext is set; OnPropertyChanged subscribes
            // once it is.
            if(this.Model != null)
            {
                this.Model.ProfileVendorChanged += OnModel_ProfileVendorChanged;
            }
		}

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == FrameworkElement.DataContextProperty)
            {
                if (e.OldValue is EC_EXTENDGuidedEditor_PageModel_VendorsAndProfiles oldPm && oldPm.Model != null)
                    oldPm.Model.ProfileVendorChanged -= OnModel_ProfileVendorChanged;

                if (this.Model != null)
                {
                    // Removing before adding avoids a second subscription when the constructor
                    // already subscribed the same model.
                    this.Model.ProfileVendorChanged -= OnModel_ProfileVendorChanged;
                    this.Model.ProfileVendorChanged += OnModel_ProfileVendorChanged;
                }
            }

        }

        void OnModel_ProfileVendorChanged(object sender, EventArgs e)
        {
            // Queued at Background priority so the refresh runs after the current model change has
            // finished.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)RefreshProfilesList);
        }

        void RefreshProfilesList()
        {
            try
            {
                // Any exception during the refresh is swallowed, so a failed refresh leaves the
                // list as it was.
                if (this.TryFindResource("cvsProfiles") is CollectionViewSource cvs && Model != null)
                {
                    // Refreshing the view can change the selection, so the selected profile is
                    // captured here and restored afterwards.
                    var selectedProfile = Model.Root.Profiles.Selected;

                    // An editable collection view refuses Refresh during an open edit transaction,
                    // so the row edit is committed first.
                    if (cvs?.View is IEditableCollectionView view && view.IsEditingItem)
                        this.__dg.CommitEdit(DataGridEditingUnit.Row, true);

                    cvs.View.Refresh();

                    if (selectedProfile != null)
                        Model.Root.Profiles.Selected = selectedProfile;
                }
            }
            catch (Exception)
            {
            }
        }

		#region Event Handlers
		
        void OnAddProfile_Click(object sender, RoutedEventArgs e)
        {
            // Adding is allowed only while the page is in editing mode.
            if (!this.IsEditing)
                return;

            (((sender as System.Windows.Controls.Button)?.DataContext) as ProfileCollection).AddNew();
        }

        void OnDuplicateProfile_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as System.Windows.Controls.Button)?.DataContext is EC_EXTENDContentModel.Profile profile)
                EC_EXTENDGuidedEditorControl.DuplicateProfile(profile);
        }

        void OnRemoveProfile_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as System.Windows.Controls.Button)?.DataContext is EC_EXTENDContentModel.Profile profile)
                EC_EXTENDGuidedEditorControl.RemoveProfile(profile);
        }

        void OnRemoveVendor_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as System.Windows.Controls.Button)?.DataContext is EC_EXTENDContentModel.Vendor vendor)
                EC_EXTENDGuidedEditorControl.RemoveVendor(vendor);
        }

        void OnGoToSlaveConfig_Click(object sender, RoutedEventArgs e)
        {
            var editor = this.Editor;
            if (editor == null)
                return;

            var model = this.Model;
            // With no profile, slaveCfg is null: the action is titled with the generic
            // slave-configs label and clears the selection.
            EC_EXTENDContentModel.Profile profile = (sender as EC_EXTEND_Hyperlink)?.DataContext as EC_EXTENDContentModel.Profile;
            EC_EXTENDContentModel.SlaveConfig slaveCfg = profile?.SlaveConfig;
            editor.AddAndExecuteNavigationAction(slaveCfg != null ? slaveCfg.Title : Properties.Localizable.StrSlaveConfigs, () =>
            {
                editor.CurrentPage = editor.PageSlaveConfigs;
                model.Root.SlaveConfigs.Selected = slaveCfg;
            });

            // Marked handled so the hyperlink click does not also reach the enclosing row.
            e.Handled = true;
        }
		#endregion

		void OnAddNewVendor(System.Windows.FrameworkElement sender, EC_EXTENDContentModel.Profile profile)
		{
			if (_addNewVendorInProgress)
				return;

            // The dialog opens from a queued action, so the menu click that triggered it finishes
            // first.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
            {
                if (_addNewVendorInProgress)
                    return;

                _addNewVendorInProgress = true;
                try
                {
                    EC_EXTENDContentModel model = profile.Model;
                    EC_EXTEND_AddNewVendorWindow addNewVendor = new EC_EXTEND_AddNewVendorWindow(model);
                    if (MPSingletons.MainWindow.ShowChildDialog(sender, addNewVendor, true, Jalvador.Themes.WindowLocation.BelowChildElement) == true)
                    {
                        // Creating the vendor and assigning its Vid to the profile form a single
                        // undo step.
                        using (new BaseLib.UndoGroupScope(model.UndoStack, Properties.Localizable.StrAddNewVendor))
                        {
                            // The Vid is formatted as 0x plus eight lowercase hex digits, e.g. 26
                            // gives "0x0000001a".
                            Vendor vendor = model.Root.Vendors.AddNewVendor(addNewVendor.MyModel.Name, string.Format("0x{0:x8}", addNewVendor.MyModel.Vid));
                            profile.Vid.Value = vendor.Vid;
                        }
                    }
                }
                finally
                {
                    _addNewVendorInProgress = false;
                }
            }));
        }

		void OnVendor_SelectionChanged(object sender, RoutedEventArgs e)
		{
			var menuItem = sender as MenuItem;
			if (menuItem == null)
				return;

			var prof = menuItem.Tag as EC_EXTENDContentModel.Profile;
			if (prof == null)
				return;

            // A menu item without a DataContext stands for "no vendor" and clears the profile's
            // Vid.
            if (menuItem.DataContext == null)
            {
                prof.Vid.Value = null;
                return;
            }

			// A vendor or vendor group assigns its Vid and expands itself.
			var vendorOrGroup = menuItem.DataContext as EC_EXTENDContentModel.IVendorGroup;
			if (vendorOrGroup != null)
			{
				prof.Vid.Value = vendorOrGroup.Vid;
				vendorOrGroup.IsExpanded = true;
				return;
			}

            // Reference comparison against the sentinel object that the template selector also
            // checks.
            if (menuItem.DataContext == VendorDataTemplateSelector.AddNewVendor)
				OnAddNewVendor(sender as FrameworkElement, prof);
		}
        #region PreviewMouseWheel Handling
        void __dg_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The grid's own wheel handling is suppressed and the event is re-raised on this
            // control, so an enclosing scroll container scrolls instead.
            e.Handled = true;
            RaiseEvent(new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta) { RoutedEvent = MouseWheelEvent });
        }
        #endregion

        void DataGridRow_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.__dg.SetFocusToRowDetails(sender, e);
        }
    }

	public class VendorDataTemplateSelector : DataTemplateSelector
	{
		public DataTemplate AddNewVendorTemplate { get; set; }
		/// <summary>
		/// Matched by reference only; its contents are never read.
		/// </summary>
		public static object AddNewVendor = new { Text = "" };

		public DataTemplate NoVendorTemplate { get; set; }
		public DataTemplate VendorTemplate { get; set; }
		public DataTemplate KnownVendorTemplate { get; set; }
		public DataTemplate UnknownVendorTemplate { get; set; }

		/// <summary>
		/// Type checks come first, then the sentinel, then null for "no vendor"; any other item
		/// falls back to the base selector.
		/// </summary>
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			if (item is EC_EXTENDContentModel.Vendor)
				return VendorTemplate;

			if (item is EC_EXTENDContentModel.KnownVendor)
				return KnownVendorTemplate;

			if (item is EC_EXTENDContentModel.UnknownVendor)
				return UnknownVendorTemplate;

			if (item == AddNewVendor)
				return AddNewVendorTemplate;

			if (item == null)
				return NoVendorTemplate;

			return base.SelectTemplate(item, container);
		}
	}
}
