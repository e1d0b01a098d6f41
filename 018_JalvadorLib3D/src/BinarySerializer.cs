/*
 * Reads and writes a chunked binary geometry format in which every piece of data is a section. A
 * section is a header carrying a signature word, name, object count, reference key and a byte
 * size, followed by its data; SectionWriteContext patches the byte size in after the section body
 * is written. WriteBinaryGeometry opens one geometry section, gathers every mesh's shared arrays,
 * materials, data sets and face lists into an ObjectMap, writes them as one common-objects
 * section, then writes each mesh. LoadBinaryGeometry walks the same layout with
 * ReadObjectSequence, rebuilding the ObjectMap so that meshes read later can resolve references by
 * key. The array helpers move an element count and then raw element bytes in chunks, and unknown
 * sections are skipped by their stored size.
 */
using SharpDX;
using System;
using System.IO;
using System.Collections.Generic;
using Jalvador.Lib3D.Render;
using Jalvador.Lib3D.Properties;

namespace Jalvador.Lib3D
{
    public class BinarySerializer
    {
        /// <summary>
        /// Header that precedes each section's data. On disk it is an 8-byte signature word, Name
        /// as a length-prefixed string, ObjCount, KeyRef as a length-prefixed string, and
        /// DataSizeInBytes; the constructor and WriteHeader must keep this exact order.
        /// </summary>
        public class SectionHeader
        {
            public readonly uint SectionId;
            public readonly uint ObjCount;
            /// <summary>
            /// Bytes of section data following the header, not counting the header itself;
            /// SkipSection seeks forward by this value.
            /// </summary>
            public readonly uint DataSizeInBytes;
            public readonly string Name;
            public readonly string KeyRef;

            // Reading
            public SectionHeader(BinaryReader reader)
            {
                // Consumes the 8-byte signature word first; a word lacking the constant's bits
                // means the stream is not positioned at a section start.
                if (!ReadSignatureId(reader, out SectionId))
                    throw new ApplicationException("Section signature Id error");
                Name = reader.ReadString();
                ObjCount = reader.ReadUInt32();
                KeyRef = reader.ReadString();
                DataSizeInBytes = reader.ReadUInt32();
            }

            /// <summary>
            /// Writes a header with a zero placeholder for the size and returns, through
            /// byteSizePos, the stream position of that placeholder so it can be overwritten once
            /// the data length is known. A null name is stored as an empty string, while refKey is
            /// written as given.
            /// </summary>
            public static void WriteHeader(BinaryWriter writer, uint signature, string name, uint objCount, string refKey, out long byteSizePos)
            {
                WriteSignatureId(writer, signature);
                writer.Write(name ?? string.Empty);
                writer.Write(objCount);
                writer.Write(refKey);
                // Flushing first makes the position read from the base stream include every header
                // byte written so far.
                writer.Flush();
                byteSizePos = writer.BaseStream.Seek(0, SeekOrigin.Current);
                writer.Write((uint)0);
            }

            /// <summary>
            /// Accepts the word only if every bit of Id_Signature_1 is set in it, then removes
            /// those bits with XOR and shifts right by 16 to recover the id that WriteSignatureId
            /// stored.
            /// </summary>
            private static bool ReadSignatureId(BinaryReader reader, out uint signature)
            {
                UInt64 value = reader.ReadUInt64();
                if ((value & Id_Signature_1) != Id_Signature_1)
                {
                    signature = 0;
                    return false;
                }
                signature = (uint)((value ^ Id_Signature_1) >> 16);
                return true;
            }
            private static void WriteSignatureId(BinaryWriter writer, uint signature)
            {
                UInt64 value = signature;
                // The id is moved up 16 bits and then combined with the constant; for example the
                // mesh id 0x700 becomes 0x7000000 before the OR.
                value = Id_Signature_1 | (value << 16);
                writer.Write(value);
            }

        }


        /// <summary>
        /// Bit pattern that every section signature word must contain; ReadSignatureId checks for
        /// it and strips it off.
        /// </summary>
        private const ulong Id_Signature_1 = 9332021377865097758UL;
        /// <summary>
        /// Section ids; each is stored shifted left by 16 inside the signature word, and readers
        /// dispatch on the recovered value.
        /// </summary>
        public const uint Vertex3Array_Id = 0x100;
        public const uint Normal3Array_Id = 0x200;
        public const uint UVPoints2Array_Id = 0x300;
        public const uint Tangents3_Array_Id = 0x400;
        public const uint BiTangents3_Array_Id = 0x500;
        public const uint Jalvador_DataSet_Id = 0x600;
        public const uint Jalvador_Mesh_Id = 0x700;
        public const uint Jalvador_RenderingFlags32_Id = 0x800;
        public enum RenderFlags32 { None = 0, Smooth = 0x0001 }
        public const uint Jalvador_FaceList_Id = 0x900;
        public const uint Jalvador_FacelistFormatFlags32_Id = 0xA00;
        public const uint Jalvador_ObjectMaterial_Id = 0xB00;
        public const uint Jalvador_RenderMaterial_Id = 0xC00;
        public const uint Jalvador_RawFields_Id = 0xD00;
        public const uint Jalvador_Geometry_Id = 0xE00;
        public const uint Jalvador_Color3_Id = 0x1000;

