/*
 * Defines fixed-function material data and how scene nodes override device render states. A
 * RenderParamsOverride holds a mask of device states plus their values. Its Apply pushes only the
 * masked states onto a RenderDevice. When a RenderMaterial is given, the material goes through its
 * SetMerged, so chosen Material components replace the node's own. Material is a plain struct of
 * four colour-plus-float slots, and its MergeWith copies the components picked by the Component
 * flags. BoxedMaterial holds one Material by reference and reads or writes it as a nested pair of
 * binary sections.
 */
using SharpDX;
using System;

namespace Jalvador.Lib3D.Render
{
    /// <summary>
    /// Sets overridden parameters' values and constitutes a mask of the state (<see cref="Validity"/>)
    /// </summary>
    public class RenderParamsOverride
    {
        /// <summary>
        /// Mask identifying the state
        /// </summary>
        public readonly DeviceState Validity;

        /// <summary>
        /// Depth state
        /// </summary>
        public readonly bool ZWriteEnable;
        /// <summary>
        /// Lighting state
        /// </summary>
        public readonly bool LightingEnable;
        /// <summary>
        /// Blend state
        /// </summary>
        public readonly bool BlendEnable;
        /// <summary>
        /// Material state
        /// </summary>
        public Material Material;
        /// <summary>
        /// Selects which components of Material replace the default material's values when Apply
        /// goes through RenderMaterial.SetMerged. When no default material is passed, the whole
        /// Material is set on the device and these flags are not used.
        /// </summary>
        public Material.Component MaterialComponents;

        /// <summary>
        /// Important: The value is inherited by children
        /// </summary>
        public readonly DeviceState InheritByChildren;

        /// <summary>
        /// Empty instance representing no change
        /// </summary>
        public static readonly RenderParamsOverride Empty = new RenderParamsOverride(DeviceState.None, false, false, false, new Material(), Material.Component.None, DeviceState.None);

        /// <summary>
        /// The blend state is applied only when Validity holds BlendState.
        /// </summary>
        public RenderParamsOverride(DeviceState validity, bool zWriteEnable, bool lighting, bool blendState, Material material, Material.Component materialComponents, DeviceState inheritByChildren)
        {
            this.Validity = validity;
            this.ZWriteEnable = zWriteEnable;
            this.Material = material;
            this.MaterialComponents = materialComponents;
            this.LightingEnable = lighting;
            this.BlendEnable = blendState;
            // Only states that are also in validity can be inherited; e.g. validity = Material
            // with inheritByChildren = Material | BlendState stores Material alone.
            this.InheritByChildren = validity & inheritByChildren;
        }

        /// <summary>
        /// Sets on the device each state whose flag is in Validity and leaves every other state as
        /// it is. With an empty mask, only the default material is set, if one is given, using its
        /// own colours and textures.
        /// </summary>
        public void Apply(RenderDevice d, RenderMaterial defaultMaterial)
        {
            if (Validity != DeviceState.None)
            {
                if ((Validity & DeviceState.DepthStencilState) != 0) d.DepthStencilState = (ZWriteEnable ? d.StockDepthAndWriteEnable : d.StockDepthAndWriteDisable);
                // With a default material, SetMerged merges Material into it and also binds that
                // material's textures. Without one, Material replaces the device material as a
                // whole and no textures are bound here.
                if ((Validity & DeviceState.Material) != 0)
                    if (defaultMaterial != null) defaultMaterial.SetMerged(ref Material, MaterialComponents);
                    else d.Material = Material;
                if ((Validity & DeviceState.BlendState) != 0) d.BlendState = (BlendEnable ? d.StockBlendEnable : d.StockBlendDisable);
                if ((Validity & DeviceState.LightingEnable) != 0) d.LightingEnable = LightingEnable;
                
            }
            else if (defaultMaterial != null) defaultMaterial.Set();
        }
    }

    /// <summary>
    /// Four slots of a Color3 followed by a float, so each slot is four floats. dummy1 and dummy2
    /// fill the slots after Ambient and Emissive and are carried through the binary format.
    /// </summary>
    public struct Material
    {
        /// <summary>
        /// Each flag sits in its own hex digit; All combines every component, and
        /// RenderMaterial.SetMerged tests for it to replace a material wholesale.
        /// </summary>
        [Flags]
        public enum Component
        {
            None = 0,
            AmbientColor = 1,
            DiffuseColor = 0x10,
            SpecularColor = 0x100,
            EmissiveColor = 0x1000,
            Alpha = 0x10000,
            Power = 0x100000,
            AllColor = (AmbientColor | DiffuseColor | SpecularColor | EmissiveColor),
            Ambient = AmbientColor,
            Diffuse = DiffuseColor,
            Specular = SpecularColor,
            Emissive = EmissiveColor,
            All = (AllColor | Alpha | Power)
        }

