// Stand-in for SharpDX.Direct3D12 (not served): only the types and members that JalvadorLib3D calls.
// There is no Direct3D 12 on these machines: creating a Device throws, so the renderer cannot start here.
using System;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;

namespace SharpDX.Direct3D12
{
    public enum CommandListType { Direct = 0, Bundle = 1, Compute = 2, Copy = 3 }
    [Flags] public enum FenceFlags { None = 0, Shared = 1 }
    public enum HeapType { Default = 1, Upload = 2, Readback = 3, Custom = 4 }
    [Flags] public enum HeapFlags { None = 0, Shared = 1 }
    [Flags] public enum ResourceFlags { None = 0, AllowRenderTarget = 1, AllowDepthStencil = 2 }
    public enum ResourceDimension { Unknown = 0, Buffer = 1, Texture1D = 2, Texture2D = 3, Texture3D = 4 }
    public enum TextureLayout { Unknown = 0, RowMajor = 1 }
    [Flags]
    public enum ResourceStates
    {
        Common = 0, VertexAndConstantBuffer = 0x1, IndexBuffer = 0x2, RenderTarget = 0x4, DepthWrite = 0x10,
        NonPixelShaderResource = 0x40, PixelShaderResource = 0x80, CopyDestination = 0x400, CopySource = 0x800,
        ResolveDest = 0x1000, ResolveSource = 0x2000, GenericRead = 0xAC3,
    }
    public enum DescriptorHeapType { ConstantBufferViewShaderResourceViewUnorderedAccessView = 0, Sampler = 1, RenderTargetView = 2, DepthStencilView = 3 }
    [Flags] public enum DescriptorHeapFlags { None = 0, ShaderVisible = 1 }
    public enum ShaderVisibility { All = 0, Vertex = 1, Pixel = 5 }
    public enum RootParameterType { DescriptorTable = 0, Constants32Bit = 1, ConstantBufferView = 2, ShaderResourceView = 3 }
    public enum DescriptorRangeType { ShaderResourceView = 0, UnorderedAccessView = 1, ConstantBufferView = 2, Sampler = 3 }
    [Flags] public enum RootSignatureFlags { None = 0, AllowInputAssemblerInputLayout = 1 }
    public enum PrimitiveTopologyType { Undefined = 0, Point = 1, Line = 2, Triangle = 3 }
    public enum InputClassification { PerVertexData = 0, PerInstanceData = 1 }
    public enum Filter { MinMagMipPoint = 0, MinMagMipLinear = 0x15 }
    public enum TextureAddressMode { Wrap = 1, Mirror = 2, Clamp = 3, Border = 4 }
    public enum Comparison { Never = 1, Less = 2, Equal = 3, LessEqual = 4, Greater = 5, NotEqual = 6, GreaterEqual = 7, Always = 8 }
    public enum DepthWriteMask { Zero = 0, All = 1 }
    public enum StencilOperation { Keep = 1, Zero = 2, Replace = 3, IncrementAndClamp = 4, DecrementAndClamp = 5, Invert = 6, Increment = 7, Decrement = 8 }
    public enum BlendOption { Zero = 1, One = 2, SourceColor = 3, InverseSourceColor = 4, SourceAlpha = 5, InverseSourceAlpha = 6, DestinationAlpha = 7, InverseDestinationAlpha = 8, DestinationColor = 9, InverseDestinationColor = 10, SourceAlphaSaturate = 11, BlendFactor = 14, InverseBlendFactor = 15 }
    public enum BlendOperation { Add = 1, Subtract = 2, ReverseSubtract = 3, Minimum = 4, Maximum = 5 }
    [Flags] public enum ColorWriteMaskFlags { None = 0, Red = 1, Green = 2, Blue = 4, Alpha = 8, All = 15 }
    public enum CullMode { None = 1, Front = 2, Back = 3 }
    public enum FillMode { Wireframe = 2, Solid = 3 }
    [Flags] public enum ClearFlags { FlagsDepth = 1, FlagsStencil = 2 }

    public struct CpuDescriptorHandle
    {
        public PointerSize Ptr;
        public static CpuDescriptorHandle operator +(CpuDescriptorHandle value, int offset) { return new CpuDescriptorHandle { Ptr = (long)value.Ptr + offset }; }
    }
    public struct GpuDescriptorHandle
    {
        public long Ptr;
        public static GpuDescriptorHandle operator +(GpuDescriptorHandle value, int offset) { return new GpuDescriptorHandle { Ptr = value.Ptr + offset }; }
    }

