/*
 * Runs a view mode in which clicking the tracked mouse button on a model part in the 3D view
 * toggles a custom state of that part in the linked tree-view window. Each click is hit-tested for
 * the closest object near the cursor. The keyboard modifiers held at that moment decide which
 * reserved flag gets toggled. Pressing or releasing Ctrl swaps the left-button hint and the cursor
 * to show the alternate action before a click. Title and ScreenTip raise change notifications, and
 * Start shows ScreenTip as an on-screen message when it is set.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Model;
using Jalvador.Lib3D.Render;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    class EditPickPart : ViewModeBase<ViewNavigator3D>
    {
        TreeViewWindow _context;

        public TreeViewWindow Context { get { return _context; } }

        Cursor _curorAdd;

        /// <summary>
        /// This is the tolerance in pixels around the mouse position that is handed to HitTest.
        /// </summary>
        const int hitArea = 10;

        public EditPickPart(ViewNavigator3D nav, MouseButton defaultTrackBtn, TreeViewWindow context, bool hasPanel)
            : base(nav, Themes.IconSet.Cursor_PartInfo, defaultTrackBtn)
        {
            // Every pick is passed to the context, so a null one is rejected here.
            UIExtensions.ThrowOnNull(context, "context");
            _context = context;
            // This cursor is loaded once and reused whenever Ctrl is held. The normal cursor comes
            // from the base mode.
            _curorAdd = _nav.LoadCursor(Themes.IconSet.Cursor_PickAdd);
            Title = Properties.Localizable.StrVisibilityManager;
            LMBHint = Properties.Localizable.StrPickPart;
            EndOnCompletion = true;
        }

        public override void Start(MouseButton? track)
        {
            if (!string.IsNullOrEmpty(ScreenTip))
            {
                // The message appears only for a non-empty tip, and it is shown before the base
                // mode starts.
                _nav.ShowScreenMessage(ScreenTip, 2d, true);
            }
            base.Start(track);
        }

        public override void End(bool cancel)
        {
            base.End(cancel);
        }

        protected override void EndTracking(bool apply)
        {
            base.EndTracking(apply);
        }

        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e.IsPressed(_trackBtn))
            {
                var mp = _nav.PixelTransform.GetMousePixelPosition(e);

                // The traversal callback stops descending at the first model part it reaches. The
                // hit therefore reports the part itself rather than one of its inner children.
                var ht = _nav.Engine.HitTest(HitMode.Closest, (float)mp.X, (float)mp.Y, hitArea,
                    c => JointModifier.IsModelPart(c) ? TraverseState.Stop : TraverseState.Descend);

                if (ht != null && JointModifier.IsModelPart(ht.Object))
                {
                    // With no modifier the None flag is toggled, Ctrl selects Visibility and Shift
                    // selects Unassigned. Shift is checked last, so holding Ctrl and Shift
                    // together gives Unassigned.
                    var flag = EntityFlags.Reserved.None;

                    if(Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                    {
                        flag = EntityFlags.Reserved.Visibility;
                    }

                    if(Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
                    {
                        flag = EntityFlags.Reserved.Unassigned;
                    }

                    Context.ToggleItemCustomState(ht.Object, flag);
                }

                // The press is marked handled even when nothing was hit, so the tracking button
                // never reaches the base mode.
                e.Handled = true;
            }
            else
            {
                // Every other button is handled by the base navigation.
                base.OnMouseDown(e);
            }
        }

        /// <summary>
        /// This returns true only for the left or right Ctrl key, and isDown reports whether that
        /// key is down in this event.
        /// </summary>
        bool IsCtrlKey(KeyEventArgs e, out bool isDown)
        {
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                isDown = e.KeyStates.HasFlag(KeyStates.Down);
                return true;
            }

            isDown = false;
            return false;
        }

        void UpdateStateOnKey(KeyEventArgs e)
        {
            if (IsCtrlKey(e, out bool isDown))
            {
                if (_context != null)
                {
                    // Holding Ctrl shows the fast-attach hint and the add cursor. Releasing it
                    // restores the pick hint and the mode's own cursor.
                    LMBHint = (isDown) ? Properties.Localizable.StrFastAttach : Properties.Localizable.StrPickPart;
                    _nav.Cursor = isDown ? _curorAdd : (Cursor)_cursor;
                }
            }
        }

        public override void OnKeyDown(KeyEventArgs e)
        {
            UpdateStateOnKey(e);
            base.OnKeyDown(e);
        }

        public override void OnKeyUp(KeyEventArgs e)
        {
            UpdateStateOnKey(e);
            // A key release is forwarded to the base as a key release.
            base.OnKeyUp(e);
        }

        string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                // A notification is raised only when the value changes, so assigning the same
                // title again raises nothing.
                if (_title != value)
                {
                    _title = value;
                    this.NotifyPropertyChanged("Title");
                }
            }
        }

        string _screenTip;
        public string ScreenTip
        {
            get { return _screenTip; }
            set
            {
                if (_screenTip != value)
                {
                    _screenTip = value;
                    this.NotifyPropertyChanged("ScreenTip");
                }
            }
        }

        /// <summary>
        /// The value comes from the class's type GUID, so it identifies this mode type rather than
        /// any one instance.
        /// </summary>
        public static Guid MyTypeGuid { get { return typeof(EditPickPart).GUID; } }

        public override void Dispose()
        {
            base.Dispose();
        }

    }
}