        public Color3 Diffuse;
        public float Alpha;
        public Color3 Specular;
        public float Power;
        public Color3 Ambient;
        public float dummy1;
        public Color3 Emissive;
        public float dummy2;

        /// <summary>
        /// Compares the six named fields with exact float equality; unlike Equals and DbgCompare,
        /// dummy1 and dummy2 are not compared.
        /// </summary>
        public bool EqualsTo(ref Material m)
        {
            return
                Diffuse == m.Diffuse
                && Alpha == m.Alpha
                && Specular == m.Specular
                && Power == m.Power
                && Ambient == m.Ambient
                && Emissive == m.Emissive
            ;
        }

        /// <summary>
        /// Returns a copy of this material where each flagged component is taken from m. Colour
        /// flags copy only red, green and blue, and Alpha and Power have flags of their own. E.g.
        /// AmbientColor | Alpha copies m.Ambient's RGB and m.Alpha, and keeps Diffuse, Specular,
        /// Emissive and Power from this. dummy1 and dummy2 always come from this.
        /// </summary>
        public Material MergeWith(ref Material m, Component component)
        {
            // None returns an unchanged copy without running the per-flag checks.
            if (component == Component.None) 
                return this;

            // Assigning the struct copies it, so the changes below never alter this instance.
            var res = this;

            if ((component & Component.AmbientColor) != 0) { // Ambient
                res.Ambient.Red = m.Ambient.Red;
                res.Ambient.Green = m.Ambient.Green;
                res.Ambient.Blue = m.Ambient.Blue;
            }
            if ((component & Component.DiffuseColor) != 0) { // Diffuse
                res.Diffuse.Red = m.Diffuse.Red;
                res.Diffuse.Green = m.Diffuse.Green;
                res.Diffuse.Blue = m.Diffuse.Blue;
            }
            if ((component & Component.SpecularColor) != 0) { // Specular
                res.Specular.Red = m.Specular.Red;
                res.Specular.Green = m.Specular.Green;
                res.Specular.Blue = m.Specular.Blue;
            }
            if ((component & Component.EmissiveColor) != 0) { // Emissive
                res.Emissive.Red = m.Emissive.Red;
                res.Emissive.Green = m.Emissive.Green;
                res.Emissive.Blue = m.Emissive.Blue;
            }
            if ((component & Component.Alpha) != 0) { // Opacity
                res.Alpha = m.Alpha;
            }
            if ((component & Component.Power) != 0) { // Shininess
                res.Power = m.Power;
            }

            return res;
        }

        /// <summary>
        /// Zeroes every field, dummies included; ReadBinary starts from this, so fields absent from
        /// the stream read as zero.
        /// </summary>
        public void Clear()
        {
            Diffuse = Color3.Black;
            Alpha = 0.0f;
            Specular = Color3.Black;
            Power = 0.0f;
            Ambient = Color3.Black;
            dummy1 = 0.0f;
            Emissive = Color3.Black;
            dummy2 = 0.0f;
        }

        /// <summary>
        /// Same field-by-field check as Equals, including the dummy floats, but it takes its
        /// arguments by value.
        /// </summary>
        internal static bool DbgCompare(Material m1, Material m2)
        {
            if (m1.Diffuse != m2.Diffuse) return false;
            if (m1.Alpha != m2.Alpha) return false;
            if (m1.Specular != m2.Specular) return false;
            if (m1.Power != m2.Power) return false;
            if (m1.Ambient != m2.Ambient) return false;
            if (m1.dummy1 != m2.dummy1) return false;
            if (m1.Emissive != m2.Emissive) return false;
            if (m1.dummy2 != m2.dummy2) return false;
            return true;
        }
        /// <summary>
        /// Exact float equality on all eight fields, dummies included; ref parameters avoid copying
        /// the struct.
        /// </summary>
        public static bool Equals(ref Material m1, ref Material m2)
        {
            if (m1.Diffuse != m2.Diffuse) return false;
            if (m1.Alpha != m2.Alpha) return false;
            if (m1.Specular != m2.Specular) return false;
            if (m1.Power != m2.Power) return false;
            if (m1.Ambient != m2.Ambient) return false;
            if (m1.dummy1 != m2.dummy1) return false;
            if (m1.Emissive != m2.Emissive) return false;
            if (m1.dummy2 != m2.dummy2) return false;
            return true;
        }
    }

