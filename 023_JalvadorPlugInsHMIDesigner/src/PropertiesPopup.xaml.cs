/*
 * Hosts property-editing content in a popup that keeps itself open while a child popup it led to
 * is open, and closes on Escape or Enter, when its document container closes, or when that
 * container's active content changes. OnOpened registers the popup, hooks the nearest
 * IDocumentContainer above PlacementTarget and moves focus in after pending input. When focus
 * leaves the border for another popup, AttachToNextOpenedPopup records that popup as the child,
 * listens for its Closed event and sets StaysOpen. The IsOpen coercion then refuses to close while
 * the child is locked or while StaysOpen holds and the mouse is over the popup. OnClosed undoes
 * the hooks and the child link.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.UI;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Interaction logic for PropertiesPopup.xaml
    /// </summary>
    public partial class PropertiesPopup : PopupNonTopmost, IPopup, IDefaultFocusProvider, IHelp
    {
        /// <summary>
        /// Set by CloseByKey; ClosedByKey reports it only once the popup has actually closed.
        /// </summary>
        private bool _isClosedByKey;

        static PropertiesPopup()
        {
            LogicalParentProperty = DependencyProperty.Register("LogicalParent", typeof(Popup), typeof(PropertiesPopup));
            // Coercion lets this class refuse a request to close.
            IsOpenProperty.OverrideMetadata(typeof(PropertiesPopup), new FrameworkPropertyMetadata(false, null, coerceIsOpen));
        }
        /// <summary>
        /// Only false values are changed. A close is refused when a child is locked, or when
        /// StaysOpen is set and the mouse is over this popup. Example: StaysOpen true, pointer on
        /// the border, IsOpen = false coerces back to true.
        /// </summary>
        private static object coerceIsOpen(DependencyObject d, object basevalue)
        {
            PropertiesPopup popup = d as PropertiesPopup;
            if (!(bool)basevalue)
            {
                if (popup.Locked)
                    return true;
                if (popup.StaysOpen)
                {
                    if (IsMouseOverPopup(popup))
                        return true;
                }
            }
            return basevalue;
        }

        private static bool IsMouseOverPopup(Popup popup)
        {
            // Compares the nearest Popup ancestor of the element under the mouse with the given
            // popup.
            return (Mouse.DirectlyOver as DependencyObject).TryFindParent<Popup>() == popup;
        }


        /// <summary>
        /// A parent reads this in OnNextPopupClosed so that Escape steps back one level instead of
        /// collapsing the whole chain.
        /// </summary>
        public bool ClosedByKey
        {
            get { return !IsOpen && _isClosedByKey; }
        }

        public static readonly DependencyProperty LogicalParentProperty;
        public Popup LogicalParent
        {
            get { return (Popup)GetValue(LogicalParentProperty); }
            set { SetValue(LogicalParentProperty, value); }
        }

        /// <summary>
        /// The immediate path reports whether keyboard focus really reached the border. The
        /// deferred path returns true before the focus has moved.
        /// </summary>
        public bool GrabFocus(bool deferred)
        {
            if (!deferred)
            {
                FocusTarget.Focus();
                return Keyboard.Focus(FocusTarget) as IInputElement == FocusTarget;
            }
            else
            {
                DelayedGrabFocus();
                return true;
            }
        }

        /// <summary>
        /// Kept so OnClosed can unsubscribe from the same container found in OnOpened.
        /// </summary>
        private IDocumentContainer _docContainer;

        /// <summary>
        /// Focuses the placement target or its nearest focusable ancestor first. It then queues
        /// GrabFocus(false) at Input priority, so focus enters the popup after pending input is
        /// processed, and only if the popup is still open.
        /// </summary>
        private void DelayedGrabFocus()
        {
            UIElement el = PlacementTarget;

            if (el != null)
            {
                el = el.Focusable ? el : el.TryFindParent<UIElement>(p => p.Focusable);
                if (el != null)
                    el.Focus();
            }
            this.Dispatcher.BeginInvoke(
                new Action(
                         () =>
                         {
                             if (this.IsOpen) GrabFocus(false);
                         }), System.Windows.Threading.DispatcherPriority.Input);
        }


        #region IDisablePopup Members

        /// <summary>
        /// Does nothing while a child is locked. Focus returns to the logical parent before
        /// closing. StaysOpen is cleared first so the coercion cannot keep the popup open under the
        /// mouse.
        /// </summary>
        public void CloseByKey()
        {
            if (Locked)
                return;
            
            _isClosedByKey = true;
            if (LogicalParent != null && LogicalParent.IsOpen)
            {
                LogicalParent.Focus();
                Keyboard.Focus(LogicalParent);
            }
            StaysOpen = false;
            IsOpen = false;
        }

        public bool Locked
        {
            // Reflects the lock state of the attached child popup, not of this popup.
            get { return (_nextPopupOpened is IPopup) &&  (_nextPopupOpened as IPopup).Locked; }
            set { }
        }

        public IInputElement FocusTarget
        {
            get { return this.__Border; }
        }

        public bool IsKeyboardFocusInChain
        {
            get
            {
                if (IsKeyboardFocusWithin) return true;
                // When focus is outside this popup, it checks the focused element's popup and that
                // popup's LogicalParent chain.
                return IsFocusUpInChain((Keyboard.FocusedElement as DependencyObject).TryFindParent<Popup>());
            }
        }

        #endregion

        public PropertiesPopup()
        {
            InitializeComponent();

        }
        public void SetContent(UIElement content)
        {
            this.__Border.Child = content;
        }
        protected override void OnOpened(EventArgs e)
        {
            PopupActivationService.RegisterPopup(this);
            UIElement sourceElem = PlacementTarget.TryFindParent<UIElement>(d => d is IDocumentContainer);
            if (sourceElem != null)
            {
                _docContainer = sourceElem as IDocumentContainer;
                // Removing before adding keeps a single subscription if the popup opens again on
                // the same container.
                _docContainer.Closing -= new EventHandler<CancelEventArgs>(DocContainer_Closing);
                _docContainer.Closing += new EventHandler<CancelEventArgs>(DocContainer_Closing);
                _docContainer.IsActiveContentChanged -= new EventHandler(DocContainer_IsActiveContentChanged);
                _docContainer.IsActiveContentChanged += new EventHandler(DocContainer_IsActiveContentChanged);
            }

            base.OnOpened(e);
            DelayedGrabFocus();
        }

        protected override void OnClosed(EventArgs e)
        {
            if (_docContainer != null)
            {
                _docContainer.Closing -= new EventHandler<CancelEventArgs>(DocContainer_Closing);
                _docContainer.IsActiveContentChanged -= new EventHandler(DocContainer_IsActiveContentChanged);
                _docContainer = null;
            }

            // Detaches the child, closes it if its LogicalParent is this popup, and clears
            // StaysOpen.
            AttachToNextOpenedPopup(null);
            base.OnClosed(e);

            LogicalParent = null;

            PopupActivationService.UnregisterPopup(this);
        }

        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {

            // Entering the popup with no child open pulls focus in at once.
            if (_nextPopupOpened == null) GrabFocus(false);
            base.OnMouseEnter(e);
        }

        /// <summary>
        /// Walks up child.LogicalParent and stops at the first ancestor that is not an IPopup.
        /// Example: with C.LogicalParent = B and B.LogicalParent = A, CheckRelation(A, C) is true
        /// and CheckRelation(C, A) is false.
        /// </summary>
        public static bool CheckRelation(Popup parent, IPopup child)
        {
            if (parent == null || child == null || child.LogicalParent == null)
                return false;

            Popup ancestor = child.LogicalParent;
            while (ancestor != null)
            {
                if (ancestor == parent)
                    return true;

                var v = ancestor as IPopup;
                if (v == null)
                    return false;
                ancestor = v.LogicalParent;
            }

            return false;
        }

        private static bool IsFocusUpInChain(Popup popup)
        {
            for (; popup != null; popup = (popup as IPopup)?.LogicalParent)
                if (popup.IsKeyboardFocusWithin) return true;
            return false;
        }

        private Popup _nextPopupOpened;
        /// <summary>
        /// Returns early when the popup is unchanged. It drops the previous child and closes it if
        /// that child belongs to this popup, then releases any lock state PopupLockService holds
        /// for this popup. After that it records the new popup as the child, unless the new popup
        /// is an ancestor of this one.
        /// </summary>
        private void AttachToNextOpenedPopup(Popup popup)
        {
            if (_nextPopupOpened == popup) return;

            if (_nextPopupOpened != null)
            {
                _nextPopupOpened.Closed -= new EventHandler(OnNextPopupClosed);
                if (_nextPopupOpened is IPopup && (_nextPopupOpened as IPopup).LogicalParent == this && _nextPopupOpened.IsOpen)
                    _nextPopupOpened.IsOpen = false;
                _nextPopupOpened = null;
            }

            IDisposable lockState = PopupLockService.FindLockStateFor(this);

            if (lockState != null)
                PopupLockService.UnlockParentChain(this, lockState);

            // Focus went back up to an ancestor, so no child is recorded and StaysOpen is left as
            // it was.
            if (CheckRelation(popup, this))
            {
                _nextPopupOpened = null;
                return;
            }

            if (popup is IPopup && popup != this)
            {
                _nextPopupOpened = popup;
                if (_nextPopupOpened != null)
                    _nextPopupOpened.Closed += new EventHandler(OnNextPopupClosed);
            }

            // A null popup clears StaysOpen, so a later loss of focus can close this popup. A
            // non-IPopup popup sets StaysOpen without becoming the child.
            StaysOpen = popup != null;
        }

        private void OnNextPopupClosed(object sender, EventArgs e)
        {
            // Captured before detaching, because AttachToNextOpenedPopup clears the field.
            IPopup popup = _nextPopupOpened as IPopup;
            AttachToNextOpenedPopup(null);

            // The popup closes too when focus and the pointer are both elsewhere and the child did
            // not close through Escape.
            if (!FocusTarget.IsKeyboardFocusWithin && IsOpen && popup != null && !popup.ClosedByKey && !IsMouseOverPopup(this))
                IsOpen = false;

            // Focus returns to this popup only when the closed child was its own.
            if (popup != null && popup.LogicalParent == this && IsOpen)
                DelayedGrabFocus();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                // Enter is ignored while a child is open or when an inner control already handled
                // the key.
                if (e.Handled || _nextPopupOpened != null) return;
                IsOpen = false;
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                CloseByKey();
                e.Handled = true;
            }
            else
                base.OnKeyDown(e);
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            // Runs only when focus leaves the border. A different popup becomes the child; with no
            // focused element at all, the popup closes unless StaysOpen is set or the pointer is
            // over it.
            if (!FocusTarget.IsKeyboardFocusWithin)
            {
                DependencyObject focusedObject = Keyboard.FocusedElement as DependencyObject;

                if (focusedObject != null)
                {
                    Popup popup = focusedObject.TryFindParent<Popup>();
                    if (popup != this)
                    {
                        AttachToNextOpenedPopup(popup);
                    }
                }
                else
                {
                    if (!this.StaysOpen && IsOpen && !IsMouseOverPopup(this))
                        IsOpen = false;
                }
            }
        }
        #region IPopup Members

        event EventHandler IPopup.Closed
        {
            add { this.Closed += value; }
            remove { this.Closed -= value; }
        }

        protected override void OnPreviewMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            // Any press inside this popup detaches the child, closing it if it belongs to this
            // popup.
            if (_nextPopupOpened != null)
                AttachToNextOpenedPopup(null);
        }

        public void ForceClose(bool byKey)
        {
            UnlockAndClose();
        }

        /// <summary>
        /// The child closes first, through ForceClose when it is an IPopup. Clearing StaysOpen then
        /// stops the coercion from keeping this popup open under the mouse.
        /// </summary>
        private void UnlockAndClose()
        {
            if (_nextPopupOpened != null)
            {
                if (_nextPopupOpened is IPopup)
                    (_nextPopupOpened as IPopup).ForceClose(false);
                else
                    _nextPopupOpened.IsOpen = false;
            }
            StaysOpen = false;
            IsOpen = false;
        }

        public virtual IDisposable CreateLockState()
        {
            // A popup without a logical parent gets a root lock state.
            return LogicalParent != null ?
                PopupLockService.CreateLockStateForPopup(this) : PopupLockService.CreateRootLockStateForPopup(this, true);
        }

        /// <summary>
        /// Example: offsets (10, 5) with Move(3, -2, true) become (13, 3); with relative false they
        /// become (3, -2).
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
        #endregion


        /// <summary>
        /// Closing the document closes the popup even if a child is locked.
        /// </summary>
        private void DocContainer_Closing(object sender, EventArgs args)
        {
            UnlockAndClose();
        }
        /// <summary>
        /// Switching the active content closes the popup only when no child is locked.
        /// </summary>
        void DocContainer_IsActiveContentChanged(object sender, EventArgs e)
        {
            if (!Locked)
                UnlockAndClose();
        }

        #region IHelp Members

        public string HelpKeyword => "HMI";

        #endregion
    }
}
