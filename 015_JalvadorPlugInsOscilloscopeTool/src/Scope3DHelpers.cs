/*
 * Converts System.Drawing colors to SharpDX colors, derives lit materials from a color and the 3D
 * material factors, and computes screen-aligned quads in world space. SetMaterialFromColor
 * converts first and then scales the color once per material channel.
 */
using System;
using System.Drawing;
using SharpDX;
using Color = System.Drawing.Color;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Model;
using Jalvador.Lib3D.Render;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    static class Scope3DHelpers
    {
        /// <summary>
        /// Fills output with the four world corners of a band around the segment from start to end
        /// that keeps a constant thickness on screen. Both ends are mapped to screen space, a
        /// perpendicular of length height is built in the screen plane, and the corners
        /// start-minus, end-minus, start-plus and end-plus are mapped back to world space.
        /// </summary>
        public static void CalcRect(ICameraParameters cp, ref Vector3 start, ref Vector3 end, Single height, Vector3[] output)
        {
            if (output == null)
                throw new ArgumentNullException(nameof(output));
            if (output.Length < 4)
                throw new ArgumentNullException(nameof(output));

            Vector3 startScreen = cp.WorldToScreen(start);
            Vector3 endScreen = cp.WorldToScreen(end);

            Vector3 heightScreen = endScreen - startScreen;
            // Z is cleared so that the perpendicular lies in the screen plane regardless of depth.
            heightScreen.Z = 0;
            heightScreen.Normalize();
            heightScreen = new Vector3(-heightScreen.Y * height, heightScreen.X * height, 0);

            output[0] = cp.ScreenToWorld(startScreen - heightScreen);
            output[1] = cp.ScreenToWorld(endScreen - heightScreen);
            output[2] = cp.ScreenToWorld(startScreen + heightScreen);
            output[3] = cp.ScreenToWorld(endScreen + heightScreen);
        }

        public static Color3 DrawingColorToColor3(Color color)
        {
            // ToArgb packs the color as 0xAARRGGBB, and FromBgra reads that integer with the same
            // channel layout, so each channel keeps its value.
            return ((Color3)SharpDX.Color.FromBgra(color.ToArgb()));
        }

        public static ColorBGRA DrawingColorToColorBGRA(Color color)
        {
            return (ColorBGRA.FromBgra(color.ToArgb()));
        }

        public static void SetMaterialFromColor3(ref Material material, Color3 color3, Scope3DViewSettings settings)
        {
            // Example: a mid-gray of 0.5 with factors of ambient 0.5, diffuse 1 and specular 0.5
            // gives 0.5 diffuse and 0.25 for both ambient and specular.
            material.Diffuse = color3 * settings.mtrlDiffuseFactor;
            material.Ambient = color3 * settings.mtrlAmbientFactor;
            material.Specular = color3 * settings.mtrlSpecularFactor;
        }

        public static void SetMaterialFromColor(ref Material material, Color color, Scope3DViewSettings settings)
        {
            Color3 color3 = Scope3DHelpers.DrawingColorToColor3(color);
            SetMaterialFromColor3(ref material, color3, settings);
        }
    }
}
