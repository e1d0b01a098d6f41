/*
 * Popup editor for choosing a content alignment. The hosted editor displays its choices through
 * the supplied converter. The chosen value is passed to a caller-supplied delegate, which decides
 * whether the popup may close. Closing is posted to the dispatcher at input priority instead of
 * happening at once. When CloseOnClick is set (true by default), the selection handler applies the
 * value and closes.
 */
using System;
using System.Windows;
using System.Windows.Input;

using Pelrorix.Windows.Controls;

namespace Jalvador.SharedLibrary.PropertyGrid.ContentAlignmentEditor
{
    public partial class AlignmentEditorPopup : EditorPopup
    {
        public delegate bool ApplyValueDelegate(AlignmentEditorPopup popup, object value);
        private ApplyValueDelegate _applyValueDelegate;

        public override IInputElement FocusTarget
        {
            get
            {
                return __Editor;
            }
        }

        public bool CloseOnClick
        {
            get
            {
                return (bool)GetValue(CloseOnClickProperty);
            }
            set
            {
                SetValue(CloseOnClickProperty, value);
            }
        }

        public void SetValue(object value)
        {
            // The editor holds its selected value as a string, so the value is converted with
            // ToString and null stays null.
            this.__Editor.SelectedValue = value != null ? value.ToString() : null;
        }

        public AlignmentEditorPopup(string title, Alignment2ObjectConverter valueMap, ApplyValueDelegate applyValueDelegate)
        {
            _applyValueDelegate = applyValueDelegate ?? throw new ArgumentNullException("applyValueDelegate");

            StaysOpen = false;
            this.Focusable = true;
            SetDefaultLockedState(false, true);
            Title = title;

            InitializeComponent();
            // The converter can only be assigned once InitializeComponent has created the editor,
            // so a null map throws ArgumentNullException only after the popup has been built.
            this.__Editor.ValueToContentConverter = valueMap
                ?? throw new ArgumentNullException("valueMap");
        }

        protected override void OnEnterPressed(System.Windows.Input.KeyEventArgs e)
        {
            // Enter is marked handled and does not apply the value.
            e.Handled = true;
        }

        public override void ApplyAndClose()
        {
            // The popup stays open when the delegate returns false, which lets the delegate reject
            // a value.
            if (IsOpen && _applyValueDelegate(this, __Editor.SelectedValue))
            {
                DefferedClose(false);
            }
        }

        protected override void OnIsKeyboardFocusWithinChanged(System.Windows.DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);

            // When keyboard focus leaves the editor, an open, unlocked popup closes without
            // applying the value.
            if (FocusTarget.IsKeyboardFocusWithin == false && IsOpen && Locked == false)
            {
                DefferedClose(false);
            }
        }

        private void DefferedClose(bool byKey)
        {
            //Cannot close because the UI interaction started by clicking the editor button.
            //This click looses the focus of the popup, so the popup must close.
            //A dispatcher is needed to close after the control is clicked.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                ForceClose(byKey);
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        private void OnUserSelectionChanged(object sender, EventArgs e)
        {
            if (CloseOnClick)
            {
                ApplyAndClose();
            }
        }

        #region Dependency Properties

        public static readonly DependencyProperty CloseOnClickProperty =
            DependencyProperty.Register("CloseOnClick", typeof(bool), typeof(AlignmentEditorPopup),
            new PropertyMetadata(BaseLib.BoxedBool.True));
        #endregion
    }
}
