/*
 * Builds sphere, cone and cylinder meshes for any vertex type that meets the generic constraint,
 * and caches each mesh under a key made from the shape, its segment count and the vertex format.
 * Each nested generator's GetOrCreate builds that key and hands a factory to GetOrCreateGeometry,
 * which runs the factory only on the first request for the key. Later callers get the same vertex
 * and index arrays. The geosphere generator subdivides an octahedron, then repairs texture
 * coordinates along the u seam and at the poles. The UV sphere writes its pole, ring and pole
 * vertices in a fixed order that its index builder walks, and the cone and cylinder stack rings of
 * vertices and join their index strips with repeated indices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpDX;
using Jalvador.Base;
using Jalvador.Lib3D.Properties;
using Jalvador.Lib3D.Share;

namespace Jalvador.Lib3D.Render
{
    /// <summary>
    /// Static members, the cache included, belong to each closed TVertex type separately, so meshes
    /// built for two vertex types never share cache entries.
    /// </summary>
    public class PrimitiveGenerator<TVertex> where TVertex : IVertexAccessor, new()
    {
        /// <summary>
        /// Bundles a generated mesh with buffer names derived from its cache key; Count and the
        /// indexer expose the vertices through IVerticesAccessor.
        /// </summary>
        public struct VerticesAndIndices : IVerticesAccessor
        {
            public readonly string VertexBufferKey;
            public readonly string IndexBufferKey;
            public readonly TVertex[] Vertices;
            public readonly int[] Indices;

            public int Count { get { return Vertices.Length; } }
            public IVertexAccessor this[int index]
            {
                get { return Vertices[index]; }
            }

            public VerticesAndIndices(string key, TVertex[] vertices, int[] indices)
            {
                // The "vb " and "ib " prefixes give the vertex and index buffers distinct names
                // from one cache key: a key k yields "vb k" and "ib k".
                VertexBufferKey = "vb " + key;
                Vertices = vertices;
                IndexBufferKey = "ib " + key;
                Indices = indices;
            }
        }

        #region ICO shpere
        /// <summary>
        /// Builds a sphere by repeated subdivision of an octahedron, with every vertex pushed out
        /// to radius 0.5.
        /// </summary>
        public static class GeoShpereGenerator
        {
            /// <summary>
            /// Edge key that ignores direction: the constructor stores the larger index first, so
            /// (3,7) and (7,3) both become Item1=7, Item2=3, compare equal and hash alike, which
            /// lets two triangles sharing an edge find the same midpoint.
            /// </summary>
            private struct UndirectedEdge : IEquatable<UndirectedEdge>
            {
                public readonly int Item1;
                public readonly int Item2;
                public UndirectedEdge(int item1, int item2)
                {
                    Item1 = Math.Max(item1, item2);
                    Item2 = Math.Min(item1, item2);
                }
                public bool Equals(UndirectedEdge other)
                {
                    return Item1 == other.Item1 && Item2 == other.Item2;
                }
                public override bool Equals(object obj)
                {
                    if (ReferenceEquals(null, obj)) return false;
                    return obj is UndirectedEdge && Equals((UndirectedEdge)obj);
                }
                public override int GetHashCode()
                {
                    unchecked
                    {
                        // unchecked lets the multiply wrap on overflow instead of throwing if the
                        // project compiles with checked arithmetic.
                        return (Item1.GetHashCode() * 397) ^ Item2.GetHashCode();
                    }
                }
                public static bool operator ==(UndirectedEdge left, UndirectedEdge right)
                {
                    return left.Equals(right);
                }
                public static bool operator !=(UndirectedEdge left, UndirectedEdge right)
                {
                    return !left.Equals(right);
                }
            }
            /// <summary>
            /// All the building happens in the constructor; Vertices and Indices only expose the
            /// finished lists.
            /// </summary>
            private class GeoSphere
            {
                private List<int> indexList;
                private List<TVertex> vertices;
                public IEnumerable<int> Indices { get { return indexList; } }
                public IEnumerable<TVertex> Vertices { get { return vertices; } }
                /// <summary>
                /// Maps an edge of the mesh being split to its midpoint vertex; each subdivision
                /// pass clears it, and the seam repair reuses whatever the last pass left in it.
                /// </summary>
                private Dictionary<UndirectedEdge, int> subdividedEdges;
                /// <summary>
                /// Maps a seam vertex to its single u=0 copy, so each vertex is duplicated at most
                /// once however many triangles ask for it.
                /// </summary>
                private Dictionary<int, int> primeMeridianCounterparts;

                private const float radius = 0.5f;
                /// <summary>
                /// Absolute tolerance used by AreNear for positions and texture coordinates alike.
                /// </summary>
                private const float XMVectorSplatEpsilon = 1.192092896e-07f;
                private readonly bool calcNormals;
                private readonly bool calcTexCoords;
                private readonly bool calcTangents;

                /// <summary>
                /// A pole here is a vertex on the Z axis, with X and Y both near 0.
                /// </summary>
                private bool IsPole(int index)
                {
                    Vector3 pos = vertices[index].Position;
                    return AreNear(pos.X, 0) && AreNear(pos.Y, 0);
                }

                /// <summary>
                /// The seam is where AddVertex's Atan2 yields PI and so u=1: points with Y near 0
                /// on the negative X side; points with Y near 0 and positive X get u=0.5 and fail
                /// the second test.
                /// </summary>
                private bool IsOnPrimeMeridian(int index)
                {
                    TVertex v = vertices[index];
                    return AreNear(v.Position.Y, 0) && AreNear(vertices[index].TextureCoord.X, 1);
                }

                private static bool AreNear(float value1, float value2)
                {
                    return MathUtil.WithinEpsilon(value1, value2, XMVectorSplatEpsilon);
                }

                /// <summary>
                /// Returns the u=0 copy of a seam vertex, creating it on first request with the
                /// same data except u; the copy's index is the list count before the append.
                /// </summary>
                private int GetPMVertexCountepart(int index)
                {
                    if (primeMeridianCounterparts.ContainsKey(index))
                    {
                        return primeMeridianCounterparts[index];
                    }
                    int newIndex = vertices.Count;
                    TVertex v = vertices[index];
                    v.TextureCoord = new Vector2(0, v.TextureCoord.Y);
                    vertices.Add(v);
                    primeMeridianCounterparts[index] = newIndex;
                    return newIndex;
                }

                /// <summary>
                /// Projects any point onto the sphere and derives every other attribute from the
                /// unit direction v. u maps the azimuth Atan2(Y,X) from [-PI,PI] to [0,1], and w is
                /// the polar angle from +Z over PI, so +Z gets 0 and -Z gets 1; e.g. (0,1,0) gives
                /// phi=PI/2, u=0.75, theta=PI/2, w=0.5.
                /// </summary>
                private void AddVertex(Vector3 vertexValue)
                {
                    Vector3 v = vertexValue;
                    v.Normalize();
                    Vector3 pos = v * radius;
                    float phi = (float)Math.Atan2(v.Y, v.X);
                    float u = (float)(phi / (2.0 * Math.PI) + 0.5); // 0 - 1
                    float theta = (float)Math.Acos(v.Z); // 0 - Pi
                    float w = theta / (float)Math.PI;

                    // Attributes the format does not request keep their default values.
                    TVertex vertex = new TVertex { Position = pos };
                    if (calcNormals)
                    {
                        vertex.Normal = v;
                    }
                    if (calcTexCoords)
                    {
                        vertex.TextureCoord = new Vector2(u, w);
                        if (calcTangents)
                        {
                            // st holds the sine and ct the cosine of the polar angle. The bitangent uses the same
                            // formula as the ring vertices of the UV sphere.
                            float st = (float)Math.Sin(theta);
                            float ct = (float)Math.Cos(theta);
                            // sp and cp hold the cosine and sine of phi, so the tangent (-sin phi,
                            // cos phi, 0) points along increasing azimuth, which is increasing u.
                            float sp = (float)Math.Cos(phi);
                            float cp = (float)Math.Sin(phi);
                            Vector3 tangent = new Vector3(-cp, sp, 0);
                            vertex.Tangent = tangent;
                            Vector3 bitangent = new Vector3(-ct * sp, -ct * cp, st);
                            bitangent.Normalize();
                            vertex.BiTangent = bitangent;
                        }
                    }
                    vertices.Add(vertex);
                }

                private void AddVertices(IEnumerable<Vector3> vertices)
                {
                    foreach (Vector3 v in vertices)
                    {
                        AddVertex(v);
                    }
                }

                /// <summary>
                /// Returns the midpoint vertex of edge i0-i1, creating it only once per edge while
                /// the map holds it; AddVertex re-projects the averaged position onto the sphere,
                /// and newIndex is the list count before that append.
                /// </summary>
                private void DivideEdge(int i0, int i1, out int newIndex)
                {
                    UndirectedEdge edge = new UndirectedEdge(i0, i1);
                    if (!subdividedEdges.TryGetValue(edge, out newIndex))
                    {
                        Vector3 p = (vertices[i0].Position + vertices[i1].Position) * 0.5f;
                        newIndex = vertices.Count;
                        AddVertex(p);
                        subdividedEdges[edge] = newIndex;
                    }
                }

                /// <summary>
                /// The steps run in a fixed order: the octahedron is subdivided tessellation times,
                /// then, only when texture coordinates are requested, the seam is repaired before
                /// the poles, since the pole step averages u values the seam step has already
                /// fixed. A tessellation of 0 leaves the bare octahedron; negative values act like
                /// 0.
                /// </summary>
                public GeoSphere(FaceList.Format format, int tessellation)
                {
                    indexList = new List<int>();
                    vertices = new List<TVertex>();
                    subdividedEdges = new Dictionary<UndirectedEdge, int>();
                    primeMeridianCounterparts = new Dictionary<int, int>();

                    calcNormals = format.HasFlag(FaceList.Format.Normal);
                    calcTexCoords = format.HasFlag(FaceList.Format.TexCoord);
                    calcTangents = calcTexCoords && format.HasFlag(FaceList.Format.Tangent);

                    AddVertices(OctahedronVertices);
                    indexList.AddRange(OctahedronIndices);

                    #region Subdivide
                    // Each pass replaces every triangle by four, so after n passes there are 8·4^n
                    // triangles and, before seam repair, 4·4^n+2 vertices, e.g. 32 triangles and
                    // 18 vertices for n=1.
                    for (int i = 0; i < tessellation; i++)
                    {
                        List<int> newIndexList = new List<int>();
                        subdividedEdges.Clear();
                        int triangleCount = indexList.Count / 3;
                        for (int j = 0; j < triangleCount; j++)
                        {
                            int v1 = indexList[j * 3 + 0];
                            int v2 = indexList[j * 3 + 1];
                            int v3 = indexList[j * 3 + 2];

                            int a;
                            DivideEdge(v1, v2, out a);
                            int b;
                            DivideEdge(v2, v3, out b);
                            int c;
                            DivideEdge(v1, v3, out c);

                            // The four children are the corner triangles (v1,a,c), (c,b,v3),
                            // (a,v2,b) and the middle one (c,a,b), where a, b, c are the midpoints
                            // of v1-v2, v2-v3 and v1-v3; each keeps the parent's winding.
                            newIndexList.Add(v1);
                            newIndexList.Add(a);
                            newIndexList.Add(c);

                            newIndexList.Add(c);
                            newIndexList.Add(b);
                            newIndexList.Add(v3);

                            newIndexList.Add(c);
                            newIndexList.Add(a);
                            newIndexList.Add(b);

                            newIndexList.Add(a);
                            newIndexList.Add(v2);
                            newIndexList.Add(b);
                        }
                        indexList.Clear();
                        indexList.AddRange(newIndexList);
                    } 
                    #endregion

                    // Without texture coordinates there is no seam to repair, so every vertex
                    // stays shared.
                    if (calcTexCoords)
                    {
                        #region Adjust on prime meridians
                        // Both counts are taken before repair, so only vertices and triangles that
                        // existed after subdivision are scanned; the copies and split triangles
                        // appended below are never revisited by this loop.
                        int indexCount = vertices.Count;
                        int oldIndexCount = indexList.Count;
                        bool t0, t1, t2;
                        for (int i = 0; i < indexCount; i++)
                        {
                            if (IsOnPrimeMeridian(i))
                            {
                                for (int j = 0; j < oldIndexCount; j += 3)
                                {
                                    int i0 = indexList[j + 0];
                                    int i1 = indexList[j + 1];
                                    int i2 = indexList[j + 2];
                                    // Rotates the triangle so the seam vertex i comes first; a
                                    // cyclic rotation keeps the winding, and triangles without i
                                    // are skipped.
                                    if (i0 != i)
                                    {
                                        if (i1 == i)
                                        {
                                            indexList[j + 0] = i1;
                                            indexList[j + 1] = i2;
                                            indexList[j + 2] = i0;
                                            i1 = i2;
                                            i2 = i0;
                                            i0 = i;
                                        }
                                        else if (i2 == i)
                                        {
                                            indexList[j + 0] = i2;
                                            indexList[j + 1] = i0;
                                            indexList[j + 2] = i1;
                                            i2 = i1;
                                            i1 = i0;
                                            i0 = i;
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }

                                    TVertex v1 = vertices[i1];
                                    // t0 and t1 mark neighbours whose u is below 0.5, on the far
                                    // side of the texture from i at u=1; if neither is set, the
                                    // triangle lies wholly on the high-u side and is left alone.
                                    t0 = Math.Abs(v1.TextureCoord.X) < 0.5f;
                                    TVertex v2 = vertices[i2];
                                    t1 = Math.Abs(v2.TextureCoord.X) < 0.5f;
                                    if (t0 || t1)
                                    {
                                        // Both neighbours on the low side, or one there and the
                                        // other a pole: the whole triangle belongs to the low-u
                                        // side, so only i is swapped for its u=0 copy; neighbours
                                        // at u 0.02 and 0.05 would otherwise stretch across nearly
                                        // the whole texture from u=1.
                                        if ((t0 && t1) || (t0 && IsPole(i2)) || (t1 && IsPole(i1)))
                                        {
                                            indexList[j + 0] = GetPMVertexCountepart(i);
                                        }
                                        else if (t0 && IsOnPrimeMeridian(i2))
                                        {
                                            // Two seam corners plus one low-side corner: both seam
                                            // corners switch to their copies, and the index
                                            // comparison limits this to the visit from the
                                            // lower-numbered seam vertex.
                                            if (i2 > i0)
                                            {
                                                indexList[j + 0] = GetPMVertexCountepart(i0);
                                                indexList[j + 2] = GetPMVertexCountepart(i2);
                                            }
                                        }
                                        else if (t1 && IsOnPrimeMeridian(i1))
                                        {
                                            if (i1 > i0)
                                            {
                                                indexList[j + 0] = GetPMVertexCountepart(i0);
                                                indexList[j + 1] = GetPMVertexCountepart(i1);
                                            }
                                        }
                                        else
                                        {
                                            // Edge i1-i2 crosses the seam, so it is split at its
                                            // midpoint, which is treated as a seam point whose u=0
                                            // copy serves the low side unless it is a pole. The
                                            // triangle becomes two: its own slot keeps the high-u
                                            // half and an appended triangle using i's copy takes
                                            // the low-u half.
                                            int newIndex;
                                            DivideEdge(i1, i2, out newIndex);
                                            t2 = IsPole(newIndex);
                                            int mapNewIndex = t2 ? newIndex : GetPMVertexCountepart(newIndex);
                                            if (t0)
                                            {
                                                indexList.Add(GetPMVertexCountepart(i0));
                                                indexList.Add(i1);
                                                indexList.Add(mapNewIndex);
                                                indexList[j + 1] = newIndex;
                                            }
                                            else
                                            {
                                                indexList.Add(GetPMVertexCountepart(i0));
                                                indexList.Add(mapNewIndex);
                                                indexList.Add(i2);
                                                indexList[j + 2] = newIndex;
                                            }

                                            // The triangle on the other side of edge i1-i2 must be
                                            // split at the same midpoint or its unsplit edge would
                                            // leave a crack beside the two halves; only the old
                                            // triangles are searched and the first one holding
                                            // both i1 and i2 is taken.
                                            for (int k = 0; k < oldIndexCount; k += 3)
                                            {
                                                if (k == j)
                                                {
                                                    continue;
                                                }
                                                int e0 = indexList[k + 0];
                                                int e1 = indexList[k + 1];
                                                int e2 = indexList[k + 2];
                                                if (e0 == i1 || e1 == i1 || e2 == i1)
                                                {
                                                    if (e0 == i2 || e1 == i2 || e2 == i2)
                                                    {
                                                        // Picks the position of the neighbour's third
                                                        // corner, the one that is neither i1 nor i2.
                                                        int indexAlterPos = (e1 == i1 && e2 == i2) ? k :
                                                            ((e1 == i2 && e2 == i1) ? k : ((e0 == i1 && e2 == i2) ? k + 1 : k + 2));
                                                        int indexAlter = indexList[indexAlterPos];
                                                        // If that corner lies on the seam itself, the
                                                        // appended low-side triangle uses its u=0 copy.
                                                        int mappedIndexAlter = IsOnPrimeMeridian(indexAlter) ? GetPMVertexCountepart(indexAlter) : indexAlter;
                                                        if (t0)
                                                        {
                                                            // The neighbour's low-side corner, i1 here and i2
                                                            // below, is replaced by the midpoint so the
                                                            // neighbour keeps the high-u half, and the appended
                                                            // triangle with the midpoint's copy covers the low-u
                                                            // half.
                                                            int alterPos = e0 == i1 ? k : (e1 == i1 ? k + 1 : k + 2);
                                                            indexList.Add(mappedIndexAlter);
                                                            indexList.Add(mapNewIndex);
                                                            indexList.Add(i1);
                                                            indexList[alterPos] = newIndex;
                                                        }
                                                        else
                                                        {
                                                            int alterPos = e0 == i2 ? k : (e1 == i2 ? k + 1 : k + 2);
                                                            indexList.Add(mappedIndexAlter);
                                                            indexList.Add(i2);
                                                            indexList.Add(mapNewIndex);
                                                            indexList[alterPos] = newIndex;
                                                        }
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        #endregion
                        #region Handle poles
                        // A pole vertex is shared by a fan of triangles with different u values
                        // but can hold only one, so every triangle touching it gets its own pole
                        // vertex whose u is the mean of its other two corners, e.g. 0.25 and 0.5
                        // give 0.375. The loop bound is re-read each time, so copies appended here
                        // are visited too; each belongs to one triangle and gets the same u
                        // written back.
                        for (int i = 0; i < vertices.Count; i++)
                        {
                            if (IsPole(i))
                            {
                                TVertex v = vertices[i];
                                bool first = false;
                                for (int j = 0; j < indexList.Count; j += 3)
                                {
                                    int other1;
                                    int other2;
                                    int poleIndex;
                                    // Whichever slot holds the pole, other1 and other2 are the
                                    // remaining corners; their order does not affect the average.
                                    if (indexList[j] == i)
                                    {
                                        poleIndex = j;
                                        other1 = indexList[j + 1];
                                        other2 = indexList[j + 2];
                                    }
                                    else if (indexList[j + 1] == i)
                                    {
                                        poleIndex = j + 1;
                                        other1 = indexList[j + 2];
                                        other2 = indexList[j + 0];
                                    }
                                    else if (indexList[j + 2] == i)
                                    {
                                        poleIndex = j + 2;
                                        other1 = indexList[j + 0];
                                        other2 = indexList[j + 1];
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                    TVertex newVertex = v;
                                    newVertex.TextureCoord = new Vector2((vertices[other1].TextureCoord.X + vertices[other2].TextureCoord.X) * 0.5f, v.TextureCoord.Y);
                                    // The first triangle keeps the original pole vertex, updated
                                    // in place; every later one is pointed at a fresh copy
                                    // appended to the list.
                                    if (!first)
                                    {
                                        vertices[i] = newVertex;
                                        first = true;
                                    }
                                    else
                                    {
                                        indexList[poleIndex] = vertices.Count;
                                        vertices.Add(newVertex);
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                }

            }

            /// <summary>
            /// Unit axis points that AddVertex scales to radius 0.5; entries 1 and 3 lie on the Z
            /// axis and are the poles IsPole finds.
            /// </summary>
            private static readonly Vector3[] OctahedronVertices = new[]
            {
                new Vector3( 0, 1, 0), 
                new Vector3( 0,  0,  1), 
                new Vector3( 1, 0, 0), 
                new Vector3( 0,  0,  -1), 
                new Vector3( -1, 0,  0), 
                new Vector3( 0,  -1,   0),
            };

            /// <summary>
            /// Each row is one triangle: the first four share vertex 0 and the last four share
            /// vertex 5.
            /// </summary>
            private static readonly int[] OctahedronIndices = new[] 
            { 
                0, 1, 2,
                0, 2, 3,
                0, 3, 4, 
                0, 4, 1,
                5, 1, 4,
                5, 4, 3,
                5, 3, 2,
                5, 2, 1
            };

            private static readonly float cT = (float)(1.0 / Math.Sqrt(2.0));

            private static readonly Vector3[] TetrahedronVertices = new[]
            {
                new Vector3(cT,  1,  0), 
                new Vector3(cT,  -1,  0), 
                new Vector3(-cT,  0,  -1), 
                new Vector3(-cT,   0,   1), 
            };

            private static readonly int[] TetrahedronIndices = new[] 
            { 
                0, 1, 2,
                0, 2, 3,
                0, 3, 1,
                1, 3, 2,
            };

            private static readonly float cI = (float)((1 + Math.Sqrt(5.0)) / 2);

            private static readonly Vector3[] IcosahedronVertices = new[]
            {
                new Vector3(1,  cI,  0), 
                new Vector3(-1,  cI,  0), 
                new Vector3(1,  -cI,  0), 
                new Vector3(-1,  -cI,  0), 
                new Vector3(0,  1, cI), 
                new Vector3(0,  -1,  cI), 
                new Vector3(0,  1, -cI), 
                new Vector3(0,  -1,  -cI), 
                new Vector3(cI,  0, 1), 
                new Vector3(cI,  0, -1), 
                new Vector3(-cI,  0, 1), 
                new Vector3(-cI,  0, -1), 
            };

            private static readonly int[] IcosahedronIndices = new[] 
            { 
                0,  1,  4, 
                0,  4,  8, 
                0,  8,  9, 
                0,  9,  6, 
                0,  6,  1, 
                1, 6, 11, 
                1, 11, 10, 
                1,  10,  4, 
                4,  10,  5, 
                4,  5,  8, 
                6,  9,  7,
                6,  7,  11,
                2,  5,  3,
                2,  8,  5,
                2,  9,  8,
                2,  7,  9,
                2,  3,  7,
                3,  5,  10,
                3,  10,  11,
                3,  11,  7
            };

            /// <summary>
            /// segments is the number of subdivision passes, so each increment multiplies the
            /// triangle count by four; the format is part of the key because it decides the
            /// attributes and whether the seam and pole steps add vertices.
            /// </summary>
            public static VerticesAndIndices GetOrCreate(FaceList.Format format, int segments)
            {
                string key = string.Format("Ico sphere {0},{1}", segments, format.GetShortString());

                return GetOrCreateGeometry(key, delegate()
                {
                    GeoSphere sphere = new GeoSphere(format, segments);
                    // ToArray copies the finished lists into the arrays the cache holds.
                    return new VerticesAndIndices(key, sphere.Vertices.ToArray(), sphere.Indices.ToArray());
                });
            }
        }
        #endregion

        #region UV shpere
        /// <summary>
        /// Builds a latitude-longitude sphere of radius 0.5 around the Z axis with segments
        /// latitude bands and 2·segments longitude columns.
        /// </summary>
        public static class UVShpereGenerator
        {
            /// <summary>
            /// Vertices for the segments
            /// </summary>
            /// <param name="format"></param>
            /// <param name="segments"></param>
            /// <returns>x,y,z:position, nx,ny,nz:normal, u,v:texture coordinate</returns>
            public static TVertex[] GetVertices(FaceList.Format format, int segments)
            {
                if (segments <= 2)
                {
                    throw new ArgumentException(Localizable.StrSphereSegmentsMustBeGreaterThan2);
                }

                const float radius = 0.5f;
                int seg2 = 2 * segments;
                // GetIndices depends on this layout: seg2 copies of the -Z pole, then segments-1
                // rings of seg2+1 vertices, the last repeating the first position with u=1 so the
                // seam gets its own texture coordinates, then seg2 copies of the +Z pole;
                // segments=3 gives seg2=6 and 2·7+12=26 vertices.
                int size = (seg2 + 1) * (segments - 1) + 2 * seg2;
                TVertex[] Vertices = new TVertex[size];
                int index;

                index = 0;
                // top
                bool calcNormals = format.HasFlag(FaceList.Format.Normal);
                bool calcUV = format.HasFlag(FaceList.Format.TexCoord);
                bool calcTangents = calcUV && format.HasFlag(FaceList.Format.Tangent);
                // One pole copy per column gives each fan triangle its own u, centred on its
                // column at (i+0.5)/seg2, e.g. 0.375 for i=1 when seg2=4; this block sits at -Z
                // with v=0 and the final block at +Z with v=1.
                for (int i = 0; i < seg2; i++)
                {
                    Vertices[index].Position = new Vector3(0, 0, -radius);
                    if (calcNormals)
                    {
                        Vertices[index].Normal = -Vector3.UnitZ;
                    }
                    if (calcUV)
                    {
                        Vertices[index].TextureCoord = new Vector2((i + 0.5f) / seg2, 0);
                    }
                    if (calcTangents)
                    {
                        // The pole tangent follows the column's longitude; this bitangent (cos,
                        // sin, 0) and the other pole's (-cos, -sin, 0) both point the way v
                        // increases, outward at -Z and inward at +Z.
                        float theta = (float)(2 * Math.PI * i / seg2);
                        float cosT = (float)Math.Cos(theta);
                        float sinT = (float)Math.Sin(theta);
                        Vertices[index].Tangent = new Vector3(-sinT, cosT, 0);
                        Vector3 biTangent = new Vector3(cosT, sinT, 0);
                        biTangent.Normalize();
                        Vertices[index].BiTangent = biTangent;
                    }
                    index++;
                }
                // Ring i sits at latitude i·PI/segments - PI/2, so ring 1 is next to the -Z pole;
                // segments=3 puts the two rings at -30 and +30 degrees.
                for (int i = 1; i < segments; i++)
                {
                    // latitude of the ring
                    float theta = (float)(i * Math.PI / segments - Math.PI / 2);
                    // st is the cosine and ct the sine of latitude, i.e. the ring's radius factor
                    // and its height.
                    float st = (float)Math.Cos(theta);
                    float ct = (float)Math.Sin(theta);
                    // seg2 + 1 vertices for each latitude
                    for (int j = 0; j <= seg2; j++)
                    {
                        // longitude for each vertical
                        float longitude = (float)(j * 2 * Math.PI / seg2);
                        float sp = (float)Math.Cos(longitude);
                        float cp = (float)Math.Sin(longitude);
                        Vector3 v = new Vector3(sp * st, cp * st, ct);
                        v.Normalize();
                        Vertices[index].Position = v * radius;
                        if (calcNormals)
                        {
                            Vertices[index].Normal = v;
                        }
                        if (calcUV)
                        {
                            // u runs from 0 to exactly 1 at the seam copy j=seg2, and v is the
                            // ring number over segments.
                            Vertices[index].TextureCoord = new Vector2(j / (float)seg2, i / (float)segments);
                        }
                        if (calcTangents)
                        {
                            // The tangent is the derivative of position along longitude and the
                            // bitangent the derivative along latitude, (-sin lat cos lon, -sin lat
                            // sin lon, cos lat); both are already unit length.
                            Vertices[index].Tangent = new Vector3(-cp, sp, 0);
                            Vector3 biTangent = new Vector3(-ct * sp, -ct * cp, st);
                            biTangent.Normalize();
                            Vertices[index].BiTangent = biTangent;
                        }
                        index++;
                    }
                }
                // bottom
                for (int i = 0; i < seg2; i++)
                {
                    Vertices[index].Position = new Vector3(0, 0, radius);
                    if (calcNormals)
                    {
                        Vertices[index].Normal = Vector3.UnitZ;
                    }
                    if (calcUV)
                    {
                        Vertices[index].TextureCoord = new Vector2((i + 0.5f) / seg2, 1);
                    }
                    if (calcTangents)
                    {
                        float theta = (float)(2 * Math.PI * i / seg2);
                        float cosT = (float)Math.Cos(theta);
                        float sinT = (float)Math.Sin(theta);
                        Vertices[index].Tangent = new Vector3(-sinT, cosT, 0);
                        Vector3 biTangent = new Vector3(-cosT, -sinT, 0);
                        biTangent.Normalize();
                        Vertices[index].BiTangent = biTangent;
                    }
                    index++;
                }
                return Vertices;
            }

            /// <summary>
            /// Walks GetVertices' layout with two cursors, coneVtxIdx on the upper row and
            /// normalVtxIdx on the row below; each pole fan takes 3·seg2 indices and each middle
            /// band 6·seg2, for 6·seg2·(segments-1) in all, e.g. 72 for segments=3.
            /// </summary>
            public static int[] GetIndices(int segments)
            {
                if (segments <= 2)
                {
                    throw new ArgumentException(Properties.Localizable.StrSphereSegmentsMustBeGreaterThan2);
                }

                int seg2 = 2 * segments;
                int size = 6 * seg2 * (segments - 1);
                int[] indices = new int[size];
                int coneVtxIdx = 0;
                int normalVtxIdx = seg2;
                int idx = 0;
                // top
                for (int i = 0; i < seg2; i++)
                {
                    // Top fan triangle: (ring vertex j, pole copy j, ring vertex j+1).
                    indices[idx++] = normalVtxIdx++;
                    indices[idx++] = coneVtxIdx++;
                    indices[idx++] = normalVtxIdx;
                }
                // get bottom left corner of first quad
                normalVtxIdx++;
                // middle
                for (int i = 2; i < segments; i++)
                {
                    // Here coneVtxIdx is at the first ring's start (index seg2), and normalVtxIdx
                    // has skipped that ring's seam copy to the next ring's start; each quad
                    // becomes (up j, up j+1, low j) and (low j, up j+1, low j+1).
                    for (int j = 0; j < seg2; j++)
                    {
                        indices[idx++] = coneVtxIdx++;
                        indices[idx++] = coneVtxIdx;
                        indices[idx++] = normalVtxIdx;

                        indices[idx++] = normalVtxIdx++;
                        indices[idx++] = coneVtxIdx;
                        indices[idx++] = normalVtxIdx;
                    }
                    // get bottom left corner of next quad
                    normalVtxIdx++;
                    // With the increment above, both cursors step past their rows' seam copies,
                    // which the last quad already used as column j+1.
                    coneVtxIdx++;
                }
                //bottom
                for (int i = 0; i < seg2; i++)
                {
                    // normalVtxIdx now points at the first +Z pole copy, index 20 for segments=3,
                    // while coneVtxIdx is at the last ring's start, 13; each triangle is (pole
                    // copy j, ring j, ring j+1).
                    indices[idx++] = normalVtxIdx++;
                    indices[idx++] = coneVtxIdx++;
                    indices[idx++] = coneVtxIdx;
                }
                coneVtxIdx++;

                return indices;

            }

            /// <summary>
            /// Fetch a cached sphere geometry, creating it on first use
            /// </summary>
            /// <param name="format"></param>
            /// <param name="segments"></param>
            /// <returns></returns>
            public static VerticesAndIndices GetOrCreate(FaceList.Format format, int segments)
            {
                string key = string.Format("UI sphere {0},{1}", segments, format.GetShortString());

                return GetOrCreateGeometry(key, delegate()
                {
                    return new VerticesAndIndices(key, UVShpereGenerator.GetVertices(format, segments),
                        UVShpereGenerator.GetIndices(segments));
                });
            }
        }
        #endregion

        #region Cone
        /// <summary>
        /// Builds a cone from three rings: going by the index offsets, ring 0 is the cap and rings
        /// 1 and 2 form the body, whose far ring is moved onto the apex (0,0,1).
        /// </summary>
        public static class ConeGenerator
        {
            public static VerticesAndIndices GetOrCreate(FaceList.Format writeMask, int segments)
            {
                string key = string.Format("cone {0},{1}", segments, writeMask.GetShortString());

                return GetOrCreateGeometry(key, delegate()
                {
                    return new VerticesAndIndices(key, GetVertices(writeMask, segments), GetIndices(segments));
                });
            }

            /// <summary>
            /// Counts are whole rings, and the index offsets below use them to locate each ring.
            /// </summary>
            public static int GetCapVtxCount(int segments)
            {
                return BufferDataGenerator.GetRingVertexCount(segments);
            }

            public static int GetBodyVtxCount(int segments)
            {
                return BufferDataGenerator.GetRingVertexCount(segments) * 2;
            }

            public static TVertex[] GetVertices(FaceList.Format writeMask, int segments)
            {
                if (segments <= 2)
                {
                    throw new ArgumentException(Localizable.StrConeSegmentsMustBeGreaterThan2);
                }

                // Three rings: one for the cap and two for the body.
                TVertex[] vertices = new TVertex[GetBodyVtxCount(segments) + GetCapVtxCount(segments)];

                Matrix scaling = Matrix.Zero;
                scaling.TranslationVector = -Vector3.UnitZ;
                int idx = 0;

                // cone
                idx += BufferDataGenerator.WriteRingVertices(segments, vertices, idx, writeMask, Matrix.Identity, scaling);

                // cap
                idx += BufferDataGenerator.WriteRingVertices(segments, vertices, idx, writeMask);
                scaling = Matrix.Identity;
                scaling.TranslationVector = Vector3.UnitZ;
                idx += BufferDataGenerator.WriteRingVertices(segments, vertices, idx, writeMask, scaling, Matrix.Identity);

                // reshape normals
                if (writeMask.HasFlag(FaceList.Format.Normal))
                {
                    // Both branches move every vertex of the third ring to the apex (0,0,1);
                    // keeping one apex copy per column lets each copy carry its column's normal.
                    int vtxRingCnt = BufferDataGenerator.GetRingVertexCount(segments);
                    Vector3 adjust = Vector3.UnitZ / 2;
                    for (int i = 0; i < vtxRingCnt; ++i)
                    {
                        // Tilts each body normal toward +Z as normalize(n + (0,0,0.5)), so (1,0,0)
                        // becomes about (0.894, 0, 0.447), and gives the same normal to the
                        // matching apex copy so each side line shades evenly.
                        Vector3 tmp = vertices[vtxRingCnt + i].Normal + adjust;
                        tmp.Normalize();
                        vertices[vtxRingCnt + i].Normal = tmp;
                        vertices[2 * vtxRingCnt + i].Normal = tmp;
                        vertices[2 * vtxRingCnt + i].Position = Vector3.UnitZ;
                    }
                }
                else
                {
                    int vtxRingCnt = BufferDataGenerator.GetRingVertexCount(segments);
                    for (int i = 0; i < vtxRingCnt; ++i)
                    {
                        vertices[2 * vtxRingCnt + i].Position = Vector3.UnitZ;
                    }
                }
                return vertices;
            }

            /// <summary>
            /// One strip for the cap starting at vertex 0, a joining pair, then the body strip
            /// between the rings that start one and two ring lengths in.
            /// </summary>
            public static int[] GetIndices(int segments)
            {
                if (segments <= 2)
                {
                    throw new ArgumentException(Properties.Localizable.StrConeSegmentsMustBeGreaterThan2);
                }

                int[] indices = new int[BufferDataGenerator.GetCapIndexStripCount(segments) + BufferDataGenerator.GetCylinderIndexStripCount(segments) + 2];

                int idx = 0;
                idx += BufferDataGenerator.WriteCapIndexStrip(segments, 0, indices, idx);
                int rightDegen = idx;
                // Joins the strips with repeated indices: slot rightDegen repeats the cap's last
                // index now and slot rightDegen+1 later copies the body's first index, so the
                // triangles between them have zero area; the +2 in the array size is this pair.
                indices[rightDegen] = indices[rightDegen - 1];
                idx += 2;
                idx += BufferDataGenerator.WriteCylinderIndexStrip(segments, GetCapVtxCount(segments), 2 * GetCapVtxCount(segments), indices, idx);
                // This copy must follow the body write, since indices[rightDegen + 2] is the first
                // index that write produces.
                indices[rightDegen + 1] = indices[rightDegen + 2];

                return indices;
            }
        }
        #endregion

        #region Cylinder
        /// <summary>
        /// Builds a cylinder from four rings: going by the index offsets, rings 0 and 3 carry the
        /// two caps and rings 1 and 2 the body.
        /// </summary>
        public static class CylinderGenerator
        {
            public static VerticesAndIndices GetOrCreate(FaceList.Format writeMask, int segments)
            {
                string key = string.Format("cylinder {0},{1}", segments, writeMask.GetShortString());

                return GetOrCreateGeometry(key, delegate()
                {
                    return new VerticesAndIndices(key, GetVertices(writeMask, segments), GetIndices(segments));
                });
            }

            public static int GetCapVtxCount(int segments)
            {
                return BufferDataGenerator.GetRingVertexCount(segments);
            }

            public static int GetBodyVtxCount(int segments)
            {
                return BufferDataGenerator.GetRingVertexCount(segments) * 2;
            }

            public static TVertex[] GetVertices(FaceList.Format writeMask, int segments)
            {
                if (segments <= 2)
                {
                    throw new ArgumentException(Localizable.StrCylinderSegmentsMustBeGreaterThan2);
                }

                // Four rings: two for the body and one per cap.
                TVertex[] vertices = new TVertex[GetBodyVtxCount(segments) + 2 * GetCapVtxCount(segments)];

                Matrix scaling = Matrix.Zero;
                scaling.TranslationVector = -Vector3.UnitZ;
                int idx = 0;

                // front cap
                idx += BufferDataGenerator.WriteRingVertices(segments, vertices, idx, writeMask, Matrix.Identity, scaling);

                // back cap
                idx += BufferDataGenerator.WriteRingVertices(segments, vertices, idx, writeMask);

                // cylinder
                scaling = Matrix.Identity;
                scaling.TranslationVector = Vector3.UnitZ;
                idx += BufferDataGenerator.WriteRingVertices(segments, vertices, idx, writeMask, scaling, Matrix.Identity);
                Matrix scaling2 = Matrix.Zero;
                scaling2.TranslationVector = Vector3.UnitZ;
                // scaling still holds the identity with the +Z translation set above, and the last
                // ring pairs it with a zero matrix carrying the same translation.
                idx += BufferDataGenerator.WriteRingVertices(segments, vertices, idx, writeMask, scaling, scaling2);
                return vertices;
            }

            public static int[] GetIndices(int segments)
            {
                if (segments <= 2)
                {
                    throw new ArgumentException(Localizable.StrCylinderSegmentsMustBeGreaterThan2);
                }

                // Two cap strips, one body strip and two joining pairs, hence the +4.
                int[] indices = new int[BufferDataGenerator.GetCapIndexStripCount(segments) * 2 + BufferDataGenerator.GetCylinderIndexStripCount(segments) + 4];

                int idx = 0;
                idx += BufferDataGenerator.WriteCapIndexStrip(segments, 0, indices, idx);
                int rightDegen = idx;
                indices[rightDegen] = indices[rightDegen - 1];
                idx += 2;
                idx += BufferDataGenerator.WriteCylinderIndexStrip(segments, GetCapVtxCount(segments), 2 * GetCapVtxCount(segments), indices, idx);
                indices[rightDegen + 1] = indices[rightDegen + 2];
                // Second join, built the same way: repeat the body's last index now and copy the
                // last cap's first index once it is written.
                rightDegen = idx;
                indices[rightDegen] = indices[rightDegen - 1];
                idx += 2;
                // The last cap starts after the first cap ring and the two body rings, at three
                // ring lengths.
                idx += BufferDataGenerator.WriteCapIndexStrip(segments, GetBodyVtxCount(segments) + GetCapVtxCount(segments), indices, idx);
                indices[rightDegen + 1] = indices[rightDegen + 2];

                return indices;
            }
        }
        #endregion

        /// <summary>
        /// Entries are never removed, so the arrays in each entry are shared by every caller that
        /// asks for the same key.
        /// </summary>
        private static Dictionary<string, VerticesAndIndices> s_geometries = new Dictionary<string, VerticesAndIndices>();

        /// <summary>
        /// Runs creator only when the key is missing and stores its result; if creator throws,
        /// nothing is stored and the next call tries again.
        /// </summary>
        private static VerticesAndIndices GetOrCreateGeometry(string key, Func<VerticesAndIndices> creator)
        {
            if (s_geometries.ContainsKey(key))
            {
                return s_geometries[key];
            }
            return s_geometries[key] = creator();
        }

    }
}
