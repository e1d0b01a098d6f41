/*
 * Lets the user pick a target folder. DstFolder is a dependency property whose change callback
 * recomputes DstValid, true only for a non-empty path to an existing directory. Browsing writes
 * the chosen path into DstFolder, OK closes with a true result, and a hyperlink opens Explorer on
 * its command parameter.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using Jalvador.PlugIns.HMIDesigner.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.HMIDesigner
{
	public partial class StdLibraryUpdateWindow : Window
	{
		public static readonly DependencyProperty DstFolderProperty =
			DependencyProperty.Register("DstFolder", typeof(string), typeof(StdLibraryUpdateWindow),
				new PropertyMetadata(string.Empty, OnDstFolderChanged));

		public string DstFolder
		{
			get => (string)GetValue(DstFolderProperty);
			set => SetValue(DstFolderProperty, value);
		}

		private static void OnDstFolderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((StdLibraryUpdateWindow)d).UpdateDstValid();
		}

		public static readonly DependencyProperty DstValidProperty =
			DependencyProperty.Register("DstValid", typeof(bool), typeof(StdLibraryUpdateWindow),
				new PropertyMetadata(false));

		public bool DstValid
		{
			get => (bool)GetValue(DstValidProperty);
			set => SetValue(DstValidProperty, value);
		}

		public StdLibraryUpdateWindow()
		{
			DataContext = this;
			// The default empty DstFolder raises no change callback, so validity is computed once
			// explicitly here.
			UpdateDstValid();
			InitializeComponent();
		}

		private void OnDestBrowse_Click(object sender, RoutedEventArgs e)
		{
			var dlg = new FolderBrowserDialog("ExportStdHMILibDstFolder");
			dlg.SelectedPath = DstFolder;
			dlg.Description = Localizable.StrChooseTargetFolder;
			if (dlg.ShowDialog() == true)
			{
				DstFolder = dlg.SelectedPath;
			}
		}

		private void UpdateDstValid()
		{
			// Runs only when DstFolder changes, so a folder created or deleted later is not
			// reflected until the path is set again.
			DstValid = !string.IsNullOrEmpty(DstFolder) && Directory.Exists(DstFolder);
		}

		private void OnOkBtn_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}


		private void OnSourceFolder_OpenExplorer(object sender, RoutedEventArgs e)
		{
			var p = (sender as Hyperlink)?.CommandParameter as string;
			Process.Start("explorer.exe", p);
		}
	}
}
