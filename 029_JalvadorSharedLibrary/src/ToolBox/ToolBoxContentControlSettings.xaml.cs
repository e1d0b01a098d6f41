/*
 * Lets the user choose which toolbox categories and components are visible, editing copies rather
 * than the live control. The constructor copies each category and component of the target into a
 * SettingsModel tab, seeding each component's selection from its current visibility. When the
 * tab's selected-component count changes, the tab is marked modified, and a one-way binding
 * mirrors that flag into IsModified. On OK, and only if something was modified, each modified
 * category writes its selections back to the originals it references. Cancel closes without
 * writing anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.Themes;

namespace Jalvador.SharedLibrary.ToolBox
{
    public partial class ToolBoxContentControlSettings : TWindow, IHelp, IModified
    {
        #region Variables

        /// <summary>
        /// The live control whose categories were copied; the OK handler reads it again to write
        /// the changes back.
        /// </summary>
        ToolBoxContentControl _target;

        #endregion

        #region Dependency Properties

        public static readonly DependencyProperty IsModifiedProperty = DependencyProperty.Register(nameof(ToolBoxContentControlSettings.IsModified), typeof(bool), typeof(ToolBoxContentControlSettings), new PropertyMetadata(BoxedBool.False));

        #endregion

        #region Properties

        public string HelpKeyword => "MotionPerfect";

        public bool IsModified
        {
            get { return (bool) GetValue(IsModifiedProperty); }
            set { SetValue(IsModifiedProperty, value); }
        }

        public IEnumerable<SettingsModel.Category> Categories { get; private set; }

        public SettingsModel.Tab Tab0 { get; private set; }
        #endregion

        public ToolBoxContentControlSettings(ToolBoxContentControl target)
        {
            // Holds the working copies that the dialog edits.
            Tab0 = new SettingsModel.Tab(null, null, null, false);
            // Only a presized placeholder; it is replaced by Tab0.Categories once the copies are
            // built.
            Categories = new List<SettingsModel.Category>(target.Categories.Count);
            foreach (ToolBoxCategory category in target.Categories)
            {
                SettingsModel.Category catClone = new SettingsModel.Category(category, Tab0);
                foreach (IToolBoxComponent component in category.Components)
                {
                    SettingsModel.Component compClone = new SettingsModel.Component(component, catClone);
                    // Seeding from IsVisible makes the dialog open showing the current visibility
                    // state.
                    compClone.IsSelected = component.IsVisible;
                    catClone.Components.Add(compClone);
                }
                // Called after every component is added, so the category's own selection reflects
                // its full component list.
                catClone.UpdateIsSelected();

                Tab0.Categories.Add(catClone);
            }

            _target = target;
            IsModified = false;
            Categories = Tab0.Categories;
            // Subscribed only after the copies are built, so filling the tab during construction
            // cannot set the modified flag through this handler.
            Tab0.PropertyChanged += OnTab_PropertyChanged;

            InitializeComponent();
            // Set after InitializeComponent and one-way, so Tab0.IsModified drives this property
            // and not the reverse.
            SetBinding(IsModifiedProperty, new System.Windows.Data.Binding("Tab0.IsModified") { Source = this, Mode = System.Windows.Data.BindingMode.OneWay });
        }

        private void OnTab_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SettingsModel.Tab.SelectedComponentCount))
            {
                Tab0.IsModified = true;
            }
        }

        public static bool ShowToolBoxContentControlSettings(FrameworkElement sender, ToolBoxContentControl target)
        {
            ToolBoxContentControlSettings dialog = new ToolBoxContentControlSettings(target) { ShowInTaskbar = false };
            bool? result = MPSingletons.MainWindow.ShowChildDialog(sender, dialog, true, windowLocation: WindowLocation.Centre);
            dialog.Activate();
            // Both results must be true; a null from either counts as false, so closing the window
            // any other way reports no change.
            return (dialog.DialogResult ?? false) && (result ?? false);
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as CheckBox) is { } checkbox)
            {
                if (checkbox.DataContext is SettingsModel.Category category)
                {
                    foreach (SettingsModel.Component component in category.Components)
                    {
                        // A null category selection, meaning mixed, maps to true, so clicking a
                        // mixed category selects all of its components.
                        component.IsSelected = category.IsSelected ?? true;
                    }
                }
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            var tabs = _target.Tabs.ToList();
            if (IsModified)
            {
                foreach (var catSrc in Tab0.Categories)
                {
                    if (catSrc.Reference is ToolBoxCategory catTarget)
                    {
                        SyncCategory(catTarget, catSrc);
                    }
                }
            }

            DialogResult = true;
            Close();
        }

        private static void SyncCategory(ToolBoxCategory target, SettingsModel.Category src)
        {
            // Unmodified categories are skipped entirely, including their own visibility.
            if (!src.IsModified) return;
            foreach (var compSrc in src.Components)
            {
                if (compSrc.Reference is IToolBoxComponent compTarget)
                {
                    SyncComponent(compTarget, compSrc);
                }
            }
            // Category visibility is written after its components have been synced.
            target.IsVisible = src.IsSelected;

        }

        private static void SyncComponent(IToolBoxComponent target, SettingsModel.Component src)
        {
            target.IsVisible = src.IsSelected;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Makes ShowToolBoxContentControlSettings return false.
            DialogResult = false;
            Close();
        }
    }
}