    public struct HeapProperties
    {
        public HeapType Type;
        public int CreationNodeMask;
        public int VisibleNodeMask;
        public HeapProperties(HeapType type, int creationNodeMask = 1, int visibleNodeMask = 1) { Type = type; CreationNodeMask = creationNodeMask; VisibleNodeMask = visibleNodeMask; }
    }

    public struct ResourceDescription
    {
        public ResourceDimension Dimension;
        public long Alignment;
        public long Width;
        public int Height;
        public short DepthOrArraySize;
        public short MipLevels;
        public Format Format;
        public SampleDescription SampleDescription;
        public TextureLayout Layout;
        public ResourceFlags Flags;

        public ResourceDescription(ResourceDimension dimension, long alignment, long width, int height, short depthOrArraySize, short mipLevels, Format format, int sampleCount, int sampleQuality, TextureLayout layout, ResourceFlags optionFlags)
        {
            Dimension = dimension; Alignment = alignment; Width = width; Height = height; DepthOrArraySize = depthOrArraySize; MipLevels = mipLevels;
            Format = format; SampleDescription = new SampleDescription(sampleCount, sampleQuality); Layout = layout; Flags = optionFlags;
        }

        public static ResourceDescription Buffer(long sizeInBytes, ResourceFlags flags = ResourceFlags.None, long alignment = 0)
        {
            return new ResourceDescription { Dimension = ResourceDimension.Buffer, Width = sizeInBytes, Height = 1, DepthOrArraySize = 1, MipLevels = 1, Format = Format.Unknown, SampleDescription = new SampleDescription(1, 0), Layout = TextureLayout.RowMajor, Flags = flags, Alignment = alignment };
        }
    }

    public struct ResourceAllocationInformation { public long SizeInBytes; public long Alignment; }

    public struct DepthStencilValue { public float Depth; public byte Stencil; }

    public class ClearValue
    {
        public Format Format;
        public RawVector4 Color;
        public DepthStencilValue DepthStencil;
    }

    public struct DescriptorHeapDescription
    {
        public DescriptorHeapType Type;
        public int DescriptorCount;
        public DescriptorHeapFlags Flags;
        public int NodeMask;
    }

    public struct ConstantBufferViewDescription { public long BufferLocation; public int SizeInBytes; }

    public struct ShaderResourceViewDescription
    {
        public Format Format;
        public Direct3D.ShaderResourceViewDimension Dimension;
        public int Shader4ComponentMapping;
        public Texture2DResource Texture2D;
        public TextureCubeResource TextureCube;

        public struct Texture2DResource { public int MostDetailedMip; public int MipLevels; public int PlaneSlice; public float ResourceMinLODClamp; }
        public struct TextureCubeResource { public int MostDetailedMip; public int MipLevels; public float ResourceMinLODClamp; }
    }

    public struct SamplerStateDescription
    {
        public Filter Filter;
        public TextureAddressMode AddressU;
        public TextureAddressMode AddressV;
        public TextureAddressMode AddressW;
        public float MipLodBias;
        public int MaximumAnisotropy;
        public Comparison ComparisonFunction;
        public RawColor4 BorderColor;
        public float MinimumLod;
        public float MaximumLod;
    }

    public struct VertexBufferView { public long BufferLocation; public int SizeInBytes; public int StrideInBytes; }
    public struct IndexBufferView { public long BufferLocation; public int SizeInBytes; public Format Format; }

    public struct SubResourceFootprint { public Format Format; public int Width; public int Height; public int Depth; public int RowPitch; }
    public struct PlacedSubResourceFootprint { public long Offset; public SubResourceFootprint Footprint; }

    public struct TextureCopyLocation
    {
        public Resource Resource;
        public PlacedSubResourceFootprint PlacedFootprint;
        public int SubresourceIndex;
        public TextureCopyLocation(Resource resource, PlacedSubResourceFootprint placedFootprint) { Resource = resource; PlacedFootprint = placedFootprint; SubresourceIndex = 0; }
        public TextureCopyLocation(Resource resource, int subresourceIndex) { Resource = resource; PlacedFootprint = default(PlacedSubResourceFootprint); SubresourceIndex = subresourceIndex; }
    }

    public struct RootDescriptor { public int ShaderRegister; public int RegisterSpace; public RootDescriptor(int shaderRegister, int registerSpace) { ShaderRegister = shaderRegister; RegisterSpace = registerSpace; } }
    public struct RootConstants { public int ShaderRegister; public int RegisterSpace; public int Value32BitCount; public RootConstants(int shaderRegister, int registerSpace, int value32BitCount) { ShaderRegister = shaderRegister; RegisterSpace = registerSpace; Value32BitCount = value32BitCount; } }

