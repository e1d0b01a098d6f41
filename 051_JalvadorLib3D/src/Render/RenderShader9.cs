/*
 * Loads a Direct3D 9 vertex shader and pixel shader from precompiled embedded resources and
 * creates the device shader objects from them. Each resource is found by the prefix "Shaders.",
 * the base name and a suffix that names the shader model. The _3_0 file is chosen when the device
 * reports a major version above 2, and the _2_0 file otherwise. Dispose releases both the bytecode
 * and the shaders.
 */
using System;
using System.IO;
using SVector3 = SharpDX.Vector3;
using SMatrix = SharpDX.Matrix;
using SQuaternion = SharpDX.Quaternion;

namespace Jalvador.Lib3D.Render
{
	internal class RenderShader9 : IDisposable
	{
        const string _vs2Suffix = "_vs_2_0.cso";
        const string _ps2Suffix = "_ps_2_0.cso";
        const string _vs3Suffix = "_vs_3_0.cso";
        const string _ps3Suffix = "_ps_3_0.cso";

        public readonly string Name;
        SharpDX.Direct3D9.ShaderBytecode _vsBytecode;
        SharpDX.Direct3D9.VertexShader _vs;
        SharpDX.Direct3D9.ShaderBytecode _psBytecode;
        SharpDX.Direct3D9.PixelShader _ps;

        public SharpDX.Direct3D9.VertexShader VS { get { return _vs; } }
        public SharpDX.Direct3D9.PixelShader PS { get { return _ps; } }

        public RenderShader9( RenderDevice9 device, string baseName )
        {
            Name = baseName;
            // A reported major version of 3 selects "_vs_3_0.cso", and a version of 2 selects
            // "_vs_2_0.cso".
            _vsBytecode = LoadShaderBytecodeFromEmbeddedResource( "Shaders.", baseName, device.VersionPS.Major > 2 ? _vs3Suffix : _vs2Suffix );
            _vs = device.CreateVertexShader( _vsBytecode );

            _psBytecode = LoadShaderBytecodeFromEmbeddedResource( "Shaders.", baseName, device.VersionVS.Major > 2 ? _ps3Suffix : _ps2Suffix );
            _ps = device.CreatePixelShader( _psBytecode );
        }

        SharpDX.Direct3D9.ShaderBytecode LoadShaderBytecodeFromEmbeddedResource( string prefix, string baseName, string suffix )
        {
            bool detail;
            using( Stream stream = RenderDevice.GetShaderEmbeddedResource( prefix, baseName, suffix, out detail ) )
            {
                // When no resource matches, null bytecode is returned and passed on to shader
                // creation.
                if( stream == null ) return null;
                return new SharpDX.Direct3D9.ShaderBytecode( stream );
            }
        }

        public void Dispose()
        {
            // Utilities.Dispose disposes a non-null object and sets the field to null, so a second
            // Dispose call does nothing more.
            SharpDX.Utilities.Dispose( ref _psBytecode );
            SharpDX.Utilities.Dispose( ref _ps );
            SharpDX.Utilities.Dispose( ref _vsBytecode );
            SharpDX.Utilities.Dispose( ref _vs );
        }
    }
}
