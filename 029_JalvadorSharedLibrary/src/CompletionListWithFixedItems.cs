using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.CodeCompletion;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The list of a <see cref="CompletionWindowWithFixedItems"/>: the entries, the filter by the typed
    /// text and the selection. Fixed entries (<see cref="IFixedCompletionData"/>, such as "new variable")
    /// stay in the list whatever is typed; one of them is selected only when its match reaches its
    /// <see cref="IFixedCompletionData.MinMatchQuality"/>, else the previous selection stays.
    /// </summary>
    public class CompletionListWithFixedItems : ContentControl
    {
        private readonly ObservableCollection<ICompletionData> _completionData = new ObservableCollection<ICompletionData>();
        private readonly CompletionListBox _listBox = new CompletionListBox();
        private string _currentText;

        public CompletionListWithFixedItems()
        {
            IsFiltering = true;
            _listBox.ItemsSource = _completionData;
            _listBox.SelectionChanged += (s, e) => SelectionChanged?.Invoke(this, e);
            _listBox.MouseDoubleClick += (s, e) =>
            {
                if (SelectedItem != null)
                    RequestInsertion(e);
            };
            Content = _listBox;
        }

        /// <summary>
        /// True: <see cref="SelectItem"/> shows only the entries that match the text (and the fixed
        /// ones); false: it only selects.
        /// </summary>
        public bool IsFiltering { get; set; }

        public IList<ICompletionData> CompletionData => _completionData;

        public CompletionListBox ListBox => _listBox;

        /// <summary>
        /// The scroll viewer inside the list box's template; null until the list box is shown.
        /// </summary>
        public ScrollViewer ScrollViewer => _listBox.FindVisualChildByType<ScrollViewer>(true);

        public ICompletionData SelectedItem
        {
            get { return _listBox.SelectedItem as ICompletionData; }
            set { _listBox.SelectedItem = value; }
        }

        public event SelectionChangedEventHandler SelectionChanged;

        public event EventHandler InsertionRequested;

        public void RequestInsertion(EventArgs e)
        {
            InsertionRequested?.Invoke(this, e);
        }

        /// <summary>
        /// Moves the selection (arrows, page keys, Home/End) or asks for insertion (Tab, Enter).
        /// </summary>
        public void HandleKey(KeyEventArgs e)
        {
            int count = _listBox.Items.Count;
            if (count == 0)
                return;
            switch (e.Key)
            {
                case Key.Down: e.Handled = true; SelectIndex(_listBox.SelectedIndex + 1); break;
                case Key.Up: e.Handled = true; SelectIndex(_listBox.SelectedIndex - 1); break;
                case Key.PageDown: e.Handled = true; SelectIndex(_listBox.SelectedIndex + 10); break;
                case Key.PageUp: e.Handled = true; SelectIndex(_listBox.SelectedIndex - 10); break;
                case Key.Home: e.Handled = true; SelectIndex(0); break;
                case Key.End: e.Handled = true; SelectIndex(count - 1); break;
                case Key.Tab:
                case Key.Enter:
                    e.Handled = true;
                    RequestInsertion(e);
                    break;
            }
        }

        private void SelectIndex(int index)
        {
            _listBox.SelectedIndex = Math.Max(0, Math.Min(index, _listBox.Items.Count - 1));
            _listBox.ScrollIntoView(_listBox.SelectedItem);
        }

        /// <summary>
        /// Filters (when <see cref="IsFiltering"/>) the entries to those whose text contains the typed
        /// text, the fixed ones always kept, and selects the best match; without filtering it only
        /// selects.
        /// </summary>
        public void SelectItem(string text)
        {
            text = text ?? string.Empty;
            if (text == _currentText && _listBox.Items.Count > 0)
                return;
            _currentText = text;

            var previous = SelectedItem;
            var matches = _completionData.Select(d => new { Data = d, Quality = MatchQuality(d.Text, text) }).ToList();
            if (IsFiltering)
            {
                matches = matches.Where(m => m.Quality > 0 || IsFixedItem(m.Data)).ToList();
                _listBox.ItemsSource = matches.Select(m => m.Data).ToList();
            }
            else
            {
                _listBox.ItemsSource = _completionData;
            }

            var best = matches.Where(m => m.Quality > 0).OrderByDescending(m => m.Quality).ThenByDescending(m => m.Data.Priority).FirstOrDefault();
            ICompletionData selected = best?.Data;
            // A fixed entry below its minimum match keeps the previous selection (if still shown).
            if (best != null && IsFixedItem(best.Data) && best.Quality < (((IFixedCompletionData)best.Data).MinMatchQuality ?? int.MaxValue))
                selected = matches.Any(m => m.Data == previous) ? previous : matches.Select(m => m.Data).FirstOrDefault(d => !IsFixedItem(d));
            if (selected == null && IsFiltering)
                selected = matches.Select(m => m.Data).FirstOrDefault();
            _listBox.SelectedItem = selected;
            if (selected != null)
                _listBox.ScrollIntoView(selected);
        }

        private static bool IsFixedItem(ICompletionData data)
        {
            return data is IFixedCompletionData fixedData && fixedData.IsFixed;
        }

        // 4 exact (case), 3 exact ignoring case or prefix, 2 prefix ignoring case, 1 contained, 0 no match
        private static int MatchQuality(string itemText, string query)
        {
            if (itemText == null)
                return 0;
            if (query.Length == 0)
                return 1;
            if (itemText == query)
                return 4;
            if (string.Equals(itemText, query, StringComparison.OrdinalIgnoreCase) || itemText.StartsWith(query, StringComparison.Ordinal))
                return 3;
            if (itemText.StartsWith(query, StringComparison.OrdinalIgnoreCase))
                return 2;
            if (itemText.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0)
                return 1;
            return 0;
        }
    }
}
