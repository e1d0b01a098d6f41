/*
 * Asks the user how to resolve a style name clash: each of the two buttons records Rename or
 * Replace in Action, then closes the owning task dialog with a true result.
 */
using System.Windows;
using Pelrorix.Windows.Controls;
using Jalvador.PlugIns.HMIDesigner.Properties;

namespace Jalvador.PlugIns.HMIDesigner
{
	public partial class OverwriteExistingStyleAction
	{
		public enum UserChoice
		{
			None,
			Rename,
			Replace
		}

		private readonly TaskDialogWindow _parentWindow;
		public UserChoice Action { get; private set; }
		public string NewNameDescription { get; private set; }

		public OverwriteExistingStyleAction(TaskDialogWindow parentWindow, string newName)
		{
			NewNameDescription = string.Format(Localizable.StrAddTheNewStyleUnderNewName_0_, newName);
			_parentWindow = parentWindow;
			// Stays None unless a button is clicked, so closing the dialog any other way reports
			// no choice.
			Action = UserChoice.None;
			DataContext = this;
			InitializeComponent();
			__buttonRename.Click += (a, b) =>
			{
				Action = UserChoice.Rename;
				_parentWindow.DialogResult = true;
			};
			__buttonReplace.Click += (a, b) =>
			{
				Action = UserChoice.Replace;
				_parentWindow.DialogResult = true;
			};
		}
	}
}
