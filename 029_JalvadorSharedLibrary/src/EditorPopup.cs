/*
 * Provides a base Popup for editors that can be locked open, nest inside other popups and hand
 * focus back when they close. IsOpen is coerced for this type so that an attempt to close is
 * refused while the popup is Locked, or while it is modified with lock-on-modify enabled.
 * ForceClose clears both conditions first, which makes it the way to close from code. On opening,
 * the popup registers with PopupActivationService, looks up an enclosing Popup from its
 * PlacementTarget, subscribes to that parent's Closed and GotFocus events and locks the parent
 * chain through PopupLockService. OnClosedCore reverses these steps and restores keyboard focus
 * inside the parent.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Jalvador.SharedLibrary.Themes;
namespace Jalvador.SharedLibrary
{
    public partial class EditorPopup : Popup, IPopupEditor, IPopup, System.ComponentModel.INotifyPropertyChanged, IDefaultFocusProvider, IHelp
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", typeof(string), typeof(EditorPopup));

        public virtual string HelpKeyword
        {
            get { return "MotionPerfect"; }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public EditorPopup()
        {
            // Making the popup its own focus scope lets the element focused inside it be tracked
            // separately from the window behind it.
            FocusManager.SetIsFocusScope(this, true);
            // keep alive while focus is held within the EditorPopup
            StaysOpen = true;

            InputBindings.Add(new InputBinding(StaticCommands.Cmd_ShowPopUpHelp, new KeyGesture(Key.F1)));
        }

        ~EditorPopup()
        {
        }


        protected bool _isClosedByKey;
        /// <summary>
        /// True only after the popup has closed and the most recent ForceClose call passed byKey as
        /// true. It turns false again once the popup reopens, because IsOpen is checked.
        /// </summary>
        public bool ClosedByKey { get { return !IsOpen && _isClosedByKey; } }

        protected Popup _logicalParent;
        public virtual Popup LogicalParent { get { return _logicalParent; } }

        /// <summary>
        /// Shift the popup by relative coordinates, or place it at absolute ones
        /// </summary>
        public void Move(double horizontalChange, double verticalChange, bool relative)
        {
            if (relative)
            {
                HorizontalOffset += horizontalChange;
                VerticalOffset += verticalChange;
            }
            else
            {
                HorizontalOffset = horizontalChange;
                VerticalOffset = verticalChange;
            }
        }

        /// <summary>
        /// Try to set keyboard focus to the specified FocusTarget
        /// </summary>
        /// <returns>success</returns>
        public virtual bool GrabFocus(bool deferred)
        {
            // In deferred mode the focus attempt is queued at Input priority and true is returned
            // at once, before it is known whether focus succeeded. A null FocusTarget returns
            // false in either mode.
            if (FocusTarget == null) return false;
            if (deferred)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => { GrabFocus(); }));
                return true;
            }

            return GrabFocus();

        }

        private bool GrabFocus()
        {
            if (FocusTarget == null) return false;
            // A non-focusable target, such as a container, passes focus to the next focusable
            // element after it. If the target is not a UIElement, false is returned.
            if (!FocusTarget.Focusable)
            {
                var target = FocusTarget as UIElement;
                if (target != null)
                {
                    return target.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
                return false;
            }
            var result = FocusTarget.Focus();
            var keyFocus = Keyboard.Focus(FocusTarget);
            // Succeeds only when logical focus was taken and keyboard focus actually ended on the
            // target.
            return result && keyFocus == FocusTarget;
        }

        private bool _isLocked;

        bool _lockWhenModified;
        bool _defaultLockedState;

        /// <summary>
        /// Default the new editpopup into a locked/unlocked state
        /// editpopup can still change its state via Locked property
        /// </summary>
        protected bool SetDefaultLockedState(bool defaultState, bool lockWhenModified = true)
        {
            // Returns the previous lock-on-modify setting so a caller can restore it later. The
            // default state is written both to the current lock and to the remembered default.
            var priorLockWhenModified = _lockWhenModified;
            _lockWhenModified = lockWhenModified;
            _defaultLockedState = _isLocked = defaultState;
            return priorLockWhenModified;
        }

        public bool Locked
        {
            get { return _isLocked; }
            set
            {
                // StaysOpen follows Locked, so an unlocked popup goes back to closing on outside
                // clicks. Locking while open locks the parent chain at once, while a popup locked
                // before opening gets its chain locked in OnOpened. Setting false does not release
                // the parent chain; ForceUnlock and ForceClose do that.
                StaysOpen = _isLocked = value;
                if (_isLocked && IsOpen)
                {
                    LockCore();
                }
            }
        }

        bool _isModified;
        public virtual bool IsModified
        {
            get { return _isModified; }
            set
            {
                // The comparison and the update run inside the action so they happen on the
                // dispatcher thread. When called from another thread, the setter returns before
                // the value is applied.
                var action = new Action(delegate
                {
                    if (_isModified != value)
                    {
                        _isModified = value;
                        NotifyPropertyChanged("IsModified");
                        // Becoming modified locks the popup only when it did not start locked and
                        // lock-on-modify is enabled; clearing IsModified does not unlock it.
                        if (!_defaultLockedState && _lockWhenModified && IsModified) Locked = true;
                    }
                });

                if (System.Threading.Thread.CurrentThread != Dispatcher.Thread)
                {
                    Dispatcher.BeginInvoke(action);
                    return;
                }
                action();
            }
        }

        ErrorTooltip _errorTooltip;
        ErrorTooltip _warningTooltip;

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Once a handler marks the key as handled, the base Popup does not see it; an
            // unhandled Escape or Enter continues to the base handling.
            if (e.Key == Key.Escape || e.Key == Key.Cancel)
            {
                OnEscapeOrCancelPressed(e);
                if (e.Handled) return;
            }
            else if (e.Key == Key.Return || e.Key == Key.Enter)
            {
                OnEnterPressed(e);
                if (e.Handled) return;
            }
            base.OnPreviewKeyDown(e);
        }

        protected virtual void OnEscapeOrCancelPressed(KeyEventArgs e)
        {
            // With SuspendEnterEscapeOrCancel set, Escape is left unhandled and the popup stays
            // open.
            if (SuspendEnterEscapeOrCancel) return;
            ForceClose(true);
            e.Handled = true;
        }

        public bool SuspendEnterEscapeOrCancel { get; set; }

        public void ShowErrorTooltipFor(UIElement placementTarget, object errorTooltipContent, PlacementMode placementMode = PlacementMode.Bottom)
        {
            // The tooltip is created on first use and reused afterwards; hiding before any show
            // does nothing.
            if (_errorTooltip == null)
            {
                _errorTooltip = new ErrorTooltip();
            }
            _errorTooltip.Show(placementTarget, errorTooltipContent, true, false, 0, placementMode);
        }

        public void HideErrorTooltip()
        {
            if (_errorTooltip != null)
            {
                _errorTooltip.Hide();
            }
        }
        public void ShowWarningTooltipFor(UIElement placementTarget, object warningTooltipContent, PlacementMode placementMode = PlacementMode.Bottom)
        {
            if (_warningTooltip == null)
            {
                _warningTooltip = new ErrorTooltip(IconSet.Warning_24);
            }
            _warningTooltip.Show(placementTarget, warningTooltipContent, true, false, 0, placementMode);
        }

        public void HideWarningTooltip()
        {
            if (_warningTooltip != null)
            {
                _warningTooltip.Hide();
            }
        }

        /// <summary>
        /// Token returned by LockParentChain. It is kept until UnlockCore hands it back and clears
        /// it, so a second unlock does nothing.
        /// </summary>
        System.IDisposable _lockState;

        private void LockCore()
        {
            if (Locked)
            {
                _lockState = PopupLockService.LockParentChain(this);
            }
        }

        protected void ForceUnlock()
        {
            // Clears the flag and also releases the parent chain lock; setting Locked alone would
            // leave the chain locked.
            Locked = false;
            UnlockCore();
        }

        private void UnlockCore()
        {
            if (_lockState != null)
            {
                PopupLockService.UnlockParentChain(this, _lockState);
                _lockState = null;
            }
        }


        public virtual System.IDisposable CreateLockState()
        {
            // A popup nested in another popup gets a child lock state; one without a logical
            // parent gets a root lock state.
            if (_logicalParent != null)
            {
                return PopupLockService.CreateLockStateForPopup(this);
            }
            return PopupLockService.CreateRootLockStateForPopup(this, true);
        }

        protected override void OnOpened(EventArgs e)
        {
            PopupActivationService.RegisterPopup(this);
            // The enclosing popup is found by walking up from PlacementTarget. If there is none,
            // the popup acts as a root and no parent events are hooked.
            _logicalParent = PlacementTarget.TryFindParent<Popup>();
            if (_logicalParent != null)
            {
                _logicalParent.Closed += OnParentClosed;
                _logicalParent.GotFocus += OnParentGotFocus;
            }
            LockCore();
            base.OnOpened(e);
            // A derived editor that opens a sub-editor returns true from OpenSubEditor and no
            // focus grab is made; otherwise a deferred grab toward FocusTarget is queued.
            if (!OpenSubEditor()) GrabFocus(true);
        }

        /// <summary>
        /// Close the editor popup when its parent popup gets focus
        /// </summary>
        private void OnParentGotFocus(object sender, RoutedEventArgs e)
        {
            // This assignment still goes through the IsOpen coercion, so a locked or modified
            // popup stays open when its parent gets focus.
            if (IsOpen) IsOpen = false;
        }

        public virtual bool OpenSubEditor() { return false; }

        private void OnParentClosed(object sender, EventArgs e)
        {
            // ForceClose clears the lock and modified state so the close cannot be refused.
            // OnClosedCore is then called directly, so the parent's handlers are removed even if
            // the popup was already closed.
            ForceClose(false);
            OnClosedCore();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            OnClosedCore();
        }

        private void OnClosedCore()
        {
            PopupActivationService.UnregisterPopup(this);
            var parent = _logicalParent;
            // The parent reference is cleared before anything else, so a second call skips the
            // unsubscribe and the focus restore.
            _logicalParent = null;
            UnlockCore();
            if (parent != null)
            {
                parent.Closed -= OnParentClosed;
                parent.GotFocus -= OnParentGotFocus;
                IInputElement fallback = parent;
                var defaultFocusProvider = fallback as IDefaultFocusProvider;
                if (defaultFocusProvider != null)
                {
                    fallback = defaultFocusProvider.FocusTarget;
                }
                var scope = FocusManager.GetFocusScope(parent);
                // Focus goes to the element last focused within the parent's scope. If there is
                // none, it goes to the parent's own FocusTarget when the parent provides one, or
                // else to the parent popup itself.
                var currentFocus = FocusManager.GetFocusedElement(parent);
                currentFocus = currentFocus ?? fallback;
                if (currentFocus != null) Keyboard.Focus(currentFocus);
            }
        }


        public virtual void ForceClose(bool byKey)
        {
            if (IsOpen)
            {
                // The modified and locked states are cleared before IsOpen is set to false,
                // because the IsOpen coercion would otherwise keep the popup open.
                IsModified = false;
                if (Locked) UnlockCore();
                Locked = false;
                _isClosedByKey = byKey;
                IsOpen = false;
                // If the popup is still open after the assignment, the close-by-key flag is reset.
                if (IsOpen & byKey) _isClosedByKey = false;
            }
        }

        /// <summary>
        /// Explicit interface event that forwards subscriptions to the Popup's own Closed event.
        /// </summary>
        event EventHandler IPopup.Closed
        {
            add { Closed += value; }
            remove { Closed -= value; }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            var local = PropertyChanged;
            if (local != null)
            {
                local(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        static EditorPopup()
        {
                     fixStaysOpen();

        }

        static void fixStaysOpen()
        {

            // Overrides the IsOpen metadata for this type only, keeping the default of false and
            // adding coerceIsOpen.
            IsOpenProperty.OverrideMetadata(typeof(EditorPopup),
                          new FrameworkPropertyMetadata(false, null, new CoerceValueCallback(coerceIsOpen)));
        }
            static object coerceIsOpen(DependencyObject d, object basevalue)
        {
            if (d is EditorPopup l)
            {
           
                // Only the open-to-closed change is intercepted; opening is never blocked.
                // Returning true keeps the popup open, so a Locked popup asked to close stays open
                // until ForceClose or ForceUnlock clears the lock.
                if (l.IsOpen && !(bool)basevalue)
                {
                    if (l.Locked || (l.IsModified && l._lockWhenModified))
                    {

                        return true;
                    }
                }
            }

            return basevalue;

        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
        }
    }
}
