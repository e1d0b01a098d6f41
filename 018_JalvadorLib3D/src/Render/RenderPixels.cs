/*
 * Draws a resizable set of colored points at window pixel coordinates. Callers size the set with
 * Resize and fill entries with SetPos and SetColor. Render then sends the first _pixelCount
 * entries as a point list, using an identity view and a top-left-origin orthographic projection,
 * with depth and lighting turned off.
 */
using System;
using Jalvador.Lib3D.Model;
using SharpDX;

namespace Jalvador.Lib3D.Render
{
    public class RenderPixels : RenderTarget
    {
        /// <summary>
        /// Starts with one pixel at position zero, whose color is built from Color.Green.
        /// </summary>
        PosAndColor[] _pixels = new PosAndColor[] { new PosAndColor() { Color = new ColorBGRA(Color.Green.ToRgba()) } };
        /// <summary>
        /// Number of entries drawn; it stays at least 1 and can be below _pixels.Length after a
        /// shrink.
        /// </summary>
        int _pixelCount = 1;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="engine"></param>
        public RenderPixels(I3DEngine engine) : base(engine) { }

        /// <summary>
        /// Resize the pixel count
        /// </summary>
        /// <param name="count"></param>
        public void Resize(int count)
        {
            // Grows only: Resize(10) on a 1-entry array copies that entry into a new 10-entry
            // array, while a later Resize(4) keeps all 10 entries and just draws 4.
            if (count > _pixels.Length)
            {
                PosAndColor[] pac = new PosAndColor[count];
                Array.Copy(_pixels, pac, _pixels.Length);
                _pixels = pac;
            }
            // Zero or negative counts still draw one pixel.
            _pixelCount = Math.Max(count, 1);
        }

        /// <summary>
        /// Set a pixels position.
        /// </summary>
        public void SetPos(int pos, int wndX, int wndY)
        {
            // Bounds follow the array length, not _pixelCount, so entries beyond the drawn count
            // can be filled before a Resize exposes them.
            if (pos < 0 || pos >= _pixels.Length) return;
            _pixels[pos].Position.X = wndX;
            _pixels[pos].Position.Y = wndY;
        }
        /// <summary>
        /// Set a pixels color.
        /// </summary>
        public void SetColor(int pos, ColorBGRA color)
        {
            if (pos < 0 || pos >= _pixels.Length) return;
            _pixels[pos].Color = color;
        }
        #region RenderPixel overrides
        /// <summary>
        /// Get the object that was used to build this visual object.
        /// </summary>
        public override ISpatialObject DataOrigin => null;

        public override DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld,
            DeviceState inheritedStates)
        {
            RenderDevice device = fp.Device;
            // The excluded flags cover the states this method assigns just below.
            device.RestoreStatesExcept(DeviceState.DepthStencilState | DeviceState.LightingEnable | DeviceState.WorldTransform | DeviceState.ViewTransform | DeviceState.ProjectionTransform);
            Viewport vp = device.Viewport;

            device.WorldTransform = Device.IsPixelCentered ? Matrix.Identity : Matrix.Translation(0.5f, 0.5f, 0f);
            device.ViewTransform = Matrix.Identity;
            // Bottom is Height and top is 0, so y grows downward as window coordinates do; z stays
            // 0 because SetPos never sets it, which keeps points inside the 0 to 1 depth range.
            device.ProjectionTransform = Matrix.OrthoOffCenterRH(0, vp.Width, vp.Height, 0, 0f, 1f);

            device.DefaultDepthStencilState = device.StockDepthAndWriteDisable;
            device.LightingEnable = false;

            device.DrawUserPrimitives(RenderDevice.PrimitiveType.PointList, _pixelCount, _pixels);
            return inheritedStates;
        }

        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion
    }
}
