/*
 * Turns vertex layouts into Direct3D9 vertex declarations, each paired with a normal shader and a
 * hit-test shader, and shares them as device resources. A layout comes either from
 * VertexFieldAttribute markings on one or two vertex types, cached per type and stream, or from a
 * FaceList.Format flag set. GenerateKey turns the element list into a string, and
 * GetOrCreateAndRegister adds the normal shader name to it to look up or create the resource.
 * Build then creates the declaration and shaders once. SetCurrent binds them for drawing, and
 * Dispose releases them. Static tables, filled in the static constructor, map types and usages to
 * key fragments.
 */
using SharpDX;
using SharpDX.Direct3D11;
using System;
using System.Collections.Generic;
using System.Text;
using SD = SharpDX.Direct3D11;
using Jalvador.Lib3D.Properties;

namespace Jalvador.Lib3D.Render
{
    internal class RenderVertexDeclaration9 : IRenderVertexLayout, System.IDisposable
    {
        /// <summary>
        /// Creates the required InputElement descriptors
        /// </summary>
        /// <typeparam name="T">Relevant Type to create description for</typeparam>
        /// <param name="stream"></param>
        /// <returns>Input element descriptor array</returns>
        private static SharpDX.Direct3D9.VertexElement[] GetInputElementDescriptors<T>(short stream)
        {
            // The stream becomes the Stream of every element. A negative value is rejected before
            // anything is cached.
            if (stream < 0)
            {
                throw new System.ArgumentException(Properties.Localizable.StrNegativeStreamProvided);
            }
            Type t = typeof(T);
            var attribKey = new DescriptorsKey(t, stream);
            SharpDX.Direct3D9.VertexElement[] elementDesc;
            if (s_mapDescriptors.TryGetValue(attribKey, out elementDesc))
            {
                return elementDesc;    
            }
            int count = VertexFieldAttribute.GetVertexDeclarationsCount(t);
            elementDesc = new SharpDX.Direct3D9.VertexElement[count + 1];
            VertexFieldAttribute.GetVertexDeclarations(t, elementDesc, 0,
                delegate(VertexFieldAttribute attrib, Type fieldType)
                {
                    // Each element's offset comes from the attribute and is narrowed to short.
                    // Auto formats are resolved from the field's CLR type in GetDeclType.
                    return new SharpDX.Direct3D9.VertexElement(stream, (short)attrib.Offset, 
                        GetDeclType(attrib.Format, fieldType), SharpDX.Direct3D9.DeclarationMethod.Default, 
                        GetUsageName(attrib.Usage), (byte)attrib.UsageIndex);
                });
            // The end marker occupies the final slot reserved above.
            elementDesc[count] = SharpDX.Direct3D9.VertexElement.VertexDeclarationEnd;
            // Stored only after the array is complete, so a throw from GetDeclType or GetUsageName
            // leaves nothing cached.
            s_mapDescriptors[attribKey] = elementDesc;
            return elementDesc;
        }
        
        /// <summary>
        /// Creates the required InputElement descriptors
        /// </summary>
        /// <typeparam name="T1">First vertex interface type</typeparam>
        /// <typeparam name="T2">Second vertex interface type</typeparam>
        /// <param name="stream1">Vertex buffer stream for T1</param>
        /// <param name="stream2">Vertex buffer stream for T2</param>
        /// <returns>Input element descriptor array</returns>
        private static SharpDX.Direct3D9.VertexElement[] GetInputElementDescriptors<T1, T2>(int stream1, int stream2)
        {
            if (stream1 < 0)
            {
                throw new System.ArgumentException(Properties.Localizable.StrNegativeStreamProvided, "stream1");
            }
            if (stream2 < 0)
            {
                throw new System.ArgumentException(Properties.Localizable.StrNegativeStreamProvided, "stream2");
            }
            var t1 = typeof(T1);
            var t2 = typeof(T2);
            var attribKey = new DualDescriptorsKey(t1, stream1, t2, stream2);
            SharpDX.Direct3D9.VertexElement[] elementDesc;
            if (s_mapDualDescriptors.TryGetValue(attribKey, out elementDesc))
            {
                return elementDesc;
            }
            int count1 = VertexFieldAttribute.GetVertexDeclarationsCount(t1);
            int count2 = VertexFieldAttribute.GetVertexDeclarationsCount(t2);
            elementDesc = new SharpDX.Direct3D9.VertexElement[count1 + count2 + 1];
            VertexFieldAttribute.GetVertexDeclarations(t1, elementDesc, 0,
                delegate(VertexFieldAttribute attrib, Type fieldType)
                {
                    // Direct3D9 elements store the stream as a short, so the int streams are
                    // narrowed here.
                    return new SharpDX.Direct3D9.VertexElement((short)stream1, 
                        (short)attrib.Offset, GetDeclType(attrib.Format, fieldType), SharpDX.Direct3D9.DeclarationMethod.Default, 
                        GetUsageName(attrib.Usage), (byte)attrib.UsageIndex);
                });
            VertexFieldAttribute.GetVertexDeclarations(t2, elementDesc, count1,
                delegate(VertexFieldAttribute attrib, Type fieldType)
                {
                    return new SharpDX.Direct3D9.VertexElement((short)stream2, 
                        (short)attrib.Offset, GetDeclType(attrib.Format, fieldType),
                        SharpDX.Direct3D9.DeclarationMethod.Default,
                        GetUsageName(attrib.Usage), (byte)attrib.UsageIndex);
                });
            elementDesc[count1 + count2] = SharpDX.Direct3D9.VertexElement.VertexDeclarationEnd;
            s_mapDualDescriptors[attribKey] = elementDesc;
            return elementDesc;
        }

