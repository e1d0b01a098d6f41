using System.Windows;
using System.Windows.Controls;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;

namespace Jalvador.PlugIns.IECProjectProvider
{
  /// <summary>
  /// Gives programs and files their own container style; set both properties in XAML, since an
  /// unset one yields null and the default style.
  /// </summary>
  public class ProgramItemStyleSelector : StyleSelector
  {
    public Style ProgramStyle { get; set; }
    public Style FileStyle { get; set; }

    /// <summary>Selects the style for a program or a file item.</summary>
    /// <param name="item">The data object for which to select the style.</param>
    /// <param name="container">The data-bound object.</param>
    /// <returns>Returns a System.Windows.Style or null. The default value is null.</returns>
    public override Style SelectStyle(object item, DependencyObject container)
    {
      if (item is ProjectItemProgram)
      {
        return ProgramStyle;
      }
      else if (item is ProjectItemFile)
      {
        return FileStyle;
      }
      // Other items fall back to the default style.
      return null;
    }
  }
}
