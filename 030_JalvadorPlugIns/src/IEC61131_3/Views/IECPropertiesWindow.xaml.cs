using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
	/// <summary>
	/// Interaction logic for IECPropertiesWindow.xaml
	/// </summary>
	public partial class IECPropertiesWindow : TWindow, IHelp
	{
		public string HelpKeyword => "IEC/" + Known.IECHelpKeyword.GeneralIECTopic;

		public IECPropertiesWindow(IECObjectDescriptor descriptor, ValidateDescriptorCallback validator, bool isReadonly)
		{
			EditableProperties = descriptor;
			Validator = validator;
			IsReadOnly = isReadonly;

			DataContext = this;
			InitializeComponent();
		}

		/// <summary>
		/// Gets/sets the editable properties.
		/// </summary>
		public IECObjectDescriptor EditableProperties
		{
			get; set;
		}

		/// <summary>
		/// Gets/sets the validator function.
		/// </summary>
		public ValidateDescriptorCallback Validator
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets a flag indicating if the data is to be handle in read mode only.
		/// </summary>
		public bool IsReadOnly
		{
			get; set;
		}

		private bool Validate(out String message)
		{
			message = String.Empty;

			if (IsReadOnly)
				return true;

			// Without a validator every entry is accepted; an empty or null message from the
			// validator means valid.
			if (Validator != null)
			{
				message = Validator.Invoke(EditableProperties);
				return String.IsNullOrEmpty(message);
			}
			else
			{
				message = String.Empty;
				return true;
			}
		}

		#region Callbacks

		private void __btnOk_Click(object sender, RoutedEventArgs e)
		{
			// If in readonly mode no check is performed.
			if (IsReadOnly)
			{
				// Read-only mode closes with a positive result without running the validator.
				DialogResult = true;
				Close();
				return;
			}

			string message = String.Empty;
			if (Validate(out message))
			{
				DialogResult = true;
				Close();
			}
			else
			{
				// Keeps the dialog open so the entries can be corrected.
				MPMessageBox.Show(MPMessageBox.Outlook.Ok, Window.GetWindow(sender as DependencyObject), Localizable.TitleError, message, true);
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Deferred through the dispatcher so selection and focus are applied after loading
			// finishes and bindings have filled the text.
			Dispatcher.BeginInvoke(new Action(() =>
			{
				if (__Name != null)
				{
					if (!String.IsNullOrEmpty(__Name.Text))
					{
						// Selects all text so typing replaces the name, with the caret placed at
						// the end.
						__Name.Select(0, __Name.Text.Length);
						__Name.CaretIndex = __Name.Text.Length;
					}
					Keyboard.Focus(__Name);
				}
			}));
		}

		#endregion
	}
}
