/*
 * A popup that edits an anchor enum property through the anchor editor control. It tracks whether
 * the edit differs from the value it started with, and Enter or ApplyAndClose writes the flags
 * back to the descriptor as a value of its enum type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Jalvador.SharedLibrary;
using ThemeExt = Jalvador.SharedLibrary.UIExtensions;

namespace Jalvador.PlugIns.HMIDesigner
{
	/// <summary>
	/// Interaction logic for AnchorEditorPopup.xaml
	/// </summary>
	public partial class AnchorEditorPopup : EditorPopup
	{
		int _originalValue;

		public override string HelpKeyword
		{
			get
			{
				return "HMI/HMI_Content_Layout";
			}
		}

		public override IInputElement FocusTarget 
		{
			get
			{
				return __Editor;
			}
		}

		internal AnchorEditorPopup(IHmiPropertyItemDescriptor data)
		{
			SetDefaultLockedState(false, true);
			InitializeComponent();
			__Editor.InitEnumFlags(data.Type);
			// A null or unset value counts as no anchors (0), and the same number becomes the
			// baseline for IsModified.
			__Editor.Value = _originalValue = (data.Value != null && data.Value != DependencyProperty.UnsetValue) ? (int)data.Value : 0;
			__Editor.ValueModified += OnEditorModified;
			IsModified = false;
		}

		void OnEditorModified(object sender, EventArgs e)
		{
			// Turning an anchor off and then back on returns IsModified to false.
			IsModified = (__Editor.Value != _originalValue);
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			DataContext = null;
		}

		protected override void OnEnterPressed(KeyEventArgs e)
		{
			_isClosedByKey = true;
			ApplyAndClose();
			e.Handled = true;
		}

		public override void ApplyAndClose()
		{
			var data = this.GetDataContext<IHmiPropertyItemDescriptor>();
			// Enum.ToObject turns the integer back into the descriptor's enum type; for example, 5
			// becomes Left|Top if those bits are 1 and 4.
			data.Value = Enum.ToObject(data.Type, __Editor.Value);
			ForceClose(false);
		}
	}
}
