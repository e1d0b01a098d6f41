/*
 * A user control that is its own data context, so its markup can bind to properties such as
 * IsPrefix.
 */
using Windows.Native;
using System.Windows;
using System.Windows.Controls;
using Jalvador.Themes;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.Visualization3D
{
	public partial class ResolveNameClashControl : UserControl
	{
		public bool					IsPrefix		{ get; set; }

		public ResolveNameClashControl()
        {
            DataContext = this;
            InitializeComponent();
        }
	}
}
