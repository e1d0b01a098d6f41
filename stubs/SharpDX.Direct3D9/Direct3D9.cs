// Stand-in for SharpDX.Direct3D9 (not served): only the types and members that JalvadorLib3D calls.
// There is no Direct3D 9 on these machines: creating Direct3D throws, so the renderer cannot start here.
using System;
using System.IO;

namespace SharpDX.Direct3D9
{
    public enum Format { Unknown = 0, A8R8G8B8 = 21, X8R8G8B8 = 22, A8B8G8R8 = 32, X8B8G8R8 = 33, D24S8 = 75, D16 = 80, Index16 = 101, Index32 = 102 }
    [Flags] public enum Usage { None = 0, RenderTarget = 0x1, DepthStencil = 0x2, WriteOnly = 0x8, Dynamic = 0x200, AutoGenerateMipMap = 0x400 }
    public enum Pool { Default = 0, Managed = 1, SystemMemory = 2, Scratch = 3 }
    [Flags] public enum LockFlags { None = 0, ReadOnly = 0x10, Discard = 0x2000, NoOverwrite = 0x1000 }
    [Flags] public enum CreateFlags { None = 0, FpuPreserve = 0x2, Multithreaded = 0x4, HardwareVertexProcessing = 0x40 }
    [Flags] public enum ClearFlags { None = 0, Target = 1, ZBuffer = 2, Stencil = 4 }
    public enum DeviceType { Hardware = 1, Reference = 2, Software = 3 }
    public enum MultisampleType { None = 0, NonMaskable = 1, TwoSamples = 2, FourSamples = 4, EightSamples = 8, SixteenSamples = 16 }
    public enum SwapEffect { Discard = 1, Flip = 2, Copy = 3 }
    [Flags] public enum PresentInterval { Default = 0, One = 1, Immediate = unchecked((int)0x80000000) }
    public enum CubeMapFace { PositiveX = 0, NegativeX = 1, PositiveY = 2, NegativeY = 3, PositiveZ = 4, NegativeZ = 5 }
    public enum PrimitiveType { PointList = 1, LineList = 2, LineStrip = 3, TriangleList = 4, TriangleStrip = 5, TriangleFan = 6 }
    public enum FillMode { Point = 1, Wireframe = 2, Solid = 3 }
    public enum ShadeMode { Flat = 1, Gouraud = 2, Phong = 3 }
    public enum LightType { Point = 1, Spot = 2, Directional = 3 }
    public enum Compare { Never = 1, Less = 2, Equal = 3, LessEqual = 4, Greater = 5, NotEqual = 6, GreaterEqual = 7, Always = 8 }
    public enum StencilOperation { Keep = 1, Zero = 2, Replace = 3, IncrementSaturate = 4, DecrementSaturate = 5, Invert = 6, Increment = 7, Decrement = 8 }
    public enum Cull { None = 1, Clockwise = 2, Counterclockwise = 3 }
    public enum Blend { Zero = 1, One = 2, SourceColor = 3, InverseSourceColor = 4, SourceAlpha = 5, InverseSourceAlpha = 6, DestinationAlpha = 7, InverseDestinationAlpha = 8, DestinationColor = 9, InverseDestinationColor = 10, SourceAlphaSaturated = 11, BlendFactor = 14, InverseBlendFactor = 15 }
    public enum BlendOperation { Add = 1, Subtract = 2, ReverseSubtract = 3, Minimum = 4, Maximum = 5 }
    [Flags] public enum ColorWriteEnable { Red = 1, Green = 2, Blue = 4, Alpha = 8, All = 15 }
    public enum TransformState { View = 2, Projection = 3, Texture0 = 16, World = 256 }
    public enum TextureStage { TextureTransformFlags = 24 }
    [Flags] public enum TextureTransform { Disable = 0, Count1 = 1, Count2 = 2, Count3 = 3, Count4 = 4, Projected = 256 }
    public enum TextureAddress { Wrap = 1, Mirror = 2, Clamp = 3, Border = 4, MirrorOnce = 5 }
    public enum TextureFilter { None = 0, Point = 1, Linear = 2, Anisotropic = 3 }
    public enum ImageFileFormat { Bmp = 0, Jpg = 1, Tga = 2, Png = 3, Dds = 4 }
    [Flags] public enum StreamSource { IndexedData = 0x40000000, InstanceData = unchecked((int)0x80000000) }
    [Flags] public enum VertexFormat { None = 0, Position = 0x2, Normal = 0x10, Diffuse = 0x40, Texture1 = 0x100 }
    public enum DeclarationMethod : byte { Default = 0 }
    public enum DeclarationType : byte { Float1 = 0, Float2 = 1, Float3 = 2, Float4 = 3, Color = 4, UByte4 = 5, Short2 = 6, Short4 = 7, UByte4N = 8, Short2N = 9, Short4N = 10, UShort2N = 11, UShort4N = 12, UDec3 = 13, Dec3N = 14, HalfTwo = 15, HalfFour = 16, Unused = 17 }
    public enum DeclarationUsage : byte { Position = 0, BlendWeight = 1, BlendIndices = 2, Normal = 3, PointSize = 4, TextureCoordinate = 5, Tangent = 6, BiNormal = 7, TessellateFactor = 8, PositionT = 9, Color = 10, Fog = 11, Depth = 12, Sample = 13 }
    public enum RenderState
    {
        ZEnable = 7, FillMode = 8, ShadeMode = 9, ZWriteEnable = 14, SourceBlend = 19, DestinationBlend = 20, CullMode = 22,
        ZFunc = 23, AlphaBlendEnable = 27, StencilEnable = 52, StencilFail = 53, StencilZFail = 54, StencilPass = 55,
        StencilFunc = 56, StencilMask = 58, StencilWriteMask = 59, Lighting = 137, Ambient = 139, NormalizeNormals = 143,
        CcwStencilFail = 186, CcwStencilZFail = 187, CcwStencilPass = 188, CcwStencilFunc = 189, ColorWriteEnable = 168,
        BlendOperation = 171, SRGBWriteEnable = 194, SeparateAlphaBlendEnable = 206, SourceBlendAlpha = 207,
        DestinationBlendAlpha = 208, BlendOperationAlpha = 209,
    }
    public enum SamplerState { AddressU = 1, AddressV = 2, AddressW = 3, BorderColor = 4, MagFilter = 5, MinFilter = 6, MipFilter = 7, SRGBTexture = 11 }

