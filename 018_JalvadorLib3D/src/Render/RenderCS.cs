/*
 * Draws a small coordinate-system gizmo: three colored axis lines from the local origin, and an X,
 * Y and Z letter sprite just beyond each axis tip. BuildRenderObjects must run first to create the
 * line buffer, the letter quad buffer and the letter texture. Render draws nothing while the axis
 * buffer is null, and DestroyRenderObjects returns it to that state. The lines are drawn in world
 * space with the caller's matrix. The letters are drawn in pixel space with an orthographic
 * projection, each placed at the screen projection of its axis tip and pushed outward along that
 * axis's on-screen direction.
 */
using System;
using Jalvador.SharedLibrary;
using SharpDX;
using SharpDX.Mathematics.Interop;
using SysXMLSer = System.Xml.Serialization;
using SysXaml = System.Windows.Markup;
using Device = Jalvador.Lib3D.Render.RenderDevice;
using static Jalvador.Lib3D.Render.RenderDevice;
using Jalvador.Lib3D.Themes;
using System.Windows;

namespace Jalvador.Lib3D.Render
{
    public class RenderCS : RenderTarget
    {
        /// <summary>
        /// Length in local units of each drawn axis; it scales the unit-length lines and sets where
        /// the letters sit. Left at its default of 0, the axes collapse to the origin.
        /// </summary>
        public float AxisLength{ get; set; }
        /// <summary>
        /// Letter sprite size in pixels, and also the distance each letter is pushed from its axis
        /// tip; BuildRenderObjects replaces the initial 16 with the texture height.
        /// </summary>
        float fLetterHeight =  16.0F;
        private IRenderVertexBuffer _verticesAxes;
        private IRenderVertexBuffer _verticesLetters;
        private IRenderTexture _letterTexture;
        /// <summary>
        /// Shared emissive white material for all three letters; only its Alpha changes during a
        /// frame, to fade letters.
        /// </summary>
        Material _letterMaterial = new Material { Emissive = new Color3( 1, 1, 1 ), Alpha = 1 };

        public RenderCS( I3DEngine engine )
      : base( engine )
        { }

        /// <summary>
        /// Returns null: the gizmo has no source data object.
        /// </summary>
        public override ISpatialObject DataOrigin
        {
            get
            {
                return null;
            }
        }

