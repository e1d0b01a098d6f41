/*
 * Shows a modal about dialog that lists the versions of the application's own and bundled
 * assemblies and of the plug-ins with their dependencies. It can also copy that list to the
 * clipboard as aligned plain text. A static constructor builds the module list once, and the XAML
 * binds to it through static properties. Each dialog instance builds its plug-in list when it
 * opens and keeps it only as the list control's items, which the copy handler reads back later. A
 * second window gathers acknowledgement blocks from the application resources and from each
 * plug-in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using Jalvador;
using Jalvador.UI;
using Jalvador.MotionPerfect;
using Jalvador.SharedLibrary;
using System.Windows.Input;
using System.Runtime.CompilerServices;


namespace Jalvador.MotionPerfect
{
	//
	public partial class AboutBox : Window
	{
		/// <summary>
		/// Shared by all dialog instances and filled once by the static constructor; the copy
		/// handler uses it for the Modules section.
		/// </summary>
		private static List<AssemblyInfo> _assemblyInfos = new List<AssemblyInfo>();

		static AboutBox()
		{
			// If resolving any assembly throws, the remaining ones are skipped and the error is
			// logged, but entries already added stay, so the list may be partial rather than
			// empty.
			try
			{
				_assemblyInfos.Add(new AssemblyInfo(typeof(MainWindow).Assembly, false));
				_assemblyInfos.Add(new AssemblyInfo(typeof(CommunicationsLibrary.CommunicationsPort).Assembly, false));
				_assemblyInfos.Add(new AssemblyInfo(typeof(SharedLibrary.Properties.Localizable).Assembly, false));
				_assemblyInfos.Add(new AssemblyInfo(typeof(AvalonDock.DockingManager).Assembly, false));
				_assemblyInfos.Add(new AssemblyInfo(typeof(ICSharpCode.AvalonEdit.TextEditor).Assembly, false));
				_assemblyInfos.Add(new AssemblyInfo(typeof(ICSharpCode.SharpDevelop.Widgets.ColorPicker).Assembly, false));
				_assemblyInfos.Add(new AssemblyInfo(typeof(Pelrorix.Windows.Controls.TaskDialog).Assembly, false));
				_assemblyInfos.Add(new AssemblyInfo(typeof(Aga.Controls.Tree.TreeList).Assembly, false));
				_assemblyInfos.Add(new AssemblyInfo(typeof(FtpLib.FtpConnection).Assembly, false));
				_assemblyInfos.Add(new AssemblyInfo(typeof(Lib3D.I3DEngine).Assembly, false));
				_assemblyInfos.Add(new AssemblyInfo(typeof(MathLib.LinearAlgebra).Assembly, false));
				_assemblyInfos.Add(new AssemblyInfo(typeof(BaseLib.BoxedBool).Assembly, false));
				_assemblyInfos.Add(new AssemblyInfo(typeof(PdfSharp.ProductVersionInfo).Assembly, false));
				_assemblyInfos.Add(new AssemblyInfo(typeof(WpfAnimatedGif.ImageAnimationController).Assembly, false));
				_assemblyInfos.Add(new AssemblyInfo(typeof(Jalvador.Themes.SkinService).Assembly, false));
			}
			catch (Exception ex)
			{
				Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
			}
		}

		public static string ProductVersion => string.Format("{0}.{1}.{2}.{3}{4}", 5, 6, 1, 32404, "");
		public static string Copyright => string.Format(LocalResources.StringTable.StrCopyrightJalvador_0_, 2025);
		public static string TitleAboutMotionPerfectVX => string.Format(LocalResources.StringTable.TitleAboutMotionPerfectV_0_, "5.6");
		public static IEnumerable AssemblyInfos => _assemblyInfos;
		public static string MotionPerfectVX => MainWindow.MotionPerfectVX;

		public AboutBox()
		{
			// Set before InitializeComponent so that the XAML bindings to the static properties
			// resolve against this window as soon as they are created.
			DataContext = this;
			InitializeComponent();
			//Make "Motion Perfect" in italic
			String[] strParts = __MP.Text.Split(new char[] { ' ' }, 2);
			// The text is split at its first space only: "Alpha Beta Gamma" gives an italic
			// "Alpha", a space, and "Beta Gamma" in normal style; with no space the third run is
			// empty, so a one-word text still gets a trailing space.
			Inline[] str = new Inline[] {
				new Run(strParts[0]) { FontStyle = FontStyles.Italic},
				new Run(" "),
				new Run(strParts.Length<=1?string.Empty:strParts[1]) { FontStyle = FontStyles.Normal} };
			// Clearing first replaces the run built from the original text instead of appending
			// after it.
			__MP.Inlines.Clear();
			__MP.Inlines.AddRange(str);
			//Add player-ins
			MainWindow.Instance.RunTryCatchBlock(() =>
			{
				// Each plug-in is followed directly by its dependent assemblies, so the indented
				// dependency lines sit under their plug-in both on screen and in the copied text.
				List<AssemblyInfo> plugInInfos = new List<AssemblyInfo>();
				// A failure on one plug-in stops the loop, yet the entries gathered so far are
				// still shown.
				try
				{
					foreach (var pi in Solution.Instance.GetPlugIns())
					{
						plugInInfos.Add(new AssemblyInfo(System.Reflection.Assembly.LoadFile(pi.AssemblyLocation), false));
						if (pi.DependantAssemblies != null)
						{
							foreach (var depAssInfo in pi.DependantAssemblies)
							{
								plugInInfos.Add(depAssInfo);
							}
						}
					}
				}
				catch (Exception ex)
				{
					Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
				}
				__PlugInsList.ItemsSource = plugInInfos;
			});
		}

		/// <summary>
		/// Any mouse button release on the window closes it; setting DialogResult requires that the
		/// window was opened with ShowDialog.
		/// </summary>
		private void Window_MouseUp(object sender, MouseButtonEventArgs e)
		{
			DialogResult = true;
		}
		private void CrossButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
		private void CopyrightHyperlink_Click(object sender, RoutedEventArgs e)
		{
			MainWindow.Instance.RunTryCatchBlock(() => Process.Start(__CopyrightLink.NavigateUri.AbsoluteUri));
		}
		private void CopyToClipboardButton_Click(object sender, RoutedEventArgs e)
		{
			MainWindow.Instance.RunTryCatchBlock(() =>
			{
				StringBuilder copyItemsStr = new StringBuilder(2048);

				// Widths are taken over both the module list and the plug-in list, so both
				// sections share one column layout.
				int maxNameLen = 0;
				int maxVerLen = 0;
				//First check paddings for modules
				foreach (var item in _assemblyInfos)
				{
					if (item.ModuleName.Length > maxNameLen)
					{
						maxNameLen = item.ModuleName.Length;
					}
					if (item.Version.ToString().Length > maxVerLen)
					{
						maxVerLen = item.Version.ToString().Length;
					}
				}
				//Then check paddings for plug-ins
				foreach (AssemblyInfo item in __PlugInsList.Items)
				{
					if (item.ModuleName.Length > maxNameLen)
					{
						maxNameLen = item.ModuleName.Length;
					}
					if (item.Version.ToString().Length > maxVerLen)
					{
						maxVerLen = item.Version.ToString().Length;
					}
				}
				//
				copyItemsStr.Append($"Motion Perfect Version Information\r\n\r\nModules:\r\n");
				foreach (var item in _assemblyInfos)
				{
					copyItemsStr.Append(item.ModuleName);
					// Names are padded to the widest name plus three: with names of 4 and 8
					// characters, the 4-character name gets 7 spaces and ends at column 11.
					if (item.ModuleName.Length < maxNameLen+3)
					{
						copyItemsStr.Append(' ',maxNameLen + 3 - item.ModuleName.Length);
					}
					string modVer = item.Version.ToString();
					string modBuilt = item.BuiltOn.ToString();
					// The version is padded only when a build value follows it, so a line with an
					// empty build value ends without trailing spaces.
					if (modBuilt.Length > 0 && modVer.Length<maxVerLen+3)
                    {
						modVer = modVer.PadRight(maxVerLen + 3, ' ');
					}
					copyItemsStr.Append(modVer);
					copyItemsStr.Append(modBuilt);
					copyItemsStr.Append("\r\n");
				}
				copyItemsStr.Append("\r\nPlug-Ins:\r\n");
				foreach (AssemblyInfo item in __PlugInsList.Items)
				{
					string plugInName = item.ModuleName;
					// Dependencies are indented by two spaces. Their unindented name is at most
					// the widest name, so the indented name is at most two characters longer and
					// still gets at least one separating space.
					if(item.IsDependency)
                    {
						plugInName = plugInName.PadLeft(plugInName.Length + 2,' ');
					}
					copyItemsStr.Append(plugInName);
					if (plugInName.Length < maxNameLen + 3)
					{
						copyItemsStr.Append(' ', maxNameLen + 3 - plugInName.Length);
					}
					string plugInVer = item.Version.ToString();
					string plugInBuilt = item.BuiltOn.ToString();
					if (plugInBuilt.Length > 0 && plugInVer.Length < maxVerLen + 3)
                    {
						plugInVer = plugInVer.PadRight(maxVerLen + 3, ' ');
					}
					copyItemsStr.Append(plugInVer);
					copyItemsStr.Append(plugInBuilt);
					copyItemsStr.Append("\r\n");
				}
				//
				ClipboardHelper.SafeSetText(copyItemsStr.ToString());
			});
		}
		private void AcknowledgementsHyperlink_Click(object sender, RoutedEventArgs e)
		{
			// Owned by this dialog, so it stays above it, and the about box stays blocked until it
			// closes.
			AcknowledgementsWindow form = new AcknowledgementsWindow() { Owner = this };
			form.ShowDialog();
		}
        private void Window_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
			// Handled in the preview phase so that Escape closes the dialog before a focused child
			// control can act on the key.
			if (e.Key == Key.Escape)
			{
				DialogResult = true;
				e.Handled = true;
			}
		}
    }
	//
	public partial class AcknowledgementsWindow : Window
	{
		public AcknowledgementsWindow()
		{
			InitializeComponent();
			// Application-wide acknowledgements come first, then each plug-in's blocks in plug-in
			// order; a plug-in returning null adds nothing.
			List<Block> blocks = new List<Block>();
			BlockCollection acknowledgements = (Application.Current.Resources["Acknowledgements"] as FlowDocument).Blocks;
			blocks.AddRange(acknowledgements);
			foreach (IPlugInInfo pi in MainWindow.Instance.SolutionItem.PlugInInfos)
			{
				IEnumerable<Block> piBlocks = pi.Acknowledgements;
				if (piBlocks != null)
				{
					blocks.AddRange(piBlocks);
				}
			}
			__docViewer.Document.Blocks.AddRange(blocks);
		}
		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
		private void Window_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				DialogResult = true;
				e.Handled = true;
			}
		}
		private void hlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
		{
			MainWindow.Instance.RunTryCatchBlock(() => Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri)));
			// Marked handled so the hyperlink does not try its own navigation after the shell has
			// opened the address.
			e.Handled = true;
		}
	}
}
