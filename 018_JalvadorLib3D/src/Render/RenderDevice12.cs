/*
 * Implements the Direct3D 12 back end of the render device. It creates the device, the queues, an
 * optional swap chain, the descriptor heaps and per-scene constant pools, then records each scene
 * into one command list between BeginScene and EndScene. Per-draw state such as transforms,
 * material and lights is written to a fresh 256-byte slot of an upload pool and bound as a root
 * constant-buffer view. Textures and samplers are copied from CPU-only staging heaps into
 * shader-visible tables, and each distinct set gets its own cached table. Pipeline state objects
 * are built on demand and cached by layout, topology class, blend and depth state, fill and cull
 * mode and hit-test flag. A recorded scene is submitted by ResolveOrCopy, UpdateAndGetBitmapSource
 * or DisableHitTestRendering, each of which closes the list, executes it and blocks on a fence;
 * texture uploads do the same on the copy queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Text;
using System.IO;
using System.Linq;

using SharpDX;
using SharpDX.DXGI;
using SharpDX.Direct3D;
using SharpDX.Direct3D12;
using Jalvador.MathLib;

using Jalvador.Lib3D.Properties;
using Jalvador.BaseLib;
using Debug = System.Diagnostics.Debug;

namespace Jalvador.Lib3D.Render
{
    using Matrix = SharpDX.Matrix;
    using Device = SharpDX.Direct3D12.Device;
    using Resource = SharpDX.Direct3D12.Resource;

    internal partial class RenderDevice12 : RenderDeviceBase11_12
    {
        /// <summary>
        /// Number of swap-chain back buffers, and so also the number of allocator and command-list
        /// pairs Initialize creates on the swap-chain path. Present and SetViewSize switch to the
        /// pair whose index matches the current back buffer.
        /// </summary>
        const int _bufferCount = 2;
        Factory4 _factory;
        /// <summary>
        /// The adapter the device was created on, hardware or WARP; DumpInfo reads its description.
        /// </summary>
        Adapter _adapter;
        /// <summary>
        /// Null when settings.UseSwapChain is false. Many paths branch on this to choose between
        /// presenting and the off-screen paths, which use a shared D3D9 surface or a readback
        /// buffer.
        /// </summary>
        SwapChain3 _swapChain;
        Device _device;

        /// <summary>
        /// Pairs a command queue with its own fence and event so callers can block until everything
        /// submitted so far has run. The fence counter starts at 1 and rises by one per wait, so
        /// each wait uses a value the GPU has not yet signalled.
        /// </summary>
        private class CommandQueueWithFence
        {
            public CommandQueueWithFence(RenderDevice12 device, CommandListType type)
            {
                _device = device ?? throw new ArgumentNullException(nameof(device));
                // The queue and fence are registered in the owning device's _disposables, so they
                // are released with the device rather than by this wrapper.
                _queue = device._disposables.Collect(device._device.CreateCommandQueue(type));
                _queue.Name = "DX12CommandQueue" + type;
                _fence = device._disposables.Collect(device._device.CreateFence(0, FenceFlags.None));
                _fence.Name = "DX12Fence" + type;
                // The fence is created at 0, so starting at 1 keeps the first signalled value
                // above the fence's initial completed value. Starting at 0 would let the first
                // wait return before the GPU had done anything.
                _currentFence = 1;
            }

            /// <summary>
            /// Lets the wrapper be passed where a plain CommandQueue is expected, as when the swap
            /// chain is created on the normal queue.
            /// </summary>
            public static implicit operator CommandQueue(CommandQueueWithFence this_)
            {
                return this_._queue;
            }

            public void ExecuteCommandList(GraphicsCommandList list)
            {
                _queue.ExecuteCommandList(list);                
            }

            /// <summary>
            /// Blocks the calling thread until every command list executed on this queue before the
            /// call has finished. It queues a signal of the next fence value, then waits on the
            /// event only if the GPU has not already reached that value. Example: with
            /// _currentFence at 5 it signals 5 and moves to 6; if CompletedValue is still 4, the
            /// thread sleeps until the fence reaches 5.
            /// </summary>
            public void WaitForPrevToComplete()
            {
                long waitFence = _currentFence++;
                _queue.Signal(_fence, waitFence);
                if (_fence.CompletedValue < waitFence)
                {
                    // The event is armed for exactly the value just signalled. It is an auto-reset
                    // event, so the single WaitOne consumes it and the next wait starts
                    // unsignalled.
                    _fence.SetEventOnCompletion(waitFence, _eventHandle.SafeWaitHandle.DangerousGetHandle());
                    _eventHandle.WaitOne();
                }
            }

            RenderDevice12 _device;
            CommandQueue _queue;
            /// <summary>
            /// _currentFence is the next value to signal, not the last one completed.
            /// </summary>
            long _currentFence;
            Fence _fence;
            AutoResetEvent _eventHandle = new AutoResetEvent(false);
        }

        /// <summary>
        /// Three queues. The first Direct queue serves scene rendering and presenting, the Copy
        /// queue serves texture uploads, and a second Direct queue is used only for the hit-test
        /// command list, so hit-test submits wait on their own fence.
        /// </summary>
        CommandQueueWithFence _commandQueueNormal;
        CommandQueueWithFence _commandQueueCopy;
        CommandQueueWithFence _commandQueueHitTest;

        /// <summary>
        /// Allocator and list pairs. _commandAllocatorNormal and _commandListNormal either own
        /// their objects or, with a swap chain, alias the entry of the SwapCh arrays that matches
        /// the current back buffer.
        /// </summary>
        CommandAllocator _commandAllocatorNormal;
        CommandAllocator _commandAllocatorCopy;
        CommandAllocator _commandAllocatorHitTest;
        CommandAllocator[] _commandAllocatorSwapCh;
        /// <summary>
        /// The list being recorded between BeginScene and EndScene, either the normal or the
        /// hit-test list. It is null outside a scene, and ApplyViewport, Clear, the draw calls and
        /// the buffers' SetCurrent methods all record into it.
        /// </summary>
        GraphicsCommandList _commandListRendering;
        GraphicsCommandList _commandListNormal;
        GraphicsCommandList _commandListCopy;
        GraphicsCommandList _commandListHitTest;
        GraphicsCommandList[] _commandListSwapCh;

        /// <summary>
        /// _topology is the topology class of the last draw and is part of the pipeline key.
        /// _currentLayoutAndShaders is set by RenderInputLayout12.SetCurrent and supplies the input
        /// layout and shaders to SelectPipelineObject.
        /// </summary>
        PrimitiveTopologyType _topology;
        RenderInputLayout12 _currentLayoutAndShaders;
        RootSignature _rootSignatureNormal;
        RootSignature _rootSignatureHitTest;
        /// <summary>
        /// The pipeline state set last on the recording list. BeginScene clears it because a
        /// freshly reset list starts without one.
        /// </summary>
        PipelineState _lastPipelineState;

        /// <summary>
        /// Size-dependent targets, rebuilt by SetViewSize. _renderTargetNormal may be
        /// multi-sampled. _renderTargetSS is the single-sample destination of ResolveOrCopy: a
        /// swap-chain back buffer, a shared D3D9 surface or a resolve texture. _bufferStage is the
        /// readback buffer for UpdateAndGetBitmapSource.
        /// </summary>
        Resource _renderTargetNormal;
        Resource _depthStencilNormal;

        Resource _renderTargetSS;
        Resource _bufferStage;

        /// <summary>
        /// Hit-test targets are always single-sample and are created lazily in
        /// EnableHitTestRendering; the Copy resources are readback buffers filled by
        /// DisableHitTestRendering. The Rendering pair points at whichever set the current scene
        /// draws into.
        /// </summary>
        Resource _renderTargetHitTest;
        Resource _depthStencilHitTest;
        Resource _renderTargetHitTestCopy;
        Resource _depthStencilHitTestCopy;
        Resource _renderTargetRendering;
        Resource _depthStencilRendering;

        /// <summary>
        /// Unmanaged block sized for one Color4. In hit-test scenes it hands the global ambient
        /// color to SetGraphicsRoot32BitConstants as four 32-bit root constants.
        /// </summary>
        IntPtr _buffGlobalColor;

        /// <summary>
        /// Wraps one descriptor heap with a bump allocator. Indices are handed out in increasing
        /// order and never returned. An index becomes a CPU or GPU handle by adding index times the
        /// device's increment size for the heap type to the heap start.
        /// </summary>
        private class DescriptorHeapHelper : IDisposable
        {
            public DescriptorHeap Heap
            {
                get { return _heap; }
            }

            public DescriptorHeapType Type
            {
                get { return _type; }
            }

            public DescriptorHeapHelper(RenderDevice12 renderDevice, DescriptorHeapType type, bool shaderVisible, int count, int dynamicStart = 0)
            {
                if (count <= 0)
                {
                    throw new ArgumentOutOfRangeException("count");
                }
                _count = count;
                // dynamicStart lets the first allocated index begin past a reserved region; every
                // call here uses the default of 0.
                _current = dynamicStart;
                var device = renderDevice._device;
                _type = type;
                _heap = device.CreateDescriptorHeap(new DescriptorHeapDescription()
                {
                    Type = type,
                    Flags = shaderVisible ? DescriptorHeapFlags.ShaderVisible : DescriptorHeapFlags.None,
                    DescriptorCount = count,
                });
                _heap.Name = "DX12Heap" + _heap.GetHashCode();
                // Descriptor size differs by heap type and by hardware, so it is queried rather
                // than assumed.
                _stride = device.GetDescriptorHandleIncrementSize(type);
                _cpuDH = _heap.CPUDescriptorHandleForHeapStart;
                // Only shader-visible heaps have a GPU start address. For the others the GPU
                // handle is zeroed, so GetGPUAddress on such a heap yields bare offsets from zero.
                if (shaderVisible)
                {
                    _gpuDH = _heap.GPUDescriptorHandleForHeapStart;
                }
                else
                {
                    _gpuDH.Ptr = 0;
                }
            }

            public void Dispose()
            {
                _cpuDH.Ptr = 0;
                _gpuDH.Ptr = 0;
                _heap = null;
            }

            DescriptorHeap _heap;
            DescriptorHeapType _type;
            int _stride;
            int _count;
            int _current;
            CpuDescriptorHandle _cpuDH;
            GpuDescriptorHandle _gpuDH;

            /// <summary>
            /// Reserves count consecutive descriptors and returns the first index, or -1 when the
            /// request does not fit. A request fits only while _current + count stays below _count.
            /// Example: with _count 1024 and _current 0, Allocate(8) returns 0 and moves _current
            /// to 8, so the next call returns 8.
            /// </summary>
            public int Allocate(int count = 1)
            {
                if (_current + count >= _count)
                {
                    return -1;
                }
                int index = _current;
                _current += count;
                return index;
            }

            /// <summary>
            /// Handles step by _stride bytes per index; for example, with a 32-byte stride, index 3
            /// lies 96 bytes past the heap start.
            /// </summary>
            public CpuDescriptorHandle GetCPUAddress(int index)
            {
                return _cpuDH + index * _stride;
            }

            public GpuDescriptorHandle GetGPUAddress(int index)
            {
                return _gpuDH + index * _stride;
            }
        }

        /// <summary>
        /// Caches descriptor tables in the shader-visible heap. Each distinct source key T, a
        /// staging index or a set of them, is copied once into the default heap, and later SetSlot
        /// calls with an equal key reuse that slot. Slots are never freed, so the number of
        /// distinct keys is bounded by the default heap's size.
        /// </summary>
        private abstract class DescriptorMap<T>
        {
            public DescriptorMap(RenderDevice12 device, DescriptorHeapHelper heapStaging, DescriptorHeapHelper heapDefault, IEqualityComparer<T> comparer = null)
            {
                _device = device ?? throw new ArgumentNullException("device");
                _heapStaging = heapStaging ?? throw new ArgumentNullException("heapStaging");
                _heapDefault = heapDefault ?? throw new ArgumentNullException("heapDefault");
                // The comparer decides what counts as the same key. DescriptorMapArray passes a
                // structural one, so arrays with equal contents match.
                _map = new Dictionary<T, int>(comparer);
            }

            Dictionary<T, int> _map = new Dictionary<T, int>();
            protected RenderDevice12 _device;
            /// <summary>
            /// Stays -1 until the first SetSlot; IsSet and CurrentDescriptorGPUAddress test it.
            /// </summary>
            protected int _currentSlot = -1;
            protected DescriptorHeapHelper _heapDefault;
            protected DescriptorHeapHelper _heapStaging;

            /// <summary>
            /// Makes src the current table. A known key reuses its slot and recopies only when
            /// forceCopy asks for it; a new key gets descriptors allocated and copied, and is
            /// remembered. A slot may already be referenced by recorded commands, so a changed set
            /// of descriptors gets a new key and slot rather than overwriting the old one.
            /// </summary>
            public void SetSlot(T src, bool forceCopy = false)
            {
                // TryGetValue writes _currentSlot in both cases; on a miss the assignment below
                // overwrites it.
                if (_map.TryGetValue(src, out _currentSlot))
                {
                    if (forceCopy)
                    {
                        CopyDescriptors(src, _currentSlot);
                    }
                }
                else
                {
                    _currentSlot = _map[src] = CopyDescriptors(src, -1);
                }
            }

            /// <summary>
            /// Subclasses copy the descriptors named by src into the default heap, allocating first
            /// when dst is negative, and return the slot they used.
            /// </summary>
            protected abstract int CopyDescriptors(T src, int dst);

            /// <summary>
            /// Copies one descriptor from staging index src to default index dst. Both heaps must
            /// be of the same type, which is why the staging heap's type is passed.
            /// </summary>
            protected void CopyDescriptor(int src, int dst)
            {
                _device._device.CopyDescriptorsSimple(1, _heapDefault.GetCPUAddress(dst), _heapStaging.GetCPUAddress(src), _heapStaging.Type);
            }

            public bool IsSet
            {
                get
                {
                    return _currentSlot >= 0;
                }
            }

            public int CurrentSlot
            {
                get
                {
                    return _currentSlot;
                }
            }

            /// <summary>
            /// The GPU handle of the current table, for SetGraphicsRootDescriptorTable. It throws
            /// before any SetSlot, which is why Initialize seeds both maps before BeginScene can
            /// read them.
            /// </summary>
            public GpuDescriptorHandle CurrentDescriptorGPUAddress
            {
                get
                {
                    if (_currentSlot < 0)
                    {
                        throw new ApplicationException("Current slot not set");
                    }
                    return _heapDefault.GetGPUAddress(_currentSlot);
                }
            }
        }

        /// <summary>
        /// Map keyed by a single staging index, producing one-descriptor tables.
        /// </summary>
        private class DescriptorMap1 : DescriptorMap<int>
        {
            public DescriptorMap1(RenderDevice12 device, DescriptorHeapHelper heapStaging, DescriptorHeapHelper heapDefault)
                : base(device, heapStaging, heapDefault)
            {
            }

            protected override int CopyDescriptors(int src, int dst)
            {
                if (dst < 0)
                {
                    dst = _heapDefault.Allocate(1);
                }
                CopyDescriptor(src, dst);
                return dst;
            }
        }

        /// <summary>
        /// Map keyed by an array of staging indices, one per shader register, producing tables of
        /// count consecutive descriptors. _current holds the array of the last Set call. A position
        /// holding -1 is left uncopied in the table.
        /// </summary>
        private class DescriptorMapArray : DescriptorMap<int[]>
        {
            public DescriptorMapArray(RenderDevice12 device, DescriptorHeapHelper heapStaging, DescriptorHeapHelper heapDefault, int count)
                : base(device, heapStaging, heapDefault, new KeyComparer())
            {
                _current = new int[count];
                for (int i = 0; i < count; i++)
                {
                    _current[i] = -1;
                }
            }

            /// <summary>
            /// Compares and hashes arrays by their elements, so two separately built arrays with
            /// the same indices share one cached table.
            /// </summary>
            private class KeyComparer : EqualityComparer<int[]>
            {
                public override bool Equals(int[] x, int[] y)
                {
                    return StructuralComparisons.StructuralEqualityComparer.Equals(x, y);
                }

                public override int GetHashCode(int[] obj)
                {
                    return StructuralComparisons.StructuralEqualityComparer.GetHashCode(obj);
                }
            }

            /// <summary>
            /// Changes one entry and selects the table for the resulting set. The array is cloned
            /// before the write because the old array may be a key in the dictionary, and changing
            /// a key in place would break lookups. Example: {5,0,0,...} with Set(1,7) selects
            /// {5,7,0,...}; setting the same value again does nothing.
            /// </summary>
            public void Set(int index, int dsc)
            {
                if (_current[index] != dsc)
                {
                    _current = (int[])_current.Clone();
                    _current[index] = dsc;
                    SetSlot(_current);
                }
            }

            /// <summary>
            /// Allocates count descriptors for a new key and copies each non-negative entry to dst
            /// + i; entries below zero leave their position untouched.
            /// </summary>
            protected override int CopyDescriptors(int[] src, int dst)
            {
                int count = src.Length;
                if (dst < 0)
                {
                    dst = _heapDefault.Allocate(count);
                }
                for (int i = 0; i < count; i++)
                {
                    if (src[i] >= 0)
                    {
                        CopyDescriptor(src[i], dst + i);
                    }
                }
                return dst;
            }

            int[] _current;
        }

        /// <summary>
        /// Fixed slots in the RTV and DSV heaps. Slot 0 holds the normal target views and slot 1
        /// the hit-test ones; _descr_RT_DS_Rendering picks the slot for the current scene.
        /// </summary>
        const int Descr_RT_DS_Normal = 0;
        const int Descr_RT_DS_HitTest = 1;
        const int Descr_RT_DS_Count = 2;
        int _descr_RT_DS_Rendering;
        DescriptorHeapHelper _descriptorHeapRTs;
        DescriptorHeapHelper _descriptorHeapDSs;
        /// <summary>
        /// The CBV/SRV/UAV heaps and the sampler heaps come in pairs. Views are created in the
        /// CPU-only staging heaps, and the descriptor maps copy them into the shader-visible
        /// default heaps that the command list binds.
        /// </summary>
        DescriptorHeapHelper _descriptorHeapCBsStaging;
        DescriptorHeapHelper _descriptorHeapCBsDefault;
        /// <summary>
        /// _descrNullTexture and _descrDefaultSampler are staging indices that fill texture and
        /// sampler table positions where nothing else is bound.
        /// </summary>
        int _descrNullTexture;
        DescriptorHeapHelper _descriptorHeapSsDefault;
        DescriptorHeapHelper _descriptorHeapSsStaging;
        int _descrDefaultSampler;
        /// <summary>
        /// Shader pair shared by every layout that names no hit-test shader of its own;
        /// RenderInputLayout12.Dispose leaves it alone.
        /// </summary>
        private RenderShader12 _defaultShaderHitTest;

        /// <summary>
        /// ObjectsChunkSize is the number of slots per upload buffer in each constant pool.
        /// MaxTextures is the descriptor count of each CBV/SRV and sampler heap.
        /// </summary>
        const int ObjectsChunkSize = 64;
        const int MaxTextures = 1024;

        /// <summary>
        /// A committed buffer in the upload heap, mapped once for its whole life so the CPU writes
        /// directly into memory the GPU reads. Buffers can be chained through _next: the pools use
        /// the chain to grow while keeping earlier buffers, and Dispose walks it.
        /// </summary>
        public class UploadBuffer : IDisposable
        {
            protected UploadBuffer _next;
            protected RenderDevice12 _device;
            protected Resource _buffer;
            protected int _sizeInBytes;
            protected int _strideInBytes;
            protected IntPtr _ptr;
            protected string _name;
            public Resource Buffer
            {
                get
                {
                    return _buffer;
                }
            }
            public int SizeInBytes
            {
                get
                {
                    return _sizeInBytes;
                }
            }
            public int StrideInBytes
            {
                get
                {
                    return _strideInBytes;
                }
            }

            /// <summary>
            /// The byte size is rounded up to a multiple of 256; for example, 100 becomes 256 and
            /// 300 becomes 512. A stride of zero or less means one element spans the whole
            /// requested size.
            /// </summary>
            public UploadBuffer(RenderDevice12 device, string name, int sizeInBytes, int strideInBytes = 0)
            {
                _device = device;
                _sizeInBytes = (Math.Max(sizeInBytes, _strideInBytes) + 255) >> 8 << 8;
                _strideInBytes = strideInBytes <= 0 ? sizeInBytes : strideInBytes;
                _buffer = _device._device.CreateCommittedResource(new HeapProperties(HeapType.Upload, 1, 1), HeapFlags.None, ResourceDescription.Buffer(_sizeInBytes), ResourceStates.GenericRead, null);
                _name = name;
                _buffer.Name = "DX12Buffer_" + name;
                // Mapped with no read range; the pointer stays in use until Dispose unmaps the
                // buffer.
                _ptr = _buffer.Map(0);
            }

            /// <summary>
            /// Waits on the normal queue before unmapping, so commands already submitted there that
            /// read the buffer finish first. It then disposes the rest of the chain.
            /// </summary>
            public void Dispose()
            {
                if (_device != null)
                {
                    if (_buffer != null)
                    {
                        _device._commandQueueNormal.WaitForPrevToComplete();
                        _buffer.Unmap(0);
                        _buffer.Dispose();
                        _buffer = null;
                        _ptr = IntPtr.Zero;
                    }
                    _device = null;
                }
                if (_next != null)
                {
                    _next.Dispose();
                    _next = null;
                }
            }

            /// <summary>
            /// Returns the buffer's GPU base plus element index times stride, or 0 once the buffer
            /// is disposed.
            /// </summary>
            public long GetGPUAddress(int index)
            {
                if (_buffer != null)
                {
                    return _buffer.GPUVirtualAddress + index * _strideInBytes;
                }
                return 0;
            }
        }


        /// <summary>
        /// Typed upload buffer whose default size and stride are the marshalled size of T.
        /// </summary>
        public class UploadBuffer<T> : UploadBuffer where T : struct
        {
            protected static readonly int _sizeT;

            static UploadBuffer()
            {
                // Marshal.SizeOf gives the unmanaged size, which is the layout written into GPU
                // memory.
                _sizeT = System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));
            }

            public static int SizeT
            {
                get
                {
                    return _sizeT;
                }
            }

            /// <summary>
            /// A size or stride of zero or less is replaced by the size of one T.
            /// </summary>
            public UploadBuffer(RenderDevice12 device, string name, int sizeInBytes, int strideInBytes = 0)
                : base(device, name, sizeInBytes <= 0 ? _sizeT : sizeInBytes, strideInBytes <= 0 ? _sizeT : strideInBytes)
            {
            }

            /// <summary>
            /// Sized for the whole array and filled at once; the index and vertex buffers are built
            /// this way.
            /// </summary>
            public UploadBuffer(RenderDevice12 device, string name, T[] data, int strideInBytes = 0)
                : this(device, name, data.Length * _sizeT, strideInBytes)
            {
                Set(data, 0, 0, 0);
            }

            /// <summary>
            /// Writes count elements of data, starting at element offsetS, to destination slot
            /// offsetD measured in strides. A count of 0 means the whole array.
            /// </summary>
            public void Set(T[] data, int offsetD = 0, int offsetS = 0, int count = 0)
            {
                if (_buffer != null)
                {
                    SharpDX.Utilities.Write(_ptr + offsetD * _strideInBytes, data, offsetS, count == 0 ? data.Length : count);
                }
            }

            /// <summary>
            /// Writes one value at slot offsetD. The pools pass their slot index here, so with a
            /// 256-aligned stride every slot starts on a 256-byte boundary.
            /// </summary>
            public void Set(ref T data, int offsetD = 0)
            {
                if (_buffer != null)
                {
                    SharpDX.Utilities.Write(_ptr + offsetD * _strideInBytes, ref data);
                }
            }

            /// <summary>
            /// Creates a constant-buffer view on descr for the element at index. The view size is
            /// rounded up to 256 bytes; for example, a 64-byte struct gets a 256-byte view.
            /// </summary>
            public void CreateView(CpuDescriptorHandle descr, int index = 0, int size = 0)
            {
                if (_device != null)
                {
                    _device._device.CreateConstantBufferView(new ConstantBufferViewDescription()
                    {
                        BufferLocation = GetGPUAddress(index),
                        SizeInBytes = (((size == 0 ? _sizeT : size) + 255) >> 8) << 8
                    }, descr);
                }
            }

            /// <summary>
            /// Returns the chained buffer, creating it with the same size and stride the first
            /// time. After a Reset, the pool therefore reuses buffers created in earlier scenes.
            /// </summary>
            public UploadBuffer<T> GetOrCreateNextBuffer()
            {
                if (_next == null)
                {
                    _next = new UploadBuffer<T>(_device, _name.GetNextName(), _sizeInBytes, _strideInBytes);
                }
                return (UploadBuffer<T>)_next;
            }
        }

        /// <summary>
        /// Ring of 256-byte-aligned slots holding one constant structure per state change. SetNext
        /// writes into a fresh slot, so a root view recorded earlier in the same command list still
        /// points at its own data when the list executes. When a buffer's _count slots are used up
        /// it moves to the chained buffer, and Reset at BeginScene starts again from the first
        /// buffer.
        /// </summary>
        private class PoolBuffer<T> where T : struct
        {
            UploadBuffer<T> _startB;
            UploadBuffer<T> _currentB;
            int _count;
            int _current = -1;

            public PoolBuffer(RenderDevice12 device, string name, int count)
            {
                _count = count;
                // The slot size is rounded to 256 bytes, the alignment Direct3D 12 requires for
                // constant-buffer addresses. For example, a 64-byte matrix takes 256 bytes and a
                // 300-byte struct takes 512.
                var s = (RenderDevice12.UploadBuffer<T>.SizeT + 255) >> 8 << 8;
                _startB = _currentB = new RenderDevice12.UploadBuffer<T>(device, name, count * s, s);
            }

            public void Reset()
            {
                _currentB = _startB;
                _current = -1;
            }

            /// <summary>
            /// Advances to the next slot and writes data there. Example with _count 64: after Reset
            /// _current is -1, the first call uses slot 0 and the 64th uses slot 63. The 65th call
            /// moves to the next buffer and uses its slot 0.
            /// </summary>
            public void SetNext(ref T data)
            {
                var next = ++_current;
                if (next == _count)
                {
                    _currentB = _currentB.GetOrCreateNextBuffer();
                    next = _current = 0;
                }
                _currentB.Set(ref data, next);
            }

            /// <summary>
            /// Address of the slot written last; callers read it right after SetNext to bind it.
            /// </summary>
            public long CurrentGPUAddress
            {
                get
                {
                    return _currentB.GetGPUAddress(_current);
                }
            }
        }

        /// <summary>
        /// Same ring as PoolBuffer, but each slot holds a fixed-length array, rounded up to 256
        /// bytes as a whole; for example, three 64-byte elements take 256 bytes.
        /// </summary>
        private class PoolBufferArray<T> where T:struct
        {
            UploadBuffer<T> _startB;
            UploadBuffer<T> _currentB;
            int _count;
            int _arrayLen;
            int _current = -1;

            public PoolBufferArray(RenderDevice12 device, string name, int arrayLen, int count)
            {
                _arrayLen = arrayLen;
                _count = count;
                var s = (arrayLen * RenderDevice12.UploadBuffer<T>.SizeT + 255) >> 8 << 8;
                _startB = _currentB = new RenderDevice12.UploadBuffer<T>(device, name, count * s, s);
            }

            public void Reset()
            {
                _currentB = _startB;
                _current = -1;
            }

            /// <summary>
            /// Rejects null or an array of the wrong length by returning false without advancing,
            /// so the caller keeps the slot it had bound before.
            /// </summary>
            public bool SetNext(T[] data)
            {
                if (data == null)
                {
                    return false;
                }
                if (data.Length != _arrayLen)
                {
                    return false;
                }
                var next = ++_current;
                if (next == _count)
                {
                    _currentB = _currentB.GetOrCreateNextBuffer();
                    next = _current = 0;
                }
                _currentB.Set(data, next);
                return true;
            }

            public int CurrentSlot
            {
                get
                {
                    return _current;
                }
            }

            public long CurrentGPUAddress
            {
                get
                {
                    return _currentB.GetGPUAddress(_current);
                }
            }
        }

        /// <summary>
        /// One pool per constant buffer of the normal root signature; the hit-test path uses only
        /// the two transform pools.
        /// </summary>
        PoolBuffer<TransformsLocalToWorld> _bufTransLocalToWorld;
        PoolBuffer<TransformsWorldToScreen> _bufTransWorldToScreen;
        PoolBuffer<Matrix> _bufTransTexture;
        PoolBuffer<Material> _bufMaterials;
        PoolBuffer<MaterialFactors> _bufMaterialFactors;
        PoolBuffer<LightControl> _bufLightingControl;
        PoolBufferArray<Light> _bufLights;

        /// <summary>
        /// Tables of eight textures and eight samplers for registers t0-t7 and s0-s7.
        /// </summary>
        DescriptorMapArray _descrMapTextures;
        DescriptorMapArray _descrMapSamplers;

        /// <summary>
        /// Created on the first DrawUserPrimitives.
        /// </summary>
        BufferPool<Resource> _poolUserBuffers;

        /// <summary>
        /// Root parameter indices of the normal root signature. CreateRootSignatureNormal places
        /// each parameter at its enum value, and the Set calls use the same values.
        /// </summary>
        enum RootSignatureEntry
        {
            WorldTransform,
            Material,
            MaterialFactors,
            MaterialTextures,
            Samplers,
            TextureTransform,
            MainViewProjTransform,
            LightingControl,
            Lights,
            NumEntries,
        }

        /// <summary>
        /// Root parameter indices of the hit-test root signature, used the same way by
        /// CreateRootSignatureHitTest and the hit-test Set calls.
        /// </summary>
        enum RootSignatureEntryHitTest
        {
            WorldTransform,
            MainViewProjTransform,
            GlobalColor,
            NumEntries,
        }

        /// <summary>
        /// Builds and initializes a device for the window. If Initialize throws, the partly built
        /// device is disposed before the exception is rethrown, so resources already collected are
        /// released.
        /// </summary>
        public static RenderDevice12 CreateDevice(IntPtr hWnd, RenderDevice.Settings settings)
        {
            RenderDevice12 renderDevice = null;
            try
            {
                renderDevice = new RenderDevice12(settings);
                renderDevice.Initialize(hWnd);
                return renderDevice;
            }
            catch (Exception)
            {
                renderDevice?.Dispose();
                throw;
            }
        }

        public RenderDevice12(RenderDevice.Settings settings)
            : base(settings)
        {
        }

        /// <summary>
        /// Creates everything the device needs, in dependency order: the device and queues first,
        /// then the swap chain, the heaps with the null descriptors the maps are seeded with, the
        /// pools, shaders and root signatures, the base-class states, the command lists, and
        /// finally the first targets through SetViewSize. The maps need the heaps, and with a swap
        /// chain SetViewSize reads _commandAllocatorSwapCh, so the lists must come first.
        /// </summary>
        private void Initialize(IntPtr hwnd)
        {
            _hwnd = hwnd;
            _factory = _disposables.Collect(new Factory4());
            // Unless ForceWARP is set, each hardware adapter is tried in enumeration order and the
            // first one that accepts device creation is kept; an adapter whose creation throws is
            // skipped.
            if (!((RenderDevice.CreateMode.ForceWARP & settings.CreateMode) != 0))
            {
                foreach (var adapter in _factory.Adapters)
                {
                    try
                    {
                        _device = _disposables.Collect(new Device(adapter));
                        _adapter = adapter;
                        _device.Name = "DX12DeviceHw";
                    }
                    catch
                    {
                        continue;
                    }
                    break;
                }
            }

            // With no hardware device, falls back to the WARP software adapter at feature level
            // 12_0.
            if (_device == null)
            {
                var adapter = _factory.GetWarpAdapter();
                _device = _disposables.Collect(new Device(adapter, FeatureLevel.Level_12_0));
                _adapter = adapter;
                _device.Name = "DX12DeviceWARP";
            }

            _commandQueueNormal = new CommandQueueWithFence(this, CommandListType.Direct);
            _commandQueueCopy = new CommandQueueWithFence(this, CommandListType.Copy);
            _commandQueueHitTest = new CommandQueueWithFence(this, CommandListType.Direct);

            if (settings.UseSwapChain)
            {
                // The swap chain starts at 1x1, and SetViewSize at the end of Initialize resizes
                // it. Under the flip model a swap chain is created on a queue rather than a
                // device, hence the implicit conversion of the normal queue.
                var desc = new SwapChainDescription1()
                {
                    BufferCount = _bufferCount,
                    Format = Format.B8G8R8A8_UNorm,
                    SampleDescription = new SampleDescription(1, 0),
                    SwapEffect = SwapEffect.FlipSequential,
                    Usage = Usage.RenderTargetOutput,
                    Width = 1, Height = 1,
                    Stereo = false,
                    Flags = SwapChainFlags.None,
                    Scaling = Scaling.None,
                    AlphaMode = AlphaMode.Unspecified,
                };
                // SwapChain1 is needed only to query SwapChain3, which exposes
                // CurrentBackBufferIndex; the using block releases the temporary interface.
                using (var sc = new SwapChain1(_factory, _commandQueueNormal, hwnd, ref desc, null, null))
                {
                    _swapChain = _disposables.Collect(sc.QueryInterface<SwapChain3>());
                }
                _swapChain.DebugName = "DX12SwapChain";
            }
            // IgnoreAll stops DXGI from reacting to window messages such as Alt+Enter on this
            // window.
            _factory.MakeWindowAssociation(hwnd, WindowAssociationFlags.IgnoreAll);

            // The RTV and DSV heaps hold two descriptors each, one for the normal target and one
            // for the hit-test target.
            _descriptorHeapRTs = new DescriptorHeapHelper(this, DescriptorHeapType.RenderTargetView, false, Descr_RT_DS_Count);
            _descriptorHeapDSs = new DescriptorHeapHelper(this, DescriptorHeapType.DepthStencilView, false, Descr_RT_DS_Count);
            _descriptorHeapCBsStaging = new DescriptorHeapHelper(this, DescriptorHeapType.ConstantBufferViewShaderResourceViewUnorderedAccessView, false, MaxTextures);
            _descriptorHeapCBsDefault = new DescriptorHeapHelper(this, DescriptorHeapType.ConstantBufferViewShaderResourceViewUnorderedAccessView, true, MaxTextures);
            _descriptorHeapSsStaging = new DescriptorHeapHelper(this, DescriptorHeapType.Sampler, false, MaxTextures);
            _descriptorHeapSsDefault = new DescriptorHeapHelper(this, DescriptorHeapType.Sampler, true, MaxTextures);

            // A view with no resource behind it is a null descriptor, and shader reads treat it as
            // an empty texture. It fills texture registers that have nothing bound. The component
            // mapping value is the identity mapping, the same as Direct3D 12's default.
            _descrNullTexture = _descriptorHeapCBsStaging.Allocate();
            _device.CreateShaderResourceView(
                    null,
                    new ShaderResourceViewDescription()
                    {
                        Format = Format.B8G8R8X8_UNorm,
                        Dimension = ShaderResourceViewDimension.Texture2D,
                        Shader4ComponentMapping = (1 << 3 | 2 << 6 | 3 << 9) | (1 << 12),
                    },
                    _descriptorHeapCBsStaging.GetCPUAddress(_descrNullTexture)
                );

            // Default sampler: trilinear filtering with wrapping on all axes, used for every
            // sampler register until one is changed.
            _descrDefaultSampler = _descriptorHeapSsStaging.Allocate();
            _device.CreateSampler(new SamplerStateDescription()
                {
                    Filter = Filter.MinMagMipLinear,
                    AddressU = TextureAddressMode.Wrap,
                    AddressV = TextureAddressMode.Wrap,
                    AddressW = TextureAddressMode.Wrap,
                    BorderColor = SharpDX.Color.Black,
                    ComparisonFunction = Comparison.Never,
                    MaximumAnisotropy = 16,
                    MipLodBias = 0,
                    MinimumLod = 0,
                    MaximumLod = 16,
                }, _descriptorHeapSsStaging.GetCPUAddress(_descrDefaultSampler));

            _bufTransLocalToWorld = new PoolBuffer<TransformsLocalToWorld>(this, "TransformsLocalToWorld", ObjectsChunkSize);
            _bufTransWorldToScreen = new PoolBuffer<TransformsWorldToScreen>(this, "TransformsWorldToScreen", ObjectsChunkSize);
            _bufTransTexture = new PoolBuffer<Matrix>(this, "TransformsTexture", ObjectsChunkSize);
            _bufMaterials = new PoolBuffer<Material>(this, "Materials", ObjectsChunkSize);
            _bufMaterialFactors = new PoolBuffer<MaterialFactors>(this, "MaterialFactors", ObjectsChunkSize);
            // The lights pool holds arrays of exactly 3; PoolBufferArray.SetNext rejects other
            // lengths.
            _bufLights = new PoolBufferArray<Light>(this, "Lights", 3, ObjectsChunkSize);
            _bufLightingControl = new PoolBuffer<LightControl>(this, "LightControl", ObjectsChunkSize);
            // Seeds the texture table with the null texture in all eight positions, so
            // CurrentDescriptorGPUAddress is valid at the first BeginScene.
            _descrMapTextures = new DescriptorMapArray(this, _descriptorHeapCBsStaging, _descriptorHeapCBsDefault, 8);
            int[] texs = new int[8];
            for (int i = 0; i < 8; i++)
            {
                texs[i] = _descrNullTexture;
            }
            _descrMapTextures.SetSlot(texs);
            // Same seeding for samplers, using the default sampler.
            _descrMapSamplers = new DescriptorMapArray(this, _descriptorHeapSsStaging, _descriptorHeapSsDefault, 8);
            int[] ssamp = new int[8];
            for (int i = 0; i < 8; i++)
            {
                ssamp[i] = _descrDefaultSampler;
            }
            _descrMapSamplers.SetSlot(ssamp);

            _hitTestRendering = false;
            _defaultShaderHitTest = RenderShader12.CreateShader(this, "hit_test");
            // SizeOf on the Color4 instance gives the byte count of its four floats.
            _buffGlobalColor = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf<Color4>(_globalAmbient));
            InitTransforms();
            CreateRootSignatureNormal();
            CreateRootSignatureHitTest();

            InitStockStates();
            InitializeDefaults();

            // Command lists are created open. Each is closed, executed empty and waited on, so it
            // starts closed with an idle allocator, the state BeginScene and the upload code
            // expect before calling Reset.
            _commandAllocatorCopy = _disposables.Collect(_device.CreateCommandAllocator(CommandListType.Copy));
            _commandAllocatorCopy.Name = "DX12CommandAllocatorCopy";
            _commandListCopy = _disposables.Collect(_device.CreateCommandList(CommandListType.Copy, _commandAllocatorCopy, null));
            _commandListCopy.Name = "DX12CommandList";
            _commandListCopy.Close();
            _commandQueueCopy.ExecuteCommandList(_commandListCopy);
            _commandQueueCopy.WaitForPrevToComplete();

            _commandAllocatorHitTest = _disposables.Collect(_device.CreateCommandAllocator(CommandListType.Direct));
            _commandAllocatorHitTest.Name = "DX12CommandAllocator";
            _commandListHitTest = _disposables.Collect(_device.CreateCommandList(CommandListType.Direct, _commandAllocatorHitTest, null));
            _commandListHitTest.Name = "DX12CommandList";
            _commandListHitTest.Close();
            _commandQueueHitTest.ExecuteCommandList(_commandListHitTest);
            _commandQueueHitTest.WaitForPrevToComplete();
            
            // With a swap chain there is one pair per back buffer, and the normal pair starts as
            // the one for buffer 0. Present and SetViewSize later switch it to the current back
            // buffer.
            if (_swapChain != null)
            {
                _commandAllocatorSwapCh = new CommandAllocator[_bufferCount];
                _commandListSwapCh = new GraphicsCommandList[_bufferCount];
                for (int i = 0; i < _bufferCount; i++)
                {
                    _commandAllocatorSwapCh[i] = _disposables.Collect(_device.CreateCommandAllocator(CommandListType.Direct));
                    _commandAllocatorSwapCh[i].Name = "DX12CommandAllocatorSwapCh" + i;
                    _commandListSwapCh[i] = _disposables.Collect(_device.CreateCommandList(CommandListType.Direct, _commandAllocatorSwapCh[i], null));
                    _commandListSwapCh[i].Name = "DX12CommandList" + i;
                    _commandListSwapCh[i].Close();
                    _commandQueueNormal.ExecuteCommandList(_commandListSwapCh[i]);
                    _commandQueueNormal.WaitForPrevToComplete();
                    if (i == 0)
                    {
                        _commandAllocatorNormal = _commandAllocatorSwapCh[i];
                        _commandListNormal = _commandListSwapCh[i];
                    }
                }
            }
            else
            {
                _commandAllocatorNormal = _disposables.Collect(_device.CreateCommandAllocator(CommandListType.Direct));
                _commandAllocatorNormal.Name = "DX12CommandAllocator";
                _commandListNormal = _disposables.Collect(_device.CreateCommandList(CommandListType.Direct, _commandAllocatorNormal, null));
                _commandListNormal.Name = "DX12CommandList";
                _commandListNormal.Close();
                _commandQueueNormal.ExecuteCommandList(_commandListNormal);
                _commandQueueNormal.WaitForPrevToComplete();
            }

            // Creates the first render targets; this must follow the command-list setup above.
            SetViewSize(false, 1, 1);
        }

        /// <summary>
        /// Root signature for normal scenes, with nine parameters. Root CBVs sit at b0-b2 for the
        /// vertex shader and b0-b3 for the pixel shader, plus descriptor tables for eight textures
        /// (t0-t7) and eight samplers (s0-s7). Registers repeat across stages without clashing
        /// because each parameter is visible to one stage only.
        /// </summary>
        private void CreateRootSignatureNormal()
        {
            var param = new RootParameter[9];
            param[(int)RootSignatureEntry.WorldTransform] = new RootParameter(ShaderVisibility.Vertex, new RootDescriptor(0, 0), RootParameterType.ConstantBufferView);
            param[(int)RootSignatureEntry.Material] = new RootParameter(ShaderVisibility.Pixel, new RootDescriptor(1, 0), RootParameterType.ConstantBufferView);
            param[(int)RootSignatureEntry.MaterialFactors] = new RootParameter(ShaderVisibility.Pixel, new RootDescriptor(2, 0), RootParameterType.ConstantBufferView);
            param[(int)RootSignatureEntry.MaterialTextures] = new RootParameter(ShaderVisibility.Pixel, new DescriptorRange[]
            {
                new DescriptorRange()
                {
                    RangeType = DescriptorRangeType.ShaderResourceView,
                    BaseShaderRegister = 0,
                    DescriptorCount = 8,
                }
            });
            param[(int)RootSignatureEntry.Samplers] = new RootParameter(ShaderVisibility.Pixel, new DescriptorRange[]
            {
                new DescriptorRange()
                {
                    RangeType = DescriptorRangeType.Sampler,
                    BaseShaderRegister = 0,
                    DescriptorCount = 8,
                }
            });
            param[(int)RootSignatureEntry.TextureTransform] = new RootParameter(ShaderVisibility.Vertex, new RootDescriptor(2, 0), RootParameterType.ConstantBufferView);
            param[(int)RootSignatureEntry.MainViewProjTransform] = new RootParameter(ShaderVisibility.Vertex, new RootDescriptor(1, 0), RootParameterType.ConstantBufferView);
            param[(int)RootSignatureEntry.LightingControl] = new RootParameter(ShaderVisibility.Pixel, new RootDescriptor(0, 0), RootParameterType.ConstantBufferView);
            param[(int)RootSignatureEntry.Lights] = new RootParameter(ShaderVisibility.Pixel, new RootDescriptor(3, 0), RootParameterType.ConstantBufferView);
            // AllowInputAssemblerInputLayout is needed because the pipelines read vertices through
            // input layouts.
            var signatureDescr = new RootSignatureDescription(RootSignatureFlags.AllowInputAssemblerInputLayout, param);
            _rootSignatureNormal = _disposables.Collect(_device.CreateRootSignature(signatureDescr.Serialize()));
            _rootSignatureNormal.Name = "DX12RootSignatureNormal";
        }

        /// <summary>
        /// Hit-test root signature: the two transform views for the vertex shader, plus four 32-bit
        /// constants at pixel register b0 that hold the global color.
        /// </summary>
        private void CreateRootSignatureHitTest()
        {
            var param = new RootParameter[3];
            param[(int)RootSignatureEntryHitTest.WorldTransform] = new RootParameter(ShaderVisibility.Vertex, new RootDescriptor(0, 0), RootParameterType.ConstantBufferView);
            param[(int)RootSignatureEntryHitTest.MainViewProjTransform] = new RootParameter(ShaderVisibility.Vertex, new RootDescriptor(1, 0), RootParameterType.ConstantBufferView);
            param[(int)RootSignatureEntryHitTest.GlobalColor] = new RootParameter(ShaderVisibility.Pixel, new RootConstants(0, 0, 4));

            var signatureDescr = new RootSignatureDescription(RootSignatureFlags.AllowInputAssemblerInputLayout, param);
            _rootSignatureHitTest = _disposables.Collect(_device.CreateRootSignature(signatureDescr.Serialize()));
            _rootSignatureHitTest.Name = "DX12RootSignatureHitTest";
        }

        /// <summary>
        /// Sizes the render targets for a view; zero or negative sizes become 1. Targets are
        /// rebuilt only on reset, on the first call, or when the request exceeds the current size
        /// in either direction; otherwise only the viewport changes and the buffers stay. When
        /// growing without reset, BiggerOrRounded picks the new buffer size from the old and the
        /// requested one.
        /// </summary>
        public override void SetViewSize(bool reset, int width, int height)
        {
            if (width <= 0) width = 1;
            if (height <= 0) height = 1;
            if (reset || _renderTargetNormal == null || _renderTargetNormal.Description.Width < width || _renderTargetNormal.Description.Height < height)
            {
                int buffWidth = reset || _renderTargetNormal == null ? width : BiggerOrRounded((int)_renderTargetNormal.Description.Width, width);
                int buffHeight = reset || _renderTargetNormal == null ? height : BiggerOrRounded((int)_renderTargetNormal.Description.Height, height);
                // Every size-dependent resource is released first, including the hit-test targets
                // and their readback copies. EnableHitTestRendering and DisableHitTestRendering
                // recreate those at the new size when they are next used.
                if (_surface9 != null)
                {
                    _disposables.RemoveAndDispose(ref _surface9);
                }
                if (_texture9 != null)
                {
                    _disposables.RemoveAndDispose(ref _texture9);
                }
                if (_renderTargetSS != null)
                {
                    _disposables.RemoveAndDispose(ref _renderTargetSS);
                }
                if (_bufferStage != null)
                {
                    _disposables.RemoveAndDispose(ref _bufferStage);
                }
                if (_renderTargetNormal != null)
                {
                    _disposables.RemoveAndDispose(ref _renderTargetNormal);
                }
                if (_depthStencilNormal != null)
                {
                    _disposables.RemoveAndDispose(ref _depthStencilNormal);
                }
                if (_renderTargetHitTestCopy != null)
                {
                    _disposables.RemoveAndDispose(ref _renderTargetHitTestCopy);
                }
                if (_renderTargetHitTest != null)
                {
                    _disposables.RemoveAndDispose(ref _renderTargetHitTest);
                }
                if (_depthStencilHitTestCopy != null)
                {
                    _disposables.RemoveAndDispose(ref _depthStencilHitTestCopy);
                }
                if (_depthStencilHitTest != null)
                {
                    _disposables.RemoveAndDispose(ref _depthStencilHitTest);
                }
                // The queue is drained before ResizeBuffers because the back buffers must not be
                // in use. A count of 0 and Format.Unknown keep the existing count and format. The
                // current back buffer and its allocator and list pair are then picked up again.
                if (_swapChain != null)
                {
                    _commandQueueNormal.WaitForPrevToComplete();
                    _swapChain.ResizeBuffers(0, buffWidth, buffHeight, Format.Unknown, SwapChainFlags.None);
                    var next = _swapChain.CurrentBackBufferIndex;
                    _renderTargetSS = _disposables.Collect(_swapChain.GetBackBuffer<Resource>(next));
                    _renderTargetSS.Name = "DX12RenderTargetSS" + next;
                    _commandAllocatorNormal = _commandAllocatorSwapCh[next];
                    _commandListNormal = _commandListSwapCh[next];
                }
                // The main target uses the configured sample count and an sRGB format, with an
                // optimized clear value of transparent black.
                var rtDescr = new ResourceDescription()
                {
                    Alignment = 0,
                    Width = buffWidth,
                    Height = buffHeight,
                    DepthOrArraySize = 1,
                    MipLevels = 1,
                    Dimension = ResourceDimension.Texture2D,
                    SampleDescription = new SampleDescription(settings.MultiSampleCount, settings.MultiSampleQuality),
                    Format = Format.B8G8R8A8_UNorm_SRgb,
                    Flags = ResourceFlags.AllowRenderTarget,
                };
                _renderTargetNormal = _disposables.Collect(_device.CreateCommittedResource(new HeapProperties(HeapType.Default), HeapFlags.None, rtDescr, ResourceStates.Common, new ClearValue() { Format = Format.B8G8R8A8_UNorm_SRgb, Color = new SharpDX.Mathematics.Interop.RawVector4(0, 0, 0, 0) }));
                _renderTargetNormal.Name = "DX12RenderTargetNormal";
                _device.CreateRenderTargetView(_renderTargetNormal, null, _descriptorHeapRTs.GetCPUAddress(Descr_RT_DS_Normal));
                // Without a swap chain, the image leaves through a shared D3D9 surface when one
                // can be created, and otherwise through a readback buffer.
                if (_swapChain == null)
                {
                    if (!((RenderDevice.CreateMode.ForceWARP & settings.CreateMode) != 0))
                    {
                        InitD3D9Helper();
                    }
                    // The D3D9 texture is created with a share handle that Direct3D 12 opens as
                    // _renderTargetSS, so ResolveOrCopy writes straight into the surface
                    // GetRenderTargetNativePtr returns.
                    if (_device9 != null)
                    {
                        IntPtr shared = IntPtr.Zero;
                        _texture9 = _disposables.Collect(new SharpDX.Direct3D9.Texture(_device9, buffWidth, buffHeight, 1, SharpDX.Direct3D9.Usage.RenderTarget, SharpDX.Direct3D9.Format.A8R8G8B8, SharpDX.Direct3D9.Pool.Default, ref shared));
                        _surface9 = _disposables.Collect(_texture9.GetSurfaceLevel(0));
                        IntPtr hsurface;
                        // OpenSharedHandle turns the D3D9 share handle into a Direct3D 12 resource
                        // pointer, which is then wrapped as a Resource.
                        _device.OpenSharedHandle(shared, typeof(Resource).GUID, out hsurface);
                        _renderTargetSS = _disposables.Collect(new Resource(hsurface));
                        _renderTargetSS.Name = "DX12RenderTargetStageD3D9";
                    }
                    else
                    {
                        var rtssDescr = _renderTargetNormal.Description;
                        rtssDescr.Alignment = 0;
                        // A multi-sampled main target needs a single-sample texture to resolve
                        // into before the copy to readback.
                        if (rtssDescr.SampleDescription.Count != 1)
                        {
                            rtssDescr.SampleDescription = new SampleDescription(1, 0);
                            _renderTargetSS = _disposables.Collect(_device.CreateCommittedResource(new HeapProperties(HeapType.Default), HeapFlags.None, rtssDescr, ResourceStates.Common, null));
                            _renderTargetSS.Name = "DX12RenderTargetSS";
                        }
                        var allocInfoRT = _device.GetResourceAllocationInfo(1, rtssDescr);
                        // Rows in the readback buffer are padded to 256 bytes, the copy pitch
                        // alignment Direct3D 12 requires. For example, width 1000 gives 4000 bytes
                        // per row, padded to 4096.
                        int strideInBytesN = (buffWidth * 4 + 255) / 256 * 256;
                        _bufferStage = _disposables.Collect(_device.CreateCommittedResource(new HeapProperties(HeapType.Readback), HeapFlags.None, ResourceDescription.Buffer(strideInBytesN * buffHeight, ResourceFlags.None, allocInfoRT.Alignment), ResourceStates.Common, null));
                        _bufferStage.Name = "DX12BufferStage";
                    }
                }

                // The depth buffer copies the main target's size and sample count, so the two can
                // be bound together.
                var dsDescr = _renderTargetNormal.Description;
                dsDescr.Alignment = 0;
                dsDescr.Format = Format.D32_Float;
                dsDescr.Flags = ResourceFlags.AllowDepthStencil;
                _depthStencilNormal = _disposables.Collect(_device.CreateCommittedResource(new HeapProperties(HeapType.Default), HeapFlags.None, dsDescr, ResourceStates.Common, new ClearValue() { Format = Format.D32_Float, DepthStencil = new DepthStencilValue() { Depth = 1.0f } }));
                _depthStencilNormal.Name = "DX12DepthStencilNormal";
                _device.CreateDepthStencilView(_depthStencilNormal, null, _descriptorHeapDSs.GetCPUAddress(Descr_RT_DS_Normal));
            }
            // SourceSize shows only the requested width and height of the back buffer, which may
            // be larger.
            if (_swapChain != null)
            {
                _swapChain.SourceSize = new Size2(width, height);
            }
            Viewport = new Viewport(0, 0, width, height, 0.0f, 1.0f);
            base.SetViewSize(reset, width, height);
        }

        /// <summary>
        /// Depends only on the ForceWARP setting.
        /// </summary>
        public override string Name
        {
            get
            {
                return (RenderDevice.CreateMode.ForceWARP & settings.CreateMode) == 0 ? "DX12" : "DX12WARP";
            }
        }

        /// <summary>
        /// Writes adapter properties as key=value lines, and adds the D3D9 adapter details when the
        /// interop helper exists.
        /// </summary>
        public override void DumpInfo(TextWriter writer)
        {
            writer.WriteLine("D3DDeviceType=RenderDevice12");
            var descr = _adapter.Description;
            writer.WriteLine("D3D12Description=" + descr.Description);
            writer.WriteLine("D3D12DeviceId=" + descr.DeviceId);
            writer.WriteLine("D3D12Revision=" + descr.Revision);
            writer.WriteLine("D3D12SubsystemId=" + descr.SubsystemId);
            writer.WriteLine("D3D12VendorId=" + descr.VendorId);
            writer.WriteLine("D3D12DedicatedSystemMemory=" + descr.DedicatedSystemMemory);
            writer.WriteLine("D3D12DedicatedVideoMemory=" + descr.DedicatedVideoMemory);
            writer.WriteLine("D3D12SharedSystemMemory=" + descr.SharedSystemMemory);
            if (_direct3D9 != null)
            {
                RenderDevice9.DumpD3D9Info(writer, _direct3D9.Adapters[0].Details);
            }
        }

        /// <summary>
        /// Records only while a scene is open; BeginScene calls it again so a viewport set between
        /// scenes takes effect.
        /// </summary>
        protected override void ApplyViewport()
        {
            if (!_isRendering)
            {
                return;
            }
            // The scissor rectangle covers the viewport's width and height from the origin.
            _commandListRendering.SetViewport(_viewport);
            _commandListRendering.SetScissorRectangles(new SharpDX.Mathematics.Interop.RawRectangle(0, 0, (int)_viewport.Width, (int)_viewport.Height));
        }

        /// <summary>
        /// Clears the targets of the current scene; outside a scene nothing is recorded. The
        /// stencil value is truncated to a byte.
        /// </summary>
        public override void Clear(ClearFlags flags, Color4 color, float depth, int stensil)
        {
            if (!_isRendering)
            {
                return;
            }
            if (flags.HasFlag(ClearFlags.RenderTarget))
            {
                // The clear goes through the descriptor slot chosen in BeginScene, so a hit-test
                // scene clears the hit-test target.
                _commandListRendering.ClearRenderTargetView(_descriptorHeapRTs.GetCPUAddress(_descr_RT_DS_Rendering), new SharpDX.Mathematics.Interop.RawColor4(color.Red, color.Green, color.Blue, color.Alpha), 0, null);
            }
            SharpDX.Direct3D12.ClearFlags flagsDS = 0;
            if (flags.HasFlag(ClearFlags.Depth))
            {
                flagsDS |= SharpDX.Direct3D12.ClearFlags.FlagsDepth;
            }
            if (flags.HasFlag(ClearFlags.Stensil))
            {
                flagsDS |= SharpDX.Direct3D12.ClearFlags.FlagsStencil;
            }
            if (flagsDS != 0)
            {
                // Depth and stencil are cleared in one call when either flag is requested.
                _commandListRendering.ClearDepthStencilView(_descriptorHeapDSs.GetCPUAddress(_descr_RT_DS_Rendering), flagsDS, depth, (byte)stensil);
            }
        }

        /// <summary>
        /// Opens a scene. It resets the allocator and list for the normal or hit-test path, binds
        /// the root signature and both shader-visible heaps, restarts every constant pool at its
        /// first slot with the current state, binds those slots, and moves the targets into
        /// writable states. The list stays open until a submitting method closes it; a second
        /// BeginScene while a scene is open does nothing.
        /// </summary>
        public override void BeginScene()
        {
            if (_isRendering)
            {
                return;
            }
            _isRendering = true;
            _lastPipelineState = null;
            _commandListRendering = _hitTestRendering ? _commandListHitTest : _commandListNormal;
            var alloc = _hitTestRendering ? _commandAllocatorHitTest : _commandAllocatorNormal;
            // Resetting an allocator is valid only once the GPU is done with its previous list.
            // Every submit in this class waits on the fence, so that condition holds here.
            alloc.Reset();
            _commandListRendering.Reset(alloc, null);
            _commandListRendering.SetGraphicsRootSignature(_hitTestRendering ? _rootSignatureHitTest : _rootSignatureNormal);
            // A list can have one CBV/SRV/UAV heap and one sampler heap set, and these are those
            // two.
            _commandListRendering.SetDescriptorHeaps(2, new DescriptorHeap[] { _descriptorHeapCBsDefault.Heap, _descriptorHeapSsDefault.Heap });
            ApplyViewport();
            // Applies a pipeline for the current layout straight away, using the topology of the
            // last draw.
            SelectPipelineObject();
            _poolUserBuffers?.FreeBuffersInUse();
            // Resetting a pool rewinds it to slot 0 of its first buffer. Those slots were last
            // read by a list that has already finished executing.
            _bufTransWorldToScreen.Reset();
            _bufTransWorldToScreen.SetNext(ref _transWorldToScreen);
            _bufTransLocalToWorld.Reset();
            _bufTransLocalToWorld.SetNext(ref _transLocalToWorld);
            // The hit-test signature has no material, light or texture entries, so only the
            // transforms and the color constants are bound.
            if (_hitTestRendering)
            {
                _commandListHitTest.SetGraphicsRootConstantBufferView((int)RootSignatureEntryHitTest.WorldTransform, _bufTransLocalToWorld.CurrentGPUAddress);
                _commandListHitTest.SetGraphicsRootConstantBufferView((int)RootSignatureEntryHitTest.MainViewProjTransform, _bufTransWorldToScreen.CurrentGPUAddress);
                // The color is copied to unmanaged memory because the root-constant call takes a
                // pointer.
                System.Runtime.InteropServices.Marshal.StructureToPtr(_lightControl.globalAmbientColor, _buffGlobalColor, false);
                _commandListHitTest.SetGraphicsRoot32BitConstants((int)RootSignatureEntryHitTest.GlobalColor, 4, _buffGlobalColor, 0);
            }
            else
            {
                _bufLights.Reset();
                _bufLights.SetNext(_lights);
                _bufMaterials.Reset();
                _bufMaterials.SetNext(ref _material);
                _bufMaterialFactors.Reset();
                _bufMaterialFactors.SetNext(ref _materialFactors);
                _bufLightingControl.Reset();
                _bufLightingControl.SetNext(ref _lightControl);
                _bufTransTexture.Reset();
                _bufTransTexture.SetNext(ref _transTexture);
                _commandListNormal.SetGraphicsRootConstantBufferView((int)RootSignatureEntry.WorldTransform, _bufTransLocalToWorld.CurrentGPUAddress);
                _commandListNormal.SetGraphicsRootConstantBufferView((int)RootSignatureEntry.Material, _bufMaterials.CurrentGPUAddress);
                _commandListNormal.SetGraphicsRootConstantBufferView((int)RootSignatureEntry.MaterialFactors, _bufMaterialFactors.CurrentGPUAddress);
                _commandListNormal.SetGraphicsRootDescriptorTable((int)RootSignatureEntry.MaterialTextures, _descrMapTextures.CurrentDescriptorGPUAddress);
                _commandListNormal.SetGraphicsRootDescriptorTable((int)RootSignatureEntry.Samplers, _descrMapSamplers.CurrentDescriptorGPUAddress);
                _commandListNormal.SetGraphicsRootConstantBufferView((int)RootSignatureEntry.TextureTransform, _bufTransTexture.CurrentGPUAddress);
                _commandListNormal.SetGraphicsRootConstantBufferView((int)RootSignatureEntry.MainViewProjTransform, _bufTransWorldToScreen.CurrentGPUAddress);
                _commandListNormal.SetGraphicsRootConstantBufferView((int)RootSignatureEntry.LightingControl, _bufLightingControl.CurrentGPUAddress);
                _commandListNormal.SetGraphicsRootConstantBufferView((int)RootSignatureEntry.Lights, _bufLights.CurrentGPUAddress);
            }
            // These three fields record which targets and descriptor slot the scene uses, so Clear
            // and EndScene act on the same set.
            _renderTargetRendering = _hitTestRendering ? _renderTargetHitTest : _renderTargetNormal;
            _depthStencilRendering = _hitTestRendering ? _depthStencilHitTest : _depthStencilNormal;
            _descr_RT_DS_Rendering = _hitTestRendering ? Descr_RT_DS_HitTest : Descr_RT_DS_Normal;
            // Targets rest in the Common state between scenes; EndScene and the copy methods
            // return them there.
            _commandListRendering.ResourceBarrierTransition(_renderTargetRendering, ResourceStates.Common, ResourceStates.RenderTarget);
            _commandListRendering.ResourceBarrierTransition(_depthStencilRendering, ResourceStates.Common, ResourceStates.DepthWrite);
            _commandListRendering.SetRenderTargets(_descriptorHeapRTs.GetCPUAddress(_descr_RT_DS_Rendering), _descriptorHeapDSs.GetCPUAddress(_descr_RT_DS_Rendering));
        }

        /// <summary>
        /// Ends recording of the scene. It moves the depth and color targets back to Common and
        /// drops _commandListRendering. The list is not closed or executed here; ResolveOrCopy,
        /// UpdateAndGetBitmapSource or DisableHitTestRendering does that.
        /// </summary>
        public override void EndScene()
        {
            if (!_isRendering)
            {
                return;
            }
            _isRendering = false;
            // The barriers run in the reverse order of BeginScene.
            _commandListRendering.ResourceBarrierTransition(_depthStencilRendering, ResourceStates.DepthWrite, ResourceStates.Common);
            _commandListRendering.ResourceBarrierTransition(_renderTargetRendering, ResourceStates.RenderTarget, ResourceStates.Common);
            _commandListRendering = null;
        }

        /// <summary>
        /// The readable source for a hit mode: the color target for Object, the depth buffer
        /// otherwise.
        /// </summary>
        internal Resource GetHitTestBuffer(HitMode mode)
        {
            return mode == HitMode.Object ? _renderTargetHitTest : _depthStencilHitTest;
        }

        /// <summary>
        /// The readback copies that DisableHitTestRendering fills for the same mode.
        /// </summary>
        internal Resource GetHitTestBufferStage(HitMode mode)
        {
            return mode == HitMode.Object ? _renderTargetHitTestCopy : _depthStencilHitTestCopy;
        }

        /// <summary>
        /// Checks the radius and the scale before handing them to HitTestParams12.
        /// </summary>
        public override HitTestParams CreateHitTestParams(HitMode mode, Vector2 ptWnd, int wndAreaRadius, float pixelToWorldScale, TraverseContentDelegate filter)
        {
            if (wndAreaRadius < 0)
            {
                throw new ArgumentOutOfRangeException("wndAreaRadius");
            }
            if (pixelToWorldScale <= 0)
            {
                throw new ArgumentOutOfRangeException("pixelToWorldScale");
            }
            return new HitTestParams12(mode, this, ptWnd, wndAreaRadius, pixelToWorldScale, filter);
        }

        /// <summary>
        /// Indexed draw of one instance. The index count is derived from the primitive count for
        /// the type, and startVertex is added to every index read.
        /// </summary>
        public override void DrawIndexedPrimitive(PrimitiveType primitiveType, int startVertex, int numVertices, int startIndex, int primitiveCount)
        {
            if (startVertex < 0)
            {
                throw new ArgumentOutOfRangeException("startVertex");
            }
            if (numVertices < 0)
            {
                throw new ArgumentOutOfRangeException("numVertices");
            }
            if (startIndex < 0)
            {
                throw new ArgumentOutOfRangeException("startIndex");
            }
            if (primitiveCount < 0)
            {
                throw new ArgumentOutOfRangeException("primitiveCount");
            }
            // The exact topology is set on the list for this draw, while its class is stored
            // because pipelines are keyed by class.
            _commandListRendering.PrimitiveTopology = Type2Topology(primitiveType);
            _topology = Type2TopologyType(primitiveType);
            SelectPipelineObject();
            _commandListRendering.DrawIndexedInstanced(CalcVertexCountFromPrimitiveCount(primitiveType, primitiveCount), 1, startIndex, startVertex, 0);
        }

        /// <summary>
        /// Same as DrawIndexedPrimitive, but draws instanceCount instances starting at
        /// startInstance.
        /// </summary>
        public override void DrawIndexedPrimitiveInstanced(PrimitiveType primitiveType, int startVertex, int numVertices, int startIndex, int primitiveCount, int startInstance, int instanceCount)
        {
            if (startVertex < 0)
            {
                throw new ArgumentOutOfRangeException("startVertex");
            }
            if (numVertices < 0)
            {
                throw new ArgumentOutOfRangeException("numVertices");
            }
            if (startIndex < 0)
            {
                throw new ArgumentOutOfRangeException("startIndex");
            }
            if (primitiveCount < 0)
            {
                throw new ArgumentOutOfRangeException("primitiveCount");
            }
            if (startInstance < 0)
            {
                throw new ArgumentOutOfRangeException("startInstance");
            }
            if (instanceCount < 0)
            {
                throw new ArgumentOutOfRangeException("instanceCount");
            }
            _commandListRendering.PrimitiveTopology = Type2Topology(primitiveType);
            _topology = Type2TopologyType(primitiveType);
            SelectPipelineObject();
            _commandListRendering.DrawIndexedInstanced(CalcVertexCountFromPrimitiveCount(primitiveType, primitiveCount), instanceCount, startIndex, startVertex, startInstance);
        }

        /// <summary>
        /// Non-indexed instanced draw; here numVertices is used directly as the vertex count per
        /// instance.
        /// </summary>
        public override void DrawPrimitiveInstanced(PrimitiveType primitiveType, int startVertex, int numVertices, int startInstance, int instanceCount)
        {
            if (startVertex < 0)
            {
                throw new ArgumentOutOfRangeException("startVertex");
            }
            if (numVertices < 0)
            {
                throw new ArgumentOutOfRangeException("numVertices");
            }
            if (startInstance < 0)
            {
                throw new ArgumentOutOfRangeException("startInstance");
            }
            if (instanceCount < 0)
            {
                throw new ArgumentOutOfRangeException("instanceCount");
            }
            _commandListRendering.PrimitiveTopology = Type2Topology(primitiveType);
            _topology = Type2TopologyType(primitiveType);
            SelectPipelineObject();
            _commandListRendering.DrawInstanced(numVertices, instanceCount, startVertex, startInstance);
        }

        /// <summary>
        /// Non-indexed draw of one instance, with the vertex count derived from primitiveCount.
        /// </summary>
        public override void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
        {
            if (startVertex < 0)
            {
                throw new ArgumentOutOfRangeException("startVertex");
            }
            if (primitiveCount < 0)
            {
                throw new ArgumentOutOfRangeException("primitiveCount");
            }
            _commandListRendering.PrimitiveTopology = Type2Topology(primitiveType);
            _topology = Type2TopologyType(primitiveType);
            SelectPipelineObject();
            _commandListRendering.DrawInstanced(CalcVertexCountFromPrimitiveCount(primitiveType, primitiveCount), 1, startVertex, 0);
        }

        /// <summary>
        /// Draws vertices straight from an array. They are written into an upload buffer taken from
        /// the user pool, a layout for T is selected, and the buffer is bound to slot 0 before
        /// DrawPrimitives.
        /// </summary>
        public override void DrawUserPrimitives<T>(PrimitiveType primitiveType, int primitiveCount, T[] primitives, string shaderNormal = null, string shaderHitTest = null)
        {
            if (primitiveCount < 0)
            {
                throw new ArgumentOutOfRangeException("primitiveCount");
            }
            // The pool's factory creates upload-heap buffers in read states, so the GPU can read
            // them without transitions.
            if (_poolUserBuffers == null)
            {
                _poolUserBuffers = _disposables.Collect(new BufferPool<Resource>(size => _device.CreateCommittedResource(new HeapProperties(HeapType.Upload, 1, 1), HeapFlags.None, ResourceDescription.Buffer(size), ResourceStates.GenericRead | ResourceStates.PixelShaderResource | ResourceStates.IndexBuffer | ResourceStates.NonPixelShaderResource, null)));
            }
            var strideInBytes = System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));
            // The buffer holds the vertices of primitiveCount primitives, one element of T per
            // vertex. The draw call receives primitiveCount as its primitive count.
            var vertexCount = CalcVertexCountFromPrimitiveCount(primitiveType, primitiveCount);
            var sizeInBytes = vertexCount * strideInBytes;
            var buffer = _poolUserBuffers.GetOrCreateBuffer(sizeInBytes);
            // Only vertexCount elements are copied, so the array must hold at least that many; the
            // buffer is unmapped right after the write.
            SharpDX.Utilities.Write(buffer.Map(0), primitives, 0, vertexCount);
            buffer.Unmap(0);
            // Fetches or registers the layout for T and makes it current before the draw, because
            // DrawPrimitives selects the pipeline from it.
            RenderInputLayout12.GetOrCreateAndRegister<T>(this, shaderNormal, shaderHitTest).SetCurrent();
            _commandListRendering.SetVertexBuffer(0, new VertexBufferView()
            {
                BufferLocation = buffer.GPUVirtualAddress,
                SizeInBytes = sizeInBytes,
                StrideInBytes = strideInBytes,
            });
            DrawPrimitives(primitiveType, 0, primitiveCount);
        }

        /// <summary>
        /// A 32-bit index buffer built once from an int array. It records the index count and the
        /// range of vertex indices used.
        /// </summary>
        private class RenderIndexBuffer12 : IRenderIndexBuffer, IDeviceResource
        {
            public RenderIndexBuffer12(RenderDevice12 device, string key)
            {
                _device = device ?? throw new ArgumentNullException("device");
                _key = key;
            }

            public int IndexCount
            {
                get;
                private set;
            }

            public int MinVertexIndex
            {
                get;
                private set;
            }

            public int MaxVertexIndex
            {
                get;
                private set;
            }

            public int RangeLength
            {
                get;
                private set;
            }

            public bool IsBuilt
            {
                get
                {
                    return _indexBuffer != null;
                }
            }

            /// <summary>
            /// Scans for the lowest and highest index, then uploads. Example: {5,2,9} gives
            /// MinVertexIndex 2, MaxVertexIndex 9 and RangeLength 8. An empty array leaves minV
            /// above maxV, so both become 0 and RangeLength is 1. A second Build on a built buffer
            /// is ignored.
            /// </summary>
            public void Build(int[] vertexIndex)
            {
                if (!IsBuilt)
                {
                    int minV = int.MaxValue;
                    int maxV = int.MinValue;
                    for (int i = 0; i < vertexIndex.Length; i++)
                    {
                        int value = vertexIndex[i];
                        if (minV > value)
                        {
                            minV = value;
                        }
                        if (maxV < value)
                        {
                            maxV = value;
                        }
                    }
                    if (minV > maxV)
                    {
                        minV = maxV = 0;
                    }
                    MinVertexIndex = minV;
                    MaxVertexIndex = maxV;
                    IndexCount = vertexIndex.Length;
                    _indexBuffer = new UploadBuffer<int>(_device, _key, vertexIndex);
                    RangeLength = maxV - minV + 1;
                }
            }

            public void Dispose()
            {
                if (_indexBuffer != null)
                {
                    _indexBuffer.Dispose();
                    _indexBuffer = null;
                }
            }

            /// <summary>
            /// Binds the whole buffer as R32_UInt to the scene's list, or clears the binding when
            /// the buffer is not built. It must be called inside a scene, since
            /// _commandListRendering is null otherwise.
            /// </summary>
            public void SetCurrent()
            {
                if (_indexBuffer != null)
                {
                    _device._commandListRendering.SetIndexBuffer(new IndexBufferView()
                    {
                        BufferLocation = _indexBuffer.GetGPUAddress(0),
                        SizeInBytes = _indexBuffer.SizeInBytes,
                        Format = Format.R32_UInt,
                    });
                }
                else
                {
                    _device._commandListRendering.SetIndexBuffer(null);
                }
            }

            RenderDevice12 _device;
            string _key;
            UploadBuffer<int> _indexBuffer;
        }

        /// <summary>
        /// Writes the new world transform to a fresh pool slot and rebinds the root view, leaving
        /// the slot used by earlier draws untouched. Outside a scene nothing happens here, and
        /// BeginScene binds the current value.
        /// </summary>
        protected override void UpdateWorldTrans()
        {
            if (_isRendering)
            {
                _bufTransLocalToWorld.SetNext(ref _transLocalToWorld);
                if (_hitTestRendering)
                {
                    _commandListHitTest.SetGraphicsRootConstantBufferView((int)RootSignatureEntryHitTest.WorldTransform, _bufTransLocalToWorld.CurrentGPUAddress);
                }
                else
                {
                    _commandListNormal.SetGraphicsRootConstantBufferView((int)RootSignatureEntry.WorldTransform, _bufTransLocalToWorld.CurrentGPUAddress);
                }
            }
        }

        /// <summary>
        /// Same as UpdateWorldTrans, for the view-projection transform.
        /// </summary>
        protected override void UpdateViewProjTrans()
        {
            if (_isRendering)
            {
                _bufTransWorldToScreen.SetNext(ref _transWorldToScreen);
                if (_hitTestRendering)
                {
                    _commandListHitTest.SetGraphicsRootConstantBufferView((int)RootSignatureEntryHitTest.MainViewProjTransform, _bufTransWorldToScreen.CurrentGPUAddress);
                }
                else
                {
                    _commandListNormal.SetGraphicsRootConstantBufferView((int)RootSignatureEntry.MainViewProjTransform, _bufTransWorldToScreen.CurrentGPUAddress);
                }
            }
        }

        /// <summary>
        /// The texture transform exists only in the normal root signature.
        /// </summary>
        protected override void UpdateTextureTrans()
        {
            if (_isRendering && !_hitTestRendering)
            {
                _bufTransTexture.SetNext(ref _transTexture);
                _commandListNormal.SetGraphicsRootConstantBufferView((int)RootSignatureEntry.TextureTransform, _bufTransTexture.CurrentGPUAddress);
            }
        }

        /// <summary>
        /// Rebinds only when the pool accepted the array, so a _lights array of the wrong length
        /// leaves the previous lights bound.
        /// </summary>
        protected override void UpdateLights()
        {
            if (_isRendering && !_hitTestRendering)
            {
                if (_bufLights.SetNext(_lights))
                {
                    _commandListNormal.SetGraphicsRootConstantBufferView((int)RootSignatureEntry.Lights, _bufLights.CurrentGPUAddress);
                }
            }
        }

        /// <summary>
        /// In hit-test scenes only the global ambient color is passed, as root constants; normal
        /// scenes get the whole structure in a pool slot.
        /// </summary>
        protected override void UpdateLightingControl()
        {
            if (_isRendering)
            {
                if (_hitTestRendering)
                {
                    System.Runtime.InteropServices.Marshal.StructureToPtr(_lightControl.globalAmbientColor, _buffGlobalColor, false);
                    _commandListHitTest.SetGraphicsRoot32BitConstants((int)RootSignatureEntryHitTest.GlobalColor, 4, _buffGlobalColor, 0);
                }
                else
                {
                    _bufLightingControl.SetNext(ref _lightControl);
                    _commandListNormal.SetGraphicsRootConstantBufferView((int)RootSignatureEntry.LightingControl, _bufLightingControl.CurrentGPUAddress);
                }
            }
        }

        /// <summary>
        /// Creates the hit-test targets on first use, matching the main target's size but
        /// single-sample, and switches the device to hit-test mode for the next BeginScene. The
        /// color target uses UNorm rather than sRGB, so written values are stored without gamma
        /// conversion, and it clears to HitTestParams.InvalidRawVector4. The flag is set only when
        /// both targets exist, so not before SetViewSize has made the main targets.
        /// </summary>
        protected override void EnableHitTestRendering()
        {
            if (_renderTargetHitTest == null || _depthStencilHitTest == null)
            {
                if (_renderTargetNormal != null && _renderTargetHitTest == null)
                {
                    var rtDescr = _renderTargetNormal.Description;
                    rtDescr.Alignment = 0;
                    rtDescr.Format = Format.B8G8R8A8_UNorm;
                    rtDescr.SampleDescription = new SampleDescription(1, 0);
                    _renderTargetHitTest = _disposables.Collect(_device.CreateCommittedResource(
                        new HeapProperties(HeapType.Default), HeapFlags.None, rtDescr, ResourceStates.Common,
                        new ClearValue()
                        {
                            Format = Format.B8G8R8A8_UNorm,
                            Color = HitTestParams.InvalidRawVector4
                        }));
                    _renderTargetHitTest.Name = "DX12RenderTargetHitTest";
                    _device.CreateRenderTargetView(_renderTargetHitTest, null, _descriptorHeapRTs.GetCPUAddress(Descr_RT_DS_HitTest));
                }

                if (_depthStencilNormal != null && _depthStencilHitTest == null)
                {
                    var dsDescr = _depthStencilNormal.Description;
                    dsDescr.Alignment = 0;
                    dsDescr.SampleDescription = new SampleDescription(1, 0);
                    _depthStencilHitTest = _disposables.Collect(_device.CreateCommittedResource(
                        new HeapProperties(HeapType.Default), HeapFlags.None, dsDescr, ResourceStates.Common,
                        new ClearValue()
                        {
                            Format = Format.D32_Float,
                            DepthStencil = new DepthStencilValue()
                            {
                                Depth = 1.0f
                            }
                        }));
                    _depthStencilHitTest.Name = "DX12DepthStencilHitTest";
                    _device.CreateDepthStencilView(_depthStencilHitTest, null, _descriptorHeapDSs.GetCPUAddress(Descr_RT_DS_HitTest));
                }
            }

            if (_depthStencilHitTest != null && _renderTargetHitTest != null)
            {
                _hitTestRendering = true;
            }
        }

        /// <summary>
        /// Finishes a hit-test pass. It copies either the color target (Object mode) or the depth
        /// buffer into its readback buffer, then closes, executes and waits for the hit-test list,
        /// which also runs every draw recorded since BeginScene. When it returns, the readback data
        /// is complete and the device is back in normal mode.
        /// </summary>
        protected override void DisableHitTestRendering(HitMode mode)
        {
            if (mode == HitMode.Object)
            {
                if (_renderTargetHitTest != null)
                {
                    var rtDescr = _renderTargetHitTest.Description;
                    int width = (int)rtDescr.Width;
                    int height = (int)rtDescr.Height;
                    // Both formats use 4 bytes per pixel, so the row pitch is width times 4 padded
                    // to 256. For example, width 300 gives 1200, padded to 1280.
                    int strideInBytesN = (width * 4 + 255) / 256 * 256;
                    // Readback buffers are created once per target size, in the CopyDestination
                    // state that readback-heap resources need; SetViewSize drops them.
                    if (_renderTargetHitTestCopy == null)
                    {
                        var allocInfoRT = _device.GetResourceAllocationInfo(1, rtDescr);
                        _renderTargetHitTestCopy = _disposables.Collect(_device.CreateCommittedResource(new HeapProperties(HeapType.Readback), HeapFlags.None, ResourceDescription.Buffer(strideInBytesN * rtDescr.Height, ResourceFlags.None, allocInfoRT.Alignment), ResourceStates.CopyDestination, null));
                    }
                    // The target goes from Common to CopySource for the copy and back again, so
                    // the next scene finds it in Common.
                    _commandListHitTest.ResourceBarrierTransition(_renderTargetHitTest, ResourceStates.Common, ResourceStates.CopySource);
                    var dst = new TextureCopyLocation(_renderTargetHitTestCopy, new PlacedSubResourceFootprint()
                        {
                            Offset = 0,
                            Footprint = new SubResourceFootprint()
                            {
                                Format = Format.B8G8R8A8_UNorm,
                                Width = width,
                                Height = height,
                                Depth = 1,
                                RowPitch = strideInBytesN
                            }
                        });
                    var src = new TextureCopyLocation(_renderTargetHitTest, 0);
                    _commandListHitTest.CopyTextureRegion(dst, 0, 0, 0, src, null);
                    _commandListHitTest.ResourceBarrierTransition(_renderTargetHitTest, ResourceStates.CopySource, ResourceStates.Common);
                }
            }
            else
            {
                if (_depthStencilHitTest != null)
                {
                    var dsDescr = _depthStencilHitTest.Description;
                    int width = (int)dsDescr.Width;
                    int height = (int)dsDescr.Height;
                    int strideInBytesN = (width * 4 + 255) / 256 * 256;
                    if (_depthStencilHitTestCopy == null)
                    {
                        var allocInfoRT = _device.GetResourceAllocationInfo(1, dsDescr);
                        _depthStencilHitTestCopy = _disposables.Collect(_device.CreateCommittedResource(new HeapProperties(HeapType.Readback), HeapFlags.None, ResourceDescription.Buffer(strideInBytesN * dsDescr.Height, ResourceFlags.None, allocInfoRT.Alignment), ResourceStates.CopyDestination, null));
                    }
                    _commandListHitTest.ResourceBarrierTransition(_depthStencilHitTest, ResourceStates.Common, ResourceStates.CopySource);
                    var dst = new TextureCopyLocation(_depthStencilHitTestCopy, new PlacedSubResourceFootprint()
                        {
                            Offset = 0,
                            Footprint = new SubResourceFootprint()
                            {
                                Format = Format.D32_Float,
                                Width = width,
                                Height = height,
                                Depth = 1,
                                RowPitch = strideInBytesN
                            }
                    });
                    var src = new TextureCopyLocation(_depthStencilHitTest, 0);
                    _commandListHitTest.CopyTextureRegion(dst, 0, 0, 0, src, null);
                    _commandListHitTest.ResourceBarrierTransition(_depthStencilHitTest, ResourceStates.CopySource, ResourceStates.Common);
                }
            }
            // Closing here ends the list opened by BeginScene, after EndScene has already returned
            // the targets to Common.
            _commandListHitTest.Close();
            _commandQueueHitTest.ExecuteCommandList(_commandListHitTest);
            _commandQueueHitTest.WaitForPrevToComplete();
            _hitTestRendering = false;
        }

        /// <summary>
        /// Writes a readback buffer to an image file, reading each pixel as 32-bit ARGB with the
        /// 256-byte padded row pitch. The size comes from the main target, which the hit-test
        /// targets copy.
        /// </summary>
        void SaveHitTestToFile(Resource bufferStage, string fileName, bool isRGB)
        {
            try
            {
                var descr = _renderTargetNormal.Description;
                int width = (int)descr.Width;
                int height = (int)descr.Height;
                var ptr = bufferStage.Map(0);
                int strideInBytesN = (width * 4 + 255) / 256 * 256;
                using (var bmp = new System.Drawing.Bitmap(width, height, strideInBytesN, System.Drawing.Imaging.PixelFormat.Format32bppArgb, ptr))
                {
                    bmp.Save(fileName);
                }
            }
            finally
            {
                bufferStage.Unmap(0);
            }
        }

        /// <summary>
        /// Puts the texture's staging descriptor into the given stage of the texture table; null
        /// and non-Direct3D 12 textures get the null texture. This selects or creates the matching
        /// table in the default heap, and in a normal scene the table is rebound at once.
        /// </summary>
        protected override void ApplyTexture(int stage, IRenderTexture texture)
        {
            base.ApplyTexture(stage, texture);
            var rt = texture as RenderTexture12;
            _descrMapTextures.Set(stage, rt == null ? _descrNullTexture : rt.DescrSlot);
            if (_isRendering && !_hitTestRendering)
            {
                if (_descrMapTextures.IsSet)
                {
                    _commandListNormal.SetGraphicsRootDescriptorTable((int)RootSignatureEntry.MaterialTextures, _descrMapTextures.CurrentDescriptorGPUAddress);
                }
            }
        }

        /// <summary>
        /// Looks up or creates the index buffer for key through the device's Resources; a new one
        /// stays unbuilt until Build is called.
        /// </summary>
        public override IRenderIndexBuffer GetOrCreateIndexBuffer(string key)
        {
            return Resources.GetOrCreateResource<RenderIndexBuffer12>(key, () => new RenderIndexBuffer12(this, key));
        }

        public override IRenderTexture GetOrCreateTexture(string key)
        {
            return GetOrCreateTexture12(key);
        }

        /// <summary>
        /// Texture objects are created empty; Load, CreateDynamic or SetData gives them contents
        /// and a descriptor slot.
        /// </summary>
        private RenderTexture12 GetOrCreateTexture12(string key)
        {
            return Resources.GetOrCreateResource<RenderTexture12>(key, () => new RenderTexture12(this, key));
        }

        /// <summary>
        /// Shaders are shared through Resources under their base name.
        /// </summary>
        private RenderShader12 GetOrCreateShader(string baseName)
        {
            return Resources.GetOrCreateResource<RenderShader12>(baseName, () => RenderShader12.CreateShader(this, baseName));
        }

        public override IRenderVertexBuffer GetOrCreateVertexBuffer(string key)
        {
            return Resources.GetOrCreateResource<RenderVertexBuffer12>(key, () => new RenderVertexBuffer12(this, key));
        }

        /// <summary>
        /// A vertex input layout paired with the normal and hit-test shaders that read it. Element
        /// arrays are built from vertex types or face-list formats and cached in static
        /// dictionaries. The layout object itself is shared through Resources under a key made from
        /// its elements and its normal shader name.
        /// </summary>
        private class RenderInputLayout12 : IRenderVertexLayout, IDisposable
        {
            /// <summary>
            /// Static caches shared by all devices: element arrays per vertex type and stream, and
            /// per pair of vertex and instance types.
            /// </summary>
            private static Dictionary<LayoutKey, InputElement[]> s_mapLayouts = new Dictionary<LayoutKey, InputElement[]>();

            private static Dictionary<DualLayoutKey, InputElement[]> s_mapDualLayouts = new Dictionary<DualLayoutKey, InputElement[]>();

            /// <summary>
            /// Builds a text key from each element's format, semantic, semantic index, slot and
            /// byte offset, so layouts with identical elements share one key.
            /// </summary>
            public static string GenerateKey(InputElement[] inputs)
            {
                StringBuilder key = new StringBuilder("vd ", 3 + inputs.Length * 6);
                for (int i = 0; i < inputs.Length; i++)
                {
                    key.Append(s_mapFormat[inputs[i].Format]);
                    key.Append(s_mapSemantics[inputs[i].SemanticName]);
                    key.Append(inputs[i].SemanticIndex);
                    key.Append('|').Append(inputs[i].Slot).Append('.').Append(inputs[i].AlignedByteOffset);
                }
                return key.ToString();
            }

            /// <summary>
            /// Builds, or reads from the cache, the element array for T from its
            /// VertexFieldAttribute fields, all as per-vertex data on the given stream.
            /// </summary>
            private static InputElement[] GetInputElementDescriptor<T>(int stream)
            {
                if (stream < 0)
                {
                    throw new ArgumentException(Localizable.StrNegativeStreamProvided);
                }
                Type type = typeof(T);
                LayoutKey key = new LayoutKey(type, stream);
                if (s_mapLayouts.TryGetValue(key, out InputElement[] curr))
                {
                    return curr;
                }
                curr = new InputElement[VertexFieldAttribute.GetVertexDeclarationsCount(type)];
                // Fills curr from index 0 with one element per attributed field; the lambda maps
                // usage, index, format and offset, and every element reads from stream.
                VertexFieldAttribute.GetVertexDeclarations(type, curr, 0, (attrib, fieldType) => new InputElement(
                    GetUsageName(attrib.Usage),
                    attrib.UsageIndex,
                    GetFormat(attrib.Format, fieldType),
                    attrib.Offset,
                    stream,
                    InputClassification.PerVertexData, 0));
                s_mapLayouts[key] = curr;
                return curr;
            }

            /// <summary>
            /// Element array for a vertex type on stream1 followed by an instance type on stream2.
            /// The instance elements are per-instance data that advance once per instance (step
            /// rate 1).
            /// </summary>
            private static InputElement[] GetInputElementDescriptor<T1, T2>(int stream1, int stream2)
            {
                if (stream1 < 0)
                {
                    throw new ArgumentException(Localizable.StrNegativeStreamProvided, "stream1");
                }
                if (stream2 < 0)
                {
                    throw new ArgumentException(Localizable.StrNegativeStreamProvided, "stream2");
                }
                Type type1 = typeof(T1);
                Type type2 = typeof(T2);
                DualLayoutKey key = new DualLayoutKey(type1, stream1, type2, stream2);
                if (s_mapDualLayouts.TryGetValue(key, out InputElement[] curr))
                {
                    return curr;
                }
                int len1 = VertexFieldAttribute.GetVertexDeclarationsCount(type1);
                int len2 = VertexFieldAttribute.GetVertexDeclarationsCount(type2);
                curr = new InputElement[len1 + len2];
                VertexFieldAttribute.GetVertexDeclarations(type1, curr, 0, (attrib, fieldType) => new InputElement(
                    GetUsageName(attrib.Usage),
                    attrib.UsageIndex,
                    GetFormat(attrib.Format, fieldType),
                    attrib.Offset,
                    stream1,
                    InputClassification.PerVertexData, 0));
                // The instance elements go after the vertex elements, starting at index len1.
                VertexFieldAttribute.GetVertexDeclarations(type2, curr, len1, (attrib, fieldType) => new InputElement(
                    GetUsageName(attrib.Usage),
                    attrib.UsageIndex,
                    GetFormat(attrib.Format, fieldType),
                    attrib.Offset,
                    stream2,
                    InputClassification.PerInstanceData, 1));
                s_mapDualLayouts[key] = curr;
                return curr;
            }

            /// <summary>
            /// Element list for a face-list format: position always, then normal, texture
            /// coordinate, tangent and binormal in that order as the flags allow, all on slot 0.
            /// </summary>
            public static InputElement[] CommonFormatDescriptor(FaceList.Format commonFormat)
            {
                var inputs = new List<InputElement>()
                {
                    new InputElement("POSITION", 0, Format.R32G32B32_Float, 0)
                };
                if (commonFormat.HasFlag(FaceList.Format.Normal))
                {
                    inputs.Add(new InputElement("NORMAL", 0, Format.R32G32B32_Float, 0));
                }
                if (commonFormat.HasFlag(FaceList.Format.TexCoord))
                {
                    inputs.Add(new InputElement("TEXCOORD", 0, Format.R32G32_Float, 0));
                }
                if (commonFormat.HasFlag(FaceList.Format.Tangent))
                {
                    inputs.Add(new InputElement("TANGENT", 0, Format.R32G32B32_Float, 0));
                }
                if (commonFormat.HasFlag(FaceList.Format.BiTangent))
                {
                    inputs.Add(new InputElement("BINORMAL", 0, Format.R32G32B32_Float, 0));
                }
                return inputs.ToArray();
            }

            /// <summary>
            /// Derives the default shader name from the semantics in element order, adding the
            /// semantic index when it is above 0, so each distinct element list maps to its own
            /// shader name.
            /// </summary>
            public static string GetShaderBaseName(InputElement[] inputElements)
            {
                var sb = new StringBuilder("shader", inputElements.Length + 5);
                foreach (var item in inputElements)
                {
                    sb.Append(s_mapSemantics[item.SemanticName]);
                    if (item.SemanticIndex > 0)
                    {
                        sb.Append(item.SemanticIndex);
                    }
                }
                return sb.ToString();
            }

            public static RenderInputLayout12 GetOrCreateAndRegister<T>(RenderDevice12 device, string shaderNormal, string shaderHitTest)
            {
                return GetOrCreateAndRegister(device, GetInputElementDescriptor<T>(0), shaderNormal, shaderHitTest);
            }

            public static RenderInputLayout12 GetOrCreateAndRegister<TVertex, TInstance>(RenderDevice12 device, string shaderNormal, string shaderHitTest)
            {
                return GetOrCreateAndRegister(device, GetInputElementDescriptor<TVertex, TInstance>(0, 1), shaderNormal, shaderHitTest);
            }

            public static RenderInputLayout12 GetOrCreateAndRegister(RenderDevice12 device, FaceList.Format vertextFormat, string shaderNormal, string shaderHitTest)
            {
                return GetOrCreateAndRegister(device, CommonFormatDescriptor(vertextFormat), shaderNormal, shaderHitTest);
            }

            /// <summary>
            /// Gets the layout for these elements and this shader name, building it on the first
            /// request. Build runs only while the layout is unbuilt, so a later request with the
            /// same key but a different hit-test shader keeps the shaders chosen first.
            /// </summary>
            public static RenderInputLayout12 GetOrCreateAndRegister(RenderDevice12 device, InputElement[] inputElements, string shaderNormal, string shaderHitTest)
            {
                string key = GenerateKey(inputElements);
                if (!string.IsNullOrWhiteSpace(shaderNormal))
                {
                    key += " " + shaderNormal;
                }
                // Resources holds one layout per key, so vertex buffers with equal layouts share
                // the same object.
                var layout = device.Resources.GetOrCreateResource<RenderInputLayout12>(key, () => new RenderInputLayout12(device, key));
                layout.Build(inputElements, shaderNormal, shaderHitTest);
                return layout;
            }

            public string Name
            {
                get;
            }

            public InputElement[] Layout
            {
                get
                {
                    return _layout;
                }
            }

            public RenderInputLayout12(RenderDevice12 device, string name)
            {
                _device = device;
                Name = name;
            }

            /// <summary>
            /// Without a named normal shader, the name comes from GetShaderBaseName; without a
            /// hit-test shader, the device's shared one is used.
            /// </summary>
            public void Build(InputElement[] inputElements, string shaderNormal, string shaderHitTest)
            {
                if (!IsBuilt)
                {
                    _shaderNormal = _device.GetOrCreateShader(string.IsNullOrWhiteSpace(shaderNormal) ? GetShaderBaseName(inputElements) : shaderNormal);
                    _shaderHitTest = string.IsNullOrWhiteSpace(shaderHitTest) ? _device._defaultShaderHitTest : _device.GetOrCreateShader(shaderHitTest);
                    _layout = inputElements;
                }
            }

            /// <summary>
            /// Releases the shaders through Resources; the shared default hit-test shader is
            /// skipped because the device owns it.
            /// </summary>
            public void Dispose()
            {
                if (_shaderHitTest != null)
                {
                    if (_shaderHitTest != _device._defaultShaderHitTest)
                    {
                        _device.Resources.ReleaseResourceObject(_shaderHitTest);
                        _shaderHitTest = null;
                    }
                }
                if (_shaderNormal != null)
                {
                    _device.Resources.ReleaseResourceObject(_shaderNormal);
                    _shaderNormal = null;
                }
            }

            /// <summary>
            /// Makes this layout the device's current one for the next pipeline selection, but only
            /// once it is built.
            /// </summary>
            public void SetCurrent()
            {
                if (_layout != null)
                {
                    _device._currentLayoutAndShaders = this;
                }
            }

            public bool IsBuilt
            {
                get
                {
                    return _layout != null;
                }
            }

            public RenderShader12 ShaderNormal
            {
                get
                {
                    return _shaderNormal;
                }
            }

            public RenderShader12 ShaderHitTest
            {
                get
                {
                    return _shaderHitTest;
                }
            }

            public InputElement[] InputElements => _layout;

            RenderDevice12 _device;
            RenderShader12 _shaderNormal;
            RenderShader12 _shaderHitTest;
            InputElement[] _layout;
        }

        /// <summary>
        /// Vertex and pixel shader bytecode, loaded from compiled embedded resources for a base
        /// name. It holds no device objects, so Dispose has nothing to release.
        /// </summary>
        private class RenderShader12 : IDisposable
        {
            public string Name
            {
                get;
                private set;
            }

            public ShaderBytecode VSBytecode
            {
                get;
                private set;
            }

            public ShaderBytecode PSBytecode
            {
                get;
                private set;
            }

            /// <summary>
            /// Creates and loads a shader; if either stage is missing, it disposes the shader and
            /// rethrows.
            /// </summary>
            public static RenderShader12 CreateShader(RenderDevice12 device, string baseName)
            {
                var shader = new RenderShader12(baseName);
                try
                {
                    shader.Build(device, baseName);
                    return shader;
                }
                catch
                {
                    shader.Dispose();
                    throw;
                }
            }

            private RenderShader12(string baseName)
            {
                Name = baseName;
            }

            /// <summary>
            /// Looks for the base name plus _vs_4_0.cso and _ps_4_0.cso under the Shaders. prefix,
            /// and throws an ArgumentException naming the base if either is absent.
            /// </summary>
            private void Build(RenderDevice12 device, string baseName)
            {
                VSBytecode = LoadShaderBytecodeFromEmbeddedResource("Shaders.", baseName, "_vs_4_0.cso");
                if (VSBytecode.Buffer == null)
                {
                    throw new ArgumentException(baseName);
                }
                PSBytecode = LoadShaderBytecodeFromEmbeddedResource("Shaders.", baseName, "_ps_4_0.cso");
                if (PSBytecode.Buffer == null)
                {
                    throw new ArgumentException(baseName);
                }
            }

            /// <summary>
            /// Reads the whole resource into a byte array, which converts implicitly to
            /// ShaderBytecode. A missing resource yields null bytes, and Build turns that into an
            /// exception.
            /// </summary>
            private ShaderBytecode LoadShaderBytecodeFromEmbeddedResource(string prefix, string baseName, string suffix)
            {
                bool found;
                using (var stream = RenderDevice.GetShaderEmbeddedResource(prefix, baseName, suffix, out found))
                {
                    if (stream != null)
                    {
                        var bytes = new byte[stream.Length];
                        stream.Read(bytes, 0, (int)stream.Length);
                        return bytes;
                    }
                }
                return (byte[])null;
            }

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// These layout lookups forward to RenderInputLayout12 with this device.
        /// </summary>
        public override IRenderVertexLayout GetOrCreateVertexLayout(FaceList.Format format, string shaderNormal = null, string shaderHitTest = null)
        {
            return RenderInputLayout12.GetOrCreateAndRegister(this, format, shaderNormal, shaderHitTest);
        }

        public override IRenderVertexLayout GetOrCreateVertexLayout<TVertex>(string shaderNormal = null, string shaderHitTest = null)
        {
            return RenderInputLayout12.GetOrCreateAndRegister<TVertex>(this, shaderNormal, shaderHitTest);
        }

        public override IRenderVertexLayout GetOrCreateVertexLayout<TVertex, TInstance>(string shaderNormal = null, string shaderHitTest = null)
        {
            return RenderInputLayout12.GetOrCreateAndRegister<TVertex, TInstance>(this, shaderNormal, shaderHitTest);
        }

        /// <summary>
        /// Used only in D3D9 interop mode. It submits the normal list, which copies the frame into
        /// the shared surface, and returns the D3D9 surface pointer; it returns zero when no
        /// surface exists.
        /// </summary>
        public override IntPtr GetRenderTargetNativePtr()
        {
            if (_surface9 == null)
            {
                return IntPtr.Zero;
            }
            ResolveOrCopy();
            return _surface9.NativePointer;
        }

        /// <summary>
        /// Copies the finished frame from the main target into _renderTargetSS, resolving first
        /// when multi-sampled. It then closes, executes and waits for the normal list, which
        /// submits the whole scene. It must follow EndScene, since both resources are expected to
        /// rest in Common.
        /// </summary>
        private void ResolveOrCopy()
        {
            if (settings.MultiSampleCount > 1)
            {
                _commandListNormal.ResourceBarrierTransition(_renderTargetNormal, ResourceStates.Common, ResourceStates.ResolveSource);
                _commandListNormal.ResourceBarrierTransition(_renderTargetSS, ResourceStates.Common, ResourceStates.ResolveDest);
                // The resolve uses the main target's sRGB format.
                _commandListNormal.ResolveSubresource(_renderTargetSS, 0, _renderTargetNormal, 0, Format.B8G8R8A8_UNorm_SRgb);
                _commandListNormal.ResourceBarrierTransition(_renderTargetNormal, ResourceStates.ResolveSource, ResourceStates.Common);
                _commandListNormal.ResourceBarrierTransition(_renderTargetSS, ResourceStates.ResolveDest, ResourceStates.Common);
            }
            else
            {
                _commandListNormal.ResourceBarrierTransition(_renderTargetNormal, ResourceStates.Common, ResourceStates.CopySource);
                _commandListNormal.ResourceBarrierTransition(_renderTargetSS, ResourceStates.Common, ResourceStates.CopyDestination);
                _commandListNormal.CopyResource(_renderTargetSS, _renderTargetNormal);
                _commandListNormal.ResourceBarrierTransition(_renderTargetNormal, ResourceStates.CopySource, ResourceStates.Common);
                _commandListNormal.ResourceBarrierTransition(_renderTargetSS, ResourceStates.CopyDestination, ResourceStates.Common);
            }
            _commandListNormal.Close();
            _commandQueueNormal.ExecuteCommandList(_commandListNormal);
            _commandQueueNormal.WaitForPrevToComplete();
        }

        /// <summary>
        /// The readback path. It copies the frame, resolved first when multi-sampled, into the
        /// padded readback buffer, submits and waits, then copies the rows into a cached
        /// WriteableBitmap and returns it. It returns null when no readback buffer exists, as with
        /// a swap chain or with D3D9 interop.
        /// </summary>
        public override System.Windows.Media.Imaging.BitmapSource UpdateAndGetBitmapSource()
        {
            if (_bufferStage == null)
            {
                return null;
            }
            var descr = _renderTargetNormal.Description;
            int width = (int)descr.Width;
            int height = descr.Height;
            int strideInBytesN = (width * 4 + 255) / 256 * 256;
            var dst = new TextureCopyLocation(_bufferStage, new PlacedSubResourceFootprint()
                {
                    Offset = 0,
                    Footprint = new SubResourceFootprint()
                    {
                        Format = Format.B8G8R8A8_UNorm_SRgb,
                        Width = width,
                        Height = height,
                        Depth = 1,
                        RowPitch = strideInBytesN
                    }
                });
            if (settings.MultiSampleCount > 1)
            {
                _commandListNormal.ResourceBarrierTransition(_renderTargetNormal, ResourceStates.Common, ResourceStates.ResolveSource);
                _commandListNormal.ResourceBarrierTransition(_renderTargetSS, ResourceStates.Common, ResourceStates.ResolveDest);
                _commandListNormal.ResolveSubresource(_renderTargetSS, 0, _renderTargetNormal, 0, Format.B8G8R8A8_UNorm_SRgb);
                _commandListNormal.ResourceBarrierTransition(_renderTargetNormal, ResourceStates.ResolveSource, ResourceStates.Common);
                // After the resolve, the single-sample copy goes straight from ResolveDest to
                // CopySource for the readback copy.
                _commandListNormal.ResourceBarrierTransition(_renderTargetSS, ResourceStates.ResolveDest, ResourceStates.CopySource);
                _commandListNormal.ResourceBarrierTransition(_bufferStage, ResourceStates.Common, ResourceStates.CopyDestination);
                var src = new TextureCopyLocation(_renderTargetSS, 0);
                _commandListNormal.CopyTextureRegion(dst, 0, 0, 0, src, null);
                _commandListNormal.ResourceBarrierTransition(_renderTargetSS, ResourceStates.CopySource, ResourceStates.Common);
                _commandListNormal.ResourceBarrierTransition(_bufferStage, ResourceStates.CopyDestination, ResourceStates.Common);
            }
            else
            {
                _commandListNormal.ResourceBarrierTransition(_renderTargetNormal, ResourceStates.Common, ResourceStates.CopySource);
                _commandListNormal.ResourceBarrierTransition(_bufferStage, ResourceStates.Common, ResourceStates.CopyDestination);
                var src = new TextureCopyLocation(_renderTargetNormal, 0);
                _commandListNormal.CopyTextureRegion(dst, 0, 0, 0, src, null);
                _commandListNormal.ResourceBarrierTransition(_renderTargetNormal, ResourceStates.CopySource, ResourceStates.Common);
                _commandListNormal.ResourceBarrierTransition(_bufferStage, ResourceStates.CopyDestination, ResourceStates.Common);
            }
            _commandListNormal.Close();
            _commandQueueNormal.ExecuteCommandList(_commandListNormal);
            _commandQueueNormal.WaitForPrevToComplete();
            try
            {
                // The buffer is mapped only after the fence wait, so the copied data is complete.
                var ptr = _bufferStage.Map(0);
                var stageDsc = _bufferStage.Description;
                // The bitmap is recreated only when it is too small; a larger one is reused, and
                // only the width-by-height rectangle is written.
                if (_bitmapSource == null || _bitmapSource.PixelWidth < width || _bitmapSource.PixelHeight < height)
                {
                    _bitmapSource = new System.Windows.Media.Imaging.WriteableBitmap(width, height, 96, 96, System.Windows.Media.PixelFormats.Bgra32, null);
                }
                try
                {
                    _bitmapSource.Lock();
                    var updateRect = new System.Windows.Int32Rect(0, 0, width, height);
                    // WritePixels takes the padded stride, so the padding at the end of each row
                    // is skipped.
                    _bitmapSource.WritePixels(updateRect, ptr, strideInBytesN * height, strideInBytesN);
                    _bitmapSource.AddDirtyRect(updateRect);
                    return _bitmapSource;
                }
                finally
                {
                    _bitmapSource.Unlock();
                }
            }
            finally
            {
                _bufferStage.Unmap(0);
            }
        }

        /// <summary>
        /// Submits the scene through ResolveOrCopy into the current back buffer, presents, then
        /// switches _renderTargetSS and the normal allocator and list pair to the new current back
        /// buffer. Without a swap chain it does nothing.
        /// </summary>
        public override void Present()
        {
            if (_swapChain == null)
            {
                return;
            }
            
            ResolveOrCopy();
            // Sync interval 1 waits for one vertical blank.
            _swapChain.Present(1, PresentFlags.None);

            if (_renderTargetSS != null)
            {
                _disposables.RemoveAndDispose(ref _renderTargetSS);
            }
            // Because of the wait inside ResolveOrCopy, the allocator for the next buffer is idle
            // when BeginScene resets it.
            var next = _swapChain.CurrentBackBufferIndex;
            _renderTargetSS = _disposables.Collect(_swapChain.GetBackBuffer<Resource>(next));
            _renderTargetSS.Name = "DX12RenderTargetSS" + next;
            _commandAllocatorNormal = _commandAllocatorSwapCh[next];
            _commandListNormal = _commandListSwapCh[next];
        }

        /// <summary>
        /// Reads the blend state of render target 0 back into the engine's structure. The casts map
        /// enum values by number, so both enum sets must share numeric values.
        /// </summary>
        protected override void GetBlendState(ref BlendingState oldValue)
        {
            oldValue.Enable = (bool)_blendState12.RenderTarget[0].IsBlendEnabled;
            oldValue.SrcBlend = (global::Jalvador.Lib3D.Render.RenderDevice.Blend)_blendState12.RenderTarget[0].SourceBlend;
            oldValue.DstBlend = (global::Jalvador.Lib3D.Render.RenderDevice.Blend)_blendState12.RenderTarget[0].DestinationBlend;
            oldValue.BlendOp = (global::Jalvador.Lib3D.Render.RenderDevice.BlendOp)_blendState12.RenderTarget[0].BlendOperation;
            oldValue.SrcBlendAlpha = (global::Jalvador.Lib3D.Render.RenderDevice.Blend)_blendState12.RenderTarget[0].SourceAlphaBlend;
            oldValue.DstBlendAlpha = (global::Jalvador.Lib3D.Render.RenderDevice.Blend)_blendState12.RenderTarget[0].DestinationAlphaBlend;
            oldValue.BlendOpAlpha = (global::Jalvador.Lib3D.Render.RenderDevice.BlendOp)_blendState12.RenderTarget[0].AlphaBlendOperation;
            oldValue.WriteMask = (global::Jalvador.Lib3D.Render.RenderDevice.ColorWriteMask)_blendState12.RenderTarget[0].RenderTargetWriteMask;
        }

        protected override RenderDevice.CullMode GetCullMode()
        {
            return _cull;
        }

        /// <summary>
        /// Same numeric mapping for the depth-stencil state; the write mask becomes a bool from All
        /// versus Zero.
        /// </summary>
        protected override void GetDepthStencilState(ref DepthStencilConfig oldValue)
        {
            oldValue.DepthEnable = (bool)_depthStencilState12.IsDepthEnabled;
            oldValue.DepthWriteEnable = _depthStencilState12.DepthWriteMask == DepthWriteMask.All;
            oldValue.DepthFunc = (global::Jalvador.Lib3D.Render.RenderDevice.CompareFunc)_depthStencilState12.DepthComparison;
            oldValue.StencilEnable = (bool)_depthStencilState12.IsStencilEnabled;
            oldValue.StencilReadMask = _depthStencilState12.StencilReadMask;
            oldValue.StencilWriteMask = _depthStencilState12.StencilWriteMask;
            UpdateStensilOp(ref oldValue.StencilOpCW, ref _depthStencilState12.FrontFace);
            UpdateStensilOp(ref oldValue.StencilOpCCW, ref _depthStencilState12.BackFace);
        }

        private void UpdateStensilOp(ref RenderDevice.DepthStencilOp dst, ref DepthStencilOperationDescription src)
        {
            dst.CompareFunc = (global::Jalvador.Lib3D.Render.RenderDevice.CompareFunc)src.Comparison;
            dst.DepthFailOp = (global::Jalvador.Lib3D.Render.RenderDevice.StencilFunc)src.DepthFailOperation;
            dst.FailOp = (global::Jalvador.Lib3D.Render.RenderDevice.StencilFunc)src.FailOperation;
            dst.PassOp = (global::Jalvador.Lib3D.Render.RenderDevice.StencilFunc)src.PassOperation;
        }

        protected override RenderDevice.FillMode GetFillMode()
        {
            return _fillMode;
        }

        BlendStateDescription _blendState12 = BlendStateDescription.Default();
        DepthStencilStateDescription _depthStencilState12 = DepthStencilStateDescription.Default();
        /// <summary>
        /// Pipeline cache. Entries are collected in _disposables and live as long as the device.
        /// </summary>
        Dictionary<Tuple<RenderInputLayout12, PrimitiveTopologyType, int, int, RenderDevice.FillMode, RenderDevice.CullMode, bool>, PipelineState> _psos = new Dictionary<Tuple<RenderInputLayout12, PrimitiveTopologyType, int, int, RenderDevice.FillMode, RenderDevice.CullMode, bool>, PipelineState>();

        /// <summary>
        /// Takes the cached pipeline state for the current layout, topology class, blend and depth
        /// states, fill and cull modes and hit-test flag, building it on first use, and sets it on
        /// the recording command list when it differs from the one set last.
        /// </summary>
        private void SelectPipelineObject()
        {
            var layout = _currentLayoutAndShaders;
            // Nothing is selected before a layout is current or outside a scene; the next draw or
            // BeginScene tries again.
            if (layout == null || !layout.IsBuilt || _commandListRendering == null)
                return;

            // The blend and depth-stencil states enter the key through their hash codes.
            var key = Tuple.Create(layout, _topology, _blendState12.RenderTarget[0].GetHashCode(), _depthStencilState12.GetHashCode(), _fillMode, _cull, _hitTestRendering);
            PipelineState pso;
            if (!_psos.TryGetValue(key, out pso))
            {
                // The hit-test variant uses the layout's hit-test shaders, a single sample and
                // UNorm output, matching the hit-test targets and root signature.
                var shader = _hitTestRendering ? layout.ShaderHitTest : layout.ShaderNormal;
                var rasterizer = RasterizerStateDescription.Default();
                rasterizer.FillMode = _fillMode == RenderDevice.FillMode.WireFrame ? SharpDX.Direct3D12.FillMode.Wireframe : SharpDX.Direct3D12.FillMode.Solid;
                // The cull mode is cast by number from the engine enum.
                rasterizer.CullMode = (SharpDX.Direct3D12.CullMode)_cull;
                var desc = new GraphicsPipelineStateDescription
                {
                    RootSignature = _hitTestRendering ? _rootSignatureHitTest : _rootSignatureNormal,
                    VertexShader = shader.VSBytecode,
                    PixelShader = shader.PSBytecode,
                    BlendState = _blendState12,
                    SampleMask = -1,
                    RasterizerState = rasterizer,
                    DepthStencilState = _depthStencilState12,
                    InputLayout = new InputLayoutDescription(layout.InputElements),
                    PrimitiveTopologyType = _topology,
                    RenderTargetCount = 1,
                    DepthStencilFormat = Format.D32_Float,
                    SampleDescription = _hitTestRendering ? new SampleDescription(1, 0) : new SampleDescription(settings.MultiSampleCount, settings.MultiSampleQuality),
                };
                desc.RenderTargetFormats[0] = _hitTestRendering ? Format.B8G8R8A8_UNorm : Format.B8G8R8A8_UNorm_SRgb;
                pso = _disposables.Collect(_device.CreateGraphicsPipelineState(desc));
                _psos[key] = pso;
            }

            // Skipping an identical pipeline avoids a redundant state change on the list.
            if (pso != _lastPipelineState)
            {
                _commandListRendering.PipelineState = pso;
                _lastPipelineState = pso;
            }
        }

        /// <summary>
        /// Replaces the whole blend description, so only render target 0 carries the new values.
        /// The new state takes effect at the next pipeline selection.
        /// </summary>
        protected override void SetBlendState(ref BlendingState newValue)
        {
            _blendState12 = BlendStateDescription.Default();
            _blendState12.RenderTarget[0].IsBlendEnabled = newValue.Enable;
            _blendState12.RenderTarget[0].SourceBlend = (global::SharpDX.Direct3D12.BlendOption)newValue.SrcBlend;
            _blendState12.RenderTarget[0].DestinationBlend = (global::SharpDX.Direct3D12.BlendOption)newValue.DstBlend;
            _blendState12.RenderTarget[0].BlendOperation = (global::SharpDX.Direct3D12.BlendOperation)newValue.BlendOp;
            _blendState12.RenderTarget[0].SourceAlphaBlend = (global::SharpDX.Direct3D12.BlendOption)newValue.SrcBlendAlpha;
            _blendState12.RenderTarget[0].DestinationAlphaBlend = (global::SharpDX.Direct3D12.BlendOption)newValue.DstBlendAlpha;
            _blendState12.RenderTarget[0].AlphaBlendOperation = (global::SharpDX.Direct3D12.BlendOperation)newValue.BlendOpAlpha;
            _blendState12.RenderTarget[0].RenderTargetWriteMask = (ColorWriteMaskFlags)newValue.WriteMask;
        }

        /// <summary>
        /// Nothing is recorded here; SelectPipelineObject reads _cull when it builds its key.
        /// </summary>
        protected override void SetCullMode(RenderDevice.CullMode newValue)
        {
        }

        /// <summary>
        /// Rebuilds the depth-stencil description from the engine structure. As with blending, it
        /// reaches the GPU through the next pipeline selection.
        /// </summary>
        protected override void SetDepthStencilState(ref DepthStencilConfig newValue)
        {
            _depthStencilState12 = DepthStencilStateDescription.Default();
            _depthStencilState12.IsDepthEnabled = newValue.DepthEnable;
            _depthStencilState12.DepthWriteMask = newValue.DepthWriteEnable ? DepthWriteMask.All : DepthWriteMask.Zero;
            _depthStencilState12.DepthComparison = (global::SharpDX.Direct3D12.Comparison)newValue.DepthFunc;
            _depthStencilState12.IsStencilEnabled = newValue.StencilEnable;
            _depthStencilState12.StencilReadMask = newValue.StencilReadMask;
            _depthStencilState12.StencilWriteMask = newValue.StencilWriteMask;
            UpdateStensilOperation(ref _depthStencilState12.FrontFace, ref newValue.StencilOpCW);
            UpdateStensilOperation(ref _depthStencilState12.BackFace, ref newValue.StencilOpCCW);
        }

        private void UpdateStensilOperation(ref DepthStencilOperationDescription dst, ref RenderDevice.DepthStencilOp src)
        {
            dst.Comparison = (global::SharpDX.Direct3D12.Comparison)src.CompareFunc;
            dst.DepthFailOperation = (global::SharpDX.Direct3D12.StencilOperation)src.DepthFailOp;
            dst.FailOperation = (global::SharpDX.Direct3D12.StencilOperation)src.FailOp;
            dst.PassOperation = (global::SharpDX.Direct3D12.StencilOperation)src.PassOp;
        }

        /// <summary>
        /// Nothing is recorded here; SelectPipelineObject reads _fillMode, mapping WireFrame to
        /// wireframe and any other value to solid.
        /// </summary>
        protected override void SetFillMode(RenderDevice.FillMode newValue)
        {
        }

        /// <summary>
        /// Maps a primitive type to the topology class a pipeline is built for. List and strip
        /// variants share a class and so share pipelines; other types throw.
        /// </summary>
        static PrimitiveTopologyType Type2TopologyType(RenderDevice.PrimitiveType primitiveType)
        {
            switch (primitiveType)
            {
                case RenderDevice.PrimitiveType.PointList:
                    return PrimitiveTopologyType.Point;
                case RenderDevice.PrimitiveType.LineList:
                case RenderDevice.PrimitiveType.LineStrip:
                    return PrimitiveTopologyType.Line;
                case RenderDevice.PrimitiveType.TriangleList:
                case RenderDevice.PrimitiveType.TriangleStrip:
                    return PrimitiveTopologyType.Triangle;
            }
            throw new ArgumentException(Localizable.StrUnsupportedPrimitiveType);
        }

        /// <summary>
        /// In a normal scene the material goes into a fresh pool slot and is rebound; otherwise
        /// nothing is written here.
        /// </summary>
        protected override void SetMaterial(ref Material newValue)
        {
            if (_isRendering && !_hitTestRendering)
            {
                _bufMaterials.SetNext(ref newValue);
                _commandListNormal.SetGraphicsRootConstantBufferView((int)RootSignatureEntry.Material, _bufMaterials.CurrentGPUAddress);
            }
        }

        /// <summary>
        /// Same handling for the material factors.
        /// </summary>
        protected override void SetMaterialFactors(ref MaterialFactors newValue)
        {
            if (_isRendering && !_hitTestRendering)
            {
                _bufMaterialFactors.SetNext(ref newValue);
                _commandListNormal.SetGraphicsRootConstantBufferView((int)RootSignatureEntry.MaterialFactors, _bufMaterialFactors.CurrentGPUAddress);
            }
        }

        /// <summary>
        /// A texture resource plus the staging descriptor index that ApplyTexture puts into texture
        /// tables. It is loaded from a bitmap, flat or a cube cross, or created empty and filled
        /// with SetData. Uploads run synchronously on the copy queue.
        /// </summary>
        private class RenderTexture12 : IRenderTexture, IDeviceResource
        {
            public RenderTexture12(RenderDevice12 device, string key)
            {
                _device = device ?? throw new ArgumentNullException("device");
                _key = key;
                // Stays -1 until a shader view has been created.
                _descrSlot = -1;
            }

            public bool IsSRGB
            {
                get;
                private set;
            }

            public int Width
            {
                get
                {
                    return _texture == null ? 0 : (int)_description.Width;
                }
            }

            public int Height
            {
                get
                {
                    return _texture == null ? 0 : _description.Height;
                }
            }

            public bool IsCube
            {
                get
                {
                    // A cube is recognized by its six array slices.
                    return _texture != null && _description.DepthOrArraySize == 6;
                }
            }

            public bool IsBuilt
            {
                get
                {
                    return _texture != null;
                }
            }

            public int DescrSlot
            {
                get
                {
                    return _descrSlot;
                }
            }

            public void Dispose()
            {
                if (_texture != null)
                {
                    _texture.Dispose();
                    _texture = null;
                }
                _descrSlot = -1;
            }

            /// <summary>
            /// Uploads a bitmap as a 2D texture or, when isCube is set, as six faces cut from a
            /// cross of 4 by 3 tiles. Each face's rows are copied into an upload buffer at a
            /// 256-byte padded pitch, with one copy command per face. The copy queue is executed
            /// and waited on before the shader view is created. Example: a 1024x768 cross gives
            /// 256x192 faces with 1024-byte rows.
            /// </summary>
            public void Load(System.Drawing.Bitmap bitmap, bool sRGB, bool isCube)
            {
                System.Drawing.Imaging.BitmapData bitmapData = null;
                try
                {
                    int widthPixels = bitmap.Width;
                    int heightPixels = bitmap.Height;
                    int widthBytes = isCube ? widthPixels / 4 : widthPixels;
                    int heightBytes = isCube ? heightPixels / 3 : heightPixels;
                    // Locked as 32-bit ARGB, whose byte order in memory is B, G, R, A and matches
                    // the B8G8R8A8 texture formats.
                    bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, widthPixels, heightPixels), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    int strideInBytesL = bitmapData.Stride;
                    Format format = sRGB ? Format.B8G8R8A8_UNorm_SRgb : Format.B8G8R8A8_UNorm;
                    int strideInBytesN = (widthBytes * 4 + 255) / 256 * 256;
                    int subresources = isCube ? 6 : 1;
                    _description = new ResourceDescription(ResourceDimension.Texture2D, 0, widthBytes, heightBytes, (short)subresources, 1, format, 1, 0, TextureLayout.Unknown, ResourceFlags.None);
                    var device = _device._device;
                    // The texture starts in CopyDestination, so no barrier is needed before the
                    // copies.
                    _texture = device.CreateCommittedResource(new HeapProperties(HeapType.Default), HeapFlags.None, _description, ResourceStates.CopyDestination, null);
                    _texture.Name = "DX12Texture2D_" + _key;
                    var allocaionInfo = device.GetResourceAllocationInfo(1, _description);
                    // The upload buffer holds all faces back to back: padded pitch times face
                    // height times face count.
                    using (var bufferStage = device.CreateCommittedResource(new HeapProperties(HeapType.Upload), HeapFlags.None, ResourceDescription.Buffer(strideInBytesN * heightBytes * subresources, ResourceFlags.None, allocaionInfo.Alignment), ResourceStates.GenericRead | ResourceStates.PixelShaderResource | ResourceStates.IndexBuffer | ResourceStates.NonPixelShaderResource, null))
                    {
                        var cmdList = _device._commandListCopy;
                        _device._commandAllocatorCopy.Reset();
                        cmdList.Reset(_device._commandAllocatorCopy, null);

                        var ptr = bufferStage.Map(0);
                        var ptrStart = ptr;
                        for (int k = 0; k < subresources; k++)
                        {
                            // cube_off_x and cube_off_y give each face's tile position in the
                            // cross in tiles; multiplying by the face size converts that to
                            // pixels.
                            int xo = isCube ? RenderDevice.cube_off_x[k] * widthBytes : 0;
                            int yo = isCube ? RenderDevice.cube_off_y[k] * heightBytes : 0;
                            var start = bitmapData.Scan0 + xo * 4 + yo * strideInBytesL;
                            var prevPtr = ptr;
                            for (int i = 0; i < heightBytes; i++)
                            {
                                SharpDX.Utilities.CopyMemory(ptr, start, widthBytes * 4);
                                ptr += strideInBytesN;
                                start += strideInBytesL;
                            }
                            // The face's data starts at its offset in the upload buffer, taken
                            // from the write pointer before its rows were copied.
                            var src = new TextureCopyLocation(bufferStage, new PlacedSubResourceFootprint()
                            {
                                Offset = prevPtr.ToInt64() - ptrStart.ToInt64(),
                                Footprint = new SubResourceFootprint()
                                {
                                    Format = format,
                                    Width = widthBytes,
                                    Height = heightBytes,
                                    Depth = 1,
                                    RowPitch = strideInBytesN
                                }
                            });
                            var dst = new TextureCopyLocation(_texture, k);
                            cmdList.CopyTextureRegion(dst, 0, 0, 0, src, null);
                        }
                        bufferStage.Unmap(0);
                        // After the copies the texture moves to Common, the state the other code
                        // expects between uses.
                        cmdList.ResourceBarrierTransition(_texture, ResourceStates.CopyDestination, ResourceStates.Common);
                        cmdList.Close();
                        _device._commandQueueCopy.ExecuteCommandList(cmdList);
                        _device._commandQueueCopy.WaitForPrevToComplete();
                        // The view goes into the staging heap. It reaches the GPU when a texture
                        // table containing this slot is copied into the default heap.
                        _descrSlot = _device._descriptorHeapCBsStaging.Allocate();
                        // Cubes need an explicit TextureCube view; for flat textures, a null
                        // description takes the view from the resource itself.
                        device.CreateShaderResourceView(
                            _texture,
                            isCube ? new ShaderResourceViewDescription?(new ShaderResourceViewDescription()
                                    {
                                        Format = format,
                                        Shader4ComponentMapping = (1 << 3 | 2 << 6 | 3 << 9) | (1 << 12),
                                        Dimension = ShaderResourceViewDimension.TextureCube,
                                        TextureCube = new ShaderResourceViewDescription.TextureCubeResource()
                                        {
                                            MipLevels = 1,
                                            MostDetailedMip = 0,
                                            ResourceMinLODClamp = 0
                                        },
                                    })
                                : null,
                            _device._descriptorHeapCBsStaging.GetCPUAddress(_descrSlot)
                            );
                    }
                }
                finally
                {
                    bitmap.UnlockBits(bitmapData);
                }
            }

            /// <summary>
            /// Creates an empty single-sample BGRA texture in the Common state, with a shader view.
            /// </summary>
            public void CreateDynamic(int width, int height, bool isCube)
            {
                _description = new ResourceDescription(ResourceDimension.Texture2D, 0, width, height, 1, 1, Format.B8G8R8A8_UNorm, 1, 0, TextureLayout.Unknown, ResourceFlags.None);
                var device = _device._device;
                _texture = device.CreateCommittedResource(new HeapProperties(HeapType.Default), HeapFlags.None, _description, ResourceStates.Common, null);
                _texture.Name = "DX12Texture2D_" + _key;
                _descrSlot = _device._descriptorHeapCBsStaging.Allocate();
                device.CreateShaderResourceView(_texture, null, _device._descriptorHeapCBsStaging.GetCPUAddress(_descrSlot));
            }

            /// <summary>
            /// Pins the array so its address stays fixed while the other overload copies from it.
            /// </summary>
            public void SetData(uint[] data, int start, int stride, int width, int height, int slice)
            {
                var ptr = System.Runtime.InteropServices.GCHandle.Alloc(data, System.Runtime.InteropServices.GCHandleType.Pinned);
                var intPtr = ptr.AddrOfPinnedObject();
                SetData(intPtr, start, stride, width, height, slice);
                ptr.Free();
            }

            /// <summary>
            /// Copies height rows of stride bytes from data into a 256-padded upload buffer, then
            /// onto the texture through the copy queue, and waits until done. If the texture does
            /// not exist yet, it is first created at width by height. Here srcLoc names the texture
            /// and dstLoc the upload buffer; the copy call moves data from the buffer into the
            /// texture.
            /// </summary>
            public void SetData(IntPtr data, int start, int stride, int width, int height, int slice)
            {
                if (_texture == null)
                {
                    CreateDynamic(width, height, false);
                }
                var device = _device._device;
                var descr = _texture.Description;
                var allocInfo = device.GetResourceAllocationInfo(1, descr);
                // For example, a stride of 1000 bytes is padded to 1024 per row.
                int strideInBytesN = (stride + 255) / 256 * 256;
                using (var stage = device.CreateCommittedResource(new HeapProperties(HeapType.Upload), HeapFlags.None, ResourceDescription.Buffer(strideInBytesN * height, ResourceFlags.None, allocInfo.Alignment), ResourceStates.GenericRead | ResourceStates.PixelShaderResource | ResourceStates.IndexBuffer | ResourceStates.NonPixelShaderResource, null))
                {
                    try
                    {
                        var ptr = stage.Map(0);
                        var src = data;
                        for (int i = 0; i < height; i++)
                        {
                            SharpDX.Utilities.CopyMemory(ptr, src, stride);
                            ptr += strideInBytesN;
                            src += stride;
                        }
                        stage.Unmap(0);
                        var dstLoc = new TextureCopyLocation(stage, new PlacedSubResourceFootprint()
                            {
                                Offset = 0,
                                Footprint = new SubResourceFootprint()
                                {
                                    Format = descr.Format,
                                    Width = width,
                                    Height = height,
                                    Depth = 1,
                                    RowPitch = strideInBytesN
                                }
                            });
                        var srcLoc = new TextureCopyLocation(_texture, 0);
                        var cmdList = _device._commandListCopy;
                        _device._commandAllocatorCopy.Reset();
                        cmdList.Reset(_device._commandAllocatorCopy, null);
                        cmdList.ResourceBarrierTransition(_texture, ResourceStates.Common, ResourceStates.CopyDestination);
                        cmdList.CopyTextureRegion(srcLoc, 0, 0, 0, dstLoc, null);
                        cmdList.ResourceBarrierTransition(_texture, ResourceStates.CopyDestination, ResourceStates.Common);
                        cmdList.Close();
                        _device._commandQueueCopy.ExecuteCommandList(cmdList);
                        _device._commandQueueCopy.WaitForPrevToComplete();
                    }
                    finally
                    {
                        stage?.Dispose();
                    }
                }
            }

            RenderDevice12 _device;
            string _key;
            Resource _texture;
            ResourceDescription _description;
            int _descrSlot;
        }

        /// <summary>
        /// Vertex data in an upload buffer, with an optional layout registered for it. The Build
        /// overloads fill it once from data, and BuildDynamic reserves space that SetData fills
        /// later. Calls made after the buffer exists are ignored.
        /// </summary>
        private class RenderVertexBuffer12 : IRenderVertexBuffer, IDeviceResource
        {
            public RenderVertexBuffer12(RenderDevice12 device, string key)
            {
                _device = device ?? throw new ArgumentNullException("device");
                _key = key;
            }

            public int VertexCount
            {
                get
                {
                    return _vertexCount;
                }
            }

            public int VertexStride
            {
                get
                {
                    return _vertexBuffer == null ? 0 : _vertexBuffer.StrideInBytes;
                }
            }

            public bool IsBuilt
            {
                get
                {
                    return _vertexBuffer != null;
                }
            }

            /// <summary>
            /// The stride comes from the face-list format, and vertexCount is recorded as given,
            /// separately from the data array's length.
            /// </summary>
            public void Build(FaceList.Format vertexFormat, float[] dataBuffer, int vertexCount, bool withLayout = true, string shaderNormal = null, string shaderHitTest = null)
            {
                if (IsBuilt)
                {
                    return;
                }
                if (vertexCount < 0)
                {
                    throw new ArgumentOutOfRangeException("vertexCount");
                }
                int stride = vertexFormat.GetBytesPerVertex();
                // The float buffer is given the format's stride explicitly, so the GPU steps by
                // whole vertices rather than by single floats.
                _vertexBuffer = new UploadBuffer<float>(_device, _key, dataBuffer, stride);
                _vertexCount = vertexCount;
                if (withLayout)
                {
                    _layout = _device.GetOrCreateVertexLayout(vertexFormat, shaderNormal, shaderHitTest);
                }
            }

            public void Build<T>(T[] vertices, bool withLayout = true, string shaderNormal = null, string shaderHitTest = null) where T : struct
            {
                if (IsBuilt)
                {
                    return;
                }
                var stride = System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));
                _vertexCount = vertices.Length;
                // The buffer size is the array length times the size of T, and the stride defaults
                // to that size.
                _vertexBuffer = new UploadBuffer<T>(_device, _key, vertices);
                if (withLayout)
                {
                    _layout = _device.GetOrCreateVertexLayout<T>(shaderNormal, shaderHitTest);
                }
            }

            /// <summary>
            /// Reserves vertexCount times the size of T bytes, which UploadBuffer rounds up to a
            /// multiple of 256.
            /// </summary>
            public void BuildDynamic<T>(int vertexCount, bool withLayout = true, string shaderNormal = null, string shaderHitTest = null) where T : struct
            {
                if (IsBuilt)
                {
                    return;
                }
                var stride = System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));
                _vertexCount = vertexCount;
                _vertexBuffer = new UploadBuffer<T>(_device, _key, vertexCount * stride);
                if (withLayout)
                {
                    _layout = _device.GetOrCreateVertexLayout<T>(shaderNormal, shaderHitTest);
                }
            }

            /// <summary>
            /// Releases the layout through Resources, since it is shared, and disposes the buffer
            /// directly.
            /// </summary>
            public void Dispose()
            {
                if (_layout != null)
                {
                    _device.Resources.ReleaseResourceObject(_layout);
                    _layout = null;
                }
                if (_vertexBuffer != null)
                {
                    _vertexBuffer.Dispose();
                    _vertexBuffer = null;
                }
                _vertexCount = 0;
            }

            /// <summary>
            /// Makes the layout current when there is one, then binds the whole buffer to the given
            /// slot of the scene's list. It must be called inside a scene.
            /// </summary>
            public void SetCurrent(int slot = 0)
            {
                if (_layout != null)
                {
                    _layout.SetCurrent();
                }
                if (_vertexBuffer != null)
                {
                    _device._commandListRendering.SetVertexBuffer(slot, new VertexBufferView()
                    {
                        BufferLocation = _vertexBuffer.GetGPUAddress(0),
                        SizeInBytes = _vertexBuffer.SizeInBytes,
                        StrideInBytes = _vertexBuffer.StrideInBytes,
                    });
                }
            }

            /// <summary>
            /// Writes count vertices at element offset. When the buffer was built for a different
            /// element type, the cast yields null and nothing is written.
            /// </summary>
            public void SetData<T>(T[] vertices, int offset, int count) where T : struct
            {
                (_vertexBuffer as UploadBuffer<T>)?.Set(vertices, offset, 0, count);
            }

            RenderDevice12 _device;
            string _key;
            UploadBuffer _vertexBuffer;
            IRenderVertexLayout _layout;
            int _vertexCount;
        }
    }
}
