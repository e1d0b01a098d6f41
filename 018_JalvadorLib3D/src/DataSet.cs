/*
 * Holds the per-vertex arrays of a mesh (positions, normals, texture coordinates, tangents,
 * bitangents) and moves them through BinarySerializer. The arrays are not written inline.
 * RegisterCommonObjects first enters them into a shared ObjectMap, WriteBinary then writes one
 * empty child section per non-null array carrying only a reference key, and ReadBinary resolves
 * those keys back through the shared map. Each array kind is bound to a fixed section id and a
 * fixed section name, and both must agree on read.
 */
using SharpDX;
using System.IO;

namespace Jalvador.Lib3D
{
  public class DataSet
  {
    #region Keys for default shared section 

    /// <summary>
    /// Section names written by WriteBinary and demanded by ReadBinary; renaming one stops data
    /// written under the old name from reading back.
    /// </summary>
    private const string Vector3_VertexArray_Name = "Vertices";
    private const string Vector3_NormalArray_Name = "Normals";
    private const string Vector3_UVPoints_Name = "UVPoints";
    private const string Vector3_Tangents_Name = "Tangents";
    private const string Vector3_BiTangents_Name = "BiTangents";

    #endregion
    public Vector3[] VertexPoints;
    public Vector3[] Normals;
    public Vector2[] UVPoints;
    public Vector3[] Tangents;
    public Vector3[] BiTangents;
    /// <summary>
    /// Null and zero-length arrays both count as absent here. WriteBinary and RegisterCommonObjects
    /// test only for null, so an empty array is still registered and written.
    /// </summary>
    public bool HasPoints => VertexPoints != null && VertexPoints.Length > 0;
    public bool HasNormals => Normals != null && Normals.Length > 0;
    public bool HasUVPoints => UVPoints != null && UVPoints.Length > 0;
    public bool HasTangents => Tangents != null && Tangents.Length > 0;
    public bool HasBiTangents => BiTangents != null && BiTangents.Length > 0;

    /// <summary>
    /// Overload for data without tangent frames; Tangents and BiTangents start null.
    /// </summary>
    public DataSet(Vector3[] vertexPoints, Vector3[] normals, Vector2[] uvPoints) : this(vertexPoints, normals, uvPoints, null, null)
    {
    }
    /// <summary>
    /// Stores the caller's arrays by reference, not as copies, so later edits to those arrays show
    /// through this object.
    /// </summary>
    public DataSet(Vector3[] vertexPoints, Vector3[] normals, Vector2[] uvPoints, Vector3[] tangents, Vector3[] bitangents)
    {
      VertexPoints = vertexPoints;
      Normals = normals;
      UVPoints = uvPoints;
      Tangents = tangents;
      BiTangents = bitangents;
    }

    public void Clear()
    {
      VertexPoints = null;
      Normals = null;
      UVPoints = null;
      Tangents = null;
      BiTangents = null;
    }
    public static string GenerateKey(DataSet ms) { return SpatialObject.GenerateKeyName("ds ", ms);}

