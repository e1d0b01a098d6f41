/*
 * Code-behind for a resource dictionary loaded from XAML, with a lazily created shared Instance.
 */
using System;
using System.Windows;

namespace Jalvador.PlugIns.OscilloscopeTool
{
  ///<summary>
  /// Interaction logic for OscilloscopeResourceDictionary.xaml
  ///</summary>
  public partial class OscilloscopeResourceDictionary : ResourceDictionary
  {
    /// <summary>
    /// ThreadStatic gives every thread its own field, so Instance builds one dictionary per thread,
    /// not one per process.
    /// </summary>
    [ThreadStatic]
    static OscilloscopeResourceDictionary _instance;
    public static OscilloscopeResourceDictionary Instance
    {
      get
      {
        if (_instance == null)
        {
          _instance = new OscilloscopeResourceDictionary();
        }
        return _instance;
      }
    }

    public OscilloscopeResourceDictionary()
    {
      InitializeComponent();
    }
  }
}
