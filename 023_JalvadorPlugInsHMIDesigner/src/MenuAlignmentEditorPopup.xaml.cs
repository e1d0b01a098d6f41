using System;
using System.Windows;
using System.Windows.Input;
using Jalvador.HMIComponents;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.HMIDesigner
{
	/// <summary>
	/// Interaction logic for MenuAlignmentEditorPopup.xaml
	/// </summary>
	public partial class MenuAlignmentEditorPopup : EditorPopup
	{
		public override string HelpKeyword { get { return "HMI"; } }

		public override IInputElement FocusTarget { get { return __Editor; } }

		/// <summary>
		/// Constructor for the editor
		/// </summary>
		/// <param name="data">Panel whose dock and alignment are shown and edited</param>
		internal MenuAlignmentEditorPopup(EventActionDisplayPanel data)
		{
			SetDefaultLockedState(false, true);
			InitializeComponent();
			// Setting these raises Modified, which is why the handler is attached only afterwards
			// and IsModified is reset last.
			__Editor.Anchor1 = data.Dock;
			__Editor.Anchor2 = data.Alignment;
			__Editor.Modified += OnEditorModified;

			IsModified = false;
		}

		private void OnEditorModified(object sender, EventArgs e)
		{
			IsModified = true;
		}


		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			// Clears the data context after close so the popup no longer holds the panel.
			DataContext = null;
		}
		/// <summary>
		/// Handler the enter key being pressed on the property editor
		/// </summary>
		/// <param name="e">Details on the key being pressed</param>
		protected override void OnEnterPressed(KeyEventArgs e)
		{
			_isClosedByKey = true;
			this.ApplyAndClose();
			e.Handled = true;
		}
		
		public override void ApplyAndClose()
		{
			// Reads the panel from the data context, not from the constructor argument; both must
			// refer to the same panel for the edit to land there.
			EventActionDisplayPanel curPanel = this.GetDataContext<EventActionDisplayPanel>();

			curPanel.Dock = __Editor.Anchor1;
			curPanel.Alignment = __Editor.Anchor2;

			ForceClose(false);
		}
	}
}
