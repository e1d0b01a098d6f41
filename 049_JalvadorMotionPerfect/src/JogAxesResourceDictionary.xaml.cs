/*
 * Keeps one lazily created instance of this XAML resource dictionary per thread via the
 * ThreadStatic field; construction loads the markup through InitializeComponent.
 */
namespace Jalvador.MotionPerfect
{
  public partial class JogAxesResourceDictionary
  {
    [System.ThreadStatic]
    private static JogAxesResourceDictionary _instance;
    public static JogAxesResourceDictionary Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new JogAxesResourceDictionary();
            }
            return _instance; 
        }
    }
    public JogAxesResourceDictionary()
    {
       this.InitializeComponent();
    }
  }
}
