/*
 * Lazily creates one shared enum-to-text converter bound to this plug-in's localizable resource
 * manager and culture, then hands out that same instance on later reads.
 */
using Jalvador.SharedLibrary.Converters;

namespace Jalvador.PlugIns.RoboTool
{
  public class EnumToResourceStringConverter
  {
    private static Jalvador.SharedLibrary.Converters.EnumToResourceStringConverter s_Instance = null;
    public static Jalvador.SharedLibrary.Converters.EnumToResourceStringConverter Instance
    {
      get
      {
        if(null == s_Instance)
          s_Instance = new Jalvador.SharedLibrary.Converters.EnumToResourceStringConverter(Properties.Localizable.ResourceManager, Properties.Localizable.Culture);
        return s_Instance;
      }
    }
  }
}
