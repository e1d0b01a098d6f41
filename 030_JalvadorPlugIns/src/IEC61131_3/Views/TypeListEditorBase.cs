using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Jalvador.PlugIns.IEC61131_3.Models;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// The editor of one kind of simple types of a project (enumerations, bit fields): the types
    /// on the left, the values of the selected one on the right; the values are edited as one
    /// line each and applied when the list loses the focus.
    /// </summary>
    public abstract class TypeListEditorBase<T> : UserControl, INotifyPropertyChanged where T : IECObjectType
    {
        private readonly ListBox _types = new ListBox { DisplayMemberPath = "DisplayName", MinWidth = 140 };
        private readonly TextBox _values = new TextBox { AcceptsReturn = true, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        private bool _showGridLines;

        protected TypeListEditorBase(IECContainer project)
        {
            Project = project;
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(_types, Dock.Left);
            panel.Children.Add(_types);
            panel.Children.Add(_values);
            Content = panel;
            _types.SelectionChanged += (s, e) => ShowValues();
            _values.LostFocus += (s, e) => ApplyValues();
            Refresh();
        }

        public IECContainer Project { get; private set; }

        /// <summary>
        /// The types of the kind, as the project holds them now.
        /// </summary>
        public void Refresh()
        {
            T selected = SelectedType;
            _types.ItemsSource = Project?.Types.OfType<T>().ToList() ?? new List<T>();
            if (selected != null)
                SelectedType = selected;
        }

        public T SelectedType
        {
            get { return _types.SelectedItem as T; }
            set
            {
                _types.SelectedItem = value;
                NotifyPropertyChanged();
            }
        }

        public bool ShowGridLines
        {
            get { return _showGridLines; }
            set
            {
                if (_showGridLines != value)
                {
                    _showGridLines = value;
                    _types.BorderThickness = new Thickness(value ? 1 : 0);
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The values of a type, one a line.
        /// </summary>
        protected abstract IEnumerable<string> GetValues(T type);

        /// <summary>
        /// Gives a type the values edited, one a line.
        /// </summary>
        protected abstract void SetValues(T type, IList<string> values);

        private void ShowValues()
        {
            T type = SelectedType;
            _values.Text = type == null ? string.Empty : string.Join("\r\n", GetValues(type));
            _values.IsReadOnly = type == null || type.IsProtected || Project == null || !Project.IsEditable;
            NotifyPropertyChanged("SelectedType");
        }

        private void ApplyValues()
        {
            T type = SelectedType;
            if (type == null || _values.IsReadOnly)
                return;
            List<string> values = _values.Text.Split('\n').Select(v => v.Trim()).Where(v => v.Length > 0).ToList();
            if (!values.SequenceEqual(GetValues(type)))
                SetValues(type, values);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
