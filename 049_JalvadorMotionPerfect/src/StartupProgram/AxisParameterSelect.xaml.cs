using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Jalvador.Themes;

namespace Jalvador.MotionPerfect.StartupProgram
{
    /// <summary>
    /// Lets the user choose the axis parameters of the startup program: the chosen ones on the
    /// left, the others that can be added on the right.
    /// </summary>
    public partial class AxisParameterSelect : TWindow
    {
        private readonly ObservableCollection<string> _selected;
        private readonly ObservableCollection<string> _available;

        public AxisParameterSelect(IEnumerable<string> selectedParams, IEnumerable<string> paramsToAdd)
        {
            _selected = new ObservableCollection<string>(selectedParams ?? Enumerable.Empty<string>());
            _available = new ObservableCollection<string>(paramsToAdd ?? Enumerable.Empty<string>());
            InitializeComponent();
            __selected.ItemsSource = _selected;
            __available.ItemsSource = _available;
        }

        /// <summary>
        /// The chosen parameters, in the order shown.
        /// </summary>
        public IEnumerable<string> SelectedParams
        {
            get { return _selected; }
        }

        private static void Move(IEnumerable<object> items, ObservableCollection<string> from, ObservableCollection<string> to)
        {
            foreach (string item in items.Cast<string>().ToList())
            {
                from.Remove(item);
                to.Add(item);
            }
        }

        private void OnAdd(object sender, RoutedEventArgs e)
        {
            Move(__available.SelectedItems.Cast<object>(), _available, _selected);
        }

        private void OnRemove(object sender, RoutedEventArgs e)
        {
            Move(__selected.SelectedItems.Cast<object>(), _selected, _available);
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