    public struct DescriptorRange
    {
        public DescriptorRangeType RangeType;
        public int DescriptorCount;
        public int BaseShaderRegister;
        public int RegisterSpace;
    }

    public class RootParameter
    {
        public RootParameter(ShaderVisibility visibility, RootDescriptor rootDescriptor, RootParameterType type) { ShaderVisibility = visibility; ParameterType = type; }
        public RootParameter(ShaderVisibility visibility, params DescriptorRange[] descriptorRanges) { ShaderVisibility = visibility; ParameterType = RootParameterType.DescriptorTable; }
        public RootParameter(ShaderVisibility visibility, RootConstants rootConstants) { ShaderVisibility = visibility; ParameterType = RootParameterType.Constants32Bit; }
        public ShaderVisibility ShaderVisibility { get; }
        public RootParameterType ParameterType { get; }
    }

    public class RootSignatureDescription
    {
        public RootSignatureDescription(RootSignatureFlags flags, RootParameter[] parameters = null) { Flags = flags; Parameters = parameters; }
        public RootSignatureFlags Flags { get; }
        public RootParameter[] Parameters { get; }
        public byte[] Serialize() { throw new NotSupportedException("Direct3D 12 is not available on this host"); }
    }

    public struct InputElement
    {
        public string SemanticName;
        public int SemanticIndex;
        public Format Format;
        public int AlignedByteOffset;
        public int Slot;
        public InputClassification Classification;
        public int InstanceDataStepRate;
        public const int AppendAligned = -1;
        public InputElement(string name, int index, Format format, int slot) : this(name, index, format, AppendAligned, slot, InputClassification.PerVertexData, 0) { }
        public InputElement(string name, int index, Format format, int offset, int slot) : this(name, index, format, offset, slot, InputClassification.PerVertexData, 0) { }
        public InputElement(string name, int index, Format format, int offset, int slot, InputClassification slotClass, int stepRate)
        {
            SemanticName = name; SemanticIndex = index; Format = format; AlignedByteOffset = offset; Slot = slot; Classification = slotClass; InstanceDataStepRate = stepRate;
        }
    }

    public class ShaderBytecode : DisposeBase
    {
        public ShaderBytecode(byte[] buffer) { Buffer = buffer; }
        public ShaderBytecode(System.IO.Stream stream) { Buffer = new byte[stream.Length]; stream.Read(Buffer, 0, Buffer.Length); }
        public byte[] Buffer { get; }
        public static implicit operator ShaderBytecode(byte[] buffer) { return new ShaderBytecode(buffer); }
        protected override void Dispose(bool disposing) { }
    }

    public struct RenderTargetBlendDescription
    {
        public RawBool IsBlendEnabled;
        public BlendOption SourceBlend;
        public BlendOption DestinationBlend;
        public BlendOperation BlendOperation;
        public BlendOption SourceAlphaBlend;
        public BlendOption DestinationAlphaBlend;
        public BlendOperation AlphaBlendOperation;
        public ColorWriteMaskFlags RenderTargetWriteMask;
    }

    public class BlendStateDescription
    {
        public RenderTargetBlendDescription[] RenderTarget { get; } = new RenderTargetBlendDescription[8];

        public static BlendStateDescription Default()
        {
            var d = new BlendStateDescription();
            for (int i = 0; i < d.RenderTarget.Length; i++)
            {
                d.RenderTarget[i] = new RenderTargetBlendDescription
                {
                    IsBlendEnabled = false, SourceBlend = BlendOption.One, DestinationBlend = BlendOption.Zero, BlendOperation = BlendOperation.Add,
                    SourceAlphaBlend = BlendOption.One, DestinationAlphaBlend = BlendOption.Zero, AlphaBlendOperation = BlendOperation.Add,
                    RenderTargetWriteMask = ColorWriteMaskFlags.All
                };
            }
            return d;
        }
    }

    public struct DepthStencilOperationDescription
    {
        public StencilOperation FailOperation;
        public StencilOperation DepthFailOperation;
        public StencilOperation PassOperation;
        public Comparison Comparison;
    }

    public struct DepthStencilStateDescription
    {
        public RawBool IsDepthEnabled;
        public DepthWriteMask DepthWriteMask;
        public Comparison DepthComparison;
        public RawBool IsStencilEnabled;
        public byte StencilReadMask;
        public byte StencilWriteMask;
        public DepthStencilOperationDescription FrontFace;
        public DepthStencilOperationDescription BackFace;

