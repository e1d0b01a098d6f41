/*
 * Wraps a native widget instance: parent and z-order requests go to the owning U2C_Context, and
 * two methods render the widget, optionally with its children, into a GDI+ Bitmap or a WPF
 * WriteableBitmap. Both render paths follow one sequence: check the bitmap and its pixel format,
 * and read context and instance together under the object lock. They then lock the pixel memory,
 * hand its address and geometry to DrawInstanceImage, and release the pixel lock in a finally
 * block.
 */
using System;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Runtime.InteropServices;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace Jalvador.U2C
{
    public class U2C_Widget: U2C_Object
    {
        public U2C_Widget Parent
        {
            get
            {
                // Returns the cached _parent, while the setter routes through the context rather
                // than writing the field itself.
                return _parent;
            }
            set
            {
                _typeInfo.Context.SetParent(this, value);
            }
        }

        /// <summary>
        /// The child index is this instance's z-order as kept by the context.
        /// </summary>
        public int GetChildIndex()
        {
            return _typeInfo.Context.GetZOrder(_instance);
        }

        public void SetChildIndex(int index)
        {
            _typeInfo.Context.SetZOrder(_instance, index);
        }

        public unsafe void DrawToFormsImage(Bitmap bitmap, [MarshalAs(UnmanagedType.U1)] bool children)
        {
            if (bitmap == null)
            {
                throw new ArgumentNullException("bitmap");
            }

            // Only 32-bit formats, four bytes per pixel, are accepted, matching the 32bpp ARGB
            // lock requested below.
            if (bitmap.PixelFormat != PixelFormat.Format32bppArgb && bitmap.PixelFormat != PixelFormat.Format32bppPArgb)
            {
                throw new ArgumentException("Bitmap is invalid format");
            }

            int instance;
            U2C_Context context;

            // Reads context and handle as one pair under the same lock Release uses, so a
            // concurrent Dispose yields either both values or a zero handle, which is rejected
            // below.
            lock(this)
            {
                context = (_typeInfo != null) ? _typeInfo.Context : null;
                instance = _instance;
            }

            if (context == null)
            {
                throw new ArgumentException("Invalid native context");
            }

            if (instance == 0)
            {
                throw new ArgumentException("Invalid instance");
            }

            var size = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);

            BitmapData bitmapData = null;

            try
            {
                bitmapData = bitmap.LockBits(size, ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);

                {
                    var scan0 = bitmapData.Scan0;
                    // Stride is the byte length of one locked row and can exceed Width times 4;
                    // for a 100-pixel-wide bitmap each row holds at least 400 bytes.
                    if (context.DrawInstanceImage(instance, (byte*)scan0.ToPointer(), bitmapData.Width, bitmapData.Stride, bitmapData.Height, children) == false)
                    {
                        throw new ArgumentException("Draw to image failed");
                    }
                }
            }
            finally
            {
                bitmap.UnlockBits(bitmapData);
            }
        }

        public unsafe void DrawToWpfImage(WriteableBitmap bitmap, [MarshalAs(UnmanagedType.U1)] bool children)
        {
            if (bitmap == null)
            {
                throw new ArgumentNullException("bitmap");
            }

            if (bitmap.Format != PixelFormats.Bgra32 && bitmap.Format != PixelFormats.Pbgra32)
            {
                throw new ArgumentException("Bitmap is invalid format");
            }

            int instance;
            U2C_Context context;

            lock(this)
            {
                context = (_typeInfo != null) ? _typeInfo.Context : null;
                instance = _instance;
            }

            if (context == null)
            {
                throw new ArgumentException("Invalid native context");
            }

            if (instance == 0)
            {
                throw new ArgumentException("Invalid instance");
            }

            try
            {
                bitmap.Lock();

                {
                    var backBuffer = bitmap.BackBuffer;
                    if (context.DrawInstanceImage(instance, (byte*)backBuffer.ToPointer(), bitmap.PixelWidth, bitmap.BackBufferStride, bitmap.PixelHeight, children) == false)
                    {
                        throw new ArgumentException("Draw to image failed");
                    }
                }

                // The whole bitmap is marked dirty while it is still locked, so WPF re-presents
                // the back buffer that the native draw just filled.
                var size = new Int32Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight);
                bitmap.AddDirtyRect(size);
            }
            finally
            {
                bitmap.Unlock();
            }
        }

        /// <summary>
        /// Passes its arguments unchanged to the U2C_Object base constructor.
        /// </summary>
        protected internal U2C_Widget(U2C_TypeInfo typeInfo, U2C_Widget parent, int instance) :
            base(typeInfo, parent, instance)
        {
        }
    }
}