        public const uint Int32_Array_Id = 0xF00;
        public const uint Vector3_Array_Id = 0x1000;
        public const uint Vector2_Array_Id = 0x2000;

        /// <summary>
        /// Id of the section that holds an ObjectMap's shared objects; LoadBinaryGeometry hands
        /// that section's contents to ObjectMap.ReadCommonObjects.
        /// </summary>
        public const uint Jalvador_Common_Objects_Id = 0x3000;

        // Section ids under the names the object readers and writers use.
        public const uint FaceList_SectionId = Jalvador_FaceList_Id;
        public const uint Int32_ArrayInStorage_SectionId = Int32_Array_Id;
        public const uint Raw_SectionId_TypeMap_Fields = Jalvador_RawFields_Id;
        public const string Raw_SectionName_TypeMap_Fields = Jalvador_RawFields_Name;

        public enum Kw : uint
        {
            RenderMaterials = Jalvador_ObjectMaterial_Id,
            Material = Jalvador_RenderMaterial_Id,
            Materials = Jalvador_RawFields_Id,
        }


        /// <summary>
        /// LoadBinaryGeometry requires the outermost section to carry this name as well as
        /// Jalvador_Geometry_Id.
        /// </summary>
        public const string Jalvador_Geometry_Name = "%JalvadorGeometryBin";
        public const string Jalvador_RawFields_Name = "%RawFields";

        public const string Jalvador_Common_Objects_Name = "%Common";

        public const string Vector3_Array_Name = "%Vector3[]";
        public const string Vector2_Array_Name = "%Vector3[]";
        public const string Int32_Array_Name = "%Int32[]";


        public const string ObjMaterial_Name = "%ObjMaterial";
        public const string Material_Name = "%Material";
        public const string DataSet_Name = "%DataSet";
        public const string FaceList_Name = "%FaceList";

        /// <summary>
        /// Scope object that writes a section header when constructed and, on Dispose, back-fills
        /// the header's size field with the number of bytes written since the header ended. Nesting
        /// works because each context records its own positions, and an outer section's size
        /// includes the inner headers and data. Seeking back requires a seekable stream.
        /// </summary>
        public class SectionWriteContext : IDisposable
        {
            private long _byteSizePos;
            private long _dataPos;
            private BinaryWriter _writer;

            public SectionWriteContext(BinaryWriter writer, uint signature, string name, uint objCount, string refKey)
            {
                // An empty key is refused because readers register each section's object under its
                // KeyRef.
                if(string.IsNullOrEmpty(refKey))
                    throw new ArgumentException("refKey cannot be null or empty");

                SectionHeader.WriteHeader(writer, signature, name, objCount, refKey, out _byteSizePos);
                writer.Flush();
                // Start of the section body; the size stored later is measured from here, so the
                // header itself is excluded.
                _dataPos = writer.BaseStream.Seek(0, SeekOrigin.Current);
                _writer = writer;
            }

            public void Dispose()
            {
                // Back-patching is done only while the base stream is still writable.
                if (_writer.BaseStream != null && _writer.BaseStream.CanWrite)
                {
                    _writer.Flush();
                    // Example: if the body starts at 40 and writing stops at 52, the value 12 is
                    // written at _byteSizePos, and the position returns to 52 so that following
                    // sections continue after this one.
                    long cur = _writer.BaseStream.Seek(0, SeekOrigin.Current);
                    _writer.BaseStream.Seek(_byteSizePos, SeekOrigin.Begin);
                    _writer.Write((uint)(cur - _dataPos));
                    _writer.BaseStream.Seek(cur, SeekOrigin.Begin);
                }
            }
        }
        
        /// <summary>
        /// Registry of objects that several meshes can share, kept in one table per supported type
        /// and keyed by reference strings, so that each object is written once in the common
        /// section and referred to by key elsewhere. When writing, objects are registered and then
        /// emitted by per-type section writers. When reading, ReadCommonObjects refills the tables
        /// from the section KeyRefs.
        /// </summary>
        public class ObjectMap
        {
            /// <summary>
            /// Key templates: a type prefix plus the object's hash code formatted as an unsigned
            /// number.
            /// </summary>
            const string Vector3ArrRefTemplate = "V3arr#{0}";
            const string Vector2ArrRefTemplate = "V2arr#{0}";
            const string Int32ArrRefTemplate = "Int32arr#{0}";
            const string MaterialRefTemplate = "RenderMat#{0}";
            const string ObjectMaterialRefTemplate = "ObjMat#{0}";
            const string DataSetRefTemplate = "DataSet#{0}";
            const string FaceListRefTemplate = "FaceList#{0}";
            const string GeometryRefTemplate = "Geometry#{0}";
            const string MeshRefTemplate = "Msh#{0}";
            const string CommonObjectsRefTemplate = "Common#{0}";
            const string RawDataRefTemplate = "Raw#{0}";


