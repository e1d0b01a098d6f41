using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.Themes;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// The settings of an IEC task: debug or release code, free run or triggered with its cycle
    /// time, the compiler's checks and the online change. The task's settings are read from the
    /// project when the window opens; OK writes them back (<see cref="TaskSettings.Apply"/>),
    /// Cancel reads them again. A library's settings are fixed, so its window only says so.
    /// The view is built in code.
    /// </summary>
    public class IECProjectSettings : TWindow
    {
        private readonly TaskSettings _settings;

        public IECProjectSettings(IECContainer container)
        {
            Title = Properties.Localizable.TitleIECSettings;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            StackPanel panel = new StackPanel { Margin = new Thickness(10) };
            ContainerTask task = container as ContainerTask;
            _settings = task?.Settings;
            if (_settings != null)
            {
                _settings.Update();
                DataContext = _settings;
                panel.Children.Add(CheckBox(Properties.Localizable.StrConfigurationDebug, nameof(TaskSettings.IsDebugConfiguration)));
                panel.Children.Add(CheckBox(Properties.Localizable.StrRunAsFastAsPossible, nameof(TaskSettings.IsFreeRun)));

                StackPanel cycle = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 2) };
                cycle.Children.Add(new TextBlock { Text = Properties.Localizable.StrCycleTiming_, Margin = new Thickness(0, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center });
                TextBox cycleTime = new TextBox { MinWidth = 80 };
                cycleTime.SetBinding(TextBox.TextProperty, new Binding(nameof(TaskSettings.CycleTiming)) { ConverterCulture = CultureInfo.InvariantCulture });
                cycle.Children.Add(cycleTime);
                panel.Children.Add(cycle);

                panel.Children.Add(CheckBox(Properties.Localizable.StrCheckSFC, nameof(TaskSettings.CheckSFC)));
                panel.Children.Add(CheckBox(Properties.Localizable.StrEnableArrayOfStructs, nameof(TaskSettings.EnableArrayOfStructs)));
                panel.Children.Add(CheckBox(Properties.Localizable.StrCheckArrayBounds, nameof(TaskSettings.CheckArrayBounds)));
                panel.Children.Add(CheckBox(Properties.Localizable.StrCheckBindings, nameof(TaskSettings.CheckBindings)));
                panel.Children.Add(CheckBox(Properties.Localizable.StrWarnNoCoilAssigned, nameof(TaskSettings.WarnNoCoilAssigned)));
                panel.Children.Add(CheckBox(Properties.Localizable.StrEnableOnlineChange, nameof(TaskSettings.IsOnlineChangeEnabled)));
            }
            else
            {
                panel.Children.Add(new TextBlock { Text = Properties.Localizable.StrSettingsAutoConfigured, Margin = new Thickness(0, 2, 0, 2) });
            }

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 10, 0, 0) };
            Button ok = new Button { Content = SharedLibrary.Properties.Localizable.StrOK, IsDefault = true, MinWidth = 75, Margin = new Thickness(0, 0, 6, 0), IsEnabled = _settings != null };
            ok.Click += (s, e) => OnOk();
            Button cancel = new Button { Content = SharedLibrary.Properties.Localizable.StrCancel, IsCancel = true, MinWidth = 75 };
            cancel.Click += (s, e) => OnCancel();
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            panel.Children.Add(buttons);

            Content = panel;
        }

        private static CheckBox CheckBox(string text, string path)
        {
            CheckBox box = new CheckBox { Content = text, Margin = new Thickness(0, 2, 0, 2) };
            box.SetBinding(ToggleButton_IsChecked, new Binding(path));
            return box;
        }

        private static readonly DependencyProperty ToggleButton_IsChecked = System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty;

        private void OnOk()
        {
            _settings?.Apply();
            DialogResult = true;
        }

        private void OnCancel()
        {
            _settings?.Update();
            DialogResult = false;
        }
    }
}
