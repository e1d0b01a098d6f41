using System.Windows;
using Pelrorix.Windows.Controls;
using Jalvador.Themes;

using Jalvador.SharedLibrary.Themes;
using Theme = Jalvador.SharedLibrary.Themes.Theme;

using Outlook = Jalvador.SharedLibrary.MPMessageBox.Outlook;


namespace Jalvador.SharedLibrary {
    /// <summary>
    /// Shows TaskDialog-based message boxes whose header colours, icon and sound follow an Outlook
    /// value, parented and centered on a window or element.
    /// </summary>
    public class MPMessageBox {
		static string s_appTitle = string.Empty;
		static ComponentResourceKey s_appIconKey = null;
        static public ComponentResourceKey AppIconKey { get { return s_appIconKey; } }

		public enum Outlook {
			Warning,
			Information,
			Error,
			Question,
			/// <summary>
			/// No header icon, the information colours.
			/// </summary>
			Default,
			/// <summary>
			/// A question answered with Yes/No or OK/Cancel: the question look.
			/// </summary>
			YesNo,
			OK_CANCEL,
			/// <summary>
			/// A message the user acknowledges with OK: the information look.
			/// </summary>
			OK,
			/// <summary>
			/// The blue (information) colours without a header icon.
			/// </summary>
			Outlook2007Blue,
			// Plain looks (no header icon, the default brushes) that the IEC plug-in's dialogs
			// name; the members are this build's own.
			Standard,
			Business,
			Hide,
			kill,
			OutlookDisplaySaveChangesPromptMsgV1,
			/// <summary>
			/// A blank header: no icon, the information colours (011's data synchronisation dialog).
			/// </summary>
			Blank,	// this build's own value
			/// <summary>
			/// The HMI designer's plain window look and its flat (Metro) look: no header icon, the
			/// default brushes, as the plain looks above.
			/// </summary>
			Window,	// this build's own value
			Metro,	// this build's own value
			/// <summary>
			/// Looks named by their colour or purpose (this build's own values): Red has the error
			/// colours, Green and SUCCESS the information colours, DARK_LARGE is a plain look.
			/// </summary>
			Red,
			Green,
			SUCCESS,
			DARK_LARGE,
			/// <summary>The alarm editor's half-plain look: no header icon (this build's own value).</summary>
			Semi,
			/// <summary>
			/// 049's looks named by their colour (this build's own values): Yellow and Yellow_Cream have
			/// the warning colours, Blue the question colours.
			/// </summary>
			Yellow,
			Yellow_Cream,
			Blue,
			/// <summary>The tag file export's and the table viewer's plain looks (this build's own values).</summary>
			x2,
			CANCEL,
			// Other names callers use for the looks above: a critical or to-do note is an error, an
			// exclamation a warning, a tip or info box information, a new-item prompt a question.
			Critical = Error,
			ToDo = Error,
			Exclamation = Warning,
			Info = Information,
			Tip = Information,
			New = Question,
			Ethernet = Information,
			Emphasize = Warning,
			/// <summary>The IEC plug-in's names for the looks above.</summary>
			Ok = OK,
			OKCancel = OK_CANCEL,
			Outlook1 = Question,
			INFORMATION = Information,
			/// <summary>The plain default look (027's drivers wizard, 015's FIFO note).</summary>
			Normal = Default,
			// The robot tool's (011) names for the looks above: the message of an aborted or ignored
			// operation and the bar of a refused one take the error look; a delete question and its
			// yes/no prompts in the task dialogs' appearance the question look.
			Abort = Error,
			Ignore = Error,
			Bar = Error,
			DeleteQestion = Question,
			Use_AppearanceForTaskDialogs = Question,
		}

		public class Initializer {
			public readonly TaskDialog dlg;
			public Outlook outlook;

			public object header;
			public object content;
			public object detail;
			public object footer;
			public TaskDialogIcon footerIcon;
			public object button;			
			public TaskDialogResult defaultResult;
			public Style customStyle;
			public bool closeOnDisconnect = true;

			

