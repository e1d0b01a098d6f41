/*
 * A scene object that shows a bitmap at a 3D position, with rotation, alignment, margin and
 * optional depth testing, drawn through a RenderDrawImage target. The bitmap and its real-world
 * size can be reached only through the nested Lock. A Lock claims the object atomically, so at
 * most one Lock holds it at a time. Disposing a Lock that changed either value increments WriteID,
 * so anything comparing write IDs sees the change.
 */
using System.Drawing;
using SharpDX;
using Jalvador.Lib3D.Render;
namespace Jalvador.Lib3D.Model
{
	public class DrawImage : SpatialObject, IEditableSpatialObject, ISpatialObject, System.IDisposable
	{
		/// <summary>
		/// The Lock currently holding this object, or null. Only Lock sets and clears it, using
		/// compare-and-exchange.
		/// </summary>
		private Jalvador.Lib3D.Model.DrawImage.Lock _lock;
		protected int _writeID;
		private Bitmap _image;
		private SizeF _realSize;
		public virtual int WriteID
		{
			get
			{
				return this._writeID;
			}
		}
		public Vector3 Position
		{
			get;
			set;
		}
		public float Rotation
		{
			get;
			set;
		}
		public StringAlignment HorizontalAlignment
		{
			get;
			set;
		}
		public StringAlignment VerticalAlignment
		{
			get;
			set;
		}
		public bool? UseDepthTest
		{
			get;
			set;
		}
		public float Margin
		{
			get;
			set;
		}
		public virtual void Update()
		{
		}
		public override IRenderTarget CreateRenderTarget(I3DEngine engine)
		{
			return new RenderDrawImage(this, engine);
		}
		public void TransformGeometry(MathLib.DMatrix transform)
		{
			MathLib.DVector4 result;
			result = default(MathLib.DVector4);
			MathLib.DVector3 position = this.Position.AsDVector3();
			// Only Position goes through the matrix. The W of the result is dropped without a
			// divide, and rotation, alignment and size are untouched.
			MathLib.DVector3.Transform(ref position, ref transform, ref result);
			this.Position = new Vector3((float)result.X, (float)result.Y, (float)result.Z);
		}
		public DrawImage()
		{
		}
		public class Lock : System.IDisposable
		{
			private bool _modified;
			private Jalvador.Lib3D.Model.DrawImage _drawImage;
			public Lock(Jalvador.Lib3D.Model.DrawImage drawImage)
			{
				if (drawImage == null)
				{
					throw new System.ArgumentNullException("drawImage");
				}
				// Claims the object only if no other Lock holds it. Otherwise _drawImage stays
				// null, HasLock is false, every getter below returns null or empty, and every
				// setter is ignored.
				if (System.Threading.Interlocked.CompareExchange<Jalvador.Lib3D.Model.DrawImage.Lock>(ref drawImage._lock, this, null) == null)
				{
					this._drawImage = drawImage;
				}
			}
			/// <summary>
			/// Releases the claim when the Lock was never disposed.
			/// </summary>
			~Lock()
			{
				this.Dispose();
			}
			public bool HasLock
			{
				get
				{
					return this._drawImage != null;
				}
			}
			public void Dispose()
			{
				// Suppressing finalization first means an explicit Dispose is not repeated by the
				// finalizer.
				System.GC.SuppressFinalize(this);
				if (this._drawImage != null)
				{
					if (this._modified)
					{
						// WriteID rises once per Lock, however many values were set through it.
						this._drawImage._writeID++;
					}
					// Clears the claim only if this Lock is still the one stored.
					System.Threading.Interlocked.CompareExchange<Jalvador.Lib3D.Model.DrawImage.Lock>(ref this._drawImage._lock, null, this);
					this._drawImage = null;
				}
			}
			private void SetModified()
			{
				this._modified = true;
			}
			public Bitmap Image
			{
				get
				{
					if (this._drawImage != null)
					{
						return this._drawImage._image;
					}
					return null;
				}
				set
				{
					if (this._drawImage != null)
					{
						this._drawImage._image = value;
						this.SetModified();
					}
				}
			}
			public SizeF RealSize
			{
				get
				{
					if (this._drawImage != null)
					{
						return this._drawImage._realSize;
					}
					return SizeF.Empty;
				}
				set
				{
					if (this._drawImage != null)
					{
						this._drawImage._realSize = value;
						this.SetModified();
					}
				}
			}
		}
	}
}
