/*
 * Rubber-band zoom mode. StartTracking creates the overlay rectangle if needed, resets it to zero
 * size at the anchor, and adds it to the engine's root so it draws on top. Each tracked move
 * normalizes anchor and pointer into a top-left position and a positive size. EndTracking removes
 * the overlay and, when applied, zooms the camera to that pixel rectangle. Escape ends tracking
 * without applying, and Dispose detaches and frees the overlay.
 */
using SharpDX;
using System.Windows.Input;
using Jalvador.Lib3D.Render;
using Jalvador.SharedLibrary;

namespace Jalvador.Lib3D
{
    public class ZoomRect<TEngine> : ViewModeBase<ViewNavigator3DBase<TEngine>> where TEngine : EngineBase
    {
        /// <summary>
        /// Semi-transparent blue overlay, created on first use and reused for each drag until
        /// Dispose.
        /// </summary>
        RenderRect _selectionRect;
        /// <summary>
        /// True while the overlay is a child of the engine root; it ensures RemoveChild runs at
        /// most once per AddChild.
        /// </summary>
        bool _rectVisible;

        /// <summary>
        /// Working copies of the rectangle's top-left pixel position and size, copied into the
        /// overlay on every change.
        /// </summary>
        Vector2 _size = Vector2.Zero, _pos = Vector2.Zero;

        public override void End(bool cancel)
        {
            base.End(cancel);
        }

        public ZoomRect(ViewNavigator3DBase<TEngine> nav, MouseButton defaultTrackBtn)
            : base(nav, ViewCursors.ZoomRect, defaultTrackBtn)
        {
            LMBHint = Jalvador.SharedLibrary.Properties.Localizable.StrZoomRect;
        }

        /// <summary>
        /// The overlay is detached first, whether or not the zoom is applied, so a cancelled drag
        /// also clears it from the scene.
        /// </summary>
        protected override void EndTracking(bool apply)
        {
            var engine = _nav.Engine;

            if (_rectVisible && _selectionRect != null)
            {
                engine.Root.RemoveChild(_selectionRect);
                _rectVisible = false;
            }

            // Uses the overlay's last position and size, in pixels, as the zoom rectangle.
            if (_isTrackingMouse && apply)
            {
                Camera cam = engine.Camera;

                Extents3D ext;
                // Queries the hit extents inside the rectangle, and their validity selects the
                // branch; each branch then zooms the camera to the rectangle's pixel position and
                // size.
                if((ext = engine.GetHitExtents(_selectionRect.Position.X, _selectionRect.Position.Y
                    , _selectionRect.Size.X, _selectionRect.Size.Y)).IsValid)
                    cam.ZoomToRect(
                        _selectionRect.Position.X, _selectionRect.Position.Y, _selectionRect.Size.X, _selectionRect.Size.Y);
                else
                    cam.ZoomToRect(_selectionRect.Position.X, _selectionRect.Position.Y, _selectionRect.Size.X, _selectionRect.Size.Y);
            }

            base.EndTracking(apply);
        }

        /// <summary>
        /// Always returns true. Each drag starts as a zero-size rectangle at the anchor pixel and
        /// becomes visible once it is added to the root.
        /// </summary>
        protected override bool StartTracking()
        {
            TEngine engine = _nav.Engine;

            if (_selectionRect == null)
            {
                _selectionRect = new RenderRect(engine.Device);
                // Fill alpha 0.2 and frame alpha 0.9 in the same blue; drawing OnTop keeps the
                // overlay above the scene content.
                _selectionRect.Color = new Color4(0.0f, 0.0f, 1.0f, 0.2f);
                _selectionRect.FrameColor = new Color4(0.0f, 0.0f, 1.0f, 0.9f);
                _selectionRect.RenderOrder = RenderOrder.OnTop;
            }

            _selectionRect.Size = _size = Vector2.Zero;
            _pos.X = (float)_anchorPos.X;
            _pos.Y = (float)_anchorPos.Y;
            _selectionRect.Position = _pos;

            // Adding the overlay to the root makes it render with the scene until EndTracking or
            // Dispose removes it.
            engine.Root.AddChild(_selectionRect);
            _rectVisible = true;
            return true;
        }

        /// <summary>
        /// Only moves made while tracking change the rectangle and are marked handled; other moves
        /// pass through untouched.
        /// </summary>
        public override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            if (_isTrackingMouse)
            {
                // Creates the overlay here as well if it does not exist yet, with the same
                // appearance as in StartTracking.
                if (_selectionRect == null)
                {
                    TEngine engine = _nav.Engine;

                    _selectionRect = new RenderRect(engine.Device);
                    _selectionRect.Color = new Color4(0.0f, 0.0f, 1.0f, 0.2f);
                    _selectionRect.FrameColor = new Color4(0.0f, 0.0f, 1.0f, 0.9f);
                    _selectionRect.RenderOrder = RenderOrder.OnTop;
                }

                System.Windows.Point p = _nav.PixelTransform.GetMousePixelPosition(e);

                // Each axis is normalized separately. For an anchor at (200,150) and a pointer at
                // (120,180), the position becomes (120,150) and the size (80,30).
                if (_anchorPos.X < p.X)
                {
                    this._size.X = (float)(p.X - _anchorPos.X);
                    this._pos.X = (float)_anchorPos.X;
                }
                else
                {
                    this._size.X = (float)(_anchorPos.X - p.X);
                    this._pos.X = (float)p.X;
                }

                if (_anchorPos.Y < p.Y)
                {
                    this._size.Y = (float)(p.Y - _anchorPos.Y);
                    this._pos.Y = (float)_anchorPos.Y;
                }
                else
                {
                    this._size.Y = (float)(_anchorPos.Y - p.Y);
                    this._pos.Y = (float)p.Y;
                }

                _selectionRect.Position = _pos;
                _selectionRect.Size = _size;

                e.Handled = true;
            }
        }

        /// <summary>
        /// Escape first ends tracking without applying, which removes the overlay and leaves the
        /// camera unchanged; base key handling runs afterwards.
        /// </summary>
        public override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
                EndTracking(false);

            base.OnKeyDown(e);
        }

        /// <summary>
        /// Detaches the overlay only if it is still shown and the engine exists, then disposes it
        /// and clears the field, so a second Dispose skips this block.
        /// </summary>
        public override void Dispose()
        {
            if (_selectionRect != null)
            {
                TEngine engine = _nav.Engine;
                if (_rectVisible && engine != null)
                {
                    engine.Root.RemoveChild(_selectionRect);
                    _rectVisible = false;
                }

                _selectionRect.Dispose();
                _selectionRect = null;
            }

            base.Dispose();
        }
    }
}
