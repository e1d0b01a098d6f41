using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Input;
using System;

using Jalvador.SharedLibrary.Themes;
using IconSet = Jalvador.SharedLibrary.Themes.IconSet;
using Jalvador.SharedLibrary.Properties;
using Jalvador.Themes;

namespace Jalvador.SharedLibrary {
	/// <summary>
	/// a simple self contained dialog used to input a name string
	/// you must provide a callback that checks name validity
	/// </summary>
	public partial class RenameDlg : TWindow, IHelp {
        public string HelpKeyword { get { return "MotionPerfect"; } }


        public delegate bool CheckNameDelegate(RenameDlg sender, string name);
		public CheckNameDelegate CheckName;

		// popup to rename / create prog or var
		private ToolTip _messageWrongName = new ToolTip();
		/// <summary>
		/// One tooltip and content instance reused for every validation message; only the text
		/// changes.
		/// </summary>
		private IconAndMessage _tooltipContent = new IconAndMessage(IconSet.ProhibitedIcon24, null);

		public RenameDlg() {
			InitializeComponent();
			// Default rule rejects an empty trimmed name; callers replacing it with null disable
			// checking entirely.
			CheckName = CheckNameEmpty;

			// The tooltip is a separate popup and would stay on screen after the window closes.
			Closed += (o, e) => { _messageWrongName.IsOpen = false; };
			_messageWrongName.Content = _tooltipContent;

        }


		private bool CheckNameOk() {
			bool ok = false;
			if (CheckName == null)
				ok = true;
			else {
				if (CheckName(this, ItemName)) {
					_messageWrongName.IsOpen = false;
					ok = true;
				}
				else ok = false;
			}
			// OK is enabled exactly when the last check passed; every text change reruns this.
			__buttonOK.IsEnabled = ok;
			return ok;
		}


		private void OnKeyDown(object sender, KeyEventArgs e) {
			if (sender == __nameTextBox && e.Key == Key.Return && CheckNameOk()) {
				DialogResult = true;
				Close();
			}
		}

		private void OnClickOk(object sender, RoutedEventArgs e) {
			if (CheckNameOk()) {
				DialogResult = true;
				Close();
			}
		}

		public void ShowNameProblemTooltip(string messageText) {
			_tooltipContent.Content = messageText;
			if (!_messageWrongName.IsOpen) {
				_messageWrongName.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
				_messageWrongName.PlacementTarget = __nameTextBox;
				_messageWrongName.IsOpen = true;
			}
		}


		public string ItemName {
			// Trimmed, so "  " counts as empty and surrounding spaces never reach the caller.
			get { return __nameTextBox.Text.Trim(); }
			set {
				// The comparison uses the raw text, while validation uses the trimmed value.
				if (__nameTextBox.Text != value) {
					__nameTextBox.Text = value;
					CheckNameOk();
				}
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e) {
			// Deferred so selection and focus happen after loading finishes and are not overridden
			// by focus handling during window activation.
			Dispatcher.BeginInvoke((Action)delegate {
				__nameTextBox.SelectAll();
				__nameTextBox.Focus();
			});
		}

		private void WindowLocationChanged(object sender, EventArgs e) {
			// Toggling the popup re-places it under the text box after the window moves; a popup
			// does not follow its target by itself.
			if (_messageWrongName.IsOpen) {
				_messageWrongName.IsOpen = false;
				_messageWrongName.IsOpen = true;
			}
		}
		
		public static bool CheckNameEmpty(RenameDlg sender, string name) {
			if (name.Length  <= 0) {
                if(sender != null)
					sender.ShowNameProblemTooltip(Properties.Localizable.ErrEmptyName);
				return false;
			}
			return true;
		}


		private void NameTextBox_TextChanged(object sender, TextChangedEventArgs e) {
			CheckNameOk();
		}

		public static string ShowRenameDlg(FrameworkElement sender, string name, CheckNameDelegate check = null, String dialogTitle = null) {
			RenameDlg dlg = new RenameDlg();
			dlg.CheckName = check;
			dlg.ItemName = name;
			// The null-conditional operators allow this overload without a main window; the other
			// overloads require one.
			dlg.Icon = MPSingletons.MainWindow?.Window?.Icon;
			dlg.Title = dialogTitle ?? Localizable.TitleRename;


			FrameworkElement wsle = sender;
			dlg.CenterWindowOnFrameworkElement(wsle);
			if (wsle != null)
				dlg.Owner = Window.GetWindow(wsle);
			if (dlg.ShowDialog() == true) {
				return dlg.ItemName;
			}
			// Cancel or close returns the original name unchanged, not the edited text.
			return name;
		}


		public static string ShowRenameDlg(FrameworkElement sender, string name, CheckNameDelegate check, IMainWindow parent, string dialogTitle, WindowLocation windowLocation = WindowLocation.CenterOwner) {
			RenameDlg dlg = new RenameDlg();
			dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner; // start by being centered on parent
			dlg.CheckName = check;
			dlg.ItemName = name;
			dlg.Icon = MPSingletons.MainWindow.Window.Icon;
			dlg.Title = dialogTitle ?? Localizable.TitleRename;

			// The position and size of a child window and parent window are not controlled by the
			// Owner property, so windows can have different DPI modes, one window will not be
			// positioned incorrectly or assigned an incorrect size when the top level window
			// is being moved between monitors.

			if (parent.ShowChildDialog(sender, dlg, windowLocation: windowLocation) == true) {
				return dlg.ItemName;
			}
			return name;
		}

		public static string ShowRenameDlg(FrameworkElement sender, string name, CheckNameDelegate check, IMainWindow parent, WindowLocation windowLocation = WindowLocation.CenterOwner) {
			return ShowRenameDlg(sender, name, check, parent, Localizable.TitleRename, windowLocation);
		}

		/// <summary>
		/// Returns true only on confirmation; name is left untouched otherwise.
		/// </summary>
		public static bool ShowRenameDlg(ref string name, FrameworkElement sender, CheckNameDelegate check, IMainWindow parent, string dialogTitle) {

			RenameDlg dlg = new RenameDlg();
			dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner; // start by being centered on parent
			dlg.CheckName = check;
			dlg.ItemName = name;
			dlg.Icon = MPSingletons.MainWindow.Window.Icon;
			dlg.Title = dialogTitle ?? Localizable.TitleRename;
			// The position and size of a child window and parent window are not controlled by the
			// Owner property, so windows can have different DPI modes, one window will not be
			// positioned incorrectly or assigned an incorrect size when the top level window
			// is being moved between monitors.
			if(parent.ShowChildDialog(sender, dlg) == true) {
				name = dlg.ItemName;
				return true;
			}
			return false;

		}
    }
}
