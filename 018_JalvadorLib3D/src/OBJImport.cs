/*
 * Loads a Wavefront OBJ file and its MTL material libraries into Mesh objects. FromOBJ reads the
 * file line by line. It collects vertices, texture coordinates and normals into file-wide lists
 * and routes face lines into group builders held by object builders; 'o', 'g', 's' and 'usemtl'
 * lines decide when a new group begins. After reading, one DataSet is built from the collected
 * points, and each non-empty group becomes a Mesh that shares it, with a name unique within the
 * file. FromMTL parses material libraries into ObjectMaterial entries, which groups look up by
 * name.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using SharpDX;
using System.Linq;
using Jalvador.SharedLibrary;
using Jalvador.Lib3D.Properties;
using System.Globalization;

namespace Jalvador.Lib3D
{
    // Wavefront OBJ fileformat loader

    // http://en.wikipedia.org/wiki/Wavefront_.obj_file
    public class OBJImport
    {
        /// <summary>
        /// Only the space character splits tokens, so tab-separated fields stay joined in one
        /// token.
        /// </summary>
        public static char[] SplitSpace = new char[] { ' ' };

        /// <summary>
        /// Accumulates one group's faces as a flat list of zero-based indices, every vertex sharing
        /// the component layout given by DataFormat; Construct turns the list into a FaceList.
        /// </summary>
        internal class FaceListConstructor
        {
            /// <summary>
            /// Boxed ints appended face by face and vertex by vertex, each vertex contributing the
            /// components present in vertex, texcoord, normal order; a Vertex|Normal layout adds
            /// two entries per vertex, six per triangle.
            /// </summary>
            public ArrayList Values;

            /// <summary>
            /// Zero until the first accepted face, then 3 because every face is split into
            /// triangles.
            /// </summary>
            private int _verticesPerFace;
            private int _componentsPerVertex;
            public FaceList.Format DataFormat { get; private set; }

            public FaceListConstructor(FaceList.Format format)
            {
                this.DataFormat = format;
                this.Values = new ArrayList();
                this._componentsPerVertex = format.GetComponentsPerVertex();
            }

            public int VerticesPerFace
            {
                get { return _verticesPerFace; }
            }
            public int ComponentsPerVertex
            {
                get { return _componentsPerVertex; }
            }

            /// <summary>
            /// Maps a slash-separated position to its flag: first is the position index, second the
            /// texture coordinate, third the normal.
            /// </summary>
            static FaceList.Format[] Index2Fmt = new FaceList.Format[] { FaceList.Format.Vertex, FaceList.Format.TexCoord, FaceList.Format.Normal };
            /// <summary>
            /// Appends the indices of one vertex token (elements[v]) and checks its layout. E.g.
            /// "3/5/2" adds 2, 4, 1 and yields Vertex|TexCoord|Normal; "3//2" skips the empty
            /// middle part, adds 2, 1 and yields Vertex|Normal. Any token whose flags differ from
            /// DataFormat throws, so a group cannot mix layouts.
            /// </summary>
            protected void AddVertex(string[] elements, int v)
            {
                FaceList.Format fmt = FaceList.Format.Undefined;
                string[] components = elements[v].Split(new char[] { '/' });
                int count = 0;
                for (int i = 0; i < components.Length; i++)
                {
                    if (!string.IsNullOrEmpty(components[i]))
                    {
                        fmt |= Index2Fmt[i];
                        // OBJ indices start at 1; 0 and negative (relative) indices fall below
                        // zero and are rejected, with the number as written in the file in the
                        // message.
                        int index = int.Parse(components[i]) - 1;
                        if (index < 0)
                            throw new ApplicationException(Localizable.StrFaceRefersToAnInvalidIndex + (index + 1).ToString());
                        Values.Add(index);
                        count++;
                    }
                }
                if (fmt != DataFormat)
                    throw new ApplicationException(string.Format(Localizable.StrFaceListHasVariableComponentCountPerVertex));
            }

            /// <summary>
            /// Fan-triangulates one 'f' line. elements[0] is the "f" keyword, so a face needs at
            /// least three vertex tokens; shorter lines add nothing and return false, which the
            /// caller counts as damaged.
            /// </summary>
            public bool AddFromOBJ(string[] elements)
            {
                int maxIndex = elements.Length - 1;
                if (maxIndex < 3)
                {
                    Logger.LogMessage(LogMessageType.Warning, Localizable.StrInvalidFaceFormatTooFewManyVertices);
                    return false;
                }
                if (_verticesPerFace == 0)
                    _verticesPerFace = 3; // triangles only
                // Quad trace: "f a b c d" gives maxIndex 4, so i = 2 adds (a, b, c) and i = 3 adds
                // (a, c, d); an n-gon yields n - 2 triangles that all share the first vertex.
                for (int i = 2; i < maxIndex; i++)
                {
                    // fix vertex order
                    AddVertex(elements, 1);
                    AddVertex(elements, i);
                    AddVertex(elements, i + 1);
                }
                return true;
            }

            /// <summary>
            /// Copies the boxed indices into an int[]; with no faces added, the FaceList gets an
            /// empty array and zero vertices per face.
            /// </summary>
            public FaceList Construct()
            {
                return new FaceList(DataFormat, (int[])Values.ToArray(typeof(int)), _verticesPerFace);
            }

            // check all conditions to BE SURE the tex coords buffer is needed
            // fix BSide 3ds max OBJ export 'feature'
            public void FixBuggyFormat(DataSet data)
            {
                // Runs when the group is built, after all faces were checked against the original
                // layout, and only relabels. When the data has normals but no texture coordinates,
                // and the faces claim texcoords but no normals, the second index of each vertex is
                // read as a normal. E.g. "f 1/1 2/2 3/3" with only vn lines becomes Vertex|Normal
                // with the same Values.
                if (data.HasNormals && !data.HasUVPoints &&
                    DataFormat.HasFlag(FaceList.Format.TexCoord) && !DataFormat.HasFlag(FaceList.Format.Normal))
                {
                    // & binds before |, so this clears the TexCoord bit and then sets the Normal
                    // bit.
                    DataFormat = (FaceList.Format)((uint)DataFormat & ~((uint)FaceList.Format.TexCoord) | ((uint)FaceList.Format.Normal));
                }
            }

            public void Reset()
            {
                this._verticesPerFace = 0;
                this._componentsPerVertex = 0;
                this.DataFormat = FaceList.Format.Undefined;
                this.Values.Clear();
            }
        }

        /// <summary>
        /// Base for the object and group builders; Name is fixed at construction and may be null or
        /// empty.
        /// </summary>
        internal abstract class Constructor
        {
            public readonly string Name;

            public Constructor(string name)
            {
                this.Name = name;
            }
        }

        /// <summary>
        /// Collects the groups under one 'o' line, or under the unnamed object that holds
        /// everything before the first 'o', and later turns its non-empty groups into meshes.
        /// </summary>
        internal class objObjectConstructor : Constructor
        {
            List<objGroupCoonstructor> _groups;

            public objObjectConstructor(string name)
                : base(name)
            {
            }

            /// <summary>
            /// Always appends a new group, even when one with the same name exists, so a repeated
            /// 'g' name yields separate groups; the list is created on first use.
            /// </summary>
            public objGroupCoonstructor NextGroup(string name)
            {
                if (this._groups == null)
                {
                    this._groups = new List<objGroupCoonstructor>(32);
                }

                var result = new objGroupCoonstructor(name);
                _groups.Add(result);
                return result;
            }

            /// <summary>
            /// Matches name and material ignoring case, plus the smoothing flag; a null name
            /// matches only null. Returns null when no group exists.
            /// </summary>
            public objGroupCoonstructor FindGroup(string groupName, string materialName, bool smoothing)
            {
                if (_groups == null)
                    return null;
                return _groups.FirstOrDefault(g => string.Equals(g.Name, groupName, StringComparison.OrdinalIgnoreCase) && string.Equals(g.MaterialName, materialName, StringComparison.OrdinalIgnoreCase) && g.Smoothing == smoothing);
            }

            // group name should be globally unique
            private static string CreateUniqueName(string name, HashSet<string> usedGroupNames)
            {
                // Suffixes always extend the original name rather than the last attempt: with
                // "box" and "box.1" taken, the result is "box.2". The set uses the default
                // comparer, so names that differ only in case count as distinct.
                string newName = name;
                int suffix = 1;
                while (usedGroupNames.Contains(newName))
                    newName = string.Format("{0}.{1}", name, suffix++);
                return newName;
            }

            // create all empty objects now and then transform it
            public void ConstructChildren(HashSet<string> usedGroupNames, DataSet data, Dictionary<string, ObjectMaterial> materials, List<Mesh> meshes)
            {
                if (IsEmpty)
                    return;

                // Counter for anonymous meshes, local to this object; a clash with another
                // object's "!mesh1" is resolved by CreateUniqueName through the shared set.
                int nameGen = 1;
                foreach (var group in _groups)
                {
                    if (!group.IsEmpty)
                    {
                        var mesh = group.Construct(data, materials);
                        // Naming rules: an unnamed object uses the group name, or "!meshN" when
                        // that is empty too; a named object with a named group gives
                        // "object.group", e.g. "car" and "wheel" give "car.wheel"; a named object
                        // with an unnamed group keeps the object name.
                        string name = this.Name;
                        if (string.IsNullOrEmpty(name))
                        {
                            name = group.Name;
                            if (string.IsNullOrEmpty(name))
                                name = string.Format("!mesh{0}", nameGen++);
                        }
                        else if (!string.IsNullOrEmpty(group.Name))
                        {
                            name = this.Name + "." + group.Name;
                        }
                        // Reserved in the set shared by all objects of the file, so later meshes
                        // cannot take the same name.
                        name = CreateUniqueName(name, usedGroupNames);
                        usedGroupNames.Add(name);
                        mesh.Name = name;
                        meshes.Add(mesh);
                    }
                }
            }

            /// <summary>
            /// True when no group was ever created or no group holds a face.
            /// </summary>
            public bool IsEmpty
            {
                get
                {
                    if (_groups != null)
                        return _groups.All(x => x.IsEmpty);
                    return true;
                }
            }

        }

        /// <summary>
        /// One run of faces sharing a group name, material name and smoothing flag; Faces stays
        /// null until the first 'f' line.
        /// </summary>
        internal class objGroupCoonstructor : Constructor
        {
            public FaceListConstructor Faces { get; set; }
            public string MaterialName;
            public bool Smoothing;

            public objGroupCoonstructor(string name)
                : base(name)
            {
            }

            /// <summary>
            /// Static fallback shared by every group, so Construct has a face list even for a group
            /// without faces.
            /// </summary>
            static FaceListConstructor EmptyFaces = new FaceListConstructor(FaceList.Format.Vertex);

            /// <summary>
            /// Builds the mesh on the shared DataSet. An unknown or missing material name leaves
            /// Material null rather than failing. ConstructChildren replaces the name given here.
            /// </summary>
            public Mesh Construct(DataSet data, Dictionary<string, ObjectMaterial> materials)
            {
                ObjectMaterial mat = null;
                if (materials != null && !string.IsNullOrEmpty(MaterialName))
                {
                    materials.TryGetValue(MaterialName, out mat);
                }
                // Must run before Faces.Construct, which reads the possibly relabeled DataFormat.
                if (Faces != null)
                    Faces.FixBuggyFormat(data);
                var mesh = new Mesh(Name, (Faces != null ? Faces.Construct() : EmptyFaces.Construct()), data);
                mesh.Material = mat;
                mesh.SmoothShading = Smoothing;
                mesh.CustomState = (long)ObjectState3d.AtomicSelection;
                return mesh;
            }

            /// <summary>
            /// A group whose face lines were all too short still counts as empty, because rejected
            /// lines add no indices.
            /// </summary>
            public bool IsEmpty { get { return Faces == null || Faces.Values.Count == 0; } }
        }

        /// <summary>
        /// Returns null when the file has no 'v' line or when no group received a face. loadedFiles
        /// and problemLog may be null; encoding defaults to UTF-8 and is also used for material
        /// libraries.
        /// </summary>
        public static List<Mesh> FromOBJ(string fileName, DataFileSet loadedFiles, List<string> problemLog, System.Text.Encoding encoding = null)
        {
            var allObjects = new List<objObjectConstructor>(64);
            Dictionary<string, ObjectMaterial> allMaterials = null;

            // Stays null until the first 'v' line; after reading, that null is how a file without
            // vertices is detected.
            ArrayList allVertices = null;
            ArrayList allNormals = new ArrayList(1024 * 4);
            ArrayList allTextureCoords = new ArrayList(1024 * 4);
            bool unsupportedTags = false;
            // Counts short lines and lines with unparsable numbers; they are reported once at the
            // end rather than aborting the load.
            int damagedTags = 0;

            using (TextReader tr = new StreamReader(fileName, encoding ?? System.Text.Encoding.UTF8))
            {
                // Implicit unnamed object that receives groups appearing before any 'o' line.
                objObjectConstructor currentObject = new objObjectConstructor(null);
                allObjects.Add(currentObject);
                // No group exists until a 'g' or 'f' line; 's' and 'usemtl' before that only
                // update the tracked state.
                var currentGroup = default(objGroupCoonstructor);
                string currentMaterial = null;
                // Smoothing starts on, so groups created before any 's' line are smooth.
                bool smoothing = true;
                if (loadedFiles != null)
                    loadedFiles.AddDataName(fileName, problemLog);

                string next_line = null;
                string line;
                int lineIndex = 0;
                while ((line = tr.ReadLine()) != null)
                {
                    lineIndex++;
                    // Blank and comment lines are skipped before continuations are joined, so a
                    // blank line after a trailing backslash does not end the continuation.
                    if (line.Length == 0 || line[0] == '#')
                        continue;
                    if (next_line != null)
                    {
                        line = next_line + line;
                        next_line = null;
                    }
                    // A trailing backslash continues the line: the backslashes are dropped and the
                    // next line is appended with no separator, e.g. "f 1 2 \" then "3" gives "f 1
                    // 2 3".
                    if (line.EndsWith("\\"))
                    {
                        next_line = line.TrimEnd(new char[] { '\\' });
                        continue;
                    }
                    var strings = line.Trim().Split(SplitSpace, StringSplitOptions.RemoveEmptyEntries);
                    if (strings.Length == 0)
                        continue;
                    string command = strings[0];

                    switch (command)
                    {
                        case "v": // vertex
                            {
                                // Created lazily; see the null check after reading.
                                if (allVertices == null)
                                {
                                    allVertices = new ArrayList(1024 * 4);
                                }

                                float x = 0, y = 0, z = 0;
                                // Short-circuit: once a component is missing or bad, later ones
                                // are not parsed and stay 0, and TryParse also writes 0 on
                                // failure. The point is still added, so later face indices keep
                                // their numbering.
                                if (strings.Length < 2 || !float.TryParse(strings[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x) ||
                                    strings.Length < 3 || !float.TryParse(strings[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y) ||
                                    strings.Length < 4 || !float.TryParse(strings[3], NumberStyles.Float, CultureInfo.InvariantCulture, out z))
                                {
                                    damagedTags++;
                                }
                                allVertices.Add(new Vector3(x, y, z));
                                break;
                            }
                        case "vt": // texture coord
                            {
                                float x = 0, y = 0;
                                if (strings.Length < 2 || !float.TryParse(strings[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x) ||
                                    strings.Length < 3 || !float.TryParse(strings[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                                {
                                    damagedTags++;
                                }
                                // A damaged line still adds a partly zero entry, keeping 'vt'
                                // numbering intact.
                                allTextureCoords.Add(new Vector2(x, y));
                                break;
                            }
                        case "vn": // normal
                            {
                                float x = 0, y = 0, z = 0;
                                if (strings.Length < 2 || !float.TryParse(strings[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x) ||
                                    strings.Length < 3 || !float.TryParse(strings[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y) ||
                                    strings.Length < 4 || !float.TryParse(strings[3], NumberStyles.Float, CultureInfo.InvariantCulture, out z))
                                {
                                    damagedTags++;
                                }
                                // Same rule for normals: damaged lines still occupy their 'vn'
                                // index.
                                allNormals.Add(new Vector3(x, y, z));
                                break;
                            }
                        case "s": // face smoothing group
                            {
                                // Any argument other than "0" or "off" turns smoothing on. A bare
                                // "s" with no argument counts as a damaged tag.
                                if (strings.Length < 2)
                                {
                                    damagedTags++;
                                    break;
                                }
                                bool ss = !"0".Equals(strings[1]) && !"off".Equals(strings[1], StringComparison.InvariantCultureIgnoreCase);
                                // The tracked smoothing value is updated here and applies to
                                // groups created later. A smoothing line before any group changes
                                // no existing group.
                                if (ss == smoothing)
                                    break;
                                smoothing = ss;
                                if (currentGroup == null)
                                    break;

                                // A group that already has faces keeps its flag, and the same
                                // name, the current material and the new flag go to a fresh group;
                                // an empty group just takes the new flag.
                                if (!currentGroup.IsEmpty)
                                {
                                    // start new group
                                    string name = currentGroup.Name;
                                    currentGroup = currentObject.NextGroup(string.IsNullOrEmpty(name) ? string.Empty : name);
                                    currentGroup.MaterialName = currentMaterial;
                                    currentGroup.Smoothing = ss;
                                }
                                else
                                {
                                    currentGroup.Smoothing = ss;
                                }

                                break;
                            }
                        case "f": // face
                            {
                                // Faces before any 'g' line land in an unnamed group (null name)
                                // of the current object.
                                if (currentGroup == null)
                                {
                                    // create new group
                                    currentGroup = currentObject.NextGroup(null);
                                    currentGroup.MaterialName = currentMaterial;
                                    currentGroup.Smoothing = smoothing;
                                }

                                // The layout comes from the first vertex of the group's first
                                // face: "1" gives Vertex, "1/2" Vertex|TexCoord, "1//3"
                                // Vertex|Normal, "1/2/3" all three. Every later vertex in the
                                // group must match it.
                                if (currentGroup.Faces == null)
                                {
                                    // create list of faces
                                    FaceList.Format format = FaceList.Format.Vertex;
                                    string[] components = strings[1].Split(new char[] { '/' });
                                    if (components.Length > 1)
                                    {
                                        if (!string.IsNullOrEmpty(components[1]))
                                            format |= FaceList.Format.TexCoord;
                                        if (components.Length == 3 && !string.IsNullOrEmpty(components[2]))
                                            format |= FaceList.Format.Normal;
                                    }
                                    currentGroup.Faces = new FaceListConstructor(format);
                                }
                                // A face with fewer than three vertices is counted as damaged;
                                // index or layout errors throw out of FromOBJ instead.
                                if (!currentGroup.Faces.AddFromOBJ(strings))
                                    damagedTags++;
                                break;
                            }
                        case "g": // group
                            {
                                // The name is everything after the first two characters of the
                                // trimmed line, inner spaces included; a bare "g" gives an empty
                                // name. Each 'g' starts a new group that inherits the current
                                // material and smoothing.
                                string nameGroup = line.Trim().Length > 2 ? line.Trim().Substring(2) : string.Empty;
                                currentGroup = currentObject.NextGroup(string.IsNullOrEmpty(nameGroup) ? string.Empty : nameGroup);
                                currentGroup.MaterialName = currentMaterial;
                                currentGroup.Smoothing = smoothing;
                                break;
                            }
                        case "o": // object
                            {
                                // Starts a new object, named like 'g' names are. Clearing
                                // currentGroup makes the next face open an unnamed group inside
                                // it, while material and smoothing carry over.
                                string nameObject = line.Trim().Length > 2 ? line.Trim().Substring(2) : string.Empty;
                                currentObject = new objObjectConstructor(string.IsNullOrEmpty(nameObject) ? string.Empty : nameObject);
                                allObjects.Add(currentObject);
                                currentGroup = null;
                                break;
                            }
                        case "mtllib": // load material(s) from a file
                            {
                                // Substring(7) drops the seven characters of "mtllib ", so the
                                // rest of the line, spaces included, is one path; a relative path
                                // resolves against the OBJ file's directory.
                                string materialName = line.Trim().Substring(7);
                                string fileMaterial = Path.IsPathRooted(materialName) ? materialName : Path.Combine(Path.GetDirectoryName(fileName), materialName);
                                if (loadedFiles != null)
                                    loadedFiles.AddDataName(fileMaterial, problemLog);

                                // Materials are keyed by name, so within one library a later
                                // duplicate name replaces the earlier one; the data files of each
                                // material are registered with loadedFiles.
                                var mats = FromMTL(fileMaterial, encoding);
                                allMaterials = new Dictionary<string, ObjectMaterial>();
                                foreach (ObjectMaterial mat in mats)
                                {
                                    allMaterials[mat.Name] = mat;
                                    if (loadedFiles != null)
                                        loadedFiles.AddDataNames(mat.GetDataFiles(), problemLog);
                                }
                                break;
                            }
                        case "usemtl": // use particular material
                            {
                                // Substring(7) drops "usemtl "; the name is remembered for groups
                                // created later, even when no group exists yet.
                                currentMaterial = line.Trim().Substring(7).Trim();
                                if (currentGroup == null)
                                    break;
                                // A group takes the new material in place when it has none yet or
                                // has no faces, so "g a", "f ...", "usemtl red" gives the faces
                                // already in group a the red material. Only a group with both
                                // faces and a material is split.
                                if (currentGroup.MaterialName != null && !currentGroup.IsEmpty)
                                {
                                    // start new group
                                    string name = currentGroup.Name;
                                    currentGroup = currentObject.NextGroup(string.IsNullOrEmpty(name) ? string.Empty : name);
                                    currentGroup.MaterialName = currentMaterial;
                                    currentGroup.Smoothing = smoothing;
                                }
                                else
                                {
                                    currentGroup.MaterialName = currentMaterial;
                                }
                                break;
                            }
                        default:
                            // Unknown keywords set a flag instead of failing and are reported once
                            // after reading.
                            unsupportedTags = true;
                            break;
                    }
                }
                tr.Close();
            }

            // Problems are logged once per file, not once per line.
            if (unsupportedTags)
            {
                Logger.LogMessage(LogMessageType.Error, fileName + ": " + Localizable.UnsupportedTagIgnored);
                if (problemLog != null)
                    problemLog.Add(Localizable.UnsupportedTagIgnored);
            }

            if (damagedTags != 0)
            {
                Logger.LogMessage(LogMessageType.Error, fileName + ": " + "Incomplete tags or tags with errors");
                if (problemLog != null)
                    problemLog.Add(Localizable.StrIncompleteTagsOrTagsWithErrors);
            }

            if (allVertices == null)
                return null;

            // One DataSet holds every vertex, normal and texture coordinate of the file; all
            // meshes share it and index into it through their face lists.
            DataSet data = new DataSet((Vector3[])allVertices.ToArray(typeof(Vector3)), (allNormals != null) ? (Vector3[])allNormals.ToArray(typeof(Vector3)) : null,
                (allTextureCoords != null) ? (Vector2[])allTextureCoords.ToArray(typeof(Vector2)) : null);

            // Shared across objects so that mesh names stay unique within this file.
            var usedGroupNames = new HashSet<string>();
            List<Mesh> meshes = default(List<Mesh>);
            foreach (var obj in allObjects)
                if (!obj.IsEmpty)
                {
                    // Created only when a non-empty object exists, so a file with vertices but no
                    // faces returns null.
                    if (meshes == null)
                        meshes = new List<Mesh>(allObjects.Count);
                    obj.ConstructChildren(usedGroupNames, data, allMaterials, meshes);
                }

            return meshes;
        }

        // read three chanell color '0.xxx 0.xxx 0.xxx'
        public static Color3 ReadColor(string[] components, int startIndex)
        {
            // Reads components[startIndex] through components[startIndex + 2] with the invariant
            // culture; a missing or malformed component throws.
            var r = float.Parse(components[startIndex], CultureInfo.InvariantCulture);
            var g = float.Parse(components[startIndex + 1], CultureInfo.InvariantCulture);
            var b = float.Parse(components[startIndex + 2], CultureInfo.InvariantCulture);
            return new Color3(r, g, b);
        }

        /// <summary>
        /// When s starts with token (ignoring case) followed by whitespace or the end of the line,
        /// returns the offset just past the token and that whitespace; otherwise returns -1. E.g.
        /// "Ns 96.0" gives 3, "Kd" gives 2, "Kdx 1" gives -1. Requiring whitespace keeps "d" from
        /// matching "decal" or "disp".
        /// </summary>
        private static int StartsWithToken(string s, string token)
        {
            int length = -1;
            if (s.StartsWith(token, StringComparison.OrdinalIgnoreCase))
            {
                length = token.Length;
                if (length < s.Length && !char.IsWhiteSpace(s[length]))
                    return -1;
                while (length < s.Length && char.IsWhiteSpace(s[length]))
                    length++;
            }
            return length;
        }

        // load material file
        public static ObjectMaterial[] FromMTL(string fileName, System.Text.Encoding encoding = null)
        {
            // ObjectMaterial entries in file order.
            ArrayList mats = new ArrayList();
            ObjectMaterial curMat = null;
            // Set only by Ka, Kd, Ks, Ke, Ns and illum; a material without any of them gets no
            // Material, even if d, Tr or Ni were given.
            bool hasValues = false;
            // Render values of the material being read, committed to curMat at the next newmtl and
            // at the end of the file; Alpha starts at 1 for each material.
            Render.Material value = new Jalvador.Lib3D.Render.Material { Alpha = 1.0f };
            var path = Path.GetDirectoryName(fileName);
            using (TextReader tr = new StreamReader(fileName, encoding ?? System.Text.Encoding.UTF8))
            {
                string line;
                while ((line = tr.ReadLine()) != null)
                {
                    if (line.Length == 0 || line[0] == '#' || string.IsNullOrEmpty(line))
                        continue;

                    // Tokens are matched from the first character, so indented keywords match
                    // nothing and the line is ignored.
                    int pos = StartsWithToken(line, "newmtl");
                    if (pos > 0)
                    {
                        // Commits the previous material before starting a new one; values read
                        // before the first newmtl are dropped here because curMat is still null.
                        if (curMat != null && hasValues)
                            curMat.Material = new Render.BoxedMaterial(value);
                        hasValues = false;
                        value = new Render.Material { Alpha = 1.0f };
                        curMat = new ObjectMaterial(path);
                        // The name is the rest of the line after the keyword and its whitespace,
                        // inner spaces included.
                        curMat.Name = line.Substring(pos);
                        mats.Add(curMat);
                        continue;
                    }

                    pos = StartsWithToken(line, "Ka");
                    if (pos > 0)
                    {
                        hasValues = true;
                        // Colors are the three floats after the keyword; the line is re-split
                        // instead of using pos.
                        value.Ambient = ReadColor(line.Trim().Split(SplitSpace, StringSplitOptions.RemoveEmptyEntries), 1);
                        continue;
                    }

                    pos = StartsWithToken(line, "Kd");
                    if (pos > 0)
                    {
                        hasValues = true;
                        value.Diffuse = ReadColor(line.Trim().Split(SplitSpace, StringSplitOptions.RemoveEmptyEntries), 1);
                        continue;
                    }

                    pos = StartsWithToken(line, "Ks");
                    if (pos > 0)
                    {
                        hasValues = true;
                        value.Specular = ReadColor(line.Trim().Split(SplitSpace, StringSplitOptions.RemoveEmptyEntries), 1);
                        continue;
                    }

                    pos = StartsWithToken(line, "Ke");
                    if (pos > 0)
                    {
                        hasValues = true;
                        value.Emissive = ReadColor(line.Trim().Split(SplitSpace, StringSplitOptions.RemoveEmptyEntries), 1);
                        continue;
                    }

                    pos = StartsWithToken(line, "Ns");
                    if (pos > 0)
                    {
                        hasValues = true;
                        // Ns is stored as the specular Power.
                        value.Power = float.Parse(line.Substring(pos), CultureInfo.InvariantCulture);
                        continue;
                    }

                    pos = StartsWithToken(line, "illum");
                    if (pos > 0)
                    {
                        hasValues = true;
                        curMat.IlluminationModel = int.Parse(line.Substring(pos));
                        continue;
                    }

                    pos = StartsWithToken(line, "d");
                    if (pos > 0)
                    {
                        float opacity = float.Parse(line.Substring(pos), CultureInfo.InvariantCulture);
                        // d is opacity clamped to 0..1, e.g. "d 1.5" gives 1.
                        value.Alpha = Math.Min(1.0f, Math.Max(opacity, 0.0f));
                        continue;
                    }
                    pos = StartsWithToken(line, "Tr");
                    if (pos > 0)
                    {
                        float opacity = float.Parse(line.Substring(pos), CultureInfo.InvariantCulture);
                        // Tr is transparency, so alpha = 1 - Tr clamped, e.g. "Tr 0.25" gives
                        // 0.75. When both d and Tr appear, the later line wins.
                        value.Alpha = Math.Min(1.0f, Math.Max(1 - opacity, 0.0f));
                        continue;
                    }

                    pos = StartsWithToken(line, "Ni");
                    if (pos > 0)
                    {
                        curMat.IndexOfRefraction = float.Parse(line.Substring(pos), CultureInfo.InvariantCulture);
                        continue;
                    }

                    // Texture maps
                    pos = StartsWithToken(line, "map_Ka");
                    if (pos > 0)
                    {
                        // Texture paths are the trimmed rest of the line, kept as written; option
                        // words are not stripped for these maps.
                        curMat.AmbientTexture = line.Substring(pos).Trim();
                        continue;
                    }

                    pos = StartsWithToken(line, "map_Kd");
                    if (pos > 0)
                    {
                        curMat.DiffuseTexture = line.Substring(pos).Trim();
                        continue;
                    }

                    pos = StartsWithToken(line, "map_Ks");
                    if (pos > 0)
                    {
                        curMat.SpecularTextureMap = line.Substring(pos).Trim();
                        continue;
                    }

                    pos = StartsWithToken(line, "map_Ke");
                    if (pos > 0)
                    {
                        curMat.EmissiveTexture = line.Substring(pos).Trim();
                        continue;
                    }

                    pos = StartsWithToken(line, "map_Ns");
                    if (pos > 0)
                    {
                        curMat.SpecularHighlightTextureMap = line.Substring(pos).Trim();
                        continue;
                    }

                    pos = StartsWithToken(line, "map_d");
                    if (pos > 0)
                    {
                        curMat.AlphaTextureMap = line.Substring(pos).Trim();
                        continue;
                    }

                    // Accepts both map_bump and bump.
                    pos = StartsWithToken(line, "map_bump");
                    if (pos < 0)
                        pos = StartsWithToken(line, "bump");
                    if (pos > 0)
                    {
                        // Skips at most one leading option word: for "bump -opt n.png", pos2
                        // passes "-opt" and the space, leaving "n.png". When nothing follows, the
                        // previous BumpTextureMap is kept.
                        int pos2 = pos;
                        if (pos2 < line.Length && line[pos2] == '-')
                            for (; pos2 < line.Length && !char.IsWhiteSpace(line[pos2]); pos2++) ;
                        for (; pos2 < line.Length && char.IsWhiteSpace(line[pos2]); pos2++) ;
                        if (pos2 < line.Length)
                            curMat.BumpTextureMap = line.Substring(pos2).Trim();
                        continue;
                    }

                    pos = StartsWithToken(line, "disp");
                    if (pos > 0)
                    {
                        curMat.DisplacemenTextureMap = line.Substring(pos).Trim();
                        continue;
                    }

                    pos = StartsWithToken(line, "decal");
                    if (pos > 0)
                    {
                        curMat.StencilDecalTextureMap = line.Substring(pos).Trim();
                        continue;
                    }
                }

                // Commits the last material, since no newmtl follows it.
                if (curMat != null && hasValues)
                    curMat.Material = new Render.BoxedMaterial(value);
            }
            return (ObjectMaterial[])mats.ToArray(typeof(ObjectMaterial));
        }
    }
}
