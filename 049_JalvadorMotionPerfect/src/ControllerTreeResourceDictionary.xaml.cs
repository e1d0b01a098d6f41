/*
 * Loads the controller-tree resource dictionary markup and serves a per-thread, lazily built
 * shared copy through Instance.
 */
using System;
using System.Windows;

namespace Jalvador.MotionPerfect
{
  // no designer support as DynamicResource keys not seen until runtime
  public partial class ControllerTreeResourceDictionary : ResourceDictionary
  {
    /// <summary>
    /// ThreadStatic keeps a separate cached dictionary for each thread.
    /// </summary>
    [ThreadStatic]
    private static ControllerTreeResourceDictionary _instance;

    public static ControllerTreeResourceDictionary Instance
    {
      get
      {
        if (_instance == null)
          _instance = new ControllerTreeResourceDictionary();
        return _instance;
      }
    }

    public ControllerTreeResourceDictionary()
    {
      InitializeComponent();
    }
  }

}
