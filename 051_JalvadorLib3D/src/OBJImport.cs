using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.IO;
using System.Globalization;
using Jalvador.SharedLibrary;

namespace Jalvador.Lib3D
{
	/// <summary>
	/// OBJ file format loader.
	/// </summary>
	public class OBJImport
	{
		#region API

		/// <summary>
		/// Loads OBJ file to a model node.
		/// </summary>
		/// <param name="fileName">File name of the OBJ file.</param>
		/// <param name="loadedFiles">Optional data file set used for tracking file dependencies. If specified, the method adds the OBJ and MTL files parsed to the data file set.</param>
		/// <param name="problemLog">Optional problem log. If specified, the method adds any problems encountered during loading it to the list as localized messages.</param>
		/// <returns>The model parsed from the input file, or <c>null</c> if the OBJ file did not have any vertex coordinates that are used by face vertices.</returns>
		public static Model.Node FromOBJ(string fileName, DataFileSet loadedFiles = null, List<string> problemLog = null)
		{
			var fns = OBJImport.SplitSpace;

			var objList = new List<objObjectConstructor>(64);

			Dictionary<string, ObjectMaterial> mtlMap = null;

			ArrayList verts = null;
			ArrayList norms = new ArrayList(4096);
			ArrayList texcs = new ArrayList(4096);

			var group_conflict = false;
			var bad_cmds = false;

			using (TextReader tr = new StreamReader(fileName))
			{
				// Create a dummy object for any free-standing meshes
				objObjectConstructor curObj = new objObjectConstructor(null);
				objList.Add(curObj);

				objGroupCoonstructor curMesh = null;
				string activeMaterial = null;

				if (loadedFiles != null)
					loadedFiles.AddDataName(fileName);

				string lastLine = null;
				string line;
				int lineNum = 0;
				while ((line = tr.ReadLine()) != null)
				{
					lineNum++;

					if (line.Length == 0 || line[0] == '#')
						continue; // Ignore comments / empty lines

					// A continued line is joined before the trailing backslash test, so a chain of
					// several continuations accumulates into one command. Comment and empty lines
					// are skipped before joining, so they do not end a continuation.
					if (lastLine != null)
					{
						line = lastLine + line;
						lastLine = null;
					}
					if (line.EndsWith("\\"))
					{
						lastLine = line.TrimEnd('\\');
						continue; // read command continued on the next line
					}

					// OBJs can appear to have multiple redundant spaces
					var els = line.Trim().Split(fns, StringSplitOptions.RemoveEmptyEntries);
					if (els.Length == 0)
						continue;

					var cmd = els[0];
					
					switch (cmd)
					{
						case "v": 
							//  Geometric vertices
							// Example: v 0.000000 2.000000 0.000000
							if (verts == null)
							{
								verts = new ArrayList(4096);
							}

							verts.Add(new SharpDX.Vector3(
								float.Parse(els[1], CultureInfo.InvariantCulture),
								float.Parse(els[2], CultureInfo.InvariantCulture),
								float.Parse(els[3], CultureInfo.InvariantCulture)));
							break; // v

						case "vt":
							// Texture coordinate vertices
							// Example: vt 0.500000 1 
							texcs.Add(new SharpDX.Vector2(
								float.Parse(els[1], CultureInfo.InvariantCulture),
								float.Parse(els[2], CultureInfo.InvariantCulture)));
							break; // vt

						case "vn": // Vertex normals
							// Example: vn 0.000000 0.000000 -1.000000
							norms.Add(new SharpDX.Vector3(
								float.Parse(els[1], CultureInfo.InvariantCulture),
								float.Parse(els[2], CultureInfo.InvariantCulture),
								float.Parse(els[3], CultureInfo.InvariantCulture)));
							break; // vn

						case "f":
							// Example: f 62/140/79 61/140/79 59/141/79
							if (curMesh == null)
							{
								curMesh = curObj.NextGroup(null);
								curMesh.MaterialName = activeMaterial;
							}

							// The format is taken from the first vertex of the group's first face,
							// e.g. "3//5" gives Vertex|Normal. Every later face vertex must have
							// the same slots filled, or AddVertex throws.
							if (curMesh.Faces == null)
							{
								FaceList.Format foundFormat = FaceList.Format.Vertex;
								var ivs = els[1].Split('/');
								if (ivs.Length > 1)
								{
									if (!String.IsNullOrEmpty(ivs[1]))
										foundFormat |= FaceList.Format.TexCoord;
									if (ivs.Length == 3 && !String.IsNullOrEmpty(ivs[2]))
										foundFormat |= FaceList.Format.Normal;
								}
								curMesh.Faces = new FaceListConstructor(foundFormat);
							}

							curMesh.Faces.AddFromOBJ(els);
							break; // f

						case "g":
							// Example: g example_model 
							var gName = els.Length < 2 ? null : els[1];
							
							// A "g" with no name gets the empty string, which ConstructChildren
							// treats like a missing name.
							curMesh = curObj.NextGroup(String.IsNullOrEmpty(gName) ? String.Empty : gName);
							curMesh.MaterialName = activeMaterial;
							break; // g

						case "s": 
							// Smooth shading
							if (curMesh == null)
							{
								curMesh = curObj.NextGroup(null);
								curMesh.MaterialName = activeMaterial;
							}

							// Only "0" or "off" (any case) turn smoothing off; any other argument
							// turns it on.
							curMesh.Smoothing = !"0".Equals(els[1]) && !"off".Equals(els[1], StringComparison.InvariantCultureIgnoreCase);
							break; // s

						case "o": 
							// Named object
							// Example: o exampleObject
							var oName = els.Length < 2 ? null : els[1];
							// A new object starts with no current group, so its next "f" or "s"
							// opens a fresh group.
							curObj = new objObjectConstructor(String.IsNullOrEmpty(oName) ? String.Empty : oName);
							objList.Add(curObj);

							curMesh = null; // Reset mesh
							break; // o

						case "mtllib":
						{
							// External .mtl file import
							// Example: mtllib cruiser.mtl
							var mtlfn = line.Trim().Substring(7);
							var mtlCootedFn = Path.IsPathRooted(mtlfn) ? mtlfn : Path.Combine(Path.GetDirectoryName(fileName), mtlfn);

							if (loadedFiles != null)
								loadedFiles.AddDataName(mtlCootedFn);

							var mtllist = ObjectMaterial.FromMTL(mtlCootedFn);
							// Each mtllib replaces the whole map, and a later material with a
							// duplicate name overwrites the earlier one.
							mtlMap = new Dictionary<string, ObjectMaterial>();
							foreach (var mtl in mtllist)
							{
								// Catch any late name-conflicts!
								mtlMap[mtl.Name] = mtl;
								if (loadedFiles != null)
									loadedFiles.AddDataNames(mtl.GetDataFiles());
							}
							break; // mtllib
						}

						case "usemtl":
							// Active material change
							// Example: usemtl BUTT_A
							activeMaterial = els[1];

							// The group keeps the last material set on it. Case-insensitive
							// differences are not counted as a conflict, though the later
							// dictionary lookup uses the default comparer.
							if (curMesh != null)
							{
								// urgh.. OBJ format design means the mesh/group might have multiple materials...
								if (!group_conflict && curMesh.MaterialName != null && String.Compare(curMesh.MaterialName, activeMaterial, StringComparison.OrdinalIgnoreCase) != 0)
									group_conflict = true;

								curMesh.MaterialName = activeMaterial;
							}
							break; // usemtl

						default:

							bad_cmds = true;

							// Unsupported statements, e.g.:
							//	h 	Surface reference curves (holes)
							//	bevel 	Bevel interpolation
							//	c_interp 	Color interpolation
							//	d_interp 	Dissolve interpolation
							//	lod 	Level of detail # default value is 0 (zero)

							break; // default
					}
				}
				tr.Close();
			}

			if (bad_cmds)
			{
				Logger.LogMessage(LogMessageType.Warning, String.Format("{0}: {1}", fileName, Properties.Localizable.UnsupportedTagIgnored), null);
				if (problemLog != null) problemLog.Add(Properties.Localizable.UnsupportedTagIgnored);
			}

			if (group_conflict)
			{
				Logger.LogMessage(LogMessageType.Warning, String.Format("{0}: {1}", fileName, Properties.Localizable.MultipleMaterialsUsedWithinTheSameObjectOrGroup), null);
				if (problemLog != null) problemLog.Add(Properties.Localizable.MultipleMaterialsUsedWithinTheSameObjectOrGroup);
			}

			// No "v" line at all gives null even if faces were read.
			if (verts == null)
				return null;

			// The amount of Texture or Normal co-ord vertices might differ
			// Resize the fixed size arrays to match the size of the vertex
			// coords.
			var data = new DataSet((SharpDX.Vector3[])verts.ToArray(typeof(SharpDX.Vector3)),
				norms != null ? (SharpDX.Vector3[])norms.ToArray(typeof(SharpDX.Vector3)) : null,
				texcs != null ? (SharpDX.Vector2[])texcs.ToArray(typeof(SharpDX.Vector2)) : null,
				mtlMap);

			// Shared across all objects, so every child name is unique within the model.
			var usedGroupNames = new HashSet<string>();

			// Construct the object model 
			Model.Node model = null;
			foreach (var obj in objList)
			{
				if (obj.IsEmpty)
					continue; // There is a dummy object in the object list to hold free-standing meshes.
				// The root node is created only when a non-empty object exists, so an input with
				// vertices but no faces still returns null.
				if (model == null)
					model = new Model.Node(){ Name = Path.GetFileName(fileName) };
				obj.ConstructChildren(usedGroupNames, data, model);
			}

			return model;
		}

