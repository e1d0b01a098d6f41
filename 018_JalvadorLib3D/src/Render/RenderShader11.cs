using System;
using global::SharpDX;
using global::SharpDX.Direct3D11;

namespace Jalvador.Lib3D.Render
{
    internal class RenderShader11 : IDisposable
    {
        /// <summary>
        /// Device vertex shader.
        /// </summary>
        private VertexShader _vs;

        /// <summary>
        /// Device pixel shader.
        /// </summary>
        private PixelShader _ps;

        /// <summary>
        /// Name of the shader.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Device vertex shader byte code.
        /// </summary>
        public byte[] VSBytecode { get; private set; }

        /// <summary>
        /// Build vertex shader.
        /// </summary>
        public VertexShader VS { get { return _vs; } }

        /// <summary>
        /// Device pixel shader byte code.
        /// </summary>
        public byte[] PSBytecode { get; private set; }

        /// <summary>
        /// Build pixel shader.
        /// </summary>
        public PixelShader PS { get { return _ps; } }

        /// <summary>
        /// Create a new shader object.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="baseName"></param>
        public static RenderShader11 CreateShader(RenderDevice11 device, string baseName)
        {
            // The shader is disposed if either stage fails to load or compile, so no half-built
            // device objects are left behind.
            RenderShader11 res = new RenderShader11(baseName);
            try
            {
                res.Build(device, baseName);
                return res;
            }
            catch
            {
                res.Dispose();
                throw;
            }
        }

        private RenderShader11(string baseName)
        {
            this.Name = baseName;
        }

        /// <summary>
        /// Create the shader using a uniform shader base name.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="baseName"></param>
        private void Build(RenderDevice11 device, string baseName)
        {
            // load bytecode (if not already loaded)
            if (VSBytecode == null)
            {
                // The resource name is built from the shared prefix, the base name and a stage
                // suffix, so both stages must be embedded under the same base name.
                VSBytecode = LoadShaderBytecodeFromEmbeddedResource("Shaders.", baseName, "_vs_4_0.cso");
            }
            // A missing embedded resource yields null, which is reported as an ArgumentException
            // carrying the base name.
            if (VSBytecode == null)
            {
                throw new ArgumentException(baseName);
            }

            if (PSBytecode == null)
            {
                PSBytecode = LoadShaderBytecodeFromEmbeddedResource("Shaders.", baseName, "_ps_4_0.cso");
            }
            if (PSBytecode == null)
            {
                throw new ArgumentException(baseName);
            }

            _vs = device.CreateVertexShader(VSBytecode);
            _ps = device.CreatePixelShader(PSBytecode);
        }

        private byte[] LoadShaderBytecodeFromEmbeddedResource(string prefix, string baseName, string suffix)
        {
            bool isXml;
            using (var sbc = RenderDevice.GetShaderEmbeddedResource(prefix, baseName, suffix, out isXml))
            {
                if (null != sbc)
                {
                    byte[] dataBytecode = new byte[sbc.Length];
                    // A single Read call is assumed to fill the whole array; the stream length
                    // must fit in an int.
                    sbc.Read(dataBytecode, 0, (int)sbc.Length);
                    return dataBytecode;
                }
            }
            return null;
        }

        public void Dispose()
        {
            Utilities.Dispose(ref _ps);
            Utilities.Dispose(ref _vs);
        }
    }
}
