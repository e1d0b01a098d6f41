/*
 * A dialog for editing the character replacement set stored in the shared settings. The
 * constructor deserialises the stored set, turns each char pair into an editable string Entry, and
 * binds that observable collection as the DataContext. The add and delete handlers edit the
 * collection directly. OK reduces the entries to a char-to-char dictionary, compares it both ways
 * with the stored set, and only when they differ asks for confirmation and writes the serialised
 * result back before closing with a true DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Pelrorix.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for KeyboardAssistOptions.xaml
    /// </summary>
    public partial class KeyboardAssistOptions : Jalvador.Themes.TWindow, IHelp
    {
        public string HelpKeyword => "MotionPerfect";

        public KeyboardAssistOptions()
        {
            // Each stored char becomes a one-character string so the grid can edit it; the
            // collection is set before InitializeComponent, so bindings see it when the XAML
            // loads.
            DataContext = new ObservableCollection<Entry>(
                    MPTextAreaFilter.Deserialize(SharedLib_SettingsProxy.Default.CharReplacementSet)
                        .ToList().Select(f => new Entry(f.Key.ToString(), f.Value.ToString())));
            InitializeComponent();
        }

        /// <summary>
        /// The clicked element's DataContext is the row's Entry; clicks from elements without an
        /// Entry, or when the DataContext is not the collection, do nothing.
        /// </summary>
        private void OnDeleteEntryClick(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement fwe)
            {
                if (fwe.DataContext is Entry entry)
                {
                    if (this.DataContext is ObservableCollection<Entry> list)
                    {
                        list.Remove(entry);
                    }
                }
            }
        }

        /// <summary>
        /// Appends a blank row, selects it, puts the current cell on the key column and starts
        /// editing so the user can type the key at once.
        /// </summary>
        private void OnAddEntryClick(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is ObservableCollection<Entry> list)
            {
                Entry newEntry = new Entry(string.Empty, string.Empty);
                list.Add(newEntry);
                __entries.SelectedItem = newEntry;
                __entries.CurrentCell = new DataGridCellInfo(newEntry, __colKey);
                __entries.ScrollIntoView(newEntry);
                __entries.BeginEdit();
            }
        }

        private void OnOKClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.DataContext is ObservableCollection<Entry> list)
                {
                    // Only the first character of Key and Value is kept, and rows that are empty
                    // or start with whitespace are dropped. Duplicate keys keep the last row:
                    // ("ab","x") then ("a","y") yields 'a'->'y'.
                    Dictionary<char, char> dict = new Dictionary<char, char>();
                    foreach (Entry entry in list)
                    {
                        if (!string.IsNullOrEmpty(entry.Key) && !string.IsNullOrEmpty(entry.Value) && !char.IsWhiteSpace(entry.Key[0]) && !char.IsWhiteSpace(entry.Value[0]))
                        {
                            dict[entry.Key[0]] = entry.Value[0];
                        }
                    }
                    // Compares in both directions: first every stored pair must exist in dict with
                    // the same value, then dict may hold no key missing from the stored set; the
                    // second loop is skipped once a difference is found.
                    bool changed = false;
                    var current = MPTextAreaFilter.Deserialize(SharedLib_SettingsProxy.Default.CharReplacementSet);                    
                    foreach (var kvp in current)
                    {
                        if (!dict.ContainsKey(kvp.Key))
                        {
                            changed = true;
                            break;
                        }
                        else if (dict[kvp.Key] != kvp.Value)
                        {
                            changed = true;
                            break;
                        }
                    }
                    if (!changed)
                    {
                        foreach (var kvp in dict)
                        {
                            if (!current.ContainsKey(kvp.Key))
                            {
                                changed = true;
                                break;
                            }
                            else if (current[kvp.Key] != kvp.Value)
                            {
                                changed = true;
                                break;
                            }
                        }
                    }                    
                    // Unchanged sets are not rewritten and close straight away; answering anything
                    // but Yes to the prompt returns early, leaving both the dialog open and the
                    // setting untouched.
                    if (changed)
                    {
                        if (MPMessageBox.Show(MPMessageBox.Outlook.Question, this, StringTable.StrConfirmChanges, StringTable.StrDoYouWantToReplaceCurrentSettingsWithNew, TaskDialogButton.YesNo, TaskDialogResult.Yes, true) != TaskDialogResult.Yes)
                        {
                            return;
                        }
                        SharedLib_SettingsProxy.Default.CharReplacementSet = MPTextAreaFilter.Serialize(dict);
                    }
                    DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading, comparing or saving is reported and the dialog stays
                // open, since DialogResult is not set.
                MPErrorReport.ReportError(this, SharedLibrary.Properties.Localizable.StrError, ex);
            }
        }

        /// <summary>
        /// Row model for the grid; both setters raise a change notice only when the new string
        /// differs from the stored one.
        /// </summary>
        public class Entry : NotifyPropertyChangedBase
        {
            private string _key;
            private string _value;

            public Entry(string key, string value)
            {
                _key = key;
                _value = value;
            }

            public string Key
            {
                get
                {
                    return _key;
                }
                set
                {
                    if (_key != value)
                    {
                        _key = value;
                        NotifyPropertyChanged("Key");
                    }
                }
            }
            public string Value
            {
                get
                {
                    return _value;
                }
                set
                {
                    if (_value != value)
                    {
                        _value = value;
                        NotifyPropertyChanged("Value");
                    }
                }
            }
        }
    }
}
