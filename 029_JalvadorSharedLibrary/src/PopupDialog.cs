/*
 * Makes a borderless window, sized to its content and kept out of the taskbar, act like a popup.
 * It closes on losing activation, on a mouse press outside its bounds, or on Escape/Cancel, and
 * each of these goes through ForceClose, which sets DialogResult to true. RunChildOf shows a child
 * dialog modally just below a target element. While the child runs, PopupDialogChainElement stops
 * the parent from closing on deactivation. When the dialog closes, keyboard focus goes back into
 * the logical parent popup. Subclasses supply FocusTarget, OnEnterPressed and ApplyAndClose.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Effects;
using Jalvador.Themes;
using System.Windows.Interop;


namespace Jalvador.SharedLibrary
{
    public class PopupDialog : TWindow, IPopupEditor, IPopup, System.ComponentModel.INotifyPropertyChanged, IHelp
    {
        protected System.Windows.Controls.Primitives.Popup _logicalParent;
        protected bool _isClosedByKey;
        private bool _isClosing;
        private bool _locked;
        private bool _isModified;
        ErrorTooltip _errorTooltip;

        public string HelpKeyword => "MotionPerfect";



        public static bool? RunChildOf(PopupDialog childToRun, PopupDialog parent, UIElement placementTarget)
        {
            // With no parent dialog, the owner falls back to the window that hosts
            // placementTarget.
            childToRun.Owner = parent != null ? parent : Window.GetWindow(placementTarget);
            // The target's bottom-left corner in its own coordinates is converted to screen
            // coordinates, so the child opens directly under it; for a target 20 units high, the
            // local point is (0, 20).
            var p = new Point(0, placementTarget.RenderSize.Height);
            p = placementTarget.PointToScreen(p);
            childToRun.Left = p.X;
            childToRun.Top = p.Y;
            // Disposing after ShowDialog returns restores the parent's close-on-deactivate flag,
            // even if ShowDialog throws.
            using (new PopupDialogChainElement(childToRun, parent))
            {
                return childToRun.ShowDialog();
            }
        }

        // Do not close upon deactivate of the LogicalParent of parent is told to stay open
        class PopupDialogChainElement : IDisposable
        {
            /// <summary>
            /// Holds the parent's flag value from before the child ran, so Dispose restores it
            /// rather than forcing true; this keeps nested chains correct.
            /// </summary>
            bool _previousCloseOnDeactivated;
            PopupDialog _parent;
            PopupDialog _popup;

            public PopupDialogChainElement(PopupDialog popup, PopupDialog parent)
            {
                _parent = parent;
                _popup = popup;
                if (_parent != null)
                {
                    _previousCloseOnDeactivated = _parent._closeOnDeactivated;
                    // Activating the modal child deactivates the parent, so without this the
                    // parent would close as soon as the child appears.
                    _parent._closeOnDeactivated = false;
                }
            }

            public void Dispose()
            {
                if (_parent != null)
                {
                    _parent._closeOnDeactivated = _previousCloseOnDeactivated;
                }
            }
        }

        /// <summary>
        /// Cleared only while a child started by RunChildOf is running; see
        /// PopupDialogChainElement.
        /// </summary>
        private bool _closeOnDeactivated = true;
        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);

            // The _isClosing check keeps a deactivation that happens during closing from calling
            // ForceClose a second time.
            if (_closeOnDeactivated && !_isClosing)
            {
                ForceClose(false);
            }
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);

            var relativeMousePosition = e.GetPosition(this);

            // A press counts as outside when the position relative to this window is negative or
            // beyond RenderSize; it closes the dialog without marking it as closed by key.
            if (relativeMousePosition.X < 0 || relativeMousePosition.Y < 0
                || relativeMousePosition.X > this.RenderSize.Width || relativeMousePosition.Y > this.RenderSize.Height)
            {
                ForceClose(false);
            }
        }

        public virtual IDisposable CreateLockState()
        {
            throw new NotImplementedException();
        }

        public void Move(double horizontalChange, double verticalChange, bool relative)
        {
            // Relative mode adds offsets to the current position, so Left 100 with a change of 10
            // gives 110; absolute mode sets the screen position directly.
            if (relative)
            {
                Left += horizontalChange;
                Top += verticalChange;
            }
            else
            {
                Left = horizontalChange;
                Top = verticalChange;
            }
        }

        public bool ClosedByKey => _isClosedByKey;

        public Popup LogicalParent => _logicalParent;

        public bool Locked
        {
            get { return _locked; }
            set { _locked = value; }
        }

        /// <summary>
        /// Records whether a key caused the close, which is read back through ClosedByKey. It marks
        /// the dialog as closing so OnDeactivated does not re-enter. The dialog result is true for
        /// every close path.
        /// </summary>
        public virtual void ForceClose(bool byKey)
        {
            _isClosedByKey = byKey;
            _isClosing = true;
            DialogResult = true;
        }

        public virtual bool IsModified
        {
            get { return _isModified; }
            set { _isModified = value; }
        }

        public virtual IInputElement FocusTarget
        {
            get
            {
                throw new NotImplementedException("OnEnterPressed");
            }
        }

        public PopupDialog()
        {
            // Manual placement lets RunChildOf's Left/Top take effect. The window is its own focus
            // scope, so focus inside it is tracked apart from the owner.
            WindowStartupLocation = WindowStartupLocation.Manual;
            WindowStyle = WindowStyle.None;
            ShowInTaskbar = false;

            SizeToContent = SizeToContent.WidthAndHeight;
            SnapsToDevicePixels = true;
            FocusManager.SetIsFocusScope(this, true);

            Closed += OnPopupDialog_Closed;
        }

        private void OnPopupDialog_Closed(object sender, EventArgs e)
        {
            // The field is cleared before focus is restored, so the dialog keeps no reference to
            // the popup once it has closed.
            Popup logicalParent = _logicalParent;
            _logicalParent = null;
            if (logicalParent != null)
            {
                IInputElement defaultFocus = logicalParent;
                {
                    // If the parent popup provides a default focus target, that target becomes the
                    // fallback instead of the popup itself.
                    IDefaultFocusProvider fs = defaultFocus as IDefaultFocusProvider;
                    if (fs != null)
                    {
                        defaultFocus = fs.FocusTarget;
                    }
                }
                FocusManager.GetFocusScope(logicalParent);
                // The element last focused inside the parent popup wins over the default target.
                IInputElement focus = FocusManager.GetFocusedElement(logicalParent);
                focus = focus ?? defaultFocus;
                if (focus != null)
                {
                    Keyboard.Focus(focus);
                }
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape || e.Key == Key.Cancel)
            {
                // Marking the key as handled stops base and later handlers from also processing
                // Escape.
                ForceClose(true);
                e.Handled = true;
            }
            else if (e.Key == Key.Return || e.Key == Key.Return)
            {
                OnEnterPressed(e);
                // OnEnterPressed can set Handled to stop base processing; otherwise Enter falls
                // through to the base handler.
                if (e.Handled)
                {
                    return;
                }
            }
            base.OnPreviewKeyDown(e);
        }

        protected virtual void OnEnterPressed(KeyEventArgs e)
        {
            throw new NotImplementedException("OnEnterPressed");
        }

        public virtual void ApplyAndClose()
        {
            throw new NotImplementedException("ApplyAndClose");
        }

        /// <summary>
        /// One ErrorTooltip is created on first use and reused afterwards; by default it is placed
        /// below placementTarget.
        /// </summary>
        public void ShowErrorTooltipFor(UIElement placementTarget, object errorTooltipContent, PlacementMode placementMode = PlacementMode.Bottom)
        {
            // Reuse tooltip for visual consistency
            if (_errorTooltip == null)
            {
                _errorTooltip = new ErrorTooltip();
            }

            _errorTooltip.Show(placementTarget, errorTooltipContent, true, false, 0, placementMode);
        }

        public void HideErrorTooltip()
        {
            // Does nothing if no tooltip was ever shown.
            if (_errorTooltip != null)
            {
                _errorTooltip.Hide();
            }
        }

        /// <summary>
        /// Returns false when there is no FocusTarget. In deferred mode it queues the focus attempt
        /// on the dispatcher and returns true right away, without knowing whether focus will
        /// succeed.
        /// </summary>
        public virtual bool GrabFocus(bool deferred)
        {
            if (FocusTarget != null)
            {
                if (deferred)
                {
                    this.Dispatcher.BeginInvoke((Action)(() => GrabFocus())); // Grab focus only after we are actually shown.
                    return true;
                }
                else
                {
                    return GrabFocus();
                }
            }
            else
            {
                return false;
            }
        }

        private bool GrabFocus()
        {
            if (FocusTarget == null)
            {
                return false;
            }
            // A non-focusable target passes focus to the next element in traversal order from it;
            // the result is false if the target is not a UIElement.
            if (!FocusTarget.Focusable)
            {
                UIElement uiElement = FocusTarget as UIElement;
                return uiElement != null && uiElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
            return FocusTarget.Focus();
        }

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// Forwards IPopup.Closed to Window.Closed, so handlers attached through the interface run
        /// when the window closes.
        /// </summary>
        event EventHandler IPopup.Closed
        {
            add
            {
                base.Closed += value;
            }

            remove
            {
                base.Closed -= value;
            }
        }
    }
}