        public override DeviceState Render( IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates )
        {
            // Nothing is built yet, or the resources were destroyed, so nothing is drawn and the
            // inherited states are returned untouched.
            if( _verticesAxes == null )
                return inheritedStates;
            RenderDevice device = fp.Device;

            // States this method sets itself, so they are left out of the restore; every other
            // state goes back to its saved value.
            DeviceState excludedStates =
                DeviceState.Material |
                DeviceState.LightingEnable |
                DeviceState.FillMode |
                DeviceState.SmoothShading |
                DeviceState.WorldTransform |
                DeviceState.TextureTransform;

            device.RestoreStatesExcept( excludedStates );
            device.SmoothShading = true;
            device.LightingEnable = false;

            _verticesAxes.SetCurrent( 0 );
            float axisScale = AxisLength;
            Matrix VMat;
            // The axis vertices end at 1, so scaling by AxisLength before the caller's transform
            // makes each line AxisLength long; e.g. AxisLength 2 puts the X tip at local (2,0,0).
            VMat = Matrix.Scaling( axisScale ) * matLocalToWorld;
            device.WorldTransform = VMat;

            // Six vertices form three origin-to-tip pairs, one per axis.
            device.DrawPrimitives( PrimitiveType.LineList, 0, 3 ); // 3 lines

            #region Draw Letters
            device.Fill = FillMode.Solid;

            // Set up the buffers.
            device.DepthStencilState = s_depthStencilConfigLetter;
            device.BlendState = device.StockBlendEnable;

            // Vertex Buffer
            _verticesLetters.SetCurrent( 0 );

            Viewport viewPort = device.Viewport;
            // Orthographic projection in pixels with a top-left origin: x runs from 0 to the
            // viewport width, y from 0 at the top to the height at the bottom. With an identity
            // view, each letter's world matrix is a direct pixel placement.
            device.ProjectionTransform = Matrix.OrthoOffCenterRH( 0,
                                                                    viewPort.Width, viewPort.Height, 0,
                                                                  fp.CameraParameters.ZNear, fp.CameraParameters.ZFar );
            device.SetTexture( 0, _letterTexture );
            device.TextureTransform = Matrix.Identity;
            device.ViewTransform = Matrix.Identity;

            // When the device treats pixel centers as integral, every letter shifts by half a
            // pixel so the texels of the rounded quad line up with screen pixels.
            float halfTexel = Device.IsPixelCentered ? -0.5f : 0.0f;
            // The letter quads span -0.5 to 0.5, so this scale makes each letter fLetterHeight
            // pixels square; the translation part is filled in per letter.
            VMat = Matrix.Scaling( fLetterHeight );

            Matrix viewport = fp.CameraParameters.Viewport;

            Vector3 v = Vector3.Zero;
            Vector3 vCenter;
            // Projection of the local origin through the camera's viewport matrix; it is the
            // reference for each axis's on-screen direction and depth change.
            Vector3.Transform( ref v, ref viewport, out vCenter );

            // Alpha is reset every frame so the per-letter comparisons start from a known value
            // that matches the material sent to the device.
            float alpha = _letterMaterial.Alpha = 1.0f;

            device.Material = _letterMaterial;

            Vector2 letOffset = Vector2.Zero;

            {
                // X letter: the unit X direction is projected to find where that axis heads on
                // screen relative to the origin's projection.
                v.X = 1.0f;
                v.Y = v.Z = 0.0f;
                Vector3 vScreen;
                Vector3.Transform( ref v, ref viewport, out vScreen );
                letOffset.X = vScreen.X - vCenter.X;
                letOffset.Y = vScreen.Y - vCenter.Y;
                // A depth change of the unit axis beyond 0.99 means the axis points almost along
                // the view direction, and the letter then fades linearly over the last 0.01.
                // Example: a depth change of 0.995 gives diff 0.005 and alpha about 0.5; at 0.99
                // or less alpha stays 1.
                float diff = Math.Abs( vScreen.Z - vCenter.Z ) - 0.99f;
                if( diff > 0 )
                {
                    alpha = ( 0.00999999f - diff ) / 0.00999999f;
                    // An axis seen end-on projects to almost no length, so the offset is
                    // normalized only when it has a usable length.
                    if( letOffset.Length() > float.Epsilon )
                    {
                        letOffset.Normalize();
                        // Pushes the letter one letter height out from the tip along the axis's
                        // screen direction.
                        letOffset.X *= fLetterHeight;
                        letOffset.Y *= fLetterHeight;
                    }
                }
                else
                {
                    alpha = 1.0f;
                    letOffset.Normalize();
                    letOffset.X *= fLetterHeight;
                    letOffset.Y *= fLetterHeight;
                }
                // The material is sent again only when alpha differs from the previous letter's.
                if( alpha != _letterMaterial.Alpha )
                {
                    _letterMaterial.Alpha = alpha;
                    device.Material = _letterMaterial;
                }
                // Tip of this axis in local space (the other two components are still 0), taken to
                // world space.
                v.X = axisScale;
                v = Vector3.TransformCoordinate( v, matLocalToWorld );
                // Depth of the tip through the viewport matrix becomes the letter's Z, so the
                // depth test can hide the letter behind nearer scene geometry.
                VMat.M43 = viewport.M13 * v.X + viewport.M23 * v.Y + viewport.M33 * v.Z + viewport.M43;

                // This overwrites v with pixel coordinates; the next block sets every component of
                // v again before reusing it.
                v = fp.CameraParameters.WorldToScreen( v );

                // Snaps the tip to whole pixels, then adds the half-texel shift and the outward
                // offset; Y takes the offset with the opposite sign to X.
                VMat.M41 = (float)Math.Round( v.X ) + halfTexel + letOffset.X;
                VMat.M42 = (float)Math.Round( v.Y ) + halfTexel - letOffset.Y;
                device.WorldTransform = VMat;
                // Quad vertices 0 to 3, which sample the first third of the letter texture.
                device.DrawPrimitives( PrimitiveType.TriangleStrip, 0, 2 );
            }

            {
                // Y letter: same steps as for X, with the unit Y direction.
                v.Y = 1.0f;
                v.X = v.Z = 0.0f;
                Vector3 vScreen;
                Vector3.Transform( ref v, ref viewport, out vScreen );
                letOffset.X = vScreen.X - vCenter.X;
                letOffset.Y = vScreen.Y - vCenter.Y;
                float diff = Math.Abs( vScreen.Z - vCenter.Z ) - 0.99f;
                if( diff > 0 )
                {
                    alpha = ( 0.00999999f - diff ) / 0.00999999f;
                    if( letOffset.Length() > float.Epsilon )
                    {
                        letOffset.Normalize();
                        letOffset.X *= fLetterHeight;
                        letOffset.Y *= fLetterHeight;
                    }
                }
                else
                {
                    alpha = 1.0f;
                    letOffset.Normalize();
                    letOffset.X *= fLetterHeight;
                    letOffset.Y *= fLetterHeight;
                }
                if( alpha != _letterMaterial.Alpha )
                {
                    _letterMaterial.Alpha = alpha;
                    device.Material = _letterMaterial;
                }
                v.Y = axisScale;
                v = Vector3.TransformCoordinate( v, matLocalToWorld );
                VMat.M43 = viewport.M13 * v.X + viewport.M23 * v.Y + viewport.M33 * v.Z + viewport.M43;

                v = fp.CameraParameters.WorldToScreen( v );

                VMat.M41 = (float)Math.Round( v.X ) + halfTexel + letOffset.X;
                VMat.M42 = (float)Math.Round( v.Y ) + halfTexel - letOffset.Y;
                device.WorldTransform = VMat;
                // Vertices 4 to 7 sample the middle third of the texture.
                device.DrawPrimitives( PrimitiveType.TriangleStrip, 4, 2 );
            }
            {
                // Z letter: same steps, with the unit Z direction.
                v.Z = 1.0f;
                v.X = v.Y = 0.0f;
                Vector3 vScreen;
                Vector3.Transform( ref v, ref viewport, out vScreen );
                letOffset.X = vScreen.X - vCenter.X;
                letOffset.Y = vScreen.Y - vCenter.Y;
                float diff = Math.Abs( vScreen.Z - vCenter.Z ) - 0.99f;
                if( diff > 0 )
                {
                    alpha = ( 0.00999999f - diff ) / 0.00999999f;
                    if( letOffset.Length() > float.Epsilon )
                    {
                        letOffset.Normalize();
                        letOffset.X *= fLetterHeight;
                        letOffset.Y *= fLetterHeight;
                    }
                }
                else
                {
                    alpha = 1.0f;
                    letOffset.Normalize();
                    letOffset.X *= fLetterHeight;
                    letOffset.Y *= fLetterHeight;
                }
                if( alpha != _letterMaterial.Alpha )
                {
                    _letterMaterial.Alpha = alpha;
                    device.Material = _letterMaterial;
                }
                v.Z = axisScale;
                v = Vector3.TransformCoordinate( v, matLocalToWorld );
                VMat.M43 = viewport.M13 * v.X + viewport.M23 * v.Y + viewport.M33 * v.Z + viewport.M43;

                v = fp.CameraParameters.WorldToScreen( v );

                VMat.M41 = (float)Math.Round( v.X ) + halfTexel + letOffset.X;
                VMat.M42 = (float)Math.Round( v.Y ) + halfTexel - letOffset.Y;
                device.WorldTransform = VMat;
                // Vertices 8 to 11 sample the last third of the texture.
                device.DrawPrimitives( PrimitiveType.TriangleStrip, 8, 2 );
            }
            #endregion

            // The inherited states are handed back unchanged.
            return inheritedStates;
        }
        /// <summary>
        /// Named device buffers are created or reused and built only when not yet built, so
        /// repeated calls skip that work. The letter image, however, is loaded from resources and
        /// pushed into the texture on every call.
        /// </summary>
        public override void BuildRenderObjects()
        {
            if( _verticesAxes == null )
                _verticesAxes = Device.GetOrCreateVertexBuffer( "vb cs_axes" );
            if( !_verticesAxes.IsBuilt )
                _verticesAxes.Build( s_vCS );

            if( _verticesLetters == null )
                _verticesLetters = Device.GetOrCreateVertexBuffer( "vb cs_letters" );
            if( !_verticesLetters.IsBuilt )
                _verticesLetters.Build( s_vLetter );
            var imgSource = ImageHelper.LoadCurrentImageFromResources( IconSet.XYZ_axes16 );

            if( _letterTexture == null )
                _letterTexture = Device.GetOrCreateTexture( IconSet.XYZ_axes16.ResourceId.ToString() );
            _letterTexture.Load( imgSource, true, false );
            // The texture height becomes the letter size in pixels, at least 1 so a zero-height
            // texture never gives a zero scale.
            fLetterHeight = Math.Max( 1, _letterTexture.Height );

        }
        /// <summary>
        /// Each resource is released and its field set to null, which makes Render skip drawing and
        /// lets BuildRenderObjects recreate everything.
        /// </summary>
        public override void DestroyRenderObjects()
        {
            if( _verticesAxes != null )
            {
                Device.Resources.ReleaseResourceObject( _verticesAxes );
                _verticesAxes = null;
            }
            if( _verticesLetters != null )
            {
                Device.Resources.ReleaseResourceObject( _verticesLetters );
                _verticesLetters = null;
            }
            if( _letterTexture != null )
            {
                Device.Resources.ReleaseResourceObject( _letterTexture );
                _letterTexture = null;
            }
        }

