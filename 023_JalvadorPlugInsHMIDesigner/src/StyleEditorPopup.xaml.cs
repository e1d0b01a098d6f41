/*
 * Hosts a style editor control in a popup, where a StyleManager built from the page editor
 * supplies the target's styles and its DataChanged event marks the popup modified. Saving from the
 * control clears the modified flag and re-applies all styles outside undo collection. Enter or
 * ApplyAndClose applies the styles to their targets inside one undo group and then closes. If that
 * apply is cancelled, an error tooltip appears and the popup stays open. Through ILockable the
 * control can take a lock whose disposal restores the modified flag and unlocks the popup when
 * nothing changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.HMIComponents.Editor;
using Jalvador.SharedLibrary;
using System.Windows.Documents;
using static Jalvador.TGDLib.SearchPath;
using Jalvador.PlugIns.HMIDesigner.Properties;
using ContentHost = Jalvador.HMIComponents.Editor.ContentHost;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Interaction logic for StyleEditorPopup.xaml
    /// </summary>
    public partial class StyleEditorPopup : EditorPopup, ILockable
    {
        public override string HelpKeyword => "HMI/Styles";

        public override IInputElement FocusTarget => __styleControl;

        /// <summary>
        /// Held for the lifetime of one lock. It remembers the modified flag, sets it to true, then
        /// records whether anything marks the popup modified while it is held. Subscribing after
        /// setting the flag keeps the lock's own change from counting.
        /// </summary>
        class LockState : IDisposable
        {
            private bool _wasModifiedWhenLocked;

            private bool _wasModified;

            private StyleEditorPopup _popup;

            public LockState(StyleEditorPopup popup)
            {
                _wasModified = popup.IsModified;
                _popup = popup;
                _popup.IsModified = true;
                _popup.ModifiedChanged += OnPopupModifiedChanged;
            }

            private void OnPopupModifiedChanged(object sender, EventArgs e)
            {
                if (_popup.IsModified)
                {
                    _wasModifiedWhenLocked = true;
                }
            }

            public void Dispose()
            {
                _popup.ModifiedChanged -= OnPopupModifiedChanged;
                // The flag stays true if it was set before the lock or during it; otherwise it
                // drops to false and the popup is unlocked.
                _popup.IsModified = _wasModified || _wasModifiedWhenLocked;
                if (!_wasModified && !_wasModifiedWhenLocked)
                {
                    _popup.ForceUnlock();
                }
            }
        }

        private PageEditor _pageEditor;

        private StyleManagerControl.StyleManager _root;

        /// <summary>
        /// Copy of the sub-element sequence given at construction, or null; passed to the style
        /// control when the popup opens.
        /// </summary>
        private List<Node> _subElement;

        /// <summary>
        /// Created on the first error and reused afterwards, with only its content replaced.
        /// </summary>
        private IncompleteItemError _errorTooltipContent;

        internal StyleEditorPopup(PageEditor editor, Jalvador.HMIComponents.Editor.ContentHost target, IEnumerable<Node> subElement)
        {
            SetDefaultLockedState(false, true);
            _pageEditor = editor;
            _root = new StyleManagerControl.StyleManager(editor);
            _subElement = ((subElement != null) ? new List<Node>(subElement) : null);
            // Must run before __styleControl is touched.
            InitializeComponent();
            __styleControl.SetLockable(this);
            __styleControl.Styles = _root.GetOrCreate(target);
            __styleControl.RequestSave += OnStyleControlRequestSave;
            // Detached again in OnClosed.
            _root.DataChanged += OnStylesDataChanged;
        }

        /// <summary>
        /// Clears the modified flag before re-applying, so a data change raised during
        /// ReApplyAllStyles sets it again and prevents the unlock below. Undo collection is
        /// switched off around the re-apply and restored to its previous value.
        /// </summary>
        private void OnStyleControlRequestSave(object sender, EventArgs e)
        {
            IsModified = false;
            bool isCollectingUndo = _pageEditor.EditorControl.IsCollectingUndo;
            _pageEditor.EditorControl.IsCollectingUndo = false;
            _pageEditor.EditorControl.ReApplyAllStyles();
            _pageEditor.EditorControl.IsCollectingUndo = isCollectingUndo;
            if (!IsModified)
            {
                ForceUnlock();
            }
        }

        private void OnStylesDataChanged(StyleManagerControl.StyleManager.StyleChangeAction action, StyleManagerControl.StyleItem item)
        {
            IsModified = true;
        }

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            __styleControl.OpenSubEditor(_subElement);
        }

        protected override void OnClosed(EventArgs e)
        {
            _root.DataChanged -= OnStylesDataChanged;
            base.OnClosed(e);
        }

        private void OnContentSizeChanged(object sender, SizeChangedEventArgs a)
        {
            FrameworkElement element = sender as FrameworkElement;
            // Raises the content's minimum size to the new size whenever it exceeds the popup's
            // minimum, so the content does not shrink back after growing.
            if (a.NewSize.Height > base.MinHeight)
            {
                element.MinHeight = a.NewSize.Height;
            }
            if (a.NewSize.Width > base.MinWidth)
            {
                element.MinWidth = a.NewSize.Width;
            }
        }

        protected override void OnEnterPressed(KeyEventArgs e)
        {
            // Moving focus off a TextBox lets a binding that updates on lost focus push its
            // pending text before the styles are applied.
            if (Keyboard.FocusedElement is TextBox textBox)
            {
                textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
            _isClosedByKey = true;
            ApplyAndClose();
            e.Handled = true;
        }

        private void ShowErrorTooltip(string message)
        {
            if (_errorTooltipContent == null)
            {
                _errorTooltipContent = new IncompleteItemError(message);
            }
            _errorTooltipContent.Content = message;
            __content.Header.ShowErrorToolTip(_errorTooltipContent);
        }

        public override void ApplyAndClose()
        {
            try
            {
                // The apply and the re-apply share one undo group, and the finally block also
                // closes that group on the cancelled path.
                _pageEditor.EditorControl.OpenUndoGroup(Localizable.StrChangeStyles);
                StyleManagerControl.StyleManager.CancelEventArgsWithMessage cancelEventArgsWithMessage = new StyleManagerControl.StyleManager.CancelEventArgsWithMessage();
                _root.ApplyToTargets(cancelEventArgsWithMessage);
                if (cancelEventArgsWithMessage.Cancel)
                {
                    ShowErrorTooltip(cancelEventArgsWithMessage.Message);
                    return;
                }
                _pageEditor.EditorControl.ReApplyAllStyles();
            }
            finally
            {
                _pageEditor.EditorControl.CloseUndoGroup();
            }
            // Reached only when the apply was not cancelled.
            ForceClose(false);
        }

        /// <summary>
        /// Empty body, so no base preview-key handling runs for this popup.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
        }

        private event EventHandler ModifiedChanged;

        public override bool IsModified
        {
            get => base.IsModified;
            // Raises ModifiedChanged on every set, even when the value is unchanged, which
            // LockState uses to detect changes during a lock.
            set
            {
                base.IsModified = value;
                if (this.ModifiedChanged != null)
                {
                    this.ModifiedChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Each call creates a separate LockState, and disposing it ends that lock.
        /// </summary>
        IDisposable ILockable.Lock()
        {
            return new LockState(this);
        }
    }
}
