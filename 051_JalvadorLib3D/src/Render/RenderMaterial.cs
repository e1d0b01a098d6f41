/*
 * Turns a model material into device state. Build loads the material's bump, diffuse, specular and
 * specular-highlight textures once, and Set or SetMerged then puts the material and those four
 * textures on the device. Set and SetMerged read the material given to Build, so Build must come
 * first. Dispose releases the textures and lets Build run again.
 */
using System;
using Jalvador.Lib3D.Render;
using Jalvador.Lib3D.Model;
using SharpDX;
using System.IO;

namespace Jalvador.Lib3D.Render
{
	public class RenderMaterial : IDeviceResource, IDisposable
	{
		// array of states that can be changed by this class
		public const DeviceState Validity = DeviceState.Material | DeviceState.Texture0 | DeviceState.Texture1 | 
			DeviceState.Texture2 | DeviceState.Texture3;

		// a matrix that is used to flip Y file of texture coordinates upside down
		private static Matrix s_matFlipY;

		private RenderDevice _device;

		IRenderTexture _textureBump = null;
		IRenderTexture _textureDiffuse = null;
		IRenderTexture _textureSpecular = null;
		IRenderTexture _textureSpecularHighlight = null;

		private ObjectMaterial _dataSource;
		private bool _isBuilt = false;

		public RenderMaterial(RenderDevice device)
		{
			_device = device;
		}

		/// <summary>
		/// Only the first call after construction or Dispose has an effect; later calls keep the
		/// earlier material and textures.
		/// </summary>
		public void Build(ObjectMaterial om)
		{
			if (!_isBuilt)
			{
				_dataSource = om;

				_textureBump = LoadTextureFromFile(om.FilePath, om.BumpTextureMap, sRGB: false);
				// Only the diffuse map follows the device's sRGB setting; the other maps are
				// loaded as linear data.
				_textureDiffuse = LoadTextureFromFile(om.FilePath, om.DiffuseTexture, sRGB: _device.settings.UseSRgb);
				_textureSpecular = LoadTextureFromFile(om.FilePath, om.SpecularTextureMap, sRGB: false);
				_textureSpecularHighlight = LoadTextureFromFile(om.FilePath, om.SpecularHighlightTextureMap, sRGB: false);

				_isBuilt = true;
			}
		}

		private IRenderTexture LoadTextureFromFile(string path, string fileName, bool sRGB)
		{
			IRenderTexture texture = null;
			// A null or empty name yields a null texture; relative names resolve against the
			// material's FilePath.
			if (!String.IsNullOrEmpty(fileName))
			{
				fileName = Path.IsPathRooted(fileName) ? fileName : Path.Combine(path, fileName);
				texture = _device.GetOrCreateTexture(fileName);
				texture.Load(fileName, sRGB);
			}
			return texture;
		}

		static RenderMaterial()
		{
			s_matFlipY = Matrix.Scaling(1, -1, 1);
			// Scaling Y by -1 and then translating by 1 maps v to 1 - v, so v = 0.25 becomes 0.75.
			s_matFlipY.TranslationVector = new Vector3(0, 1, 0);
		}

		public void SetMerged(ref Material overwriteMaterial, Material.Component components)
		{
			if (_dataSource.Material != null)
			{
				// With no components the file's material is used as is; with all components the
				// override replaces it; otherwise MergeWith combines the chosen components.
				if (components == 0)
				{
					_device.Material = _dataSource.Material.Value;
				}
				else
				{
					if ((components & Material.Component.All) == Material.Component.All)
					{
						_device.Material = overwriteMaterial;
					}
					else
					{
						_device.Material = _dataSource.Material.Value.MergeWith(ref overwriteMaterial, components);
					}
				}
			}
			// MTL file doesn't supply any material info, we'll use default material.
			else
			{
				// Without a file material, zero components leave the device material untouched,
				// and partial components merge into whatever material is current.
				if (components != 0)
				{
					if ((components & Material.Component.All) == Material.Component.All)
					{
						_device.Material = overwriteMaterial;
					}
					else
					{
						_device.Material = _device.Material.MergeWith(ref overwriteMaterial, components);
					}
				}
			}
			SetTextures();
		}

		public void Set()
		{
			if (_dataSource.Material != null)
			{
				_device.Material = _dataSource.Material.Value;
			}
			SetTextures();
		}

		private void SetTextures()
		{
			// Slots 0 to 3 hold diffuse, bump, specular and specular highlight; missing maps are
			// passed as null.
			_device.SetTexture(0, _textureDiffuse);
			_device.SetTexture(1, _textureBump);
			_device.SetTexture(2, _textureSpecular);
			_device.SetTexture(3, _textureSpecularHighlight);
			_device.TextureTransform = s_matFlipY;
		}

		#region IDeviceResource implementation
		public bool IsBuilt
		{
			get { return _isBuilt; }
		}
		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			DisposeTexture(ref _textureBump);
			DisposeTexture(ref _textureDiffuse);
			DisposeTexture(ref _textureSpecular);
			DisposeTexture(ref _textureSpecularHighlight);

			_dataSource = null;
			_isBuilt = false;
		}

		private void DisposeTexture(ref IRenderTexture texture)
		{
			if (texture != null)
			{
				_device.Resources.ReleaseResourceObject(texture);
				texture = null;
			}
		}
		#endregion
	}
}
