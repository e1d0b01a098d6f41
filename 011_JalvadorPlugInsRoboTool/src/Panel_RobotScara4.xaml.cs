/*
 * Edits the RoboDefModifier held in the DataContext. When a context arrives, the first axis is
 * selected, and each axis combo box takes its items from that axis's entry in AxesInUse.
 * Validation errors from bound controls are kept per control, and one message is published through
 * Error. The tab, axis and axis-panel selections can be saved to a UIMemo and restored later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RoboTool
{
    /// <summary>
    /// Interaction logic for Panel_RobotScara4.xaml
    /// </summary>
    partial class Panel_RobotScara4 : UserControl, IRobotPanel
    {
        public Panel_RobotScara4()
        {
            // The first axis is selected only when a non-null context arrives.
            DataContextChanged += (s, e) => { if (DataContext != null) __AxesList.SelectedIndex = 0; };
            InitializeComponent();
        }

        public RoboDefModifier Result { get { return this.GetDataContext<RoboDefModifier>(); } }

        public void OnAxisComboBox_Loaded(object sender, EventArgs e)
        {
            var myAxis = sender.GetDataContext<RobotScara4.MyAxis>();
            var result = Result;
            // While bindings are not yet resolved, the axis or the modifier may still be null, so
            // the handler re-queues itself at Input priority and retries.
            if (myAxis != null && result != null)
                ((ComboBox)sender).ItemsSource = result.AxesInUse[myAxis.Index];
            else
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new EventHandler(OnAxisComboBox_Loaded), sender, e);
        }

        static Type _myType = typeof(Panel_RobotScara4);

        public static readonly DependencyProperty ErrorProperty =
             DependencyProperty.Register("Error", typeof(string), _myType, new PropertyMetadata(String.Empty));

        public void OnAxisComboBox_DropDownOpened(object sender, EventArgs e)
        {
            var cb = sender as ComboBox;
            // Refreshing the default view on each opening makes the list re-read its source, so
            // changes made since it last opened are shown.
            var view = cb == null ? null : CollectionViewSource.GetDefaultView(cb.ItemsSource);
            if (view != null)
                view.Refresh();
        }
        
        public string Error
        {
            get { return (string)GetValue(ErrorProperty); }
            private set { SetValue(ErrorProperty, value); }
        }

        void OnValidationError(object sender, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added)
            {
                // On Added, only the first message seen for a control is stored.
                if (!_errors.ContainsKey(sender))
                    _errors[sender] = Validation.GetErrors(sender as DependencyObject).First().ErrorContent.ToString();
            }
            else
            {
                // On removal, the control's entry is dropped only when no errors remain; otherwise
                // it is replaced by the control's current first error.
                if (!Validation.GetHasError(sender as DependencyObject))
                    _errors.Remove(sender);
                else
                    _errors[sender] = Validation.GetErrors(sender as DependencyObject).First().ErrorContent.ToString();
            }

            if (Result != null)
            {
                // Error is set to null once all errors clear, and is updated only while a modifier
                // is bound.
                Error = _errors.Any() ? _errors.First().Value : null;
            }
        }

        public object StoreUIMemo()
        {
            return new UIMemo(this,
                new UIMemo.IndexSelector("__tab"),
                new UIMemo.IndexSelector("__AxesList"),
                new AxisParametersPanel.MultiSelectorMemo("__AxisPanel")
            );
        }

        public void RestoreUIMemo(object memo)
        {
            var m = memo as UIMemo;
            if (m != null)
            {
                m.Restore(this);
            }
        }

        Dictionary<object, string> _errors = new Dictionary<object, string>();
    }
}
