/*
 * Lazily creates and caches one instance of this XAML-backed resource dictionary per thread, since
 * the field is ThreadStatic; the constructor loads its markup through InitializeComponent.
 */
namespace Jalvador.MotionPerfect
{
  public partial class ProjectTreeResourceDictionary
  {
    [System.ThreadStatic]
    private static ProjectTreeResourceDictionary _instance;
    public static ProjectTreeResourceDictionary Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new ProjectTreeResourceDictionary();
            }
            return _instance; 
        }
    }
    public ProjectTreeResourceDictionary()
    {
       this.InitializeComponent();
    }
  }
}
