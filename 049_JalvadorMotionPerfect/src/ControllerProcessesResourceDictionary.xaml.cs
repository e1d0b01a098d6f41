/*
 * Wraps the controller-processes resource dictionary markup; Instance creates one copy per thread
 * on demand and returns it afterwards.
 */
using System;
using System.Windows;

namespace Jalvador.MotionPerfect
{
  public partial class ControllerProcessesResourceDictionary : ResourceDictionary
  {
    /// <summary>
    /// Marked ThreadStatic, so the cache is separate on every thread.
    /// </summary>
    [ThreadStatic]
    private static ControllerProcessesResourceDictionary _instance;

    public static ControllerProcessesResourceDictionary Instance
    {
      get
      {
        if (_instance == null)
          _instance = new ControllerProcessesResourceDictionary();
        return _instance;
      }
    }

    public ControllerProcessesResourceDictionary()
    {
      InitializeComponent();
    }
  }

}
