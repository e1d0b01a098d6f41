using Jalvador.Themes;

namespace Jalvador.PlugIns.TagFileSupport.Themes
{
    /// <summary>An IconSet contains constants used to retrieve icons 
    /// from resources and theme-aware icon resource references.</summary>
    /// <remarks>An application may have more than one IconSet 
    /// that inherits from <see cref="Jalvador.Themes.IconSet" />. For example,
    /// a plug-in may have its own icon set with icons specifically used
    /// within that plug-in.</remarks>
    public class IconSet : Jalvador.Themes.IconSet
    {
        #region Constructors

        public IconSet()
        {
        }
        #endregion Constructors


        /// <summary>
        /// Maps the 96 DPI scale to the 16x16 PNG resource; other DPIs need additional tuple
        /// entries.
        /// </summary>
        public static readonly ResKey TagFileExport_16 = 
            new ResKey(nameof(TagFileExport_16), typeof(IconSet), 16, 16,
           new System.Tuple<int, string>[]
           {
                   new System.Tuple<int, string>(96, "TagFileExport_16.png")
           });
    }
}