    #region Serialization
    /// <summary>
    /// Clears every field first, so an array whose section is absent from the stream ends up null
    /// instead of keeping an old value. Each child header is matched by SectionId, and its Name is
    /// checked against the expected constant. The array is then fetched from the shared map by the
    /// header's KeyRef, so the shared map must already hold those objects. Unknown section ids are
    /// skipped, not rejected.
    /// </summary>
    public void ReadBinary(BinaryReader reader, string name, uint sectionCount, BinarySerializer.ObjectMap shared)
    {
      Clear();
      BinarySerializer.ReadObjectSequence(reader, delegate (BinaryReader r, BinarySerializer.SectionHeader h, BinarySerializer.ObjectMap s)
      {
        switch (h.SectionId)
        {
          case 0x0100: // Vector3[] VertexArray name = Vector3_VertexArray_Name
            BinarySerializer.ThrowOnSectionNameMismatch(h.Name, Vector3_VertexArray_Name);
            VertexPoints = shared.Get<Vector3[]>(h.KeyRef);
            break;
          case 0x0200: // Vector3[] NormalArray name = Vector3_NormalArray_Name
            BinarySerializer.ThrowOnSectionNameMismatch(h.Name, Vector3_NormalArray_Name);
            Normals = shared.Get<Vector3[]>(h.KeyRef);
            break;
          case 0x0300: // Vector2[] UVPoints name = Vector3_UVPoints_Name
            BinarySerializer.ThrowOnSectionNameMismatch(h.Name, Vector3_UVPoints_Name);
            UVPoints = shared.Get<Vector2[]>(h.KeyRef);
            break;
          case 0x0400: // Vector3[] Tangents name = Vector3_Tangents_Name
            BinarySerializer.ThrowOnSectionNameMismatch(h.Name, Vector3_Tangents_Name);
            Tangents = shared.Get<Vector3[]>(h.KeyRef);
            break;
          case 0x0500: // Vector3[] BiTangents name = Vector3_BiTangents_Name
            BinarySerializer.ThrowOnSectionNameMismatch(h.Name, Vector3_BiTangents_Name);
            BiTangents = shared.Get<Vector3[]>(h.KeyRef);
            break;
          default:
            BinarySerializer.SkipSection(r, h);
            break;
        }
        return true;
      }, sectionCount, shared);
    }
    /// <summary>
    /// Counts the non-null arrays first because the outer section header is given its subsection
    /// count when it is opened. Example: with only vertices and normals set, the count is 2 and two
    /// child sections follow.
    /// </summary>
    internal void WriteBinary(BinaryWriter writer, BinarySerializer.ObjectMap shared, string refKey)
    {
      uint sectionCount = 0;
      if (VertexPoints != null) sectionCount++;
      if (Normals != null) sectionCount++;
      if (UVPoints != null) sectionCount++;
      if (Tangents != null) sectionCount++;
      if (BiTangents != null) sectionCount++;

      using (new BinarySerializer.SectionWriteContext(writer, 0x600, "%DataSet", sectionCount, refKey))
      {
        if (VertexPoints != null)
        {
          // The child section carries just this key and has no body; the array data itself is
          // expected in the shared map under the same key.
          string key = BinarySerializer.ObjectMap.GenerateRefKey(VertexPoints);
          using (new BinarySerializer.SectionWriteContext(writer, 0x0100, Vector3_VertexArray_Name, 0, key))
          {
          }
          sectionCount--;
        }
        if (Normals != null)
        {
          string key = BinarySerializer.ObjectMap.GenerateRefKey(Normals);
          using (new BinarySerializer.SectionWriteContext(writer, 0x0200, Vector3_NormalArray_Name, 0, key))
          {
          }
          sectionCount--;
        }
        if (UVPoints != null)
        {
          string key = BinarySerializer.ObjectMap.GenerateRefKey(UVPoints);
          using (new BinarySerializer.SectionWriteContext(writer, 0x0300, Vector3_UVPoints_Name, 0, key))
          {
          }
          sectionCount--;
        }
        if (Tangents != null)
        {
          string key = BinarySerializer.ObjectMap.GenerateRefKey(Tangents);
          using (new BinarySerializer.SectionWriteContext(writer, 0x0400, Vector3_Tangents_Name, 0, key))
          {
          }
          sectionCount--;
        }
        if (BiTangents != null)
        {
          string key = BinarySerializer.ObjectMap.GenerateRefKey(BiTangents);
          using (new BinarySerializer.SectionWriteContext(writer, 0x0500, Vector3_BiTangents_Name, 0, key))
          {
          }
          sectionCount--;
        }
      }
    }
    #endregion
    /// <summary>
    /// Registers this object and each non-null array, which are the objects that WriteBinary's
    /// reference keys and ReadBinary's KeyRef lookups point to.
    /// </summary>
    internal void RegisterCommonObjects(BinarySerializer.ObjectMap register)
    {
      register.Register(this);
      if (VertexPoints != null) register.Register(VertexPoints);
      if (Normals != null) register.Register(Normals);
      if (UVPoints != null) register.Register(UVPoints);
      if (Tangents != null) register.Register(Tangents);
      if (BiTangents != null) register.Register(BiTangents);
    }
    /// <summary>
    /// Compares the five arrays in turn and returns false at the first pair that differs.
    /// </summary>
    internal static bool DbgCompare(DataSet d1, DataSet d2)
    {
      if (!BinarySerializer.DbgCompareVectorArrayVector3(d1.VertexPoints, d2.VertexPoints)) return false;
      if (!BinarySerializer.DbgCompareVectorArrayVector3(d1.Normals, d2.Normals)) return false;
      if (!BinarySerializer.DbgCompareVectorArrayVector2(d1.UVPoints, d2.UVPoints)) return false;
      if (!BinarySerializer.DbgCompareVectorArrayVector3(d1.Tangents, d2.Tangents)) return false;
      if (!BinarySerializer.DbgCompareVectorArrayVector3(d1.BiTangents, d2.BiTangents)) return false;
      return true;
    }
  }
}
