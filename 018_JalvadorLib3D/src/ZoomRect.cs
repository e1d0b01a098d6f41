/*
 * View mode that zooms the camera to a rectangle dragged in window pixels. StartTracking places an
 * empty translucent RenderRect at the anchor point and adds it to RenderRoot. OnMouseMove
 * stretches it from the anchor to the cursor. EndTracking removes it and, when applying, zooms to
 * it. Escape ends tracking without zooming, and Dispose releases the rect. _rectVisible records
 * whether the rect is currently a child of RenderRoot, so it is removed only once.
 */
using System.Windows;
using System.Windows.Input;
using SharpDX;
using Jalvador.Lib3D.Render;
using Jalvador.SharedLibrary;
using static Jalvador.Lib3D.EngineBase;

namespace Jalvador.Lib3D
{
    public class ZoomRect<TEngine> : ViewModeBase<ViewNavigator3DBase<TEngine>>
        where TEngine : EngineBase
    {
        RenderRect _selectionRect;
        bool _rectVisible = false;
        Vector2 _size = Vector2.Zero;
        Vector2 _pos = Vector2.Zero;

        public ZoomRect(ViewNavigator3DBase<TEngine> nav, MouseButton defaultTrackBtn) :
            base(nav, ViewCursors.ZoomRect, defaultTrackBtn)
        {
            LMBHint = Jalvador.SharedLibrary.Properties.Localizable.StrZoomToRect;
        }

        public override void End(bool cancel)
        {
            base.End(cancel);
        }

        protected override void EndTracking(bool apply)
        {
            var engine = _nav.Engine;
            if (_rectVisible && _selectionRect != null)
            {
                engine.RenderRoot.RemoveChild(_selectionRect);
                _rectVisible = false;
            }

            // Zoom happens only when a drag was in progress and is being applied, using the rect's
            // pixel position and size.
            if (_isTrackingMouse && apply)
            {
                var cam = engine.Camera;
                if (!engine.GetHitExtents(_selectionRect.Position.X, _selectionRect.Position.Y, _selectionRect.Size.X,
                        _selectionRect.Size.Y).IsValid)
                    cam.ZoomToRect(_selectionRect.Position.X, _selectionRect.Position.Y, _selectionRect.Size.X,
                        _selectionRect.Size.Y);
                else
                    cam.ZoomToRect(_selectionRect.Position.X, _selectionRect.Position.Y, _selectionRect.Size.X,
                        _selectionRect.Size.Y);
            }

            base.EndTracking(apply);
        }

        protected override bool StartTracking()
        {
            var engine = _nav.Engine;

            // The rect is built once and reused across drags: blue fill at 0.2 alpha, frame at 0.9
            // alpha, drawn on top.
            if (_selectionRect == null)
            {
                _selectionRect = new RenderRect(engine);
                _selectionRect.Color = new Color4(0, 0, 1, 0.2f);
                _selectionRect.FrameColor = new Color4(0f, 0, 1, 0.9f);
                _selectionRect.RenderOrder = RenderOrder.OnTop;
            }

            // Size is reset so a click without movement starts empty and no size is left over from
            // a previous drag.
            _selectionRect.Size = _size = Vector2.Zero;

            _pos.X = (float) _anchorPos.X;
            _pos.Y = (float) _anchorPos.Y;

            _selectionRect.Position = _pos;

            try
            {
                engine.RenderRoot.AddChild(_selectionRect);
                _rectVisible = true;
            }
            catch (SharpDXException ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                engine.RenderRoot.RemoveChild(_selectionRect);
                _rectVisible = false;
            }

            return true;
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            if (!_isTrackingMouse) return;
            // Rebuilds the rect if it is missing so the writes below have a target; it is not
            // added to RenderRoot here.
            if (_selectionRect == null)
            {
                _selectionRect = new RenderRect(_nav.Engine);
                _selectionRect.Color = new Color4(0, 0, 1, 0.2f);
                _selectionRect.FrameColor = new Color4(0, 0, 1, 0.9f);
                _selectionRect.RenderOrder = RenderOrder.OnTop;
            }

            var pt = _nav.PixelTransform.GetMousePixelPosition(e);

            // The rect is normalized so its position is the top-left corner: anchor (100,50) with
            // the cursor at (60,80) gives position (60,50) and size 40x30.
            if (_anchorPos.X < pt.X)
            {
                _size.X = (float) (pt.X - _anchorPos.X);
                _pos.X = (float) _anchorPos.X;
            }
            else
            {
                _size.X = (float) (_anchorPos.X - pt.X);
                _pos.X = (float) pt.X;
            }

            if (_anchorPos.Y < pt.Y)
            {
                _size.Y = (float) (pt.Y - _anchorPos.Y);
                _pos.Y = (float) _anchorPos.Y;
            }
            else
            {
                _size.Y = (float) (_anchorPos.Y - pt.Y);
                _pos.Y = (float) pt.Y;
            }

            _selectionRect.Position = _pos;
            _selectionRect.Size = _size;

            e.Handled = true;
        }

        public override void OnKeyDown(KeyEventArgs e)
        {
            // Escape removes the rect without zooming, then the base class still handles the key.
            if (e.Key == Key.Escape) EndTracking(false);
            base.OnKeyDown(e);
        }

        public override void Dispose()
        {
            if (_selectionRect != null)
            {
                var engine = _nav.Engine;
                if (_rectVisible && engine != null)
                {
                    engine.RenderRoot.RemoveChild(_selectionRect);
                    _rectVisible = false;
                }

                // The rect is detached from the root first if shown, then disposed and nulled so
                // repeated calls do nothing.
                _selectionRect.Dispose();
                _selectionRect = null;
            }

            base.Dispose();
        }
    }
}
