using System.Windows.Controls;
using Jalvador.Themes;

namespace Jalvador.PlugIns.LadderEditor.Themes
{
  /// <summary>
  ///   The highest level <see cref="System.Windows.ResourceDictionary"/> in this package.
  /// </summary>
  public partial class Theme
  {
    public static readonly Theme Instance = new Theme();

    private ThemeSwitch<IconSet> _themeAware;
    
    public Theme()
    {
      InitializeComponent();

      // Built after InitializeComponent so the switch works on a dictionary whose XAML content is
      // already loaded.
      _themeAware = new ThemeSwitch<IconSet>(this);
    }
  }
}
