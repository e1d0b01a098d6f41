/*
 * Bit flags naming pieces of device render state, as passed to and returned from
 * IRenderTarget.Render. Pipeline state uses bits 0 to 14 and textures bits 16 to 23; the aliases
 * reuse these bits rather than adding new ones.
 */
using System;

namespace Jalvador.Lib3D.Render
{
	[Flags]
	public enum DeviceState
	{
		/// <summary>
		/// This is zero, so HasFlag(None) is true for any value; test other bits with &amp;
		/// instead.
		/// </summary>
		None = 0,
		DepthStencilState = 1 << 0,
		BlendState = 1 << 1,
		Material = 1 << 2,
		MaterialFactors = 1 << 3,
		LightingEnable = 1 << 4,
		FillMode = 1 << 5,
		GlobalAmbient = 1 << 6,
		SmoothShading = 1 << 7,
		Cull = 1 << 8,
		WorldTransform = 1 << 9,
		ViewTransform = 1 << 10,
		ProjectionTransform = 1 << 11,
		TextureTransform = 1 << 12,
		VertexColor = 1 << 13,
		PixelShader = 1 << 14,
		TextureStart = 1 << 16,
		TextureEmissive = TextureStart,
		TextureAmbient = 1 << 17,
		TextureDiffuse = 1 << 18,
		TextureSpecular = 1 << 19,
		TextureSpecPower = 1 << 20,
		TextureBumpMap = 1 << 21,
		TextureShadowMap = 1 << 22,
		TextureCubeMap = 1 << 23,
		Texture0 = TextureEmissive,
		Texture1 = TextureAmbient,
		Texture2 = TextureDiffuse,
		Texture3 = TextureSpecular,
		Texture4 = TextureSpecPower,
		Texture5 = TextureBumpMap,
		Clear = None,
		ZBufferWriteEnable = DepthStencilState,
		Lighting = LightingEnable,
		FaceCull = Cull,
		/// <summary>
		/// Both rasterizer bits together: 32 | 256 = 288.
		/// </summary>
		RasterizerState = FillMode | Cull,
		// names the plug-ins' render targets use
		EnableBlend = BlendState,
		BlendAlphaEnable = BlendState,
		/// <summary>
		/// Alias names do not encode on or off: DepthWriteDisable, ZWriteEnable and RS_DepthTest
		/// are all bit 0.
		/// </summary>
		DepthWriteDisable = DepthStencilState,
		RS_DepthTest = DepthStencilState,
		DisableCulling = Cull,
		CullMode = Cull,
		RSCull = Cull,
		RS_CullMode = Cull,
		LightingDisable = LightingEnable,
		RS_Lighting = LightingEnable,
		RS_AntiAliased = RasterizerState,
		Transformation = WorldTransform,
		Transform = WorldTransform,
		ZWriteEnable = DepthStencilState,
		TSS_TextureTransform = TextureTransform,
		TextureAny = TextureEmissive | TextureAmbient | TextureDiffuse | TextureSpecular | TextureSpecPower | TextureBumpMap | TextureShadowMap | TextureCubeMap,
		/// <summary>
		/// Bits 0 to 27 set (0x0FFFFFFF), which covers every defined bit up to TextureCubeMap at
		/// bit 23.
		/// </summary>
		All = (1 << 28) - 1,
	}
}