    public struct VertexElement
    {
        public short Stream;
        public short Offset;
        public DeclarationType Type;
        public DeclarationMethod Method;
        public DeclarationUsage Usage;
        public byte UsageIndex;

        public VertexElement(short stream, short offset, DeclarationType type, DeclarationMethod method, DeclarationUsage usage, byte usageIndex)
        {
            Stream = stream; Offset = offset; Type = type; Method = method; Usage = usage; UsageIndex = usageIndex;
        }

        public static readonly VertexElement VertexDeclarationEnd = new VertexElement(255, 0, DeclarationType.Unused, DeclarationMethod.Default, DeclarationUsage.Position, 0);
    }

    public struct Light
    {
        public LightType Type;
        public Color4 Diffuse;
        public Color4 Specular;
        public Color4 Ambient;
        public Vector3 Position;
        public Vector3 Direction;
        public float Range;
    }

    public struct Material
    {
        public Color4 Diffuse;
        public Color4 Ambient;
        public Color4 Specular;
        public Color4 Emissive;
        public float Power;
    }

    public struct SurfaceDescription
    {
        public Format Format;
        public int Width;
        public int Height;
        public MultisampleType MultiSampleType;
        public int MultiSampleQuality;
    }

    public struct DisplayMode
    {
        public int Width, Height;
        public Format Format;
    }

    public class PresentParameters
    {
        public PresentParameters(int backBufferWidth, int backBufferHeight) { BackBufferWidth = backBufferWidth; BackBufferHeight = backBufferHeight; }
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public Format BackBufferFormat { get; set; }
        public bool Windowed { get; set; }
        public IntPtr DeviceWindowHandle { get; set; }
        public SwapEffect SwapEffect { get; set; }
        public PresentInterval PresentationInterval { get; set; }
        public MultisampleType MultiSampleType { get; set; }
        public int MultiSampleQuality { get; set; }
    }

