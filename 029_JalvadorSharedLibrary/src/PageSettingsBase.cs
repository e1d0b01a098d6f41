using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A page of the settings window: it shows under TreePath, loads, saves and resets its values
    /// when the window asks, and tells whether a change needs a restart. Search finds the texts
    /// of the page that contain the searched text.
    /// </summary>
    public class PageSettingsBase : UserControl, ISettingsPage, INotifyPropertyChanged
    {
        public const string SearchSettingsPathSeperator = " > ";

        public string TreePath { get; set; }

        public bool NeedsRestart { get; set; }

        public virtual string HelpKeyword => "MotionPerfect/Options";

        public virtual void SaveValues()
        {
        }

        public virtual void ReloadValues()
        {
        }

        public virtual void ResetValues()
        {
        }

        public virtual void OnSettingsClosed()
        {
        }

        public virtual void OnPageActivate()
        {
        }

        /// <summary>
        /// The texts of the page's text blocks, labels and check boxes that contain the searched
        /// text, equal texts numbered in page order.
        /// </summary>
        public virtual IEnumerable<SearchResult> Search(IFindReplaceTextParams p)
        {
            string searchText = p?.SearchString ?? string.Empty;
            return PageTexts(this)
                .Where(text => IsControlTextContainingSearchText(text, searchText))
                .GroupBy(GetFoundMatchFullName)
                .SelectMany(gr => gr.Select((text, i) => new SearchResult { FoundedMatch = gr.Key, Location = GetType().FullName, FoundMatchIndex = i }))
                .ToList();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Tells the page's bindings that a property of the page changed.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool IsControlTextContainingSearchText(string controlText, string searchText)
        {
            return !string.IsNullOrEmpty(controlText) && !string.IsNullOrEmpty(searchText)
                && controlText.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        protected string GetFoundMatchFullName(string controlText)
        {
            return TreePath + SearchSettingsPathSeperator + controlText;
        }

        private static IEnumerable<string> PageTexts(DependencyObject parent)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                if (child is string s)
                    yield return s;
                else if (child is TextBlock tb && !string.IsNullOrEmpty(tb.Text))
                    yield return tb.Text;
                if (child is DependencyObject d)
                {
                    foreach (var text in PageTexts(d))
                        yield return text;
                }
            }
        }
    }
}
