/*
 * Hosts the Replace In Project panel of the find-and-replace window and keeps the owning
 * FindReplaceWindow, through which it reaches the tool and main window. When the find combo-box
 * gets a new bound value, its text is selected whole so typing replaces it. When the targets panel
 * expands, the main window refits the floating window to the new content.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Editor
{
	/// <summary>
	/// Control for Replace In Project function of Find&Replace
	/// </summary>
	public partial class FindReplace_ReplaceInProject : UserControl, IToolControl, IHelp
	{
		#region Ctor

		public FindReplace_ReplaceInProject(FindReplaceWindow owner)
		{
			_owner = owner;
			InitializeComponent();
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Event handler for 'TargetUpdated' event of the Find combo-box. Selects the text of the combo-box
		/// </summary>
		private void OnFindTargetUpdated(object sender, DataTransferEventArgs args)
		{
			var combo = sender as ComboBox;
			if (combo != null)
			{
				// PART_EditableTextBox is the standard name of the ComboBox template's editable
				// text part; a template without it yields null, and the selection step is skipped.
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
			_owner.Tool.MainWindow.AdjustFloatingWindowSizeToToolContent(_owner);
		}

		#endregion

		#region IToolControl Members

		public ITool Tool
		{
			get
			{
				return _owner?.Tool;
			}
		}
		public IInputElement DefaultFocusedElement
		{
			get
			{
				// Keyboard focus goes to the find combo-box first when the tool is shown.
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
