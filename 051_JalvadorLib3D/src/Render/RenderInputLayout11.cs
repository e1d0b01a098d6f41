using System;
using System.IO;
using System.Collections.Generic;

using Jalvador.Lib3D;
using Jalvador.Lib3D.Render;

using SharpDX;
using SharpDX.DXGI;
using SharpDX.Direct3D11;
using System.Linq;
using System.Text;

namespace Jalvador.Lib3D.Render {
    /// <summary>
    /// A complete definition of known input vertex formats.
    /// </summary>
    /// <remarks>
    /// We need to cover as many rendering input layouts as possible here because DirectX requires
    /// that we a) build shaders based on input layouts, and b) not use inputs we have not bound.
    /// 
    /// At the moment shaders are hardcoded for a few limited vertex formats.
    /// </remarks>
    internal class RenderInputLayout11 : IRenderVertexLayout {
        private RenderDevice11 _device;

        private RenderShader11 _shaderNormal;
        private RenderShader11 _shaderHitTest;
        private InputLayout _layout;

        /// <summary>
        /// Creates a map between commonly used formats and their name codes. This avoids assumptions about
        /// the enumeration values for Format enum which may change over time.
        /// </summary>
        private static Dictionary<Format, String> s_mapFormat = new Dictionary<Format, String>() {
            { Format.R32_Float, ":F1|" },
            { Format.R32G32_Float, ":F2|" },
            { Format.R32G32B32_Float, ":F3|" },
            { Format.R32G32B32A32_Float, ":F4|" },
            { Format.B8G8R8A8_UNorm, ":BGRAN|" },
            { Format.R8G8B8A8_UInt, ":UI|" },
            { Format.R8G8B8A8_UNorm, ":UN|" }, // Used for Color
        };

        /// <summary>
        /// Converts shader semantic names to short-form code names.s
        /// </summary>
        private static Dictionary<string, string> s_mapSemantics = new Dictionary<string, string>() {
            { "POSITION", "P" },
            { "COLOR", "C" },
            { "NORMAL", "N" },
            { "TEXCOORD", "Tc" },
            { "TANGENT", "Ta" },
            { "BINORMAL", "Bn" },
        };

        /// <summary>
        /// Unique set of layout keys that we have already generated.
        /// </summary>
        private static Dictionary<LayoutKey, InputElement[]> s_mapLayouts = new Dictionary<LayoutKey, InputElement[]>();
        /// <summary>
        /// Dual layouts are cached apart from single ones because the instance stream's elements
        /// are created as per-instance data.
        /// </summary>
        private static Dictionary<DualLayoutKey, InputElement[]> s_mapDualLayouts = new Dictionary<DualLayoutKey, InputElement[]>();

        /// <summary>
        /// Mapping of the system type to graphics format; aka the internal DirectX vertex field format.
        /// </summary>
        private static Dictionary<Type, Format> s_mapType2Format = new Dictionary<Type, Format>() {
            { typeof(float), Format.R32_Float },
            { typeof(uint), Format.R8G8B8A8_UInt },
            { typeof(int), Format.R8G8B8A8_SInt },
            { typeof(Vector2), Format.R32G32_Float },
            { typeof(Vector3), Format.R32G32B32_Float },
            { typeof(Vector4), Format.R32G32B32A32_Float },
            { typeof(Color3), Format.R32G32B32_Float },
            { typeof(Color4), Format.R32G32B32A32_Float },
            { typeof(Color), Format.R8G8B8A8_UNorm },
            { typeof(ColorBGRA), Format.B8G8R8A8_UNorm }
        };

