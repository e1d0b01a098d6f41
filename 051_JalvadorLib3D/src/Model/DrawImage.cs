using System;
using System.Linq;
using System.Drawing;
using SharpDX; // for interop
using Jalvador.Lib3D.Render;
using System.Threading;

namespace Jalvador.Lib3D.Model
{
	public class DrawImage : SpatialObject
	{
		Lock _lock;

		// array is the right solution for thread protection, but it is bit cubersome
		protected int _writeID;
		Bitmap _image;
		SizeF _realSize;

		public virtual int WriteID { get { return _writeID; } }

		/// <summary>
		/// 3D position to draw the image
		/// </summary>
		public Vector3 Position { get; set; }

		/// <summary>
		/// Rotation of the image around Position in degrees
		/// </summary>
		public float Rotation { get; set; }

		/// <summary>
		/// Horizontal alignment
		/// </summary>
		public StringAlignment HorizontalAlignment { get; set;}

		/// <summary>
		/// Vertical alignment
		/// </summary>
		public StringAlignment VerticalAlignment { get; set;}

		/// <summary>
		/// True to disable depth test, and vice versa
		/// </summary>
		public bool? UseDepthTest { get; set; }

		/// <summary>
		/// Margin Right/Left, Top/Bottom
		/// </summary>
		public float Margin { get; set; }

		public virtual void Update()
		{
		}
		#region ISpatialObject

		public override IRenderTarget CreateRendererTarget(RenderDevice device)
		{
			return new RenderDrawImage(this, device);
		}
		#endregion

		// implicit assumption is that all references from the render device will be short lived
		public class Lock : IDisposable
		{
			bool _modified;
			DrawImage _drawImage;

			public Lock(DrawImage drawImage)
			{
				if(drawImage == null)
					throw new ArgumentNullException("drawImage");

				// enforce exclusivity of guards
				if (Interlocked.CompareExchange(ref drawImage._lock, this, null) == null)
				{
					_drawImage = drawImage;
				}
			}

			/// <summary>
			/// The finalizer releases a Lock that was never disposed. Until then, other Locks
			/// cannot be taken.
			/// </summary>
			~Lock() { Dispose(); }

			public bool HasLock
			{
				get { return _drawImage != null; }
			}

			public void Dispose()
			{
				if (_drawImage != null)
				{
					// WriteID is bumped only when a setter ran, and only when the lock is
					// released, so readers see a single change per lock.
					if (_modified)
						_drawImage._writeID++;

					// Clears the slot only if this instance still holds it.
					Interlocked.CompareExchange(ref _drawImage._lock, null, this);
					_drawImage = null;
				}
			}

			void SetModified()
			{
				_modified = true;
			}

			public Bitmap Image
			{
				get { return _drawImage == null ? null : _drawImage._image; }
				set
				{
					if (_drawImage != null)
					{
						_drawImage._image = value;
						SetModified();
					}
				}
			}

			public SizeF RealSize
			{
				get { return _drawImage == null ? SizeF.Empty : _drawImage._realSize; }
				set
				{
					if (_drawImage != null)
					{
						_drawImage._realSize = value;
						SetModified();
					}
				}
			}
		}
	}
}
