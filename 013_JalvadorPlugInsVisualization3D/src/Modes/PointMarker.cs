/*
 * Adapts the library point marker for use in mode views. The render target is created lazily and
 * attached to a parent target. SetPoint stores the point, sets HasData and detaches the visual
 * from its previous parent without reattaching it. The visual is attached to the new parent only
 * on the next Display, which falls back to the default parent when none is set. Dispose detaches
 * and disposes the render target and clears HasData.
 */
using SharpDX;
using System;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Render;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    internal class PointMarker : Jalvador.Lib3D.PointMarker
    {
        private IRenderTarget _visualizer;
        private Engine _engine;
        private IRenderTarget _defaultParent;

        public bool HasData { get; set; }

        public PointMarker(Engine engine, IRenderTarget defaultParent)
        {
            defaultParent.ThrowOnNull(nameof(defaultParent));
            _defaultParent = defaultParent;
            // Gives the marker a fixed on-screen size of 10 pixels.
            SizeInPixels = 10;
            _engine = engine;
        }

        public override void Dispose()
        {
            if (VisualParent != null)
            {
                if (_visualizer != null)
                {
                    VisualParent.RemoveChild(_visualizer);
                }
                VisualParent = null;
            }
            if (_visualizer != null)
            {
                ((IDisposable)_visualizer).Dispose();
                _visualizer = null;
            }
            HasData = false;
            base.Dispose();
        }

        public void Display()
        {
            if (_visualizer == null)
            {
                _visualizer = this.CreateRenderTarget(_engine);
            }
            if (VisualParent == null)
            {
                VisualParent = _defaultParent;
            }
            if (!VisualParent.HasChild(_visualizer))
            {
                VisualParent.AddChild(_visualizer);
            }
            // A marker with no point set is attached but stays hidden, so calling Display before
            // SetPoint shows nothing.
            this.Hidden = !HasData;
        }

        public void Hide()
        {
            this.Hidden = true;
            // Unlike Display, Hide also marks the engine as modified.
            _engine.SetModified();
        }

        public void SetPoint(Vector3 point, IRenderTarget parent)
        {
            Point = point;
            HasData = true;
            if (_visualizer != null)
            {
                if (VisualParent != null)
                {
                    if (VisualParent.HasChild(_visualizer))
                    {
                        VisualParent.RemoveChild(_visualizer);
                    }
                }
            }
            // A null parent is accepted here, and Display then uses the default parent.
            this.VisualParent = parent;
        }

        public IRenderTarget VisualParent { get; private set; }
    }
}
