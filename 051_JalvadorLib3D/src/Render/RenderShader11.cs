using System;
using System.IO;

using SharpDX;
using SharpDX.DXGI;
using SharpDX.Direct3D11;

namespace Jalvador.Lib3D.Render {
    /// <summary>
    /// A shader containing both a vertex and a pixel shader.
    /// </summary>
    /// <remarks>
    /// The current DirectX 11 interface to shaders requires that we list each layout element and load the shader code into memory
    /// according to vertex format requirements.
    /// </remarks>
    internal class RenderShader11 : IDisposable {
        /// <summary>
        /// The base name of the embedded shader from which this shader was created.
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// The shader data in bytecode format.
        /// </summary>
        public readonly byte[] VSBytecode;

        /// <summary>
        /// The live vertex shader.
        /// </summary>
        private VertexShader _vs;
        public VertexShader VS {
            get { return _vs; }
        }

        /// <summary>
        /// The shader data in bytecode format.
        /// </summary>
        public readonly byte[] PSBytecode;

        /// <summary>
        /// The live pixel shader.
        /// </summary>
        private PixelShader _ps;
        public PixelShader PS {
            get { return _ps; }
        }

        /// <summary>
        /// Creates a shader from compiled shader bytecode in the assembly's resources.
        /// </summary>
        /// <param name="device">The rendering device to which this shader bytecode will bind.</param>
        /// <param name="baseName">The embedded resource name without the directory or file extension.</param>
        public RenderShader11(RenderDevice11 device, string baseName) {
            Name = baseName;

            // The vertex shader resource is named by joining the prefix, base name and
            // "_vs_4_0.cso" suffix. A missing resource throws with only the base name as the
            // message.
            VSBytecode = LoadShaderBytecodeFromEmbeddedResource("Shaders.", baseName, "_vs_4_0.cso");
            if (VSBytecode == null)
                throw new ArgumentException(baseName);
            // The vertex bytecode is kept after the shader is created because input layouts are
            // checked against it when they are built.
            _vs = device.CreateVertexShader(VSBytecode);

            // The pixel shader uses the same base name with the "_ps_4_0.cso" suffix, so both
            // compiled files must exist for the constructor to succeed.
            PSBytecode = LoadShaderBytecodeFromEmbeddedResource("Shaders.", baseName, "_ps_4_0.cso");
            if (PSBytecode == null)
                throw new ArgumentException(baseName);
            _ps = device.CreatePixelShader(PSBytecode);
        }

        /// <summary>
        /// Returns null when no resource stream is found, and the constructor turns that null into
        /// an ArgumentException.
        /// </summary>
        private byte[] LoadShaderBytecodeFromEmbeddedResource(string prefix, string baseName, string suffix) {
            bool wasRealFile = false;
            using (Stream streamShaderCode = RenderDevice.GetShaderEmbeddedResource(prefix, baseName, suffix, out wasRealFile)) {
                if (streamShaderCode != null) {
                    byte[] packed = new byte[streamShaderCode.Length];
                    // A single Read is trusted to fill the whole array, and the stream length must
                    // fit in an int.
                    streamShaderCode.Read(packed, 0, (int)streamShaderCode.Length);
                    return packed;
                }
            }
            return null;
        }

        #region RenderShader11.Dispose() - Releases all graphics resources held by this object.
        /// <summary>
        /// Releases all graphics resources held by this object.
        /// </summary>
        /// <remarks>
        /// DANGER!! Disposing a shader rather than calling device.ReleaseResourceObject means your object cannot be retrieved
        /// from the RenderDevice resource list and reloaded. Always call device.ReleaseResourceObject to be safe.
        /// </remarks>
        public void Dispose() {
            // The pixel shader is released before the vertex shader. The bytecode arrays are left
            // in place.
            Utilities.Dispose(ref _ps);
            Utilities.Dispose(ref _vs);
        }
        #endregion

    }
}
