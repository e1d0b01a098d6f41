/*
 * Shows a dialog that lists PDO mapping templates and lets the user pick one, with quick-find
 * filtering by name. The window uses the template sequence passed to its constructor as its data
 * context, and the chosen template ends up in SelectedPDO, which raises a change notification.
 * QuickFind stores an upper-cased search string and re-attaches FilterProc to the list's items
 * view. FilterProc then hides every template whose name does not contain that string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Jalvador.EtherCATLib.Models;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.PlugIns.ModuleEtherCAT.ESI.Views
{
    /// <summary>
    /// Interaction logic for ChooseJalvadorPDOWindow.xaml
    /// </summary>
    public partial class ChooseJalvadorPDOWindow : TWindow, IQuickFindTarget, INotifyPropertyChanged, IHelp
    {
        public string HelpKeyword => "MotionPerfect/Intelligent_Drives_EtherCAT";

        private PDOMappingTemplate _selectedPDO;
        public PDOMappingTemplate SelectedPDO
        {
            get { return _selectedPDO; }
            set 
            { 
                // The check is by reference, so a different template object with equal content
                // still counts as a change and raises the notification.
                if (!ReferenceEquals(_selectedPDO, value))
                {
                    _selectedPDO = value;
                    NotifyPropertyChanged("SelectedPDO");
                }
            }
        }

        public ChooseJalvadorPDOWindow(IEnumerable<PDOMappingTemplate> pdos)
        {
            // The data context is assigned before InitializeComponent, so the markup's bindings
            // see the templates as soon as they are created.
            DataContext = pdos;
            InitializeComponent();
        }

        #region Events.

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion Events.

        private void OnSelectClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and returns true to the
            // caller, which then reads SelectedPDO.
            DialogResult = true;
        }

        private string _currentFilter;
        public void QuickFind(IFindReplaceTextParams p)
        {
            // A null parameter clears the filter. FilterProc treats an empty or whitespace string
            // as "show everything".
            _currentFilter = p == null ? string.Empty : p.SearchString.ToUpperInvariant();
            var view = __pdos.Items;
            if (view != null)
            {
                // Clearing the filter first makes the view re-run it, even though the same
                // delegate is assigned again.
                view.Filter = null;
                view.Filter = FilterProc;
            }
        }

        private bool FilterProc(object p)
        {
            if (string.IsNullOrWhiteSpace(_currentFilter))
                return true;
            if (!(p is PDOMappingTemplate))
                return false;
            // Both sides are upper-cased, so the match ignores case. For example, the search "tx"
            // becomes "TX" and matches a template named "TxPDO".
            return (p as PDOMappingTemplate).Name.ToUpper().Contains(_currentFilter);
        }
    }
}