            /// <summary>
            /// Per-type table holding a two-way mapping between objects and reference keys,
            /// together with the delegate that writes all of its objects as sections.
            /// </summary>
            class SharedObjectType
            {
                public delegate uint WriteBinaryDelegate(BinaryWriter writer, Dictionary<object, string> objSet, SharedObjectType context);
                public uint ItemCount => (uint)ObjSet.Count;

                /// <summary>
                /// Keys compare with the objects' own Equals and GetHashCode, which for arrays
                /// means by reference, so two arrays with equal contents become two entries.
                /// </summary>
                Dictionary<object, string> ObjSet = new Dictionary<object, string>();
                Dictionary<string, object> RefSet = new Dictionary<string, object>();

                string _refKeyNameTemplate;

                WriteBinaryDelegate _sectionWriter;
                public readonly int WriteOrder;
                public readonly ObjectMap Owner;

                public SharedObjectType(ObjectMap owner, string refKeyTemplate, int writeOrder, WriteBinaryDelegate sectionWriter)
                {
                    Owner = owner;
                    _refKeyNameTemplate = refKeyTemplate;
                    WriteOrder = writeOrder;
                    _sectionWriter = sectionWriter;
                }

                public string GenerateRefKey(object obj)
                {
                    // Example: a hash code of -1 cast to uint gives 4294967295, so the Vector3
                    // template yields "V3arr#4294967295".
                    return string.Format(_refKeyNameTemplate, (uint)obj.GetHashCode());
                }

                public string Register(object obj)
                {
                    string refKey = string.Format(_refKeyNameTemplate, (uint)obj.GetHashCode());
                    RegisterInternal(obj, refKey, ObjSet, RefSet);
                    return refKey;
                }

                public void Register(object obj, string refKey)
                {
                    RegisterInternal(obj, refKey, ObjSet, RefSet);
                }

                public object Get(string refKey)
                {
                    object obj;
                    RefSet.TryGetValue(refKey, out obj);
                    return obj;
                }

                /// <summary>
                /// The first registration wins in both directions. An object already present keeps
                /// its first key, and a key already present keeps pointing to its first object, so
                /// registering the same object twice adds nothing.
                /// </summary>
                static void RegisterInternal(object obj, string key, Dictionary<object, string> objRegistry, Dictionary<string, object> refRegistry)
                {
                    if (!objRegistry.ContainsKey(obj))
                        objRegistry[obj] = key;
                    if (!refRegistry.ContainsKey(key))
                        refRegistry[key] = obj;
                }

                /// <summary>
                /// Returns the number of sections written; a table without a writer writes nothing
                /// and returns 0.
                /// </summary>
                public uint WriteBinary(BinaryWriter writer)
                {
                    if (_sectionWriter != null)
                        return _sectionWriter(writer, ObjSet, this);
                    return 0;
                }

                public bool HasObject(string refKey)
                {
                    return RefSet.ContainsKey(refKey);
                }
            }

            /// <summary>
            /// Looked up by exact Type; only the types added in the constructor are supported.
            /// </summary>
            Dictionary<Type, SharedObjectType> _map = new Dictionary<Type, SharedObjectType>();

