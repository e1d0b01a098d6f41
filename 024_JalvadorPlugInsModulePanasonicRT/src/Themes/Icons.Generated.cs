/*
 * Declares this module's icon resource keys as static readonly fields on a subclass of the shared
 * icon set, and each key is created once when the type initializes. Every key holds its id string,
 * the owning type, two integers and one (int, file name) pair. Images come in small and big pairs:
 * the small key names the "_80" file and the big key names the "_160" file, and each integer in
 * the big key is double the one in the small key (19 becomes 38, 80 becomes 160, 27 becomes 54).
 * FindKeyById turns an id string back into a key by searching against this type.
 */
using System.Windows;

namespace Jalvador.PlugIns.ModulePanasonicRTEX.Themes
{
	/// <summary>
	/// Every key and the lookup below pass this class as the owning type, so ids are matched
	/// against this set rather than against the base set.
	/// </summary>
	public class IconSet : Jalvador.Themes.IconSet
    {
        /// <summary>
        /// Fixes the owning type to this class, so code in this assembly passes only the id, for
        /// example "RTEXDrive_A5N_big".
        /// </summary>
        internal static ResourceKey FindKeyById(string id)
        {
            return FindKeyById(typeof(IconSet), id);
        }

        // Motor_Unknown_small
        public static readonly Themes.IconSet.ResKey Motor_Unknown_small = new Themes.IconSet.ResKey("Motor_Unknown_small", typeof(IconSet), 19, 19, new [] {
            new System.Tuple<int, string>(96, "Motor_Unknown_80.png"),
        });

        // Motor_Unknown_big
        public static readonly Themes.IconSet.ResKey Motor_Unknown_big = new Themes.IconSet.ResKey("Motor_Unknown_big", typeof(IconSet), 38, 38, new [] {
            new System.Tuple<int, string>(96, "Motor_Unknown_160.png"),
        });

        // RTEXDrive_A4N_small
        public static readonly Themes.IconSet.ResKey RTEXDrive_A4N_small = new Themes.IconSet.ResKey("RTEXDrive_A4N_small", typeof(IconSet), 19, 80, new [] {
            new System.Tuple<int, string>(96, "RTEXDrive_A4N_80.png"),
        });

        // RTEXDrive_A4N_big
        public static readonly Themes.IconSet.ResKey RTEXDrive_A4N_big = new Themes.IconSet.ResKey("RTEXDrive_A4N_big", typeof(IconSet), 38, 160, new [] {
            new System.Tuple<int, string>(96, "RTEXDrive_A4N_160.png"),
        });

        // RTEXDrive_A5N_small
        public static readonly Themes.IconSet.ResKey RTEXDrive_A5N_small = new Themes.IconSet.ResKey("RTEXDrive_A5N_small", typeof(IconSet), 19, 80, new [] {
            new System.Tuple<int, string>(96, "RTEXDrive_A5N_80.png"),
        });

        // RTEXDrive_A5N_big
        public static readonly Themes.IconSet.ResKey RTEXDrive_A5N_big = new Themes.IconSet.ResKey("RTEXDrive_A5N_big", typeof(IconSet), 38, 160, new [] {
            new System.Tuple<int, string>(96, "RTEXDrive_A5N_160.png"),
        });

        // RTEXDrive_A6N_small
        public static readonly Themes.IconSet.ResKey RTEXDrive_A6N_small = new Themes.IconSet.ResKey("RTEXDrive_A6N_small", typeof(IconSet), 19, 80, new [] {
            new System.Tuple<int, string>(96, "RTEXDrive_A6N_80.png"),
        });

        // RTEXDrive_A6N_big
        public static readonly Themes.IconSet.ResKey RTEXDrive_A6N_big = new Themes.IconSet.ResKey("RTEXDrive_A6N_big", typeof(IconSet), 38, 160, new [] {
            new System.Tuple<int, string>(96, "RTEXDrive_A6N_160.png"),
        });

        // RTEXDrive_A6ND_small
        public static readonly Themes.IconSet.ResKey RTEXDrive_A6ND_small = new Themes.IconSet.ResKey("RTEXDrive_A6ND_small", typeof(IconSet), 27, 80, new [] {
            new System.Tuple<int, string>(96, "RTEXDrive_A6ND_80.png"),
        });

        // RTEXDrive_A6ND_big
        public static readonly Themes.IconSet.ResKey RTEXDrive_A6ND_big = new Themes.IconSet.ResKey("RTEXDrive_A6ND_big", typeof(IconSet), 54, 160, new [] {
            new System.Tuple<int, string>(96, "RTEXDrive_A6ND_160.png"),
        });

        // RTEXDrive_Unknown_small
        public static readonly Themes.IconSet.ResKey RTEXDrive_Unknown_small = new Themes.IconSet.ResKey("RTEXDrive_Unknown_small", typeof(IconSet), 19, 80, new [] {
            new System.Tuple<int, string>(96, "RTEXDrive_Unknown_80.png"),
        });

        // RTEXDrive_Unknown_big
        public static readonly Themes.IconSet.ResKey RTEXDrive_Unknown_big = new Themes.IconSet.ResKey("RTEXDrive_Unknown_big", typeof(IconSet), 38, 160, new [] {
            new System.Tuple<int, string>(96, "RTEXDrive_Unknown_160.png"),
        });
	}
}
