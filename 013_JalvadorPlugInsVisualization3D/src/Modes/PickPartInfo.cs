/*
 * A 3D view mode for picking model parts and managing what each is attached to. Pressing the
 * tracking button hit-tests the scene at the cursor and traverses only model parts. A hit on a
 * known part either attaches it straight to the suggested joint modifier when Ctrl is held, or
 * opens PartInfoInPlaceToolBar at the click point on the tool control's canvas; in both cases the
 * part becomes the selected part. A miss clears the selection. An optional panel is docked at the
 * top while the mode runs, and Ctrl key events switch the hint and cursor whenever a suggestion
 * exists.
 */
namespace Jalvador.PlugIns.Visualization3D.Modes {
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Lib3D.Render;
    using PlugIns.Visualization3D.Themes;
    using SharedLibrary;
    using Jalvador.PlugIns.Visualization3D;
    using Windows.Native;

    internal class PickPartInfo: ViewModeBase<ViewNavigator3D> {
        ICadRoboEditContext _context;
        PickPartInfoPanel _panel;
        /// <summary>
        /// The cursor shown while Ctrl is held and a suggested joint modifier exists.
        /// </summary>
        System.Windows.Input.Cursor _curorAdd;

        public ICadRoboEditContext Context {
            get {
                return _context;
            }
        }

        /// <summary>
        /// With hasPanel false no panel is created, so Start and End skip adding and removing it.
        /// </summary>
        public PickPartInfo(ViewNavigator3D nav, MouseButton defaultTrackBtn, ICadRoboEditContext context, bool hasPanel = true)
            : base(nav, IconSet.Cursor_PartInfo, defaultTrackBtn) {
            context.ThrowOnNull(nameof(context));

            _context = context;
            _curorAdd = nav.LoadCursor(IconSet.Cursor_PickAdd);
            Title = Properties.Localizable.StrVisibilityManager;
            this.LMBHint = Properties.Localizable.StrPickPart;

            if (hasPanel) {
                _panel = new PickPartInfoPanel(this);
                DockPanel.SetDock(_panel, Dock.Top);
            }

            this.EndOnCompletion = true;
        }

        /// <summary>
        /// The tolerance around the mouse pixel that is passed to HitTest.
        /// </summary>
        const int hitArea = 10;

        public override void Start(MouseButton? track) {
            if (!string.IsNullOrEmpty(ScreenTip)) {
                _nav.ShowScreenMessage(ScreenTip, 2.0, true);
            }
            if (_panel != null) {
                _nav.UIHolder.Children.Add(_panel);
            }

            base.Start(track);
        }

        public override void End(bool cancel) {
            if (_panel != null) {
                _nav.UIHolder.Children.Remove(_panel);
            }
            // The selection is cleared whether the mode ends cancelled or applied.
            _context.SelectedPart = null;

            base.End(cancel);
        }

        protected override void EndTracking(bool apply) {
            base.EndTracking(apply);
        }

