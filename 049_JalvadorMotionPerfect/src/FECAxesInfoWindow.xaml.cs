/*
 * Defines a help-aware window that only loads its markup layout and reports a fixed help keyword.
 */
namespace Jalvador.MotionPerfect
{
	using SharedLibrary;
	using System.Windows.Controls;
	using System.Windows;
	using Jalvador.Themes;

	/// <summary>
	/// Interaction logic for FECAxesInfoWindow.xaml
	/// </summary>
	public partial class FECAxesInfoWindow : TWindow, IHelp
	{
		public FECAxesInfoWindow()
		{
			InitializeComponent();
		}

		public string HelpKeyword
		{
			get { return "MotionPerfect"; }
		}
	}
}