			public Initializer(TaskDialog td) {
				dlg = td;
			}
		}

        /// <summary>
        /// Application-wide; affects every dialog created afterwards. An empty title or null key
        /// leaves the default title and icon in place.
        /// </summary>
        static public void SetApplicationStyle(string appTitle, ComponentResourceKey appIconKey) {
			s_appTitle = appTitle;
			s_appIconKey = appIconKey;
		}

		public static TaskDialogResult Show(Outlook outlook, Window parent, object header, object content, object detail, object footer, TaskDialogIcon footerIcon, string[] customButtons, TaskDialogResult defaultResult, bool closeOnDisconnect = true) {
			return _Show(outlook, parent, header, content, detail, footer, footerIcon, (object)customButtons, defaultResult, closeOnDisconnect);
		}
		public static TaskDialogResult Show(Outlook outlook, object sender, object header, object content, object detail, object footer, TaskDialogIcon footerIcon, string[] customButtons, TaskDialogResult defaultResult, bool closeOnDisconnect = true) {
			return _Show(outlook, sender, header, content, detail, footer, footerIcon, (object)customButtons, defaultResult, closeOnDisconnect);
		}

		public static TaskDialogResult Show(Outlook outlook, Window parent, object header, object content, object detail, object footer, TaskDialogIcon footerIcon, string customButton, TaskDialogResult defaultResult, bool closeOnDisconnect = true) {
			return _Show(outlook, parent, header, content, detail, footer, footerIcon, (object)customButton, defaultResult, closeOnDisconnect);
		}

		public static TaskDialogResult Show(Outlook outlook, Window parent, object header, object content, object detail, object footer, TaskDialogIcon footerIcon, TaskDialogButton button, TaskDialogResult defaultResult, bool closeOnDisconnect = true) {
			return _Show(outlook, parent, header, content, detail, footer, footerIcon, (object)button, defaultResult, closeOnDisconnect);
		}

		public static TaskDialogResult Show(Outlook outlook, object sender, object header, object content, object detail, object footer, TaskDialogIcon footerIcon, TaskDialogButton button, TaskDialogResult defaultResult, bool closeOnDisconnect = true) {
			return _Show(outlook, sender, header, content, detail, footer, footerIcon, (object)button, defaultResult, closeOnDisconnect);
		}

		/// <summary>
		/// Returns None without showing anything while the session is ending.
		/// </summary>
		public static TaskDialogResult Show(Window parent, MP3MessageBoxInitializationHandler initializer) {
			if (MPSingletons.App != null && MPSingletons.App.IsSessionEnding)
				return TaskDialogResult.None;

			Initializer data = CreateAndInitialize(parent, initializer);
			TaskDialog td = data.dlg;
			TaskDialogWindow tdw = td.TaskDialogWindow;

			// make sure the window is focused again when dialog closes
			tdw.Closed += delegate {
				if (parent != null) parent.Activate();
			};

			if (MPSingletons.MainWindow != null)
				MPSingletons.MainWindow.ShowChildDialog(parent, tdw, data.closeOnDisconnect, WindowLocation.CenterOnElement);
			else
				tdw.ShowDialog();

			return td.Result;
		}

		public static TaskDialogResult Show(object sender, MP3MessageBoxInitializationHandler initializer) {
			if (MPSingletons.App != null && MPSingletons.App.IsSessionEnding)
				return TaskDialogResult.None;

			// A sender that is not a FrameworkElement yields None and no dialog.
			var ui = sender as FrameworkElement;
			if (ui == null)
				return TaskDialogResult.None;

			Window parent = null;

			// An element not connected to a presentation source has no window to center on, so the
			// main window is used as both parent and anchor; if that is also null, the dialog is
			// shown without an anchor.
			if (PresentationSource.FromVisual(ui) != null) {
				parent = Window.GetWindow(ui);
			} else {
				parent = MPSingletons.MainWindow as Window;
				ui = parent;
			}
			
			Initializer data = CreateAndInitialize(parent, initializer);
			TaskDialog td = data.dlg;
			TaskDialogWindow tdw = td.TaskDialogWindow;

			
			// position and size do not use Onwner with Windowstartuplocation.centerowner
			// because window is not InteropWindow and don't know about parents Owner
			tdw.CenterWindowOnFrameworkElement(ui);


			// make sure the window is focused again when dialog closes
			tdw.Closed += delegate {
				if (ui != null && Window.GetWindow(ui) != null)
					Window.GetWindow(ui).Activate();
			};
			
			if (MPSingletons.MainWindow != null)
				MPSingletons.MainWindow.ShowChildDialog(ui, tdw, data.closeOnDisconnect, WindowLocation.CenterOnElement);
			else
				tdw.ShowDialog();

			return td.Result;
		}

