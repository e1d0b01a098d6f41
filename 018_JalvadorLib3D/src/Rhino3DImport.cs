/*
 * Reads a .3dm file through the Rhino File3dm API and turns each mesh, brep or extrusion object
 * into a triangle Mesh, gathering the results under one Model.Node named after the file. Each call
 * builds its own LoadContext, whose LoadFromFile walks the file's objects. ConvertObject
 * dispatches by geometry type, and each object's material index is converted to an ObjectMaterial.
 * MeshInInfo first measures a Rhino mesh so that arrays can be sized, then Apply copies vertices,
 * normals, UVs and triangle indices at given offsets. Meshes that Rhino could not provide set a
 * context flag that adds a warning to the problem log, and an empty result logs a different
 * message.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using SharpDX;
using Jalvador.BaseLib;
using CoreColor3 = SharpDX.Color3;
using CoreColor4 = SharpDX.Color4;
using CoreRectangle = SharpDX.Rectangle;

namespace Jalvador.Lib3D
{
    /// <summary>
    /// Implements a class that provides interface to .3dm.
    /// </summary>
    internal class Rhino3DImport
    {
        /// <summary>
        /// Matched against Path.GetExtension ignoring case, so "part.3DM" counts as supported.
        /// </summary>
        private static string[] _supportedFormats = new string[] { ".3dm" };

        /// <summary>
        /// Gets a array of supported formats.
        /// </summary>
        public static string[] SupportedFormats => _supportedFormats;

        /// <summary>
        /// Checks whether the specified file is in a supported format.
        /// </summary>
        /// <param name="fileName">The path to the file to test.</param>
        /// <returns>True if the file should be supported, False if the file is not supported.</returns>
        public static bool IsSupportedFormat(string fileName) => Array.Exists(_supportedFormats, ext => StringComparer.OrdinalIgnoreCase.Equals(Path.GetExtension(fileName), ext));

        /// <summary>
        /// Loads the specified import file.
        /// </summary>
        /// <param name="fileName">The path of the file to load.</param>
        /// <returns>An Object root containing any objects/models loaded from the import file.</returns>
        public static Model.Node LoadFromFile(string fileName, List<String> problemLog)
        {
            // LoadContext is a local struct, so the missing-mesh flag and file name belong to this
            // call alone.
            LoadContext loadContext = new LoadContext(fileName, problemLog);
            return loadContext.LoadFromFile();
        }

        /// <summary>
        /// Context for holding loader state variables such as the input and output locations.
        /// Keeping these in a separate struct ensures state is local to the loadFromFile function
        /// allowing for reentrant loading.
        /// </summary>
        private struct LoadContext
        {
            private string _fileName;
            private List<string> _problemLog;
            /// <summary>
            /// Set by ConvertBrep or ConvertExtrusion when Rhino returns no mesh for a face or an
            /// extrusion, and read once at the end of LoadFromFile.
            /// </summary>
            private bool _hasMissingMeshes;

            public LoadContext(string fileName, List<string> problemLog)
            {
                _fileName = fileName;
                _problemLog = problemLog;
                _hasMissingMeshes = false;
            }

            /// <summary>
            /// Loads the specified import file.
            /// </summary>
            /// <returns>An Object root containing any objects/models loaded from the import file.</returns>
            public Model.Node LoadFromFile()
            {
                // A null result is tolerated below and leads to the "no objects" log entry.
                File3dm rhinoFile = File3dm.Read(_fileName);

                // The capacity is the smaller of the object and material counts, or 0 when the
                // file could not be read.
                Dictionary<string, ObjectMaterial> materialDict = new Dictionary<string, ObjectMaterial>(rhinoFile != null ? Math.Min(rhinoFile.Objects.Count, rhinoFile.AllMaterials.Count) : 0);
                // Shared across all objects, so each converted mesh name is passed through
                // AddAndMakeUniqueName against names already taken.
                HashSet<string> namesInUse = new HashSet<string>();
                Model.Node objectsFileRoot = null;

                if (rhinoFile != null && rhinoFile.Objects.Count > 0)
                {
                    foreach (File3dmObject rObj in rhinoFile.Objects)
                    {
                        // Convert the object/geometry
                        Mesh objMesh = ConvertObject(rObj, namesInUse);

                        if (objMesh != null)
                        {
                            // Obtain the corresponding material or create a new one

                            int materialIndex = rObj.Attributes.MaterialIndex;

                            // The key is built from the index, so material index 2 gives "mat2".
                            string materialName = $"mat{materialIndex}";

                            // On a cache miss, the Rhino material at that index is converted. If
                            // none exists, material stays null and the mesh gets no material.
                            if (!materialDict.TryGetValue(materialName, out ObjectMaterial material))
                            {
                                Material rMaterial = rhinoFile.AllMaterials.FindIndex(materialIndex);
                                if (rMaterial != null)
                                {
                                    material = ConvertMaterial(rMaterial);
                                }
                            }
                            objMesh.Material = material;

                            // The root is created lazily, so a file with no convertible object
                            // returns null.
                            if (objectsFileRoot == null)
                            {
                                objectsFileRoot = new Model.Node { Name = Path.GetFileName(_fileName) };
                            }
                            objectsFileRoot.AddChild(objMesh);
                        }
                    }
                }

                // A null root and a childless root both produce the "no objects" entry. The
                // partial-failure warning is logged only when something was loaded.
                if (objectsFileRoot == null || !objectsFileRoot.HasChildren)
                {
                    _problemLog.Add(String.Format(Properties.Localizable.StrNoObjectsWereLoaded, _fileName));
                }
                else if (_hasMissingMeshes)
                {
                    _problemLog.Add(String.Format(Properties.Localizable.StrFailedToLoadSomeOfTheObjects, _fileName));
                }
                return objectsFileRoot;
            }

            /// <summary>
            /// The color is packed with ToArgb, and ToColor3 drops the alpha component.
            /// </summary>
            private static CoreColor3 ConvertColor(System.Drawing.Color color) => new ColorBGRA(color.ToArgb()).ToColor3();

            /// <summary>
            /// Tries the stored path first, then the same file name beside the .3dm file. For
            /// example, "C:\tex\wood.png" with a model at "D:\m\a.3dm" falls back to
            /// "D:\m\wood.png". It returns null for a null texture or when neither file exists.
            /// </summary>
            private string ConvertTexture(Rhino.DocObjects.Texture texture)
            {
                if (texture != null)
                {
                    // First check the original name
                    string textureFileName = texture.FileName;
                    if (File.Exists(textureFileName))
                    {
                        return textureFileName;
                    }

                    // Then try to locate it near the file
                    string alternateFileName = Path.Combine(Path.GetDirectoryName(_fileName), Path.GetFileName(textureFileName));
                    if (File.Exists(alternateFileName))
                    {
                        return alternateFileName;
                    }
                }
                return null;
            }

            private ObjectMaterial ConvertMaterial(Material material)
            {
                // Imported materials carry no FilePath.
                ObjectMaterial tMaterial = new ObjectMaterial(null);

                // Alpha inverts transparency, so 0.25 becomes 0.75. Power takes Shine when it is
                // positive and -1 otherwise.
                tMaterial.Material = new Render.BoxedMaterial(new Render.Material
                {
                    Diffuse = ConvertColor(material.DiffuseColor),
                    Ambient = ConvertColor(material.AmbientColor),
                    Specular = ConvertColor(material.SpecularColor),
                    Emissive = ConvertColor(material.EmissionColor),
                    Alpha = (float)(1 - material.Transparency),
                    Power = ((material.Shine > 0) ? (float)material.Shine : -1f)
                });

                // The environment texture is stored in the ambient slot. Only these three texture
                // slots are filled.
                tMaterial.AmbientTexture = ConvertTexture(material.GetEnvironmentTexture());
                tMaterial.DiffuseTexture = ConvertTexture(material.GetBitmapTexture());
                tMaterial.BumpTextureMap = ConvertTexture(material.GetBumpTexture());

                return tMaterial;
            }

            private Mesh ConvertObject(File3dmObject obj, HashSet<string> names)
            {
                // Objects without GeometryBase geometry are skipped without setting the
                // missing-mesh flag.
                if (!(obj.Geometry is GeometryBase geoBase))
                {
                    return null;
                }

                if (geoBase is Rhino.Geometry.Mesh)
                {
                    return ConvertMesh(((Rhino.Geometry.Mesh)geoBase), names.AddAndMakeUniqueName(obj.Name, "."));
                }
                if (geoBase is Brep)
                {
                    return ConvertBrep(((Brep)geoBase), names.AddAndMakeUniqueName(obj.Name, "."));
                }
                if (geoBase is Extrusion)
                {
                    return ConvertExtrusion((Extrusion)geoBase, names.AddAndMakeUniqueName(obj.Name, "."));
                }
                // Any other geometry type, such as curves or points, is skipped silently and not
                // counted as missing.
                return null;
            }

            /// <summary>
            /// Uses the mesh Rhino returns for MeshType.Default; without one, the object is flagged
            /// as missing.
            /// </summary>
            private Mesh ConvertExtrusion(Extrusion rExtr, string name)
            {
                Rhino.Geometry.Mesh rMesh = rExtr.GetMesh(MeshType.Default);
                if (rMesh != null)
                {
                    return ConvertMesh(rMesh, name);
                }

                _hasMissingMeshes = true;
                return null;
            }

            /// <summary>
            /// Merges the meshes of all faces into one Mesh with a single vertex set and index
            /// list.
            /// </summary>
            private Mesh ConvertBrep(Brep rBrep, string name)
            {
                int meshCount = 0;
                // Sized by face count, but only the first meshCount entries are filled, because
                // faces without a mesh are left out.
                MeshInInfo[] meshInfos = new MeshInInfo[rBrep.Faces.Count];
                foreach (var face in rBrep.Faces)
                {
                    Rhino.Geometry.Mesh faceMesh = face.GetMesh(MeshType.Default);
                    if (faceMesh != null)
                    {
                        meshInfos[meshCount++] = new MeshInInfo(faceMesh);
                    }
                    else
                    {
                        _hasMissingMeshes = true;
                    }
                }

                int totVertexCount = 0, totIndexCount = 0;
                // Normals or UVs are kept only if every face mesh has them. One face lacking
                // normals drops normals for the whole merged mesh.
                bool totHasNormals = true, totHasTexCoords = true;

                for (int i = 0; i < meshCount; ++i)
                {
                    MeshInInfo mii = meshInfos[i];
                    totVertexCount += mii._vertexCount;
                    totIndexCount += mii._indexCount;
                    totHasNormals &= mii._hasNormals;
                    totHasTexCoords &= mii._hasTexCoords;
                }

                // When no face yielded geometry, this returns null without touching the
                // missing-mesh flag.
                if (totVertexCount > 0 && totIndexCount > 0)
                {
                    // One indices array, built as triangles of 3, is passed for every data stream
                    // that is enabled.
                    FaceList.Format format = FaceList.Format.Vertex | FaceList.Format.AllIndicesAreSame;
                    if (totHasNormals)
                    {
                        format |= FaceList.Format.Normal;
                    }
                    if (totHasTexCoords)
                    {
                        format |= FaceList.Format.TexCoord;
                    }

                    Vector3[] vertices = new Vector3[totVertexCount];
                    Vector3[] normals = totHasNormals ? new Vector3[totVertexCount] : null;
                    Vector2[] texCoords = totHasTexCoords ? new Vector2[totVertexCount] : null;
                    int[] indices = new int[totIndexCount];

                    DataSet dataSet = new DataSet(vertices, normals, texCoords);
                    FaceList faceList = new FaceList(format, indices, 3);

                    // Each face mesh is appended after the previous one. With face meshes of 4 and
                    // 6 vertices and 6 and 12 indices, the second starts at vertex 4 and index 6,
                    // and its indices are shifted by 4.
                    int vertexOffset = 0, indexOffset = 0;
                    for (int i = 0; i < meshCount; ++i)
                    {
                        MeshInInfo mii = meshInfos[i];
                        mii.Apply(dataSet, vertexOffset, indices, indexOffset);
                        vertexOffset += mii._vertexCount;
                        indexOffset += mii._indexCount;
                    }

                    // Every mesh built here starts with TransparentBit set in CustomState.
                    return new Mesh(name, faceList, dataSet)
                    {
                        CustomState = (long)EntityFlags.Reserved.TransparentBit
                    };
                }
                return null;
            }

            /// <summary>
            /// Same layout as the merged brep case but for one mesh. No empty check is made, so a
            /// mesh with zero vertices still yields a Mesh.
            /// </summary>
            private Mesh ConvertMesh(Rhino.Geometry.Mesh rMesh, string name)
            {
                MeshInInfo meshInfo = new MeshInInfo(rMesh);

                FaceList.Format format = FaceList.Format.Vertex | FaceList.Format.AllIndicesAreSame;
                if (meshInfo._hasNormals)
                {
                    format |= FaceList.Format.Normal;
                }
                if (meshInfo._hasTexCoords)
                {
                    format |= FaceList.Format.TexCoord;
                }

                Vector3[] vertices = new Vector3[meshInfo._vertexCount];
                Vector3[] normals = meshInfo._hasNormals ? new Vector3[meshInfo._vertexCount] : null;
                Vector2[] texCoords = meshInfo._hasTexCoords ? new Vector2[meshInfo._vertexCount] : null;
                int[] indices = new int[meshInfo._indexCount];

                DataSet dataSet = new DataSet(vertices, normals, texCoords);
                FaceList faceList = new FaceList(format, indices, 3);

                meshInfo.Apply(dataSet, 0, indices, 0);

                return new Mesh(name, faceList, dataSet)
                {
                    CustomState = (long)EntityFlags.Reserved.TransparentBit
                };
            }

            /// <summary>
            /// Caches the counts Apply needs, so the caller can size shared arrays before any data
            /// is copied.
            /// </summary>
            private struct MeshInInfo
            {
                public Rhino.Geometry.Mesh _rMesh;
                public int _vertexCount, _indexCount;
                public bool _hasNormals, _hasTexCoords;

                public MeshInInfo(Rhino.Geometry.Mesh rMesh)
                {
                    _rMesh = rMesh;
                    if (rMesh != null)
                    {
                        _vertexCount = rMesh.Vertices.Count;

                        // Normals or UVs count only when there is exactly one per vertex. For
                        // example, 10 vertices with 0 normals gives no normals.
                        _hasNormals = (rMesh.Normals.Count == _vertexCount);
                        _hasTexCoords = (rMesh.TextureCoordinates.Count == _vertexCount);

                        var faces = rMesh.Faces;
                        _indexCount = 0;
                        // A valid quad adds 6 indices as two triangles and a valid triangle adds
                        // 3, while invalid faces add nothing. Apply must follow the same rules so
                        // the index array is filled exactly.
                        foreach (Rhino.Geometry.MeshFace face in faces)
                        {
                            if (face.IsValid())
                            {
                                if (face.IsQuad)
                                {
                                    _indexCount += 2 * 3;
                                }
                                if (face.IsTriangle)
                                {
                                    _indexCount += 3;
                                }
                            }
                        }
                    }
                    else
                    {
                        _vertexCount = _indexCount = 0;
                        _hasNormals = _hasTexCoords = false;
                    }
                }
                /// <summary>
                /// Writes vertices from dataOffset and indices from indexOffset, and adds
                /// dataOffset to every index so that merged meshes reference their own vertices.
                /// </summary>
                public void Apply(DataSet dataSet, int dataOffset, int[] indices, int indexOffset)
                {
                    var vertices = _rMesh.Vertices;
                    var vertexPoints = dataSet.VertexPoints;
                    var normalsl = _rMesh.Normals;
                    var normals = dataSet.Normals;
                    var texCoords = _rMesh.TextureCoordinates;
                    var uvPoints = dataSet.UVPoints;

                    for (int i = 0, di = dataOffset; i < _vertexCount; ++i, ++di)
                    {
                        var v = vertices[i];
                        dataSet.VertexPoints[di] = new Vector3(v.X, v.Y, v.Z);

                        // Tests the target arrays rather than this mesh's flags. The converters
                        // create those arrays only when every contributing mesh covers all its
                        // vertices.
                        if (normals != null)
                        {
                            var vn = normalsl[i];
                            normals[di] = new Vector3(vn.X, vn.Y, vn.Z);
                        }
                        if (uvPoints != null)
                        {
                            var tc = texCoords[i];
                            uvPoints[di] = new Vector2(tc.X, tc.Y);
                        }
                    }

                    var faces = _rMesh.Faces;
                    foreach (Rhino.Geometry.MeshFace face in faces)
                    {
                        if (face.IsValid())
                        {
                            if (face.IsQuad)
                            {
                                // The quad A,B,C,D is split along the A–C diagonal into triangles
                                // ABC and ACD.
                                indices[indexOffset++] = dataOffset + face.A;
                                indices[indexOffset++] = dataOffset + face.B;
                                indices[indexOffset++] = dataOffset + face.C;

                                indices[indexOffset++] = dataOffset + face.A;
                                indices[indexOffset++] = dataOffset + face.C;
                                indices[indexOffset++] = dataOffset + face.D;
                            }
                            if (face.IsTriangle)
                            {
                                indices[indexOffset++] = dataOffset + face.A;
                                indices[indexOffset++] = dataOffset + face.B;
                                indices[indexOffset++] = dataOffset + face.C;
                            }
                        }
                    }
                }
            }
        }
    }
}
