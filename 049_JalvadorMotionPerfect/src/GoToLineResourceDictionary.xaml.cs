/*
 * Keeps one lazily created instance of this XAML resource dictionary per thread via the
 * ThreadStatic field; construction loads the markup through InitializeComponent.
 */
namespace Jalvador.MotionPerfect
{
  public partial class GoToLineResourceDictionary
  {
    [System.ThreadStatic]
    private static GoToLineResourceDictionary _instance;
    public static GoToLineResourceDictionary Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GoToLineResourceDictionary();
            }
            return _instance; 
        }
    }
    public GoToLineResourceDictionary()
    {
       this.InitializeComponent();
    }
  }
}