        public override void Dispose()
        {
            DestroyRenderObjects();
            base.Dispose();
        }
        #region static vertices
        /// <summary>
        /// Three segments from the origin to unit points: X red, Y green, Z blue.
        /// </summary>
        private static PosAndColor[] s_vCS = new[]
        {
            new PosAndColor { Color = Color.Red, Position = new Vector3( 0, 0, 0 )},
            new PosAndColor { Color = Color.Red, Position = new Vector3( 1, 0, 0 )},
            new PosAndColor { Color = Color.Green, Position = new Vector3( 0, 0, 0 )},
            new PosAndColor { Color = Color.Green, Position = new Vector3( 0, 1, 0 )},
            new PosAndColor { Color = Color.Blue, Position = new Vector3( 0, 0, 0 )},
            new PosAndColor { Color = Color.Blue, Position = new Vector3( 0, 0, 1 )},
        };
        /// <summary>
        /// Three unit quads in triangle-strip order; each samples one third of the texture width,
        /// in X, Y, Z order, matching the start vertices 0, 4 and 8 used in Render.
        /// </summary>
        private static PosAndTexture[] s_vLetter = new[]
        {
            new PosAndTexture { Position = new Vector3(  0.5f, -0.5f, 0 ), TextureCoord = new Vector2( 0.33333334f, 0 ) },
            new PosAndTexture { Position = new Vector3( -0.5f, -0.5f, 0 ), TextureCoord = new Vector2( 0,       0 ) },
            new PosAndTexture { Position = new Vector3(  0.5f,  0.5f, 0 ), TextureCoord = new Vector2( 0.33333334f, 1 ) },
            new PosAndTexture { Position = new Vector3( -0.5f,  0.5f, 0 ), TextureCoord = new Vector2( 0,       1 ) },

            new PosAndTexture { Position = new Vector3(  0.5f, -0.5f, 0 ), TextureCoord = new Vector2( 0.6666667f, 0 ) },
            new PosAndTexture { Position = new Vector3( -0.5f, -0.5f, 0 ), TextureCoord = new Vector2( 0.33333334f, 0 ) },
            new PosAndTexture { Position = new Vector3(  0.5f,  0.5f, 0 ), TextureCoord = new Vector2( 0.6666667f, 1 ) },
            new PosAndTexture { Position = new Vector3( -0.5f,  0.5f, 0 ), TextureCoord = new Vector2( 0.33333334f, 1 ) },

            new PosAndTexture { Position = new Vector3(  0.5f, -0.5f, 0 ), TextureCoord = new Vector2( 1, 0 ) },
            new PosAndTexture { Position = new Vector3( -0.5f, -0.5f, 0 ), TextureCoord = new Vector2( 0.6666667f, 0 ) },
            new PosAndTexture { Position = new Vector3(  0.5f,  0.5f, 0 ), TextureCoord = new Vector2( 1, 1 ) },
            new PosAndTexture { Position = new Vector3( -0.5f,  0.5f, 0 ), TextureCoord = new Vector2( 0.6666667f, 1 ) },
        };
        /// <summary>
        /// LessEqual depth test without depth writes, so letters are hidden by nearer geometry yet
        /// never hide anything drawn after them; stencil is off.
        /// </summary>
        static DepthStencilConfig s_depthStencilConfigLetter = new DepthStencilConfig
        {
            DepthEnable = true,
            DepthWriteEnable = false,
            DepthFunc = CompareFunc.LessEqual,
            StencilEnable = false,
            StencilReadMask = 0xff,
            StencilWriteMask = 0xff,
            StencilOpCW = new DepthStencilOp
            {
                CompareFunc = CompareFunc.Always,
                DepthFailOp = StencilFunc.Keep,
                FailOp = StencilFunc.Keep,
                PassOp = StencilFunc.Keep,
            },
            StencilOpCCW = new DepthStencilOp
            {
                CompareFunc = CompareFunc.Always,
                DepthFailOp = StencilFunc.Keep,
                FailOp = StencilFunc.Keep,
                PassOp = StencilFunc.Keep,
            }
        };
        #endregion
    }

}
