// Stand-in for AssimpNet (managed wrapper of the native Open Asset Import Library; not served):
// only the members JalvadorLib3D calls. The native library is absent here, so importing reports
// an AssimpException (managed path) or a zero scene pointer with an error string (native path).
using System;
using System.Collections.Generic;

namespace Assimp
{
    [Flags]
    public enum PostProcessSteps
    {
        None = 0,
        CalculateTangentSpace = 0x1,
        JoinIdenticalVertices = 0x2,
        Triangulate = 0x8,
        GenerateNormals = 0x20,
        GenerateSmoothNormals = 0x40,
        FlipUVs = 0x800000,
    }

    public enum TextureType { None = 0, Diffuse = 1, Specular = 2, Ambient = 3, Emissive = 4, Height = 5, Normals = 6, Shininess = 7, Opacity = 8, Displacement = 9, Lightmap = 10, Reflection = 11, Unknown = 18 }

    public enum PropertyType { Float = 1, Double = 2, String = 3, Integer = 4, Buffer = 5 }

    public struct Vector2D { public float X, Y; public Vector2D(float x, float y) { X = x; Y = y; } }
    public struct Vector3D { public float X, Y, Z; public Vector3D(float x, float y, float z) { X = x; Y = y; Z = z; } }
    public struct Color3D { public float R, G, B; public Color3D(float r, float g, float b) { R = r; G = g; B = b; } }
    public struct Color4D { public float R, G, B, A; public Color4D(float r, float g, float b, float a) { R = r; G = g; B = b; A = a; } }

    public struct Matrix4x4
    {
        public float A1, A2, A3, A4;
        public float B1, B2, B3, B4;
        public float C1, C2, C3, C4;
        public float D1, D2, D3, D4;
        public static Matrix4x4 Identity => new Matrix4x4 { A1 = 1, B2 = 1, C3 = 1, D4 = 1 };
    }

    public struct TextureSlot
    {
        public string FilePath;
        public TextureType TextureType;
    }

    public class AssimpException : Exception
    {
        public AssimpException(string message) : base(message) { }
    }

    public sealed class Face
    {
        public List<int> Indices { get; } = new List<int>();
        public int IndexCount => Indices.Count;
        public bool HasIndices => Indices.Count > 0;
    }

    public sealed class Mesh
    {
        public string Name { get; set; } = string.Empty;
        public int MaterialIndex { get; set; }
        public List<Vector3D> Vertices { get; } = new List<Vector3D>();
        public List<Vector3D> Normals { get; } = new List<Vector3D>();
        public List<Vector3D> Tangents { get; } = new List<Vector3D>();
        public List<Vector3D> BiTangents { get; } = new List<Vector3D>();
        public List<Face> Faces { get; } = new List<Face>();
        public List<Vector3D>[] TextureCoordinateChannels { get; } = { new List<Vector3D>(), new List<Vector3D>(), new List<Vector3D>(), new List<Vector3D>(), new List<Vector3D>(), new List<Vector3D>(), new List<Vector3D>(), new List<Vector3D>() };
        public int[] UVComponentCount { get; } = new int[8];
        public int VertexCount => Vertices.Count;
        public int FaceCount => Faces.Count;
        public bool HasVertices => Vertices.Count > 0;
        public bool HasFaces => Faces.Count > 0;
        public bool HasNormals => Normals.Count > 0;
        public bool HasTangentBasis => Tangents.Count > 0 && BiTangents.Count > 0;
        public int TextureCoordinateChannelCount { get { int n = 0; foreach (var c in TextureCoordinateChannels) if (c.Count > 0) n++; return n; } }
        public bool HasTextureCoords(int channelIndex) => channelIndex >= 0 && channelIndex < TextureCoordinateChannels.Length && TextureCoordinateChannels[channelIndex].Count > 0;
    }

