/*
 * Reads an STL file, binary or ASCII, into a Mesh. FromSTL either trusts Options.is_binary or
 * detects the format from the triangle count in the 84-byte header. It then reads either fixed
 * 50-byte triangle records or text, checked token by token by a state machine with an extra path
 * for bare vertex lines. The flat vertex and normal lists then become a mesh. With group_vertices,
 * a KD tree merges coincident corners with similar normals into shared indexed vertices; otherwise
 * each corner keeps its own position and indexes its triangle's normal. Options subclasses may
 * read the header, take over text lines and post-process the mesh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SharpDX;

namespace Jalvador.Lib3D
{
	public class STLImport
	{
		/// <summary>
		/// States of the text parser, each naming the last keyword or block accepted; vertex_only
		/// marks files made of bare vertex lines.
		/// </summary>
		public enum Progress
		{
			solid = 0,
			vertex_only,
			facet,
			normal,
			outer,
			loop,
			vertex,
			endloop,
			endfacet,
			endsolid
		}

		static char[] splitChars = new char[] { ' ', '\t' };

		/// <summary>
		/// Base options with no-op hooks; is_binary left null means the format is detected, and a
		/// null text_encoding falls back to UTF-8.
		/// </summary>
		public class Options
		{
			public bool? is_binary;
			public bool group_vertices;
			public Encoding text_encoding;

			public virtual void ParseBinaryHeader(byte[] header) { }

			/// <summary>
			/// Returning true claims the line, so the built-in parser skips it entirely and
			/// progress does not change.
			/// </summary>
			public virtual bool ParseTextLine(Progress progress, string[] tokens)
			{
				return false;
			}

			public virtual void PostProcessMesh(Mesh mesh) { }
		}

		const int sizeOfInt = 4;
		const int sizeOfFloat = 4;
		const int headerSize = 80;
		const int headerAndTriCount = 84;
		/// <summary>
		/// 4 * 12 + 2 = 50 bytes: normal and three vertices as floats, plus a 2-byte attribute.
		/// </summary>
		const int triangleSize = sizeOfInt * (3 + 3 * 3) + 2;  // normal & 3 * vertex & attribute
		const string solid = "solid";
		public static Mesh FromSTL(string fileName, Options options, List<string> problemLog)
		{
			List<SharpDX.Vector3> vertices;
			List<SharpDX.Vector3> normals;
			string name = null;

			bool? isBinary = options?.is_binary;
			using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
			{
				var fileLength = fs.Length;
				var header = new byte[headerSize];
				var fourBytes = new byte[4];
				int numElements = 0;

				// Detection reads the header and count; a file shorter than 84 bytes is taken as
				// text.
				if (!isBinary.HasValue)
				{
                    if (fileLength >= headerAndTriCount)
					{
                        fs.Read(header, 0, headerSize);
                        fs.Read(fourBytes, 0, 4);

                        numElements = BitConverter.ToInt32(fourBytes, 0);

						// A count is trusted only if positive, below the fixed bound, and the file
						// is long enough for it, e.g. 2 triangles need at least 84 + 2 * 50 = 184
						// bytes.
						isBinary = numElements > 0 && 
							42949672 > numElements &&
							fileLength >= numElements * triangleSize + headerAndTriCount;
                    }
					else
					{
						isBinary = false;
					}
					
				}

				if (isBinary.GetValueOrDefault())
				{
					// After detection the stream already sits at byte 84; only an explicit
					// is_binary leaves it at 0 and needs the header read here.
					if (fs.Position == 0)
					{
						fs.Read(header, 0, headerSize);
						fs.Read(fourBytes, 0, 4);
						numElements = BitConverter.ToInt32(fourBytes, 0);
					}
					options?.ParseBinaryHeader(header);

					using (BinaryReader br = new BinaryReader(fs))
					{
						vertices = new List<Vector3>(numElements * 3);
						normals = new List<Vector3>(numElements);

						// Each record is read in file order: normal first, then the three corners,
						// so vertex 3i..3i+2 belong to normal i.
						for (int i = 0; i < numElements; i++)
						{
							normals.Add(new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle()));

							vertices.Add(new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle()));
							vertices.Add(new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle()));
							vertices.Add(new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle()));

							// The attribute word is read only to advance to the next record.
							br.ReadUInt16();
						}
					}
				}
				else
				{
					// A rough guess of one triangle per 90 bytes of text, used only to presize the
					// lists.
					int capacityEstimator = (int)fileLength / 90;  // how many 3D points we think the file may contain?
					vertices = new List<Vector3>(capacityEstimator * 3);
					normals = new List<Vector3>(capacityEstimator);
					// current line number
					int lineNum = 0;
					// progress of current line
					Progress progress = Progress.solid;
					// current element in current line
					int el = 0;
					// float array
					float[] f = new float[3];
					// helper to know if we are inside loop (before endloop is encountered)
					int inLoop = 0; 
					// Detection may have consumed the first 84 bytes, so text parsing restarts
					// from the beginning.
					fs.Position = 0;
					using (var sr = new StreamReader(fs, options?.text_encoding ?? Encoding.UTF8))
					{
						string line = string.Empty;
						while (!sr.EndOfStream)
						{
							lineNum++;
							line = sr.ReadLine();
							if (!string.IsNullOrWhiteSpace(line))
							{
								var words = line.Split(splitChars, StringSplitOptions.RemoveEmptyEntries);
								// Splitting drops empty entries, and blank lines never reach here,
								// so words[0] always exists.
								if (options == null || !options.ParseTextLine(progress, words))
								{
									string word = words[0];
									if (progress == Progress.solid && el == 0)
									{
										if (!solid.Equals(word, StringComparison.InvariantCultureIgnoreCase))
										{
											throw GetUnexpectedTokenException(fileName, lineNum, words[0], solid);
										}
										if (words.Length > 1)
										{
											// The name is the rest of the line from the first
											// occurrence of the second word, keeping inner spaces.
											name = line.Substring(line.IndexOf(words[1]));
										}
										el = 1;
									}
									else if ("endsolid".Equals(word, StringComparison.InvariantCultureIgnoreCase))
									{
										// endsolid is accepted only before any facet, after a
										// complete facet, or after bare vertex lines.
										switch (progress)
										{
											case Progress.solid:
											case Progress.endfacet:
											case Progress.vertex_only:
												break;
											default:
												throw GetException(fileName, lineNum, Properties.Localizable.StrUnexpectedTokenEndsolid);
										}
										progress = Progress.endsolid;
										// A name on endsolid must equal the one after solid
										// exactly; a name only on endsolid also fails because the
										// stored name is null.
										if (words.Length > 1 && name != line.Substring(line.IndexOf(words[1])))
										{
											throw GetException(fileName, lineNum, Properties.Localizable.StrNameAtTheEndDoesNotMatchTheOneAtBeginning);
										}
									}
									else if ((progress == Progress.vertex_only || progress == Progress.solid) && "vertex".Equals(word, StringComparison.InvariantCultureIgnoreCase))
									{
										// a quick parser that allows sets of 'vertex vx vy vz' on the line (this is popular in old files)
										if (words.Length != 4)
										{
											throw GetException(fileName, lineNum, Properties.Localizable.StrExpecting3FloatingNumbers);
										}
										// Once a bare vertex line is seen, the facet syntax is
										// rejected for the rest of the file; no normals are
										// collected on this path.
										progress = Progress.vertex_only;
										for (int i = 0; i < 3; i++)
										{
											string token = words[i + 1];
											if (!float.TryParse(token, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out f[i]))
											{
												throw GetExpetingFloatException(fileName, lineNum, token);
											}
										}
										vertices.Add(new Vector3(f));
										continue;
									}
									else
									{
										// Tokens are checked one by one regardless of line breaks,
										// so a facet may be split over lines in any way.
										foreach (var tok in words)
										{
											switch (progress)
											{
												case Progress.solid:
													if (progress == Progress.solid && el == 1)
													{
														if ("facet".Equals(tok, StringComparison.InvariantCultureIgnoreCase))
														{
															el = 0;
															progress = Progress.facet;
														}
														else
														{
															throw GetUnexpectedTokenException(fileName, lineNum, tok, "facet");
														}
													}
													break;
												case Progress.facet:
													if ("normal".Equals(tok, StringComparison.InvariantCultureIgnoreCase))
													{
														progress = Progress.normal;
													}
													else
													{
														throw GetUnexpectedTokenException(fileName, lineNum, tok, "normal");
													}
													break;
												// el counts the three floats; the next token stores
												// the normal and must be outer.
												case Progress.normal:
													if (el < 3)
													{
														if (float.TryParse(tok, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out f[el]))
														{
															el++;
														}
														else
														{
															throw GetExpetingFloatException(fileName, lineNum, tok);
														}
													}
													else
													{
														normals.Add(new Vector3(f)); // add it here with els = 3
														if ("outer".Equals(tok, StringComparison.InvariantCultureIgnoreCase))
														{
															el = 0;
															progress = Progress.outer;
														}
														else
														{
															throw GetUnexpectedTokenException(fileName, lineNum, tok, "outer");
														}
													}
													break;
												case Progress.outer:
													if ("loop".Equals(tok, StringComparison.InvariantCultureIgnoreCase))
													{
														progress = Progress.loop;
													}
													else
													{
														throw GetUnexpectedTokenException(fileName, lineNum, tok, "loop");
													}
													break;
												case Progress.loop:
													if ("vertex".Equals(tok, StringComparison.InvariantCultureIgnoreCase))
													{
														progress = Progress.vertex;
													}
													else
													{
														throw GetUnexpectedTokenException(fileName, lineNum, tok, "vertex");
													}
													break;
												// Trace: "vertex 1 2 3" fills f with el reaching 3;
												// the next token stores (1,2,3) and raises inLoop to
												// 1; that token must be vertex, which is consumed as
												// the next corner's keyword while progress stays
												// vertex.
												case Progress.vertex:
													if (el < 3)
													{
														if (float.TryParse(tok, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out f[el]))
														{
															el++;
														}
														else
														{
															throw GetExpetingFloatException(fileName, lineNum, tok);
														}
													}
													else
													{
														inLoop++;
														vertices.Add(new Vector3(f)); // add it here with els = 3
														// The third stored corner closes the loop, so
														// endloop is required and inLoop resets for the next
														// facet.
														var oneOf = (inLoop == 3) ? "endloop" : "vertex";
														if (oneOf.Equals(tok, StringComparison.InvariantCultureIgnoreCase))
														{
															el = 0;
															if (inLoop == 3)
															{
																inLoop = 0;
																progress = Progress.endloop;
															}
														}
														else
														{
															throw GetUnexpectedTokenException(fileName, lineNum, tok, oneOf);
														}
													}
													break;
												case Progress.endloop:
													if ("endfacet".Equals(tok, StringComparison.InvariantCultureIgnoreCase))
													{
														progress = Progress.endfacet;
													}
													else
													{
														throw GetUnexpectedTokenException(fileName, lineNum, tok, "endfacet");
													}
													break;
												case Progress.endfacet:
													if ("facet".Equals(tok, StringComparison.InvariantCultureIgnoreCase))
													{
														progress = Progress.facet;
													}
													else
													{
														throw GetUnexpectedTokenException(fileName, lineNum, tok, "facet or endsolid");
													}
													break;
												// A facet keyword after bare vertex lines lands here
												// and fails.
												case Progress.vertex_only:
													throw GetUnexpectedTokenException(fileName, lineNum, tok, "vertex or endsolid");
												case Progress.endsolid: // should not be here
												default:
													throw GetUnexpectedTokenException(fileName, lineNum, tok, Properties.Localizable.StrEndOfFile);
											}
										}
									}
								}
							}
						}
					}
				}
			}
			FaceList.Format format = FaceList.Format.Vertex | FaceList.Format.Normal;
			// Integer division drops trailing corners that do not make a full triangle, e.g. 7
			// vertices give 2 triangles.
			int numTriangles = vertices.Count / 3;
			Vector3[] positions;
			Vector3[] normals1;
			int[] indices;
			if (options != null && options.group_vertices)
			{
				// find indices
				indices = new int[numTriangles * 3];
				format |= FaceList.Format.AllIndicesAreSame;
				var ranges = new ValueStats(0, 2, 40);
				// The key selector maps axis 0, 1 and 2 to px, py and pz, so the tree indexes
				// positions only.
				KDTree<PaN> kdTree = new KDTree<PaN>(256, (pn, i) => i == 1 ? pn.py : i == 0 ? pn.px : pn.pz, 3);
				int k = 0;
				for (int i = 0; i < numTriangles; i++)
				{
					// Missing or zero normals are replaced by the normalized cross product of the
					// two edges from the first corner.
					Vector3 normal = i < normals.Count ? normals[i] : Vector3.Zero;
					if (normal.IsZero)
					{
						var e1 = vertices[3 * i + 1] - vertices[3 * i];
						var e2 = vertices[3 * i + 2] - vertices[3 * i];
						normal = Vector3.Cross(e1, e2);
						normal.Normalize();
					}
					float nx = normal.X;
					float ny = normal.Y;
					float nz = normal.Z;
					// Each triangle write each vertex
					for (int vn = 0; vn < 3; vn++)
					{
						var vertex = vertices[3 * i + vn];
						float px = vertex.X, py = vertex.Y, pz = vertex.Z;
						var v = new PaN(vertex, normal);
						float distance = float.MaxValue;
						// The custom measure returns at least 2 for any position difference, so
						// only exactly coinciding points can fall below the merge threshold.
						int index = kdTree.FindNearest(v,
							ref distance,
							pn =>
							{
								// here we can compare any features of PaN
								float dPos = Math.Abs(px - pn.px) + Math.Abs(py - pn.py) + Math.Abs(pz - pn.pz);
								if (dPos > 0)
								{
									// already not even near
									return dPos + 2;
								}
								// else points coincide, find the closest normal
								double length = Math.Sqrt(pn.nx * pn.nx + pn.ny * pn.ny + pn.nz * pn.nz);
								// A stored zero normal scores 1, which never merges.
								if (length < float.Epsilon)
								{
									// If the stored normal has zero length ignore the dot product
									return 1f;
								}
								// Stored normals are sums, so dividing by their length gives 1
								// minus the cosine between directions: identical gives 0,
								// perpendicular gives 1.
								return 1f - (float)((nx * pn.nx + ny * pn.ny + nz * pn.nz) / length);
							});
						ranges.AddValue(distance);
						// Merging needs a cosine above 0.75; otherwise the corner becomes a new
						// vertex whose index is the tree count before adding.
						if (index >= 0 && distance < 0.25)
						{
							// PaN is a class, so this adds into the stored instance, building a
							// sum of the merged normals.
							kdTree[index].nx += nx;
							kdTree[index].ny += ny;
							kdTree[index].nz += nz;
						}
						else
						{
							index = kdTree.Count;
							kdTree.AddPoint(v);
						}
						indices[k++] = index;
					}
				}
				positions = new Vector3[kdTree.Count];
				normals1 = new Vector3[kdTree.Count];
				for (int i = 0; i < kdTree.Count; i++)
				{
					PaN v = kdTree[i];
					positions[i] = new Vector3(v.px, v.py, v.pz);
					var normal = new Vector3(v.nx, v.ny, v.nz);
					// Normalizing the summed normals gives their average direction.
					normal.Normalize();
					normals1[i] = normal;
				}
			}
			else
			{
				// there are NO indices
				indices = new int[numTriangles * 3 * 2];
				positions = vertices.ToArray();
				// File normals are used only when there is exactly one per triangle; otherwise
				// zeros are filled in and computed below.
				normals1 = normals.Count == numTriangles ? normals.ToArray() : new Vector3[numTriangles]; // normals can be missing (vertex-only files)
				int i = 0, j = 0;
				for (; i < numTriangles; i++)
				{
					// Each corner writes a pair: position index then normal index, e.g. triangle 2
					// gives 6,2,7,2,8,2.
					indices[j++] = i * 3;
					indices[j++] = i;
					indices[j++] = i * 3 + 1;
					indices[j++] = i;
					indices[j++] = i * 3 + 2;
					indices[j++] = i;
					if (normals1[i].IsZero)
					{
						var e1 = vertices[3 * i + 1] - vertices[3 * i];
						var e2 = vertices[3 * i + 2] - vertices[3 * i];
						var normal = Vector3.Cross(e1, e2);
						normal.Normalize();
						normals1[i] = normal;
					}
				}
			}
			var facelist = new FaceList(format, indices, 3);
			var vertexes = new DataSet(positions, normals1, null);
			// The solid name is preferred; a file without one takes the file name.
			var mesh = new Mesh(name ?? Path.GetFileName(fileName), facelist, vertexes)
			{
				SmoothShading = false,
				CustomState = 4L
			};
			if (options != null)
			{
				options.PostProcessMesh(mesh);
			}
			return mesh;
		}

		/// <summary>
		/// Mutable point-and-normal record, so merged normals can be summed in place in the tree.
		/// </summary>
		private class PaN
		{
			public float px, py, pz, nx, ny, nz;
			public PaN(Vector3 vertex, Vector3 normal)
			{
				px = vertex.X;
				py = vertex.Y;
				pz = vertex.Z;
				nx = normal.X;
				ny = normal.Y;
				nz = normal.Z;
			}
		}

		private static Exception GetExpetingFloatException(string fileName, int lineNum, string token)
		{
			return GetException(fileName, lineNum, Properties.Localizable.StrUnexpectedToken_0_WhileExpectingFloatingNumber, token);
		}
		private static Exception GetUnexpectedTokenException(string fileName, int lineNum, string token, string expected)
		{
			return GetException(fileName, lineNum, Properties.Localizable.StrUnexpectedToken_0_WhileExpecting_1_, token, expected);
		}
		/// <summary>
		/// Wraps the formatted message with the file name and line number in an
		/// ApplicationException.
		/// </summary>
		private static Exception GetException(string fileName, int lineNum, string format, params object[] args)
		{
			return new ApplicationException(string.Format(Properties.Localizable.Str_0_1_2_, fileName, lineNum, string.Format(format, args)));
		}
	}
}
