/*
 * Draws a PointMarker as a cube that keeps a constant on-screen size: the cube is scaled by the
 * marker's pixel size times the camera's pixel-to-world factor and placed at the marker's point.
 * Render, hit testing, hit-test rendering and hit-extent updates each build that same
 * scale-and-position matrix and hand it to the inner cube, which does the drawing and testing.
 * Render records the pixel scale it used, and UpdateHitExtents reuses that value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SysXMLSer = System.Xml.Serialization;
using SysXaml = System.Windows.Markup;
using Jalvador.SharedLibrary;
using Jalvador.MathLib;
using SharpDX;
using static Jalvador.Lib3D.Render.RenderDevice;

namespace Jalvador.Lib3D.Render
{
    public class RenderMarker : RenderTarget, IHitTest
    {
        PointMarker _dataSource;
        /// <summary>
        /// Inner cube that does the drawing and hit testing; Dispose disposes it and sets this
        /// field to null.
        /// </summary>
        IRenderTarget _marker;
        /// <summary>
        /// Pixel-to-world scale from the last Render; 0 until the first render.
        /// </summary>
        float _lastPixelToWorldScale;

        public RenderMarker( PointMarker marker, I3DEngine	engine )
            : base( engine )
		{
            _dataSource = marker;
            _marker = new RenderCube(engine);
        }

        public override ISpatialObject DataOrigin
        {
            get
            {
                return _dataSource;
            }
        }

        public override DeviceState Render( IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates )
        {
            var device = fp.Device;
            // The inherited states plus the three this method sets itself are kept; everything
            // else is restored.
            device.RestoreStatesExcept(
                inheritedStates
                | DeviceState.LightingEnable 
                | DeviceState.FillMode 
                | DeviceState.Material );
            float pixelToWorldScale = fp.CameraParameters.PixelToWorldScale;
            _lastPixelToWorldScale = pixelToWorldScale;
            Matrix mat;
            GetScalingAndPosition( pixelToWorldScale, out mat );

            mat *= matLocalToWorld;

            device.LightingEnable = true;
            device.Fill = FillMode.Solid;

            device.Material = _dataSource.Material;

            // The extra flags tell the cube these states are already set, so it keeps this
            // marker's lighting, fill and material.
            _marker.Render( fp, ref mat, inheritedStates | DeviceState.FillMode | DeviceState.Material | DeviceState.LightingEnable  );
            return inheritedStates;
        }
        public override void BuildRenderObjects()
        {
            if(_marker != null)
                _marker.BuildRenderObjects();
        }
        public override void DestroyRenderObjects()
        {
            if(_marker != null)
                _marker.DestroyRenderObjects();

        }

        /// <summary>
        /// Matrix.Translation has an identity diagonal, so scaling M11, M22 and M33 scales the cube
        /// about its local origin without touching the translation. Example: 10 pixels at 0.2 world
        /// units per pixel gives a cube of size 2 at the marker's point.
        /// </summary>
        private void GetScalingAndPosition( float pixelToWorldScale, out Matrix result )
        {
            float size = _dataSource.SizeInPixels * pixelToWorldScale;
            result = Matrix.Translation( _dataSource.Point );
            result.M11 *= size;
            result.M22 *= size;
            result.M33 *= size;
        }

        #region IHitTest Members
        public bool HitTest( HitTestParams parms,
                             ref Matrix matLocalToScreen,
                             HitResult hit )
        {
            // A hidden marker is never hit, whether this target or its data object is hidden.
            if( this.Hidden || _dataSource.Hidden )
                return false;
            // A hit can be reported only when the inner target supports hit testing; otherwise the
            // result is false.
            IHitTest hitTest = _marker as IHitTest;
            if( hitTest != null )
            {
                Matrix mat;
                GetScalingAndPosition( parms.PixelToWorldScale, out mat );
                mat *= matLocalToScreen;

                if( hitTest.HitTest( parms, ref mat, hit ) )
                {
                    // The cube's hit point is moved through the marker matrix, and this marker,
                    // not the cube, is reported as the hit object.
                    Vector3.Transform( ref hit.HitPoint, ref mat, out hit.HitPoint );
                    hit.Object = this;
                    return true;
                }
            }
            return false;
        }

        public virtual void RenderForHitTest(HitTestParams parms, RenderDevice device, ref Matrix matLocalToWorld )
        {
            if( this.Hidden || _dataSource.Hidden )
                return;

            IHitTest hitTest = _marker as IHitTest;
            if( hitTest != null )
            {
                Matrix mat;
                GetScalingAndPosition( parms.PixelToWorldScale, out mat );
                mat *= matLocalToWorld;

                hitTest.RenderForHitTest( parms, device , ref mat);
            }
        }

        public void UpdateHitExtents(Extents2D hitArea, ref Viewport viewPort,
                                     ref Matrix matLocalToScreen,
                                     Extents3D hit)
        {
            if( this.Hidden || _dataSource.Hidden )
                return;

            IHitTest hitTest = _marker as IHitTest;
            if( hitTest != null)
            {
                // The marker's own scale and position matrix is applied here, using the pixel
                // scale from the most recent render.
                Matrix mat;
                GetScalingAndPosition( _lastPixelToWorldScale, out mat );
                mat *= matLocalToScreen;
                // Before the first render the stored scale is 0, so the extents come from a
                // zero-size cube at the point.
                hitTest.UpdateHitExtents(hitArea, ref viewPort, ref mat, hit );
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// The owned cube is disposed before the base class.
        /// </summary>
        public override void Dispose()
        {
            if( _marker != null )
            {
                _marker.Dispose();
                _marker = null;
            }
            base.Dispose();
        }

        #endregion

    }
}