    public sealed class Material
    {
        public string Name { get; set; } = string.Empty;
        public Color4D ColorDiffuse { get; set; }
        public Color4D ColorAmbient { get; set; }
        public Color4D ColorSpecular { get; set; }
        public Color4D ColorEmissive { get; set; }
        public float Opacity { get; set; } = 1.0f;
        public float Shininess { get; set; }
        public TextureSlot TextureDiffuse { get; set; }
        public TextureSlot TextureAmbient { get; set; }
        public TextureSlot TextureEmissive { get; set; }
        public TextureSlot TextureSpecular { get; set; }
        public TextureSlot TextureOpacity { get; set; }
        public TextureSlot TextureNormal { get; set; }
        public TextureSlot TextureHeight { get; set; }
        public TextureSlot TextureDisplacement { get; set; }
    }

    public sealed class Node
    {
        public string Name { get; set; } = string.Empty;
        public Matrix4x4 Transform { get; set; } = Matrix4x4.Identity;
        public Node Parent { get; set; }
        public List<Node> Children { get; } = new List<Node>();
        public List<int> MeshIndices { get; } = new List<int>();
        public bool HasChildren => Children.Count > 0;
        public bool HasMeshes => MeshIndices.Count > 0;
    }

    public sealed class Scene
    {
        public Node RootNode { get; set; }
        public List<Mesh> Meshes { get; } = new List<Mesh>();
        public List<Material> Materials { get; } = new List<Material>();
        public int MeshCount => Meshes.Count;
        public int MaterialCount => Materials.Count;
        public bool HasMeshes => Meshes.Count > 0;
        public void Clear() { Meshes.Clear(); Materials.Clear(); RootNode = null; }
    }

    public class AssimpContext : IDisposable
    {
        public string[] GetSupportedImportFormats() { return new string[0]; }
        public Scene ImportFile(string file, PostProcessSteps postProcessFlags)
        {
            throw new AssimpException("The native Open Asset Import Library is not available on this host: " + file);
        }
        public void Dispose() { }
    }
}

namespace Assimp.Unmanaged
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct AiString
    {
        public uint Length;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
        public byte[] Data;
        public string GetString() => Data == null ? string.Empty : System.Text.Encoding.UTF8.GetString(Data, 0, (int)Math.Min(Length, (uint)Data.Length));
        public override string ToString() => GetString();
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct AiFace
    {
        public uint NumIndices;
        public IntPtr Indices;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct AiNode
    {
        public AiString Name;
        public Matrix4x4 Transformation;
        public IntPtr Parent;
        public uint NumChildren;
        public IntPtr Children;
        public uint NumMeshes;
        public IntPtr Meshes;
        public IntPtr MetaData;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct AiMesh
    {
        public uint PrimitiveTypes;
        public uint NumVertices;
        public uint NumFaces;
        public IntPtr Vertices;
        public IntPtr Normals;
        public IntPtr Tangents;
        public IntPtr BiTangents;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public IntPtr[] Colors;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public IntPtr[] TextureCoords;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public uint[] NumUVComponents;
        public IntPtr Faces;
        public uint NumBones;
        public IntPtr Bones;
        public uint MaterialIndex;
        public AiString Name;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct AiMaterialProperty
    {
        public AiString Key;
        public uint Semantic;
        public uint Index;
        public uint DataLength;
        public PropertyType Type;
        public IntPtr Data;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct AiMaterial
    {
        public IntPtr Properties;
        public uint NumProperties;
        public uint NumAllocated;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct AiScene
    {
        public uint Flags;
        public IntPtr RootNode;
        public uint NumMeshes;
        public IntPtr Meshes;
        public uint NumMaterials;
        public IntPtr Materials;
        public uint NumAnimations;
        public IntPtr Animations;
        public uint NumTextures;
        public IntPtr Textures;
        public uint NumLights;
        public IntPtr Lights;
        public uint NumCameras;
        public IntPtr Cameras;
    }

    public sealed class AssimpLibrary
    {
        public static AssimpLibrary Instance { get; } = new AssimpLibrary();
        private string _lastError = string.Empty;

        public IntPtr ImportFile(string file, PostProcessSteps flags, IntPtr fileIO)
        {
            _lastError = "The native Open Asset Import Library is not available on this host: " + file;
            return IntPtr.Zero;
        }
        public void ReleaseImport(IntPtr scene) { }
        public string GetErrorString() { return _lastError; }
    }
}
