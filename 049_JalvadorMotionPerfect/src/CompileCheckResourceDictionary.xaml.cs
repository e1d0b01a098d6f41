/*
 * Loads the compile-check resource dictionary markup and exposes one lazily created instance per
 * thread via Instance.
 */
using System;
using System.Windows;

namespace Jalvador.MotionPerfect
{
  // no designer support as DynamicResource keys not seen until runtime
  public partial class CompileCheckResourceDictionary : ResourceDictionary
  {
    /// <summary>
    /// ThreadStatic: each thread caches and reuses its own dictionary.
    /// </summary>
    [ThreadStatic]
    private static CompileCheckResourceDictionary _instance;

    public static CompileCheckResourceDictionary Instance
    {
      get
      {
        if (_instance == null)
          _instance = new CompileCheckResourceDictionary();
        return _instance;
      }
    }

    public CompileCheckResourceDictionary()
    {
      InitializeComponent();
    }
  }

}
