/*
 * A shared resource dictionary for the What's New view, whose resources InitializeComponent loads
 * from XAML.
 */
using System.Windows;

namespace Jalvador.SharedLibrary.WhatsNew
{
  public partial class WhatsNewDictionary : ResourceDictionary
  {
    public static readonly WhatsNewDictionary Instance = new WhatsNewDictionary();
    public WhatsNewDictionary()
    {
      InitializeComponent();
    }
  }
}
