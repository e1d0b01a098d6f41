/*
 * Holds the oscilloscope's single PlugInBase, built once in the static initializer from this
 * plug-in's theme, the 3D library's theme and OscilloscopeControl.Factory.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.Lib3D;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.OscilloscopeTool
{
  static class OscilloscopeTool
  {
    static PlugInBase _instance = new PlugInBase(
      new ResourceDictionary[]
      {
        Themes.Theme.Instance, 
        Lib3D.Themes.Theme.Instance
      },
      OscilloscopeControl.Factory);

    public static PlugInBase Instance { get { return _instance; } }
  }
}
