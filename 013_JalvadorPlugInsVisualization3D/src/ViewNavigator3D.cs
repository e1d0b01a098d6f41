/*
 * Drives navigation of the plug-in's 3D view. It captures the tool control's panels, builds one
 * reusable view mode per navigation kind, and starts them from keyboard shortcuts or from callers.
 * The camera's front view plane and the user rotation mode follow two settings objects through
 * PropertyChanged handlers, subscribed in the constructor and removed in Dispose. The stock-mode
 * array is indexed by the NavigationMode enum, so enum order and array order must stay aligned.
 * Screen messages go onto the control's message stack; a fade animation, mouse-over or the caller
 * removes them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Properties;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.Visualization3D.Properties;

namespace Jalvador.PlugIns.Visualization3D
{
    #region Navigator3D Class
    /// <summary>
    /// Specializes the generic navigator for this plug-in's Engine and adds UI panels, stock modes,
    /// shortcuts and screen messages.
    /// </summary>
    public class ViewNavigator3D : ViewNavigator3DBase<Jalvador.PlugIns.Visualization3D.Engine>
    {
        #region Private data
        /// <summary>
        /// Taken from the control's mode panel stack and also passed as the element argument when
        /// loading cursors.
        /// </summary>
        Panel _uiHolder;
        StackPanel _uiMessageStack;
        Canvas _labelHolder;
        /// <summary>
        /// One slot per NavigationMode value, with slot 0 (None) left null; Dispose disposes the
        /// entries and nulls them.
        /// </summary>
        IViewMode[] _stockModes;
        #endregion


        #region Navigation Modes definition
        /// <summary>
        /// The values double as indices into _stockModes: None 0, Rotate 1, Pan 2, Zoom 3, ZoomRect
        /// 4.
        /// </summary>
        public enum NavigationMode
        {
            None,
            Rotate,
            Pan,
            Zoom,
            ZoomRect
        }
        public Panel UIHolder
        {
            get
            {
                return _uiHolder;
            }
        }
        public StackPanel UIMessageStack
        {
            get
            {
                return _uiMessageStack;
            }
        }
        public Canvas LabelHolder
        {
            get
            {
                return _labelHolder;
            }
        }
        #endregion

        #region Interface of Navigator

        /// <summary>
        /// Casts the enum straight to an array index. None yields null, a value outside 0–4 throws,
        /// and after Dispose every slot yields null.
        /// </summary>
        IViewMode GetStockMode(NavigationMode id)
        {
            return _stockModes[(int)id];
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The control's mode panel, message stack and canvas are captured once here; the three
        /// properties above just return these references.
        /// </summary>
        public ViewNavigator3D(Visualization3DToolControl control, Jalvador.PlugIns.Visualization3D.Engine engine) : base(control.__D3DControl, engine)
        {
            _uiHolder = control.__modePanelStack;
            _uiMessageStack = control.__messageStack;
            _labelHolder = control.__canvas;
            // Engine display defaults are set before any mode exists: ShowCS on and fill mode
            // SolidLines.
            engine.ShowCS = true;
            engine.FillMode = Jalvador.Lib3D.Render.RenderDevice.FillMode.SolidLines;

            // Array order follows NavigationMode. Every slot but None holds a mode bound to the
            // left mouse button and flagged as supporting keyboard input.
            _stockModes = new IViewMode[5]
            {
                null,
                new Rotate<Jalvador.PlugIns.Visualization3D.Engine>(this, MouseButton.Left, Jalvador.SharedLibrary.Properties.Localizable.StrRotateView, null)
                {
                    Behaviour = ViewModeBehaviour.iSupportsKeyboard
                },
                new Jalvador.Lib3D.Pan<Jalvador.PlugIns.Visualization3D.Engine>(this, MouseButton.Left, Jalvador.SharedLibrary.Properties.Localizable.StrPanView, null)
                {
                    Behaviour = ViewModeBehaviour.iSupportsKeyboard
                },
                new Jalvador.Lib3D.Zoom<Jalvador.PlugIns.Visualization3D.Engine>(this, MouseButton.Left, Jalvador.SharedLibrary.Properties.Localizable.StrZoomView, null)
                {
                    Behaviour = ViewModeBehaviour.iSupportsKeyboard
                },
                new Jalvador.Lib3D.ZoomRect<Jalvador.PlugIns.Visualization3D.Engine>(this, MouseButton.Left)
                {
                    Behaviour = ViewModeBehaviour.iSupportsKeyboard
                }
            };

            // listen to settings change to view plane. Who ever is listening will be notified
            Settings.Default.PropertyChanged += OnSetting_PropertyChanged;
            // Copies the current value at once, because the handler only reacts to later changes.
            Camera.FrontViewPlane = Settings.Default.FrontViewPlane;
            Lib3DSettingsExposer.Default.PropertyChanged += OnLib3DSettings_PropertyChanged;
            // Same pattern for the rotation mode: subscribe first, then copy the current value.
            UserRotationMode = Lib3DSettingsExposer.UserRotationMode;
        }

        /// <summary>
        /// Only a FrontViewPlane change reaches the camera; other property names are ignored.
        /// </summary>
        private void OnSetting_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FrontViewPlane")
            {
                Camera.FrontViewPlane = Settings.Default.FrontViewPlane;
            }
        }

        /// <summary>
        /// Only a UserRotationMode change is copied to the navigator; other property names are
        /// ignored.
        /// </summary>
        private void OnLib3DSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "UserRotationMode")
            {
                this.UserRotationMode = Lib3DSettingsExposer.UserRotationMode;
            }
        }

        /// <summary>
        /// Starts the stock mode for the id, then sets its AutoEnd to whether the mode manager
        /// holds any mode whose Behaviour includes iSticky. The search runs after StartMode, so it
        /// sees the manager with the new mode already started. A mode that is not of the
        /// ViewModeBase type tested below keeps its AutoEnd unchanged.
        /// </summary>
        internal void StartStockMode(NavigationMode stockModeId)
        {
            var ivm = GetStockMode(stockModeId);
            StartMode(ivm);
            bool mm = ModeManager.FindFromTop(b => (b.Behaviour & ViewModeBehaviour.iSticky)!=0) != null;
            if (ivm is ViewModeBase<ViewNavigator3DBase<Engine>> stockMode)
                stockMode.AutoEnd = mm;
        }

        /// <summary>
        /// Base handling runs first and takes priority: if it marks the key handled, none of the
        /// shortcuts below fire.
        /// </summary>
        protected override void OnKeyDown(object sender, KeyEventArgs e)
        {
            base.OnKeyDown(sender, e);
            if (e.Handled)
                return;

            var engine = Engine;
            var cam = engine.Camera;

            // Compared for equality with None, so any held modifier, such as Ctrl with C, skips
            // every shortcut and leaves the event unhandled.
            var keyState = Keyboard.Modifiers;

            // C and G toggle engine display flags; each branch marks the event handled and
            // returns.
            if (e.Key == Key.C && keyState == ModifierKeys.None)
            {
                engine.ShowCS = !engine.ShowCS;
                e.Handled = true;
                return;
            }
            else if (e.Key == Key.G && keyState == ModifierKeys.None)
            {
                engine.ShowGrid = !engine.ShowGrid;
                e.Handled = true;
                return;
            }
            else if (e.Key == Key.D1 && keyState == ModifierKeys.None)
            {
                this.StartStockMode(NavigationMode.Zoom);
                e.Handled = true; return;
            }
            else if (e.Key == Key.D2 && keyState == ModifierKeys.None)
            {
                this.StartStockMode(NavigationMode.ZoomRect);
                e.Handled = true; return;
            }
            else if (e.Key == Key.D3 && keyState == ModifierKeys.None)
            {
                this.StartStockMode(NavigationMode.Rotate);
                e.Handled = true; return;
            }
            else if (e.Key == Key.D4 && keyState == ModifierKeys.None)
            {
                this.StartStockMode(NavigationMode.Pan);
                e.Handled = true; return;
            }
        }
        #endregion

        #region Methods that override Navigator, and plugins

        /// <summary>
        /// Disposes each stock mode and nulls its slot, so a second call skips them. It then
        /// removes both settings handlers, which would otherwise keep this navigator referenced
        /// from the settings objects' events, and calls base.Dispose last.
        /// </summary>
        public override void Dispose()
        {
            if (_stockModes!=null)
            {
                for (int i=0;i<_stockModes.Length;i++)
                {
                    if (_stockModes[i]!=null)
                    {
                        _stockModes[i].Dispose();
                        _stockModes[i] = null;
                    }
                }
            }
            // unlisten to settings change to view plane
            Settings.Default.PropertyChanged -= OnSetting_PropertyChanged;
            Lib3DSettingsExposer.Default.PropertyChanged -= OnLib3DSettings_PropertyChanged;
            base.Dispose();
        }

        /// <summary>
        /// Delegates to CursorLoader, passing the mode panel as the element argument; keys such as
        /// IconSet.Cursor_Move fit this parameter type.
        /// </summary>
        public override Cursor LoadCursor(ComponentResourceKey cursorKey)
        {
            return CursorLoader.LoadCursorFromResource(cursorKey, _uiHolder);
        }

        /// <summary>
        /// Returns null without showing anything when there is no message stack; otherwise it adds
        /// a centred, top-aligned message and returns it.
        /// </summary>
        public ScreenMessage ShowScreenMessage(string msg, double fadeOutSeconds, bool hideOnMouseOver = false)
        {
            ScreenMessage msgUI;

            if (UIMessageStack != null)
            {
                msgUI = new ScreenMessage(msg)
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top
                };
                UIMessageStack.Children.Add(msgUI);
                // With fadeOutSeconds = 3, opacity stays at 1 until 3 s, drops linearly to 0 by 4
                // s (duration fadeOutSeconds + 1), and Completed then removes the message. Zero or
                // negative values add no animation, so the message stays until mouse-over removes
                // it or the caller does.
                if (fadeOutSeconds > 0)
                {
                    var story = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames();
                    story.Duration = new System.Windows.Duration(TimeSpan.FromSeconds(fadeOutSeconds + 1));
                    story.AutoReverse = false;
                    story.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(1));
                    story.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(1, System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.FromSeconds(fadeOutSeconds))));
                    story.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(0, System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.FromSeconds(fadeOutSeconds + 1))));
                    story.Completed += delegate { UIMessageStack?.Children.Remove(msgUI); };
                    msgUI.BeginAnimation(FrameworkElement.OpacityProperty, story);
                }
                // Mouse-over removal is wired separately from the fade, so either one can take the
                // message out first.
                if (hideOnMouseOver)
                    msgUI.MouseEnter += OnMessageMouseOver;
                return msgUI;
            }
            return null;
        }

        /// <summary>
        /// Removes the element the pointer entered, which is the ScreenMessage this handler was
        /// attached to in ShowScreenMessage.
        /// </summary>
        private void OnMessageMouseOver(object sender, MouseEventArgs e)
        {
            if (UIMessageStack != null)
                UIMessageStack.Children.Remove(sender as UIElement);
        }
        #endregion

        /// <summary>
        /// Forwards to the mode manager's lookup for a started mode of type T, passing null as its
        /// argument.
        /// </summary>
        public T GetStartedMode<T>() where T : IViewMode
        {
            return ModeManager.GetStartedMode<T>(null);
        }
    }

    #endregion
}