        public override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e) {
            // Presses of any other button go to the base class.
            if (e.IsPressed(_trackBtn)) {
                var p = _nav.PixelTransform.GetMousePixelPosition(e);
                var engine = _nav.Engine;

                // The filter returns ChildrenAndSelf for model parts and Stop for anything else,
                // so the first-hit search never descends into subtrees that are not parts.
                var hit = engine.HitTest(HitMode.FirstHit, (float)p.X, (float)p.Y, hitArea, delegate (IRenderTarget rt) {
                    if (JointModifier.IsModelPart(rt)) {
                        return TraverseState.ChildrenAndSelf;
                    }
                    return TraverseState.Stop;
                });

                if (hit != null) {

                    if (JointModifier.IsModelPart(hit.Object)) {
                        // The toolbar is created once and reused for later picks.
                        if (_inPlaceToolBar == null) {
                            _inPlaceToolBar = new PartInfoInPlaceToolBar();
                        }

                        // The toolbar is hosted on the canvas named "__canvas" inside the
                        // enclosing tool control. If either is missing, the pick does nothing
                        // further and the selection is left unchanged.
                        var toolControl = _nav.UIHolder.TryFindParent<Visualization3DToolControl>();
                        if (toolControl != null) {
                            var host = toolControl.FindVisualChildByName<Canvas>("__canvas");
                            if (host != null) {
                                // The hit visual is matched back to its part by comparing Visual,
                                // so a hit on a visual that is not in AllParts is ignored.
                                var part = _context.AllParts.FirstOrDefault(x => x.Visual == hit.Object);
                                if (part != null) {
                                    // Reads the live keyboard state, so either Ctrl key held at
                                    // click time counts.
                                    bool useDirectAssociation = Keyboard.GetKeyStates(Key.LeftCtrl).HasFlag(KeyStates.Down) ||
                                                 Keyboard.GetKeyStates(Key.RightCtrl).HasFlag(KeyStates.Down);
                                    // Ctrl without a suggestion falls back to opening the toolbar.
                                    var suggested = useDirectAssociation ? _context.GetSuggestedJointModifier() : null;
                                    if (suggested != null) {
                                        part.AssociateTo(suggested);
                                    }
                                    else {
                                        // The position is scaled to device pixels before the
                                        // toolbar is placed; for example, with a scale of 1.5, p.X
                                        // = 100 becomes 150.
                                        var scale = DPIScalingHelper.ScaleToDevicePixels;
                                        _inPlaceToolBar.Activate(part, _context, p.X*scale, p.Y*scale, host);
                                    }
                                    _context.SelectedPart = part;
                                }
                            }
                        }
                    }
                }
                else {
                    _context.SelectedPart = null;
                }
                // The press is marked handled whether or not anything was hit.
                e.Handled = true;
            }
            else {
                base.OnMouseDown(e);
            }
        }

        /// <summary>
        /// Returns true only for a Ctrl key. isDown then reports whether it is pressed, which lets
        /// key-down and key-up events share the same path.
        /// </summary>
        private bool IsCtrlKey(KeyEventArgs e, out bool isDown) {
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl) {
                isDown = e.KeyStates.HasFlag(KeyStates.Down);
                return true;
            }
            isDown = false;
            return false;
        }

        private void UpdateStateOnKey(KeyEventArgs e) {
            bool isDown;
            if (IsCtrlKey(e, out isDown)) {
                // Without a suggestion, Ctrl leaves the hint and cursor unchanged, because fast
                // attach would not be possible.
                if (_context != null && _context.GetSuggestedJointModifier() != null) {
                    LMBHint = isDown ? Properties.Localizable.StrFastAttach : Properties.Localizable.StrPickPart;
                    // On release the mode's default cursor is restored.
                    _nav.Cursor = isDown ? _curorAdd : _cursor;
                }
            }
        }

        public override void OnKeyDown(KeyEventArgs e) {
            UpdateStateOnKey(e);
            base.OnKeyDown(e);
        }

        public override void OnKeyUp(KeyEventArgs e) {
            UpdateStateOnKey(e);
            base.OnKeyUp(e);
        }

        string _title;

        public string Title {
            get {
                return _title;
            }
            // A change notification is raised only when the value actually changes; the same holds
            // for ScreenTip.
            set {
                if (_title != value) {
                    _title = value;
                    NotifyPropertyChanged(nameof(Title));
                }
            }
        }

        string _screenTip;

        public string ScreenTip {
            get {
                return _screenTip;
            }
            set {
                if (_screenTip != value) {
                    _screenTip = value;
                    NotifyPropertyChanged(nameof(ScreenTip));
                }
            }
        }

        /// <summary>
        /// The type's GUID, usable as an identifier for this mode.
        /// </summary>
        public static Guid MyTypeGuid
        {
            get
            {
                return typeof(PickPartInfo).GUID;
            }
        }

        PartInfoInPlaceToolBar _inPlaceToolBar;

        public override void Dispose() {
            base.Dispose();
        }
    }
}
