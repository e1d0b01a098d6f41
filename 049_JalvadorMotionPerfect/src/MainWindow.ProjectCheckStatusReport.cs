/*
 * Nests in the main window class a three-valued option named for the project check status report:
 * use the application settings, force it, or do not show it.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Management;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Threading;

using AvalonDock;
using AvalonDock.Layout;
using AvalonDock.Layout.Serialization;

using Pelrorix.Windows.Controls;

using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador;
using System.Reflection.Emit;
using static Jalvador.SharedLibrary.MPMessageBox;


namespace Jalvador.MotionPerfect
{
	public partial class MainWindow : Jalvador.Themes.TWindow,
		INotifyPropertyChanged, ILayoutUpdateStrategy,
		IMainWindow, IComponentHost
	{
		public enum ProjectCheckStatusReport
		{
			/// <summary>
			/// As the first member it has the value zero, which an unassigned field of this type
			/// holds.
			/// </summary>
			UseAppSettings,
			Force,
			DoNotShow
		}
	}
}
