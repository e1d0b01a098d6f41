/*
 * Holds a flat array of face indices. Each face vertex carries one index per component in the
 * format, in the order vertex, normal, texture coordinate, tangent, bitangent. The
 * components-per-vertex count is derived from the format, and the face count is derived from the
 * array length. Binary reading and writing go through BinarySerializer, with the index array
 * stored as a shared object that sections reference by key. GetIndicesOf extracts the sorted
 * distinct indices of one component. The extension class supplies counts and offsets for both the
 * index layout and the float vertex layout.
 */
using System;
using System.Collections;
using System.IO;
using Jalvador.Lib3D.Model;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.Lib3D
{
    public class FaceList
    {
        const string Int32_Indices_Array_Name = "Indices";
        const string FaceList_Name = "FaceList";

        FaceList.Format _format;

        [Flags]
        public enum Format : uint
        {
            Undefined = 0x0,
            Vertex = 0x1,
            Normal = 0x2,
            TexCoord = 0x4,
            Tangent = 0x8,
            BiTangent = 0x10,

            /// <summary>
            /// One index per face vertex serves every component. GetComponentsPerVertex then gives
            /// 1, and GetIndicesOf reads at offset 0.
            /// </summary>
            AllIndicesAreSame = 0x80000000,

            V_N_T_Tn_Bi = 0x1F,
        };

        int _componentsPerVertex;
        int _verticesPerFace;


        /// <summary>
        /// Layout example for Vertex|Normal with 3 vertices per face: face f, vertex v keeps its
        /// vertex index at f*6 + v*2 and its normal index one place after it.
        /// </summary>
        public int[] Values;

        public Format DataFormat { get { return _format; } }
        public int ComponentsPerVertex { get { return _componentsPerVertex; } }
        public int VerticesPerFace { get { return _verticesPerFace; } }

        public int FaceCount
        {
            get
            {
                if (this.Values.Length == 0)
                    return 0;

                // Example: 12 values with 2 components and 3 vertices per face give 2 faces.
                // Integer division drops any trailing partial face.
                return Values.Length / (_verticesPerFace * _componentsPerVertex);
            }
        }

        public FaceList(Format format, int[] values, int verticesPerFace)
        {
            _format = format;
            _verticesPerFace = verticesPerFace;

            _componentsPerVertex = _format.GetComponentsPerVertex();
            // The caller's array is kept by reference, not copied.
            Values = values;
        }

        public void Clear()
        {
            _format = Format.Undefined;
            _verticesPerFace = 0;
            _componentsPerVertex = 0;

            Values = null;
        }
        #region Binary Serialization

        /// <summary>
        /// Resets the state, then handles sections by id rather than by position. Unknown section
        /// ids are skipped.
        /// </summary>
        public void ReadBinary(BinaryReader reader, string name, uint sectionCount, BinarySerializer.ObjectMap shared)
        {
            Clear();

            BinarySerializer.ReadObjectSequence(reader,
                (r, h, s) =>
                {
                    switch (h.SectionId)
                    {
                        case BinarySerializer.Raw_SectionId_TypeMap_Fields:
                            uint val32 = reader.ReadUInt32(); 
                            _format = (Format)val32;


                            _componentsPerVertex = reader.ReadInt32();
                            // Zero or negative counts would break the division in FaceCount and
                            // the index stepping, so reading stops with an exception.
                            if (_componentsPerVertex <= 0)
                                throw new System.ApplicationException(System.String.Format("Unexpected ComponentsPerVertex : {0}", _componentsPerVertex));

                            _verticesPerFace = reader.ReadInt32();
                            if (_verticesPerFace <= 0)
                                throw new System.ApplicationException(System.String.Format("Unexpected VerticesPerFace : {0}", _verticesPerFace));
                           
                            return true;


                        case BinarySerializer.Int32_ArrayInStorage_SectionId:
                            BinarySerializer.ThrowOnSectionNameMismatch(h.Name, Int32_Indices_Array_Name);

                            // The array itself comes from the shared object map by the section's
                            // key reference.
                            this.Values = s.Get<int[]>(h.KeyRef);
                            break;                       

                        default:
                            BinarySerializer.SkipSection(r, h);
                            break;
                     }

                    return true;
                },
                sectionCount, shared);

        }

        /// <summary>
        /// The outer section's count equals its child sections: the fields section is always
        /// written, and the indices section only when Values is non-null. Each child section
        /// decrements sectionCount as it is written.
        /// </summary>
        internal void WriteBinary(BinaryWriter writer, BinarySerializer.ObjectMap shared, string refKey)
        {
            uint sectionCount = 1; //+FaceList section

            if (this.Values != null)
                sectionCount++;

            using (new BinarySerializer.SectionWriteContext(writer, BinarySerializer.FaceList_SectionId, FaceList_Name, sectionCount, refKey))
            {
                if (this.Values != null)
                {
                    // Only a reference key is written here. The array contents are stored through
                    // the shared map, where RegisterCommonObjects registers them.
                    string refKeyValues = BinarySerializer.ObjectMap.GenerateRefKey(this.Values);

                    using (new BinarySerializer.SectionWriteContext(writer, BinarySerializer.Int32_ArrayInStorage_SectionId, 
                        Int32_Indices_Array_Name, 0, refKeyValues))
                    { }

                    sectionCount--;
                }

                using (new BinarySerializer.SectionWriteContext(writer, BinarySerializer.Raw_SectionId_TypeMap_Fields, BinarySerializer.Raw_SectionName_TypeMap_Fields, 0, BinarySerializer.ObjectMap.GenerateRawRefKey(this)))
                {
                    writer.Write((uint)this.DataFormat);
                    writer.Write(this.ComponentsPerVertex);
                    writer.Write(this.VerticesPerFace);

                    sectionCount--;
                }
            }
        }

        /// <summary>
        /// Compares format, both counts, face count and index contents.
        /// </summary>
        internal static bool DbgCompare(FaceList f1, FaceList f2)
        {
            if (f1.DataFormat != f2.DataFormat)
                return false;

            if (f1.ComponentsPerVertex != f2.ComponentsPerVertex)
                return false;

            if (f1.VerticesPerFace != f2.VerticesPerFace)
                return false;

            if (f1.FaceCount != f2.FaceCount)
                return false;

            if (!BinarySerializer.DbgCompareVectorArrayInt32(f1.Values, f2.Values))
                return false;

            return true;
        }

        internal void RegisterCommonObjects(BinarySerializer.ObjectMap register)
        {
            register.Register(this);

            if (this.Values != null)        register.Register(this.Values);
        }
        #endregion

        /// <summary>
        /// Returns the distinct indices of one component in ascending order. The result is null
        /// when the format lacks that component or no faces exist. A combined flag that is present
        /// in the format throws. Example: Vertex|Normal|TexCoord with 3 vertices per face reads
        /// TexCoord at f*9 + v*3 + 2.
        /// </summary>
        public int[]	GetIndicesOf(Format	singleComponent)
        {
            int[] ai = null;

            if (this.DataFormat.HasFlag(singleComponent))
            {
                if (singleComponent == FaceList.Format.Vertex || singleComponent == Format.Normal || singleComponent == FaceList.Format.TexCoord || singleComponent == FaceList.Format.Tangent || singleComponent == FaceList.Format.BiTangent)
                {
                    int componentsCount = this.DataFormat.GetComponentsPerVertex();

                    int dataOffset = this.DataFormat.HasFlag(Format.AllIndicesAreSame) ? 0 : this.DataFormat.IndexDataOffset(singleComponent);

                    int faceCount = this.FaceCount;
                    int faceVertexCount = this.VerticesPerFace;

                    //find the highest index in the list
                    int dbg_max = 0;
                    int dbg_readOffset = dataOffset;
                    for (int f = 0; f < faceCount; f++)
                    {
                        for (int v = 0; v < faceVertexCount; v++)
                        {
                            int iii = this.Values[dbg_readOffset + v * componentsCount];
                            if (iii > dbg_max)
                                dbg_max = iii;
                        }
                                              
                        // The read position steps by VerticesPerFace times ComponentsPerVertex
                        // per face.
                        dbg_readOffset += faceVertexCount * componentsCount;
                    }

                    // Sizing the BitArray to the highest index plus one gives every index read a
                    // slot, and duplicates are counted once.
                    BitArray ba = new BitArray(dbg_max + 1);
                    int ndxCount = 0;
                    
                    
                    int readOffset = dataOffset;
                    for (int f = 0; f < faceCount; f++)
                    {
                        for (int v = 0; v < faceVertexCount; v++)
                        {
                            int ndx = this.Values[readOffset + v * componentsCount];
                            
                            if (!ba[ndx])
                            {
                                ba[ndx] = true;
                                ndxCount++;
                            }
                        }

                        readOffset += faceVertexCount * componentsCount;
                    }

                    if (ndxCount > 0)
                    {                                     
                        int ii = 0;
                        ai = new int[ndxCount];
                        // Scanning the bits in order yields the indices sorted ascending.
                        for (int i = 0; i < ba.Length; i++)
                        {
                            if (ba[i])
                                ai[ii++] = i;
                        }
                    }
                }
                else
                {
                    throw new System.ArgumentException("singleComponent" + SharedLibrary.Properties.Localizable.Str_NotASigleComponentPassedAsAParameter);
                }
            }
            return ai;
        }
    }

    internal static class FaceListExtensions
    {
        public static int	GetComponentsPerVertex(this FaceList.Format f)
        {
            // A shared index means one value per vertex, whatever else is flagged. Otherwise each
            // present component adds one, so Vertex|Normal|TexCoord gives 3.
            if ((f & FaceList.Format.AllIndicesAreSame) != 0)
                return 1;

            int result = 0;
            if ((f & FaceList.Format.Vertex) != 0)
                result++;

            if ((f & FaceList.Format.Normal) != 0)
                result++;

            if ((f & FaceList.Format.TexCoord) != 0)
                result++;

            if ((f & FaceList.Format.Tangent) != 0)
                result++;
            
            if ((f & FaceList.Format.BiTangent) != 0)
                result++;

            return result;
        }

        /// <summary>
        /// Gives the position of a component within one face vertex's indices. TexCoord depends on
        /// Normal: Vertex|TexCoord gives 1 and Vertex|Normal|TexCoord gives 2. Tangent and
        /// BiTangent return 3 and 4, their positions in the full V_N_T_Tn_Bi layout.
        /// </summary>
        public static int IndexDataOffset(this FaceList.Format mask, FaceList.Format flag)
        {
            switch (flag)
            {
                case FaceList.Format.Vertex:
                    return 0;

                case FaceList.Format.Normal:
                    return 1;

                case FaceList.Format.TexCoord:
                    return mask.HasFlag(FaceList.Format.Normal) ? 2 : 1;
                    
                case FaceList.Format.Tangent:
                    return 3;
                    
                case FaceList.Format.BiTangent:
                    return 4;

                default:
                    throw new ArgumentException(Lib3D.Properties.Localizable.StrInvalidSubItemAcquired, "flag");
            }
        }

        /// <summary>
        /// Positions, normals, tangents and bitangents each take 3 floats and texture coordinates
        /// take 2, so the full format uses 14.
        /// </summary>
        public static int GetFloatsPerVertex(this FaceList.Format f)
        {
            int result = 0;

            if ((f & FaceList.Format.Vertex) != 0)
                result += 3;

            if ((f & FaceList.Format.Normal) != 0)
                result+=3;

            if ((f & FaceList.Format.TexCoord) != 0)
                result+=2;

            if ((f & FaceList.Format.Tangent) != 0)
                result+=3;

            if ((f & FaceList.Format.BiTangent) != 0)
                result+=3;

            return result;
        }

        /// <summary>
        /// Float offset of a component within a vertex. TexCoord starts at 3 without normals and at
        /// 6 with them. Tangent (8) and BiTangent (11) are their offsets in the full layout.
        /// </summary>
        public static int FloatDataOffset(this FaceList.Format mask, FaceList.Format flag)
        {
            switch (flag)
            { 
                case FaceList.Format.Vertex: 
                    return 0;

                case FaceList.Format.Normal:
                    return 3;

                case FaceList.Format.TexCoord:
                    return mask.HasFlag(FaceList.Format.Normal) ? 6 : 3;

                case FaceList.Format.Tangent:
                    return 8;
                    
                case FaceList.Format.BiTangent:
                    return 11;

                default:
                    throw new ArgumentException(Lib3D.Properties.Localizable.StrInvalidSubItemAcquired, "flag");
            }
        }

        public static int	GetBytesPerVertex(this FaceList.Format f)
        {
            // 4 bytes per float, so the full format uses 56 bytes.
            return GetFloatsPerVertex(f) * 4;
        }

        public static string GetShortString(this FaceList.Format f)
        {
            // Always starts with P. Example: Vertex|Normal|TexCoord gives "PNTc".
            System.Text.StringBuilder	sb = new System.Text.StringBuilder("P", 10);

            if (f.HasFlag(FaceList.Format.Normal))
                sb.Append("N");

            if (f.HasFlag(FaceList.Format.TexCoord))
                sb.Append("Tc");

            if (f.HasFlag(FaceList.Format.Tangent))
                sb.Append("Tn");

            if (f.HasFlag(FaceList.Format.BiTangent))
                sb.Append("Bi");

            return sb.ToString();
        }       
    }
}
