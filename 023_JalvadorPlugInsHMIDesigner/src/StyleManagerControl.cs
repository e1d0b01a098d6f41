using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.HMIComponents.Editor;
using Jalvador.SharedLibrary;
using Jalvador.TGDLib;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Edits the styles of a control: their names and base styles, added and removed. The styles
    /// are copies (StyleManager); ApplyToTargets gives them back to the controls of the page.
    /// </summary>
    public class StyleManagerControl : UserControl
    {
        private readonly ListBox _list = new ListBox { DisplayMemberPath = nameof(StyleItem.Name) };
        private readonly TextBox _name = new TextBox { Margin = new Thickness(0, 4, 0, 0) };
        private readonly TextBox _baseStyle = new TextBox { Margin = new Thickness(0, 4, 0, 0) };
        private EditorPopup _lockable;
        private StyleSet _styles;

        public StyleManagerControl()
        {
            var add = new Button { Content = Properties.Localizable.StrClickToAddStyle, Margin = new Thickness(0, 0, 4, 0) };
            var remove = new Button { Content = SharedLibrary.Properties.Localizable.StrRemove };
            add.Click += (s, e) => AddStyle();
            remove.Click += (s, e) => RemoveStyle();
            _list.SelectionChanged += (s, e) => ShowSelected();
            _name.TextChanged += (s, e) => { if (SelectedItem != null && SelectedItem.Name != _name.Text) SelectedItem.Name = _name.Text; };
            _baseStyle.TextChanged += (s, e) => { if (SelectedItem != null && (SelectedItem.BaseStyle ?? string.Empty) != _baseStyle.Text) SelectedItem.BaseStyle = _baseStyle.Text; };

            var buttons = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 0) };
            buttons.Children.Add(add);
            buttons.Children.Add(remove);
            var panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            DockPanel.SetDock(_baseStyle, Dock.Bottom);
            DockPanel.SetDock(_name, Dock.Bottom);
            panel.Children.Add(buttons);
            panel.Children.Add(_baseStyle);
            panel.Children.Add(_name);
            panel.Children.Add(_list);
            Content = panel;
        }

        /// <summary>
        /// The styles shown.
        /// </summary>
        public StyleSet Styles
        {
            get { return _styles; }
            set
            {
                _styles = value;
                _list.ItemsSource = value;
                _list.SelectedIndex = value != null && value.Count > 0 ? 0 : -1;
                ShowSelected();
            }
        }

        private StyleItem SelectedItem => _list.SelectedItem as StyleItem;

        /// <summary>
        /// Raised when the user asks to apply the styles without closing.
        /// </summary>
        public event EventHandler RequestSave;

        /// <summary>
        /// The popup the control is in: a change locks it open.
        /// </summary>
        public void SetLockable(EditorPopup lockable)
        {
            _lockable = lockable;
        }

        /// <summary>
        /// Selects the style a search path names (its "style" node).
        /// </summary>
        public void OpenSubEditor(List<SearchPath.Node> subElement)
        {
            var node = subElement?.FirstOrDefault(n => n.NodeName == SearchPath.nStyle);
            var name = node?.SelectedToString();
            var item = _styles?.FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
            if (item != null)
                _list.SelectedItem = item;
        }

        private void ShowSelected()
        {
            _name.Text = SelectedItem?.Name ?? string.Empty;
            _baseStyle.Text = SelectedItem?.BaseStyle ?? string.Empty;
            _name.IsEnabled = _baseStyle.IsEnabled = SelectedItem != null;
        }

        private void AddStyle()
        {
            if (_styles == null)
                return;
            _lockable?.GrabFocus(false);
            var item = _styles.AddNew();
            _list.SelectedItem = item;
            _name.Focus();
        }

        private void RemoveStyle()
        {
            if (_styles != null && SelectedItem != null)
                _styles.Remove(SelectedItem);
        }

        /// <summary>
        /// The styles of the controls of a page, as copies the user edits.
        /// </summary>
        public class StyleManager
        {
            private readonly PageEditor _editor;
            private readonly ObservableCollection<StyleSet> _groups = new ObservableCollection<StyleSet>();

            public StyleManager(PageEditor editor)
            {
                _editor = editor;
            }

            public enum StyleChangeAction
            {
                StyleAdded,
                StyleRemoved,
                StyleModified
            }

            public delegate void StyleChangeHandler(StyleChangeAction action, StyleItem item);

            /// <summary>
            /// Raised when a style was added, removed or changed.
            /// </summary>
            public event StyleChangeHandler DataChanged;

            public IEnumerable<StyleSet> Groups => _groups;

            /// <summary>
            /// The styles of a control, copied on first request.
            /// </summary>
            public StyleSet GetOrCreate(ContentHost target)
            {
                var set = _groups.FirstOrDefault(g => g.Target == target);
                if (set == null)
                {
                    set = new StyleSet(this, target);
                    _groups.Add(set);
                }
                return set;
            }

            internal void RaiseDataChanged(StyleChangeAction action, StyleItem item)
            {
                DataChanged?.Invoke(action, item);
            }

            /// <summary>
            /// Whether a style of that name is known on the page (to serve as a base style).
            /// </summary>
            internal bool HasStyle(string name)
            {
                if (_groups.SelectMany(g => g).Any(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase)))
                    return true;
                var hosts = _editor?.EditorControl?.Hosts;
                return hosts != null && hosts.Any(h => h.GetStyle(name) != null);
            }

            /// <summary>
            /// Gives the styles back to their controls. A control with an unnamed or twice named
            /// style cancels (args tells why) and nothing is applied.
            /// </summary>
            public void ApplyToTargets(CancelEventArgsWithMessage args = null)
            {
                foreach (var set in _groups)
                {
                    string error = set.Check();
                    if (error != null)
                    {
                        if (args != null)
                        {
                            args.Cancel = true;
                            args.Message = error;
                        }
                        return;
                    }
                }
                foreach (var set in _groups)
                    set.Target.Styles = set.Select(i => i.ToStyle()).ToList();
            }

            public class CancelEventArgsWithMessage : CancelEventArgs
            {
                public string Message { get; set; }
            }
        }

        /// <summary>
        /// The styles of one control.
        /// </summary>
        public class StyleSet : ObservableCollection<StyleItem>
        {
            public StyleSet(StyleManager manager, ContentHost target)
            {
                Manager = manager;
                Target = target;
                if (target?.Styles != null)
                {
                    foreach (var style in target.Styles)
                        Add(new StyleItem(this, style.Clone()));
                }
            }

            public StyleManager Manager { get; private set; }

            public ContentHost Target { get; private set; }

            public int StyleCount => Count;

            internal StyleItem AddNew()
            {
                int i = 1;
                while (this.Any(s => s.Name == "Style" + i))
                    i++;
                var item = new StyleItem(this, new TGDData.Style { Name = "Style" + i });
                Add(item);
                return item;
            }

            protected override void InsertItem(int index, StyleItem item)
            {
                base.InsertItem(index, item);
                Manager?.RaiseDataChanged(StyleManager.StyleChangeAction.StyleAdded, item);
            }

            protected override void RemoveItem(int index)
            {
                var item = this[index];
                base.RemoveItem(index);
                Manager?.RaiseDataChanged(StyleManager.StyleChangeAction.StyleRemoved, item);
            }

            /// <summary>
            /// Null when every style has a name of its own, else what is wrong.
            /// </summary>
            internal string Check()
            {
                foreach (var item in this)
                {
                    if (string.IsNullOrWhiteSpace(item.Name))
                        return Properties.Localizable.StrInvalidName;
                    if (this.Count(i => string.Equals(i.Name, item.Name, StringComparison.OrdinalIgnoreCase)) > 1)
                        return Properties.Localizable.StrNameIsAlreadyPresent + ": " + item.Name;
                }
                return null;
            }
        }

        /// <summary>
        /// One style being edited.
        /// </summary>
        public class StyleItem : NotifyPropertyChangedBase
        {
            private readonly StyleSet _owner;
            private readonly TGDData.Style _style;
            private bool _isBaseStyleValid = true;

            public StyleItem(StyleSet owner, TGDData.Style style)
            {
                _owner = owner;
                _style = style;
            }

            public string Name
            {
                get { return _style.Name; }
                set
                {
                    if (_style.Name != value)
                    {
                        _style.Name = value;
                        NotifyPropertyChanged();
                        Changed();
                    }
                }
            }

            public string BaseStyle
            {
                get { return _style.BaseStyle; }
                set
                {
                    if (_style.BaseStyle != value)
                    {
                        _style.BaseStyle = value;
                        NotifyPropertyChanged();
                        ValidateBaseStyle();
                        Changed();
                    }
                }
            }

            /// <summary>
            /// False when the base style is named but no style of the page has that name.
            /// </summary>
            public bool IsBaseStyleValid
            {
                get { return _isBaseStyleValid; }
                private set
                {
                    if (_isBaseStyleValid != value)
                    {
                        _isBaseStyleValid = value;
                        NotifyPropertyChanged();
                    }
                }
            }

            public void ValidateBaseStyle()
            {
                IsBaseStyleValid = string.IsNullOrEmpty(BaseStyle) || (_owner?.Manager != null && _owner.Manager.HasStyle(BaseStyle));
            }

            internal TGDData.Style ToStyle() => _style.Clone();

            private void Changed()
            {
                _owner?.Manager?.RaiseDataChanged(StyleManager.StyleChangeAction.StyleModified, this);
            }

            public override string ToString() => Name;
        }
    }
}
