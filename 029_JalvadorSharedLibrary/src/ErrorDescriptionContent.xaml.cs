/*
 * A user control that shows an error message, which the string constructor places into its text
 * element.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for ErrorDescriptionContent.xaml
    /// </summary>
    public partial class ErrorDescriptionContent : UserControl
    {
        public ErrorDescriptionContent()
        {
            InitializeComponent();
        }

		public ErrorDescriptionContent(string errorMsg)
			:this()
		{
			InitializeComponent();
			// Shows the given message in the named text element.
			__ErrorString.Text = errorMsg;

		}
    }
}
