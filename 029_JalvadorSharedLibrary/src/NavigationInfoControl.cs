using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// An expander laid over a view that tells what the mouse buttons do in the view's current mode: the hints of
    /// its HintProvider (a view mode), kept up to date as the mode changes them.
    /// </summary>
    public class NavigationInfoControl : Expander
    {
        public static readonly DependencyProperty HintProviderProperty = DependencyProperty.Register(
            nameof(HintProvider), typeof(IMouseFunctionHintProvider), typeof(NavigationInfoControl),
            new PropertyMetadata(null, (d, e) => ((NavigationInfoControl)d).OnHintProviderChanged(e)));

        private readonly TextBlock _hints = new TextBlock { Margin = new Thickness(4) };

        public NavigationInfoControl()
        {
            Header = Properties.Localizable.StrMouseAndKeyComb;
            Content = _hints;
        }

        public IMouseFunctionHintProvider HintProvider
        {
            get { return (IMouseFunctionHintProvider)GetValue(HintProviderProperty); }
            set { SetValue(HintProviderProperty, value); }
        }

        private void OnHintProviderChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is INotifyPropertyChanged oldProvider)
                oldProvider.PropertyChanged -= OnHintsChanged;
            if (e.NewValue is INotifyPropertyChanged newProvider)
                newProvider.PropertyChanged += OnHintsChanged;
            ShowHints();
        }

        private void OnHintsChanged(object sender, PropertyChangedEventArgs e)
        {
            ShowHints();
        }

        /// <summary>
        /// One line per button that does something: "LMB: ...", "RMB: ...", "MMB: ...".
        /// </summary>
        private void ShowHints()
        {
            var provider = HintProvider;
            _hints.Text = provider == null ? string.Empty : string.Join("\n",
                new[] { "LMB: " + provider.LMBHint, "RMB: " + provider.RMBHint, "MMB: " + provider.MMBHint }
                    .Where(line => !line.EndsWith(": ")));
        }
    }
}