		#region private


		static TaskDialogResult _Show(Outlook outlook, Window parent, object header, object content, object detail, object footer, TaskDialogIcon footerIcon, object button, TaskDialogResult defaultResult, bool closeOnDisconnect) {
			// Routes the flat argument list into the initializer delegate so all overloads share
			// one creation path.
			return Show(parent, delegate (Initializer d) {
				d.outlook = outlook;
				d.header = header;
				d.content = content;
				d.detail = detail;
				d.footer = footer;
				d.footerIcon = footerIcon;
				d.button = button;
				d.defaultResult = defaultResult;
				d.closeOnDisconnect = closeOnDisconnect;
			});
		}
		static TaskDialogResult _Show(Outlook outlook, object sender, object header, object content, object detail, object footer, TaskDialogIcon footerIcon, object button, TaskDialogResult defaultResult, bool closeOnDisconnect) {
			return Show(sender, delegate (Initializer d) {
				d.outlook = outlook;
				d.header = header;
				d.content = content;
				d.detail = detail;
				d.footer = footer;
				d.footerIcon = footerIcon;
				d.button = button;
				d.defaultResult = defaultResult;
				d.closeOnDisconnect = closeOnDisconnect;
			});
		}
		#endregion
		public delegate void MP3MessageBoxInitializationHandler(Initializer data);


		public static TaskDialogResult Show(Outlook outlook, Window parent, object header, object content, TaskDialogButton button, TaskDialogResult defaultResult, bool closeOnDisconnect = true) {
			// Zero footer icon means no footer icon, matching the null detail and footer.
			return Show(outlook, parent, header, content, null, null, 0, button, defaultResult, closeOnDisconnect);
		}

		public static TaskDialogResult Show(Outlook outlook, object sender, object header, object content, TaskDialogButton button, TaskDialogResult defaultResult, bool closeOnDisconnect = true) {
			return Show(outlook, sender, header, content, null, null, 0, button, defaultResult, closeOnDisconnect);
		}

		public static TaskDialogResult Show(Outlook outlook, Window parent, object header, object content, bool closeOnDisconnect = true) {
			return Show(outlook, parent, header, content, null, null, 0, TaskDialogButton.OK, TaskDialogResult.OK, closeOnDisconnect);
		}


		/// <summary>
		/// With includeSupportString the support contact line follows the content; with usesMarkdown
		/// the content text is shown with its markdown emphasis.
		/// </summary>
		public static TaskDialogResult Show(Outlook outlook, object sender, object header, object content, bool closeOnDisconnect = true, bool includeSupportString = false, bool usesMarkdown = false) {
			return Show(outlook, sender, header, FromMarkdown(WithSupportString(content, includeSupportString), usesMarkdown), null, null, 0, TaskDialogButton.OK, TaskDialogResult.OK, closeOnDisconnect);
		}

