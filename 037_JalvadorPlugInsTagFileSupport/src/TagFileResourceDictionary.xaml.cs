/*
 * Exposes the tag file export as a routed UI command. The command is enabled only while the main
 * window holds a real project. Executing it runs the export wizard inside the main window's
 * try/catch wrapper and, when the wizard reports success, shows the chosen file name. The
 * dictionary is created lazily through Instance.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.TagFileSupport.Views;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;
using Jalvador.PlugIns.TagFileSupport.Properties;
using Localizable = Jalvador.PlugIns.TagFileSupport.Properties.Localizable;
using Settings = Jalvador.PlugIns.TagFileSupport.Properties.Settings;

namespace Jalvador.PlugIns.TagFileSupport
{
	public partial class TagFileResourceDictionary : ResourceDictionary
	{
		/// <summary>
		/// Because the field is ThreadStatic, each thread that reads Instance builds and caches its
		/// own dictionary.
		/// </summary>
		[ThreadStatic]
		private static TagFileResourceDictionary _instance;

		public static TagFileResourceDictionary Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new TagFileResourceDictionary();
				}
				return _instance;
			}
		}

		public TagFileResourceDictionary()
		{
			InitializeComponent();
		}

		private void Cmd_TagFileExport_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// A null Project makes the whole expression false, so the command stays disabled until
			// a project exists.
			e.CanExecute = MPSingletons.MainWindow.Project?.IsProject ?? false;
		}

		private void Cmd_TagFileExport_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			IMainWindow mainWindow = MPSingletons.MainWindow;
			mainWindow.RunTryCatchBlock(delegate
				{
					bool? num = ExportWizard.Run(mainWindow);
					if (num.Value)
					{
						MPMessageBox.Show(MPMessageBox.Outlook.Information, mainWindow.Window, Localizable.mhTagFileExport,
							Localizable.ExportResult + " " + ExportWizard.FileName);
					}
				});
		}

		public static RoutedCommand Cmd_TagFileExport = new RoutedUICommand(Localizable.mhTagFileExport,
			"Cmd_TagFileExport", typeof(TagFileResourceDictionary));
	}
}
