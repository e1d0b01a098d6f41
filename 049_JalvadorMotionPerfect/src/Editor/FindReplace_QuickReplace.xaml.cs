/*
 * Code-behind for the quick-replace view, which keeps the FindReplaceWindow passed at construction
 * and passes that window's Tool through. When a binding pushes a value into the find combo box,
 * its editable text is selected, and the find combo box is reported as the element to focus first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Editor
{
	/// <summary>
	/// Interaction logic for FindReplace_QuickReplace.xaml
	/// </summary>
	public partial class FindReplace_QuickReplace : UserControl, IToolControl, IHelp
	{
		#region Private Variables
		/// <summary>
		/// The window that contains this view
		/// </summary>
		private FindReplaceWindow _owner;
		#endregion

		#region Constructors
		public FindReplace_QuickReplace(FindReplaceWindow owner)
		{
			_owner = owner;
			InitializeComponent();
		}
		#endregion

		#region Event Handlers
		private void OnFindTargetUpdated(object sender, DataTransferEventArgs args)
		{
			// FindName searches the applied template, so if there is no part with this name as a
			// TextBox, nothing is selected.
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
