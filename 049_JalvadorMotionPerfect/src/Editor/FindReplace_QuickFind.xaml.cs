/*
 * Code-behind for the quick-find view, which keeps the FindReplaceWindow passed at construction
 * and passes that window's Tool through. A click on a button toggles that button's context menu,
 * but only if the menu has items. When a binding pushes a value into the find combo box, the text
 * in the combo box's editable part is selected. The find combo box is reported as the element to
 * focus first.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Jalvador.MotionPerfect.Editor
{
	/// <summary>
	/// Interaction logic for FindReplace_QuickFind.xaml
	/// </summary>
	public partial class FindReplace_QuickFind : UserControl, IToolControl, IHelp
	{
		#region Private Variables
		/// <summary>
		/// The window that contains this view
		/// </summary>
		private FindReplaceWindow _owner;
		#endregion

		#region Constructors
		public FindReplace_QuickFind(FindReplaceWindow owner)
		{
			_owner = owner;
			InitializeComponent();
		}
		#endregion

		#region Event Handlers
		private void ButtonRegEx_Click(object sender, RoutedEventArgs e)
		{
			if (sender is FrameworkElement fe && fe.ContextMenu?.HasItems == true)
			{
				// Placement is set only when the menu is about to open, so it appears to the right
				// of the clicked button; a second click closes it.
				if (!fe.ContextMenu.IsOpen)
				{
					fe.ContextMenu.Placement = PlacementMode.Right;
					fe.ContextMenu.PlacementTarget = fe;
				}
				fe.ContextMenu.IsOpen = !fe.ContextMenu.IsOpen;
			}
		}

		private void OnFindTargetUpdated(object sender, DataTransferEventArgs args)
		{
			// Selecting all lets the next keystroke replace the pushed text, and nothing happens
			// if the template has no such part.
			if (sender is ComboBox cb && cb.Template.FindName("PART_EditableTextBox", cb) is TextBox tb)
			{
				tb.SelectAll();
			}
		}
		#endregion

		#region IToolControl Members
		public FindReplaceWindow FindReplaceWindow => _owner;

		public ITool Tool => _owner?.Tool;
		#endregion

		#region IToolControlMembers

		public IInputElement DefaultFocusedElement => __cbFindText;

		#endregion

		#region IHelp Members

		public string HelpKeyword => "MotionPerfect";
		#endregion
	}
}
