/*
 * Loads a named vertex and pixel shader pair from compiled embedded resources and creates the
 * Direct3D 9 shader objects for a device. CreateShader is the only way to get an instance. It
 * builds at once and disposes the partly built object if any step throws, then rethrows. Build
 * loads both bytecodes before creating either shader object. A missing resource raises an
 * ArgumentException that carries the base name.
 */
using System;
using SharpDX;
using SharpDX.Direct3D9;

namespace Jalvador.Lib3D.Render
{
    /// <summary>Pixel + Vertex shader pair.</summary>
    internal class RenderShader9 : IDisposable
    {
        /// <summary>
        /// Suffixes of the precompiled bytecode files. The _3_0 pair is picked when the device's
        /// reported major shader version is above 2, otherwise the _2_0 pair.
        /// </summary>
        private const string _vs2Suffix = "_vs_2_0.cso";
        private const string _ps2Suffix = "_ps_2_0.cso";
        private const string _vs3Suffix = "_vs_3_0.cso";
        private const string _ps3Suffix = "_ps_3_0.cso";

        public readonly string Name;
        private ShaderBytecode _vsBytecode;
        private VertexShader _vs;
        private ShaderBytecode _psBytecode;
        private PixelShader _ps;
        public VertexShader VS => _vs;
        public PixelShader PS => _ps;

        public static RenderShader9 CreateShader(RenderDevice9 device, string baseName)
        {
            var ret = new RenderShader9(baseName);
            try
            {
                ret.Build(device, baseName);
            }
            catch
            {
                // Fields that were never set are still null here, and Utilities.Dispose skips
                // them.
                ret.Dispose();
                throw;
            }
            return ret;
        }

        private RenderShader9(string baseName)
        {
            Name = baseName;
        }

        private void Build(RenderDevice9 device, string baseName)
        {
            // This only skips loading when bytecode is already held. A missing resource leaves the
            // field null, so the check that follows throws.
            if (_vsBytecode == null)
            {
                // load vertex shader bytecode
                _vsBytecode = LoadShaderBytecodeFromEmbeddedResource("Shaders.", baseName, device.VersionPS.Major > 2 ? _vs3Suffix : _vs2Suffix);
            }

            if (_vsBytecode == null)
                throw new ArgumentException(baseName);

            if (_psBytecode == null)
            {
                // load pixel shader bytecode
                _psBytecode = LoadShaderBytecodeFromEmbeddedResource("Shaders.", baseName, device.VersionVS.Major > 2 ? _ps3Suffix : _ps2Suffix);
            }

            if (_psBytecode == null)
                throw new ArgumentException(baseName);

            _vs = device.CreateVertexShader(_vsBytecode);
            _ps = device.CreatePixelShader(_psBytecode);
        }

        private ShaderBytecode LoadShaderBytecodeFromEmbeddedResource(string prefix, string baseName, string suffix)
        {
            bool usedDefault;
            using (var stream = RenderDevice.GetShaderEmbeddedResource(prefix, baseName, suffix, out usedDefault))
            {
                // A null stream means no matching resource was found. Returning null lets Build
                // report the shader's base name.
                if (stream == null)
                    return null;
                return new ShaderBytecode(stream);
            }
        }

        public void Dispose()
        {
            // Each reference is disposed and set to null by SharpDX, so calling Dispose again does
            // nothing.
            Utilities.Dispose(ref _psBytecode);
            Utilities.Dispose(ref _ps);
            Utilities.Dispose(ref _vsBytecode);
            Utilities.Dispose(ref _vs);
        }
    }
}
