/*
 * Lazily creates and caches one instance of this XAML-backed resource dictionary per thread, since
 * the field is ThreadStatic; the constructor loads its markup through InitializeComponent.
 */
namespace Jalvador.MotionPerfect
{
  public partial class ReleaseNotesResourceDictionary
  {
    [System.ThreadStatic]
    private static ReleaseNotesResourceDictionary _instance;
    public static ReleaseNotesResourceDictionary Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new ReleaseNotesResourceDictionary();
            }
            return _instance; 
        }
    }
    public ReleaseNotesResourceDictionary()
    {
       this.InitializeComponent();
    }
  }
}