		public static char[] SplitSpace = { ' ' };

		#endregion

		#region Construtors

		internal class FaceListConstructor
		{
			public FaceList.Format DataFormat { get; private set; }
			public ArrayList Values;
			private int _verticesPerFace;
			private int _componentsPerVertex;
			
			public FaceListConstructor(FaceList.Format format)
			{
				DataFormat = format;
				Values = new ArrayList();
				_componentsPerVertex = format.GetComponentsPerVertex();
			}

			public int VerticesPerFace { get { return _verticesPerFace; } }

			public int ComponentsPerVertex { get { return _componentsPerVertex; } }

			protected void AddVertex(string[] elements, int v)
			{
				var fmt = FaceList.Format.Undefined;
				var indices = elements[v].Split('/');
				var count = 0;
				for (int i = 0; i < indices.Length; i++)
				{
					if (!String.IsNullOrEmpty(indices[i]))
					{
						// Index2Fmt is positional: slot 0 is the vertex, 1 the texture coordinate,
						// 2 the normal. Empty slots add nothing, so "7//2" is Vertex|Normal.
						fmt |= Index2Fmt[i];
						// OBJ indices are 1-based. Zero and negative (relative) indices end up
						// below zero here and are rejected.
						var idx = int.Parse(indices[i]) - 1;
						if (idx < 0)
							throw new ApplicationException(Properties.Localizable.StrFaceRefersToAnInvalidIndex + (idx + 1).ToString()); // Report 1-based index
						// Values is a flat run of component indices, ComponentsPerVertex entries
						// per face vertex, in slot order.
						Values.Add(idx);
						count++;
					}
				}

				if (fmt != DataFormat)
					throw new ApplicationException(String.Format(Properties.Localizable.StrFaceListHasVariableComponentCountPerVertex));
			}

