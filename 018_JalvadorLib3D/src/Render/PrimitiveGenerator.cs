/*
 * Builds procedural meshes and caches them: a cone, a capped cylinder, a latitude/longitude sphere
 * and a subdivided-polyhedron sphere, each as a TVertex array plus an int index array. Each
 * generator's GetOrCreate turns its parameters into a string key and passes a factory to the
 * shared static cache. The first request for a key builds the mesh, and later requests with the
 * same key get the stored VerticesAndIndices. The cone and cylinder write vertex rings through
 * BufferDataGenerator and join several triangle strips into one index strip by repeating indices.
 * Both spheres emit plain triangle lists and only write the attributes set in the FaceList.Format
 * mask.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpDX;
using Jalvador.Lib3D.Properties;
using static System.Math;

namespace Jalvador.Lib3D.Render
{
    using Vector3 = Vector3;
    using Vector2 = Vector2;

    /// <summary>
    /// Creates typical procedural meshes
    /// Vertex format must contain a Position field of type Vector3 if TexCoord/Tangent/Normal are not specified
    /// otherwise must at least contain fields required
    /// </summary>
    /// <typeparam name="TVertex"> VertexType</typeparam>
    public class PrimitiveGenerator<TVertex> where TVertex:IVertexAccessor,new()
    {
        /// <summary>
        /// Cache shared by every generator for this TVertex. As a static field of a generic class,
        /// there is a separate dictionary for each TVertex type. Entries are only ever added, never
        /// removed.
        /// </summary>
        private static Dictionary<string,VerticesAndIndices> s_geometries = new Dictionary<string, VerticesAndIndices>();

        /// <summary>
        /// Returns the stored geometry when the key is present, otherwise calls creator once and
        /// stores its result under the key. Two requests that differ in any mesh-shaping parameter
        /// therefore need different keys, or the second one silently gets the first mesh.
        /// </summary>
        private static VerticesAndIndices GetOrCreateGeometry(string key,Func<VerticesAndIndices> creator)
        {
            if (s_geometries.ContainsKey(key)) return s_geometries[key];
            return s_geometries[key] = creator();
        }


        /// <summary>
        /// Generates a cone.
        /// </summary>
        public static class ConeGenerator
        {
            /// <summary>
            /// The key encodes segment count, the mask's short string and the cap flag, so a capped
            /// and an uncapped cone with the same segments are cached separately.
            /// </summary>
            public static VerticesAndIndices GetOrCreate(FaceList.Format writeMask, int segments,bool withCap)
            {
                string key = $@"cone {segments},{writeMask.GetShortString()},{withCap}";
                return PrimitiveGenerator<TVertex>.GetOrCreateGeometry(key, () => 
                new PrimitiveGenerator<TVertex>.VerticesAndIndices(key, GetVertices(writeMask,segments,withCap), GetIndices(segments, withCap)));
            }

            /// <summary>
            /// The cap is a single ring of vertices, the same size as each of the body's rings.
            /// </summary>
            public static int GetCapVtxCount(int segments)
            {
                return BufferDataGenerator.GetRingVertexCount(segments);
            }

            /// <summary>
            /// The body is two rings: the base ring and an apex ring whose vertices all sit at the
            /// tip. Each side line gets its own apex vertex so it can carry its own normal and
            /// texture data.
            /// </summary>
            public static int GetBodyVtxCount(int segments)
            {
                return 2 * BufferDataGenerator.GetRingVertexCount(segments);
            }

            /// <summary>
            /// Creates Cone vertices for a Triangle Strip
            /// Note: for memory efficiency use an 8-bit or 16-bit index buffer
            /// </summary>
            /// <param name="writeMask">The write mask.</param>
            /// <param name="segments">The segments.</param>
            /// <param name="writeCap">if set to <c>true</c> [write cap].</param>
            /// <returns>TVertex[].</returns>
            /// <exception cref="System.ArgumentException">cone segments must be greater than 2</exception>
            public static TVertex[] GetVertices(FaceList.Format writeMask,int segments,bool writeCap)
            {
                // Fewer than three segments cannot enclose an area, so both GetVertices and
                // GetIndices reject them.
                if (segments <= 2) throw new ArgumentException(Localizable.StrConeSegmentsMustBeGreaterThan2);
                // Layout is [base ring][apex ring][optional cap ring]. GetIndices relies on
                // exactly these offsets.
                TVertex[] array = new TVertex[GetBodyVtxCount(segments) + (writeCap?GetCapVtxCount(segments):0)];
                int n = 0;
                n += BufferDataGenerator.WriteRingVertices(segments, array, n, writeMask);
                // After the first write, n is one ring's vertex count. Doubling it skips past the
                // apex ring, which the loop below fills, so the cap ring lands right after the
                // body.
                n += n;
                int capVtxCt = BufferDataGenerator.GetRingVertexCount(segments);
                for (int i = 0; i < capVtxCt; i++)
                {
                    // The apex twin starts as a copy of its base vertex and sits at the tip.
                    array[capVtxCt + i] = array[i];
                    // Overwrites only the position, so the apex vertex keeps the base vertex's
                    // other written attributes, such as texture coordinates.
                    array[capVtxCt + i].Position = Vector3.UnitZ;
                }
                if (writeMask.HasFlag(FaceList.Format.Normal))
                {
                    for (int i = 0; i < capVtxCt; i++)
                    {
                        Vector3 normal = array[i].Normal;
                        // Forcing Z to 0.5 before normalizing tilts each side normal upward. For
                        // example, a ring normal of (1,0,0) becomes about (0.894,0,0.447). The
                        // base and apex vertex of a side line get the same normal.
                        normal.Z = 0.5f;
                        normal.Normalize();
                        array[i].Normal = normal;
                        array[capVtxCt + i].Normal = normal;
                        array[capVtxCt + i].Position = Vector3.UnitZ;
                    }
                }
                if (writeCap)
                {
                    // write cap
                    Matrix capTransform = Matrix.Zero;
                    // A zero matrix whose translation row is (0,0,-1), passed to WriteRingVertices
                    // after Identity. The cylinder uses the same construction for its bottom cap
                    // ring.
                    capTransform.TranslationVector = -Vector3.UnitZ;
                    n += BufferDataGenerator.WriteRingVertices(segments, array, n, writeMask, Matrix.Identity, capTransform);
                }
                return array;
            }

            /// <summary>
            /// Returns cone indices for triangle strip
            /// Note: for memory efficiency use an 8-bit or 16-bit index buffer
            /// </summary>
            /// <param name="segments">The segments.</param>
            /// <param name="writeCap">if set to <c>true</c> [write cap].</param>
            /// <returns>System.Int32[].</returns>
            /// <exception cref="System.ArgumentException">cone segments must be greater than 2</exception>
            public static int[] GetIndices(int segments,bool writeCap)
            {
                if (segments <= 2) throw new ArgumentException(Localizable.StrConeSegmentsMustBeGreaterThan2);
                // Index count is the body strip plus, with a cap, the cap strip and two extra
                // slots for the stitch between the two strips.
                int[] array = new int[BufferDataGenerator.GetCylinderIndexStripCount(segments) + (writeCap ? BufferDataGenerator.GetCapIndexStripCount(segments) + 2 : 0)];
                int capVtxCt = GetCapVtxCount(segments);

                // Strip between the base ring starting at vertex 0 and the apex ring starting at
                // capVtxCt. Its return value is the number of indices written, used as the stitch
                // position.
                int n = BufferDataGenerator.WriteCylinderIndexStrip(segments, 0, capVtxCt, array, 0);
                if (!writeCap) return array;
                int m = n;
                // Repeating the body's last index and, below, the cap's first index adds
                // degenerate zero-area triangles. These let one triangle strip jump from the body
                // to the cap without drawing anything in between.
                array[m] = array[m - 1];
                n += 2;
                // The cap ring starts after both body rings, at vertex 2 * capVtxCt, matching the
                // layout written by GetVertices.
                n += BufferDataGenerator.WriteCapIndexStrip(segments, 2 * capVtxCt, array, n);
                // Runs after the cap strip is written, because it copies the cap's first index
                // into the second stitch slot.
                array[m + 1] = array[m + 2];
                return array;
            }
        }

        /// <summary>
        /// A cylinder
        /// </summary>
        public static class CylinderGenerator
        {
            /// <summary>
            /// Key holds segments and the mask. Unlike the cone, the cylinder always has both caps.
            /// </summary>
            public static VerticesAndIndices GetOrCreate(FaceList.Format writeMask, int segments)
            {
                string key = $"cylinder {segments},{writeMask.GetShortString()}";
                return PrimitiveGenerator<TVertex>.GetOrCreateGeometry(key, () =>
                new PrimitiveGenerator<TVertex>.VerticesAndIndices(key, GetVertices(writeMask, segments), GetIndices(segments)));
            }
            /// <summary>
            /// Each cap is one ring the size of a body ring.
            /// </summary>
            public static int GetCapVtxCount(int segments)
            {
                return BufferDataGenerator.GetRingVertexCount(segments);
            }

            /// <summary>
            /// The body has a lower and an upper ring, separate from the cap rings, so side
            /// vertices and cap vertices can carry different attributes at the same positions.
            /// </summary>
            public static int GetBodyVtxCount(int segments)
            {
                return 2 * BufferDataGenerator.GetRingVertexCount(segments);
            }

            /// <summary>
            /// Creates cylinder vertices: bottom cap ring, two body rings and top cap ring
            /// </summary>
            /// <param name="writeMask">The write mask.</param>
            /// <param name="segments">The segments.</param>
            /// <returns>TVertex[].</returns>
            /// <exception cref="System.ArgumentException">cylinder segments must be greater than 2</exception>
            public static TVertex[] GetVertices(FaceList.Format writeMask,int segments)
            {
                if (segments <= 2) throw new ArgumentException(Localizable.StrCylinderSegmentsMustBeGreaterThan2);
                // Layout is [bottom cap ring][lower body ring][upper body ring][top cap ring],
                // each GetCapVtxCount(segments) long.
                TVertex[] array = new TVertex[GetBodyVtxCount(segments) + 2 * GetCapVtxCount(segments)];
                // A zero matrix with translation (0,0,-1), paired with Identity for the bottom cap
                // ring, following the same pattern as the cone's cap.
                Matrix matrix = Matrix.Zero;
                matrix.TranslationVector = -Vector3.UnitZ;

                int n = 0;
                n += BufferDataGenerator.WriteRingVertices(segments, array, n, writeMask, Matrix.Identity, matrix);
                n += BufferDataGenerator.WriteRingVertices(segments, array, n, writeMask);
                matrix = Matrix.Identity;
                matrix.TranslationVector = Vector3.UnitZ;
                // The upper body ring uses an identity matrix translated by +UnitZ as its first
                // transform, one unit above the lower body ring written with defaults.
                n += BufferDataGenerator.WriteRingVertices(segments, array, n, writeMask, matrix, Matrix.Identity);
                Matrix matrix2 = Matrix.Zero;
                matrix2.TranslationVector = Vector3.UnitZ;
                // The top cap ring reuses the +UnitZ translated matrix, paired with a zero matrix
                // carrying translation (0,0,1), mirroring the bottom cap's (0,0,-1).
                n += BufferDataGenerator.WriteRingVertices(segments, array, n, writeMask, matrix, matrix2);
                return array;
            }

            /// <summary>
            /// Returns cylinder indices for a triangle strip
            /// </summary>
            /// <param name="segments">The segments.</param>
            /// <returns>The indices of the triangle strip</returns>
            /// <exception cref="System.ArgumentException">cylinder segments must be greater than 2</exception>
            public static int[] GetIndices(int segments)
            {
                if (segments <= 2) throw new ArgumentException(Localizable.StrCylinderSegmentsMustBeGreaterThan2);
                // Two cap strips, one body strip, and two stitches of two slots each.
                int[] array = new int[BufferDataGenerator.GetCylinderIndexStripCount(segments) + 2 * BufferDataGenerator.GetCapIndexStripCount(segments) + 4];
                int n = 0;
                // Bottom cap strip over vertices starting at 0.
                n += BufferDataGenerator.WriteCapIndexStrip(segments, 0, array, n);
                int m = n;
                // Stitch: repeat the bottom cap's last index now, and copy the body's first index
                // into m + 1 once the body strip exists.
                array[m] = array[m - 1];
                n += 2;
                // Body strip joins the lower body ring at ring offset 1 to the upper body ring at
                // ring offset 2.
                n += BufferDataGenerator.WriteCylinderIndexStrip(segments, GetCapVtxCount(segments), 2 * GetCapVtxCount(segments), array, n);
                array[m + 1] = array[m + 2];
                m = n;
                array[m] = array[m - 1];
                n += 2;
                // The top cap ring starts at body count plus one cap, which is ring offset 3.
                n += BufferDataGenerator.WriteCapIndexStrip(segments, GetBodyVtxCount(segments) + GetCapVtxCount(segments), array, n);
                array[m + 1] = array[m + 2];
                return array;
            }

        }

        /// <summary>
        /// An Uv Sphere
        /// </summary>
        public static class UVShpereGenerator
        {
            public static VerticesAndIndices GetOrCreate(FaceList.Format format, int segments)
            {
                // The key's text differs from the geodesic sphere's key, so the two sphere kinds
                // never share cache entries.
                string key = $"UI sphere {segments},{format.GetShortString()}";
                return PrimitiveGenerator<TVertex>.GetOrCreateGeometry(key, () =>
                new PrimitiveGenerator<TVertex>.VerticesAndIndices(key, GetVertices(format,segments), GetIndices(segments)));
            }

            public static TVertex[] GetVertices(FaceList.Format format, int segments)
            {
                if (segments <= 2) throw new ArgumentException(Localizable.StrSphereSegmentsMustBeGreaterThan2);
                // Twice as many divisions around the axis as from pole to pole. For example,
                // segments = 3 gives 6 longitude steps of 60° and 3 latitude steps of 60°.
                int segLat = 2 * segments;
                // Inner rings i = 1..segments-1 each have segLat+1 vertices, because the seam
                // column is duplicated. Each pole gets segLat separate vertices. For segments = 3:
                // 2*7 + 2*6 = 26 vertices.
                TVertex[] vertices = new TVertex[(segLat + 1) * (segments - 1) + 2 * segLat];

                int vind = 0;
                bool calcNormals = format.HasFlag(FaceList.Format.Normal);
                bool calcTexCoords = format.HasFlag(FaceList.Format.TexCoord);
                // Tangents are only written when texture coordinates are also requested.
                bool calcTangents = calcTexCoords && format.HasFlag(FaceList.Format.Tangent);
                // Bottom pole: one vertex per longitude slice, all at (0,0,-0.5). Each sits at the
                // slice's centre u, (j0 + 0.5) / segLat, so a cap triangle maps to the middle of
                // its slice instead of a single shared u.
                for (int j0 = 0; j0 < segLat; j0++)
                {
                    vertices[vind].Position = new Vector3(0, 0, -0.5f);
                    if (calcNormals) vertices[vind].Normal = -Vector3.UnitZ;
                    if (calcTexCoords) vertices[vind].TextureCoord = new Vector2((j0 + 0.5f) / segLat, 0);
                    if (calcTangents)
                    {
                        // The pole tangent and bitangent follow the slice's centre angle, so each
                        // pole copy matches the direction of the slice it belongs to.
                        double angle = 2 * PI * j0 / segLat;
                        float cos = (float)Cos(angle), sin = (float)Sin(angle);
                        vertices[vind].Tangent = new Vector3(-sin, cos, 0);
                        Vector3 v = new Vector3(cos, sin, 0);
                        v.Normalize();
                        vertices[vind].BiTangent = v;

                    }
                    vind++;
                }
                for (int i = 1; i < segments; i++)
                {
                    // theta runs from -90° upward in steps of 180°/segments. For segments = 3,
                    // ring 1 is at -30° and ring 2 is at +30°.
                    double theta = i * PI / segments - PI / 2;
                    float cosTheta = (float)System.Math.Cos(theta), sinTheta = (float)System.Math.Sin(theta);
                    // j runs to segLat inclusive. The last vertex repeats the first position with
                    // u = 1 instead of 0, so the texture does not wrap backwards across the seam.
                    for (int j = 0; j <= segLat; j++)
                    {
                        double phi = 2 * PI * j / segLat;
                        float cosPhi = (float)System.Math.Cos(phi), sinPhi = (float)System.Math.Sin(phi);

                        Vector3 v = new Vector3(cosPhi * cosTheta, sinPhi * cosTheta, sinTheta);
                        v.Normalize();
                        // Positions lie on a sphere of radius 0.5, and the unit vector doubles as
                        // the normal.
                        vertices[vind].Position = v * 0.5f;
                        if (calcNormals) vertices[vind].Normal = v;
                        if (calcTexCoords)
                            vertices[vind].TextureCoord =
                                    new Vector2((float)j / segLat, (float)i / segments);
                        if (calcTangents)
                        {
                            vertices[vind].Tangent = new Vector3(-sinPhi, cosPhi, 0);
                            // The bitangent is the derivative of position with respect to theta,
                            // pointing toward +Z along the meridian.
                            v = new Vector3(-sinTheta * cosPhi, -sinTheta * sinPhi, cosTheta);
                            v.Normalize();
                            vertices[vind].BiTangent = v;
                        }
                        vind++;
                    }
                }
                // Top pole copies at (0,0,0.5) with v = 1. Their bitangent points along -(cos,
                // sin) toward the pole, mirroring the bottom pole's outward direction.
                for (int j0 = 0; j0 < segLat; j0++)
                {
                    vertices[vind].Position = new Vector3(0, 0, 0.5f);
                    if (calcNormals) vertices[vind].Normal = Vector3.UnitZ;
                    if (calcTexCoords) vertices[vind].TextureCoord = new Vector2((j0 + 0.5f) / segLat, 1);
                    if (calcTangents)
                    {
                        double angle = 2 * PI * j0 / segLat;
                        float cos = (float)Cos(angle), sin = (float)Sin(angle);
                        vertices[vind].Tangent = new Vector3(-sin, cos, 0);
                        Vector3 v = new Vector3(-cos, -sin, 0);
                        v.Normalize();
                        vertices[vind].BiTangent = v;

                    }
                    vind++;
                }

                return vertices;
            }


            public static int[] GetIndices(int segments)
            {
                if (segments <= 2) throw new ArgumentException(Localizable.StrSphereSegmentsMustBeGreaterThan2);
                int segLat = 2 * segments;
                // segLat triangles per polar cap plus 2*segLat per band between inner rings:
                // 3*segLat + 6*segLat*(segments-2) + 3*segLat = 6*segLat*(segments-1). For
                // segments = 3 that is 108.
                int[] indices = new int[6 * segLat * (segments - 1)];

                int vertVStart = 0;
                // vertVStart walks the lower row and vertVNext the upper row. At first these are
                // the bottom pole copies and ring 1, which starts at index segLat.
                int vertVNext = segLat;
                int iind = 0;
                for (int j0 = 0; j0 < segLat; j0++)
                {
                    // Each bottom cap triangle uses its own pole copy j0 together with ring
                    // vertices j0 and j0+1.
                    indices[iind++] = vertVNext++;
                    indices[iind++] = vertVStart++;
                    indices[iind++] = vertVNext;
                }
                // Skips ring 1's duplicated seam vertex so vertVNext lands on the start of ring 2.
                // vertVStart is already at ring 1's start.
                vertVNext++;
                for (int i = 2; i < segments; i++)
                {
                    // Each quad between two rings becomes two triangles sharing the diagonal from
                    // vertVStart+1 to vertVNext.
                    for (int j = 0; j < segLat; j++)
                    {
                        indices[iind++] = vertVStart++;
                        indices[iind++] = vertVStart;
                        indices[iind++] = vertVNext;

                        indices[iind++] = vertVNext++;
                        indices[iind++] = vertVStart;
                        indices[iind++] = vertVNext;

                    }
                    // After segLat steps both cursors sit on their ring's seam duplicate. Stepping
                    // once more moves them to the start of the next ring pair.
                    vertVNext++;
                    vertVStart++;
                }
                // On entry vertVStart is the last inner ring and vertVNext is the first top pole
                // copy. Each top triangle uses its own pole copy.
                for (int i = 0; i < segLat; i++)
                {
                    indices[iind++] = vertVNext++;
                    indices[iind++] = vertVStart++;
                    indices[iind++] = vertVStart;
                }
                vertVStart++;


                return indices;
            }
        }


        /// <summary>
        /// Base solid that GeoSphere subdivides. The choice sets the starting triangle count (4, 8
        /// or 20), and each subdivision pass multiplies it by 4.
        /// </summary>
        public enum StartPolyhedron
        {
            Tetrahedron = 0,
            Octahedron, 
            Icosahedron,

        };

        /// <summary>
        /// A geodesic sphere
        /// </summary>
        public static class GeoShpereGenerator
        {
            /// <summary>
            /// The key includes the base solid, so the same segment count on different solids gives
            /// different meshes. Here segments is the number of subdivision passes, not a ring
            /// count.
            /// </summary>
            public static VerticesAndIndices GetOrCreate(FaceList.Format format, int segments, StartPolyhedron startFigure=StartPolyhedron.Icosahedron)
            {
                string key = $"Ico sphere {segments},{format.GetShortString()},{startFigure}";
                return PrimitiveGenerator<TVertex>.GetOrCreateGeometry(key, () =>
                {
                    GeoSphere geoSphere = new GeoSphere(format, segments,startFigure);
                    return new PrimitiveGenerator<TVertex>.VerticesAndIndices(key, geoSphere.Vertices.ToArray(), geoSphere.Indices.ToArray());
                });
            }

            /// <summary>
            /// The six unit axis points. These tables do not need unit length, because AddVertex
            /// normalizes every input vector.
            /// </summary>
            private static readonly Vector3[] OctahedronVertices =
            {
                new Vector3(0, 1, 0),
                new Vector3(0, 0, 1),
                new Vector3(1, 0, 0),
                new Vector3(0, 0, -1),
                new Vector3(-1, 0, 0),
                new Vector3(0, -1, 0),
            };

            private static readonly int[] OctahedronIndices =
            {
                0, 1, 2,
                0, 2, 3,
                0, 3, 4,
                0, 4, 1,
                5, 1, 4,
                5, 4, 3,
                5, 3, 2,
                5, 2, 1,
            };
            /// <summary>
            /// 1/√2. With it, the four points below are equally spaced on a sphere of radius √1.5,
            /// the vertices of a regular tetrahedron.
            /// </summary>
            private static readonly float cT = (float)(1.0 / System.Math.Sqrt(2.0));
            private static readonly Vector3[] TetrahedronVertices =
            {
                new Vector3(cT, 1, 0),
                new Vector3(cT, -1, 0),
                new Vector3(-cT, 0, -1),
                new Vector3(-cT, 0, 1),
            };

            private static readonly int[] TetrahedronIndices =
            {
                0, 1, 2,
                0, 2, 3,
                0, 3, 1,
                1, 3, 2,
            };

            /// <summary>
            /// The golden ratio φ. The cyclic permutations of (±1, ±φ, 0) below are the twelve
            /// vertices of a regular icosahedron.
            /// </summary>
            private static readonly float cI = (float)((1 + System.Math.Sqrt(5.0)) / 2.0);
            private static readonly Vector3[] IcosahedronVertices =
            {
                new Vector3(1, cI, 0) ,
                new Vector3(-1,  cI, 0 ),
                new Vector3(1, -cI, 0),
                new Vector3(-1,  -cI, 0 ),
                new Vector3(0, 1,  cI),
                new Vector3(0,  -1,   cI ),
                new Vector3(0,  1,  -cI ) ,
                new Vector3(0,  -1,  -cI),
                new Vector3(cI, 0, 1),
                new Vector3(cI, 0, -1),
                new Vector3(-cI,0, 1 ),
                new Vector3( -cI,0, -1 ),
                                    
            };
           
            private static readonly int[] IcosahedronIndices =
            {
                0,  1,  4,
                0,  4,  8,
                0,  8,  9,
                0,  9,  6,
                0,  6,  1,
                1,  6,  11,
                1,  11, 10,
                1,  10, 4,
                4,  10, 5,
                4,  5,  8,
                6,  9,  7,
                6, 7, 11,
                2,  5, 3,
                2, 8, 5,
                2, 9, 8,
                2, 7, 9,
                2, 3, 7,
                3, 5, 10,
                3, 10,11,
                3, 11,7
            };

            /// <summary>
            /// Builds the subdivided sphere in its constructor. It subdivides the base solid, then,
            /// only if texture coordinates are requested, re-indexes triangles along the texture
            /// seam and splits shared pole vertices. Vertices and Indices expose the final lists.
            /// </summary>
            private class GeoSphere
            {
                private const float radius = 0.5f;
                /// <summary>
                /// Equal to single-precision machine epsilon, 2^-23. It is the tolerance for every
                /// near-zero test in this class.
                /// </summary>
                private const float XMVectorSplatEpsilon = 1.1920929e-07f;

                public IEnumerable<int> Indices => indexList;
                public IEnumerable<TVertex> Vertices => vertices;
                private List<int> indexList;
                private List<TVertex> vertices;
                private readonly bool calcNormals;
                private readonly bool calcTexCoords;
                private readonly bool calcTangents;
                public GeoSphere(FaceList.Format format,int tessellation,StartPolyhedron startFigure)
                {
                    indexList = new List<int>();
                    vertices = new List<TVertex>();
                    // subdividedEdges maps an undirected edge to its midpoint vertex.
                    // primeMeridianCounterparts maps a seam vertex to its u = 0 duplicate.
                    subdividedEdges=new Dictionary<UndirectedEdge, int>();
                    primeMeridianCounterparts=new Dictionary<int, int>();

                    calcNormals = format.HasFlag(FaceList.Format.Normal);
                    calcTexCoords=format.HasFlag(FaceList.Format.TexCoord);
                    calcTangents = calcTexCoords&&format.HasFlag(FaceList.Format.Tangent);

                    switch(startFigure)
                    {
                        case StartPolyhedron.Tetrahedron:
                            AddVertices(TetrahedronVertices);
                            indexList.AddRange(TetrahedronIndices);
                            break;

                        case StartPolyhedron.Octahedron:
                            AddVertices(OctahedronVertices);
                            indexList.AddRange(OctahedronIndices);
                            break;

                        case StartPolyhedron.Icosahedron:
                            AddVertices(IcosahedronVertices);
                            indexList.AddRange(IcosahedronIndices);
                            break;

                        default:
                            throw new ArgumentException(nameof(startFigure));
                    }

                    // Each pass replaces every triangle with four, using edge midpoints pushed out
                    // to the sphere. With an icosahedron: 20, 80, 320 triangles, and 12, then 42
                    // vertices after one pass (12 + 30 edges).
                    for (int i = 0; i < tessellation; i++)
                    {
                        List<int> newIndexList = new List<int>();
                        // Clearing the cache each pass keeps midpoints from earlier passes out of
                        // the lookup. Within a pass, the two triangles sharing an edge still get
                        // the same midpoint index.
                        subdividedEdges.Clear();
                        int triangleCount = indexList.Count / 3;
                        for (int j = 0; j < triangleCount; j++)
                        {
                            int i0 = indexList[j * 3];
                            int i1 = indexList[j * 3 + 1];
                            int i2 = indexList[j * 3 + 2];

                            DivideEdge(i0, i1, out int a);
                            DivideEdge(i1, i2, out int b);
                            // The third midpoint is requested as (i0,i2), but UndirectedEdge
                            // ignores order, so a neighbour asking for (i2,i0) reuses it.
                            DivideEdge(i0, i2, out int c);

                            // The four children are: three corner triangles (i0,a,c), (c,b,i2),
                            // (a,i1,b) and the centre triangle (c,a,b), all in the parent's
                            // rotational order.
                            newIndexList.Add(i0);
                            newIndexList.Add(a);
                            newIndexList.Add(c);

                            newIndexList.Add(c);
                            newIndexList.Add(b);
                            newIndexList.Add(i2);

                            newIndexList.Add(c);
                            newIndexList.Add(a);
                            newIndexList.Add(b);

                            newIndexList.Add(a);
                            newIndexList.Add(i1);
                            newIndexList.Add(b);
                        }
                        indexList.Clear();
                        indexList.AddRange(newIndexList);

                    }
                    // Without texture coordinates no seam or pole handling is needed, so the
                    // subdivided mesh is returned as-is.
                    if (!calcTexCoords)
                        return;
                    //texturing

                    //1. Seam: seam vertices
                    int nseam = vertices.Count;
                    // Both bounds are captured before the loop. Vertices and triangles appended
                    // during seam handling are therefore never treated as seam candidates or
                    // rescanned.
                    int slen = indexList.Count;
                    // AddVertex gives points with y ≈ 0 and x < 0 a longitude of ±π, so they can
                    // carry u = 1. Triangles that join such a vertex to vertices with u < 0.5
                    // would interpolate across the whole texture. Those triangles are redirected
                    // to u = 0 duplicates.
                    for (int sind = 0; sind < nseam; sind++)
                    {
                        if (IsOnPrimeMeridian(sind))
                        {
                            for (int index = 0; index < slen; index += 3)
                            {
                                int vert0 = indexList[index];
                                int vert1 = indexList[index + 1];
                                int vert2 = indexList[index + 2];
                                //rotate so that the seam vertex comes first
                                if (vert0 != sind)
                                {
                                    // A cyclic rotation keeps the triangle's winding while putting
                                    // the seam vertex in slot 0, so the cases below only need to
                                    // inspect slots 1 and 2.
                                    if (vert1 == sind)
                                    {
                                        indexList[index] = vert1;
                                        indexList[index + 1] = vert2;
                                        indexList[index + 2] = vert0;
                                        vert1 = vert2;
                                        vert2 = vert0;
                                        vert0 = sind;
                                    }
                                    else if (vert2 == sind)
                                    {
                                        indexList[index] = vert2;
                                        indexList[index + 1] = vert0;
                                        indexList[index + 2] = vert1;
                                        vert2 = vert1;
                                        vert1 = vert0;
                                        vert0 = sind;
                                    }
                                    else
                                        continue;

                                }

                                // A vertex counts as left when its u is below 0.5, the side that
                                // must meet the seam at u = 0 instead of u = 1.
                                bool isVert1Left = Abs(vertices[vert1].TextureCoord.X) < 0.5f;
                                bool isVert2Left = Abs(vertices[vert2].TextureCoord.X) < 0.5f;
                                if (isVert1Left || isVert2Left)
                                {
                                    // When no edge of the triangle crosses to the right side,
                                    // swapping the seam corner for its u = 0 duplicate is enough.
                                    // A pole counts as neutral because the pole pass below sets
                                    // its u separately.
                                    if (isVert1Left && isVert2Left || isVert1Left && IsPole(vert2) || isVert2Left && IsPole(vert1))
                                    {//the other vertices are left of the seam or a pole
                                        indexList[index] = GetPMVertexCountepart(sind);

                                    }
                                    else if (isVert1Left && IsOnPrimeMeridian(vert2))
                                    {
                                        // Two seam corners: the triangle is handled only when the
                                        // other seam vertex has the higher index. Both seam
                                        // corners then switch to their duplicates together.
                                        if (vert2 > vert0)
                                        {
                                            indexList[index] = GetPMVertexCountepart(vert0);
                                            indexList[index + 2] = GetPMVertexCountepart(vert2);
                                        }
                                    }
                                    else if (isVert2Left && IsOnPrimeMeridian(vert1))
                                    {
                                        if (vert1 > vert0)
                                        {
                                            indexList[index] = GetPMVertexCountepart(vert0);
                                            indexList[index + 1] = GetPMVertexCountepart(vert1);
                                        }
                                    } else
                                        //"regular" triangle: split it at the midpoint of the edge crossing the seam

                                    {
                                        // Here one of vert1 and vert2 is left and the other is
                                        // right, so their edge crosses the seam. It is split at a
                                        // cached midpoint, keeping the original index for the
                                        // right part and a u = 0 duplicate for the left part,
                                        // unless the midpoint is a pole.
                                        DivideEdge(vert1, vert2, out int newVertIndex);
                                        int newVertLmIndex = IsPole(newVertIndex) ? newVertIndex : GetPMVertexCountepart(newVertIndex);
                                        if (isVert1Left)
                                        {
                                            //add the left sided triangle
                                            indexList.Add(GetPMVertexCountepart(vert0));
                                            // The new left triangle (seam duplicate, left vertex,
                                            // left-side midpoint), while the original triangle is
                                            // narrowed to its right part by swapping vert1 for the
                                            // midpoint.
                                            indexList.Add(vert1);
                                            indexList.Add(newVertLmIndex);

                                            indexList[index + 1] = newVertIndex;
                                        }
                                        else
                                        {
                                            //add the left sided triangle
                                            indexList.Add(GetPMVertexCountepart(vert0));
                                            // The mirrored case: the left triangle keeps vert2,
                                            // and the original drops vert2 for the midpoint.
                                            indexList.Add(newVertLmIndex);
                                            indexList.Add(vert2);

                                            indexList[index + 2] = newVertIndex;
                                        }

                                        //find the neighbouring triangle sharing the edge vert1-vert2
                                        for (int index2 = 0; index2 < slen; index2 += 3)
                                        {
                                            if (index2 == index)
                                                continue;

                                            int v0 = indexList[index2];
                                            int v1 = indexList[index2 + 1];
                                            int v2 = indexList[index2 + 2];

                                            if (!(v0 == vert1 || v1 == vert1 || v2 == vert1))
                                                continue;
                                            if (!(v0 == vert2 || v1 == vert2 || v2 == vert2))
                                                continue;


                                            // Finds the neighbour's third vertex. If slots 1 and 2
                                            // hold the shared pair, it is slot 0. If slots 0 and 2
                                            // hold it, slot 1. Otherwise slot 2.
                                            int oppInd = v1 == vert1 && v2 == vert2 ? index2 :
                                                v1 == vert2 && v2 == vert1 ? index2 :
                                                v0 == vert1 && v2 == vert2 || v0 == vert2 && v2 == vert1 ? index2 + 1 : index2 + 2;

                                            int oppVert = indexList[oppInd];
                                            int oppVert_lm = IsOnPrimeMeridian(oppVert) ?
                                                GetPMVertexCountepart(oppVert) : oppVert;
                                            if (isVert1Left)
                                            {
                                                // The neighbour's copy of the left vertex becomes
                                                // the midpoint. The appended triangle covers the
                                                // left part with the opposite corner's u = 0
                                                // duplicate when that corner lies on the seam.
                                                int toSubstInd = v0 == vert1 ? index2 :
                                                    v1 == vert1 ? index2 + 1 : index2 + 2;
                                                //add the new triangle
                                                indexList.Add(oppVert_lm);
                                                indexList.Add(newVertLmIndex);
                                                indexList.Add(vert1);

                                                //subst old one
                                                indexList[toSubstInd] = newVertIndex;
                                            }
                                            else
                                            {
                                                int toSubstInd = v0 == vert2 ? index2 :
                                                    v1 == vert2 ? index2 + 1 : index2 + 2;
                                                //add the new triangle
                                                indexList.Add(oppVert_lm);
                                                indexList.Add(vert2);
                                                indexList.Add(newVertLmIndex);

                                                //subst old one
                                                indexList[toSubstInd] = newVertIndex;

                                            }

                                            break;
                                        }
                                    }




                                }
                            }
                        }

                    }

                    //2. Pole vertices fix
                    for (int j = 0; j < vertices.Count; j++)
                    {
                        if (!IsPole(j))
                            continue;
                        //split the triangles sharing the pole vertex:
                        //each triangle after the first gets its own copy of the pole vertex
                        var vt = vertices[j];
                        // The first triangle that uses the pole updates the original vertex in
                        // place. Later ones append vt as a new vertex and redirect their slot to
                        // it. The loop bound grows as vertices are added, so appended poles are
                        // revisited, but each sits in one triangle and just gets the same u again.
                        bool first = true;
                        for (int i = 0; i < indexList.Count; i += 3)
                        {
                            int indj;

                            int indjm1;
                            int indjm2;


                            // indjm1 and indjm2 are the two other corners, taken in rotational
                            // order. Only their u values are used.
                            if (indexList[i] == j)
                            {
                                indj = i;
                                indjm1 = indexList[i + 1];
                                indjm2 = indexList[i + 2];

                            }
                            else if (indexList[i + 1] == j)
                            {
                                indj = i + 1;
                                indjm1 = indexList[i + 2];
                                indjm2 = indexList[i];

                            }
                            else if (indexList[i + 2] == j)
                            {
                                indj = i + 2;
                                indjm1 = indexList[i];
                                indjm2 = indexList[i + 1];

                            }
                            else
                                continue;

                            var xm1 = vertices[indjm1].TextureCoord.X;
                            var xm2 = vertices[indjm2].TextureCoord.X;

                            // Example: corners with u = 0.2 and 0.3 give this pole copy u = 0.25.
                            // v stays at the pole's value.
                            vt.TextureCoord = new Vector2((xm1 + xm2) * 0.5f, vt.TextureCoord.Y);

                            if (!first)
                            {
                                indexList[indj] = vertices.Count;
                                vertices.Add(vt);
                            }
                            else
                            {
                                vertices[j] = vt;
                                first = false;
                            }

                        }


                    }

                }

                /// <summary>
                /// A pole is any vertex on the Z axis within epsilon, checked by position only.
                /// </summary>
                private bool IsPole(int index)
                {
                    Vector3 v = vertices[index].Position;
                    return (AreNear(v.X, 0)) && (AreNear(v.Y, 0));
                }
                /// <summary>
                /// Seam vertices are those with y ≈ 0 and u ≈ 1. Vertices with u ≈ 0 on the same
                /// line are not treated as seam vertices.
                /// </summary>
                private bool IsOnPrimeMeridian(int index)
                {
                    return  (AreNear(vertices[index].Position.Y, 0)) && (AreNear(vertices[index].TextureCoord.X, 1));
                }

                private static bool AreNear(float value1,float value2)
                {
                    return MathUtil.WithinEpsilon(value1, value2, XMVectorSplatEpsilon);
                }

                /// <summary>
                /// Returns the index of the vertex's u = 0 duplicate, appending it with the same v
                /// on first request. Later calls return the cached index, so every triangle
                /// redirected at one seam vertex shares one duplicate.
                /// </summary>
                private int GetPMVertexCountepart(int index)
                {
                    if (primeMeridianCounterparts.ContainsKey(index))
                        return primeMeridianCounterparts[index];
                    int returnValue = vertices.Count;
                    var vt = vertices[index];
                    vt.TextureCoord = new Vector2(0f, vt.TextureCoord.Y);
                    vertices.Add(vt);
                    primeMeridianCounterparts[index] = returnValue;
                    return returnValue;
                }

                private void AddVertex(Vector3 vertexValue)
                {
                    // Every input is projected onto the sphere here. This lets the base tables and
                    // the chord midpoints from DivideEdge be of any length.
                    Vector3 vec = vertexValue;
                    // Scale vertex by radius.
                    vec.Normalize();
                    Vector3 v = vec* 0.5f;

                    // Calculate texture coordinates for this vertex.
                    float longitude = (float)System.Math.Atan2(vec.Y, vec.X);
                    // longitude lies in [-π, π] and latitude in [0, π], measured from +Z.
                    float latitude = (float)System.Math.Acos(vec.Z);

                    // Maps longitude to u in [0, 1], and latitude to v with v = 0 at +Z. Example:
                    // (-1,0,0) gives atan2(0,-1) = π, so u = 1 and v = 0.5, a seam vertex.
                    float utex = (float)(longitude / (2.0 * PI) + 0.5);
                    float vtex = (float)(latitude / PI);

                    TVertex vt = new TVertex();

                    vt.Position = v;
                    if (calcNormals) vt.Normal = vec;
                    if (calcTexCoords)
                    {
                        vt.TextureCoord = new Vector2(utex, vtex);
                        if (calcTangents)
                        {
                            float cosLatitude = (float)System.Math.Cos(latitude);
                            float sinLatitude = (float)System.Math.Sin(latitude);

                            float cosLongitude = (float)System.Math.Cos(longitude);
                            float sinLongitude = (float)System.Math.Sin(longitude);
                            // Tangent is the eastward direction at this longitude. Bitangent is
                            // the direction of increasing latitude angle, that is, pointing away
                            // from +Z.
                            vt.Tangent = new Vector3(
                                -sinLongitude,
                                cosLongitude,
                                0
                                );
                            Vector3 v2 = new Vector3(
                               -cosLatitude * cosLongitude,
                               -cosLatitude * sinLongitude,
                               sinLatitude
                                );
                            v2.Normalize();
                            vt.BiTangent = v2;
                        }
                    }
                    vertices.Add(vt);
                }
                private void AddVertices(IEnumerable<Vector3> vertices)
                {
                    foreach (var vt in vertices)
                    {
                        AddVertex(vt);
                    }
                }

                //index caching helper
                private Dictionary<UndirectedEdge, int> subdividedEdges;
                private Dictionary<int, int> primeMeridianCounterparts;
                /// <summary>
                /// Returns the midpoint vertex of edge (i0,i1), creating it through AddVertex when
                /// absent. The chord midpoint lies inside the sphere and is pushed back out to
                /// radius 0.5. The index is cached so both adjacent triangles reuse it.
                /// </summary>
                private void DivideEdge(int i0, int i1, out int newIndex)
                {
                    var unOriEdge = new UndirectedEdge(i0, i1);
                    if (!subdividedEdges.TryGetValue(unOriEdge, out newIndex))
                    {

                        var newPos = (vertices[i0].Position + vertices[i1].Position) * 0.5f;
                        newIndex = vertices.Count;
                        AddVertex(newPos);
                        subdividedEdges[unOriEdge] = newIndex;
                    }
                }

            }

            /// <summary>
            /// Edge key that ignores direction. The constructor stores the larger index first, so
            /// (3,7) and (7,3) compare and hash equal.
            /// </summary>
            private struct UndirectedEdge : IEquatable<UndirectedEdge>
            {
                public readonly int Item1;
                public readonly int Item2;

                public UndirectedEdge(int item1, int item2)
                {
                    Item1 = Max(item1, item2);
                    Item2 = Min(item1, item2);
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
                        // Combines the two ordered fields. unchecked lets the multiplication wrap
                        // on overflow instead of throwing in a checked context.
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
        }

        /// <summary>
        /// Cached mesh plus the keys under which its vertex and index buffers are stored. The "vb "
        /// and "ib " prefixes keep the two buffer keys distinct while both derive from one geometry
        /// key.
        /// </summary>
        public struct VerticesAndIndices:IVerticesAccessor
        {
            public readonly string VertexBufferKey;
            public readonly string IndexBufferKey;
            public readonly TVertex[] Vertices;
            public readonly int[] Indices;

            public VerticesAndIndices(string key, TVertex[] vertices, int[] indices)
            {
                VertexBufferKey= "vb " +key;
                Vertices = vertices;
                IndexBufferKey = "ib " + key;
                Indices = indices;
            }
            /// <summary>
            /// Count and the indexer expose only the vertices. Indices are reached through the
            /// field.
            /// </summary>
            public int Count => Vertices.Length;

            public IVertexAccessor this[int index] => Vertices[index];
        }
    }
}
