/*
 * A resource dictionary whose Source follows the current skin. Setting UriPattern formats it with
 * the skin id from SkinService and loads the resulting URI. If loading fails, it retries once with
 * FallbackSkinId, unless that id is empty or is the one that failed.
 */
namespace Jalvador.Themes
{
    using System;
    using System.Windows;
    using System.ComponentModel;

    public class SkinResourceDictionary : ResourceDictionary
    {
        private string _uriPattern;

        public string UriPattern
        {
            get
            {
                return _uriPattern;
            }
            set
            {
                _uriPattern = value;

                // Assigning the pattern triggers the load at once, so FallbackSkinId must already
                // be set for it to apply to this load.
                LoadSkin(GetSkinId());
            }
        }

        public string FallbackSkinId { get; set; } = SkinService.LightID;

        protected virtual string GetSkinId()
        {
            return SkinService.Instance.SkinId;
        }

        protected virtual void LoadSkin(string skinId)
        {
            // Under a designer the property's default metadata is true, so design-time previews
            // always use the light skin.
            if ((bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue)
            {
                skinId = SkinService.LightID;
            }

            string uriString = string.Format(_uriPattern, skinId);
            // Source is not reassigned when it already points at the same URI, which avoids
            // reloading the dictionary.
            if (Source == null || Source.OriginalString != uriString)
            {
                try
                {
                    Source = new Uri(uriString, UriKind.RelativeOrAbsolute);
                }
                catch (Exception)
                {
                    // The id check ends the recursion: the fallback call either succeeds or stops
                    // here.
                    if (skinId != FallbackSkinId && !string.IsNullOrEmpty(FallbackSkinId))
                    {
                        LoadSkin(FallbackSkinId);
                    }
                }
            }
        }
    }
}
