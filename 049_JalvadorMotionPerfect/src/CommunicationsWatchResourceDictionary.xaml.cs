/*
 * Builds the communications-watch resource dictionary from its markup and offers a per-thread,
 * lazily created shared instance.
 */
using System;
using System.Windows;

namespace Jalvador.MotionPerfect
{
  // no designer support as DynamicResource keys not seen until runtime
  public partial class CommunicationsWatchResourceDictionary : ResourceDictionary
  {
    [ThreadStatic]
    private static CommunicationsWatchResourceDictionary _instance;

    public static CommunicationsWatchResourceDictionary Instance
    {
      get
      {
        // The first Instance read on a given thread creates that thread's copy; later reads return
        // it.
        if (_instance == null)
          _instance = new CommunicationsWatchResourceDictionary();
        return _instance;
      }
    }

    public CommunicationsWatchResourceDictionary()
    {
      InitializeComponent();
    }
  }

}