    public struct MaterialFactors
    {
        public float AmbientFactor;
        public float DiffuseFactor;
        public float SpecularFactor;
        public float SpecularPower;

        /// <summary>
        /// Exact float equality on all four factors.
        /// </summary>
        public bool EqualsTo(ref MaterialFactors m)
        {
            return
                AmbientFactor == m.AmbientFactor
                && DiffuseFactor == m.DiffuseFactor
                && SpecularFactor == m.SpecularFactor
                && SpecularPower == m.SpecularPower;
        }

    }

    /// <summary>
    /// Heap holder for a Material, so callers can edit it in place through Value and serialize it.
    /// </summary>
    public class BoxedMaterial
    {
        private Material _value;

        // original section names
        private const string Jalvador_Material_Name = "RenderMaterial"; // RenderMaterialBinSerializer
        public const string Jalvador_RenderMaterial_Name = "RenderMaterial";

        public BoxedMaterial(Material m)
        {
            _value = m;
        }

        /// <summary>
        /// Returns a reference to the stored struct, so assignments through Value change this
        /// instance rather than a copy.
        /// </summary>
        public ref Material Value
        {
            get
            {
                return ref _value;
            }
        }

        /// <summary>
        /// Reads sectionCount child sections through ReadObjectSequence. Only sections with id
        /// 0x0D00 are decoded, in the field order WriteBinary uses, and any other id is skipped.
        /// The lambda captures locals that start from the cleared values and are copied back into
        /// _value after the sequence. A stream with no such section therefore leaves the material
        /// all zero, and if several appear, the last one wins.
        /// </summary>
        public void ReadBinary(System.IO.BinaryReader reader, string name, uint sectionCount, BinarySerializer.ObjectMap shared)
        {
            _value.Clear();

            var tt_diffuse = _value.Diffuse;
            var tt_opacity = _value.Alpha;

            var tt_specular = _value.Specular;
            var tt_shininess = _value.Power;

            var tt_ambient = _value.Ambient;
            var tt_dummy1 = _value.dummy1;

            var tt_emissive = _value.Emissive;
            var tt_dummy2 = _value.dummy2;

            BinarySerializer.ReadObjectSequence(reader, (r, h, s) =>
            {
                bool done = false;
                if (h.SectionId == 0x0D00)
                {
                    BinarySerializer.ReadColor3(reader, out tt_diffuse);
                    tt_opacity = reader.ReadSingle();
                    BinarySerializer.ReadColor3(reader, out tt_specular);
                    tt_shininess = reader.ReadSingle();
                    BinarySerializer.ReadColor3(reader, out tt_ambient);
                    tt_dummy1 = reader.ReadSingle();
                    BinarySerializer.ReadColor3(reader, out tt_emissive);
                    tt_dummy2 = reader.ReadSingle();
                }
                else
                    BinarySerializer.SkipSection(r, h);

                return done;
            }, sectionCount, shared);

            _value.Diffuse = tt_diffuse;
            _value.Alpha = tt_opacity;
            _value.Specular = tt_specular;
            _value.Power = tt_shininess;
            _value.Ambient = tt_ambient;
            _value.dummy1 = tt_dummy1;
            _value.Emissive = tt_emissive;
            _value.dummy2 = tt_dummy2;
        }

        /// <summary>
        /// Writes an outer 0x0C00 section named RenderMaterial that declares one child. Inside it
        /// goes a 0x0D00 section with no children, holding each Color3 followed by its float in
        /// Diffuse, Specular, Ambient, Emissive order. ReadBinary decodes exactly this order, so
        /// both methods must change together.
        /// </summary>
        internal void WriteBinary(System.IO.BinaryWriter writer, BinarySerializer.ObjectMap shared, string refKey)
        {
            // Must match the number of nested sections written below.
            uint sectionCount = 1;
            using (new BinarySerializer.SectionWriteContext(writer, 0x0C00, Jalvador_RenderMaterial_Name, sectionCount, refKey))
            {
                using (new BinarySerializer.SectionWriteContext(writer, 0x0D00, Jalvador_Material_Name, 0, BinarySerializer.ObjectMap.GenerateRefKey(this)))
                {
                    BinarySerializer.WriteColor3(writer, _value.Diffuse);
                    writer.Write(_value.Alpha);
                    BinarySerializer.WriteColor3(writer, _value.Specular);
                    writer.Write(_value.Power);
                    BinarySerializer.WriteColor3(writer, _value.Ambient);
                    writer.Write(_value.dummy1);
                    BinarySerializer.WriteColor3(writer, _value.Emissive);
                    writer.Write(_value.dummy2);
                }
            }
        }
    }

}