    public class Capabilities
    {
        public Version PixelShaderVersion { get; } = new Version(0, 0);
        public Version VertexShaderVersion { get; } = new Version(0, 0);
    }

    public class AdapterDetails
    {
        public string Description { get; set; }
        public int DeviceId { get; set; }
        public string DeviceName { get; set; }
        public string Driver { get; set; }
        public int Revision { get; set; }
        public int SubsystemId { get; set; }
        public int VendorId { get; set; }
        public bool Certified { get; set; }
        public Version DriverVersion { get; set; }
    }

    public class AdapterInformation
    {
        public AdapterDetails Details { get; } = new AdapterDetails();
        public DisplayMode CurrentDisplayMode { get; set; }
    }

    public class Direct3D : ComObject
    {
        public Direct3D() { throw new NotSupportedException("Direct3D 9 is not available on this host"); }
        public System.Collections.Generic.IList<AdapterInformation> Adapters { get; } = new AdapterInformation[0];
        public bool CheckDeviceMultisampleType(int adapter, DeviceType deviceType, Format surfaceFormat, bool windowed, MultisampleType multisampleType, out int qualityLevels)
        {
            qualityLevels = 0;
            return false;
        }
    }

    public class Direct3DEx : Direct3D
    {
    }

    public class Resource : ComObject
    {
    }

    public class Surface : Resource
    {
        public SurfaceDescription Description { get; set; }
        public static Surface CreateRenderTarget(Device device, int width, int height, Format format, MultisampleType multisampleType, int multisampleQuality, bool lockable) { throw new NotSupportedException(); }
        public static Surface CreateDepthStencil(Device device, int width, int height, Format format, MultisampleType multisampleType, int multisampleQuality, bool discard) { throw new NotSupportedException(); }
        public static void ToFile(Surface surface, string fileName, ImageFileFormat format, Rectangle rectangle) { throw new NotSupportedException(); }
        public DataRectangle LockRectangle(Rectangle rect, LockFlags flags, out DataStream stream) { throw new NotSupportedException(); }
        public void UnlockRectangle() { }
    }

    public class BaseTexture : Resource
    {
        public void GenerateMipSubLevels() { }
    }

    public class Texture : BaseTexture
    {
        public Texture(Device device, int width, int height, int levelCount, Usage usage, Format format, Pool pool) { throw new NotSupportedException(); }
        public Texture(Device device, int width, int height, int levelCount, Usage usage, Format format, Pool pool, ref IntPtr sharedHandle) { throw new NotSupportedException(); }
        public Surface GetSurfaceLevel(int level) { throw new NotSupportedException(); }
        public DataRectangle LockRectangle(int level, Rectangle rect, LockFlags flags, out DataStream stream) { throw new NotSupportedException(); }
        public void UnlockRectangle(int level) { }
    }

    public class CubeTexture : BaseTexture
    {
        public CubeTexture(Device device, int edgeLength, int levelCount, Usage usage, Format format, Pool pool) { throw new NotSupportedException(); }
        public DataRectangle LockRectangle(CubeMapFace faceType, int level, Rectangle rect, LockFlags flags, out DataStream stream) { throw new NotSupportedException(); }
        public void UnlockRectangle(CubeMapFace faceType, int level) { }
    }

    public class VertexBuffer : Resource
    {
        public VertexBuffer(Device device, int sizeInBytes, Usage usage, VertexFormat format, Pool pool) { throw new NotSupportedException(); }
        public DataStream Lock(int offsetToLock, int sizeToLock, LockFlags lockFlags) { throw new NotSupportedException(); }
        public void Unlock() { }
    }

    public class IndexBuffer : Resource
    {
        public IndexBuffer(Device device, int sizeInBytes, Usage usage, Pool pool, bool sixteenBit) { throw new NotSupportedException(); }
        public DataStream Lock(int offsetToLock, int sizeToLock, LockFlags lockFlags) { throw new NotSupportedException(); }
        public void Unlock() { }
    }