		/// <summary>
		/// Markdown text as a wrapping text block: **bold** and *italic* (or _italic_) spans, the
		/// line breaks kept. Content that is no text is left as it is.
		/// </summary>
		public static object FromMarkdown(object content, bool usesMarkdown) {
			if (!usesMarkdown || !(content is string text))
				return content;
			var block = new System.Windows.Controls.TextBlock() { TextWrapping = TextWrapping.Wrap };
			foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(text, @"\*\*(.+?)\*\*|[*_](.+?)[*_]|[^*_]+|[*_]"))
				block.Inlines.Add(m.Groups[1].Success ? new System.Windows.Documents.Bold(new System.Windows.Documents.Run(m.Groups[1].Value))
					: m.Groups[2].Success ? new System.Windows.Documents.Italic(new System.Windows.Documents.Run(m.Groups[2].Value))
					: (System.Windows.Documents.Inline)new System.Windows.Documents.Run(m.Value));
			return block;
		}

		/// <summary>
		/// The content followed, on a paragraph of its own, by the support contact line when asked
		/// for; content that is no text is left as it is.
		/// </summary>
		public static object WithSupportString(object content, bool includeSupportString) {
			if (!includeSupportString || !(content is string text) || string.IsNullOrEmpty(Properties.Localizable.MsgSupportContact))
				return content;
			return text + "\n\n" + Properties.Localizable.MsgSupportContact;
		}

		public static TaskDialogResult Show(Outlook outlook, Window parent, object header, object content, TaskDialogButton button) {
			return Show(outlook, parent, header, content, button, TaskDialogResult.None);
		}

		public static TaskDialogResult Show(Outlook outlook, object sender, object header, object content, TaskDialogButton button) {
			return Show(outlook, sender, header, content, button, TaskDialogResult.None);
		}

		/// <summary>
		/// buttonLabelsLocalized: the standard buttons show the program's localized labels, which
		/// the task dialog's buttons always carry.
		/// </summary>
		public static TaskDialogResult Show(Outlook outlook, object sender, object header, object content, TaskDialogButton button, bool buttonLabelsLocalized) {
			return Show(outlook, sender, header, content, button);
		}

		public static TaskDialogResult Show(Outlook outlook, object sender, object header, object content, object detail, object footer = null, bool closeOnDisconnect = true) {
			return Show(outlook, sender, header, content, detail, footer, 0, TaskDialogButton.OK, TaskDialogResult.OK, closeOnDisconnect);
		}

		/// <summary>
		/// A question answered with Yes or No (the IEC spy list's delete confirmation, which names
		/// owner, title and message): the title as header, the message as content, Yes the default.
		/// </summary>
		public static TaskDialogResult Show(Window owner, string title, string message, TaskDialogButton buttons = TaskDialogButton.YesNo) {
			return Show(Outlook.Question, owner, title, message, buttons, TaskDialogResult.Yes);
		}

		/// <summary>
		/// A message in the default look, with OK (the IEC hardware definition update's).
		/// </summary>
		public static TaskDialogResult Show(Window parent, object header, object content) {
			return Show(Outlook.Default, parent, header, content);
		}

		public static TaskDialogResult Show(Window parent, object header, object content, TaskDialogButton button, TaskDialogResult defaultResult, bool closeOnDisconnect = true) {
			return Show(Outlook.Default, parent, header, content, button, defaultResult, closeOnDisconnect);
		}

		public static TaskDialogResult Show(Outlook outlook, Window parent, object header, object content, object detail, object footer = null, bool closeOnDisconnect = true) {
			return Show(outlook, parent, header, content, detail, footer, 0, TaskDialogButton.OK, TaskDialogResult.OK, closeOnDisconnect);
		}

		/// <summary>
		/// With showDontShowAgain the dialog has a "don't show this message again" box; once ticked,
		/// the same header and content are not shown again in this session (OK is returned).
		/// </summary>
		public static TaskDialogResult Show(Outlook outlook, Window parent, object header, object content, bool showDontShowAgain, bool closeOnDisconnect = true) {
			if (!showDontShowAgain)
				return Show(outlook, parent, header, content, closeOnDisconnect);
			string key = header + "\n" + content;
			if (s_dontShowAgain.Contains(key))
				return TaskDialogResult.OK;
			var dontShowAgain = new System.Windows.Controls.CheckBox() { Content = Properties.Localizable.MsgDontShowThisMessageAgain };
			TaskDialogResult result = Show(outlook, parent, header, content, null, dontShowAgain, 0, TaskDialogButton.OK, TaskDialogResult.OK, closeOnDisconnect);
			if (dontShowAgain.IsChecked == true)
				s_dontShowAgain.Add(key);
			return result;
		}

