using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Controls.Primitives;

using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Editor
{
	/// <summary>
	/// Control for Find In Project function of Find&Replace
	/// </summary>
	public partial class FindReplace_FindInProject : UserControl, IToolControl, IHelp
	{
		#region Ctor

		public FindReplace_FindInProject(FindReplaceWindow owner)
		{
			_owner = owner;
			InitializeComponent();
		}

		#endregion

		#region Event Handlers
		/// <summary>
		/// Event handler for 'Click' event of REGEX button. Opens a context menu.
		/// </summary>
		private void ButtonRegEx_Click(object sender, RoutedEventArgs e)
		{
			// The menu is toggled only when the sender has a non-empty context menu.
			if (sender is FrameworkElement button && button.ContextMenu != null
				&& button.ContextMenu.HasItems)
			{
				// Placement is set before opening so that the menu appears to the right of the
				// button.
				if (button.ContextMenu.IsOpen == false)
				{
					button.ContextMenu.Placement = PlacementMode.Right;
					button.ContextMenu.PlacementTarget = button;
				}
				button.ContextMenu.IsOpen = !button.ContextMenu.IsOpen;
			}
		}

		/// <summary>
		/// Event handler for 'TargetUpdated' event of the Find combo-box. Selects the text of the combo-box
		/// </summary>
		private void OnFindTargetUpdated(object sender, DataTransferEventArgs args)
		{
			var combo = sender as ComboBox;
			if (combo != null)
			{
				var text = combo.Template.FindName("PART_EditableTextBox", combo) as TextBox;
				if (text != null)
				{
					text.SelectAll();
				}
			}
		}

		/// <exclude />
		public FindReplaceWindow FindReplaceWindow
		{
			get
			{
				return _owner;
			}
		}
		#endregion

		#region Event Handlers

		private void OnFindReplaceTargetsControlExpanded(object sender, EventArgs e)
		{
			// Dereferences _owner and Tool without null checks, unlike the Tool property below.
			_owner.Tool.MainWindow.AdjustFloatingWindowSizeToToolContent(_owner);
		}

		#endregion

		#region IToolControl Members

		public ITool Tool
		{
			get
			{
				// Returns null when the control was built without an owner.
				return _owner?.Tool;
			}
		}
		public IInputElement DefaultFocusedElement
		{
			get
			{
				return __cbFindText;
			}
		}

		#endregion

		#region IHelp Members

		public string HelpKeyword
		{
			get
			{
				return "MotionPerfect";
			}
		}

		#endregion

		#region Private Members

		FindReplaceWindow				_owner;				// Owning control
		#endregion
	}
}