        public static DepthStencilStateDescription Default()
        {
            var face = new DepthStencilOperationDescription { FailOperation = StencilOperation.Keep, DepthFailOperation = StencilOperation.Keep, PassOperation = StencilOperation.Keep, Comparison = Comparison.Always };
            return new DepthStencilStateDescription { IsDepthEnabled = true, DepthWriteMask = DepthWriteMask.All, DepthComparison = Comparison.Less, IsStencilEnabled = false, StencilReadMask = 0xff, StencilWriteMask = 0xff, FrontFace = face, BackFace = face };
        }
    }

    public struct RasterizerStateDescription
    {
        public FillMode FillMode;
        public CullMode CullMode;
        public static RasterizerStateDescription Default() { return new RasterizerStateDescription { FillMode = FillMode.Solid, CullMode = CullMode.Back }; }
    }

    public struct InputLayoutDescription
    {
        public InputElement[] Elements;
        public InputLayoutDescription(InputElement[] elements) { Elements = elements; }
        public static implicit operator InputLayoutDescription(InputElement[] elements) { return new InputLayoutDescription(elements); }
    }

    public class GraphicsPipelineStateDescription
    {
        public RootSignature RootSignature;
        public ShaderBytecode VertexShader;
        public ShaderBytecode PixelShader;
        public BlendStateDescription BlendState;
        public int SampleMask;
        public RasterizerStateDescription RasterizerState;
        public DepthStencilStateDescription DepthStencilState;
        public InputLayoutDescription InputLayout;
        public PrimitiveTopologyType PrimitiveTopologyType;
        public int RenderTargetCount;
        public RenderTargetFormatArray RenderTargetFormats = new RenderTargetFormatArray();
        public Format DepthStencilFormat;
        public SampleDescription SampleDescription;
        public int NodeMask;
        public PipelineStateFlags Flags;
    }

    [Flags] public enum PipelineStateFlags { None = 0 }

    public class RenderTargetFormatArray
    {
        private readonly Format[] _formats = new Format[8];
        public Format this[int index] { get { return _formats[index]; } set { _formats[index] = value; } }
    }

    public abstract class DeviceChild : ComObject
    {
        public string Name { get; set; }
    }

    public class Pageable : DeviceChild { }
    public class RootSignature : DeviceChild { }
    public class PipelineState : Pageable { }
    public class CommandAllocator : Pageable { public void Reset() { } }

    public class Resource : Pageable
    {
        public Resource(IntPtr nativePointer) { NativePointer = nativePointer; }
        public ResourceDescription Description { get; set; }
        public long GPUVirtualAddress { get; set; }
        public IntPtr Map(int subresource) { throw new NotSupportedException(); }
        public void Unmap(int subresource) { }
    }

    public class Fence : Pageable
    {
        public long CompletedValue { get; set; }
        public void SetEventOnCompletion(long value, IntPtr eventHandle) { }
    }

    public class DescriptorHeap : Pageable
    {
        public DescriptorHeapDescription Description { get; set; }
        public CpuDescriptorHandle CPUDescriptorHandleForHeapStart { get; set; }
        public GpuDescriptorHandle GPUDescriptorHandleForHeapStart { get; set; }
    }

    public class CommandList : DeviceChild { }

