using System.Windows;
using System.Windows.Controls;
using Jalvador.Themes;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Asks for the product a panel licence is requested for and how the request file goes to
    /// the licensing office: by e-mail or saved to a file.
    /// </summary>
    public class LicenceRequestWindow : TWindow
    {
        public enum Result
        {
            Cancel,
            SendViaEmail,
            SaveToFile
        }

        private readonly TextBox _product = new TextBox { MinWidth = 240, Margin = new Thickness(0, 4, 0, 8) };

        public LicenceRequestWindow()
        {
            Title = Properties.Localizable.StrLicenceRequest;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var panel = new StackPanel { Margin = new Thickness(8) };
            panel.Children.Add(new TextBlock { Text = Properties.Localizable.StrLicenceRequest });
            panel.Children.Add(_product);
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(MakeButton(SharedLibrary.Properties.Localizable.StrSendTLRFEmailPrepared, Result.SendViaEmail));
            buttons.Children.Add(MakeButton(SharedLibrary.Properties.Localizable.StrSaveToFile, Result.SaveToFile));
            var cancel = new Button { Content = SharedLibrary.Properties.Localizable.StrCancel, IsCancel = true, MinWidth = 75 };
            buttons.Children.Add(cancel);
            panel.Children.Add(buttons);
            Content = panel;
        }

        public Result Action { get; private set; }

        /// <summary>
        /// The product the request names.
        /// </summary>
        public string GetRequestStr()
        {
            return _product.Text.Trim();
        }

        private Button MakeButton(object content, Result result)
        {
            var button = new Button { Content = content, MinWidth = 75, Margin = new Thickness(0, 0, 4, 0) };
            button.Click += (s, e) =>
            {
                Action = result;
                DialogResult = true;
            };
            return button;
        }
    }
}
