/*
 * A skin-aware dictionary for the application's main theme. The constructor sets a light fallback
 * and a pack URI pattern, which at once loads Themes/<skin>/Theme.xaml for the current skin.
 * Instance caches one dictionary per thread.
 */
using System;

namespace Jalvador.Themes
{
    public class Theme : SkinResourceDictionary
    {
        [ThreadStatic]
        private static Theme _instance;

        public Theme()
        {
            FallbackSkinId = SkinService.LightID;
            UriPattern = "pack://application:,,,/GarlaVo;component/Themes/{0}/Theme.xaml";
        }

        public static Theme Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Theme();
                }

                return _instance;
            }
        }
    }
}