        /// <summary>
        /// Any format or semantic missing from the maps makes this throw KeyNotFoundException. For
        /// example, one POSITION Float3 element at index 0 gives "vd :F3|P0".
        /// </summary>
        public static String GenerateKey(InputElement[] inputs) {

            // We generate a string key to index our built layouts.
            StringBuilder sb = new StringBuilder("vd ", 3 + inputs.Length * 6);
            for (int i = 0; i < inputs.Length; i++) {
                sb.Append(s_mapFormat[inputs[i].Format]);
                sb.Append(s_mapSemantics[inputs[i].SemanticName]);
                sb.Append(inputs[i].SemanticIndex);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Converts standard vertex field usages to shader semantics.
        /// </summary>
        /// <exception cref="System.ArgumentException">Thrown if usage is really a combination of non-single enum values.</exception>
        private static string GetUsageName(VertexFieldUsage usage) {
            switch (usage) {
                case VertexFieldUsage.Position: return "POSITION";
                case VertexFieldUsage.Color: return "COLOR";
                case VertexFieldUsage.Normal: return "NORMAL";
                case VertexFieldUsage.TexCoord: return "TEXCOORD";
                case VertexFieldUsage.Tangent: return "TANGENT";
                case VertexFieldUsage.BiTangent: return "BINORMAL";
                default:
                    throw new ArgumentException(String.Format(Properties.Localizable.StrUnsupportedUsageFlag_0_, usage));

            }
        }

        private static Format GetFormat(VertexFieldFormat fieldFormat, Type fieldType) {
            switch (fieldFormat) {
                case VertexFieldFormat.Float1: return Format.R32_Float;
                case VertexFieldFormat.Float2: return Format.R32G32_Float;
                case VertexFieldFormat.Float3: return Format.R32G32B32_Float;
                case VertexFieldFormat.Float4: return Format.R32G32B32A32_Float;
                // ColorBGRA is mapped to the B8G8R8A8 format.
                case VertexFieldFormat.ColorBGRA: return Format.B8G8R8A8_UNorm;
                // Auto infers the format from the field's declared type; types that are not in
                // s_mapType2Format fall through to the exception below.
                case VertexFieldFormat.Auto:
                    // Map defaults from the system type to called specific MarshalType representation
                    Format mappedFormat;
                    if (s_mapType2Format.TryGetValue(fieldType, out mappedFormat)) {
                        return mappedFormat;
                    }
                    break;
            }

            throw new ArgumentException(String.Format(Properties.Localizable.StrUnableToMap_0_ToFormat, fieldType.Name));
        }

        private static InputElement[] GetInputElementDescriptor<T>(int stream) {
            if (stream < 0) {
                throw new System.ArgumentException(Properties.Localizable.StrNegativeStreamProvided);
            }

            Type type = typeof(T);
            // The stream number is part of the cache key because it is stored in each element, so
            // the same type on another stream needs its own array.
            LayoutKey key = new LayoutKey(type, stream);
            InputElement[] d;

            // Check and see if we've already built a descriptor for this format.
            if (s_mapLayouts.TryGetValue(key, out d)) {
                return d;
            }

            // Otherwise, build an array of InputElement objects describing this format.
            // First, we need to know how many descriptors we need.
            int length = VertexFieldAttribute.GetVertexDeclarationsCount(type);
            d = new InputElement[length];

            // Build our descriptor array using VertexFieldAttribute definitions on the type.
            VertexFieldAttribute.GetVertexDeclarations<InputElement>(
                type,
                d,
                0,
                delegate(VertexFieldAttribute attrib, Type fieldType) {
                    return new InputElement(
                        GetUsageName(attrib.Usage),
                        attrib.UsageIndex,
                        GetFormat(attrib.Format, fieldType),
                        attrib.Offset,
                        stream);
                });
            // The cached array is returned by reference on later calls, so callers must not change
            // it.
            s_mapLayouts[key] = d;
            return d;
        }

        private static InputElement[] GetInputElementDescriptor<T1, T2>(int stream1, int stream2) {
            if (stream1 < 0) {
                throw new System.ArgumentException(Properties.Localizable.StrNegativeStreamProvided, "stream1");
            }
            if (stream2 < 0) {
                throw new System.ArgumentException(Properties.Localizable.StrNegativeStreamProvided, "stream2");
            }

            Type type1 = typeof(T1);
            Type type2 = typeof(T2);
            DualLayoutKey key = new DualLayoutKey(type1, stream1, type2, stream2);
            InputElement[] d;

            // Check and see if we've already built a descriptor for this format.
            if (s_mapDualLayouts.TryGetValue(key, out d)) {
                return d;
            }

            // Otherwise, build an array of InputElement objects describing this format.
            // First, we need to know how many descriptors we need.
            int length1 = VertexFieldAttribute.GetVertexDeclarationsCount(type1);
            // The second type's elements are written after the first type's, starting at index
            // length1.
            int length2 = VertexFieldAttribute.GetVertexDeclarationsCount(type2);
            d = new InputElement[length1 + length2];

            // Build our descriptor array using VertexFieldAttribute definitions on the type.
            VertexFieldAttribute.GetVertexDeclarations<InputElement>(
                type1,
                d,
                0,
                delegate(VertexFieldAttribute attrib, Type fieldType) {
                    return new InputElement(
                        GetUsageName(attrib.Usage),
                        attrib.UsageIndex,
                        GetFormat(attrib.Format, fieldType),
                        attrib.Offset,
                        stream1);
                });

            // Build our descriptor array using VertexFieldAttribute definitions on the type.
            VertexFieldAttribute.GetVertexDeclarations<InputElement>(
                type2,
                d,
                length1,
                delegate(VertexFieldAttribute attrib, Type fieldType) {
                    // Elements from the second type advance once per instance (step rate 1)
                    // instead of once per vertex.
                    return new InputElement(
                        GetUsageName(attrib.Usage),
                        attrib.UsageIndex,
                        GetFormat(attrib.Format, fieldType),
                        attrib.Offset,
                        stream2,
                        InputClassification.PerInstanceData,
                        1);
                });

            s_mapDualLayouts[key] = d;
            return d;
        }

        public static InputElement[] CommonFormatDescriptor(FaceList.Format commonFormat) {
            // Every common format starts with POSITION. The offset is 0, which here means each
            // element directly follows the previous one.
            List<InputElement> d = new List<InputElement>() { new InputElement("POSITION", 0, Format.R32G32B32_Float, 0) };

            if (commonFormat.HasFlag(FaceList.Format.Normal)) {
                d.Add(new InputElement("NORMAL", 0, Format.R32G32B32_Float, 0));
            }
            if (commonFormat.HasFlag(FaceList.Format.TexCoord)) {
                d.Add(new InputElement("TEXCOORD", 0, Format.R32G32_Float, 0));
            }
            if (commonFormat.HasFlag(FaceList.Format.Tangent)) {
                d.Add(new InputElement("TANGENT", 0, Format.R32G32B32_Float, 0));
            }
            // The order of the flag checks fixes the element order, which must match the order of
            // the floats in the vertex data.
            if (commonFormat.HasFlag(FaceList.Format.BiTangent)) {                
                d.Add(new InputElement("BINORMAL", 0, Format.R32G32B32_Float, 0));
            }

            return d.ToArray();
        }

        /// <summary>
        /// Examines the semantics of this input layout and creates a shader name for it.
        /// </summary>
        /// <remarks>
        /// This is a future-proofing method used to generate HLSL shader names dynamically based on typical
        /// shader formatting conventions in HLSL.
        /// </remarks>
        public static string GetShaderBaseName(InputElement[] inputElements) {
            // Index 0 is left out of the name, so POSITION0 plus TEXCOORD0 gives "shaderPTc" and
            // TEXCOORD1 adds "Tc1".
            StringBuilder sb = new StringBuilder("shader", inputElements.Length + 5);
            foreach (var input in inputElements) {
                sb.Append(s_mapSemantics[input.SemanticName]);
                if (input.SemanticIndex > 0) {
                    sb.Append(input.SemanticIndex);
                }
            }
            return sb.ToString();
        }

        private struct LayoutKey {
            public Type Type;
            public int Stream;

            public LayoutKey(Type type, int stream) {
                this.Type = type;
                this.Stream = stream;
            }
        }

        
        private struct DualLayoutKey {
            public Type Type1;
            public int Stream1;
            public Type Type2;
            public int Stream2;

            public DualLayoutKey(Type type1, int stream1, Type type2, int stream2) {
                this.Type1 = type1;
                this.Stream1 = stream1;
                this.Type2 = type2;
                this.Stream2 = stream2;
            }
        }

        /// <summary>
        /// Retrieves or creates a new input layout/vertex declaration object that can be used to match vertex data in rendering devices.
        /// </summary>
        /// <typeparam name="T">A declared vertex structure that you want a descriptor for.</typeparam>
        public static RenderInputLayout11 GetOrCreateAndRegister<T>(RenderDevice11 device, string shaderNormal, string shaderHitTest) {
            return GetOrCreateAndRegister(device, GetInputElementDescriptor<T>(0), shaderNormal, shaderHitTest);
        }

        public static RenderInputLayout11 GetOrCreateAndRegister<TVertex, TInstance>(RenderDevice11 device, string shaderNormal, string shaderHitTest) {
            // The vertex type is bound to stream 0 and the instance type to stream 1.
            return GetOrCreateAndRegister(device, GetInputElementDescriptor<TVertex, TInstance>(0, 1), shaderNormal, shaderHitTest);
        }
        public static RenderInputLayout11 GetOrCreateAndRegister(RenderDevice11 device, FaceList.Format vertextFormat, string shaderNormal, string shaderHitTest) {
            return GetOrCreateAndRegister(device, CommonFormatDescriptor(vertextFormat), shaderNormal, shaderHitTest);
        }

        /// <summary>
        /// Retrieves or creates a new input layout/vertex declaration object that can be used to match vertex data in rendering devices.
        /// </summary>
        /// <param name="inputElements">An array of element descriptors that describe a vertex layout.</param>
        /// <remarks>The shader used will be built automatically from the format you build.</remarks>
        public static RenderInputLayout11 GetOrCreateAndRegister(RenderDevice11 device, InputElement[] inputElements, string shaderNormal, string shaderHitTest) {
            // We generate a string key to index our built layouts.
            String key = GenerateKey(inputElements);
            // The hit-test shader name is not part of the key, so layouts that differ only in it
            // share the first one built.
            if (!String.IsNullOrWhiteSpace(shaderNormal)) {
                key += " " + shaderNormal;
            }

            // The resource list returns a shared instance for the key; Build does nothing if that
            // instance was already built.
            RenderInputLayout11 rl = device.Resources.GetOrCreateResource<RenderInputLayout11>(key, () => new RenderInputLayout11(device));
            rl.Build(inputElements, shaderNormal, shaderHitTest);
            return rl;
        }


        public RenderInputLayout11(RenderDevice11 device) {
            _device = device;
        }

        /// <summary>
        /// Builds the input layout using the FaceList calling convention and the data in point type.
        /// </summary>
        public void Build(InputElement[] inputElements, string shaderNormal, string shaderHitTest) {
            if (!IsBuilt) {
                // First, we have to register the vertex format declarations.
                // The shaders also essentially enforce a layout format by their type signatures, so we ought to build those too
                // based on the minimum required shader version.

                // Minimum shader version required is version 4.0 because of strict geometry typing.
                _shaderNormal = _device.GetOrCreateShader(String.IsNullOrWhiteSpace(shaderNormal) ? GetShaderBaseName(inputElements) : shaderNormal);
                // With no hit-test name, the device's default hit-test shader is shared instead of
                // a new one being created.
                _shaderHitTest = String.IsNullOrWhiteSpace(shaderHitTest) ? _device.DefaultShaderHitTest : _device.GetOrCreateShader(shaderHitTest);

                // The layout is checked against the normal shader's vertex bytecode, so that
                // shader's inputs must match the elements.
                _layout = _device.CreateInputLayout(inputElements, _shaderNormal.VSBytecode);
            }
        }

        /// <summary>
        /// Releases graphics resources, and if necessary, RenderDevice memory.
        /// </summary>
        /// <remarks>
        /// Shaders are shared, so they are released through the device's resource list instead of being disposed.
        /// </remarks>
        public void Dispose() {
            // The default hit-test shader belongs to the device and is never released through the
            // layout.
            if (_shaderHitTest != null && !ReferenceEquals(this._shaderHitTest, _device.DefaultShaderHitTest)) {
                _device.Resources.ReleaseResourceObject(_shaderHitTest);
                _shaderHitTest = null;
            }
            if (_shaderNormal != null) {
                _device.Resources.ReleaseResourceObject(_shaderNormal);
                _shaderNormal = null;
            }
            Utilities.Dispose(ref _layout);
        }

        public void SetCurrent() {
            if (_layout != null) {
                _device.SetInputLayout(_layout);
                // The shader is chosen each time SetCurrent is called, so changing
                // HitTestRendering takes effect on the next bind.
                _device.SetShader(_device.HitTestRendering ? _shaderHitTest : _shaderNormal);
            }
        }

        public bool IsBuilt {
            get { return _layout != null; }
        }
    }
}
