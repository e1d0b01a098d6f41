/*
 * Imports a 3D model file through the Assimp library and turns it into this library's model tree:
 * a root Model.Node named after the file, holding either a flat list of meshes or a hierarchy of
 * Joint nodes that mirrors the Assimp scene graph. There are two import paths. One uses the
 * managed AssimpNet objects (AssimpContext, Scene, Mesh). The other reads the unmanaged aiScene
 * memory directly through Marshal and releases it afterwards. Both paths fill a shared
 * MeshImportData in two phases: every mesh is converted first, into a list indexed by Assimp mesh
 * index, and only then does the node walk attach meshes by those indices. The model file, any OBJ
 * companion .mtl file and the texture paths are recorded in an optional DataFileSet, and error
 * text goes to the caller's problem log.
 */
using Assimp;
using Assimp.Unmanaged;
using SharpDX;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Jalvador.BaseLib;
using Jalvador.Lib3D.Model;
using Jalvador.Lib3D.Render;

namespace Jalvador.Lib3D
{
    /// <summary>
    /// Each instance is bound to one model file and one set of import options. A caller constructs
    /// it and then calls LoadFromFile, which picks the managed or native path from the native flag
    /// given to the constructor.
    /// </summary>
    public class AssimpImport
    {
        /// <summary>
        /// The extension list is requested from a temporary AssimpContext on the first access only.
        /// It is then kept in the static _supportFormats field, so every later call, from any
        /// instance, returns the same array without creating another context.
        /// </summary>
        public static string[] SupportedFormats
        {
            get
            {
                if (_supportFormats == null)
                {
                    using (AssimpContext aContext = new AssimpContext())
                    {
                        _supportFormats = aContext.GetSupportedImportFormats();
                    }
                }

                return _supportFormats;
            }
        }

