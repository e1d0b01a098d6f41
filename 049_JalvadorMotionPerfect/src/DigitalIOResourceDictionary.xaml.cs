/*
 * Lazily creates and caches one instance of this XAML-backed resource dictionary per thread, since
 * the field is ThreadStatic; the constructor loads its markup through InitializeComponent.
 */
namespace Jalvador.MotionPerfect
{
  public partial class DigitalIOResourceDictionary
  {
    [System.ThreadStatic]
    private static DigitalIOResourceDictionary _instance;
    public static DigitalIOResourceDictionary Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new DigitalIOResourceDictionary();
            }
            return _instance; 
        }
    }
    public DigitalIOResourceDictionary()
    {
       this.InitializeComponent();
    }
  }
}