		static readonly System.Collections.Generic.HashSet<string> s_dontShowAgain = new System.Collections.Generic.HashSet<string>();

		/// <summary>
		/// With suppressCheckbox the dialog has a "don't show this message again" box; once ticked,
		/// the same header and content are not shown again in this session and the result chosen
		/// then is returned.
		/// </summary>
		public static TaskDialogResult Show(Outlook outlook, Window parent, object header, object content, string[] userButtons, TaskDialogResult defaultResult, bool suppressCheckbox, bool closeOnDisconnect = true) {
			if (!suppressCheckbox)
				return Show(outlook, parent, header, content, userButtons, defaultResult, closeOnDisconnect);
			string key = header + "\n" + content;
			TaskDialogResult result;
			if (s_suppressedResults.TryGetValue(key, out result))
				return result;
			var dontShowAgain = new System.Windows.Controls.CheckBox() { Content = Properties.Localizable.MsgDontShowThisMessageAgain };
			result = Show(outlook, parent, header, content, null, dontShowAgain, 0, userButtons, defaultResult, closeOnDisconnect);
			if (dontShowAgain.IsChecked == true)
				s_suppressedResults[key] = result;
			return result;
		}

		static readonly System.Collections.Generic.Dictionary<string, TaskDialogResult> s_suppressedResults = new System.Collections.Generic.Dictionary<string, TaskDialogResult>();

		public static TaskDialogResult Show(Outlook outlook, Window parent, object header, object content, string[] userButtons, TaskDialogResult defaultResult, bool closeOnDisconnect = true) {
			return Show(outlook, parent, header, content, null, null, 0, userButtons, defaultResult, closeOnDisconnect);
		}

		public static TaskDialogResult Show(Outlook outlook, object sender, object header, object content, string[] userButtons, TaskDialogResult defaultResult, bool closeOnDisconnect = true) {
			return Show(outlook, sender, header, content, null, null, 0, userButtons, defaultResult, closeOnDisconnect);
		}
		
		public static void SetOutlook(TaskDialog dialog, Outlook outlook = Outlook.Default) {
			ResourceKey foreGroundBrush = null;
			ResourceKey headerBackGround = null;

			TaskDialogIcon icon = TaskDialogIcon.None;
			switch (outlook) {
				case Outlook.Error:
				case Outlook.Red:
					foreGroundBrush = Theme.MsgBoxErrorFrgBrush;
					headerBackGround = Theme.MsgBoxErrorBkgBrush;
					icon = TaskDialogIcon.Error;
					break;
				case Outlook.Warning:
				case Outlook.Yellow:
				case Outlook.Yellow_Cream:
					foreGroundBrush = Theme.MsgBoxWarningFrgBrush;
					headerBackGround = Theme.MsgBoxWarningBkgBrush;
					icon = TaskDialogIcon.Warning;
					break;
				case Outlook.Information:
				case Outlook.OK:
				case Outlook.Green:
				case Outlook.SUCCESS:
					foreGroundBrush = Theme.MsgBoxInformationFrgBrush;
					headerBackGround = Theme.MsgBoxInformationBkgBrush;
					icon = TaskDialogIcon.Information;
					break;
				case Outlook.Default:
				case Outlook.Outlook2007Blue:
				case Outlook.Blank:
					foreGroundBrush = Theme.MsgBoxInformationFrgBrush;
					headerBackGround = Theme.MsgBoxInformationBkgBrush;
					break;
				case Outlook.Question:
				case Outlook.YesNo:
				case Outlook.OK_CANCEL:
				case Outlook.Blue:
					foreGroundBrush = Theme.MsgBoxQuestionFrgBrush;
					headerBackGround = Theme.MsgBoxQuestionBkgBrush;
					icon = TaskDialogIcon.Question;
					break;
			}

			dialog.HeaderIcon = icon;

			// Resource references, not fixed brushes, so a theme switch recolours a dialog already
			// shown.
			dialog.SetResourceReference(TaskDialog.HeaderBackgroundProperty, headerBackGround);
			dialog.SetResourceReference(TaskDialog.HeaderForegroundProperty, foreGroundBrush);
			dialog.TaskDialogWindow.Title = LocalizationHelper.StrMotionPerfectV_0_;
			dialog.TaskDialogWindow.ShowInTaskbar = false;
			// Each icon gets a fixed sound; None, Information and Shield share the Exclamation
			// sound.
			switch (icon) {
				case TaskDialogIcon.None:
				case TaskDialogIcon.Information:
				case TaskDialogIcon.Shield:
					dialog.SystemSound = TaskDialogSound.Exclamation;
					break;
				case TaskDialogIcon.Question:
					dialog.SystemSound = TaskDialogSound.Beep;
					break;
				case TaskDialogIcon.Error:
					dialog.SystemSound = TaskDialogSound.Asterisk;
					break;
				case TaskDialogIcon.Warning:
					dialog.SystemSound = TaskDialogSound.Question;
					break;
			}
		}

