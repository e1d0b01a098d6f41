/*
 * Loads the axis-parameters resource dictionary markup and returns a lazily built copy, one per
 * thread, from Instance.
 */
using System;
using System.Windows;

namespace Jalvador.MotionPerfect
{
  // no designer support as DynamicResource keys not seen until runtime
  public partial class AxisParametersResourceDictionary : ResourceDictionary
  {
    /// <summary>
    /// ThreadStatic gives every thread its own cached copy, created on that thread's first Instance
    /// read.
    /// </summary>
    [ThreadStatic]
    private static AxisParametersResourceDictionary _instance;

    public static AxisParametersResourceDictionary Instance
    {
      get
      {
        if (_instance == null)
          _instance = new AxisParametersResourceDictionary();
        return _instance;
      }
    }

    public AxisParametersResourceDictionary()
    {
      InitializeComponent();
    }
  }

}
