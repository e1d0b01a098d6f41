/*
 * Device-side form of an ObjectMaterial. Build loads its textures once, using paths relative to
 * the material's file path. Set or SetMerged then put the material colours and all six texture
 * slots on the device. Set uses the stored colours, raised to white where a texture is present but
 * the colour is black, while SetMerged lets an override replace chosen components. Validity
 * reports which texture slots are filled, and Dispose releases the textures so Build can run
 * again.
 */
using System;
using Jalvador.SharedLibrary;
using Jalvador.MathLib;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System.IO;
using Device = Jalvador.Lib3D.Render.RenderDevice;
using static Jalvador.Lib3D.Render.RenderDevice;

namespace Jalvador.Lib3D.Render
{
    public class RenderMaterial : IDeviceResource
    {
        /// <summary>
        /// Always includes Clear, plus one flag per loaded texture; e.g. only a diffuse texture
        /// gives Clear | Texture2.
        /// </summary>
        public DeviceState Validity
        {
            get
            {
                return DeviceState.Clear |
                       (_textureEmissive != null ? DeviceState.Texture0 : 0) |
                       (_textureAmbient != null ? DeviceState.Texture1 : 0) |
                       (_textureDiffuse != null ? DeviceState.Texture2 : 0) |
                       (_textureSpecular != null ? DeviceState.Texture3 : 0) |
                       (_textureSpecularHighlight != null ? DeviceState.Texture4 : 0) |
                       (_textureBump != null ? DeviceState.Texture5 : 0);
            }
        }
        IRenderTexture _textureEmissive;
        IRenderTexture _textureAmbient;
        IRenderTexture _textureDiffuse;
        IRenderTexture _textureSpecular;
        IRenderTexture _textureSpecularHighlight;
        IRenderTexture _textureBump;

        ObjectMaterial _dataSource;

        private bool _isBuilt;

        public string Name
        {
            get { return _dataSource?.Name; }
        }

        RenderDevice _device;
        /// <summary>
        /// Maps texture v to 1 − v (scale y by −1, then move up by 1); each SetTextures call sets
        /// it as the texture transform.
        /// </summary>
        public static readonly Matrix s_matFlipY;
        public RenderMaterial( RenderDevice	device )
		{
            _device = device;
        }

        /// <summary>
        /// Ignored once built, so a later ObjectMaterial takes effect only after Dispose.
        /// </summary>
        public void Build( ObjectMaterial om )
        {
            if( !_isBuilt )
            {
                _dataSource = om;
                _textureEmissive = LoadTextureFromFile( om.FilePath, om.EmissiveTexture, _device.settings.UseSRgb );
                _textureAmbient = LoadTextureFromFile( om.FilePath, om.DiffuseTexture, _device.settings.UseSRgb );
                _textureDiffuse = LoadTextureFromFile( om.FilePath, om.DiffuseTexture, _device.settings.UseSRgb );
                // Specular, highlight and bump maps always load without sRGB; only the colour
                // textures follow the device's sRGB setting.
                _textureSpecular = LoadTextureFromFile( om.FilePath, om.SpecularTextureMap, false );
                _textureSpecularHighlight = LoadTextureFromFile( om.FilePath, om.SpecularHighlightTextureMap, false );
                _textureBump = LoadTextureFromFile( om.FilePath, om.BumpTextureMap, false );
                _isBuilt = true;
            }
        }

        /// <summary>
        /// Returns null for a null or empty file name. Relative names are joined to path when path
        /// is set. Any exception during creation or loading releases the texture, logs the message
        /// as a critical error and returns null, so the slot stays empty instead of the error
        /// propagating.
        /// </summary>
        private IRenderTexture LoadTextureFromFile( string	path,
                                                    string	fileName,
                                                    bool	sRGB )
        {
            IRenderTexture texture = null;
            if( !string.IsNullOrEmpty( fileName ) )
            {
                fileName = System.IO.Path.IsPathRooted(fileName) || string.IsNullOrEmpty(path) ?
                    fileName : System.IO.Path.Combine(path, fileName);

                try
                {
                    texture = _device.GetOrCreateTexture( fileName );
                    texture.Load( fileName, sRGB, false );
                }
                catch( Exception e )
                {
                    DisposeTexture( ref texture );
                    Logger.LogMessage( LogMessageType.CriticalError, e.Message );
                }

            }
            return texture;
        }