            public ObjectMap()
            {
                // Render materials and object materials write themselves through their own
                // WriteBinary. They receive this map so they can refer to other shared objects by
                // key.
                _map[typeof(BoxedMaterial)] = new SharedObjectType(this, MaterialRefTemplate, 0, (BinaryWriter writer, Dictionary<object, string> objSet, SharedObjectType context) =>
                        {
                          uint objCount = 0;
                          foreach(var pair in objSet)
                          {
                              var mat = pair.Key as BoxedMaterial;
                              if(mat != null)
                              {
                                  mat.WriteBinary(writer, context.Owner, context.GenerateRefKey(mat));
                                  objCount++;
                              }
                          }
                          return objCount;
                        });
                _map[typeof(ObjectMaterial)] = new SharedObjectType(this, ObjectMaterialRefTemplate, 1, (BinaryWriter writer, Dictionary<object, string> objSet, SharedObjectType context) =>
                {
                    uint objCount = 0;
                    foreach (var pair in objSet)
                    {
                        var mat = pair.Key as ObjectMaterial;
                        if (mat != null)
                        {
                            mat.WriteBinary(writer, context.Owner, context.GenerateRefKey(mat));
                            objCount++;
                        }
                    }
                    return objCount;
                });
                // Arrays are written here directly, one section per array. Each section has no
                // name, an object count of 0 and the registered key as KeyRef, and is followed by
                // the element count and element bytes from WriteArrayEx.
                _map[typeof(Vector3[])] = new SharedObjectType(this, Vector3ArrRefTemplate, 2, (BinaryWriter writer, Dictionary<object, string> objSet, SharedObjectType context) =>
                {
                    uint objCount = 0;
                    foreach (var pair in objSet)
                    {
                        Vector3[] array = pair.Key as Vector3[];
                        if (array != null)
                        {
                            using (new SectionWriteContext(writer, Vector3_Array_Id, string.Empty, 0, pair.Value))
                                WriteArrayEx(writer, array);
                            objCount++;
                        }
                    }
                    return objCount;
                });
                _map[typeof(Vector2[])] = new SharedObjectType(this, Vector2ArrRefTemplate, 2, (BinaryWriter writer, Dictionary<object, string> objSet, SharedObjectType context) =>
                {
                    uint objCount = 0;
                    foreach (var pair in objSet)
                    {
                        Vector2[] array = pair.Key as Vector2[];
                        if (array != null)
                        {
                            using (new SectionWriteContext(writer, Vector2_Array_Id, string.Empty, 0, pair.Value))
                                WriteArrayEx(writer, array);
                            objCount++;
                        }
                    }
                    return objCount;
                });
                _map[typeof(int[])] = new SharedObjectType(this, Int32ArrRefTemplate, 2, (BinaryWriter writer, Dictionary<object, string> objSet, SharedObjectType context) =>
                {
                    uint objCount = 0;
                    foreach (var pair in objSet)
                    {
                        int[] array = pair.Key as int[];
                        if (array != null)
                        {
                            using (new SectionWriteContext(writer, Int32_Array_Id, string.Empty, 0, pair.Value))
                                WriteArrayEx(writer, array);
                            objCount++;
                        }
                    }
                    return objCount;
                });
                // Data sets and face lists also write themselves; their keys come from the static
                // GenerateRefKey overloads, which use the same templates as registration.
                _map[typeof(DataSet)] = new SharedObjectType(this, DataSetRefTemplate, 4, (BinaryWriter writer, Dictionary<object, string> objSet, SharedObjectType context) =>
                {
                    uint objCount = 0;
                    foreach (var pair in objSet)
                    {
                        DataSet dataSet = pair.Key as DataSet;
                        if (dataSet != null)
                        {
                            dataSet.WriteBinary(writer, context.Owner, GenerateRefKey(dataSet));
                            objCount++;
                        }
                    }
                    return objCount;
                });
                _map[typeof(FaceList)] = new SharedObjectType(this, FaceListRefTemplate, 3, (BinaryWriter writer, Dictionary<object, string> objSet, SharedObjectType context) =>
                {
                    uint objCount = 0;
                    foreach (var pair in objSet)
                    {
                        FaceList faceList = pair.Key as FaceList;
                        if (faceList != null)
                        {
                            faceList.WriteBinary(writer, context.Owner, GenerateRefKey(faceList));
                            objCount++;
                        }
                    }
                    return objCount;
                });
            }

            /// <summary>
            /// Reads the objCount sections that follow a common-objects header, builds each object
            /// according to its section id and registers it under that section's KeyRef. Each
            /// object is registered only after its own section has been read, so an object that
            /// refers to another shared object can find it only if that one came earlier in the
            /// sequence. Unrecognised ids are skipped by size.
            /// </summary>
            public static ObjectMap ReadCommonObjects(BinaryReader reader, uint objCount)
            {
                ObjectMap common = new ObjectMap();
                ReadObjectSequence(reader, (BinaryReader r, SectionHeader h, ObjectMap co) =>
                {
                    switch (h.SectionId)
                    {
                        case Vector3_Array_Id:
                            Vector3[] v3;
                            // Vector arrays are read element by element as structures, matching
                            // the layout WriteArrayEx produces.
                            ReadArrayEx(reader, out v3);
                            common.Register(v3, h.KeyRef);
                            break;
                        case Vector2_Array_Id:
                            Vector2[] v2;
                            ReadArrayEx(reader, out v2);
                            common.Register(v2, h.KeyRef);
                            break;
                        case Int32_Array_Id:
                            int[] i32;
                            // Int32 arrays are read with the block-copy path, which works because
                            // int is a primitive type.
                            ReadArray(reader, out i32);
                            common.Register(i32, h.KeyRef);
                            break;
                        case Jalvador_ObjectMaterial_Id:
                            // Each object is created empty and then fills itself from the stream,
                            // using the header's name and count and this map for resolving
                            // references.
                            ObjectMaterial objMaterial = new ObjectMaterial(null);
                            objMaterial.ReadBinary(reader, h.Name, h.ObjCount, common);
                            common.Register(objMaterial, h.KeyRef);
                            break;
                        case Jalvador_RenderMaterial_Id:
                            BoxedMaterial renderMaterial = new BoxedMaterial(default(Render.Material));
                            renderMaterial.ReadBinary(reader, h.Name, h.ObjCount, common);
                            common.Register(renderMaterial, h.KeyRef);
                            break;
                        case Jalvador_DataSet_Id:
                            DataSet dataSet = new DataSet(null, null, null);
                            dataSet.ReadBinary(reader, h.Name, h.ObjCount, common);
                            common.Register(dataSet, h.KeyRef);
                            break;
                        case Jalvador_FaceList_Id:
                            FaceList faceList = new FaceList(FaceList.Format.Undefined, null, 0);
                            faceList.ReadBinary(reader, h.Name, h.ObjCount, common);
                            common.Register(faceList, h.KeyRef);
                            break;
                        default:
                            SkipSection(r, h);
                            break;
                    }
                    return true;
                }, objCount, common);
                return common;
            }

