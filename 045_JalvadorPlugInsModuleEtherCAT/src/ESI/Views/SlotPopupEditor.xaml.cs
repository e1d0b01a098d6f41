/*
 * Provides a popup for picking a slot template by typing or by choosing from a list. When applied,
 * it appends a new Slot for that template to the device. Typing updates FullPath and SlotName,
 * filters the list to names that contain the text (ignoring case), and selects the first visible
 * row. Up and Down keys move the list selection and copy its name into the text box. Clicking a
 * row copies its name without re-filtering. Two flags, _isInTextChanged and _isChangingSelection,
 * stop the text-changed and selection-changed handlers from triggering each other while code
 * updates the other control. Enter or a double-click applies the choice. Applying checks the
 * template's MaxOccurrences and shows failures as a tooltip under the text box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Jalvador.EtherCATLib.Models;
using static Jalvador.PlugIns.ModuleEtherCAT.NewStack.ENIGuidedEditorControl;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT.ESI.Views
{
    public partial class SlotPopupEditor : EditorPopup
    {
        #region Fields and Properties.

        /// <summary>
        /// This is the name matched against template DisplayName when the popup is applied.
        /// </summary>
        private string _slotName;
        private string _fullPath;
        /// <summary>
        /// This is set while code writes the text box, so OnTextChanged ignores the resulting
        /// event.
        /// </summary>
        private bool _isInTextChanged;
        /// <summary>
        /// This is set while code changes the list selection, so OnSelectedItem and UpdateFilter
        /// ignore the resulting changes.
        /// </summary>
        private bool _isChangingSelection;
        private Device _device;
        /// <summary>
        /// This stays false until the idle callback queued in the constructor has run, so the
        /// initial text does not filter the list.
        /// </summary>
        private bool _enableFilter;
        /// <summary>
        /// This ensures that at most one scroll-into-view callback is queued at a time.
        /// </summary>
        private bool _ensureSelectionVisibleDispatched;

        /// <summary>
        /// Every change to the value marks the popup as modified and re-applies the list filter.
        /// UpdateFilter itself returns early before initialization or during programmatic
        /// selection.
        /// </summary>
        public string SlotName
        {
            get
            {
                return _slotName;
            }
            set
            {
                if (_slotName != value)
                {
                    _slotName = value;
                    NotifyPropertyChanged("SlotName");
                    IsModified = true;
                    UpdateFilter();
                }
            }
        }

        public string FullPath
        {
            get
            {
                return _fullPath;
            }
            set
            {
                if (_fullPath != value)
                {
                    _fullPath = value;
                    NotifyPropertyChanged("FullPath");
                }
            }
        }

        /// <summary>
        /// This holds the full template set. Exact-name lookups use it, not the filtered view.
        /// </summary>
        public IEnumerable<SlotTemplate> Items { get; private set; }
        #endregion Fields and Properties.

        #region Initialization and setup.

        /// <summary>
        /// The address becomes the starting text. If a template matches it ignoring case, that
        /// template's DisplayName replaces it; for example, "axis a" becomes "Axis A".
        /// </summary>
        public SlotPopupEditor(string address, IEnumerable<SlotTemplate> items, Device device)
        {
            SetDefaultLockedState(false);

            Items = items;
            _fullPath = _slotName = address;
            var item = FindListBoxItem(address, items, true) as SlotTemplate;
            if (item != null)
                _fullPath = _slotName = item.DisplayName;

            _device = device;

            DataContext = this;

            // Both guards are held while the markup loads, so change events raised during
            // InitializeComponent do nothing.
            _isInTextChanged = _isChangingSelection = true;
            InitializeComponent();
            _isInTextChanged = _isChangingSelection = false;
            // This is deferred to ApplicationIdle, after the controls are loaded. It puts the text
            // in the box with the caret at the end, selects the matching template, queues
            // scrolling, and only then turns filtering on.
            Dispatcher.BeginInvoke(new Action(
                () =>
                {
                    var len = string.IsNullOrEmpty(FullPath) ? 0 : FullPath.Length;
                    var start = -1;
                    var slen = -1;
                    var ok = _isInTextChanged;
                    _isInTextChanged = true;
                    SetTextInTextBox(FullPath, len, start, slen, true);
                    UpdateSelectedItem();
                    _isInTextChanged = ok;
                    DeferredEnsureSelectionVisible();
                    _enableFilter = true;
                    IsModified = true;
                }), DispatcherPriority.ApplicationIdle, null);
        }

        /// <summary>
        /// This accepts either a template or a container element whose DataContext is a template.
        /// Anything else gives null.
        /// </summary>
        private SlotTemplate SlotItem(object container)
        {
            var sp = container as SlotTemplate;
            if (sp != null)
                return sp;

            var fe = container as FrameworkElement;
            if (fe != null)
                return fe.DataContext as SlotTemplate;

            return null;
        }

        /// <summary>
        /// Moves forward and wraps around. With no selection it returns the first item; at the last
        /// index it returns the first again. For example, with 3 items, index 2 goes to index 0.
        /// </summary>
        private SlotTemplate SelectNext()
        {
            if (__list.Items == null || __list.Items.Count <= 0)
                return null;

            var idx = __list.SelectedIndex;
            if (idx < 0)
            {
                return SlotItem(__list.Items[0]);
            }
            if (idx >= 0 && idx < __list.Items.Count - 1)
                return SlotItem(__list.Items[idx + 1]);
            else if (idx >= __list.Items.Count - 1)
                return SlotItem(__list.Items[0]);
            return SlotItem(__list.Items[__list.Items.Count - 1]);
        }

        /// <summary>
        /// Moves backward without wrapping. With no selection, or at index 0, the remaining
        /// branches return the first item.
        /// </summary>
        private SlotTemplate SelectPrevious()
        {
            if (__list.Items == null || __list.Items.Count <= 0)
                return null;

            var idx = __list.SelectedIndex;
            if (idx < 0)
            {
                return SlotItem(__list.Items[0]);
            }
            if (idx > 0)
                return SlotItem(__list.Items[idx - 1]);
            else if (idx >= __list.Items.Count - 1)
                return SlotItem(__list.Items[__list.Items.Count - 1]);

            return SlotItem(__list.Items[0]);
        }
        #endregion Initialization and setup.

        #region UI overrides.

        /// <summary>
        /// Arrow keys only act when the list already has a selection. The key is marked handled
        /// only when the selection actually moves; otherwise the text box processes it normally.
        /// </summary>
        private void OnTextPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var down = e.Key == Key.Down;
            var up = e.Key == Key.Up;
            if (down || up)
            {
                var item = __list.SelectedItem as SlotTemplate;
                var prevItem = item;
                if (item != null)
                {
                    if (down)
                        item = SelectNext();
                    else if (up)
                        item = SelectPrevious();

                    if (item != null && item != prevItem)
                    {
                        e.Handled = true;
                        var ok = _isInTextChanged;
                        // Both guards are raised, so the selection change, the new text and the
                        // SlotName update (through UpdateFilter) do not react. The filter
                        // therefore stays as it was while the user arrows through the list.
                        _isInTextChanged = true;
                        _isChangingSelection = true;
                        __list.SelectedItem = item;
                        var newValue = item.DisplayName;
                        SetFullPath(newValue, newValue, true);
                        // The caret goes to the end of the new name, and the text box keeps focus.
                        SetTextInTextBox(FullPath, FullPath.Length, -1, 0, true);
                        _isInTextChanged = ok;
                        _isChangingSelection = false;
                    }
                }
            }
        }

        private void BreakIfShiftPressed()
        {
            var v = Keyboard.IsKeyDown(Key.LeftShift);
        }

        /// <summary>
        /// Edits made by the user set both FullPath and SlotName to the trimmed text and then
        /// re-filter the list.
        /// </summary>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_isInTextChanged)
                return;

            try
            {
                _isInTextChanged = true;

                SetFullPath(__text.Text, __text.Text, false);
                UpdateFilter();
            }
            finally
            {
                _isInTextChanged = false;
            }
        }

        /// <summary>
        /// Null or empty input becomes the empty string, and other input is trimmed. Passing true
        /// also re-selects the matching list item.
        /// </summary>
        private void SetFullPath(string newValue, string address, bool selectTreeItem)
        {
            FullPath = !string.IsNullOrEmpty(newValue) ? newValue.Trim() : string.Empty;
            SlotName = !string.IsNullOrEmpty(address) ? address.Trim() : string.Empty;
            if (selectTreeItem)
            {
                UpdateSelectedItem();
            }
        }

        /// <summary>
        /// With searchByAddress, this returns the first template whose DisplayName equals the path,
        /// ignoring case. Otherwise, an equal name still wins, and failing that the template with
        /// the highest WeightedStringMatch score above zero is returned. Null input or an empty
        /// path gives null.
        /// </summary>
        private object FindListBoxItem(string path, IEnumerable<SlotTemplate> currentSource, bool searchByAddress = false)
        {
            if (currentSource == null)
                return null;

            if (string.IsNullOrEmpty(path))
                return null;

            if (searchByAddress)
            {
                return currentSource.FirstOrDefault(i =>
                {
                    return string.Compare(i.DisplayName, path, true) == 0;
                });
            }

            // Search matching item.
            SlotTemplate item = null;
            string refName = null;
            string curName = null;
            if (currentSource != null)
            {
                foreach (SlotTemplate i in currentSource)
                {
                    curName = i.DisplayName;
                    if (string.Compare(curName, path, true) == 0)
                    {
                        item = i;
                        break;
                    }
                    double refMatch = 0;
                    if (item != null)
                        refMatch = WeightedStringMatch.Match(path, refName);
                    double curMatch = WeightedStringMatch.Match(path, curName);
                    if (curMatch > refMatch && curMatch > 0)
                    {
                        item = i;
                        refName = curName;
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// The selection is cleared first, so a name with no exact match leaves nothing selected.
        /// The lookup uses the full Items list, not the filtered view.
        /// </summary>
        private void UpdateSelectedItem()
        {
            __list.SelectedItem = null;
            if (!string.IsNullOrEmpty(SlotName))
            {
                var item = FindListBoxItem(SlotName, Items, true) as SlotTemplate;
                if (item != null)
                {
                    EnsureItemVisible(item);
                    if (__list.SelectedItem != item)
                    {
                        var ok = _isChangingSelection;
                        _isChangingSelection = true;
                        __list.SelectedItem = item;
                        _isChangingSelection = ok;
                    }
                }
            }
        }

        /// <summary>
        /// Repeated calls before the queued callback runs are merged into one. The callback scrolls
        /// to whatever is selected at that time.
        /// </summary>
        private void DeferredEnsureSelectionVisible()
        {
            if (_ensureSelectionVisibleDispatched)
                return;
            _ensureSelectionVisibleDispatched = true;
            Dispatcher.BeginInvoke(new Action(
                () =>
                {
                    _ensureSelectionVisibleDispatched = false;
                    if (__list.SelectedItem != null)
                    {
                        EnsureItemVisible(__list.SelectedItem);
                    }
                }));
        }

        /// <summary>
        /// Searches depth-first and returns the first descendant of type T, or null when there is
        /// none.
        /// </summary>
        private static T GetVisualChild<T>(System.Windows.Media.Visual parent) where T : System.Windows.Media.Visual
        {
            T child = default(T);
            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                System.Windows.Media.Visual v = (System.Windows.Media.Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        /// <summary>
        /// The list is scrolled to the bottom first, so ScrollIntoView then reaches the item from
        /// below.
        /// </summary>
        private void EnsureItemVisible(object node)
        {
            var sv = GetVisualChild<ScrollViewer>(__list);
            if (sv != null)
            {
                sv.ScrollToBottom();
            }

            __list.ScrollIntoView(node);
        }

        /// <summary>
        /// The caret is placed first. An explicit selection range is applied only when
        /// selectionStart is zero or more.
        /// </summary>
        private void SetTextInTextBox(string text, int caretPosition, int selectionStart = -1, int selectionLength = 0, bool focus = false)
        {
            __text.Text = text;
            __text.CaretIndex = caretPosition;
            if (selectionStart >= 0)
                __text.Select(selectionStart, selectionLength);
            if (focus)
                __text.Focus();
        }

        /// <summary>
        /// This handles the user picking a row. The template name is copied into the text box, with
        /// both guards raised, so the list is not re-filtered and the text change is ignored.
        /// </summary>
        private void OnSelectedItem(object sender, SelectionChangedEventArgs e)
        {
            if (_isChangingSelection || _isInTextChanged)
                return;
            _isChangingSelection = true;
            BreakIfShiftPressed();
            if (__list.SelectedItem is SlotTemplate)
            {
                var sp = __list.SelectedItem as SlotTemplate;
                SetFullPath(sp.DisplayName, sp.DisplayName, false);
                var ok = _isInTextChanged;
                _isInTextChanged = true;
                SetTextInTextBox(FullPath, FullPath.Length);
                _isInTextChanged = ok;
            }
            _isChangingSelection = false;
        }

        /// <summary>
        /// A double-click on a template row applies that template at once, without waiting for
        /// Enter.
        /// </summary>
        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            if (__list.SelectedItem is SlotTemplate)
            {
                var sp = __list.SelectedItem as SlotTemplate;
                SetFullPath(sp.DisplayName, sp.DisplayName, false);
                ApplyAndClose();
            }
        }

        /// <summary>
        /// Resetting the filter to null before assigning it forces re-evaluation. After the
        /// refresh, the first visible row is selected and scrolled into view later.
        /// </summary>
        private void UpdateFilter()
        {
            if (!_enableFilter || _isChangingSelection)
                return;
            var view = CollectionViewSource.GetDefaultView(__list.ItemsSource);
            if (view != null)
            {
                view.Filter = null;
                view.Filter = FilterAddressProc;
                view.Refresh();
                __list.SelectedIndex = 0;
                DeferredEnsureSelectionVisible();
            }
        }

        /// <summary>
        /// The filter reads the text box directly, so it uses the untrimmed text. Matching is a
        /// substring test that ignores case; for example, "ax" keeps "Axis 2".
        /// </summary>
        private bool FilterAddressProc(object item)
        {
            var filter = __text.Text;
            if (string.IsNullOrWhiteSpace(filter))
                return true;
            var sp = item as SlotTemplate;
            if (sp == null)
                return false;
            var txt = filter.ToUpperInvariant();
            return sp.DisplayName.ToUpperInvariant().Contains(txt);
        }

        /// <summary>
        /// The template is looked up by exact, case-sensitive equality with SlotName. If the device
        /// already holds MaxOccurrences slots of that template, the popup refuses; for example,
        /// with a maximum of 2 and two slots present, 2 &gt;= 2 blocks the add. Otherwise the new
        /// slot is appended to the end of Slots and the popup closes. On any error, the popup stays
        /// open and shows the message under the text box.
        /// </summary>
        public override void ApplyAndClose()
        {
            try
            {
                var template = _device.SlotTemplates.FirstOrDefault(t => t.DisplayName == SlotName);
                if (template != null)
                {
                    if (_device.Slots.Where(s => s.Template.DisplayName == template.DisplayName).Count() >= template.MaxOccurrences)
                    {
                        throw new ApplicationException(string.Format(Localizable.StrSlotTemplateWithName_0_CanOccurAtMost_1_Times, template.DisplayName, template.MaxOccurrences));
                    }

                    { // Add slot.
                        Slot slot = new Slot(template, _device);
                        _device.Slots.Add(slot);
                    }
                }
                else
                {
                    throw new ApplicationException(string.Format(Localizable.StrSlotTemplateWithName_0_DoesNotExist, SlotName));
                }
                ForceClose(false);
            }
            catch (Exception ex)
            {
                ShowErrorTooltipFor(__text, ex.Message, PlacementMode.Bottom);
            }
        }

        /// <summary>
        /// The key is marked handled, so Enter does not also reach other handlers after the popup
        /// applies.
        /// </summary>
        protected override void OnEnterPressed(KeyEventArgs e)
        {
            ApplyAndClose();
            e.Handled = true;
        }
        #endregion UI overrides.

        /// <summary>
        /// Keyboard focus goes to the text box, so typing filters the list immediately.
        /// </summary>
        public override IInputElement FocusTarget
        {
            get { return __text; }
        }
    }
}
