/*
 * Exposes one shared resource dictionary that loads its XAML, then passes itself to a ThemeSwitch
 * over IconSet, kept in a field.
 */
using System.Windows;

using Jalvador.Themes;

namespace Jalvador.PlugIns.Slices.Themes
{
   public partial class Theme : ResourceDictionary
   {
      public static readonly Theme Instance = new Theme();
      private ThemeSwitch<IconSet> _themeAware;
      
      public Theme()
      {
         InitializeComponent();

         _themeAware = new ThemeSwitch<IconSet>(this);
      }
   }
}
