/*
 * Exposes the internal settings singleton and its user rotation mode outside the assembly, passing
 * reads and writes straight to the shared instance.
 */
using System.Configuration;
using Jalvador.Lib3D.Render;

namespace Jalvador.Lib3D.Properties
{
    public static class Lib3DSettingsExposer
    {
        /// <summary>
        /// Equals the key Settings uses to store UserRotationMode.
        /// </summary>
        public const string UserRotationMode_PropertyName = "UserRotationMode";

        public static ApplicationSettingsBase Default => Properties.Settings.Default;

        public static InteractiveRotationMode UserRotationMode
        {
            // Yields XYZ until a user value is stored.
            get => global::Jalvador.Lib3D.Properties.Settings.Default.UserRotationMode;
            set => global::Jalvador.Lib3D.Properties.Settings.Default.UserRotationMode = value;
        }
    }
}
