/*
 * Shows the local release-notes HTML page from the main assembly folder in a closable tool. On
 * load it tries an Edge WebView2 when the setting asks for one, falls back to the WebBrowser
 * control, and shows resource messages when the file or browser is missing. Both browsers cancel
 * navigation to any other address, swallow some Ctrl shortcuts, and after loading point the page's
 * stylesheet link at a theme CSS file when it exists. The factory registers the tool as a Help
 * functionality and installs its menu item; MyTool.Dispose detaches and disposes the WebBrowser.
 */
namespace Jalvador.MotionPerfect
{
	using SharedLibrary;
	using SharedLibrary.Functionalities;
	using System;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.IO;
	using System.Runtime.CompilerServices;
	using System.Windows;
	using System.Windows.Controls;

	using Properties;
	using Localizable = SharedLibrary.Properties.Localizable;


	/// <summary>
	/// Interaction logic for ReleaseNotesControl.xaml
	/// </summary>
	public partial class ReleaseNotesControl : UserControl, IToolControl, IHelp
	{
		/// <summary>
		/// Must stay above Factory because static initializers run in textual order.
		/// </summary>
		private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(DockHint.Right);
		public static ReleaseNotesToolFactory Factory { get; } = new ReleaseNotesToolFactory( _defaultPosition, ConnectionState.Disconnected);
		/// <summary>
		/// The same key is used when installing the menu item and when describing it, which ties
		/// the two together.
		/// </summary>
		private const string ReleaseNotesMenuItemKey = @"MainWindow.Help.Help.ReleaseNotes";
		private const string MenuItemResourceKey = "miShowReleaseNotes";
		private MyTool _tool;


		public string HelpKeyword
		{
			get { return @"MotionPerfect"; }
		}


		private static ResourceDictionary StaticResources
		{
			get { return ReleaseNotesResourceDictionary.Instance; }
		}

		#region IToolControl

		public ITool Tool
		{
			get { return _tool; }
		}

		public IInputElement DefaultFocusedElement
		{
			get { return null; }
		}

		#endregion


		public ReleaseNotesControl()
		{
			// Field initializers run before the constructor body, so the path is already set; an
			// UriKind.Absolute Uri throws if the path is not absolute.
			_releaseNotes = new Uri(_releaseNotesPath, UriKind.Absolute);
			// The tool is created before the markup loads and serves as the data context, so
			// bindings resolve against it.
			DataContext = _tool = new MyTool(this);
			InitializeComponent();

			// Placeholder shown until the Loaded handler replaces Content.
			Content = FindResource( "WaitMessage");

			Loaded += ReleaseNotesControl_Loaded;
		}

		private System.Windows.Controls.WebBrowser _webBrowser;
		private Microsoft.Web.WebView2.Wpf.WebView2 _webView;

		string _releaseNotesPath = Path.Combine(AppFolders.s_MainAssemblyFolder, "ReleaseNotes.html");
		Uri _releaseNotes;

		private async void ReleaseNotesControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Without the file no browser is created and only the not-found message appears.
			if (File.Exists(_releaseNotesPath))
			{
				// Stays true unless the whole WebView2 setup completes, so any exception there
				// falls through to the WebBrowser path.
				bool not_initialized = true;
				if (Settings.Default.UseEdgeWebView)
				{
					try
					{
						var env = await Microsoft.Web.WebView2.Core.CoreWebView2Environment.CreateAsync(userDataFolder: System.IO.Path.Combine(AppFolders.s_AppDataAbsFolder, "WebView2"));
						this.Content = _webView = new Microsoft.Web.WebView2.Wpf.WebView2();
						await _webView.EnsureCoreWebView2Async(env);

						// Handlers are attached before Source is set, so the first navigation
						// already passes NavigationStarting.
						_webView.PreviewKeyDown += WebView_PreviewKeyDown;
						_webView.NavigationStarting += WebView_NavigationStarting;
						_webView.NavigationCompleted += WebView_NavigationCompleted;

						_webView.CoreWebView2.Settings.AreDevToolsEnabled = false;
						_webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;

						_webView.Source = _releaseNotes;
						not_initialized = false;
					}
					catch (Exception x)
					{
						Logger.LogMessage(LogMessageType.Error, x.Message, x);
					}
				}
				if (not_initialized)
				{
					try
					{
						_webBrowser = new WebBrowser();
						_webBrowser.HorizontalAlignment = HorizontalAlignment.Left;
						_webBrowser.VerticalAlignment = VerticalAlignment.Top;

						_webBrowser.PreviewKeyDown += WebBrowser_KeyDown;
						_webBrowser.Navigating += WebBrowser_Navigating;
						_webBrowser.LoadCompleted += WebBrowser_LoadCompleted;

						// Kept hidden until LoadCompleted has swapped the stylesheet and makes it
						// visible.
						_webBrowser.Visibility = Visibility.Collapsed;

						Content = _webBrowser;
						_webBrowser.Navigate(_releaseNotes);
					}
					catch (Exception x)
					{
						// Any failure creating or navigating the WebBrowser replaces it with the
						// NoWebBrowser content.
						Content = FindResource("NoWebBrowser");
						Logger.LogMessage(LogMessageType.Warning, x.Message, x);
					}
				}
			}
			else
			{
				Content = FindResource("ReleaseNotesNotFound");
			}
		}

