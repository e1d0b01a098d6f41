/*
 * Two-list column picker for an export wizard step. On activation it copies the wizard context's
 * available properties into a local list, then moves any preselected export properties into a
 * second "used" list and removes them from the available one. Use and unuse commands and
 * double-clicks move the selected property between the two local ObservableCollections, and the
 * move-up and move-down commands reorder the used list. This page writes the chosen list back to
 * the context only in OnNextPage. After each transfer it raises a change notification for
 * CanMoveToNextPage, which is true while at least one property is chosen.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
	public partial class ExportNamesPage_Format : WizardPageBase
    {
        #region REGION Public static ICommands

        public static readonly RoutedUICommand Cmd_Use = new RoutedUICommand(Localizable.StrUse, "Cmd_Use", typeof(ExportNamesPage_Format));
        public static readonly RoutedUICommand Cmd_UnUse = new RoutedUICommand(Localizable.StrUnUse, "Cmd_UnUse", typeof(ExportNamesPage_Format));
        public static readonly RoutedUICommand Cmd_MoveUp = new RoutedUICommand(Localizable.StrMoveUp, "Cmd_MoveUp", typeof(ExportNamesPage_Format));
        public static readonly RoutedUICommand Cmd_MoveDown = new RoutedUICommand(Localizable.StrMoveDown, "Cmd_MoveDown", typeof(ExportNamesPage_Format));
        #endregion

        #region REGION Public Constructors

        public ExportNamesPage_Format(WizardDialog dialog)
            : base(Localizable.TitlePageSelectFormat, Localizable.StrPageSelectColumnsToExport, dialog)
        {
            InitializeComponent();

            // The list boxes bind straight to the local collections, so each move shows at once
            // without touching the wizard context.
            __listUsed.ItemsSource = _propertiesToExport;
            __listAvailable.ItemsSource = _availableProperties;
        }
        #endregion

        #region REGION Public Methods

        public override void OnActivatePage()
        {
            base.OnActivatePage();

            // Clearing first makes every activation rebuild both lists from the context, instead
            // of appending to what an earlier activation left.
            _availableProperties.Clear();
            _propertiesToExport.Clear();

            // Expects the wizard's DataContext to be an ExportNamesContext; the loops below read
            // it directly.
            ExportNamesWizard.ExportNamesContext context = Wizard.DataContext as ExportNamesWizard.ExportNamesContext;

            // NOTE: add all the availableproperties to our local collection to facilitate manipulations. We won't add back to the master collection until we are moving to the next page
            foreach (ExportNamesWizard.ExportProperty property in context.AvailableProperties)
                _availableProperties.Add(property);

            // in the case the source cell processor has specified a list of properties, use them and eliminate them from the available properties list
            foreach (ExportNamesWizard.ExportProperty property in context.PropertiesToExport)
            {
                _propertiesToExport.Add(property);
                // Remove matches by equality. A preselected property that is not in the available
                // list is still added to the used list, and Remove simply returns false.
                _availableProperties.Remove(property);
            }
            // CanMoveToNextPage is computed from the used count, so bindings must be told by name
            // to re-read it after the lists are filled.
            NotifyPropertyChanged("CanMoveToNextPage");
        }

        public override bool OnNextPage()
        {
            ExportNamesWizard.ExportNamesContext context = Wizard.DataContext as ExportNamesWizard.ExportNamesContext;

            // copy all the temporal properties to the wizard context
            context.PropertiesToExport.Clear();
            // The order of the used list, including any up or down moves, becomes the order of
            // PropertiesToExport in the context.
            foreach (ExportNamesWizard.ExportProperty property in _propertiesToExport)
                context.PropertiesToExport.Add(property);

            return base.OnNextPage();
        }
        #endregion

        #region REGION Public Properties
        public override bool CanMoveToNextPage
        {
            get { return _propertiesToExport.Count > 0; }
            // Assignments are ignored; the value always comes from the count of chosen properties.
            set { return; }
        }
        #endregion

        #region Command Handlers

        private void Cmd_Use_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only while an item is selected in the available list; the null check covers
            // the case where the named list field is not set.
            e.CanExecute = __listAvailable != null && __listAvailable.SelectedItem != null;
        }


        private void Cmd_Use_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (__listAvailable.SelectedItem is ExportNamesWizard.ExportProperty property)
            {
                _availableProperties.Remove(property);
                _propertiesToExport.Add(property);
                NotifyPropertyChanged("CanMoveToNextPage");
            }
        }

        private void Cmd_UnUse_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = __listUsed != null && __listUsed.SelectedItem != null;
        }


        private void Cmd_UnUse_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (__listUsed.SelectedItem is ExportNamesWizard.ExportProperty property)
            {
                _propertiesToExport.Remove(property);
                _availableProperties.Add(property);

                NotifyPropertyChanged("CanMoveToNextPage");
            }
        }

        private void Cmd_MoveUp_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // SelectedIndex > 0 stops the first item from being moved to index -1.
            e.CanExecute = __listUsed != null && __listUsed.SelectedItem != null && __listUsed.SelectedIndex > 0;
        }


        private void Cmd_MoveUp_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (__listUsed.SelectedItem is ExportNamesWizard.ExportProperty property)
            {
                // The index is looked up in the collection. For used items A, B, C with C
                // selected, oldIndex is 2 and Move(2, 1) gives A, C, B.
                int oldIndex = _propertiesToExport.IndexOf(property);
                int newIndex = oldIndex - 1;

                _propertiesToExport.Move(oldIndex, newIndex);
            }
        }

        private void Cmd_MoveDown_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The last item cannot move down: with 3 used items, the selected index must be below
            // 2.
            e.CanExecute = __listUsed != null && __listUsed.SelectedItem != null && __listUsed.SelectedIndex < _propertiesToExport.Count - 1;
        }


        private void Cmd_MoveDown_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (__listUsed.SelectedItem is ExportNamesWizard.ExportProperty property)
            {
                int oldIndex = _propertiesToExport.IndexOf(property);
                int newIndex = oldIndex + 1;

                _propertiesToExport.Move(oldIndex, newIndex);
            }
        }


        /// <summary>
        /// Double-clicking does the same as Cmd_Use, and does nothing when no item is selected.
        /// </summary>
        private void OnAvailableMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (__listAvailable.SelectedItem is ExportNamesWizard.ExportProperty property)
            {
                _availableProperties.Remove(property);
                _propertiesToExport.Add(property);
                NotifyPropertyChanged("CanMoveToNextPage");
            }
        }

        private void OnUsedMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (__listUsed.SelectedItem is ExportNamesWizard.ExportProperty property)
            {
                _propertiesToExport.Remove(property);
                _availableProperties.Add(property);
                NotifyPropertyChanged("CanMoveToNextPage");
            }
        }
        #endregion

        #region PRIVATE REGION Fields

        /// <summary>
        /// Working copies of the context's lists; the context's PropertiesToExport changes only in
        /// OnNextPage.
        /// </summary>
        private ObservableCollection<ExportNamesWizard.ExportProperty> _propertiesToExport = new ObservableCollection<ExportNamesWizard.ExportProperty>();
        private ObservableCollection<ExportNamesWizard.ExportProperty> _availableProperties = new ObservableCollection<ExportNamesWizard.ExportProperty>();

        #endregion
    }
}
