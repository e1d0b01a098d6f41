/*
 * Exposes the internal, synchronized Settings singleton outside this assembly, as its base
 * settings type and as a typed rotation-mode property.
 */
using System.Configuration;

namespace Jalvador.Lib3D.Properties
{
    public static class Lib3DSettingsExposer
    {
        public static ApplicationSettingsBase Default => Settings.Default;

        public static InteractiveRotationMode UserRotationMode
        {
            get { return Settings.Default.UserRotationMode; }
            // Changes only the shared in-memory value; it is stored only after Save is called on
            // Default.
            set { Settings.Default.UserRotationMode = value; }
        }
    }
}
