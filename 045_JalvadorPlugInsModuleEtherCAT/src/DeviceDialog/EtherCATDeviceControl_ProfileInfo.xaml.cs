/*
 * Code-behind for the profile information tab binds to the tool's ProfileManager rather than to
 * the tool. It opens the change-profile dialog for that manager and the tool's controller.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT.DeviceDialog
{
	/// <summary>
	/// Logica di interazione per EtherCATDeviceControl_ProfileInfo.xaml
	/// </summary>
	public partial class EtherCATDeviceControl_ProfileInfo
	{
		#region Private Property

		private EtherCATDeviceControl.MyTool _tool;

		#endregion Private Property

		#region Creator

		internal EtherCATDeviceControl_ProfileInfo(EtherCATDeviceControl.MyTool tool)
		{
			_tool = tool;

			DataContext = _tool.ProfileManager;

			InitializeComponent();
		}
		#endregion Creator

		private void OnChangeClick(object sender, RoutedEventArgs e)
		{
			try
			{
				if (_tool != null && _tool.ProfileManager != null)
				{
					// A Hyperlink is not a FrameworkElement, so its Parent is used to anchor the
					// dialog, while any other sender is used as the anchor directly.
					if (sender is Hyperlink)
					{
						Hyperlink hl = sender as Hyperlink;
						MPSingletons.MainWindow.ShowChildDialog(hl.Parent as FrameworkElement, new ChangeDeviceProfileWindow(_tool.ProfileManager, _tool.Controller), true, Jalvador.Themes.WindowLocation.ParentRelativeToNearest);
					}
					else
					{
						MPSingletons.MainWindow.ShowChildDialog(sender as FrameworkElement, new ChangeDeviceProfileWindow(_tool.ProfileManager, _tool.Controller), true, Jalvador.Themes.WindowLocation.ParentRelativeToNearest);
					}
				}
			}
			catch (Exception ex)
			{
				MPErrorReport.ReportError(sender, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
			}
			finally
			{
				// The click is marked handled even when opening the dialog fails, after the error
				// has been reported.
				e.Handled = true;
			}
		}
	}
}
