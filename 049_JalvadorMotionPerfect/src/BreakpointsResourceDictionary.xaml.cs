/*
 * Loads the breakpoints resource dictionary markup and returns a lazily built copy, one per
 * thread, from Instance.
 */
using System;
using System.Windows;

namespace Jalvador.MotionPerfect
{
  // no designer support as DynamicResource keys not seen until runtime
  public partial class BreakpointsResourceDictionary : ResourceDictionary
  {
    /// <summary>
    /// Each thread starts with null here and fills it on its first Instance read.
    /// </summary>
    [ThreadStatic]
    private static BreakpointsResourceDictionary _instance;

    public static BreakpointsResourceDictionary Instance
    {
      get
      {
        if (_instance == null)
          _instance = new BreakpointsResourceDictionary();
        return _instance;
      }
    }

    public BreakpointsResourceDictionary()
    {
      InitializeComponent();
    }
  }

}