            /// <summary>
            /// Returns null when T has no table or the key is unknown.
            /// </summary>
            public T Get<T>(string refKey) where T: class
            {
                SharedObjectType sObj;
                if (_map.TryGetValue(typeof(T), out sObj))
                    return (T)sObj.Get(refKey);
                return default(T);
            }
            public bool HasObject<T>(string refKey)
            {
                SharedObjectType objType;
                return _map.TryGetValue(typeof(T), out objType) && objType.HasObject(refKey);
            }

            /// <summary>
            /// The table is chosen by the type argument T rather than by obj's runtime type, so the
            /// call succeeds only when T is one of the registered types.
            /// </summary>
            public string Register<T> (T obj) where T: class
            {
                SharedObjectType objType;
                if (!_map.TryGetValue(typeof(T), out objType))
                    throw new ArgumentException(string.Format(Localizable.StrType_0_NotSupported, obj.GetType()));
                return objType.Register(obj);
            }
            public void Register<T>(T obj, string refKey) where T: class
            {
                if (string.IsNullOrEmpty(refKey))
                    throw new ArgumentException(string.Format(Localizable.StrKeyForObjectOfType_0_CannotBeNullOrEmpty, obj.GetType()));

                SharedObjectType objType;
                if (!_map.TryGetValue(typeof(T), out objType))
                    throw new ArgumentException(string.Format(Localizable.StrType_0_NotSupported, obj.GetType()));
                objType.Register(obj, refKey);
            }


            /// <summary>
            /// The static key builders produce the same string that registering the object would,
            /// so code can compute a reference key without going through the map.
            /// </summary>
            public static string GenerateRefKey(Vector3[] obj)
            {
                return string.Format(Vector3ArrRefTemplate, (uint)obj.GetHashCode());
            }
            public static string GenerateRefKey(Vector2[] obj)
            {
                return string.Format(Vector2ArrRefTemplate, (uint)obj.GetHashCode());
            }
            public static string GenerateRefKey(int[] obj)
            {
                return string.Format(Int32ArrRefTemplate, (uint)obj.GetHashCode());
            }
            public static string GenerateRefKey(BoxedMaterial obj)
            {
                return string.Format(MaterialRefTemplate, (uint)obj.GetHashCode());
            }
            public static string GenerateRefKey(ObjectMaterial obj)
            {
                return string.Format(ObjectMaterialRefTemplate, (uint)obj.GetHashCode());
            }
            public static string GenerateRefKey(DataSet obj)
            {
                return string.Format(DataSetRefTemplate, (uint)obj.GetHashCode());
            }
            public static string GenerateRefKey(FaceList obj)
            {
                return string.Format(FaceListRefTemplate, (uint)obj.GetHashCode());
            }
            /// <summary>
            /// Mesh, ObjectMap and raw-data keys use templates that no table registers under.
            /// </summary>
            public static string GenerateRefKey(Mesh obj)
            {
                return string.Format(MeshRefTemplate, (uint)obj.GetHashCode());
            }
            public static string GenerateRefKey(ObjectMap obj)
            {
                return string.Format(CommonObjectsRefTemplate, (uint)obj.GetHashCode());
            }
            public static string GenerateRawRefKey(object obj)
            {
                return string.Format(RawDataRefTemplate, (uint)obj.GetHashCode());
            }

            /// <summary>
            /// Writes one common-objects section whose header ObjCount is the total of registered
            /// items across all tables, then lets each table write its sections inside it. The
            /// reader loops over that count, so each registered object has to produce exactly one
            /// section.
            /// </summary>
            internal void WriteBinary(BinaryWriter writer, string name, string refKey)
            {
                SharedObjectType[] ordered = new SharedObjectType[_map.Values.Count];
                uint totalCount = 0;
                uint ctr = 0;
                foreach (var obj in _map)
                {   
                    ordered[ctr++] = obj.Value;
                    totalCount += obj.Value.ItemCount;
                }
                Array.Sort(ordered, (SharedObjectType x, SharedObjectType y) =>
                {
                    return x.WriteOrder > y.WriteOrder ? 1 : x.WriteOrder == y.WriteOrder ? 0 : -1;
                });

                using (new SectionWriteContext(writer, Jalvador_Common_Objects_Id, name, totalCount, refKey))
                {
                    foreach (var obj in _map)
                    {
                        totalCount -= obj.Value.WriteBinary(writer);
                    }
                }
            }
        }


