/*
 * Asks the user how to resolve an encryption group collision for an imported project item, and
 * reports the choice through ChangeGroup and Canceled. The constructor fills the header and both
 * option details with the item's group name. Each button handler sets the flags first, then the
 * parent's DialogResult, then closes the parent window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Pelrorix.Windows.Controls;
using Jalvador.SharedLibrary;
using System.Diagnostics.CodeAnalysis;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Interaction logic for ImportProgramEncryptionUserResolveAction.xaml
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	public partial class ImportProgramEncryptionUserResolveAction : UserControl
	{
		private TaskDialogWindow _parentWindow;

		public ImportProgramEncryptionUserResolveAction(TaskDialogWindow parentWindow, IProjectItem p)
		{
			if (parentWindow == null) throw new ArgumentNullException("parentWindow");

			_parentWindow = parentWindow;

			InitializeComponent();

			// The cast requires p to implement IEncryptableItem; any other item type throws here.
			string grp = ((IEncryptableItem)p).EncryptionGroup;
			// A null or empty group is shown under the default group name.
			if (String.IsNullOrEmpty(grp))
				grp = StringTable.StrDefaultGroup;

			__header.Text = String.Format(StringTable.StrEncryptionUsrXCollisionMsg, grp);

			__btnSameGroupHeader.Details = String.Format(StringTable.StrSameKeyAndGroupDetais, grp);
			__btnChangeGroupHeader.Details = String.Format(StringTable.StrChangeTheGroupDetails, grp);

			// Starting as canceled means that closing the window without a button counts as a
			// cancel.
			Canceled = true;
		}

		/// <summary>
		/// ChangeGroup only has meaning when Canceled is false.
		/// </summary>
		public Boolean ChangeGroup { get; set; }
		public Boolean Canceled { get; set; }

		private void SameGroupButton_Click(object sender, RoutedEventArgs e)
		{
			ChangeGroup = false;
			Canceled = false;

			_parentWindow.DialogResult = true;
			_parentWindow.Close();
		}

		private void ChangeGroupButton_Click(object sender, RoutedEventArgs e)
		{
			ChangeGroup = true;
			Canceled = false;

			_parentWindow.DialogResult = true;
			_parentWindow.Close();
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			Canceled = true;

			_parentWindow.DialogResult = false;
			_parentWindow.Close();
		}
	}
}
