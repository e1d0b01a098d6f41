using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Jalvador.Themes;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Requests a panel licence from the maker's web licensing service. This build has no such
    /// service: the window says so and no licence is ever given (the request by file remains).
    /// </summary>
    public class LicenceRequestViaWebWindow : TWindow
    {
        public LicenceRequestViaWebWindow(IPAddress device, XElement versionInfo)
        {
            Device = device;
            VersionInfo = versionInfo;
            Title = Properties.Localizable.StrLicenceRequest;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var panel = new StackPanel { Margin = new Thickness(8) };
            panel.Children.Add(new TextBlock { Text = "The web licensing service is not available; request the licence by file.", TextWrapping = TextWrapping.Wrap, MaxWidth = 360 });
            var close = new Button { Content = "OK", IsCancel = true, IsDefault = true, MinWidth = 75, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
            panel.Children.Add(close);
            Content = panel;
        }

        /// <summary>
        /// The panel the licence would be for.
        /// </summary>
        public IPAddress Device { get; private set; }

        public XElement VersionInfo { get; private set; }
    }
}