		/// <summary>
		/// The initializer runs before any dialog property is set, so everything it writes into
		/// data is copied onto the dialog afterwards.
		/// </summary>
		public static Initializer CreateAndInitialize(Window parent, MP3MessageBoxInitializationHandler initializer) {
            // create default dialog
            var dlg = new TaskDialog();
			Initializer data = new Initializer(dlg);
			initializer(data);


            // setup structure
			dlg.DefaultResult = data.defaultResult;
			dlg.Header = data.header;
            dlg.Content = data.content;
            dlg.Detail = data.detail;
            dlg.Footer = data.footer;
            dlg.FooterIcon = data.footerIcon;

            // using outlook, header colors and icons are driven by this.
			if (data.button is TaskDialogButton) {
				dlg.TaskDialogButton = (TaskDialogButton)data.button;
			}
			else if (data.button is string) {
				dlg.TaskDialogButton = TaskDialogButton.Close;
				dlg.Button1Text = data.button as string;
			}
			else if (data.button is string[]) {
				string[] buttons = data.button as string[];
				if (buttons.Length > 0)
					dlg.Button1Text = buttons[0];
				if (buttons.Length > 1)
					dlg.Button2Text = buttons[1];
				if (buttons.Length > 2)
					dlg.Button3Text = buttons[2];
				dlg.TaskDialogButton = TaskDialogButton.Close;
			}
			else {
				dlg.TaskDialogButton = TaskDialogButton.OK;
			}

			SetOutlook(dlg, data.outlook);


            // build setup parenting
            TaskDialogWindow dlgWnd = dlg.TaskDialogWindow;
			// Without a parent handle the dialog becomes a topmost taskbar window so it cannot
			// hide behind other windows.
			var dph = parent != null? new System.Windows.Interop.WindowInteropHelper(parent).Handle : System.IntPtr.Zero;
            dlg.ParentWindowHandle = dph;
			if (dph == System.IntPtr.Zero) {
				dlgWnd.ShowInTaskbar = true;
				dlgWnd.Topmost = true;
			}
			else {
				// setup the user32 stuffs
				dlgWnd.ParentWindow = dlgWnd.Owner = parent;
				dlgWnd.ParentWindowHandle = dph;
				dlgWnd.ShowInTaskbar = false;
			}

            // overload title and icon
            if (!string.IsNullOrEmpty(s_appTitle))
                dlg.TaskDialogWindow.Title = s_appTitle;
            if (s_appIconKey != null) {
                // Icon load failures are swallowed; the dialog still shows with the default icon.
                try {
                    dlg.TaskDialogWindow.Icon = ImageHelper.LoadCurrentImageFromResources(s_appIconKey);
                }
                catch (System.Exception) { }
            }

			if (data.customStyle != null)
				dlg.Style = data.customStyle;

			return data;
		}


    }
}