    public class GraphicsCommandList : CommandList
    {
        public Direct3D.PrimitiveTopology PrimitiveTopology { get; set; }
        public PipelineState PipelineState { get; set; }
        public void Close() { }
        public void Reset(CommandAllocator allocator, PipelineState initialState) { }
        public void ResourceBarrierTransition(Resource resource, ResourceStates stateBefore, ResourceStates stateAfter) { }
        public void ResourceBarrierTransition(Resource resource, int subresource, ResourceStates stateBefore, ResourceStates stateAfter) { }
        public void CopyTextureRegion(TextureCopyLocation dst, int dstX, int dstY, int dstZ, TextureCopyLocation src, ResourceRegion? srcBox) { }
        public void CopyResource(Resource dstResource, Resource srcResource) { }
        public void ResolveSubresource(Resource dstResource, int dstSubresource, Resource srcResource, int srcSubresource, Format format) { }
        public void SetGraphicsRootSignature(RootSignature rootSignature) { }
        public void SetGraphicsRootConstantBufferView(int rootParameterIndex, long bufferLocation) { }
        public void SetGraphicsRootDescriptorTable(int rootParameterIndex, GpuDescriptorHandle baseDescriptor) { }
        public void SetGraphicsRoot32BitConstants(int rootParameterIndex, int num32BitValuesToSet, IntPtr srcData, int destOffsetIn32BitValues) { }
        public void SetGraphicsRoot32BitConstants<T>(int rootParameterIndex, int num32BitValuesToSet, T[] srcData, int destOffsetIn32BitValues) where T : struct { }
        public void SetDescriptorHeaps(int numDescriptorHeaps, DescriptorHeap[] descriptorHeaps) { }
        public void SetRenderTargets(CpuDescriptorHandle? renderTargetDescriptor, CpuDescriptorHandle? depthStencilDescriptor) { }
        public void SetViewport(RawViewportF viewport) { }
        public void SetScissorRectangles(params RawRectangle[] rectangles) { }
        public void SetVertexBuffer(int startSlot, VertexBufferView vertexBufferView) { }
        public void SetIndexBuffer(IndexBufferView? indexBufferView) { }
        public void ClearRenderTargetView(CpuDescriptorHandle renderTargetView, RawColor4 colorRGBA, int numRects, RawRectangle[] rects) { }
        public void ClearDepthStencilView(CpuDescriptorHandle depthStencilView, ClearFlags clearFlags, float depth, byte stencil, int numRects = 0, RawRectangle[] rects = null) { }
        public void DrawInstanced(int vertexCountPerInstance, int instanceCount, int startVertexLocation, int startInstanceLocation) { }
        public void DrawIndexedInstanced(int indexCountPerInstance, int instanceCount, int startIndexLocation, int baseVertexLocation, int startInstanceLocation) { }
    }

    public struct ResourceRegion { public int Left, Top, Front, Right, Bottom, Back; }

    public class CommandQueue : Pageable
    {
        public void ExecuteCommandList(CommandList commandList) { }
        public void Signal(Fence fence, long value) { }
    }

    public class Device : ComObject
    {
        public Device(ComObject adapter) { throw new NotSupportedException("Direct3D 12 is not available on this host"); }
        public Device(ComObject adapter, Direct3D.FeatureLevel minFeatureLevel) { throw new NotSupportedException("Direct3D 12 is not available on this host"); }
        public string Name { get; set; }
        public CommandQueue CreateCommandQueue(CommandListType type) { throw new NotSupportedException(); }
        public CommandAllocator CreateCommandAllocator(CommandListType type) { throw new NotSupportedException(); }
        public GraphicsCommandList CreateCommandList(CommandListType type, CommandAllocator commandAllocator, PipelineState initialState) { throw new NotSupportedException(); }
        public Fence CreateFence(long initialValue, FenceFlags flags) { throw new NotSupportedException(); }
        public DescriptorHeap CreateDescriptorHeap(DescriptorHeapDescription descriptorHeapDesc) { throw new NotSupportedException(); }
        public int GetDescriptorHandleIncrementSize(DescriptorHeapType descriptorHeapType) { return 0; }
        public Resource CreateCommittedResource(HeapProperties heapProperties, HeapFlags heapFlags, ResourceDescription resourceDescription, ResourceStates initialResourceState, ClearValue optimizedClearValue = null) { throw new NotSupportedException(); }
        public ResourceAllocationInformation GetResourceAllocationInfo(int visibleMask, params ResourceDescription[] resourceDescriptions) { return default(ResourceAllocationInformation); }
        public RootSignature CreateRootSignature(byte[] blobWithRootSignature) { throw new NotSupportedException(); }
        public RootSignature CreateRootSignature(int nodeMask, byte[] blobWithRootSignature) { throw new NotSupportedException(); }
        public PipelineState CreateGraphicsPipelineState(GraphicsPipelineStateDescription desc) { throw new NotSupportedException(); }
        public void CreateConstantBufferView(ConstantBufferViewDescription? desc, CpuDescriptorHandle destDescriptor) { }
        public void CreateShaderResourceView(Resource resource, ShaderResourceViewDescription? desc, CpuDescriptorHandle destDescriptor) { }
        public void CreateRenderTargetView(Resource resource, object desc, CpuDescriptorHandle destDescriptor) { }
        public void CreateDepthStencilView(Resource resource, object desc, CpuDescriptorHandle destDescriptor) { }
        public void CreateSampler(SamplerStateDescription desc, CpuDescriptorHandle destDescriptor) { }
        public void CopyDescriptorsSimple(int numDescriptors, CpuDescriptorHandle destDescriptorRangeStart, CpuDescriptorHandle srcDescriptorRangeStart, DescriptorHeapType descriptorHeapsType) { }
        public void OpenSharedHandle(IntPtr nTHandle, Guid riid, out IntPtr objRef) { throw new NotSupportedException(); }
    }
}