			public void AddFromOBJ(string[] elements)
			{
				var n = elements.Length - 1;
				if (n < 3)
					throw new ApplicationException(Properties.Localizable.StrInvalidFaceFormatTooFewManyVertices);
				if (_verticesPerFace == 0)
					_verticesPerFace = 3;

				// Fan triangulation of an n-gon into n-2 triangles sharing the first vertex: "f 1
				// 2 3 4" gives (1,2,3) and (1,3,4).
				for (var i = 2; i < n; i++)
				{
					AddVertex(elements, 1);
					AddVertex(elements, i);
					AddVertex(elements, i + 1);
				}
			}

			public FaceList Construct()
			{
				return new FaceList(DataFormat, (int[])Values.ToArray(typeof(int)), _verticesPerFace);
			}

			public void FixBuggyFormat(DataSet data)
			{
				// When the file has normals but no texture coordinates, and faces fill only the
				// second slot, that slot is reinterpreted as a normal index.
				if (data.HasNormals && !data.HasUVPoints && DataFormat.HasFlag(FaceList.Format.TexCoord) && !DataFormat.HasFlag(FaceList.Format.Normal))
					DataFormat = (DataFormat & ~FaceList.Format.TexCoord) | FaceList.Format.Normal;
			}

			public void Reset()
			{
				_verticesPerFace = 0;
				_componentsPerVertex = 0;
				DataFormat = FaceList.Format.Undefined;
				Values.Clear();
			}

