/*
 * A panel for an unknown robot type that works on a RoboDefModifier data context. Each axis combo
 * box is filled from the modifier's AxesInUse entry for that axis. Validation errors are tracked
 * per element, and the first message is shown through the Error dependency property. The selected
 * tab, axis list index and axis panel selection can be saved to a UIMemo and restored from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RoboTool
{
    internal partial class Panel_RobotUnknown : UserControl, IRobotPanel
    {
        private static Type _myType = typeof(Panel_RobotUnknown);

        public static readonly DependencyProperty ErrorProperty =
            DependencyProperty.Register("Error", typeof(string), _myType, new PropertyMetadata(string.Empty));

        /// <summary>
        /// Maps each element that reports a validation error to the message recorded for it.
        /// </summary>
        private Dictionary<object, string> _errors;

        public Panel_RobotUnknown()
        {
            _errors = new Dictionary<object, string>();
            DataContextChanged += (s, e) =>
            {
                if (DataContext != null)
                {
                    // Selects the first axis whenever a new non-null context arrives.
                    __AxesList.SelectedIndex = 0;
                }
            };
            InitializeComponent();
        }

        public RoboDefModifier Result
        {
            get { return UIExtensions.GetDataContext<RoboDefModifier>(this); }
        }

        /// <summary>
        /// Until both the axis context and the modifier are available, the handler queues itself
        /// again on the dispatcher at Input priority and keeps retrying.
        /// </summary>
        public void OnAxisComboBox_Loaded(object sender, EventArgs e)
        {
            RoboData.RobotDef.AxisBase axis = UIExtensions.GetDataContext<RoboData.RobotDef.AxisBase>(sender);
            RoboDefModifier modifier = Result;
            if (axis != null && modifier != null)
            {
                ((ComboBox)sender).ItemsSource = (IEnumerable)modifier.AxesInUse[axis.Index];
                return;
            }
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new EventHandler(OnAxisComboBox_Loaded), sender, e);
        }

        public void OnAxisComboBox_DropDownOpened(object sender, EventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            // Refreshing the default view makes the combo box read its AxesInUse list again each
            // time the drop-down opens.
            ICollectionView view = comboBox == null ? null : CollectionViewSource.GetDefaultView(comboBox.ItemsSource);
            if (view != null)
            {
                view.Refresh();
            }
        }

        public string Error
        {
            get { return (string)GetValue(ErrorProperty); }
            private set { SetValue(ErrorProperty, value); }
        }

        private void OnValidationError(object sender, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added)
            {
                // For an Added event, an element that already has an entry keeps its earlier
                // message.
                if (!_errors.ContainsKey(sender))
                {
                    IEnumerable<ValidationError> errors = Validation.GetErrors(sender as DependencyObject);
                    _errors[sender] = errors.First().ErrorContent.ToString();
                }
            }
            else if (!Validation.GetHasError(sender as DependencyObject))
            {
                // The entry is dropped only once the element has no errors left.
                _errors.Remove(sender);
            }
            else
            {
                // Other errors remain, so the entry is replaced with the element's current first
                // message.
                IEnumerable<ValidationError> errors = Validation.GetErrors(sender as DependencyObject);
                _errors[sender] = errors.First().ErrorContent.ToString();
            }

            if (Result != null)
            {
                // Error changes only while a RoboDefModifier context exists; it shows the first
                // message in dictionary order, or null when there are no errors.
                Error = _errors.Any() ? _errors.First().Value : null;
            }
        }

        public object StoreUIMemo()
        {
            // Saves the selected index of __tab and __AxesList and the selection state of
            // __AxisPanel.
            return new UIMemo(this, new UIMemo.ElementMemo[]
            {
                new UIMemo.IndexSelector("__tab"),
                new UIMemo.IndexSelector("__AxesList"),
                new AxisParametersPanel.MultiSelectorMemo("__AxisPanel")
            });
        }

        public void RestoreUIMemo(object memo)
        {
            UIMemo uiMemo = memo as UIMemo;
            // Objects that are not a UIMemo are ignored.
            if (uiMemo != null)
            {
                uiMemo.Restore(this);
            }
        }
    }
}
