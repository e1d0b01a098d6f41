using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Picks a panel's locales (TGI): the culture of its user interface, and the keyboard layouts
    /// its keypads offer beside that culture's.
    /// </summary>
    public class TGILocalePicker : UserControl
    {
        private readonly ComboBox _uiCulture = new ComboBox { IsEditable = false, Margin = new Thickness(0, 0, 0, 4) };
        private readonly ListBox _kbdLayouts = new ListBox { SelectionMode = SelectionMode.Multiple, MaxHeight = 120 };

        public TGILocalePicker()
        {
            var cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures).OrderBy(c => c.Name).ToList();
            _uiCulture.ItemsSource = cultures;
            _uiCulture.DisplayMemberPath = nameof(CultureInfo.DisplayName);
            _kbdLayouts.ItemsSource = cultures;
            _kbdLayouts.DisplayMemberPath = nameof(CultureInfo.DisplayName);
            var panel = new StackPanel();
            panel.Children.Add(_uiCulture);
            panel.Children.Add(_kbdLayouts);
            Content = panel;
        }

        /// <summary>
        /// The culture name of the panel's user interface ("de-DE"); null for none.
        /// </summary>
        public string UICultureInfo
        {
            get { return (_uiCulture.SelectedItem as CultureInfo)?.Name; }
            set { _uiCulture.SelectedItem = FindCulture(value); }
        }

        public string[] GetSupplementaryKbdLayouts()
        {
            return _kbdLayouts.SelectedItems.OfType<CultureInfo>().Select(c => c.Name).ToArray();
        }

        public void SetSupplementaryKbdLayouts(string[] layouts)
        {
            _kbdLayouts.SelectedItems.Clear();
            foreach (var name in layouts ?? new string[0])
            {
                var culture = FindCulture(name);
                if (culture != null)
                    _kbdLayouts.SelectedItems.Add(culture);
            }
        }

        private CultureInfo FindCulture(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            return _uiCulture.ItemsSource.OfType<CultureInfo>().FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