        /// <summary>
        /// Builds a single-stream layout from float-sized fields. Position is always first at
        /// offset 0, and each flag that is set appends its element directly after the previous one.
        /// Example: Normal|TexCoord|Tangent gives offsets 0, 12, 24 and 32, for a 44-byte vertex;
        /// without Normal, the texture coordinate would start at 12. Flags are tested in a fixed
        /// order, so the element order does not depend on the bit order.
        /// </summary>
        public static SharpDX.Direct3D9.VertexElement[] CommonFormatDescriptor(FaceList.Format commonFormat)
        {
            // Bytes per float component.
            int cb = 4;
            int cbOffset = 3 * cb;  // start after the position
            // Capacity 5 is only a starting size. Position, all four optional elements and the end
            // marker make six, and the list grows to hold them.
            List<SharpDX.Direct3D9.VertexElement> vd = new List<SharpDX.Direct3D9.VertexElement>(5)
            {
                // Position
                new SharpDX.Direct3D9.VertexElement(0, (short)0, SharpDX.Direct3D9.DeclarationType.Float3, SharpDX.Direct3D9.DeclarationMethod.Default, 
                    SharpDX.Direct3D9.DeclarationUsage.Position, 0),
            };
            if (commonFormat.HasFlag(FaceList.Format.Normal))
            {
                vd.Add(new SharpDX.Direct3D9.VertexElement(0, (short)cbOffset, SharpDX.Direct3D9.DeclarationType.Float3, 
                    SharpDX.Direct3D9.DeclarationMethod.Default, SharpDX.Direct3D9.DeclarationUsage.Normal, 0));
                cbOffset += 3 * cb;
            }
            if (commonFormat.HasFlag(FaceList.Format.TexCoord))
            {
                vd.Add(new SharpDX.Direct3D9.VertexElement(0, (short)cbOffset, SharpDX.Direct3D9.DeclarationType.Float2, 
                    SharpDX.Direct3D9.DeclarationMethod.Default, SharpDX.Direct3D9.DeclarationUsage.TextureCoordinate, 0));
                cbOffset += 2 * cb;
            }
            if (commonFormat.HasFlag(FaceList.Format.Tangent))
            {
                vd.Add(new SharpDX.Direct3D9.VertexElement(0, (short)cbOffset, SharpDX.Direct3D9.DeclarationType.Float3, 
                    SharpDX.Direct3D9.DeclarationMethod.Default, SharpDX.Direct3D9.DeclarationUsage.Tangent, 0));
                cbOffset += 3 * cb;
            }
            if (commonFormat.HasFlag(FaceList.Format.BiTangent))
            {
                vd.Add(new SharpDX.Direct3D9.VertexElement(0, (short)cbOffset, SharpDX.Direct3D9.DeclarationType.Float3, 
                    SharpDX.Direct3D9.DeclarationMethod.Default, SharpDX.Direct3D9.DeclarationUsage.BiNormal, 0));
                cbOffset += 3 * cb;
            }
            vd.Add(SharpDX.Direct3D9.VertexElement.VertexDeclarationEnd);
            return vd.ToArray();
        }

