/*
 * Shows the entries of Context.Selection in a DataGrid and lets the user pick which to export.
 * OnActivatePage sets each entry's IsVisible from the chosen export type and HMI format, and
 * refreshes the view filter when visibility changed. Next is enabled only while some visible entry
 * is selected. Group header checkboxes select or clear every entry with their display name. Row
 * checkboxes run UpdateExpanderCheckBox, which sets the header checkbox to checked, unchecked or
 * indeterminate. _initializingFlag makes UpdateExpanderCheckBox return early during bulk header
 * changes and until the page has loaded.
 */
using static Jalvador.PlugIns.TagFileSupport.Views.ExportWizard;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Jalvador.PlugIns.TagFileSupport.DataModels;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.TagFileSupport.Views
{
    /// <summary>
    /// PageSelection.xaml 的互動邏輯
    /// </summary>
    public partial class PageSelection : WizardPageBase
    {
        /// <summary>
        /// Null when DataContext is not a Context.
        /// </summary>
        public Context Context => DataContext as Context;

        /// <summary>
        /// Starts true so row checkbox events raised while the grid first fills are ignored until
        /// WizardPageBase_Loaded clears it.
        /// </summary>
        private bool _initializingFlag = true;
        public PageSelection(WizardDialog dialog, Context context) : base(Jalvador.SharedLibrary.Properties.Localizable.StrSelect, PlugIns.TagFileSupport.Properties.Localizable.StrSelectDescription, dialog)
        {
            // Set before InitializeComponent so the XAML bindings find the context as soon as they
            // are created.
            DataContext = context;
            InitializeComponent();
            _dataGrid.ColumnWidth = DataGridLength.SizeToCells; // 設定DataGrid依內容自動調整寬度
        }
        public override bool CanMoveToNextPage
        {
            get => base.CanMoveToNextPage;
            set => base.CanMoveToNextPage = value;
        }

        public override void OnActivatePage()
        {
            base.OnActivatePage();

            // A null or empty Selection leaves Next disabled and skips all visibility work.
            bool canMoveToNextPage = Context.Selection != null && Context.Selection.Count() > 0;

            if (canMoveToNextPage)
            {
                // Snapshot taken so the view is refreshed only when at least one entry's
                // visibility actually changes.
                var visibleBefore = Context.Selection.Select(s => s.IsVisible).ToList();
                foreach (Context.Entry item in Context.Selection)
                {
                    // A specific export type shows only entries whose Binding contains its marker.
                    // For example, DI shows a binding containing "DigitalInput" and hides one
                    // containing only "AnalogOutput".
                    if (Context.ExportType.Equals((int)ExportTypeEnum.VR) && item.BindingInfo.Binding.Contains("VR"))
                    {
                        item.IsVisible = true;
                    }
                    else if (Context.ExportType.Equals((int)ExportTypeEnum.TABLE) && item.BindingInfo.Binding.Contains("TABLE"))
                    {
                        item.IsVisible = true;
                    }
                    else if (Context.ExportType.Equals((int)ExportTypeEnum.DI) && item.BindingInfo.Binding.Contains("DigitalInput"))
                    {
                        item.IsVisible = true;
                    }
                    else if (Context.ExportType.Equals((int)ExportTypeEnum.DO) && item.BindingInfo.Binding.Contains("DigitalOutput"))
                    {
                        item.IsVisible = true;
                    }
                    else if (Context.ExportType.Equals((int)ExportTypeEnum.AI) && item.BindingInfo.Binding.Contains("AnalogInput"))
                    {
                        item.IsVisible = true;
                    }
                    else if (Context.ExportType.Equals((int)ExportTypeEnum.AO) && item.BindingInfo.Binding.Contains("AnalogOutput"))
                    {
                        item.IsVisible = true;
                    }
                    else
                    {
                        // Entries that matched no specific type reach here. With export type ALL,
                        // Estun, XINJE and Estun2 show every entry.
                        if (Context.FormatSelectedIndex.Equals(HMITypeEnum.Estun) || Context.FormatSelectedIndex.Equals(HMITypeEnum.XINJE) || Context.FormatSelectedIndex.Equals(HMITypeEnum.Estun2))
                        {
                            if (Context.ExportType.Equals((int)ExportTypeEnum.ALL))
                            {
                                item.IsVisible = true;
                                // continue skips the fallback that hides the entry.
                                continue;
                            }
                        }
                        // For Weinview with ALL, only entries whose binding contains "VR" or
                        // "TABLE" are shown.
                        if (Context.FormatSelectedIndex.Equals(HMITypeEnum.Weinview))
                        {
                            if (Context.ExportType.Equals((int)ExportTypeEnum.ALL))
                            {
                                if (item.BindingInfo.Binding.Contains("VR") || item.BindingInfo.Binding.Contains("TABLE"))
                                {
                                    item.IsVisible = true;
                                    continue;
                                }
                            }
                        }
                        // Fallback for every other combination of format, export type and binding.
                        item.IsVisible = false;
                    }
                }

                // Re-run the view filter only when visibility changed, so group headers keep their state otherwise.
                if (!visibleBefore.SequenceEqual(Context.Selection.Select(s => s.IsVisible)))
                {
                    CollectionViewSource.GetDefaultView(_dataGrid.ItemsSource)?.Refresh();
                }

                // Hidden entries do not count, so a selection made under another export type does
                // not enable Next.
                canMoveToNextPage = Context.Selection.Where(s => s.IsVisible && s.IsSelected).Count() > 0;
            }
            CanMoveToNextPage = canMoveToNextPage;
        }

        /// <summary>
        /// Reads the group name from the second child of the checkbox's StackPanel, then marks
        /// every entry with that display name selected, hidden ones included. The flag makes any
        /// row checkbox events raised by these changes return early.
        /// </summary>
        private void _selectBox_Checked(object sender, RoutedEventArgs e)
        {
            _initializingFlag = true;

            TextBlock selectText =
                (((sender as CheckBox).Parent as StackPanel).Children[1] as TextBlock);

            foreach (Context.Entry item in Context.Selection)
            {
                if (item.DisplayName.Equals(selectText.Text))
                {
                    item.IsSelected = true;
                }                    
            }

            _initializingFlag = false;

            // Enables Next directly, without recomputing it through OnActivatePage as the
            // Unchecked handler does.
            CanMoveToNextPage = true;
        }

        private void _selectBox_Unchecked(object sender, RoutedEventArgs e)
        {
            _initializingFlag = true;

            TextBlock selectText =
                (((sender as CheckBox).Parent as StackPanel).Children[1] as TextBlock);

            foreach (Context.Entry item in Context.Selection)
            {
                if (item.DisplayName.Equals(selectText.Text))
                {
                    item.IsSelected = false;
                }
            }

            _initializingFlag = false;
            // Recomputed because clearing a group can leave no visible selected entry.
            OnActivatePage();
        }


        // 當有任務被勾選時，
        // 如果是子項目
        //  => 找到同名的CheckBox並更新他的勾選狀態
        private void UpdateExpanderCheckBox(object sender, RoutedEventArgs e)
        {
            if (_initializingFlag)
            {
                return;
            }

            // 找到勾選的項目名稱
            var name = (sender as CheckBox).DataContext as Context.Entry;
            var taskName = name.DisplayName;


            // Only visible, selected entries with the same display name count toward the header's
            // state.
            var cnt = Context.Selection
                .Where(item => item.DisplayName == taskName && item.IsSelected && item.IsVisible)
                .Count();

            CheckBox? checkBox = (CheckBox)FindExpanderCheckBoxByTaskName(sender as CheckBox, taskName);

            // Worked example: a group with 3 visible entries and 2 of them selected gives cnt 2,
            // which is not 3, so the header becomes indeterminate (null). 0 selected unchecks it
            // and 3 selected checks it.
            if (cnt == 0)
            {
                checkBox.IsChecked = false;
            }
            else if (cnt == Context.Selection.Where(item => item.DisplayName == taskName && item.IsVisible).Count())
            {
                checkBox.IsChecked = true;
            }
            else
            {
                checkBox.IsChecked = null;
            }

            OnActivatePage();
        }

        /// <summary>
        /// Walks up the visual tree to the nearest Expander, then down first children to a Grid,
        /// takes that Grid's child at index 2 and descends first children to a CheckBox. This
        /// depends on the header template's layout. Returns null when there is no Expander
        /// ancestor.
        /// </summary>
        private DependencyObject? FindExpanderCheckBoxByTaskName<T>(T ob, string name) where T : DependencyObject
        {

            DependencyObject? parent = VisualTreeHelper.GetParent(ob);
            while (parent is not Expander)
            {
                parent = VisualTreeHelper.GetParent(parent);
                if (parent == null) return null;
            }

            DependencyObject? child = VisualTreeHelper.GetChild(parent, 0);
            while (child is not Grid)
            {
                child = VisualTreeHelper.GetChild(child, 0);
                if (child == null) return null;
            }

            DependencyObject? thirdChild = VisualTreeHelper.GetChild(child, 2);
            while (thirdChild is not CheckBox)
            {
                thirdChild = VisualTreeHelper.GetChild(thirdChild, 0);
                if (thirdChild == null) return null;
            }

            return thirdChild;
        }


        private void CollectionViewSource_Filter(object sender, FilterEventArgs e)
        {
            // Items that are not entries are rejected. Because acceptance reads only IsVisible, a
            // change to IsVisible shows up only after the view is refreshed.
            e.Accepted = (e.Item as Context.Entry)?.IsVisible ?? false;
        }

        private void WizardPageBase_Loaded(object sender, RoutedEventArgs e)
        {
            // From here on, row checkbox changes update their group header.
            _initializingFlag = false;
        }
    }
}
