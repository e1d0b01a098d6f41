// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.CodeCompletion): the list of a completion window: its entries,
// the filter by the typed text and the selection. It has no template, so it shows a plain list box.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    public class CompletionListBox : ListBox
    {
    }

    public class CompletionList : Control
    {
        readonly ObservableCollection<ICompletionData> completionData = new ObservableCollection<ICompletionData>();
        readonly CompletionListBox listBox = new CompletionListBox();
        string currentText;

        public CompletionList()
        {
            IsFiltering = true;
            listBox.ItemsSource = completionData;
            listBox.SelectionChanged += (s, e) => OnSelectionChanged(e);
            listBox.MouseDoubleClick += (s, e) =>
            {
                if (SelectedItem != null)
                    RequestInsertion(e);
            };
        }

        /// <summary>True: SelectItem shows only the entries that match the text; false: it only selects.</summary>
        public bool IsFiltering { get; set; }

        public IList<ICompletionData> CompletionData { get { return completionData; } }
        public CompletionListBox ListBox { get { return listBox; } }

        /// <summary>The scroll viewer of the list's template; there is no template here.</summary>
        public ScrollViewer ScrollViewer { get { return null; } }

        public ICompletionData SelectedItem
        {
            get { return listBox.SelectedItem as ICompletionData; }
            set { listBox.SelectedItem = value; }
        }

        public event SelectionChangedEventHandler SelectionChanged;
        public event EventHandler InsertionRequested;

        protected virtual void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            var handler = SelectionChanged;
            if (handler != null)
                handler(this, e);
        }

        public void RequestInsertion(EventArgs e)
        {
            var handler = InsertionRequested;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>Moves the selection (arrows, page keys, Home/End) or asks for insertion (Tab, Enter).</summary>
        public void HandleKey(KeyEventArgs e)
        {
            if (e == null)
                throw new ArgumentNullException("e");
            int count = listBox.Items.Count;
            if (count == 0)
                return;
            switch (e.Key)
            {
                case Key.Down: e.Handled = true; Select(listBox.SelectedIndex + 1); break;
                case Key.Up: e.Handled = true; Select(listBox.SelectedIndex - 1); break;
                case Key.PageDown: e.Handled = true; Select(listBox.SelectedIndex + 10); break;
                case Key.PageUp: e.Handled = true; Select(listBox.SelectedIndex - 10); break;
                case Key.Home: e.Handled = true; Select(0); break;
                case Key.End: e.Handled = true; Select(count - 1); break;
                case Key.Tab:
                case Key.Enter:
                    e.Handled = true;
                    RequestInsertion(e);
                    break;
            }
        }

        void Select(int index)
        {
            int count = listBox.Items.Count;
            index = Math.Max(0, Math.Min(index, count - 1));
            listBox.SelectedIndex = index;
            listBox.ScrollIntoView(listBox.SelectedItem);
        }

        /// <summary>
        /// Filters (when IsFiltering) the entries to those whose text contains the typed text, best matches
        /// first (exact, then prefix, then contained), and selects the best; without filtering only selects
        /// the first entry that starts with the text.
        /// </summary>
        public void SelectItem(string text)
        {
            text = text ?? string.Empty;
            if (text == currentText && listBox.Items.Count > 0 && listBox.ItemsSource != null)
                return;
            currentText = text;
            if (IsFiltering)
            {
                var matches = completionData
                    .Select(d => new { Data = d, Quality = MatchQuality(d.Text, text) })
                    .Where(m => m.Quality > 0)
                    .ToList();
                listBox.ItemsSource = matches.Select(m => m.Data).ToList();
                var best = matches.OrderByDescending(m => m.Quality).ThenByDescending(m => m.Data.Priority).FirstOrDefault();
                listBox.SelectedItem = best != null ? best.Data : null;
            }
            else
            {
                listBox.ItemsSource = completionData;
                listBox.SelectedItem = completionData.FirstOrDefault(d => MatchQuality(d.Text, text) >= 3)
                    ?? completionData.FirstOrDefault(d => MatchQuality(d.Text, text) > 0);
            }
            if (listBox.SelectedItem != null)
                listBox.ScrollIntoView(listBox.SelectedItem);
        }

        // 4 exact (case), 3 exact ignoring case or prefix, 2 prefix ignoring case, 1 contained, 0 no match
        static int MatchQuality(string itemText, string query)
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
