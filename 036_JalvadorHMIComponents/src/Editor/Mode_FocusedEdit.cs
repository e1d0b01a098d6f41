/*
 * Runs a focused editing mode around a single control host. Start prepares the host's provider,
 * starts the base mode, turns off the host's color, content and font visual effects, and adds the
 * provider's extended UI as this element's one visual child. It also saves the current selection
 * and clipboard permission, selects only the edited host, hides the selection and blocks clipboard
 * commands. Stop undoes these steps and restores the saved values. Any hosts in
 * HighlightedControls are redrawn on top of the base rendering. Start must run before Stop,
 * because Stop reads the holder and the edited host that Start sets.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Jalvador.HMIComponents.Editor
{
    #region Mode_FocusedEdit

    class Mode_FocusedEdit : ModeAnchor, IMode_FocusedEdit
    {
        /// <summary>
        /// Host under edit, set by Start and cleared by Stop.
        /// </summary>
        ControlHost _controlToEdit;
        /// <summary>
        /// Element returned by provider.ExtendUI. While the mode is active it is the only visual
        /// child that WPF layout and rendering see.
        /// </summary>
        FrameworkElement _controlToEditHolder;

        public const int shadowFrameThickhess = 6;
        /// <summary>
        /// Copy of the selection taken at Start, so Stop can restore it.
        /// </summary>
        List<object> _originalSelection;
        /// <summary>
        /// Set while Stop runs, so that a nested call to Stop returns at once instead of tearing
        /// down twice.
        /// </summary>
        bool _inStop;
        private bool _wasClipboardCommandAllowed;
        /// <summary>
        /// AllowedVisualEffects flags as they were before Start changed them; Stop writes them
        /// back.
        /// </summary>
        private ControlHost.VisualEffect _originalVisualEffects;

        public Mode_FocusedEdit(HMIEditor editor)
            : base(editor)
        {
        }

        protected override int VisualChildrenCount
        {
            get
            {
                // Child count is 0 or 1, depending only on whether a holder is attached.
                return (_controlToEditHolder != null ? 1 : 0);
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            // Every index other than 0 gives null, matching a count of at most one.
            if (index != 0) return null;
            return _controlToEditHolder;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Size result = base.ArrangeOverride(finalSize);
            if (_controlToEditHolder != null)
            {
                // The holder is placed at the origin and fills the full size this mode was
                // arranged to.
                _controlToEditHolder.Arrange(new Rect(0, 0, result.Width, result.Height));
            }
            return result;

        }

        List<ControlHost> _highlighted = new List<ControlHost>();

        public IEnumerable<ControlHost> HighlightedControls
        {
            get
            {
                return _highlighted;
            }
            set
            {
                // The setter refills the existing list rather than replacing it; a null value
                // simply clears it, and UpdateView then redraws.
                _highlighted.Clear();
                if (value != null)
                {
                    _highlighted.AddRange(value);
                }
                UpdateView();
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            foreach (var item in _highlighted)
            {
                // Each host is drawn at the location the editor reports for its bounds.
                System.Drawing.Point pos = _editor.GetBounds(item).Location;
                item.DrawToContext(dc, pos.X, pos.Y, true);
            }
        }


        public IMode Start(IFocusedModeProvider provider)
        {
            if (provider == null)
                throw new ArgumentNullException("provider");

            ControlHost controlToEdit = provider.ControlHost;
            if (controlToEdit == null)
                throw new ArgumentNullException("controlToEdit");

            // The provider is prepared before the base mode starts and before ExtendUI is called.
            provider.PrepareForDisplay();
            base.Start(null);

            // Black at alpha 64 out of 255, roughly a quarter opaque.
            _solidTransparentBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(64, 0, 0, 0));

            UpdateView();


            _controlToEdit = controlToEdit;
            _originalVisualEffects = _controlToEdit.AllowedVisualEffects;
            // Clears only the Color, Content and Font bits and keeps every other allowed effect.
            // The same mask is applied in PageHost.
            _controlToEdit.AllowedVisualEffects &= ~(ControlHost.VisualEffect.Color | ControlHost.VisualEffect.Content | ControlHost.VisualEffect.Font);
            _controlToEdit.ContentVisible = true;
            _controlToEditHolder = provider.ExtendUI(this);

            this.AddVisualChild(_controlToEditHolder);

            // Taken as a copy, so later changes to the editor's selection don't alter the
            // snapshot.
            _originalSelection = new List<object>(_editor.GetActiveElements);
            _editor.SetActiveElements(new object[] { _controlToEdit });
            _selection.Visible = false;

            // Read before being disabled, so Stop restores the earlier permission instead of
            // simply re-enabling it.
            _wasClipboardCommandAllowed = _editor.IsClipboardCommandAllowed;
            _editor.IsClipboardCommandAllowed = false;
            return this;
        }




        public override void Stop(bool cancel)
        {
            if (_inStop) return;
            bool collectionGroupClosed = false;
            // Saved on entry, so the finally block puts undo collection back to this value
            // whatever the teardown does.
            bool wasCollectingUndo = _editor.IsCollectingUndo;

            try
            {
                _inStop = true;
                // Once the mode has ended, a further Stop skips teardown. The finally block still
                // restores the undo and clipboard flags.
                if (!this.IsEnded)
                {
                    #region Remove extended control

                    // The DataContext is detached before the holder is removed from the visual
                    // tree.
                    _controlToEditHolder.DataContext = null;
                    this.RemoveVisualChild(_controlToEditHolder);
                    _controlToEditHolder = null;

                    #endregion

                    // The earlier selection comes back before base.Stop ends the mode.
                    _editor.SetActiveElements(_originalSelection);

                    //invalidate and end the mode
                    base.Stop(cancel);

                    //forget
                    _controlToEdit.AllowedVisualEffects = _originalVisualEffects;
                    _controlToEdit = null;
                }
            }
            finally
            {
                // The finally block runs even if teardown throws, so the reentrancy flag is
                // cleared and the editor flags are restored.
                _inStop = false;
                if (collectionGroupClosed)
                {
                    _editor.CloseUndoGroup();
                }
                _editor.IsCollectingUndo = wasCollectingUndo;
                _editor.IsClipboardCommandAllowed = _wasClipboardCommandAllowed;
            }
        }
    }
    #endregion
}
