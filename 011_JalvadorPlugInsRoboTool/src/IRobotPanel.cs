/*
 * Contract for robot editing panels: the window reads their edit model and error text, and saves
 * or restores their UI state.
 */
using System.Windows;
using TS = Jalvador.SharedLibrary.Properties.Localizable;

namespace Jalvador.PlugIns.RoboTool
{
	interface IRobotPanel
	{
		RoboDefModifier Result { get; }

      string Error { get; } // プロパティ名変更に気を付けること。RobotPropertyWindow.cs側でバインドしてある。

      /// <summary>
      /// 現在のUI状態の記録
      /// </summary>
      object StoreUIMemo();
      void RestoreUIMemo(object memo);
   }
}
