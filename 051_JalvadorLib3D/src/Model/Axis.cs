using System;
using SharpDX;
using Jalvador.Lib3D.Render;

namespace Jalvador.Lib3D.Model
{
	/// <summary>
	/// Representing an axis with a cylinder body and cone tip
	/// </summary>
	public class Axis : Node
	{
		
		/// <summary>
		/// Arrow made of a cylinder body and a cone tip whose sizes are given in screen pixels and
		/// rebuilt when the pixel scale changes.
		/// </summary>
		private Vector3 _startPoint;
		private Vector3 _endPoint;
		private Cone _dataTip;
		private Cylinder _dataBody;
		private int _dataModifiedID = -1;
		private float _length;
		/// <summary>
		/// MaxValue forces the first UpdateData to rebuild even when nothing was written.
		/// </summary>
		private float _lastPixelToWorldScale = Single.MaxValue;

		/// <summary>
		/// Every setter bumps this counter; UpdateData compares it with the last rebuilt value.
		/// </summary>
		protected int _writeID;

		private float _widthInPixels = 5f;
		public float _tipWidthInPixels = 10f;
		public float _tipLengthInPixels = 15f;

		/// <summary>
		/// Constructs a default Axis.
		/// </summary>
		public Axis()
		{
			_dataBody = new Cylinder(32); //some nice smoothness of the body
			_dataBody.HasCap = 1;
			AddChild(_dataBody);
			
			_dataTip = new Cone(32);
			_dataTip.HasCap = true;
			AddChild(_dataTip);
		}


		/// <summary>
		/// Gets or sets the start point of the axis. Distances are in world coordinates.
		/// </summary>
		public Vector3 StartPoint
		{
			get
			{
				return _startPoint;
			}
			set
			{
				_startPoint = value;
				++_writeID;
			}
		}

		/// <summary>
		/// Gets or sets the end point of the axis. Distances are in world coordinates.
		/// </summary>
		public Vector3 EndPoint
		{
			get
			{
				return _endPoint;
			}
			set
			{
				_endPoint = value;
				++_writeID;
			}
		}

		/// <summary>
		/// Gets the write id, which indicates whether the _points are dirty. If they are dirty, anything depending on their value
		/// must be recalculated.
		/// </summary>
		public int WriteID
		{
			get
			{
				return _writeID;
			}
		}

		/// <summary>
		/// Gets or sets the WidthInPixels of the axis
		/// </summary>
		public float WidthInPixels
		{
			get
			{
				return _widthInPixels;
			}
			set
			{
				_widthInPixels = value;
				++_writeID;
			}
		}

		/// <summary>
		/// Gets or sets the WidthInPixels of the Tip (of the arrow)
		/// </summary>
		public float TipWidthInPixels
		{
			get
			{
				return _tipWidthInPixels;
			}
			set
			{
				_tipWidthInPixels = value;
				++_writeID;
			}
		}

		/// <summary>
		/// Gets or sets the Length of the Tip (of the arrow)
		/// </summary>
		public float TipLengthInPixels
		{
			get
			{
				return _tipLengthInPixels;
			}
			set
			{
				_tipLengthInPixels = value;
				++_writeID;
			}
		}

		#region Overrides
		/// <summary>
		/// <see cref="ISpatialObject.AddExtents"/>
		/// </summary>
		public override void AddExtents(ref Extents3D ext)
		{
			ext.Update(StartPoint);
			ext.Update(EndPoint);
			base.AddExtents(ref ext);
		}

		/// <summary>
		/// We don't have any Material assigned so we don't actually have content
		/// </summary>
		public override bool HasContent { get { return false; } }

		#region Overrides

		/// <summary>
		/// Create a RenderAxis associated with this instance
		/// </summary>
		public override IRenderTarget CreateRendererTarget(RenderDevice device)
		{
			return new RenderAxis(this, device);
		}

		#endregion Overrides

		/// <summary>
		/// Destroys the Axis
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
		}
		#endregion
		#region Public Methods
		/// <summary>
		/// The dirty flag indicates whether it is time to update data.
		/// </summary>
		public void UpdateData(ICameraParameters cameraParams)
		{
			float pixelToWorldScale = cameraParams.PixelToWorldScale;

			// Rebuilds only when a property changed or the camera's pixel-to-world scale moved.
			if (_writeID == _dataModifiedID && _lastPixelToWorldScale == pixelToWorldScale)
			{
				return;
			}

			_dataModifiedID = _writeID;
			_lastPixelToWorldScale = pixelToWorldScale;

			UpdateDataCore(cameraParams);
		}


		/// <summary>
		/// Updates the tip and body geometry from the axis points and the camera's pixel scale
		/// </summary>
		/// <param name="cameraParams"></param>
		protected virtual void UpdateDataCore(ICameraParameters cameraParams)
		{
			var pixelToWorldScale = cameraParams.PixelToWorldScale;
			
			//the calc data is backwards, we add to the length towards we camera, 
			//whereas our widths are point to points (i.e. widthInPixels and TipWidthInPixels )
			var end2Start = _endPoint - _startPoint;

			//tip
			_dataTip.TipPoint = _endPoint;
			// Fallback when the points coincide; the pixel sizes below are then not applied.
			_dataTip.Orientation = -end2Start; //in the direction of ViewDir

			//body
			//cylinder body with cap
			_dataBody.BasePoint = _startPoint;	//start point
			//Body gets translated to tip, hence start for the tip is the endpoint(as calculated before)
			_dataBody.Orientation = end2Start; //in the direction of ViewDir

			//magnitude of Vector for final calculation
			_length = end2Start.Length();

			if (_length > Single.Epsilon)
			{
				//normalize the vector
				end2Start.Normalize();

				//calculate the amount of space needed to represent the arrow tip
				float arrowSpace = TipLengthInPixels * pixelToWorldScale;

				// The cone points from the end back toward the start, with its length fixed in
				// pixels.
				_dataTip.Orientation = -end2Start * arrowSpace;
				_dataTip.Diameter = TipWidthInPixels * pixelToWorldScale;
				// For example length 10 with a 15 px tip at 0.2 world units per pixel leaves 10 -
				// 3 = 7 for the body.
				float distanceForCyl = (_length - arrowSpace);

				_dataBody.Orientation = end2Start * distanceForCyl;

				_dataBody.Diameter = WidthInPixels * pixelToWorldScale;
				// The body is hidden when the tip takes up the whole length.
				_dataBody.Hidden = distanceForCyl < Single.Epsilon;
			}
		}

		#endregion
	}
}
