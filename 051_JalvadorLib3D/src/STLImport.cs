/*
 * Loads an STL file, binary or ASCII, into a Mesh. The format comes from Options.is_binary when
 * set; otherwise it is detected from the 80-byte header. The binary path reads fixed-size records.
 * The text path feeds tokens through a Progress state machine and also accepts bare vertex lines.
 * Both paths fill a flat point list (three per triangle) and a per-facet normal list. These are
 * then either merged into shared vertices with averaged normals through a KD tree, or kept per
 * corner with one normal per facet. Option hooks run in order: header, text lines, then the
 * finished mesh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SharpDX;

namespace Jalvador.Lib3D {
    /// <summary>Import model data from an STL file.</summary>
    public class STLImport {
        private const int sizeOfInt = 4;
        private const int sizeOfFloat = 4;
        private const int headerSize = 80;
        /// <summary>
        /// 84 bytes: the 80-byte header followed by the 32-bit triangle count.
        /// </summary>
        private const int headerAndTriCount = headerSize + sizeOfInt;
        /// <summary>
        /// 50 bytes per record: a normal and three vertices of three floats each, plus a 2-byte
        /// attribute.
        /// </summary>
        private const int triangleSize = 4 * 3 * sizeOfFloat + 2;
        const string solid = "solid";

        /// <summary>
        /// Only spaces and tabs split tokens.
        /// </summary>
        private static char[] splitChars = new char[] { ' ', '\t' };

        public class Options {
            /// <summary>
            /// Null asks FromSTL to detect the format from the header.
            /// </summary>
            public bool? is_binary;
            public bool group_vertices;

            /// <summary>
            /// Receives the raw 80 header bytes before the triangle count is read.
            /// </summary>
            public virtual void ParseBinaryHeader(byte[] header) {
            }
            /// <summary>Parse a line of the input file as a text.</summary>
            /// <param name="progress">Current parsing progress.</param>
            /// <param name="tokens">Input line split into tokens.</param>
            /// <returns>Return <c>true</c> if the line is handles, or <c>false</c>
            /// for internal parser to handle it.</returns>
            public virtual bool ParseTextLine(Progress progress, string[] tokens) {
                // The default handles nothing, so every line goes to the built-in parser.
                return false;
            }
            public virtual void PostProcessMesh(Mesh mesh) {
            }
        }
        /// <summary>
        /// Text parser states, each naming the keyword or part most recently consumed. vertex_only
        /// marks a file made of bare "vertex x y z" lines with no facet structure.
        /// </summary>
        public enum Progress {
            solid = 0,
            vertex_only = 1,
            facet,
            normal,
            outer,
            loop,
            vertex,
            endloop,
            endfacet,
            endsolid,
        }

        /// <summary>
        /// A position plus a normal, stored in the KD tree. Being a class, grid[t] returns the
        /// stored object, so the normal sums added during merging land in the tree's own entry.
        /// </summary>
        private class PaN {
            public float px, py, pz, nx, ny, nz;

            public PaN(Vector3 vertex, Vector3 normal) {
                px = vertex.X; py = vertex.Y; pz = vertex.Z;
                nx = normal.X; ny = normal.Y; nz = normal.Z;
            }
        }

        static System.Func<PaN, int, float> bs;

        /// <summary>
        /// options may be null; every use goes through ?. or a null check.
        /// </summary>
        public static Mesh FromSTL(string fileName, STLImport.Options options, List<string> problemLog) {
            List<Vector3> points;
            List<Vector3> normals;
            string solid_name = null;

            bool? is_binary = options?.is_binary;
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read)) {
                var bytes = stream.Length;
                var header = new byte[headerSize];
                int lineNum;

                // The header is read for both formats; the text path later rewinds to position 0.
                stream.Read(header, 0, headerSize);
                if (is_binary == null) {
                    // A file of at least 84 bytes counts as binary unless "solid" (any case)
                    // appears after nothing but leading whitespace. For "  SOLID x", i = 0 and 1
                    // fail the match but are spaces, and i = 2 matches, giving text. For "xsolid",
                    // i = 0 fails on a non-space and the loop stops, giving binary. Files under 84
                    // bytes are treated as text.
                    if (bytes >= headerAndTriCount) {
                        is_binary = true;
                        // Stopping at headerSize - j keeps i + k inside the 80 header bytes.
                        for (int i = 0, j = solid.Length; i < headerSize - j; i ++) {
                            int k = 0;
                            while (k < j &&
                                char.ToLower((char)header[i + k]) == solid[k])
                                k++;
                            if (k == j) {
                                is_binary = false;
                                break;
                            }
                            if (!char.IsWhiteSpace((char)header[i]))
                                break;
                        }
                    } else
                        is_binary = false;
                }

                if (is_binary == true) {
                    options?.ParseBinaryHeader(header);
                    // The reader continues right after the header, so the first value read is the
                    // triangle count.
                    using (var reader = new BinaryReader(stream)) {
                        int count = reader.ReadInt32();
                        // The file size bounds the count; for example, 584 bytes allow (584 - 84)
                        // / 50 = 10 records. A larger stored count throws, while a smaller one is
                        // accepted and trailing bytes are ignored.
                        long triangleCount = (bytes - headerAndTriCount) / triangleSize;
                        if (triangleCount < count)
                            throw new System.ApplicationException(Jalvador.Lib3D.Properties.Localizable.StrBinarySTLReaderErrorIncorrectNumberOfTriangles);

                        points = new List<Vector3>(count * 3);
                        normals = new List<Vector3>(count);
                        for (int i = 0; i < count; i ++) {
                            // Each record stores its normal first, then three vertices, then the
                            // attribute word discarded below.
                            normals.Add(new Vector3(
                                reader.ReadSingle(),
                                reader.ReadSingle(),
                                reader.ReadSingle()
                                ));
                            points.Add(new Vector3(
                                reader.ReadSingle(),
                                reader.ReadSingle(),
                                reader.ReadSingle()
                                ));
                            points.Add(new Vector3(
                                reader.ReadSingle(),
                                reader.ReadSingle(),
                                reader.ReadSingle()
                                ));
                            points.Add(new Vector3(
                                reader.ReadSingle(),
                                reader.ReadSingle(),
                                reader.ReadSingle()
                                ));
                            reader.ReadUInt16();
                        }
                    }
                } else {
                    // The file size gives only an initial capacity estimate; the lists grow past
                    // it as needed.
                    int _lineBytes = (int)bytes / 90;
                    points = new List<Vector3>(_lineBytes * 3);
                    normals = new List<Vector3>(_lineBytes);

                    // In the solid state, position is 0 before the header line and 1 after it. In
                    // the normal and vertex states, it counts the floats read so far (0 to 3).
                    Progress progress = Progress.solid;
                    int position = 0;
                    var floats = new float[3];
                    int vertexPos = 0;

                    stream.Position = 0;
                    using (var reader = new StreamReader(stream)) {
                        string line = string.Empty;

                        // Line numbers start at 1 and count blank lines, so error messages match
                        // the file as a text editor shows it.
                        for (lineNum = 1; !reader.EndOfStream; lineNum ++) {
                            line = reader.ReadLine();
                            if (string.IsNullOrWhiteSpace(line))
                                continue;
                            var splitLine = line.Split(splitChars, System.StringSplitOptions.RemoveEmptyEntries);
                            // A subclass hook gets the first look; returning true skips the line
                            // entirely.
                            if (options?.ParseTextLine(progress, splitLine) == true)
                                continue;

                            var token = splitLine[0];
                            // The first non-blank line must start with "solid". Its remaining
                            // text, from the second token on, becomes the mesh name, so "solid my
                            // part" gives "my part".
                            if (progress == Progress.solid && position == 0) {
                                if (!string.Equals(token, solid, System.StringComparison.InvariantCultureIgnoreCase))
                                    throw GetUnexpectedTokenException(fileName, lineNum, splitLine[0], solid);
                                if (splitLine.Length > 1)
                                    solid_name = line.Substring(line.IndexOf(splitLine[1]));
                                position = 1;
                                continue;
                            }
                            // endsolid is accepted right after the header, after a finished facet,
                            // or after bare vertices; anywhere else it throws. A name on it must
                            // equal the header name. A bare endsolid skips that check.
                            if (string.Equals(token, @"endsolid", System.StringComparison.InvariantCultureIgnoreCase)) {
                                switch (progress) {
                                case Progress.solid:
                                case Progress.endfacet:
                                case Progress.vertex_only:
                                    break;
                                default:
                                    throw GetException(fileName, lineNum, Jalvador.Lib3D.Properties.Localizable.StrUnexpectedTokenEndsolid);
                                }
                                progress = Progress.endsolid;
                                if (splitLine.Length > 1 && solid_name != line.Substring(line.IndexOf(splitLine[1])))
                                    throw GetException(fileName, lineNum, Jalvador.Lib3D.Properties.Localizable.StrNameAtTheEndDoesNotMatchTheOneAtBeginning);
                                continue;
                            }
                            // Bare vertex lines are allowed only right after the header or after
                            // other bare vertices. They switch the parser to vertex_only, after
                            // which any facet keyword is rejected and the normals list stays
                            // empty.
                            if ((progress == Progress.vertex_only || progress == Progress.solid) && string.Equals(token, @"vertex", System.StringComparison.InvariantCultureIgnoreCase)) {
                                if (splitLine.Length != 4)
                                    throw GetException(fileName, lineNum, Jalvador.Lib3D.Properties.Localizable.StrExpecting3FloatingNumbers);

                                progress = Progress.vertex_only;
                                for (int i = 0; i < 3; i ++) {
                                    var text = splitLine[i + 1];
                                    if (!float.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out floats[i]))
                                        throw GetExpetingFloatException(fileName, lineNum, text);
                                }
                                points.Add(new Vector3(floats));
                                continue;
                            }

                            // Remaining tokens go through the state machine one by one. State
                            // persists across lines, so line breaks between keywords and numbers
                            // do not matter.
                            foreach (var readToken in splitLine)
                            switch (progress) {
                            case Progress.solid:
                                if (progress == Progress.solid && position == 1) {
                                    if (string.Equals(readToken, @"facet", System.StringComparison.InvariantCultureIgnoreCase)) {
                                        // Resetting position lets the normal state count its three
                                        // floats from zero.
                                        position = 0;
                                        progress = Progress.facet;
                                    } else
                                        throw GetUnexpectedTokenException(fileName, lineNum, readToken, @"facet");
                                }
                                break;
                            case Progress.facet:
                                if (string.Equals(readToken, @"normal", System.StringComparison.InvariantCultureIgnoreCase))
                                    progress = Progress.normal;
                                else
                                    throw GetUnexpectedTokenException(fileName, lineNum, readToken, @"normal");
                                break;
                            case Progress.normal:
                                if (position < 3) {
                                    if (!float.TryParse(readToken, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out floats[position]))
                                        throw GetExpetingFloatException(fileName, lineNum, readToken);
                                    position ++;
                                } else {
                                    // The normal is stored only when the token after its three
                                    // floats arrives, and that token must be "outer".
                                    normals.Add(new Vector3(floats));
                                    if (string.Equals(readToken, @"outer", System.StringComparison.InvariantCultureIgnoreCase)) {
                                        position = 0;
                                        progress = Progress.outer;
                                    } else
                                        throw GetUnexpectedTokenException(fileName, lineNum, readToken, @"outer");
                                }
                                break;
                            case Progress.outer:
                                if (string.Equals(readToken, @"loop", System.StringComparison.InvariantCultureIgnoreCase))
                                    progress = Progress.loop;
                                else
                                    throw GetUnexpectedTokenException(fileName, lineNum, readToken, @"loop");
                                break;
                            case Progress.loop:
                                if (string.Equals(readToken, @"vertex", System.StringComparison.InvariantCultureIgnoreCase))
                                    progress = Progress.vertex;
                                else
                                    throw GetUnexpectedTokenException(fileName, lineNum, readToken, @"vertex");
                                break;
                            case Progress.vertex:
                                if (position < 3) {
                                    if (!float.TryParse(readToken, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out floats[position]))
                                        throw GetExpetingFloatException(fileName, lineNum, readToken);
                                    position ++;
                                } else {
                                    // The token after each vertex's three floats closes that
                                    // vertex. After the first and second vertices "vertex" is
                                    // expected and the state stays vertex; after the third,
                                    // "endloop" is expected.
                                    vertexPos ++;
                                    points.Add(new Vector3(floats));
                                    var expectToken = (vertexPos == 3 ? "endloop" : "vertex");
                                    if (string.Equals(readToken, expectToken, System.StringComparison.InvariantCultureIgnoreCase)) {
                                        position = 0;
                                        if (vertexPos == 3) {
                                            vertexPos = 0;
                                            progress = Progress.endloop;
                                        }
                                    } else
                                        throw GetUnexpectedTokenException(fileName, lineNum, readToken, expectToken);
                                }
                                break;
                            case Progress.endloop:
                                if (string.Equals(readToken, @"endfacet", System.StringComparison.InvariantCultureIgnoreCase))
                                    progress = Progress.endfacet;
                                else
                                    throw GetUnexpectedTokenException(fileName, lineNum, readToken, @"endfacet");
                                break;
                            case Progress.endfacet:
                                if (string.Equals(readToken, @"facet", System.StringComparison.InvariantCultureIgnoreCase)) {
                                    progress = Progress.facet;
                                } else
                                    throw GetUnexpectedTokenException(fileName, lineNum, readToken, "facet or endsolid");
                                break;
                            case Progress.vertex_only:
                                throw GetUnexpectedTokenException(fileName, lineNum, readToken, "vertex or endsolid");
                            // Reached in the endsolid state, so any token after endsolid throws.
                            default:
                                throw GetUnexpectedTokenException(fileName, lineNum, readToken, Jalvador.Lib3D.Properties.Localizable.StrEndOfFile);
                            }
                        }
                    }
                }
            }

            // Points beyond a multiple of three are dropped; for example, 7 bare vertices give 2
            // triangles.
            int triCount = points.Count / 3;
            // Each corner takes two indices, a vertex index and a normal index, matching the
            // Vertex | Normal face format.
            int[] indices = new int[triCount * 6];
            Vector3[] vertices;
            Vector3[] outNormals;

            // Corners at the same position whose normals differ by a small angle are merged into
            // one vertex. That vertex's normal is the sum of the merged facet normals, normalized
            // at the end.
            if (options != null && options.group_vertices) {
                var stats = new ValueStats(0, 2, 40);
                // Key selector for the 3-dimensional tree: axis 0 is x, 1 is y, anything else is
                // z.
                var grid = new Jalvador.Lib3D.KDTree<PaN>(256, (pn, i) => {
                    switch (i) {
                    case 0:
                        return pn.px;
                    case 1:
                        return pn.py;
                    default:
                        return pn.pz;
                    }
                }, 3);
                for (int i = 0, j = 0; i < triCount; i ++) {
                    // Missing normals (bare vertices) and zero normals are rebuilt from the edge
                    // cross product. For example, (0,0,0), (1,0,0), (0,1,0) give v1 = (1,0,0), v2
                    // = (0,1,0) and a normal of (0,0,1).
                    var triNorm = (i < normals.Count ? normals[i] : Vector3.Zero);
                    if (triNorm.IsZero) {
                        var v1 = points[3 * i + 1] - points[3 * i];
                        var v2 = points[3 * i + 2] - points[3 * i];
                        triNorm = Vector3.Cross(v1, v2);
                        triNorm.Normalize();
                    }
                    float nx = triNorm.X, ny = triNorm.Y, nz = triNorm.Z;
                    for (int k = 0; k < 3; k ++) {
                        var ptI = points[3 * i + k];
                        float px = ptI.X;
                        float py = ptI.Y;
                        float pz = ptI.Z;
                        var pnI = new PaN(ptI, triNorm);
                        int t;
                        float best = float.MaxValue;
                        // The custom distance scores any position difference above 2. At an
                        // identical position it scores 1 minus the cosine between the normals,
                        // divided by the stored normal's length only. For unit normals this runs
                        // from 0 (same direction) to 2 (opposite). A zero-length stored normal
                        // scores 1.
                        t = grid.FindNearest(pnI, ref best, pn => {
                            float penalty =
                                Math.Abs(px - pn.px) +
                                Math.Abs(py - pn.py) +
                                Math.Abs(pz - pn.pz);
                            if (penalty > 0)
                                return penalty + 2;
                            var len = Math.Sqrt(pn.nx * pn.nx + pn.ny * pn.ny + pn.nz * pn.nz);
                            if (len >= float.Epsilon)
                                return 1f - (float)(
                                    (nx*pn.nx + ny*pn.ny + nz*pn.nz) / len
                                    );
                            return 1;
                        });

                        stats.AddValue(best);

                        // Below 0.25 is reachable only at an identical position with cosine above
                        // 0.75, so normals within about 41.4 degrees merge. A t below zero means
                        // no candidate was found, and a new point is added instead.
                        if (t >= 0 && best < 0.25) {
                            grid[t].nx += nx;
                            grid[t].ny += ny;
                            grid[t].nz += nz;
                        } else {
                            // The new vertex's index is the tree count before adding.
                            t = grid.Count;
                            grid.AddPoint(pnI);
                        }
                        // Vertex index and normal index are both t, since each merged vertex
                        // carries its own normal.
                        indices[j ++] =
                        indices[j ++] = t;
                    }
                }

                vertices = new Vector3[grid.Count];
                outNormals = new Vector3[grid.Count];
                for (int i = 0; i < grid.Count; i ++) {
                    var pn = grid[i];
                    vertices[i] = new Vector3 (pn.px, pn.py, pn.pz);
                    var normal = new Vector3 (pn.nx, pn.ny, pn.nz);
                    // Normalizes the summed normals so each becomes the direction of the merged
                    // facets' combined normal.
                    normal.Normalize();
                    outNormals[i] = normal;
                }
            } else {
                vertices = points.ToArray();

                // If the normal count does not match the triangle count, as with bare vertices, a
                // zeroed array is used and every normal is computed below.
                outNormals = normals.Count == triCount ? normals.ToArray() : new Vector3[triCount];

                int j = 0;
                for (int i = 0; i < triCount; i ++) {
                    // Corner k of triangle i uses vertex 3i + k and normal i; for example,
                    // triangle 2 uses vertices 6, 7 and 8 with normal 2.
                    indices[j ++] = 3 * i;
                    indices[j ++] = i;
                    indices[j ++] = 3 * i + 1;
                    indices[j ++] = i;
                    indices[j ++] = 3 * i + 2;
                    indices[j ++] = i;

                    if (outNormals[i].IsZero) {
                        var v1 = points[3 * i + 1] - points[3 * i];
                        var v2 = points[3 * i + 2] - points[3 * i];
                        var normal = Vector3.Cross(v1, v2);
                        normal.Normalize();
                        outNormals[i] = normal;
                    }
                }
            }
            var faceList = new FaceList(FaceList.Format.Vertex | FaceList.Format.Normal, indices, 3);
            var data = new Jalvador.Lib3D.DataSet(vertices, outNormals, null, null);
            // The name falls back to the file name when the text had no solid name, and always in
            // the binary path.
            var mesh = new Jalvador.Lib3D.Mesh(solid_name ?? Path.GetFileName(fileName), faceList, data);
            mesh.SmoothShading = false;
            mesh.CustomState = 4;

            // The hook sees the finished mesh last, after flat shading and CustomState are set.
            options?.PostProcessMesh(mesh);

            return mesh;
        }

        private static System.Exception GetExpetingFloatException(string fileName, int lineNum, string token) {
            return GetException(fileName, lineNum,
                Jalvador.Lib3D.Properties.Localizable.StrUnexpectedToken_0_WhileExpectingFloatingNumber, token);
        }
        private static System.Exception GetUnexpectedTokenException(string fileName, int lineNum, string token, string expected) {
            return GetException(fileName, lineNum,
                Jalvador.Lib3D.Properties.Localizable.StrUnexpectedToken_0_WhileExpecting_1_, token, expected);
        }
        /// <summary>
        /// Only builds the exception; callers throw it. The message combines the file name, the
        /// line number and the formatted detail text.
        /// </summary>
        private static System.Exception GetException(string fileName, int lineNum, string format, params object[] args) {
            return new System.ApplicationException(string.Format(Jalvador.Lib3D.Properties.Localizable.Str_0_1_2_,
                fileName, lineNum, string.Format(format, args)
                ));
        }

    }
}
