/*
 * Declares an internal class with no members, so it holds no state and gives the rest of the
 * plug-in no behavior.
 */
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.robo_data;
using Jalvador.PlugIns.RoboTool;
using static Jalvador.PlugIns.RoboTool.RoboDataProviderN;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Converters;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.RoboTool
{
  #region class Helpers
  class Helpers
  {
    
  }
  #endregion
}
