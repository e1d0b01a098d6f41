/*
 * Loads the controller-time resource dictionary markup and serves a single lazily built copy per
 * thread through Instance.
 */
using System;
using System.Windows;

namespace Jalvador.MotionPerfect
{
  /// <summary>
  /// Interaction logic for ControllerTimeResourceDictionary.xaml.
  /// </summary>
  public partial class ControllerTimeResourceDictionary : ResourceDictionary
  {
    [ThreadStatic]
    private static ControllerTimeResourceDictionary _instance;

    public static ControllerTimeResourceDictionary Instance
    {
      get
      {
        // Created only when this thread's cached field is still null.
        if (_instance == null)
          _instance = new ControllerTimeResourceDictionary();
        return _instance;
      }
    }

    public ControllerTimeResourceDictionary()
    {
      InitializeComponent();
    }
  }

}
