/*
 * Holds shared static materials for point, joint, ghost and selection drawing, each created with
 * black emissive and specular terms. Each color property reads its material's diffuse color and
 * alpha, and its setter writes the color into both ambient and diffuse. The static constructor
 * must create the materials before assigning the colors, because the setters write into them.
 */
using SharpDX;
using Jalvador.Lib3D.Render;

namespace Jalvador.Lib3D
{
    public class Colors3D
    {
        public static Material PointTargetMaterial;
        public static Material PointMarkerMaterial;
        public static Material LinearJointMaterial;
        public static Material RotaryJointMaterial;
        public static Material GhostMaterial;
        public static Material SelectionMaterial;

        static Colors3D()
        {
            PointTargetMaterial = new Material{Emissive = Color3.Black, Specular = Color3.Black};
            PointMarkerMaterial = new Material{Emissive = Color3.Black, Specular = Color3.Black};
            LinearJointMaterial = new Material{Emissive = Color3.Black, Specular = Color3.Black};
            RotaryJointMaterial = new Material{Emissive = Color3.Black, Specular = Color3.Black};
            GhostMaterial = new Material{Emissive = Color3.Black, Specular = Color3.Black};
            SelectionMaterial = new Material{Emissive = Color3.Black, Specular = Color3.Black};

            // Every color here goes through its property setter, which updates the matching
            // material.
            PointMarkerColor = new Color4((uint)0xFF00D8FF);
            PointTargetColor = new Color4((uint)0xFF000FEF);
            RotaryJointColor = new Color4((uint)0xFFFFE970);
            // This value goes through SwapRedBlue, so its hex has the red and blue bytes in the
            // opposite order from the other literals.
            LinearJointColor = new Color4(SwapRedBlue((uint)0xFFCADBAB));
            // Black at alpha 0.1.
            GhostColor = new Color4(0, 0, 0, 0.1f);
            SelectionColor = new Color4(1f, 0.5f, 0, 1);
        }

        /// <summary>
        /// Built from diffuse and alpha only; an ambient value changed directly on the material is
        /// not reflected here.
        /// </summary>
        public static Color4 PointMarkerColor
        {
            get { return new Color4(PointMarkerMaterial.Diffuse, PointMarkerMaterial.Alpha); }
            set { PointMarkerMaterial.Ambient = PointMarkerMaterial.Diffuse = (Color3)value; PointMarkerMaterial.Alpha = value.Alpha; }
        }

        public static Color4 PointTargetColor
        {
            get { return new Color4(PointTargetMaterial.Diffuse, PointTargetMaterial.Alpha); }
            set { PointTargetMaterial.Ambient = PointTargetMaterial.Diffuse = (Color3)value; PointTargetMaterial.Alpha = value.Alpha; }
        }

        public static Color4 LinearJointColor
        {
            get { return new Color4(LinearJointMaterial.Diffuse, LinearJointMaterial.Alpha); }
            set { LinearJointMaterial.Ambient = LinearJointMaterial.Diffuse = (Color3)value; LinearJointMaterial.Alpha = value.Alpha; }
        }

        public static Color4 RotaryJointColor
        {
            get { return new Color4(RotaryJointMaterial.Diffuse, RotaryJointMaterial.Alpha); }
            set { RotaryJointMaterial.Ambient = RotaryJointMaterial.Diffuse = (Color3)value; RotaryJointMaterial.Alpha = value.Alpha; }
        }

        public static Color4 GhostColor
        {
            get { return new Color4(GhostMaterial.Diffuse, GhostMaterial.Alpha); }
            set { GhostMaterial.Ambient = GhostMaterial.Diffuse = (Color3)value; GhostMaterial.Alpha = value.Alpha; }
        }


        public static Color4 SelectionColor
        {
            get { return new Color4(SelectionMaterial.Diffuse, SelectionMaterial.Alpha); }
            set { SelectionMaterial.Ambient = SelectionMaterial.Diffuse = (Color3)value; SelectionMaterial.Alpha = value.Alpha; }
        }

        /// <summary>
        /// Exchanges bits 16–23 with bits 0–7 and keeps the rest. Example: 0x11223344 becomes
        /// 0x11443322.
        /// </summary>
        private static uint SwapRedBlue(uint color)
        {
            uint r = (color & 0x00ff0000) >> 16;
            uint b = (color & 0x000000ff) << 16;
            return (color & 0xff00ff00) | r | b;
        }
    }
}