			private static FaceList.Format[] Index2Fmt = { FaceList.Format.Vertex, FaceList.Format.TexCoord, FaceList.Format.Normal };
		}

		#endregion Construtors

		#region Private data

		internal abstract class Constructor
		{
			public readonly string Name;

			public Constructor(string name)
			{
				Name = name;
			}
		}

		internal class objObjectConstructor : Constructor
		{
			public objObjectConstructor(string name) : base(name)
			{ }

			private List<objGroupCoonstructor> _groups;

			public objGroupCoonstructor NextGroup(string name)
			{
				if (_groups == null)
					_groups = new List<objGroupCoonstructor>(32);

				var child = new objGroupCoonstructor(name);
				_groups.Add(child);
				return child;
			}

			/// <summary>
			/// Appends ".1", ".2", … until unused: with "box" and "box.1" taken, the result is
			/// "box.2".
			/// </summary>
			private static string CreateUniqueName(string name, HashSet<string> usedGroupNames)
			{
				var cand = name;

				var retry_id = 1;
				while (usedGroupNames.Contains(cand))
					cand = String.Format("{0}.{1}", name, retry_id++);

				return cand;
			}

			public void ConstructChildren(HashSet<string> usedGroupNames, DataSet data, Model.Node parent)
			{
				if (IsEmpty)
					return;

				// The counter is per object, so "!mesh1" can recur across objects;
				// CreateUniqueName then suffixes it.
				int obj_id = 1;
				foreach (var mesh in _groups)
				{
					if (mesh.IsEmpty)
						continue;

					var child = mesh.Construct(data);

					// Construct a unique path/name for the group/object
					var fullname = Name;
					// Naming: "object.group" when both are named, the object name alone when the
					// group is unnamed, the group name for unnamed objects, else "!meshN".
					if (String.IsNullOrEmpty(fullname))
					{
						fullname = mesh.Name;

						if (String.IsNullOrEmpty(fullname))
							fullname = String.Format("!mesh{0}", obj_id++);
							
					}
					else if (!String.IsNullOrEmpty(mesh.Name))
						fullname = Name + '.' + mesh.Name;
					
					fullname = CreateUniqueName(fullname, usedGroupNames);
					usedGroupNames.Add(fullname);

					child.Name = fullname;
					parent.AddChild(child);
				}
			}

			public bool IsEmpty
			{
				get { return _groups == null || _groups.All((x) => x.IsEmpty); }
			}
		}

		internal class objGroupCoonstructor : Constructor
		{
			public string MaterialName;
			public bool Smoothing;
			public FaceListConstructor Faces { get; set; }

			/// <summary>
			/// Shared by every group without faces; Construct only reads it.
			/// </summary>
			private static FaceListConstructor EmptyFaces = new FaceListConstructor(FaceList.Format.Vertex);

			public objGroupCoonstructor(string name)
				: base(name)
			{ }
			
			public Mesh Construct(DataSet data)
			{
				ObjectMaterial mtl = null;
				if (data.Materials != null && !String.IsNullOrEmpty(MaterialName))
					data.Materials.TryGetValue(MaterialName, out mtl);

				if (Faces != null)
					Faces.FixBuggyFormat(data);
				
				return new Mesh(Name, Faces != null ? Faces.Construct() : EmptyFaces.Construct(), data)
				{
					Material = mtl,
					SmoothShading = Smoothing,
					CustomState = 4
				};
			}

			public bool IsEmpty
			{
				// A group without face values produces no child node.
				get { return Faces == null || Faces.Values.Count == 0; }
			}
		}

		#endregion Private data
	}
}