    public class VertexDeclaration : ComObject
    {
        public VertexDeclaration(Device device, VertexElement[] elements) { throw new NotSupportedException(); }
    }

    public class ShaderBytecode : DisposeBase
    {
        public ShaderBytecode(Stream stream) { Data = new byte[stream.Length]; stream.Read(Data, 0, Data.Length); }
        public byte[] Data { get; }
        protected override void Dispose(bool disposing) { }
    }

    public class VertexShader : ComObject
    {
        public VertexShader(Device device, ShaderBytecode function) { throw new NotSupportedException(); }
    }

    public class PixelShader : ComObject
    {
        public PixelShader(Device device, ShaderBytecode function) { throw new NotSupportedException(); }
    }

    public class Device : ComObject
    {
        public Device(Direct3D direct3D, int adapter, DeviceType deviceType, IntPtr controlHandle, CreateFlags createFlags, params PresentParameters[] presentParameters) { throw new NotSupportedException(); }
        public Capabilities Capabilities { get; } = new Capabilities();
        public bool SoftwareVertexProcessing { get; set; }
        public Surface DepthStencilSurface { get; set; }
        public Viewport Viewport { get; set; }
        public VertexShader VertexShader { get; set; }
        public PixelShader PixelShader { get; set; }
        public VertexDeclaration VertexDeclaration { get; set; }
        public IndexBuffer Indices { get; set; }
        public Material Material { get; set; }

        public void Reset(params PresentParameters[] presentationParameters) { }
        public void SetRenderState(RenderState state, bool value) { }
        public void SetRenderState(RenderState state, int value) { }
        public void SetRenderState<T>(RenderState state, T value) where T : struct { }
        public int GetRenderState(RenderState state) { return 0; }
        public T GetRenderState<T>(RenderState state) where T : struct { return default(T); }
        public void SetTransform(TransformState state, Matrix matrix) { }
        public void EnableLight(int index, bool enable) { }
        public bool IsLightEnabled(int index) { return false; }
        public void SetLight(int index, ref Light light) { }
        public Surface GetRenderTarget(int index) { throw new NotSupportedException(); }
        public void SetRenderTarget(int index, Surface surface) { }
        public void SetStreamSource(int stream, VertexBuffer streamData, int offsetInBytes, int stride) { }
        public void GetStreamSource(int stream, out VertexBuffer streamData, out int offsetInBytes, out int stride) { streamData = null; offsetInBytes = 0; stride = 0; }
        public void SetStreamSourceFrequency(int stream, int frequency, StreamSource source) { }
        public void SetVertexShaderConstant(int startRegister, Matrix data) { }
        public void SetVertexShaderConstant(int startRegister, float[] data) { }
        public void SetPixelShaderConstant(int startRegister, float[] data) { }
        public float[] GetVertexShaderFloatConstant(int startRegister, int count) { return new float[count * 4]; }
        public float[] GetPixelShaderFloatConstant(int startRegister, int count) { return new float[count * 4]; }
        public void SetSamplerState<T>(int sampler, SamplerState type, T value) where T : struct { }
        public void SetTextureStageState(int stage, TextureStage type, TextureTransform value) { }
        public int GetTextureStageState(int stage, TextureStage type) { return 0; }
        public void SetTexture(int sampler, BaseTexture texture) { }
        public void UpdateTexture(BaseTexture sourceTexture, BaseTexture destinationTexture) { }
        public void Clear(ClearFlags clearFlags, Mathematics.Interop.RawColorBGRA color, float zdepth, int stencil) { }
        public void BeginScene() { }
        public void EndScene() { }
        public void Present() { }
        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount) { }
        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, int primitiveCount, T[] data) where T : struct { }
        public void DrawIndexedPrimitive(PrimitiveType primitiveType, int baseVertexIndex, int minimumVertexIndex, int numVertices, int startIndex, int primCount) { }
    }

    public class DeviceEx : Device
    {
        public DeviceEx(Direct3DEx direct3D, int adapter, DeviceType deviceType, IntPtr controlHandle, CreateFlags createFlags, params PresentParameters[] presentParameters)
            : base(direct3D, adapter, deviceType, controlHandle, createFlags, presentParameters) { }
    }
}