		private void WebView_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// HasFlag also matches when other modifiers are held, so Ctrl+Shift+P is swallowed
			// too.
			if( (e.Key == System.Windows.Input.Key.U || e.Key == System.Windows.Input.Key.P) && e.KeyboardDevice.Modifiers.HasFlag( System.Windows.Input.ModifierKeys.Control))
			{
				e.Handled = true;
			}
		}

		private void WebView_NavigationStarting(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationStartingEventArgs e)
		{
			// A plain string comparison, so any other address, including the same page with a
			// fragment, is cancelled.
			if (e.Uri != _releaseNotes.AbsoluteUri)
				e.Cancel = true;
		}

		private async void WebView_NavigationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
		{

			if (System.IO.File.Exists(Jalvador.MotionPerfect.Themes.ReleaseNotes.CssPath))
			{
				// The script finds the element with id link_stylesheet and sets its href to the
				// theme's relative CSS path.
				await _webView.CoreWebView2.ExecuteScriptAsync($"\r\nlink = window.document.getElementById('link_stylesheet')\r\nlink.setAttribute('href', '{Jalvador.MotionPerfect.Themes.ReleaseNotes.CssPathRel}')\r\n");
			}
		}

		private void WebBrowser_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
		{
			// We need to replace the external stylesheet with our own to get any formatting at all
			try
			{
				// The field is read once into a local, and the visibility lambda uses that same
				// instance.
				var browser = _webBrowser;
				var doc = browser?.Document as mshtml.HTMLDocument;
				if (doc != null)
				{
					var link = doc.getElementById("link_stylesheet") as mshtml.HTMLLinkElement;
					if (link != null && System.IO.File.Exists(Jalvador.MotionPerfect.Themes.ReleaseNotes.CssPath))
					{
						link.setAttribute("href", Jalvador.MotionPerfect.Themes.ReleaseNotes.CssPathRel, 1);
					}
				}

				// Runs through the main window's BeginRunTryCatchBlock, after the stylesheet check
				// above.
				Tool.MainWindow.BeginRunTryCatchBlock(() => { browser.Visibility = Visibility.Visible; });
			}
			catch (Exception Err)
			{
				Logger.LogMessage(LogMessageType.Error, Err.Message, Err);
			}
		}

		private static void InstallUIComponents(IFunctionalityConfiguration fConfiguration, IFunctionalityAccessibilityCheck settings)
		{
			// The lambda looks up the menu item in the resource dictionary only when the creator
			// runs.
			Factory.AddUICreator(@"MainWindow.Help.Help", ReleaseNotesMenuItemKey, () => StaticResources[MenuItemResourceKey], fConfiguration, settings);
		}

		private void WebBrowser_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
		{
			// Uri overloads != to compare by value; navigation to any other address is cancelled.
			if (e.Uri != _releaseNotes)
				e.Cancel = true;
		}

		private void WebBrowser_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Unlike the WebView2 handler, this needs Control alone, so Ctrl+Shift+N is not
			// swallowed.
			if ((e.Key == System.Windows.Input.Key.N) || (e.Key == System.Windows.Input.Key.O) || (e.Key == System.Windows.Input.Key.L))
				if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.Control)
					e.Handled = true;
		}

		private void OnNoWebBrowserClick(object sender, RoutedEventArgs e)
		{
			// Hands the HTML file path to Process.Start, wrapped in the main window's
			// RunTryCatchBlock.
			Tool.MainWindow.RunTryCatchBlock(() => { Process.Start(_releaseNotesPath); });
		}

		public bool IsLocked
		{
			// Always reports true.
			get { return true; }
		}

		#region Tool

		private class MyTool : Tool<ReleaseNotesControl>
		{
			public MyTool(ReleaseNotesControl control)
				: base(control, ReleaseNotesControl.Factory)
			{
				Title = Localizable.StrReleaseNotes;
			}

			protected override void Dispose()
			{
				// Only the WebBrowser fallback is detached and disposed; the field is set to null
				// either way.
				if (_control._webBrowser != null)
				{
					_control._webBrowser.PreviewKeyDown -= _control.WebBrowser_KeyDown;
					_control._webBrowser.Navigating -= _control.WebBrowser_Navigating;
					_control._webBrowser.LoadCompleted -= _control.WebBrowser_LoadCompleted;
					_control._webBrowser.Dispose();
				}
				_control._webBrowser = null;
				base.Dispose();
			}

		}//	class MyTool

		
		public class ReleaseNotesToolFactory : ToolFactory<ReleaseNotesControl>
		{
			public ReleaseNotesToolFactory(ToolPositionSettings defaultPosition, ConnectionState requiredState)
				: base(defaultPosition, requiredState)
			{
				CanClose = true;

				// Registers the tool under the Help functionality path, with its release-notes
				// title.
				RegisterFunctionality(CreateToolName(), Localizable.StrReleaseNotes, Localizable.StrReleaseNotes, null, FunctionalityPath.Help);
			}

			protected override void OnApplyConfiguration(string key)
			{
				// When no settings come back for the key, no menu item is installed.
				var settings = GetFunctionalitySettings(key);
				if (settings != null)
				{
					InstallUIComponents(settings.Item1, settings.Item2);
				}
			}

			protected override FunctionalityItem CreateDescription(string functionalityKey)
			{
				var item = new FunctionalityItem();
				// Describes the same menu item that InstallUIComponents installs, under the same
				// key and menu path.
				item.AddUIComponent(ReleaseNotesMenuItemKey, LocalResources.StringTable.TitleReleaseNotes,
					StaticResources[MenuItemResourceKey] as MenuItem, @"MainWindow.Help.Help");
				return item;
			}

		}//	class
		#endregion
	}
}