        /// <summary>
        /// Path.GetExtension returns the extension with its leading dot, for example ".OBJ" for
        /// "part.OBJ". The comparison ignores case, so a match depends only on the list holding the
        /// extension in the same dotted form.
        /// </summary>
        public static bool IsSupportedFormat(string fileName) => SupportedFormats.Contains(Path.GetExtension(fileName), StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Only stores the arguments; no file access happens until LoadFromFile is called.
        /// dataFiles may be null, in which case no file names are recorded. problemLog is written
        /// to on the error paths of both importers, so it needs to be a usable list. flags is
        /// handed unchanged to Assimp as its post-processing steps.
        /// </summary>
        public AssimpImport(string fileName, DataFileSet dataFiles, List<string> problemLog, bool native = false,
                            Assimp.PostProcessSteps flags = Assimp.PostProcessSteps.None)
        {
            _fileName = fileName;
            _dataFiles = dataFiles;
            _problemLog = problemLog;
            _flags = flags;
            _native = native;
        }

        /// <summary>
        /// Returns null when nothing could be built. That covers a scene without usable meshes and
        /// any failure on the native path. On the managed path an AssimpException is logged and
        /// then rethrown. With meshesOnly set, node transforms are baked into the vertices and the
        /// meshes sit directly under the file node. Without it, the meshes keep their own
        /// coordinates inside a Joint hierarchy.
        /// </summary>
        public Model.Node LoadFromFile(bool meshesOnly)
        {
            Model.Node sceneNode = null;

            if (_native)
                sceneNode = ImportFromFileNative(meshesOnly);
            else
                sceneNode = ImportFromFile(meshesOnly);

            if (_dataFiles != null)
            {
                // The model file name is recorded whether or not the import produced a node.
                _dataFiles.AddDataName(_fileName, _problemLog);

                // An OBJ file normally names its materials in a .mtl file beside it. The sibling
                // with the same base name, for example "part.mtl" for "part.obj", is recorded only
                // when it exists on disk.
                if (CadRobo.IsObjFile(_fileName))
                {
                    string fileName = Path.ChangeExtension(_fileName, ".mtl");

                    if (File.Exists(fileName))
                        _dataFiles.AddDataName(fileName, _problemLog);
                }
            }

            return sceneNode;
        }

        /// <summary>
        /// Path of the model file. Besides being opened, its directory becomes the base folder of
        /// every imported ObjectMaterial.
        /// </summary>
        private string _fileName;

        private DataFileSet _dataFiles;

        private List<string> _problemLog;

        private Assimp.PostProcessSteps _flags;

        private bool _native;

        /// <summary>
        /// Cache behind SupportedFormats. It stays null until the first access.
        /// </summary>
        private static string[] _supportFormats = null;

        private static SharpDX.Vector3 Convert(Assimp.Vector3D v) => new SharpDX.Vector3(v.X, v.Y, v.Z);

        private static SharpDX.Color3 Convert(Assimp.Color3D c) => new SharpDX.Color3(c.R, c.G, c.B);

        private static SharpDX.Color4 Convert(Assimp.Color4D c) => new SharpDX.Color4(c.R, c.G, c.B, c.A);

        private static SharpDX.Matrix Convert(Assimp.Matrix4x4 m) => Convert(ref m);

        /// <summary>
        /// Assimp matrices use column vectors, with the translation in A4, B4 and C4. SharpDX uses
        /// row vectors, with the translation in M41 to M43. The SharpDX constructor takes its
        /// values row by row, so passing Assimp's columns as rows transposes the matrix and keeps
        /// the same transform in SharpDX's convention.
        /// </summary>
        private static SharpDX.Matrix Convert(ref Assimp.Matrix4x4 m) =>
            new SharpDX.Matrix(m.A1, m.B1, m.C1, m.D1, m.A2, m.B2, m.C2, m.D2, m.A3, m.B3, m.C3, m.D3, m.A4, m.B4, m.C4, m.D4);

        /// <summary>
        /// Colors arrive as four-component values and are cast down to Color3, which drops their
        /// alpha. Transparency comes only from Opacity. Shininess becomes the specular power.
        /// Texture file paths are copied exactly as stored in the model. The bump map takes the
        /// normal-map path and falls back to the height-map path only when the normal slot's
        /// FilePath is null.
        /// </summary>
        private ObjectMaterial ImportMaterial(Assimp.Material aMat)
        {
            var oMat = new ObjectMaterial(Path.GetDirectoryName(_fileName))
            {
                Name = aMat.Name,
                Material = new BoxedMaterial(new Render.Material { Diffuse = (SharpDX.Color3)Convert(aMat.ColorDiffuse),
                                                                    Ambient = (SharpDX.Color3)Convert(aMat.ColorAmbient),
                                                                    Specular = (SharpDX.Color3)Convert(aMat.ColorSpecular),
                                                                    Emissive = (SharpDX.Color3)Convert(aMat.ColorEmissive),
                                                                    Alpha = aMat.Opacity,
                                                                    Power = aMat.Shininess }),
                DiffuseTexture = aMat.TextureDiffuse.FilePath,
                AmbientTexture = aMat.TextureAmbient.FilePath,
                EmissiveTexture = aMat.TextureEmissive.FilePath,
                SpecularTextureMap = aMat.TextureSpecular.FilePath,
                AlphaTextureMap = aMat.TextureOpacity.FilePath,
                BumpTextureMap = aMat.TextureNormal.FilePath ?? aMat.TextureHeight.FilePath,
                DisplacemenTextureMap = aMat.TextureDisplacement.FilePath
            };

            // Each texture file the material refers to is added to the data file set, so textures
            // travel with the model file.
            if (_dataFiles != null)
                _dataFiles.AddDataNames(oMat.GetDataFiles(), _problemLog);

            return oMat;
        }

        private static SharpDX.Vector3[] ConvertArray3D(List<Vector3D> inp)
        {
            var outp = new SharpDX.Vector3[inp.Count];

            for (int i = 0, icount = inp.Count; i < icount; i++)
                outp[i] = Convert(inp[i]);

            return outp;
        }

        /// <summary>
        /// Assimp stores texture coordinates as three-component vectors. The explicit cast to
        /// Vector2 keeps X and Y and discards Z.
        /// </summary>
        private static SharpDX.Vector2[] ConvertArray2D(List<Vector3D> inp)
        {
            var outp = new SharpDX.Vector2[inp.Count];

            for (int i = 0, icount = inp.Count; i < icount; i++)
                outp[i] = (SharpDX.Vector2)Convert(inp[i]);

            return outp;
        }

        /// <summary>
        /// Scratch state shared by all of one import and passed by ref through the mesh and node
        /// methods. Meshes must be filled before nodes are walked, because nodes look meshes up by
        /// position in the meshes list.
        /// </summary>
        private struct MeshImportData
        {
            /// <summary>
            /// Cache keyed by the scene's material index. Several meshes that use the same material
            /// share one ObjectMaterial, and that material is converted only once.
            /// </summary>
            public Dictionary<int, ObjectMaterial> materials;

            /// <summary>
            /// Position i holds the converted Assimp mesh i. A mesh without vertices or faces is
            /// stored as a null entry, so later entries keep their index.
            /// </summary>
            public List<Mesh> meshes;

            /// <summary>
            /// One name set for both meshes and nodes, so their names are made unique against each
            /// other.
            /// </summary>
            public HashSet<string> names;

            public MeshImportData(int numMaterials, int numMeshes)
            {
                materials = new Dictionary<int, ObjectMaterial>(numMaterials);
                meshes = new List<Mesh>(numMeshes);
                names = new HashSet<string>(numMeshes);
            }
        }

        /// <summary>
        /// Counts the indices that fan triangulation will produce. An n-gon becomes n - 2 triangles
        /// of 3 indices each: a quad gives 6 and a pentagon gives 9. Faces with 3 or fewer indices
        /// add their own count, so a triangle adds 3 and a line adds 2, even though the conversion
        /// loop skips lines and points.
        /// </summary>
        private static int CalcTotalFaceIndices(IEnumerable<Face> faces) => faces.Sum(f => f.IndexCount > 3 ? (f.IndexCount - 2) * 3 : f.IndexCount);

        /// <summary>
        /// Depth-first, parent before children. The first node whose mesh list contains the index
        /// is returned. If several nodes reference the same mesh, only that first node's transform
        /// is used. Returns null when no node references it.
        /// </summary>
        private static Assimp.Node FindNodeForMesh(Assimp.Node node, int meshIndex)
        {
            if (node.HasMeshes && node.MeshIndices.Contains(meshIndex))
                return node;

            if (node.HasChildren)
            {
                foreach (var child in node.Children)
                {
                    var found = FindNodeForMesh(child, meshIndex);
                    if (found != null)
                        return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Starts from the matrix passed in, normally the identity, and multiplies in each
        /// transform from the node up to the root. For a node N with parent P under root R the
        /// result is N * P * R. In SharpDX's row-vector order that maps the node's coordinates all
        /// the way into scene space.
        /// </summary>
        private static void CalcLocalTransform(Assimp.Node aNode, ref SharpDX.Matrix localTransform)
        {
            localTransform *= Convert(aNode.Transform);
            if (aNode.Parent != null)
                CalcLocalTransform(aNode.Parent, ref localTransform);
        }

        /// <summary>
        /// Appends at most one entry to meshData.meshes. An index outside the scene's mesh range
        /// appends nothing, so callers pass 0 to MeshCount - 1 in order to keep list positions
        /// equal to Assimp mesh indices.
        /// </summary>
        private void ImportMesh(Assimp.Scene aScene, int meshIndex, ref MeshImportData meshData, bool applyTransform)
        {
            if ((meshIndex < 0) ||
                (meshIndex >= aScene.MeshCount))
                return;
            
            var aMesh = aScene.Meshes[meshIndex];
            int vertexCount = aMesh.VertexCount;
            int faceCount = aMesh.FaceCount;
            
            if (!aMesh.HasVertices ||
                !aMesh.HasFaces ||
                (vertexCount <= 0) ||
                (faceCount <= 0))
            {
                // The null entry keeps the slot for this index, and ImportNode skips null entries.
                meshData.meshes.Add(null);
                return;
            }
            
            // Assimp stores normals, texture coordinates and tangents parallel to the positions,
            // one per vertex. A single index array therefore addresses every attribute.
            FaceList.Format fmt = FaceList.Format.Vertex | FaceList.Format.AllIndicesAreSame;
            
            if (aMesh.HasNormals)
                fmt |= FaceList.Format.Normal;
            
            // Only channel 0 is imported, and only when it has exactly two components. Meshes
            // whose first channel is 1D or 3D get no texture coordinates.
            if ((aMesh.TextureCoordinateChannelCount > 0) &&
                aMesh.HasTextureCoords(0) &&
                (aMesh.UVComponentCount[0] == 2))
                fmt |= FaceList.Format.TexCoord;
            
            if (aMesh.HasTangentBasis)
                fmt |= FaceList.Format.Tangent | FaceList.Format.BiTangent;
            
            // Optional attribute arrays are converted only when their format flag was set, and are
            // passed as null otherwise. The flags and the data set therefore always agree.
            var dataSet = new DataSet(ConvertArray3D(aMesh.Vertices),
                                              fmt.HasFlag(FaceList.Format.Normal) ? ConvertArray3D(aMesh.Normals) : null,
                                              fmt.HasFlag(FaceList.Format.TexCoord) ? ConvertArray2D(aMesh.TextureCoordinateChannels[0]) : null,
                                              fmt.HasFlag(FaceList.Format.Tangent) ? ConvertArray3D(aMesh.Tangents) : null,
                                              fmt.HasFlag(FaceList.Format.BiTangent) ? ConvertArray3D(aMesh.BiTangents) : null);

            var indices = new List<int>(CalcTotalFaceIndices(aMesh.Faces));

            for (int i = 0; i < faceCount; i++)
            {
                Face aFace = aMesh.Faces[i];

                if (aFace.HasIndices && aFace.IndexCount >= 3)
                {
                    // Fan triangulation around the first corner. A face (a, b, c, d) yields (a, b,
                    // c) and (a, c, d). Faces with fewer than three indices add nothing.
                    for (int j = 2; j < aFace.IndexCount; j++)
                    {
                        indices.Add(aFace.Indices[0]);
                        indices.Add(aFace.Indices[j - 1]);
                        indices.Add(aFace.Indices[j]);
                    }
                }
            }
            
            var meshNode = FindNodeForMesh(aScene.RootNode, meshIndex);
            var nodeTransform = SharpDX.Matrix.Identity;

            if (meshNode != null)
            {
                CalcLocalTransform(meshNode, ref nodeTransform);

                // Bakes the accumulated node transform into the data. Positions use
                // TransformCoordinate, which includes translation. Direction vectors use
                // TransformNormal, which ignores translation, and are then renormalized because
                // scaling changes their length. Example: with a uniform scale of 2, a unit normal
                // becomes length 2 and is brought back to length 1.
                if (applyTransform)
                {
                    for (int i = 0; i < dataSet.VertexPoints.Length; i++)
                        SharpDX.Vector3.TransformCoordinate(ref dataSet.VertexPoints[i], ref nodeTransform, out dataSet.VertexPoints[i]);

                    if (dataSet.HasNormals)
                    {
                        for (int i = 0; i < dataSet.Normals.Length; i++)
                        {
                            SharpDX.Vector3.TransformNormal(ref dataSet.Normals[i], ref nodeTransform, out dataSet.Normals[i]);
                            dataSet.Normals[i].Normalize();
                        }
                    }

                    if (dataSet.HasTangents)
                    {
                        for (int i = 0; i < dataSet.Tangents.Length; i++)
                        {
                            SharpDX.Vector3.TransformNormal(ref dataSet.Tangents[i], ref nodeTransform, out dataSet.Tangents[i]);
                            dataSet.Tangents[i].Normalize();
                        }
                    }

                    if (dataSet.HasBiTangents)
                    {
                        for (int i = 0; i < dataSet.BiTangents.Length; i++)
                        {
                            SharpDX.Vector3.TransformNormal(ref dataSet.BiTangents[i], ref nodeTransform, out dataSet.BiTangents[i]);
                            dataSet.BiTangents[i].Normalize();
                        }
                    }
                }
            }

            var faceList = new FaceList(fmt, indices.ToArray(), 3);

            var materials = aScene.Materials;
            var materialIndex = aMesh.MaterialIndex;

            var meshes = meshData.meshes;
            // The raw Assimp mesh name goes through the name set shared with nodes.
            var name = meshData.names.AddAndMakeUniqueName(aMesh.Name, ".");

            // The material is null when the mesh's index is outside the scene's materials.
            // Otherwise it is imported on first use and served from the cache afterwards.
            // LocalTransform is the identity when the transform was baked into the vertices.
            // Otherwise it carries the node-to-scene matrix and the vertices stay in mesh space.
            var thisMesh = new Mesh(name, faceList, dataSet)
            {
                Material = (materialIndex < 0 || materialIndex >= aScene.MaterialCount) ?
                                null :

                               (!meshData.materials.TryGetValue(materialIndex, out var mat) ?
                                    (meshData.materials[materialIndex] = ImportMaterial(materials[materialIndex])) :
                                    mat),

                SmoothShading = true,
                CustomState = (int)Mesh.CustomStates.UseDefaultShadersForThis,
                LocalTransform = applyTransform ? SharpDX.Matrix.Identity : nodeTransform,
            };

            meshes.Add(thisMesh);
        }

        /// <summary>
        /// Walks the meshes in index order so the meshes list lines up with Assimp's mesh indices.
        /// </summary>
        private void ImportMeshes(Assimp.Scene aScene, ref MeshImportData meshData, bool applyTransforms)
        {
            for (int i = 0; i < aScene.MeshCount; i++)
                ImportMesh(aScene, i, ref meshData, applyTransforms);
        }

        /// <summary>
        /// A leaf with no meshes contributes nothing. A node whose children are all skipped is
        /// still kept, because it has children.
        /// </summary>
        private static bool CanSkipNode(Assimp.Node aNode) => !aNode.HasChildren && !aNode.HasMeshes;

        /// <summary>
        /// Builds one Joint per kept node and recurses into the children. Each child receives this
        /// joint as its parent, so world transforms accumulate top-down. Example: a root node with
        /// translation (1,0,0) and a child with translation (0,2,0) give the child a world
        /// translation of (1,2,0), which becomes its BasePoint. Meshes are attached by index from
        /// meshData, so ImportMeshes must already have run. Out-of-range or null mesh entries are
        /// skipped.
        /// </summary>
        private static Model.Node ImportNode(Assimp.Node aNode, ref MeshImportData meshData, Model.Node parent)
        {
            if (CanSkipNode(aNode))
                return null;

            var elem = new Joint(Joint.JointType.Rotary, 360, -360, 0)
            {
                Name = meshData.names.AddAndMakeUniqueName(aNode.Name, ".")
            };

            var localTransform = Convert(aNode.Transform);
            // Row-vector order: the node's own transform comes first, followed by the parent's
            // local-to-world matrix.
            var worldTransform = parent == null ? localTransform : localTransform * parent.MatLocalToWorld;

            SharpDX.Matrix.Invert(ref worldTransform, out var wLocFromWorld);
            elem.MatWorldToLocal = wLocFromWorld;
            elem.BasePoint = worldTransform.TranslationVector;
            // Backward is the third row of the world matrix, which is the node's local Z axis
            // expressed in world space.
            elem.Axis = worldTransform.Backward;

            if (aNode.HasMeshes)
            {
                var meshes = meshData.meshes;

                foreach (int idx in aNode.MeshIndices)
                {
                    if ((idx >= 0) &&
                        (idx < meshes.Count) &&
                        (meshes[idx] != null))
                        elem.AddChild(meshes[idx]);
                }
            }

            if (aNode.HasChildren)
            {
                foreach (var child in aNode.Children)
                {
                    var childElem = ImportNode(child, ref meshData, elem);

                    if (childElem != null)
                        elem.AddChild(childElem);
                }
            }

            return elem;
        }

        /// <summary>
        /// Any AssimpException from reading or processing the file is added to the log and then
        /// rethrown to the caller. When the scene has no meshes at all, the method returns null.
        /// With meshesOnly, a scene whose meshes are all empty still returns an empty file node.
        /// </summary>
        private Model.Node ImportFromFile(bool meshesOnly)
        {
            Model.Node sceneNode = null;

            try
            {
                using (var aContext = new AssimpContext())
                {
                    var aScene = aContext.ImportFile(_fileName, _flags);

                    var meshData = new MeshImportData(aScene.MaterialCount, aScene.MeshCount);

                    if (aScene.HasMeshes)
                    {
                        // meshesOnly is passed as the applyTransforms argument. A flat result has
                        // no nodes to carry transforms, so the transforms are baked into the
                        // vertices instead.
                        ImportMeshes(aScene, ref meshData, meshesOnly);

                        if (meshesOnly)
                        {
                            sceneNode = new Model.Node { Name = Path.GetFileName(_fileName) };

                            foreach (var mesh in meshData.meshes)
                            {
                                if (mesh != null)
                                    sceneNode.AddChild(mesh);
                            }
                        }
                        else
                        {
                            var rootNode = ImportNode(aScene.RootNode, ref meshData, null);

                            if (rootNode != null)
                            {
                                sceneNode = new Model.Node { Name = Path.GetFileName(_fileName) };
                                sceneNode.AddChild(rootNode);
                            }
                        }
                    }

                    // The scene's data is dropped and a full garbage collection is forced after
                    // the context is disposed. Converted meshes keep only their own SharpDX
                    // arrays.
                    aScene.Clear();
                    aScene = null;
                }

                GC.Collect();
            }
            catch (AssimpException aex)
            {
                _problemLog.Add(aex.Message);
                throw;
            }

            return sceneNode;
        }

        /// <summary>
        /// Byte sizes and offsets of the unmanaged structures, used as strides when stepping
        /// through native arrays of aiFace structs and pointers. The offset lets the face counter
        /// read only the NumIndices field instead of marshalling whole faces.
        /// </summary>
        private static int sizeOfAiFace = Marshal.SizeOf<AiFace>();

        private static int offsetOfAiFaceNumIndices = Marshal.OffsetOf<AiFace>("NumIndices").ToInt32();

        private static int sizeOfIntPtr = IntPtr.Size;

        /// <summary>
        /// Managed copy of a native vector of three floats, 12 bytes long. FromNative reads element
        /// i at byte offset i * 12, so index 2 is read at offset 24.
        /// </summary>
        private struct AiVector3
        {
            public static readonly int sizeOfMe = Marshal.SizeOf<AiVector3>();

            public float x, y, z;

            public SharpDX.Vector3 ToSharpDX() => new SharpDX.Vector3(x, y, z);

            public static AiVector3 FromNative(IntPtr nativeArray, int index) =>
                Marshal.PtrToStructure<AiVector3>(nativeArray + (index * sizeOfMe));
        };

        /// <summary>
        /// Two-float counterpart with an 8-byte stride. It fits only native arrays whose elements
        /// really are two floats.
        /// </summary>
        private struct AiVector2
        {
            public static readonly int sizeOfMe = Marshal.SizeOf<AiVector2>();

            public float x, y;

            public SharpDX.Vector2 ToSharpDX() => new SharpDX.Vector2(x, y);

            public static AiVector2 FromNative(IntPtr nativeArray, int index) =>
                Marshal.PtrToStructure<AiVector2>(nativeArray + (index * sizeOfMe));
        };

        private static SharpDX.Vector3[] ConvertArray3DNative(IntPtr nativeArray, int numElements)
        {
            var outp = new SharpDX.Vector3[numElements];

            for (int i = 0; i < numElements; i++)
            {
                var cur = AiVector3.FromNative(nativeArray, i);

                outp[i] = cur.ToSharpDX();
            }

            return outp;
        }

        /// <summary>
        /// Native texture coordinate arrays are three-float vectors, so they are read with
        /// AiVector3's 12-byte stride and then cut down to X and Y.
        /// </summary>
        private static SharpDX.Vector2[] ConvertArray3Dto2DNative(IntPtr nativeArray, int numElements)
        {
            var outp = new SharpDX.Vector2[numElements];

            for (int i = 0; i < numElements; i++)
            {
                var cur = AiVector3.FromNative(nativeArray, i);

                outp[i] = (SharpDX.Vector2)cur.ToSharpDX();
            }

            return outp;
        }

        private static SharpDX.Vector2[] ConvertArray2DNative(IntPtr nativeArray, int numElements)
        {
            var outp = new SharpDX.Vector2[numElements];

            for (int i = 0; i < numElements; i++)
            {
                var cur = AiVector2.FromNative(nativeArray, i);

                outp[i] = cur.ToSharpDX();
            }

            return outp;
        }

        /// <summary>
        /// Same counting rule as CalcTotalFaceIndices. For face i it reads only the NumIndices
        /// integer at i * sizeOfAiFace plus the field's offset.
        /// </summary>
        private static int CalcTotalFaceIndicesNative(IntPtr nativeArray, int numElements)
        {
            int numTotalIndices = 0;
            var ptrIndices = nativeArray + offsetOfAiFaceNumIndices;

            for (int i = 0; i < numElements; i++)
            {
                var curPtr = ptrIndices + (i * sizeOfAiFace);
                int curCount = Marshal.PtrToStructure<int>(curPtr);

                numTotalIndices += (curCount > 3 ? (curCount - 2) * 3 : curCount);
            }

            return numTotalIndices;
        }

        /// <summary>
        /// Depth-first search over the native node tree. Mesh indices are read as 4-byte integers
        /// and children as pointers. On a match, a copy of the node struct is written to meshNode
        /// and true goes back up the recursion. meshNode is left untouched when nothing matches.
        /// </summary>
        private static bool FindNodeForMeshNative(IntPtr ptrNode, int meshIndex, ref AiNode meshNode)
        {
            if (ptrNode == IntPtr.Zero)
                return false;

            var node = Marshal.PtrToStructure<AiNode>(ptrNode);
            int numIndices = (int)node.NumMeshes;

            if (numIndices > 0)
            {
                for (int i = 0; i < numIndices; i++)
                {
                    if (Marshal.ReadInt32(node.Meshes, i * 4) == meshIndex)
                    {
                        meshNode = node;
                        return true;
                    }
                }
            }

            int numChildren = (int)node.NumChildren;

            if (numChildren > 0)
            {
                for (int i = 0; i < numChildren; i++)
                {
                    if (FindNodeForMeshNative(Marshal.ReadIntPtr(node.Children + (i * sizeOfIntPtr)), meshIndex, ref meshNode))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Native version of CalcLocalTransform. It follows the Parent pointers up to the root,
        /// multiplying each node's transformation into the result.
        /// </summary>
        private static void CalcLocalTransformNative(ref AiNode aiNode, ref SharpDX.Matrix localTransform)
        {
            localTransform *= Convert(ref aiNode.Transformation);

            if (aiNode.Parent != IntPtr.Zero)
            {
                var parent = Marshal.PtrToStructure<AiNode>(aiNode.Parent);
                CalcLocalTransformNative(ref parent, ref localTransform);
            }
        }

        /// <summary>
        /// A string property is laid out as a 32-bit length followed by the bytes and a terminating
        /// zero. length + 1 bytes are copied, but only length bytes are decoded. Example: a length
        /// of 8 copies 9 bytes and decodes 8. This overload always returns true. A property of
        /// another type, or one with no data, yields null, so the caller's conditional then picks
        /// null instead of moving on to another key.
        /// </summary>
        private static bool GetFromPropNative(ref AiMaterialProperty prop, ref string value)
        {
            if ((prop.Type == PropertyType.String) &&
                (prop.Data != IntPtr.Zero))
            {
                if (prop.DataLength == 0)
                {
                    value = string.Empty;
                }
                else
                {
                    int length = Marshal.ReadInt32(prop.Data);
                    var bytes = new byte[length + sizeof(byte)];
                    Marshal.Copy(prop.Data + sizeof(uint), bytes, 0, length + sizeof(byte));
                    value = Encoding.UTF8.GetString(bytes, 0, length);
                }
            }
            else
            {
                value = null;
            }

            return true;
        }

        /// <summary>
        /// Returns false, leaving color as it was, unless the property is a float array of at least
        /// three floats. The caller then uses its default color. Only the first three floats are
        /// read, so an RGBA value loses its alpha.
        /// </summary>
        private static bool GetFromPropNative(ref AiMaterialProperty prop, ref SharpDX.Color3 color)
        {
            if ((prop.Type != PropertyType.Float) ||
                (prop.Data == IntPtr.Zero) ||
                (prop.DataLength < 12)) // must be at least 3 x sizeof(float) = 12
                return false;

            color.Red = Marshal.PtrToStructure<float>(prop.Data);
            color.Green = Marshal.PtrToStructure<float>(prop.Data + sizeof(float));
            color.Blue = Marshal.PtrToStructure<float>(prop.Data + (sizeof(float) * 2));
            return true;
        }

        /// <summary>
        /// Properties tagged Float or Integer are both accepted, and the first four bytes are read
        /// as a float in either case.
        /// </summary>
        private static bool GetFromPropNative(ref AiMaterialProperty prop, ref float value)
        {
            if (((prop.Type != PropertyType.Float) &&
                 (prop.Type != PropertyType.Integer)) ||
                (prop.Data == IntPtr.Zero) ||
                (prop.DataLength < sizeof(float)))
                return false;

            value = Marshal.PtrToStructure<float>(prop.Data);
            return true;
        }

        /// <summary>
        /// Builds a key in the same "key,semantic,index" form as the dictionary in
        /// ImportMaterialNative. For example, the diffuse texture in slot 0 gives "$tex.file,1,0".
        /// </summary>
        private static string GetTexPropName(TextureType type, int slot = 0, string propName = "file") => $"$tex.{propName},{(int)type},{slot}";

        /// <summary>
        /// Reads the material pointer at the given index and collects all of its properties into a
        /// dictionary keyed by "key,semantic,index". A later property with the same key replaces an
        /// earlier one. Each value then comes from a lookup, with a fixed default when the key is
        /// missing or its data does not fit. The defaults are white diffuse, ambient at 0.2, black
        /// specular and emissive, and alpha and power of 1.
        /// </summary>
        private ObjectMaterial ImportMaterialNative(IntPtr nativeArray, int materialIndex)
        {
            var aiMat = Marshal.PtrToStructure<AiMaterial>(Marshal.ReadIntPtr(nativeArray + (materialIndex * sizeOfIntPtr)));
            int numProps = (int)aiMat.NumProperties;
            var dicProps = new Dictionary<string, AiMaterialProperty>(numProps);

            if (aiMat.Properties != IntPtr.Zero)
            {
                for (int i = 0; i < numProps; i++)
                {
                    var nextPropPtr = Marshal.ReadIntPtr(aiMat.Properties + (i * sizeOfIntPtr));
                    var prop = Marshal.PtrToStructure<AiMaterialProperty>(nextPropPtr);

                    string name = prop.Key.ToString();
                    string key = $"{name},{(int)prop.Semantic},{prop.Index}";
                    dicProps[key] = prop;
                }
            }

            // Scratch values shared by all lookups. A failed color or float read leaves the
            // previous value there, but the conditional then uses the default rather than the
            // scratch value.
            var colorValue = new SharpDX.Color3();
            float floatValue = 0;
            string stringValue = null;

            var oMat = new ObjectMaterial(Path.GetDirectoryName(_fileName))
            {
                Name = dicProps.TryGetValue("?mat.name,0,0", out var outProp) && GetFromPropNative(ref outProp, ref stringValue) ? stringValue : null
            };

            var mat = new Render.Material();

            mat.Diffuse = dicProps.TryGetValue("$clr.diffuse,0,0", out outProp) && GetFromPropNative(ref outProp, ref colorValue) ? colorValue : new SharpDX.Color3(1f, 1f, 1f);
            mat.Ambient = dicProps.TryGetValue("$clr.ambient,0,0", out outProp) && GetFromPropNative(ref outProp, ref colorValue) ? colorValue : new SharpDX.Color3(0.2f, 0.2f, 0.2f);
            mat.Specular = dicProps.TryGetValue("$clr.specular,0,0", out outProp) && GetFromPropNative(ref outProp, ref colorValue) ? colorValue : new SharpDX.Color3(0f, 0f, 0f);
            mat.Emissive = dicProps.TryGetValue("$clr.emissive,0,0", out outProp) && GetFromPropNative(ref outProp, ref colorValue) ? colorValue : new SharpDX.Color3(0f, 0f, 0f);
            mat.Alpha = dicProps.TryGetValue("$mat.opacity,0,0", out outProp) && GetFromPropNative(ref outProp, ref floatValue) ? floatValue : 1f;
            mat.Power = dicProps.TryGetValue("$mat.shininess,0,0", out outProp) && GetFromPropNative(ref outProp, ref floatValue) ? floatValue : 1f;

            oMat.Material = new BoxedMaterial(mat);

            oMat.DiffuseTexture = dicProps.TryGetValue(GetTexPropName(TextureType.Diffuse), out outProp) && GetFromPropNative(ref outProp, ref stringValue) ? stringValue : null;
            oMat.AmbientTexture = dicProps.TryGetValue(GetTexPropName(TextureType.Ambient), out outProp) && GetFromPropNative(ref outProp, ref stringValue) ? stringValue : null;
            oMat.EmissiveTexture = dicProps.TryGetValue(GetTexPropName(TextureType.Emissive), out outProp) && GetFromPropNative(ref outProp, ref stringValue) ? stringValue : null;
            oMat.SpecularTextureMap = dicProps.TryGetValue(GetTexPropName(TextureType.Specular), out outProp) && GetFromPropNative(ref outProp, ref stringValue) ? stringValue : null;
            oMat.AlphaTextureMap = dicProps.TryGetValue(GetTexPropName(TextureType.Opacity), out outProp) && GetFromPropNative(ref outProp, ref stringValue) ? stringValue : null;

            // The height map is tried only when no normals key exists. An existing normals key
            // with non-string data yields null, because the string overload still returns true.
            oMat.BumpTextureMap =
                dicProps.TryGetValue(GetTexPropName(TextureType.Normals), out outProp) && GetFromPropNative(ref outProp, ref stringValue) ? stringValue :
                dicProps.TryGetValue(GetTexPropName(TextureType.Height), out outProp) && GetFromPropNative(ref outProp, ref stringValue) ? stringValue : null;

            oMat.DisplacemenTextureMap = dicProps.TryGetValue(GetTexPropName(TextureType.Displacement), out outProp) && GetFromPropNative(ref outProp, ref stringValue) ? stringValue : null;

            if (_dataFiles != null)
                _dataFiles.AddDataNames(oMat.GetDataFiles(), _problemLog);

            return oMat;
        }

        /// <summary>
        /// Native counterpart of ImportMesh, with the same slot rules. An out-of-range index
        /// appends nothing, and a mesh without vertices or faces appends a null placeholder.
        /// Tangents are used only when both the tangent and the bitangent pointers are set.
        /// </summary>
        private void ImportMeshNative(ref AiScene aiScene, int meshIndex, ref MeshImportData meshData, bool applyTransform)
        {
            if ((meshIndex < 0) ||
                (meshIndex >= aiScene.NumMeshes))
                return;

            var aiMesh = Marshal.PtrToStructure<AiMesh>(Marshal.ReadIntPtr(aiScene.Meshes + (meshIndex * sizeOfIntPtr)));
            int numVertices = (int)aiMesh.NumVertices;
            int numFaces = (int)aiMesh.NumFaces;

            if ((aiMesh.Vertices == IntPtr.Zero) ||
                (numVertices == 0) ||
                (aiMesh.Faces == IntPtr.Zero) ||
                (numFaces == 0))
            {
                meshData.meshes.Add(null);
                return;
            }

            FaceList.Format fmt = FaceList.Format.Vertex | FaceList.Format.AllIndicesAreSame;

            if (aiMesh.Normals != IntPtr.Zero)
                fmt |= FaceList.Format.Normal;

            if ((aiMesh.NumUVComponents.Length > 0) &&
                (aiMesh.NumUVComponents[0] == 2) &&
                (aiMesh.TextureCoords.Length > 0) &&
                (aiMesh.TextureCoords[0] != IntPtr.Zero))
                fmt |= FaceList.Format.TexCoord;

            if ((aiMesh.Tangents != IntPtr.Zero) &&
                (aiMesh.BiTangents != IntPtr.Zero))
                fmt |= FaceList.Format.Tangent | FaceList.Format.BiTangent;

            var dataSet = new DataSet(ConvertArray3DNative(aiMesh.Vertices, numVertices),
                                        fmt.HasFlag(FaceList.Format.Normal) ? ConvertArray3DNative(aiMesh.Normals, numVertices) : null,
                                        fmt.HasFlag(FaceList.Format.TexCoord) ? ConvertArray3Dto2DNative(aiMesh.TextureCoords[0], numVertices) : null,
                                        fmt.HasFlag(FaceList.Format.Tangent) ? ConvertArray3DNative(aiMesh.Tangents, numVertices) : null,
                                        fmt.HasFlag(FaceList.Format.BiTangent) ? ConvertArray3DNative(aiMesh.BiTangents, numVertices) : null);

            // The array is sized by the fan-triangulation count and filled through the running
            // position next. Face indices are read as 4-byte integers from each face's Indices
            // pointer.
            var indices = new int[CalcTotalFaceIndicesNative(aiMesh.Faces, numFaces)];
            int next = 0;

            for (int i = 0; i < numFaces; i++)
            {
                var aiFace = Marshal.PtrToStructure<AiFace>(aiMesh.Faces + (i * sizeOfAiFace));
                int faceCount = (int)aiFace.NumIndices;

                if (faceCount >= 3)
                {
                    for (int j = 2; j < faceCount; j++)
                    {
                        indices[next++] = Marshal.ReadInt32(aiFace.Indices);
                        indices[next++] = Marshal.ReadInt32(aiFace.Indices, (j - 1) * 4);
                        indices[next++] = Marshal.ReadInt32(aiFace.Indices, j * 4);
                    }
                }
            }

            var aiNode = new AiNode();
            // aiNode receives a struct copy of the first node that references this mesh. When no
            // node references it, the identity transform is kept.
            bool foundAiNode = FindNodeForMeshNative(aiScene.RootNode, meshIndex, ref aiNode);
            var nodeTransform = SharpDX.Matrix.Identity;

            if (foundAiNode)
            {
                CalcLocalTransformNative(ref aiNode, ref nodeTransform);

                if (applyTransform)
                {
                    for (int i = 0; i < dataSet.VertexPoints.Length; i++)
                        SharpDX.Vector3.TransformCoordinate(ref dataSet.VertexPoints[i], ref nodeTransform, out dataSet.VertexPoints[i]);

                    if (dataSet.HasNormals)
                    {
                        for (int i = 0; i < dataSet.Normals.Length; i++)
                        {
                            SharpDX.Vector3.TransformNormal(ref dataSet.Normals[i], ref nodeTransform, out dataSet.Normals[i]);
                            dataSet.Normals[i].Normalize();
                        }
                    }

                    if (dataSet.HasTangents)
                    {
                        for (int i = 0; i < dataSet.Tangents.Length; i++)
                        {
                            SharpDX.Vector3.TransformNormal(ref dataSet.Tangents[i], ref nodeTransform, out dataSet.Tangents[i]);
                            dataSet.Tangents[i].Normalize();
                        }
                    }

                    if (dataSet.HasBiTangents)
                    {
                        for (int i = 0; i < dataSet.BiTangents.Length; i++)
                        {
                            SharpDX.Vector3.TransformNormal(ref dataSet.BiTangents[i], ref nodeTransform, out dataSet.BiTangents[i]);
                            dataSet.BiTangents[i].Normalize();
                        }
                    }
                }
            }

            var faceList = new FaceList(fmt, indices.ToArray(), 3);

            var materials = aiScene.Materials;
            int numMaterials = (int)aiScene.NumMaterials;
            int materialIndex = (int)aiMesh.MaterialIndex;
            var meshes = meshData.meshes;
            var name = meshData.names.AddAndMakeUniqueName(aiMesh.Name.GetString(), ".");

            var thisMesh = new Mesh(name, faceList, dataSet)
            {
                Material = (materials == IntPtr.Zero || materialIndex < 0 || materialIndex >= numMaterials) ?
                                null :

                           (!meshData.materials.TryGetValue(materialIndex, out var mat) ?
                                (meshData.materials[materialIndex] = ImportMaterialNative(materials, materialIndex)) :
                                mat),

                SmoothShading = true,
                CustomState = (int)Mesh.CustomStates.UseDefaultShadersForThis,
                LocalTransform = applyTransform ? SharpDX.Matrix.Identity : nodeTransform
            };

            meshes.Add(thisMesh);
        }

        /// <summary>
        /// A null mesh array or a zero count leaves the meshes list empty. ImportFromSceneNative
        /// then returns null.
        /// </summary>
        private void ImportMeshesFromSceneNative(ref AiScene aiScene, ref MeshImportData meshData, bool applyTransforms)
        {
            int numMeshes = (int)aiScene.NumMeshes;

            if ((aiScene.Meshes != IntPtr.Zero) &&
                (numMeshes > 0))
            {
                for (int i = 0; i < numMeshes; i++)
                    ImportMeshNative(ref aiScene, i, ref meshData, applyTransforms);
            }
        }

        /// <summary>
        /// A zero count and a null pointer both count as empty, so a node is skipped only when it
        /// has neither usable children nor usable mesh references.
        /// </summary>
        private static bool CanSkipNodeNative(ref AiNode aiNode) => (aiNode.NumChildren == 0 || aiNode.Children == IntPtr.Zero) &&
                                                                    (aiNode.NumMeshes == 0 || aiNode.Meshes == IntPtr.Zero);

        /// <summary>
        /// Native counterpart of ImportNode. It builds the same Joint fields from the node struct,
        /// reads mesh indices as 4-byte integers and child pointers with pointer-sized strides, and
        /// returns null for a null pointer or a skippable node.
        /// </summary>
        private static Model.Node ImportNodeNative(IntPtr ptrNode, ref MeshImportData meshData, Model.Node parent)
        {
            if (ptrNode == IntPtr.Zero)
                return null;

            var node = Marshal.PtrToStructure<AiNode>(ptrNode);

            if (CanSkipNodeNative(ref node))
                return null;

            var elem = new Joint(Joint.JointType.Rotary, 360, -360, 0)
            {
                Name = meshData.names.AddAndMakeUniqueName(node.Name.ToString(), ".")
            };

            var localTransform = Convert(ref node.Transformation);
            var worldTransform = parent == null ? localTransform : localTransform * parent.MatLocalToWorld;

            SharpDX.Matrix.Invert(ref worldTransform, out var wLocFromWorld);
            elem.MatWorldToLocal = wLocFromWorld;
            elem.BasePoint = worldTransform.TranslationVector;
            elem.Axis = worldTransform.Backward;

            int numMeshes = (int)node.NumMeshes;

            if (numMeshes > 0)
            {
                var meshes = meshData.meshes;

                for (int i = 0; i < numMeshes; i++)
                {
                    int nextIdx = Marshal.ReadInt32(node.Meshes, i * sizeof(int));

                    if ((nextIdx >= 0) &&
                        (nextIdx < meshes.Count) &&
                        (meshes[nextIdx] != null))
                        elem.AddChild(meshes[nextIdx]);
                }
            }

            int numChildren = (int)node.NumChildren;

            if (numChildren > 0)
            {
                for (int i = 0; i < numChildren; i++)
                {
                    var childElem = ImportNodeNative(Marshal.ReadIntPtr(node.Children + (i * sizeOfIntPtr)), ref meshData, elem);

                    if (childElem != null)
                        elem.AddChild(childElem);
                }
            }

            return elem;
        }

        /// <summary>
        /// Unlike the managed path, this returns null unless at least one mesh was converted,
        /// whether or not meshesOnly is set.
        /// </summary>
        private Model.Node ImportFromSceneNative(ref AiScene aiScene, string name, bool meshesOnly)
        {
            Model.Node sceneNode = null;

            var meshData = new MeshImportData((int)aiScene.NumMaterials, (int)aiScene.NumMeshes);

            ImportMeshesFromSceneNative(ref aiScene, ref meshData, meshesOnly);

            if (meshData.meshes.Any(m => m != null))
            {
                if (meshesOnly)
                {
                    sceneNode = new Model.Node { Name = Path.GetFileName(name) };

                    foreach (var mesh in meshData.meshes)
                    {
                        if (mesh != null)
                            sceneNode.AddChild(mesh);
                    }
                }
                else
                {
                    var rootNode = ImportNodeNative(aiScene.RootNode, ref meshData, null);

                    if (rootNode != null)
                    {
                        sceneNode = new Model.Node { Name = Path.GetFileName(name) };
                        sceneNode.AddChild(rootNode);
                    }
                }
            }

            return sceneNode;
        }

        /// <summary>
        /// Never throws for import problems. A null scene pointer or any exception adds Assimp's
        /// last error string to the log and returns null. The finally block releases the native
        /// scene, so all reads of its memory, including every pointer inside the copied AiScene,
        /// must finish inside ImportFromSceneNative before this method returns.
        /// </summary>
        private Model.Node ImportFromFileNative(bool meshesOnly)
        {
            var pImport = IntPtr.Zero;

            try
            {
                pImport = AssimpLibrary.Instance.ImportFile(_fileName, _flags, IntPtr.Zero);

                if (pImport != IntPtr.Zero)
                {
                    var aiScene = Marshal.PtrToStructure<AiScene>(pImport);

                    return ImportFromSceneNative(ref aiScene, Path.GetFileName(_fileName), meshesOnly);
                }
                else
                {
                    string errString = AssimpLibrary.Instance.GetErrorString();

                    _problemLog.Add(errString);
                    return null;
                }
            }
            catch (Exception)
            {
                string errString = AssimpLibrary.Instance.GetErrorString();

                _problemLog.Add(errString);
                return null;
            }
            finally
            {
                if (pImport != IntPtr.Zero)
                    AssimpLibrary.Instance.ReleaseImport(pImport);
            }
        }
    }
}
