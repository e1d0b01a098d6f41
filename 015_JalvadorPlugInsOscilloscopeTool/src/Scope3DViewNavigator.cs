/*
 * Handles keyboard and mouse input for the 3D oscilloscope view on top of the library's navigator
 * base. It follows the library-wide user rotation mode setting. Plain C, G and D keys toggle the
 * coordinate system, toggle the grid and reset the camera. Each mouse move asks the view to update
 * its marker, and the resulting info is passed to MouseOverEvent subscribers.
 */
using System.ComponentModel;

using System.Windows;
using System.Windows.Input;


using Jalvador.Lib3D;
using Jalvador.Lib3D.Properties;
using Jalvador.Lib3D.Render;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    public class Scope3DViewNavigator : ViewNavigator3DBase<Scope3DEngine>
    {
        Scope3DView _view;

        public Scope3DViewNavigator(Scope3DView view, Scope3DEngine engine)
            : base(view.__D3DControl, engine)
        {
            _view = view;
            engine.FillMode = RenderDevice.FillMode.Solid;

            // Subscribes to a shared settings object, so Dispose must unsubscribe or the handler
            // keeps this navigator alive.
            Lib3DSettingsExposer.Default.PropertyChanged += OnLib3DSettings_PropertyChanged;
            this.UserRotationMode = Lib3DSettingsExposer.UserRotationMode;
        }

        void OnLib3DSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(Lib3DSettingsExposer.UserRotationMode):
                    this.UserRotationMode = Lib3DSettingsExposer.UserRotationMode;
                    break;
            }
        }

        protected override void OnKeyDown(object sender, KeyEventArgs e)
        {
            base.OnKeyDown(sender, e);

            // Keys the base navigator has already handled are not processed again here.
            if (e.Handled)
            {
                return;
            }

            var engine = this.Engine;
            var cam = engine.Camera;

            // Each shortcut below works only with no modifier key held; otherwise the key is left
            // unhandled.
            bool noModifiers = Keyboard.Modifiers == ModifierKeys.None;

            switch (e.Key)
            {
                case Key.C:
                    {
                        if (noModifiers)
                        {
                            _view.Settings.ShowCS = !_view.Settings.ShowCS;
                            e.Handled = true;
                        }
                    }
                    break;

                case Key.G:
                    {
                        if (noModifiers)
                        {
                            _view.Settings.ShowGrid = !_view.Settings.ShowGrid;
                            e.Handled = true;
                        }
                    }
                    break;

                case Key.D:
                    {
                        if (noModifiers)
                        {
                            engine.SetDefaultCameraOrientation();
                            e.Handled = true;
                        }
                    }
                    break;
            }
        }

        protected override void OnMouseMove(object sender, MouseEventArgs e)
        {
            base.OnMouseMove(sender, e);

            var mousePos = this.PixelTransform.GetMousePixelPosition(e);

            // UpdateMarker fills this structure by reference, and the same structure is then
            // raised to subscribers.
            MouseOverInfo mouseOverInfo = default;
            _view.UpdateMarker(mousePos, ref mouseOverInfo);

            RaiseMouseOver(ref mouseOverInfo);
        }

        public void RaiseMouseOver(ref MouseOverInfo mouseOverInfo)
        {
            // Passed by reference, so a subscriber sees the exact structure filled by
            // UpdateMarker.
            MouseOverEvent?.Invoke(ref mouseOverInfo);
        }
        public event ScopeViewNavigator.MouseOverHandler MouseOverEvent;

        public override void Dispose()
        {
            Lib3DSettingsExposer.Default.PropertyChanged -= OnLib3DSettings_PropertyChanged;
            base.Dispose();
        }

        public override Cursor LoadCursor(ComponentResourceKey cursorKey)
        {
            return SharedLibrary.CursorLoader.LoadCursorFromResource(cursorKey, null);
        }
    }
}
