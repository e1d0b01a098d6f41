using System;
using SharpDX;
using Jalvador.Lib3D.Render;

namespace Jalvador.Lib3D.Model
{
    /// <summary>
    /// Represents a line arrow geomtry with specified thickness.
    /// </summary>
    /// <remarks>
    /// The thickness of the Axis is static and unchanged during zooming or scaling, there is always TipLengthInPixel pixels
    /// long and TipWidthInPixels pixels wide at the tip, and WidthInPixels pixels at the stem.
    /// NOTE: this is not opposed to <see cref="Vector"/>, since <see cref="Axis"/> is dimensionless, while
    /// <see cref="Vector"/> has physical dimension(150 pixels near Control Point, and change little during zooming).
    /// </remarks>
    public class Axis : Node, IRenderable
    {
        private Vector3 _startPoint;
        private Vector3 _endPoint;
        private Cone _dataTip;
        private Cylinder _dataBody;
        private float _length;
        private int _dataModifiedId = -1;
        protected int _writeId;
        /// <summary>
        /// Along with _dataModifiedId = -1, this keeps the first UpdateData call from being
        /// skipped.
        /// </summary>
        private float _lastPixelToWorldScale = float.MaxValue;
        private float _widthInPixels = 5;
        private float _tipWidthInPixels = 10;
        private float _tipLengthInPixels = 15;
        
        public Axis()
        {
            _dataBody = new Cylinder(32);
            _dataBody.HasCap = 1;
            AddChild(_dataBody);
            
            _dataTip = new Cone(32);
            _dataTip.HasCap = true;
            AddChild(_dataTip);
        }

        /// <summary>
        /// Gets or sets the start point of this Axis.
        /// </summary>
        public Vector3 StartPoint
        {
            get => _startPoint;
            set
            {
                if (!_startPoint.Equals(ref value))
                {
                    _startPoint = value;
                    // Each setter bumps _writeId so the next UpdateData rebuilds the tip and body.
                    // Setting an unchanged value does not bump it.
                    ++_writeId;
                    SetModified();
                }
            }
        }
        /// <summary>
        /// Gets or sets the end point of this Axis.
        /// </summary>
        public Vector3 EndPoint
        {
            get => _endPoint;
            set
            {
                if (!_endPoint.Equals(ref value))
                {
                    _endPoint = value;
                    ++_writeId;
                    SetModified();
                }
            }
        }
        /// <summary>
        /// Gets the stem width in pixel.
        /// </summary>
        public float WidthInPixels
        {
            get { return _widthInPixels; }
            set
            {
                if (_widthInPixels != value)
                {
                    _widthInPixels = value;
                    ++_writeId;
                    SetModified();
                }
            }
        }
        /// <summary>
        /// Gets the width (maximum diameter) in pixel of the arrow tip part.
        /// </summary>
        /// <seealso cref="WidthInPixels"/>
        /// <seealso cref="TipLengthInPixels"/>
        public float TipWidthInPixels
        {
            get { return _tipWidthInPixels; }
            set
            {
                if(_tipWidthInPixels != value)
                {
                    _tipWidthInPixels = value;
                    ++_writeId;
                    SetModified();
                }
            }
        }

        /// <summary>
        /// Gets the length in pixel of the arrow tip part.
        /// </summary>
        /// <seealso cref="TipWidthInPixels"/>
        public float TipLengthInPixels
        {
            get { return _tipLengthInPixels; }
            set
            {
                if (_tipLengthInPixels != value)
                {
                    _tipLengthInPixels = value;
                    ++_writeId;
                    SetModified();
                }
            }
        }

        /// <inheritdoc/>
        public override void AddExtents(ref Extents3D ext)
        {
            // Extents cover only the two end points, not the pixel-sized tip and stem.
            ext.Update(this.StartPoint);
            ext.Update(this.EndPoint);
            base.AddExtents(ref ext);
        }

        /// <summary>
        /// Gets the value to indicate whether this Axis has renderable contents.
        /// </summary>
        public override bool HasContent => false;

        /// <summary>
        /// Creates a render object that represents this <see cref="Axis"/>.
        /// </summary>
        /// <param name="engine">The 3D engine that manages the render object.</param>
        /// <returns>A render object that represents this <see cref="Axis"/>.</returns>
        public override IRenderTarget CreateRenderTarget(I3DEngine engine)
        {
            return new Render.RenderAxis(this, engine);
        }

        /// <inheritdoc/>
        public override void Dispose()
        {
            base.Dispose();
        }
        /// <summary>
        /// Updates the data of this <see cref="Axis"/> before rendering, unless nothing has changed since the last update.
        /// </summary>
        /// <param name="cameraParams"></param>
        public void UpdateData(ICameraParameters cameraParams)
        {
            float pixelScale = cameraParams.PixelToWorldScale;
            if (SkipUpdateData(cameraParams) == true)
                return;

            // record writeId
            _dataModifiedId = _writeId;
            _lastPixelToWorldScale = pixelScale;
            this.UpdateDataCore(cameraParams);
        }

        protected virtual bool SkipUpdateData(ICameraParameters cameraParams)
        {
            // Data is reused only when nothing was written and the zoom scale is unchanged. A zoom
            // changes the pixel-to-world scale and forces a resize, which keeps the on-screen size
            // fixed.
            return _writeId == _dataModifiedId && _lastPixelToWorldScale == cameraParams.PixelToWorldScale;
        }

        protected virtual void UpdateDataCore(ICameraParameters cameraParams)
        {
            // update private data
            float pixelScale = cameraParams.PixelToWorldScale;
            var v = _endPoint - _startPoint;
            _dataTip.TipPoint = EndPoint;
            // These are the defaults for a zero-length axis. They are replaced below when the
            // length is above float.Epsilon.
            _dataTip.Orientation = -v;
            _dataBody.BasePoint = StartPoint;
            _dataBody.Orientation = v;
            _length = v.Length();
            if (_length > float.Epsilon)
            {
                v.Normalize();
                // Pixel sizes become world units. With 15 px and a scale of 0.01 units per pixel,
                // the tip is 0.15 units long.
                float tLen = TipLengthInPixels * pixelScale;
                _dataTip.Orientation = -v * tLen;
                _dataTip.Diameter = TipWidthInPixels * pixelScale;
                
                // The tip ends at EndPoint, so the stem gets whatever length remains. A 1.0-unit
                // axis with a 0.15 tip gets a 0.85 stem.
                float bLen = _length - tLen;
                _dataBody.Orientation = v * bLen;
                _dataBody.Diameter = WidthInPixels * pixelScale;
                // When the axis is shorter than the tip, the stem is hidden and only the cone
                // shows.
                _dataBody.Hidden = bLen < float.Epsilon;
            }
        }
    }
}
