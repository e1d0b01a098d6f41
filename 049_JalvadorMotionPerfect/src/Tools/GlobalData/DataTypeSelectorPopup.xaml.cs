using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;

namespace Jalvador.MotionPerfect.Tools.GlobalData
{
    /// <summary>
    /// Edit popup that picks the data type of a variable or member from the offered types; the
    /// chosen type (a STRING with its length as "STRING[n]") goes to the handler with the caller's
    /// parameter.
    /// </summary>
    public partial class DataTypeSelectorPopup : EditorPopup
    {
        private Action<string, object> _editCompleteHandler;
        private object _parameter;

        public override string HelpKeyword
        {
            get
            {
                return "MotionPerfect";
            }
        }

        public override System.Windows.IInputElement FocusTarget
        {
            get
            {
                return __typeBox;
            }
        }

        public DataTypeSelectorPopup(string currentType, IEnumerable<IDataTypeSelectableItem> types, Action<string, object> editCompleteHandler, object parameter = null)
        {
            _editCompleteHandler = editCompleteHandler;
            _parameter = parameter;

            SetDefaultLockedState(false, true);
            StaysOpen = true;

            InitializeComponent();
            __list.ItemsSource = types;
            __list.SelectedItem = types?.FirstOrDefault(t => string.Equals(t.Name, currentType, StringComparison.OrdinalIgnoreCase));
            __typeBox.Text = currentType;
            IsModified = true;
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (__list.SelectedItem is IDataTypeSelectableItem item)
            {
                __typeBox.Text = item.Name;
            }
        }

        private void OnListDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ApplyAndClose();
        }

        protected override void OnEnterPressed(KeyEventArgs e)
        {
            e.Handled = true;
            ApplyAndClose();
        }

        /// <summary>
        /// An empty type keeps the popup open; otherwise the handler gets the type and the popup
        /// closes.
        /// </summary>
        public override void ApplyAndClose()
        {
            string type = __typeBox.Text?.Trim();
            if (string.IsNullOrEmpty(type))
            {
                return;
            }
            _editCompleteHandler?.Invoke(type, _parameter);
            ForceClose(false);
        }
    }
}
