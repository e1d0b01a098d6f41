/*
 * Wraps the controller-directory resource dictionary markup, with Instance returning a cached copy
 * built on first access per thread.
 */
using System;
using System.Windows;

namespace Jalvador.MotionPerfect
{
  public partial class ControllerDirectoryResourceDictionary : ResourceDictionary
  {
    [ThreadStatic]
    private static ControllerDirectoryResourceDictionary _instance;

    public static ControllerDirectoryResourceDictionary Instance
    {
      get
      {
        // Each thread builds its own copy the first time it asks.
        if (_instance == null)
          _instance = new ControllerDirectoryResourceDictionary();
        return _instance;
      }
    }

    public ControllerDirectoryResourceDictionary()
    {
      InitializeComponent();
    }
  }

}
