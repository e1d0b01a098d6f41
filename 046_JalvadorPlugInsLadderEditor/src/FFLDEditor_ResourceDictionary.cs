/*
 * Gives each thread its own FFLDEditor_ResourceDictionary, created the first time that thread
 * reads Instance, because the field is ThreadStatic.
 */
using System;
using System.Windows;

namespace Jalvador.PlugIns.LadderEditor
{
  public class FFLDEditor_ResourceDictionary : ResourceDictionary
  {
    [ThreadStatic]
    static FFLDEditor_ResourceDictionary _instance;

    public static FFLDEditor_ResourceDictionary Instance
    {
      get
      {
        if(_instance==null)
        {
          _instance = new FFLDEditor_ResourceDictionary();
        }
        return _instance;
      }
    }
  }
}
