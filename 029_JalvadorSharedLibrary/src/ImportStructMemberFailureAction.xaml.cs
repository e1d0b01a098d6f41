/*
 * Asks the user how to continue after a member of an imported type could not be created: skip that
 * member, skip the whole type, or cancel. ShowDialog builds a warning task dialog owned by the
 * main window and embeds a private instance of this control as its content. Each button stores its
 * choice in SelectedAction, sets the host window's DialogResult and closes it. After Show returns,
 * the choice is trusted only when DialogResult is true, so any other close yields Cancel.
 */
using System.Windows.Controls;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
	public partial class ImportStructMemberFailureAction : UserControl
	{
		public enum Action
		{
			SkipMember,
			SkipType,
			Cancel
		}

		private readonly Pelrorix.Windows.Controls.TaskDialogWindow _parentWindow;

		public Action SelectedAction { get; private set; }


		public string Details { get; private set; }


		/// <summary>
		/// Private constructor
		/// </summary>
		private ImportStructMemberFailureAction(Pelrorix.Windows.Controls.TaskDialogWindow parentWindow, string details)
		{
			Details = details;
			DataContext = this;
			InitializeComponent();
			_parentWindow = parentWindow;

			// Button handling
			__buttonSkipMember.Click += (a, b) => {
				SelectedAction = Action.SkipMember;
				// Skip choices report true so that ShowDialog returns the stored action instead of
				// falling back to Cancel.
				_parentWindow.DialogResult = true;
				_parentWindow.Close();
			};
			__buttonSkipType.Click += (a, b) => {
				SelectedAction = Action.SkipType;
				_parentWindow.DialogResult = true;
				_parentWindow.Close();
			};
			__buttonCancel.Click += (a, b) => {
				SelectedAction = Action.Cancel;
				// False here makes ShowDialog return Cancel through its fallback path, matching
				// the stored value.
				_parentWindow.DialogResult = false;
				_parentWindow.Close();
			};
		}

		/// <summary>
		/// Shows the dialog
		/// </summary>
		public static Action ShowDialog(string typeName, string memberName, string errorMessage)
		{
			Pelrorix.Windows.Controls.TaskDialog w = new Pelrorix.Windows.Controls.TaskDialog();
			w.TaskDialogWindow.Title = Localizable.StrImportType;
			w.TaskDialogWindow.IsCloseButtonEnabled = true;
			w.TaskDialogWindow.ShowInTaskbar = false;
			w.Header = string.Format(Localizable.StrFailToCreateMember_0_InType_1_, memberName, typeName);
			MPMessageBox.SetOutlook(w, MPMessageBox.Outlook.Warning);
			w.TaskDialogWindow.Owner = w.ParentWindow = MPSingletons.MainWindow.Window;
			w.TaskDialogButton = Pelrorix.Windows.Controls.TaskDialogButton.OK;

			ImportStructMemberFailureAction c = new ImportStructMemberFailureAction(w.TaskDialogWindow, errorMessage);
			w.Content = c;

			w.Show();

			// Closing through the title-bar button leaves DialogResult not true, which is treated
			// the same as pressing Cancel.
			if (w.TaskDialogWindow.DialogResult == true)
				return c.SelectedAction;
			return Action.Cancel;
		}
	}
}
