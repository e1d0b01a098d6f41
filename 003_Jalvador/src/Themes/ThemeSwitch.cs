/*
 * Ties a resource dictionary to SkinService: construction subscribes weakly to skin changes, and
 * each change walks the target's merged skin dictionaries. When DPI switching is enabled, each
 * such dictionary receives the icon set of type TIconSet for the new DPI.
 */
namespace Jalvador.Themes
{
    using System;
    using System.Linq;
    using System.Windows;

    public class ThemeSwitch<TIconSet> where TIconSet : IconSet
    {
        private ResourceDictionary _target;

        public ThemeSwitch(ResourceDictionary target)
        {
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            _target = target;
            SkinService.Instance.SubscribeSkinChanged(OnSkinChanged);
        }

        private void OnSkinChanged(object sender, SkinService.SkinChangedEventArgs e)
        {
            ChangeTheme(e.Skin, e.Dpi);
        }

        protected virtual void ChangeTheme(string theme, int dpi)
        {
            foreach (SkinResourceDictionary dict in _target.MergedDictionaries.OfType<SkinResourceDictionary>())
            {
                if (SkinService.DpiSwitchEnabled)
                {
                    IconSet.SwitchDPI(typeof(TIconSet), dict, dpi);
                }
            }
        }
    }
}
