/*
 * Adds editing rules to a text box whose Text property may be bound to a data source. While the
 * user types in the focused box, the Text binding's SuppressSourceToTarget is set so that source
 * updates do not overwrite the edit. Enter writes the text to the source and Escape restores the
 * text held when focus arrived; either of these, or losing focus, lifts the suppression.
 */
using System;
using System.Windows.Forms;
using Jalvador.HMI.Controls;

namespace Jalvador.HMI.Support
{
	internal class TextBoxBehaviour
	{
		private TextBoxBase m_Control;
		private String m_BackupText;
		private ControlMetadata m_ControlData;

		public TextBoxBehaviour(TextBoxBase ctrl, ControlMetadata data)
		{
			m_Control = ctrl;
			m_ControlData = data;
            m_Control.LostFocus += OnTextBox_LostFocus;
            m_Control.GotFocus += OnTextBox_GotFocus;
            m_Control.KeyDown += OnTextBox_KeyDown;
            m_Control.KeyPress += OnTextBox_KeyPress;
		}

		private void OnTextBox_GotFocus(object sender, EventArgs e)
		{
			if (sender is TextBoxBase)
				m_BackupText = ((TextBoxBase)sender).Text;
		}

		private void OnTextBox_LostFocus(object sender, EventArgs e)
		{
			// Losing focus only lifts the suppression; it does not push the text to the source, so
			// an uncommitted edit can be replaced by the next source update.
			PropBinding binding = m_ControlData.GetBinding("Text");
			if (binding != null)
				binding.SuppressSourceToTarget = false;
		}

		private void OnTextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\n' || e.KeyChar == '\r')
			{
				PropBinding b = m_ControlData.GetBinding("Text");
                if (b != null)
                {
                    b.ControlToSource();
                    b.SuppressSourceToTarget = false;
                }
				// Marking Enter as handled keeps the newline out of the text box.
				e.Handled = true;
				return;
			}
			switch (e.KeyChar)
			{
                // STX clears the text without touching the binding's suppression.
                case '\x2': // STX - CLEAR
					((Control) sender).Text = String.Empty;
					break;
				case (Char) 27: // ESC
					TextBoxBase tb = sender as TextBoxBase;
					if (tb != null)
					{
						((TextBoxBase)sender).Text = m_BackupText;
						if(m_ControlData.Control.Focused)
							tb.SelectAll();
						PropBinding b = m_ControlData.GetBinding("Text");
						if (b != null)
							b.SuppressSourceToTarget = false;
					}
					break;
				// DC1 to DC4 fall through without suppressing the binding.
				case '\x11': // DC1
					break;
				case '\x12': // DC2
					break;
				case '\x13': // DC3
					break;
				case '\x14': // DC4
					break;
				default:
					if (m_Control.Focused)
					{
						PropBinding binding = m_ControlData.GetBinding("Text");
						if (binding != null)
							binding.SuppressSourceToTarget = true;
					}
					break;
			}
		}

		private void OnTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			// Delete does not raise KeyPress in Windows Forms, so the suppression for it is set
			// here.
			if (e.KeyCode == Keys.Delete)
			{
				Control c = sender as Control;
				if (c != null && c.Focused)
				{
					PropBinding binding = m_ControlData.GetBinding("Text");
					if (binding != null)
						binding.SuppressSourceToTarget = true;
				}
			}
		}
	}
}