        /// <summary>
        /// Example: position, normal and texture coordinate 0 give "shaderPNTc", and a second
        /// texture coordinate with UsageIndex 1 adds "Tc1". Elements after the end marker are
        /// ignored, and a usage without an entry in s_DeclarationUsage throws.
        /// </summary>
        public static string GetShaderBaseName(SharpDX.Direct3D9.VertexElement[] vertexDecl)
        {
            var result = new StringBuilder("shader", vertexDecl.Length + 5);
            foreach (var v in vertexDecl)
            {
                if (SharpDX.Direct3D9.VertexElement.VertexDeclarationEnd.Equals(v))
                {
                    break;
                }
                result.Append(s_DeclarationUsage[v.Usage]);
                if (v.UsageIndex > 0)
                {
                    result.Append(v.UsageIndex);
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Identical element lists up to the end marker produce identical keys.
        /// GetOrCreateAndRegister relies on this to share one resource per layout.
        /// </summary>
        public static String GenerateKey(SharpDX.Direct3D9.VertexElement[] vertexDecls)
        {
            // The key pairs each usage with its type, stream and offset, for example
            // "vd P:F3|0.0|N:F3|0.12|" for position and normal.
            StringBuilder sb = new StringBuilder("vd ", 3 + vertexDecls.Length * 6);
            int i= 0;
            foreach (var e in vertexDecls)
            {
                ++i;
                if (e.Equals(SharpDX.Direct3D9.VertexElement.VertexDeclarationEnd))
                {
                    break;
                }
                sb.Append(s_DeclarationUsage[e.Usage]);
                sb.Append(s_DeclarationType[e.Type]);
                sb.Append(e.Stream).Append('.').Append(e.Offset).Append('|');
            }
            return sb.ToString();
        }

        /// <summary>
        /// The type's elements are all placed on stream 0.
        /// </summary>
        public static RenderVertexDeclaration9 GetOrCreateAndRegister<T>(RenderDevice9 device, 
            string shaderNormal, string shaderHitTest)
        {
            return GetOrCreateAndRegister(device, GetInputElementDescriptors<T>(0), shaderNormal, shaderHitTest);
        }

        /// <summary>
        /// Per-vertex data goes on stream 0 and per-instance data on stream 1.
        /// </summary>
        public static RenderVertexDeclaration9 GetOrCreateAndRegister<TVertex, TInstance>(RenderDevice9 device, 
            string shaderNormal, string shaderHitTest)
        {
            return GetOrCreateAndRegister(device, GetInputElementDescriptors<TVertex, TInstance>(0, 1), 
                shaderNormal, shaderHitTest);
        }

        /// <summary>
        /// The layout comes from format flags instead of attributes.
        /// </summary>
        public static RenderVertexDeclaration9 GetOrCreateAndRegister(RenderDevice9 device, 
            FaceList.Format vertexFormat, string shaderNormal, string shaderHitTest)
        {
            return GetOrCreateAndRegister(device, CommonFormatDescriptor(vertexFormat), 
                shaderNormal, shaderHitTest);
        }

        /// <summary>
        /// Create a new RenderVertexDeclaration, and register it with the device, using the 
        /// vertex declaration and shader name passed as arguments.
        /// </summary>
        /// <param name="device">Render device</param>
        /// <param name="vertexDecl">Vertex declaration</param>
        /// <param name="shaderNormal">Shader base name.</param>
        /// <param name="shaderHitTest">Shader base name for hit testing.</param>
        /// <returns></returns>
        public static RenderVertexDeclaration9 GetOrCreateAndRegister(RenderDevice9 device,
            SharpDX.Direct3D9.VertexElement[]vertexDecl, string shaderNormal, string shaderHitTest)
        {
            // Adding the normal shader name keeps a layout used with different shaders as separate
            // resources. shaderHitTest is not part of the key, so once a resource is built, later
            // calls with the same key keep its first hit-test shader, because Build then does
            // nothing.
            string sKey = GenerateKey(vertexDecl);
            if (!string.IsNullOrWhiteSpace(shaderNormal))
            {
                sKey = sKey + ' ' + shaderNormal;
            }
            RenderVertexDeclaration9 rvd
                = device.Resources.GetOrCreateResource(sKey, () => new RenderVertexDeclaration9(device));
            // Build runs on every lookup but does work only on a resource that is not yet built.
            rvd.Build(vertexDecl, shaderNormal, shaderHitTest);
            return rvd;
        }

        public RenderVertexDeclaration9(RenderDevice9 device)
        {
            _device = device;
        }

        /// <summary>
        /// Build the render objects: the vertex declaration and, when shaders are used, the normal
        /// and hit test shaders.
        /// </summary>
        /// <param name="vertexDecl">Vertex declaration</param>
        /// <param name="shaderNormal">Shader base name.</param>
        /// <param name="shaderHitTest">Shader base name for hit testing.</param>
        public void Build(SharpDX.Direct3D9.VertexElement[] vertexDecl, string shaderNormal, string shaderHitTest)
        {
            // IsBuilt checks only the declaration, so this block runs once per resource until
            // Dispose clears the declaration.
            if (!IsBuilt)
            {
                // create the input layout
                _vertexDecl = _device.CreateVertexDeclaration(vertexDecl);

                if (_device.UseShaders)
                {
                    // Without a shader name, the name is derived from the layout, for example
                    // "shaderPN" for position and normal.
                    _shaderNormal = _device.GetOrCreateShader(string.IsNullOrWhiteSpace(shaderNormal)
                        ? GetShaderBaseName(vertexDecl) : shaderNormal);
                    // An empty hit-test name falls back to the device's shared default shader,
                    // which Dispose does not release.
                    _shaderHitTest = string.IsNullOrWhiteSpace(shaderHitTest) ? _device.DefaultHitTestShader
                        : _device.GetOrCreateShader(shaderHitTest);
                }
            }
        }

        public void Dispose()
        {
            // The default hit-test shader belongs to the device, so only shaders obtained in Build
            // are released here.
            if (_shaderHitTest != null && _shaderHitTest != _device.DefaultHitTestShader)
            {
                _device.Resources.ReleaseResourceObject(_shaderHitTest);
                _shaderHitTest = null;
            }
            if (_shaderNormal != null)
            {
                _device.Resources.ReleaseResourceObject(_shaderNormal);
                _shaderNormal = null;
            }
            // Utilities.Dispose disposes the declaration and sets the field to null, which makes
            // IsBuilt false so Build can create it again.
            Utilities.Dispose(ref _vertexDecl);
        }

        public void SetCurrent()
        {
            if (_vertexDecl != null)
            {
                _device.VertexDeclaration = _vertexDecl;
            }
            // The device's HitTestRendering flag selects the shader. When shaders are not in use,
            // only the declaration is set.
            if (_device.UseShaders)
            {
                _device.SetShader(_device.HitTestRendering ? _shaderHitTest : _shaderNormal);
            }
        }

        public bool IsBuilt
        {
            get { return _vertexDecl != null; }
        }

        /// <summary>
        /// Maps only six usages; any other value throws, naming the usage.
        /// </summary>
        private static SharpDX.Direct3D9.DeclarationUsage GetUsageName(VertexFieldUsage usage)
        {
            switch (usage)
            {
                case VertexFieldUsage.Position:
                    return SharpDX.Direct3D9.DeclarationUsage.Position;
                case VertexFieldUsage.Color:
                    return SharpDX.Direct3D9.DeclarationUsage.Color;
                case VertexFieldUsage.Normal:
                    return SharpDX.Direct3D9.DeclarationUsage.Normal;
                case VertexFieldUsage.TexCoord:
                    return SharpDX.Direct3D9.DeclarationUsage.TextureCoordinate;
                case VertexFieldUsage.Tangent:
                    return SharpDX.Direct3D9.DeclarationUsage.Tangent;
                case VertexFieldUsage.BiTangent:
                    return SharpDX.Direct3D9.DeclarationUsage.BiNormal;
                default:
                    throw new System.ArgumentException(string.Format(Jalvador.Lib3D.Properties.Localizable.StrUnsupportedUsageFlag_0_,
                        usage));
            }
        }

        /// <summary>
        /// Explicit formats map directly. Auto uses the field's CLR type, so Vector3 becomes Float3
        /// and ColorBGRA becomes Color. An unmapped Auto type or an unhandled format reaches the
        /// throw, which names the field type.
        /// </summary>
        private static SharpDX.Direct3D9.DeclarationType GetDeclType(VertexFieldFormat fieldFormat, Type fieldType)
        {
            switch (fieldFormat)
            {
                case VertexFieldFormat.Float1:
                    return SharpDX.Direct3D9.DeclarationType.Float1;
                case VertexFieldFormat.Float2:
                    return SharpDX.Direct3D9.DeclarationType.Float2;
                case VertexFieldFormat.Float3:
                    return SharpDX.Direct3D9.DeclarationType.Float3;
                case VertexFieldFormat.Float4:
                    return SharpDX.Direct3D9.DeclarationType.Float4;
                case VertexFieldFormat.ColorBGRA:
                    return SharpDX.Direct3D9.DeclarationType.Color;
                case VertexFieldFormat.Auto:
                    SharpDX.Direct3D9.DeclarationType declType;
                    if (s_mapType2DeclType.TryGetValue(fieldType, out declType))
                    {
                        return declType;
                    }
                    // Leaves the switch so that an unmapped Auto type reaches the exception below.
                    break;
            }
            throw new ArgumentException(string.Format(Properties.Localizable.StrUnableToMap_0_ToDeclarationType, 
                fieldType.Name));
        }


        /// <summary>
        /// Used as a dictionary key. Struct equality compares Type and Stream, so the same type on
        /// two streams gets two cache entries.
        /// </summary>
        private struct DescriptorsKey
        {
            public Type Type;
            public int Stream;

            public DescriptorsKey(Type type, int stream)
            {
                Type = type;
                Stream = stream;
            }
        };

        /// <summary>
        /// Field order matters for equality, so (A,0,B,1) and (B,0,A,1) are cached separately.
        /// </summary>
        private struct DualDescriptorsKey
        {
            public Type Type1;
            public int Stream1; 
            public Type Type2;
            public int Stream2;

            public DualDescriptorsKey(Type type1, int stream1, Type type2, int stream2)
            {
                Type1 = type1;
                Stream1 = stream1;
                Type2 = type2;
                Stream2 = stream2;
            }
        };

        RenderDevice9 _device;
        RenderShader9 _shaderNormal;
        RenderShader9 _shaderHitTest;
        SharpDX.Direct3D9.VertexDeclaration _vertexDecl;
        /// <summary>
        /// Each type fragment carries the ':' and '|' separators that GenerateKey depends on. A
        /// position Float3 element contributes "P" + ":F3|", followed by stream and offset.
        /// </summary>
        private readonly static System.Collections.Generic.Dictionary<SharpDX.Direct3D9.DeclarationType, string> s_DeclarationType
            = new System.Collections.Generic.Dictionary<SharpDX.Direct3D9.DeclarationType, string>();
        /// <summary>
        /// These abbreviations appear in both derived shader names and layout keys, so changing one
        /// changes the shader names requested and the resource keys.
        /// </summary>
        private readonly static System.Collections.Generic.Dictionary<SharpDX.Direct3D9.DeclarationUsage, string> s_DeclarationUsage
            = new System.Collections.Generic.Dictionary<SharpDX.Direct3D9.DeclarationUsage, string>();
        /// <summary>
        /// Static caches, so every device shares the descriptor arrays built for a type and stream.
        /// </summary>
        private readonly static Dictionary<DescriptorsKey, SharpDX.Direct3D9.VertexElement[]> s_mapDescriptors
            = new Dictionary<DescriptorsKey, SharpDX.Direct3D9.VertexElement[]>();
        private readonly static Dictionary<DualDescriptorsKey, SharpDX.Direct3D9.VertexElement[]> s_mapDualDescriptors
            = new Dictionary<DualDescriptorsKey, SharpDX.Direct3D9.VertexElement[]>();
        /// <summary>
        /// Used only for Auto fields. uint maps to UByte4, SharpDX.Color to the normalized UByte4N,
        /// and ColorBGRA to Color.
        /// </summary>
        private static readonly Dictionary<Type, SharpDX.Direct3D9.DeclarationType> s_mapType2DeclType 
            = new Dictionary<Type, SharpDX.Direct3D9.DeclarationType>();

        /// <summary>
        /// Fills the lookup tables once, before the class is first used.
        /// </summary>
        static RenderVertexDeclaration9()
        {
            s_DeclarationType[SharpDX.Direct3D9.DeclarationType.Float1] = ":F1|";
            s_DeclarationType[SharpDX.Direct3D9.DeclarationType.Float2] = ":F2|";
            s_DeclarationType[SharpDX.Direct3D9.DeclarationType.Float3] = ":F3|";
            s_DeclarationType[SharpDX.Direct3D9.DeclarationType.Float4] = ":F4|";
            s_DeclarationType[SharpDX.Direct3D9.DeclarationType.Color] = ":C|";
            s_DeclarationType[SharpDX.Direct3D9.DeclarationType.UByte4] = ":UB4|"; 
            s_DeclarationType[SharpDX.Direct3D9.DeclarationType.Short2] = ":S2|"; 
            s_DeclarationType[SharpDX.Direct3D9.DeclarationType.Short4] = ":S4|";
            s_DeclarationType[SharpDX.Direct3D9.DeclarationType.UByte4N] = ":UB4N|";
            s_DeclarationType[SharpDX.Direct3D9.DeclarationType.Short2N] = ":S2N|";
            s_DeclarationType[SharpDX.Direct3D9.DeclarationType.Short4N] = ":S4N|";
            s_DeclarationType[SharpDX.Direct3D9.DeclarationType.UShort2N] = ":US2N|";
            s_DeclarationType[SharpDX.Direct3D9.DeclarationType.UShort4N] = ":US4N|";
            s_DeclarationType[SharpDX.Direct3D9.DeclarationType.UDec3] = ":UD3|";
            s_DeclarationType[SharpDX.Direct3D9.DeclarationType.Dec3N] = ":D3N|";
            s_DeclarationType[SharpDX.Direct3D9.DeclarationType.HalfTwo] = ":H2|";
            s_DeclarationType[SharpDX.Direct3D9.DeclarationType.HalfFour] = ":H4|";
            s_DeclarationType[SharpDX.Direct3D9.DeclarationType.Unused] = ":unused|";

            s_DeclarationUsage[SharpDX.Direct3D9.DeclarationUsage.Position] = "P"; 
            s_DeclarationUsage[SharpDX.Direct3D9.DeclarationUsage.BlendWeight] = "BW"; 
            s_DeclarationUsage[SharpDX.Direct3D9.DeclarationUsage.BlendIndices] = "BI"; 
            s_DeclarationUsage[SharpDX.Direct3D9.DeclarationUsage.Normal] = "N"; 
            s_DeclarationUsage[SharpDX.Direct3D9.DeclarationUsage.PointSize] = "PS"; 
            s_DeclarationUsage[SharpDX.Direct3D9.DeclarationUsage.TextureCoordinate] = "Tc"; 
            s_DeclarationUsage[SharpDX.Direct3D9.DeclarationUsage.Tangent] = "Ta"; 
            s_DeclarationUsage[SharpDX.Direct3D9.DeclarationUsage.BiNormal] = "Bn"; 
            s_DeclarationUsage[SharpDX.Direct3D9.DeclarationUsage.TessellateFactor] = "Tf";
            s_DeclarationUsage[SharpDX.Direct3D9.DeclarationUsage.PositionT] = "Pt";
            s_DeclarationUsage[SharpDX.Direct3D9.DeclarationUsage.Color] = "C";
            s_DeclarationUsage[SharpDX.Direct3D9.DeclarationUsage.Fog] = "F"; 
            s_DeclarationUsage[SharpDX.Direct3D9.DeclarationUsage.Depth] = "D"; 
            s_DeclarationUsage[SharpDX.Direct3D9.DeclarationUsage.Sample] = "S";

            s_mapType2DeclType[typeof(uint)] = SharpDX.Direct3D9.DeclarationType.UByte4;
            s_mapType2DeclType[typeof(float)] = SharpDX.Direct3D9.DeclarationType.Float1;
            s_mapType2DeclType[typeof(SharpDX.Vector2)] = SharpDX.Direct3D9.DeclarationType.Float2;
            s_mapType2DeclType[typeof(SharpDX.Vector3)] = SharpDX.Direct3D9.DeclarationType.Float3;
            s_mapType2DeclType[typeof(SharpDX.Vector4)] = SharpDX.Direct3D9.DeclarationType.Float4;
            s_mapType2DeclType[typeof(SharpDX.Color3)] = SharpDX.Direct3D9.DeclarationType.Float3;
            s_mapType2DeclType[typeof(SharpDX.Color4)] = SharpDX.Direct3D9.DeclarationType.Float4;
            s_mapType2DeclType[typeof(SharpDX.Color)] = SharpDX.Direct3D9.DeclarationType.UByte4N;
            s_mapType2DeclType[typeof(SharpDX.ColorBGRA)] = SharpDX.Direct3D9.DeclarationType.Color;
        }
    }
}
