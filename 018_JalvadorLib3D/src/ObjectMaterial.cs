/*
 * Holds a render material together with texture file paths and shading values, and moves them to
 * and from a sectioned binary stream through BinarySerializer. ReadBinary resets the object with
 * Clear and then walks a run of sections. A Material section resolves a shared BoxedMaterial by
 * key reference from the object map, a Materials section carries the scalar and texture fields in
 * a fixed order, and any other section is skipped. WriteBinary emits the mirror layout inside a
 * RenderMaterials container, and RegisterCommonObjects adds this object and its BoxedMaterial to
 * the shared map. EqualsExeptName and DbgCompare apply two different notions of equality.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SharpDX;
using Jalvador.Lib3D.Render;

namespace Jalvador.Lib3D
{
    public class ObjectMaterial
    {
        public string Name;
        public BoxedMaterial Material;
        public int IlluminationModel;
        public string EmissiveTexture;
        public string AmbientTexture;
        public string DiffuseTexture;
        public string SpecularTextureMap;
        public string SpecularHighlightTextureMap;
        public string AlphaTextureMap;
        public string BumpTextureMap;
        public string DisplacemenTextureMap;
        public string StencilDecalTextureMap;
        public float IndexOfRefraction;  // Optical density

        /// <summary>
        /// Set by the constructor, replaced in ReadBinary by the directory of the source file
        /// stream, and reset to null by Clear.
        /// </summary>
        public string FilePath
        {
            get;
            private set;
        }

        public ObjectMaterial(string filePath)
        {
            FilePath = filePath;
        }

        /// <summary>
        /// Skips both null and empty strings, so GetDataFiles lists only the texture fields that
        /// actually hold a name.
        /// </summary>
        private static void AddIfNotEmpty(string s, List<string> list)
        {
            if (!String.IsNullOrEmpty(s))
            {
                list.Add(s);
            }
        }

        /// <summary>
        /// Builds a new list on each call, in fixed field order, and keeps duplicates. If only
        /// DiffuseTexture and BumpTextureMap are set, the result is exactly those two, diffuse
        /// first.
        /// </summary>
        public List<string> GetDataFiles()
        {
            List<string> result = new List<string>();

            AddIfNotEmpty(EmissiveTexture, result);
            AddIfNotEmpty(AmbientTexture, result);
            AddIfNotEmpty(DiffuseTexture, result);
            AddIfNotEmpty(SpecularTextureMap, result);
            AddIfNotEmpty(SpecularHighlightTextureMap, result);
            AddIfNotEmpty(AlphaTextureMap, result);
            AddIfNotEmpty(BumpTextureMap, result);
            AddIfNotEmpty(DisplacemenTextureMap, result);
            AddIfNotEmpty(StencilDecalTextureMap, result);

            return result;
        }

        /// <summary>
        /// Resets every field, FilePath included. ReadBinary calls this first, so any field the
        /// stream does not supply ends up null or zero instead of keeping an earlier value.
        /// </summary>
        public void Clear()
        {
            Name = null;
            Material = null;
            IlluminationModel = 0;
            EmissiveTexture = null;
            AmbientTexture = null;
            DiffuseTexture = null;
            SpecularTextureMap = null;
            SpecularHighlightTextureMap = null;
            AlphaTextureMap = null;
            BumpTextureMap = null;
            DisplacemenTextureMap = null;
            StencilDecalTextureMap = null;
            IndexOfRefraction = 0f;
            FilePath = null;
        }

        /// <summary>
        /// Compares two materials excepts for their names.
        /// </summary>
        /// <param name="m1">The first material to test. May be null.</param>
        /// <param name="m2">The second material to test. May be null.</param>
        /// <returns>True if the materials are basically identical, False otherwise.</returns>
        public static bool EqualsExeptName(ObjectMaterial m1, ObjectMaterial m2)
        {
            // Also covers the case where both arguments are null.
            if (ReferenceEquals(m1, m2))
            {
                return true;
            }
            if (m1 == null || m2 == null)
            {
                return false;
            }

            // The materials match when both fields point to the same box, or when both are
            // non-null and their Values are Equal. Exactly one null field gives false.
            if (!ReferenceEquals(m1.Material, m2.Material) && (m1.Material == null || m2.Material == null || !Equals(m1.Material.Value, m2.Material.Value)))
            {
                return false;
            }

            // Texture names are compared ordinally and ignoring case, so "Wood.PNG" equals
            // "wood.png". IndexOfRefraction is compared as an exact float, and Name is never
            // consulted.
            return (m1.IlluminationModel == m2.IlluminationModel)
                    && String.Equals(m1.EmissiveTexture, m2.EmissiveTexture, StringComparison.OrdinalIgnoreCase)
                    && String.Equals(m1.AmbientTexture, m2.AmbientTexture, StringComparison.OrdinalIgnoreCase)
                    && String.Equals(m1.DiffuseTexture, m2.DiffuseTexture, StringComparison.OrdinalIgnoreCase)
                    && String.Equals(m1.SpecularTextureMap, m2.SpecularTextureMap, StringComparison.OrdinalIgnoreCase)
                    && String.Equals(m1.SpecularHighlightTextureMap, m2.SpecularHighlightTextureMap, StringComparison.OrdinalIgnoreCase)
                    && String.Equals(m1.AlphaTextureMap, m2.AlphaTextureMap, StringComparison.OrdinalIgnoreCase)
                    && String.Equals(m1.BumpTextureMap, m2.BumpTextureMap, StringComparison.OrdinalIgnoreCase)
                    && String.Equals(m1.DisplacemenTextureMap, m2.DisplacemenTextureMap, StringComparison.OrdinalIgnoreCase)
                    && String.Equals(m1.StencilDecalTextureMap, m2.StencilDecalTextureMap, StringComparison.OrdinalIgnoreCase)
                    && (m1.IndexOfRefraction == m2.IndexOfRefraction);
        }

        /// <summary>
        /// The order of reads in the Materials case must stay in step with the writes in
        /// WriteBinary, or every field after the first mismatch is misread.
        /// </summary>
        public void ReadBinary(BinaryReader reader, string name, uint sectionCount, BinarySerializer.ObjectMap shared)
        {
            Clear();
            Name = name;

            // FilePath is set only when the underlying stream is a FileStream; otherwise it stays
            // null from Clear.
            FileStream fs = reader.BaseStream as FileStream;
            if (fs != null)
            {
                FilePath = Path.GetDirectoryName(fs.Name);
            }

            // The callback returns true for every section, so the sequence reader is never asked
            // to stop early.
            BinarySerializer.ReadObjectSequence(reader, delegate (BinaryReader r, BinarySerializer.SectionHeader h, BinarySerializer.ObjectMap s)
            {
                switch (h.SectionId)
                {
                    case (uint)BinarySerializer.Kw.Material:
                        // This section carries no payload of its own. The material comes from the
                        // shared object map through the section's key reference.
                        Material = s.Get<BoxedMaterial>(h.KeyRef);
                        break;

                    case (uint)BinarySerializer.Kw.Materials:
                        IlluminationModel = reader.ReadInt32();
                        // EmptyToNull reverses the empty-string substitution done on write, so an
                        // unset texture reads back as null.
                        EmissiveTexture = BinarySerializer.EmptyToNull(reader.ReadString());
                        AmbientTexture = BinarySerializer.EmptyToNull(reader.ReadString());
                        DiffuseTexture = BinarySerializer.EmptyToNull(reader.ReadString());
                        SpecularTextureMap = BinarySerializer.EmptyToNull(reader.ReadString());
                        SpecularHighlightTextureMap = BinarySerializer.EmptyToNull(reader.ReadString());
                        AlphaTextureMap = BinarySerializer.EmptyToNull(reader.ReadString());
                        BumpTextureMap = BinarySerializer.EmptyToNull(reader.ReadString());
                        DisplacemenTextureMap = BinarySerializer.EmptyToNull(reader.ReadString());
                        StencilDecalTextureMap = BinarySerializer.EmptyToNull(reader.ReadString());
                        IndexOfRefraction = reader.ReadSingle();
                        break;

                    default:
                        // Unknown sections are skipped rather than rejected.
                        BinarySerializer.SkipSection(r, h);
                        break;
                }
                return true;
            }, sectionCount, shared);
        }

        /// <summary>
        /// Writes a RenderMaterials container holding an optional Material reference section and a
        /// Materials data section.
        /// </summary>
        internal void WriteBinary(BinaryWriter writer, BinarySerializer.ObjectMap shared, String refKey)
        {
            // Container section header
            uint containedSections = 1;
            // One section is counted for Materials, plus one more when a Material is present; this
            // count goes into the container header.
            if (Material != null)
            {
                ++containedSections;
            }

            // Container section
            using (BinarySerializer.SectionWriteContext matl = new BinarySerializer.SectionWriteContext(writer, (uint)BinarySerializer.Kw.RenderMaterials, Name, containedSections, refKey))
            {
                // Material (raw resource)
                if (Material != null)
                {
                    // The Material section is written with no body, only a key reference. On read
                    // it is resolved through the shared map.
                    String keyRef = BinarySerializer.ObjectMap.GenerateRefKey(Material);
                    using (new BinarySerializer.SectionWriteContext(writer, (uint)BinarySerializer.Kw.Material, "%Material", 0, keyRef))
                    {
                        // Nothing to do.
                    }
                    --containedSections;
                }

                // 3DxM_Materials
                using (new BinarySerializer.SectionWriteContext(writer, (uint)BinarySerializer.Kw.Materials, Name, 0, BinarySerializer.ObjectMap.GenerateRawRefKey(this)))
                {
                    writer.Write(IlluminationModel);
                    // BinaryWriter.Write(string) rejects null, so each unset texture is written as
                    // an empty string.
                    writer.Write(EmissiveTexture ?? String.Empty);
                    writer.Write(AmbientTexture ?? String.Empty);
                    writer.Write(DiffuseTexture ?? String.Empty);
                    writer.Write(SpecularTextureMap ?? String.Empty);
                    writer.Write(SpecularHighlightTextureMap ?? String.Empty);
                    writer.Write(AlphaTextureMap ?? String.Empty);
                    writer.Write(BumpTextureMap ?? String.Empty);
                    writer.Write(DisplacemenTextureMap ?? String.Empty);
                    writer.Write(StencilDecalTextureMap ?? String.Empty);
                    writer.Write(IndexOfRefraction);
                    --containedSections;
                }
            }
        }

        /// <summary>
        /// Puts both this object and its BoxedMaterial, when present, into the shared map.
        /// </summary>
        internal void RegisterCommonObjects(BinarySerializer.ObjectMap register)
        {
            register.Register(this);
            if (Material != null) { register.Register(Material); }
        }

        /// <summary>
        /// Unlike EqualsExeptName, this includes Name and compares textures case-sensitively, and
        /// material values go through Render.Material.DbgCompare.
        /// </summary>
        internal static bool DbgCompare(ObjectMaterial m1, ObjectMaterial m2)
        {
            if (m1 == m2) { return true; }
            // A null Name and an empty Name count as equal.
            if ((m1.Name ?? String.Empty) != (m2.Name ?? String.Empty)) { return false; }
            if ((m1.Material == null && m2.Material != null) || (m1.Material != null && m2.Material == null)) { return false; }
            if (m1.Material != null && !Render.Material.DbgCompare(m1.Material.Value, m2.Material.Value)) { return false; }
            if (m1.IlluminationModel != m2.IlluminationModel) { return false; }
            if (m1.EmissiveTexture != m2.EmissiveTexture) { return false; }
            if (m1.AmbientTexture != m2.AmbientTexture) { return false; }
            if (m1.DiffuseTexture != m2.DiffuseTexture) { return false; }
            if (m1.SpecularTextureMap != m2.SpecularTextureMap) { return false; }
            if (m1.SpecularHighlightTextureMap != m2.SpecularHighlightTextureMap) { return false; }
            if (m1.AlphaTextureMap != m2.AlphaTextureMap) { return false; }
            if (m1.BumpTextureMap != m2.BumpTextureMap) { return false; }
            if (m1.DisplacemenTextureMap != m2.DisplacemenTextureMap) { return false; }
            if (m1.StencilDecalTextureMap != m2.StencilDecalTextureMap) { return false; }
            if (m1.IndexOfRefraction != m2.IndexOfRefraction) { return false; }
            return true;
        }
    }
}
