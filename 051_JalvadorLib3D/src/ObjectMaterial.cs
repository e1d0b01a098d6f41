/*
 * Parses a Wavefront MTL material library into ObjectMaterial records, one per newmtl entry, in
 * file order. FromMTL reads the file line by line, keeping the current ObjectMaterial and a
 * pending Material that collects color, power and alpha values. When the next newmtl line or the
 * end of the file is reached, that Material is attached only if a Ka, Kd, Ks, Ns or illum line was
 * seen; otherwise Material stays null. Texture fields keep the file names exactly as written, and
 * GetDataFiles collects the non-empty ones.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using SharpDX;
using Jalvador.Lib3D.Render;

namespace Jalvador.Lib3D
{
	public class ObjectMaterial
	{
		public ObjectMaterial(string filePath)
		{
			FilePath = filePath;
		}

		/// <summary>
		/// Set by FromMTL to the directory that contains the MTL file, not to the file path itself.
		/// </summary>
		public readonly string FilePath;
		public string Name;
		/// <summary>
		/// Stays null for an entry that had no Ka, Kd, Ks, Ns or illum line; a d or Tr line alone
		/// does not attach it.
		/// </summary>
		public Material? Material = null;
		public int IlluminationModel;
		public string AmbientTexture;
		public string DiffuseTexture;
		public string SpecularTextureMap;
		public string SpecularHighlightTextureMap;
		public string AlphaTextureMap;
		public string BumpTextureMap;
		public string DisplacementextureMap;
		public string StencilDecalTextureMap;

		public float IndexOfRefraction;

		/// <summary>
		/// Parses three consecutive tokens starting at startIndex as red, green and blue with the
		/// invariant culture, so "0.5" reads the same under any locale; a line with fewer tokens
		/// throws.
		/// </summary>
		public static Color3 ReadColor(string[] components, int startIndex)
		{
			return new Color3(
				float.Parse(components[startIndex], CultureInfo.InvariantCulture),
				float.Parse(components[startIndex + 1], CultureInfo.InvariantCulture),
				float.Parse(components[startIndex + 2], CultureInfo.InvariantCulture));
		}

		/// <exception cref="IOException"></exception>
		/// <exception cref="OutOfMemoryException"></exception>
		public static ObjectMaterial[] FromMTL(string fileName)
		{
			var materialsList = new System.Collections.ArrayList();
			ObjectMaterial material = null;
			var hasValidMaterial = false;
			var matMaterial = new Material { Alpha = 1 };
			var path = Path.GetDirectoryName(fileName);
			using (var sr = new StreamReader(fileName))
			{
				string line;
				while ((line = sr.ReadLine()) != null)
				{
					if (line.Length == 0 || line[0] == '#') continue;
					var components = line.Trim().Split(OBJImport.SplitSpace, StringSplitOptions.RemoveEmptyEntries);
					// Skips lines that have only a keyword, so every branch below can read
					// components[1].
					if (1 >= components.Length) continue;
					if (String.Compare(components[0], "newmtl", StringComparison.OrdinalIgnoreCase) == 0)
					{
						// Attaches the previous entry's collected values before the next entry
						// starts; the new Material begins with Alpha 1, so an entry without d or
						// Tr is opaque.
						if (material != null)
						{
							if (hasValidMaterial) material.Material = matMaterial;
						}
						hasValidMaterial = false;
						matMaterial = new Material {Alpha = 1};
						material = new ObjectMaterial(path) { Name = components[1] };
						materialsList.Add(material);
					}
					else if (String.Compare(components[0], "Ka", StringComparison.OrdinalIgnoreCase) == 0)
					{
						hasValidMaterial = true;
						matMaterial.Ambient = ReadColor(components, 1);
					}
					else if (String.Compare(components[0], "Kd", StringComparison.OrdinalIgnoreCase) == 0)
					{
						hasValidMaterial = true;
						matMaterial.Diffuse = ReadColor(components, 1);
					}
					else if (String.Compare(components[0], "Ks", StringComparison.OrdinalIgnoreCase) == 0)
					{
						hasValidMaterial = true;
						matMaterial.Specular = ReadColor(components, 1);
					}
					else if (String.Compare(components[0], "Ns", StringComparison.OrdinalIgnoreCase) == 0)
					{
						hasValidMaterial = true;
						matMaterial.Power = float.Parse(components[1], CultureInfo.InvariantCulture);
					}
					else if (String.Compare(components[0], "illum", StringComparison.OrdinalIgnoreCase) == 0)
					{
						hasValidMaterial = true;
						material.IlluminationModel = int.Parse(components[1]);
					}
					else if (String.Compare(components[0], "d", StringComparison.OrdinalIgnoreCase) == 0)
					{
						float a = float.Parse(components[1], CultureInfo.InvariantCulture);
						// Clamps dissolve to the range 0 to 1; for example, d 1.3 gives Alpha 1.
						matMaterial.Alpha = Math.Min(1, Math.Max(a, 0));
					}
					else if (String.Compare(components[0], "Tr", StringComparison.OrdinalIgnoreCase) == 0)
					{
						float a = float.Parse(components[1], CultureInfo.InvariantCulture);
						// Tr is transparency, so Alpha is its complement clamped to 0 to 1: Tr
						// 0.25 gives 0.75, and Tr 1.5 gives 0.
						matMaterial.Alpha = Math.Min(1, Math.Max(1 - a, 0));
					}
					else if (String.Compare(components[0], "Ni", StringComparison.OrdinalIgnoreCase) == 0)
					{
						material.IndexOfRefraction = float.Parse(components[1], CultureInfo.InvariantCulture);
					}
					else if (String.Compare(components[0], "map_Ka", StringComparison.OrdinalIgnoreCase) == 0)
					{
						material.AmbientTexture = components[1];
					}
					else if (String.Compare(components[0], "map_Kd", StringComparison.OrdinalIgnoreCase) == 0)
					{
						material.DiffuseTexture = components[1];
					}
					else if (String.Compare(components[0], "map_Ks", StringComparison.OrdinalIgnoreCase) == 0)
					{
						material.SpecularTextureMap = components[1];
					}
					else if (String.Compare(components[0], "map_Ns", StringComparison.OrdinalIgnoreCase) == 0)
					{
						material.SpecularHighlightTextureMap = components[1];
					}
					else if (String.Compare(components[0], "map_d", StringComparison.OrdinalIgnoreCase) == 0)
					{
						material.AlphaTextureMap = components[1];
					}
					else if (String.Compare(components[0], "map_bump", StringComparison.OrdinalIgnoreCase) == 0 ||
						String.Compare(components[0], "bump", StringComparison.OrdinalIgnoreCase) == 0)
					{
						// Tokens starting with '-' are skipped, and each remaining token
						// overwrites BumpTextureMap, so the last one wins: for "bump -bm 0.5
						// tex.png", 0.5 is stored first and then replaced by tex.png.
						for (int i = 1; i < components.Length; ++i)
						{
							if (components[i].StartsWith("-")) continue;
							material.BumpTextureMap = components[i];
						}
					}
					else if (String.Compare(components[0], "disp", StringComparison.OrdinalIgnoreCase) == 0)
					{
						material.DisplacementextureMap = components[1];
					}
					else if (String.Compare(components[0], "decal", StringComparison.OrdinalIgnoreCase) == 0)
					{
						material.StencilDecalTextureMap = components[1];
					}
				} // while ((line = sr.ReadLine()) != null)
				// The last entry has no newmtl line after it, so its Material is attached here.
				if (material != null)
				{
					if (hasValidMaterial) material.Material = matMaterial;
				}
			} // using (StreamReader sr = new StreamReader(fileName))
			// An empty file, or one with no newmtl line, yields an empty array.
			return (ObjectMaterial[])materialsList.ToArray(typeof(ObjectMaterial));
		}

		private static void AddIfNotEmpty(string s, List<string> list)
		{
			if (!string.IsNullOrEmpty(s)) list.Add(s);
		}

		/// <summary>
		/// Returns texture names in a fixed order (ambient, diffuse, specular, highlight, alpha,
		/// bump, displacement, decal), skipping null or empty ones; the names are not joined with
		/// FilePath.
		/// </summary>
		public List<string> GetDataFiles()
		{
			var result = new List<string>();
			AddIfNotEmpty(AmbientTexture, result);
			AddIfNotEmpty(DiffuseTexture, result);
			AddIfNotEmpty(SpecularTextureMap, result);
			AddIfNotEmpty(SpecularHighlightTextureMap, result);
			AddIfNotEmpty(AlphaTextureMap, result);
			AddIfNotEmpty(BumpTextureMap, result);
			AddIfNotEmpty(DisplacementextureMap, result);
			AddIfNotEmpty(StencilDecalTextureMap, result);
			return result;
		}
	}
}