        static RenderMaterial()
        {
            s_matFlipY = Matrix.Scaling(1f, -1f, 1f);
            s_matFlipY.TranslationVector = new Vector3(0f, 1f, 0f);
        }

        /// <summary>
        /// Picks the device material from components. None uses the stored material, all flags of
        /// All use overwriteMaterial alone, and any other mix merges the chosen components into the
        /// stored material. Without a stored material, None leaves the device material unchanged,
        /// and other mixes merge into the device's current material. Textures are bound in every
        /// case, and unlike Set, black colours are not raised to white.
        /// </summary>
        public void SetMerged( ref Material overwriteMaterial, Material.Component components )
        {
            if( _dataSource.Material != null )
            {
                if( components == Material.Component.None )
                    _device.Material = _dataSource.Material.Value;
                else if( (components & Material.Component.All) == Material.Component.All)
                {
                    _device.Material = overwriteMaterial;
                }
                else
                    _device.Material = _dataSource.Material.Value.MergeWith( ref overwriteMaterial, components );
            }
            else if( components != Material.Component.None )
            {
                if ((components & Material.Component.All) == Material.Component.All)
                    _device.Material = overwriteMaterial;
                else
                    _device.Material = _device.Material.MergeWith(ref overwriteMaterial, components);
            }

            SetTextures();
        }

        /// <summary>
        /// A black colour becomes white only where the matching texture is loaded; e.g. a diffuse
        /// texture with black diffuse gets white, while red diffuse stays red. Alpha and Power are
        /// never changed. Without a stored material, the device material is left as it is but
        /// textures are still bound.
        /// </summary>
        public void Set()
        {
            if( _dataSource.Material != null )
            {
                var newMaterial = _dataSource.Material.Value;

                if(_textureEmissive != null && newMaterial.Emissive == Color3.Black)
                    newMaterial.Emissive = Color3.White;

                if (_textureAmbient != null && newMaterial.Ambient == Color3.Black)
                    newMaterial.Ambient = Color3.White;
                if (_textureDiffuse != null && newMaterial.Diffuse == Color3.Black)
                    newMaterial.Diffuse = Color3.White;
                if (_textureSpecular != null && newMaterial.Specular == Color3.Black)
                    newMaterial.Specular = Color3.White;

                _device.Material = newMaterial;
            }

            SetTextures();
        }

        /// <summary>
        /// Passes every slot, null ones included, and resets the texture transform to the v flip
        /// each time.
        /// </summary>
        private void SetTextures()
        {
            _device.SetTexture( TextureEmissive, _textureEmissive );
            _device.SetTexture( TextureAmbient, _textureAmbient );
            _device.SetTexture( TextureDiffuse, _textureDiffuse );
            _device.SetTexture( TextureSpecular, _textureSpecular );
            _device.SetTexture( TextureSpecularPower, _textureSpecularHighlight );
            _device.SetTexture( TextureBumpMap, _textureBump );

            _device.TextureTransform = s_matFlipY;
        }

        #region IDisposable Members

        public bool IsBuilt
        {
            get
            {
                return _isBuilt;
            }
        }

        /// <summary>
        /// Also clears the data source and the built flag, so Build accepts a new ObjectMaterial
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            DisposeTexture( ref _textureEmissive );
            DisposeTexture( ref _textureAmbient );
            DisposeTexture( ref _textureBump );
            DisposeTexture( ref _textureDiffuse );
            DisposeTexture( ref _textureSpecular );
            DisposeTexture( ref _textureSpecularHighlight );

            _dataSource = null;
            _isBuilt = false;

        }

        private void DisposeTexture( ref IRenderTexture texture)
        {
            if(texture != null)
            {
                _device.Resources.ReleaseResourceObject(texture);
                texture = null;
            }
        }

        #endregion

    }
}