        /// <summary>
        /// Called once per section header. The handler must consume or skip exactly that section's
        /// data, because the next header is read from wherever the stream is left.
        /// </summary>
        public delegate bool ReadObjectDataDelegate(BinaryReader reader, SectionHeader headerContext, ObjectMap shared);

        /// <summary>
        /// Reads a uint count and then count elements by copying raw bytes. Buffer.BlockCopy
        /// accepts only arrays of primitive types, so struct types go through ReadArrayEx instead.
        /// </summary>
        public static void ReadArray<T>(BinaryReader reader, out T[] result)
        {
            const int ChunkSize = 10 * 1024;

            int elementSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));
            // Staging buffer that holds 10240 elements.
            byte[] dataInRaw = new byte[ChunkSize * elementSize];
            T[] data = null;
            int offset = 0;
            try
            {
                int count = ReadElementCount(reader, elementSize);
                long byteSize = (long)count * elementSize;

                data = new T[count];
                int curRead;

                // Example with int (4 bytes) and 25000 elements: 100000 bytes arrive in reads of
                // up to 40960 bytes, giving offsets of 10240, 20480 and 25000.
                while (byteSize > 0 && (curRead = reader.Read(dataInRaw, 0, (int)Math.Min(byteSize, dataInRaw.Length))) != 0)
                {
                    // A read that ends partway through an element cannot be copied and is treated
                    // as corrupt data.
                    if (curRead % elementSize != 0)
                        throw new ApplicationException("Element data misalignment");
                    System.Buffer.BlockCopy(dataInRaw, 0, data, offset * elementSize, curRead);
                    offset += curRead / elementSize;
                    byteSize -= curRead;
                }
                // A stream that ends early stops the loop with 0 bytes read and leaves offset
                // short of count.
                if (offset != count)
                    throw new ApplicationException("Error reading element sequence");
            }
            catch (System.IO.EndOfStreamException e)
            {
                throw new ApplicationException("Unexpected end of data", e);
            }
            result = data;
        }
        /// <summary>
        /// Same wire layout as ReadArray, but each element is converted with Marshal.PtrToStructure
        /// from an unmanaged copy of the bytes, which works for structs such as Vector3 and
        /// Vector2. The unmanaged buffer is freed in finally, even on failure.
        /// </summary>
        public static void ReadArrayEx<T>(BinaryReader reader, out T[] result)
        {
            const int ChunkSize = 10 * 1024;

            int elementSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));
            byte[] dataInRaw = new byte[ChunkSize * elementSize];
            IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(dataInRaw.Length);
            Type structType = typeof(T);

            T[] data = null;
            int offset = 0;
            try
            {
                uint count = (uint)ReadElementCount(reader, elementSize);

                data = new T[count];

                // Bytes requested by the first read; later requests shrink to what is left.
                // Example: 15000 Vector3s of 12 bytes make 180000 bytes, read as 122880 and then
                // 57120.
                int curRead = (int)Math.Min(count * elementSize, dataInRaw.Length);

                while (offset < count && (curRead = reader.Read(dataInRaw, 0, curRead)) != 0)
                {
                    if (curRead % elementSize != 0)
                        throw new ApplicationException("Element data misalignment");

                    int cElements = curRead / elementSize;

                    System.Runtime.InteropServices.Marshal.Copy(dataInRaw, 0, ptr, curRead);

                    IntPtr curPtr = ptr;
                    for (int i = 0; i < cElements; i++)
                    {
                        // Elements from this chunk are placed after those from earlier chunks.
                        data[i + offset] = (T)System.Runtime.InteropServices.Marshal.PtrToStructure(curPtr, structType);
                        curPtr += elementSize;
                    }
                    offset += cElements;
                    curRead = (int)Math.Min((count - offset) * elementSize, dataInRaw.Length);
                }
                if (offset != count)
                    throw new ApplicationException("Error reading element sequence");
            }
            catch (System.IO.EndOfStreamException e)
            {
                throw new ApplicationException("Unexpected end of data", e);
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
            }
            result = data;
        }


        /// <summary>
        /// Reads the element count and rejects it when it exceeds int.MaxValue or, on a seekable
        /// stream, when its byte size exceeds the bytes left, so a corrupt count fails before a
        /// huge array is allocated. Example: a count of 1000 with 12-byte elements needs 12000
        /// bytes remaining.
        /// </summary>
        private static int ReadElementCount(BinaryReader reader, int elementSize)
        {
            uint count = reader.ReadUInt32();
            long byteSize = (long)count * elementSize;
            Stream stream = reader.BaseStream;
            if (count > int.MaxValue || (stream.CanSeek && byteSize > stream.Length - stream.Position))
                throw new ApplicationException("Unexpected end of data");
            return (int)count;
        }

        /// <summary>
        /// Writes the element count as a uint, followed by the raw bytes in chunks of up to 10240
        /// elements. Like ReadArray it relies on Buffer.BlockCopy, and so on a primitive element
        /// type. An empty array writes only the count 0.
        /// </summary>
        public static void WriteArray<T>(BinaryWriter writer, T[] data)
        {
            const int ChunkSize = 10 * 1024;

            int elementSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));
            byte[] dataInRaw = new byte[ChunkSize * elementSize];

            writer.Write((uint)data.Length);

            int count = 0;
            int cProcess = Math.Min(data.Length, ChunkSize);

            while (count < data.Length)
            {
                Buffer.BlockCopy(data, count * elementSize, dataInRaw, 0, cProcess * elementSize);
                writer.Write(dataInRaw, 0, cProcess * elementSize);
                count += cProcess;
                cProcess = Math.Min(ChunkSize, data.Length - count);
            }
        }

        /// <summary>
        /// Structure-marshalling counterpart of ReadArrayEx. After the uint count, each element is
        /// written into an unmanaged buffer with StructureToPtr, and each chunk is copied back into
        /// managed bytes and written.
        /// </summary>
        public static void WriteArrayEx<T>(BinaryWriter writer, T[] data)
        {
            const int ChunkSize = 10 * 1024;

            int elementSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));
            byte[] dataInRaw = new byte[ChunkSize * elementSize];
            IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(dataInRaw.Length);
            try
            {
                writer.Write((uint)data.Length);

                int count = 0;
                int cProcess = Math.Min(data.Length, ChunkSize);

                while (count < data.Length)
                {
                    IntPtr curPtr = ptr;
                    for (int i = 0; i < cProcess; i++)
                    {
                        // data[i + count] is the i-th element of the current chunk.
                        System.Runtime.InteropServices.Marshal.StructureToPtr(data[i + count], curPtr, false);
                        curPtr += elementSize;
                    }
                    System.Runtime.InteropServices.Marshal.Copy(ptr, dataInRaw, 0, cProcess * elementSize);
                    writer.Write(dataInRaw, 0, cProcess * elementSize);
                    count += cProcess;
                    cProcess = Math.Min(ChunkSize, data.Length - count);
                }
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
            }
        }


        /// <summary>
        /// Three 32-bit floats in red, green, blue order, matching WriteColor3.
        /// </summary>
        public static void ReadColor3(BinaryReader reader, out Color3 color)
        { 
            color = new Color3()
            {
                Red = reader.ReadSingle(),
                Green = reader.ReadSingle(),
                Blue = reader.ReadSingle()
            };
        }

        public static void WriteColor3(BinaryWriter writer, Color3 color)
        {
            writer.Write(color.Red);
            writer.Write(color.Green);
            writer.Write(color.Blue);
        }

        /// <summary>
        /// Turns an empty string, such as the one WriteHeader stores for a null name, back into
        /// null.
        /// </summary>
        public static string EmptyToNull(string s)
        {
            return (string.IsNullOrEmpty(s)) ? null : s;
        }

        /// <summary>
        /// Must be called directly after the header is read, because it seeks forward from the
        /// current position by the section's data size. A stream that cannot seek cannot skip, so
        /// an unknown section on such a stream is an error.
        /// </summary>
        public static void SkipSection(BinaryReader reader, SectionHeader h)
        {
            if(reader.BaseStream.CanSeek)
                reader.BaseStream.Seek(h.DataSizeInBytes, SeekOrigin.Current);
            else
                throw new ApplicationException(string.Format(Localizable.StrUnsupportedDataComponentIn3DDataWithID0x_0_Name_1_, h.SectionId, h.Name));
        }

        /// <summary>
        /// Reads objCount headers one after another and passes each one to the handler; a count of
        /// 0 reads nothing. Running out of data partway through the sequence is reported as an
        /// ApplicationException.
        /// </summary>
        public static void ReadObjectSequence(BinaryReader reader, ReadObjectDataDelegate handler, uint objCount, ObjectMap shared)
        {
            try
            {
                while (objCount-- != 0)
                {
                    SectionHeader header = new SectionHeader(reader);
                    handler(reader, header, shared);
                }
            }
            catch (System.IO.EndOfStreamException e)
            {
                throw new ApplicationException("Unexpected end of data", e);
            }
        }

        /// <summary>
        /// Requires an outermost geometry section with the expected id and name, then processes its
        /// child sections. The common-objects section rebuilds the shared ObjectMap, each mesh
        /// section becomes a Mesh, and any other section is skipped.
        /// </summary>
        public static List<Mesh> LoadBinaryGeometry(string fileName, DataFileSet dataFiles, List<string> problemLog)
        { 
            List<Mesh> result = null;
            if (System.IO.File.Exists(fileName))
            {
                using (BinaryReader reader = new BinaryReader(System.IO.File.Open(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read)))
                {
                    SectionHeader geometrySecHeader = new SectionHeader(reader);
                    if (geometrySecHeader.SectionId != Jalvador_Geometry_Id || geometrySecHeader.Name != Jalvador_Geometry_Name)
                        throw new ApplicationException("Geometry section expected: " + Jalvador_Geometry_Name);
                    List<Mesh> meshes = new List<Mesh>();
                    ObjectMap common = null;
                    // The common map is captured by the lambda rather than taken from the handler
                    // argument, which is null here. A mesh therefore sees the shared objects only
                    // if the common section came before it, which is the order WriteBinaryGeometry
                    // writes them in.
                    ReadObjectSequence(reader, (BinaryReader r, SectionHeader h, ObjectMap co) =>
                    {

                        if (h.SectionId == Jalvador_Common_Objects_Id)
                        {
                            common = ObjectMap.ReadCommonObjects(reader, h.ObjCount);
                        }
                        else if (h.SectionId == Jalvador_Mesh_Id)
                        {
                            Mesh m = new Mesh();
                            m.ReadBinary(r, h.Name, h.ObjCount, common);
                            meshes.Add(m);
                        }
                        else
                        {
                            SkipSection(r, h);
                        }
                        return true;
                    }, geometrySecHeader.ObjCount, common);
                    result = meshes;
                }
            }
            else
            {
                // A missing file is reported as an exception rather than as a null result.
                throw new ApplicationException("File does not exist or cannot be read: " + fileName);
            }

            return result;
        }

        /// <summary>
        /// FileMode.Create replaces any existing file.
        /// </summary>
        public static void WriteBinaryGeometry(string fileName, List<Mesh> geometry, string refKey)
        {
            using (BinaryWriter writer = new BinaryWriter(System.IO.File.Open(fileName, System.IO.FileMode.Create)))
            {
                BinarySerializer.WriteBinaryGeometry(writer, geometry, refKey);
            }
        }
        /// <summary>
        /// Writes the geometry section with one child per mesh plus one for the common objects. All
        /// meshes register their shared objects first, so an object used by several meshes is
        /// written once in the common section, ahead of the meshes that reference it by key. refKey
        /// must be non-empty, as SectionWriteContext requires.
        /// </summary>
        public static void WriteBinaryGeometry(BinaryWriter writer, List<Mesh> geometry, string refKey)
        {
            // Example: 3 meshes give an ObjCount of 4.
            uint objCount = (uint)(geometry.Count + 1);

            using (new SectionWriteContext(writer, Jalvador_Geometry_Id, Jalvador_Geometry_Name, objCount, refKey))
            {
                ObjectMap commonObjects = new ObjectMap();

                foreach (var mesh in geometry)
                {
                    mesh.RegisterCommonObjects(commonObjects);
                }
                commonObjects.WriteBinary(writer, Jalvador_Common_Objects_Name, ObjectMap.GenerateRefKey(commonObjects));

                foreach (var mesh in geometry)
                {
                    mesh.WriteBinary(writer, commonObjects, ObjectMap.GenerateRefKey(mesh));
                }
            }
        }

        /// <summary>
        /// Throws, naming both names, when a section's name differs from the expected one.
        /// </summary>
        public static void ThrowOnSectionNameMismatch(string sectionName, string expectedSectionName)
        {
            if (sectionName != expectedSectionName)
                throw new ApplicationException(string.Format(Localizable.StrUnexpectedSectionName_0_Expected_1_, sectionName, expectedSectionName));
        }

        /// <summary>
        /// Two null arrays count as equal; otherwise the lengths are compared first and then each
        /// element with ==.
        /// </summary>
        public static bool DbgCompareVectorArrayVector3(Vector3[] a1, Vector3[] a2)
        {
            if ((a1 == null && a2 != null) || (a1 != null && a2 == null)) return false;
            if (a1 == null) return true;
            if (a1.Length != a2.Length) return false;
            for (int i = 0; i < a1.Length; i++)
                if (a1[i] != a2[i]) return false;
            return true;
        }
        public static bool DbgCompareVectorArrayVector2(Vector2[] a1, Vector2[] a2)
        {
            if ((a1 == null && a2 != null) || (a1 != null && a2 == null)) return false;
            if (a1 == null) return true;
            if (a1.Length != a2.Length) return false;
            for (int i = 0; i < a1.Length; i++)
                if (a1[i] != a2[i]) return false;
            return true;
        }
        public static bool DbgCompareVectorArrayInt32(int[] a1, int[] a2)
        {
            if ((a1 == null && a2 != null) || (a1 != null && a2 == null)) return false;
            if (a1 == null) return true;
            if (a1.Length != a2.Length) return false;
            for (int i = 0; i < a1.Length; i++)
                if (a1[i] != a2[i]) return false;
            return true;
        }

    }
}
