/*
 * Presents a Windows Forms list box whose contents are driven by string properties instead of
 * direct item calls, so bound or scripted values can rebuild, extend or edit the list. ItemsString
 * replaces every item from a newline-separated string. ItemAdd appends newline-separated items not
 * yet present. Execute passes text commands (clear, add, insert, del, select) to the nested
 * ExecuteInterface, which edits the item collection directly. Two force flags shared by these
 * setters make a repeated assignment of the same string take effect again after the list was
 * changed some other way.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using Jalvador.HMI.Support;

namespace Jalvador.HMI.Controls
{
    public class TVBListBox : ListBox, IStylable, IGridCell, IListControlForceSetters
    {
        /// <summary>
        /// Separates items in ItemsString and ItemAdd, and unquoted arguments of the add and insert
        /// commands.
        /// </summary>
        private const char CharSeparator = '\n';

        /// <summary>
        /// Called by ExecuteInterface after a command has changed the items, so that the next
        /// ItemsString and ItemAdd assignments are applied even if they equal the stored strings.
        /// </summary>
        void IListControlForceSetters.ForceNextSetItemsStringAndItemAdd()
        {
            _forceNextSetItemsString = true;
            _forceNextSetItemAdd = true;
        }
        /// <summary>
        /// When set, the matching setter skips its equality test once. Each setter clears its own
        /// flag and sets the other's, because each one changes Items behind the other's stored
        /// string.
        /// </summary>
        private bool _forceNextSetItemsString;
        private bool _forceNextSetItemAdd;

        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DescriptionAttribute("Items represented as a multiline string.")]
        public string ItemsString
        {
            get { return _items; }
            set 
            {
                // A repeated value is normally ignored, but the force flag lets it through.
                // Example: ItemsString set to lines a and b, then ItemAdd set to c, gives a, b, c;
                // assigning the same a and b text again is then rebuilt to a, b instead of being
                // skipped.
                if (_forceNextSetItemsString || value != _items)
                {
                    _items = value;
                    // Selection is restored by item text, not by position, because the rebuilt
                    // list can hold the old item at another index or not at all.
                    bool rememberSelectedItem = SelectedIndex >= 0;
                    try
                    {
                        string rememberSelected = rememberSelectedItem ? this.Text : null;
                        BeginUpdate();
                        Items.Clear();
                        if (_items != null)
                        {
                            // Each line becomes an item without a duplicate check, so repeated
                            // lines stay. Empty lines are skipped and a trailing carriage return
                            // is stripped, so CR LF text gives the same items as LF text.
                            string[] items = _items.Split(_charSeparator);
                            foreach (string item in items)
                            {
                                TVBListBox.ExecuteInterface.InsertOrAddItemIfNotInTheList(Items, item, -1, false, false);
                            }
                            if (rememberSelectedItem)
                            {
                                // IndexOf returns -1 when the old text is gone, and the
                                // SelectedIndex override turns that into no selection.
                                SelectedIndex = Items.IndexOf(rememberSelected);
                            }
                        }
                    }
                    finally
                    {
                        EndUpdate();
                        // The event is raised here only when a selection existed before the
                        // rebuild and none exists after it.
                        if (rememberSelectedItem && SelectedIndex < 0) OnSelectedIndexChanged(EventArgs.Empty);
                    }
                    // The rebuild uses up the ItemsString force. Because the list now matches
                    // ItemsString alone, a later ItemAdd of its previous value must run again.
                    _forceNextSetItemsString = false;
                    _forceNextSetItemAdd = true;

                    if (ItemsStringChanged != null)
                    {
                        ItemsStringChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
        public event EventHandler ItemsStringChanged;
        private string _items = string.Empty;

        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DescriptionAttribute("Adds an item if it does not exist.")]
        public string ItemAdd
        {
            get { return _item_add; }
            set 
            {
                // Unlike ItemsString, items are added with a duplicate check, so assigning a line
                // that already exists adds nothing. A null value is stored without adding
                // anything.
                if (_forceNextSetItemAdd || value != _item_add)
                {
                    if (value != null)
                    {
                        foreach (string s in value.Split(_charSeparator))
                        {
                            TVBListBox.ExecuteInterface.InsertOrAddItemIfNotInTheList(Items, s, -1, true, false);
                        }
                    }
                    _item_add = value;
                    // The list now differs from ItemsString, so the next ItemsString assignment
                    // must rebuild even if its text is unchanged.
                    _forceNextSetItemsString = true;
                    _forceNextSetItemAdd = false;
                }
            }
        }
        private string _item_add = "";

        [EditorBrowsable(EditorBrowsableState.Always)]
        [DescriptionAttribute("Allow execution of commands on the control by setting.")]
        [Browsable(true)]
        public string Execute
        {
            // The getter returns null and the setter has no equality test, so every assignment
            // runs as a one-shot command, repeated commands included.
            get { return null; }
            set 
            {
                // The index is taken before the command so that a change made by clear, del,
                // insert or select can be detected and reported once, after EndUpdate.
                int selectedIndex = this.SelectedIndex;
                this.BeginUpdate();
                try
                {
                    ExecuteInterface.HandleExecute(this, Items, value);
                }
                finally
                {
                    this.EndUpdate();
                    if (selectedIndex != this.SelectedIndex)
                    {
                        this.OnSelectedIndexChanged(EventArgs.Empty);
                    }
                }
            }
        }

        public static class ExecuteInterface
        {
            /// <summary>
            /// Adds item at index, or appends it when index is negative or past the end. Null or
            /// empty items, and items left empty after cleanup, are skipped. With removeEscaped the
            /// item is trimmed, one pair of enclosing double quotes is dropped and ExprParser
            /// removes escapes; otherwise only a trailing carriage return is removed. With
            /// checkDuplicate an exact match with an existing item stops the add.
            /// </summary>
            public static void InsertOrAddItemIfNotInTheList(IList items, string item, int index, bool checkDuplicate, bool removeEscaped)
            {
                if (string.IsNullOrEmpty(item)) return;
                if (removeEscaped)
                {
                    int start, len;

                    start = 0;
                    len = item.Length;
                    // TrimSpaces narrows start and len to the text without surrounding spaces. The
                    // quote test then checks the first and last characters of that range.
                    Utilities.TrimSpaces(item, ref start, ref len);
                    if (item[start] == '"' && item[start + len - 1] == '"')
                    {
                        start++;
                        len -= 2;
                    }

                    item = ExprParser.RemoveEscaped(item, start, len);
                }
                else
                {
                    if (item[item.Length - 1] == '\r') item = item.Substring(0, item.Length - 1);
                }
                if (string.IsNullOrEmpty(item)) return;
                bool itemExists = false;
                if (checkDuplicate)
                {
                    // A linear scan using string equality, which is ordinal and case-sensitive, so
                    // a and A count as different items.
                    foreach (string s in items)
                    {
                        if (s == item)
                        {
                            itemExists = true;
                            break;
                        }
                    }
                }
                if (!itemExists)
                {
                    if (index < 0 || index >= items.Count) items.Add(item);
                    else items.Insert(index, item);
                }
            }

            private static IEnumerable<string> GetItemsFromList(string str, int start, char sep)
            {
                // Leading spaces are skipped, then ExprParser.NextParam reads one item up to sep
                // and returns the next position; the loop ends when it returns zero or less. Items
                // are produced lazily, so parsing happens while the caller adds them.
                int next = start + Utilities.CountSpaces(str, start, -1);
                while ((next = ExprParser.NextParam<string>(str, next, -1, sep, false, out string itemStr)) > 0)
                {
                    yield return itemStr;
                }
            }

            static void ForceNextSetItemsStringAndItemAdd(ListControl ctrl)
            {
                // Controls that do not implement IListControlForceSetters still have their items
                // edited but get no force flags.
                if (ctrl is IListControlForceSetters ies) ies.ForceNextSetItemsStringAndItemAdd();
            }

            /// <summary>
            /// Runs a text command against items. The command word is matched without regard to
            /// case and, except for clear, must be followed by a space. Unrecognised commands and
            /// null or empty text do nothing. Errors in del arguments are raised as
            /// TGDRuntimeException naming the control.
            /// </summary>
            public static void HandleExecute(ListControl ctrl, IList items, string cmd)
            {
                if (!string.IsNullOrEmpty(cmd))
                {
                    if (cmd.Equals("clear", StringComparison.OrdinalIgnoreCase))
                    {
                        items.Clear();
                        ForceNextSetItemsStringAndItemAdd(ctrl);
                        return;
                    }
                    if (cmd.StartsWith("add ", StringComparison.OrdinalIgnoreCase))
                    {
                        // Arguments start after the keyword's space plus any extra spaces. If they
                        // begin with a double quote they are read as a comma-separated list of
                        // quoted strings; otherwise the separator is the newline character. added
                        // is set for every parsed item, including ones skipped as duplicates.
                        int argstart = 4 + Utilities.CountSpaces(cmd, 4, -1);
                        bool quoted = cmd[argstart] == '"';
                        bool added = false;
                        foreach (string item in GetItemsFromList(cmd, argstart, quoted ? ',' : CharSeparator))
                        {
                            TVBListBox.ExecuteInterface.InsertOrAddItemIfNotInTheList(items, item, -1, true, true);
                            added = true;
                        }
                        if (added)
                        {
                            ForceNextSetItemsStringAndItemAdd(ctrl);
                            return;
                        }

                    }
                    else if (cmd.StartsWith("insert ", StringComparison.OrdinalIgnoreCase))
                    {
                        // NextParam reads the integer index after the keyword and returns the
                        // position after it. When that position is not positive, the command does
                        // nothing.
                        int argstart = ExprParser.NextParam(cmd, 7, out int index);
                        if (argstart > 0)
                        {
                            // The index is clamped to the range 0 through Count, where Count means
                            // append.
                            if (index < 0) index = 0;
                            if (index >= items.Count) index = items.Count;
                            argstart += Utilities.CountSpaces(cmd, argstart, -1);
                            bool quoted = cmd[argstart] == '"';
                            bool inserted = false;
                            foreach (string item in GetItemsFromList(cmd, argstart, quoted ? ',' : CharSeparator))
                            {
                                // index advances after each item, so the inserted items keep their
                                // order: insert 1 with quoted x and y on a, b gives a, x, y, b.
                                // The index also advances for an item skipped as a duplicate.
                                TVBListBox.ExecuteInterface.InsertOrAddItemIfNotInTheList(items, item, index++, true, true);
                                inserted = true;
                            }
                            if (inserted)
                            {
                                ForceNextSetItemsStringAndItemAdd(ctrl);
                                return;
                            }
                        }

                    }
                    else if (cmd.StartsWith("del ", StringComparison.OrdinalIgnoreCase))
                    {
                        // On an empty list del does nothing and raises no error, whatever its
                        // arguments.
                        if (items.Count > 0)
                        {
                            bool deleted = false;
                            int argstart = 4 + Utilities.CountSpaces(cmd, 4, -1);
                            if (argstart >= cmd.Length)
                            {
                                throw new TGDRuntimeException(ctrl, "No arguments:{0}", cmd);
                            }
                            // A leading quote selects deletion by value. Each comma-separated
                            // quoted string is unescaped and its first exact match is removed. A
                            // missing item or an unquoted entry throws, and deletions already made
                            // by the same command stay in place.
                            if (cmd[argstart] == '"')
                            {
                                foreach (string item in GetItemsFromList(cmd, argstart, ','))
                                {
                                    if (item[0] != '"')
                                    {
                                        throw new TGDRuntimeException(ctrl, "List of quoted strings expected:{0}", cmd);
                                    }
                                    // q2 is the last quote in the entry and must come after at
                                    // least one character. An empty pair of quotes is therefore
                                    // reported as quotes not closed.
                                    int q2 = item.LastIndexOf('"');
                                    if (q2 > 1)
                                    {
                                        string unescaped = ExprParser.RemoveEscaped(item, 1, q2 - 1);
                                        int index = items.IndexOf(unescaped);
                                        if (index < 0)
                                        {
                                            throw new TGDRuntimeException(ctrl, "No item:{0}", unescaped);
                                        }
                                        items.RemoveAt(index);
                                        deleted = true;
                                    }
                                    else
                                    {
                                        throw new TGDRuntimeException(ctrl, "Quotes not closed:{0}", cmd);
                                    }
                                }
                            }
                            else
                            {
                                // Otherwise del takes a start index and an optional end index,
                                // both inclusive. A negative start becomes 0, and a start past the
                                // last item throws.
                                int argstart2 = ExprParser.NextParam(cmd, argstart, out int start);
                                if (argstart2 < 0)
                                {
                                    throw new TGDRuntimeException(ctrl, "Start item index expected:{0}", cmd);
                                }
                                if (start < 0) start = 0;
                                if (start > items.Count - 1)
                                {
                                    throw new TGDRuntimeException(ctrl, "Start item index out of range [0,{0}]:{1}", items.Count - 1, cmd);
                                }

                                int end;
                                if (ExprParser.NextParam<int>(cmd, argstart2, out end) > 0)
                                {
                                    if (end < start)
                                    {
                                        throw new TGDRuntimeException(ctrl, "End item index out of range [{0},{1}]:{2}", start, items.Count - 1, cmd);
                                    }
                                    if (end > items.Count - 1)
                                    {
                                        end = items.Count - 1;
                                    }
                                    // end is turned into a count of items to remove. Example with
                                    // five items: del 1 3 gives 3 - 1 + 1 = 3 and removes indexes
                                    // 1, 2 and 3. del 2 99 clamps end to 4 and removes 3 items.
                                    // del 2 alone removes one item.
                                    end = end - start + 1;
                                }
                                else
                                {
                                    end = 1;
                                }
                                // RemoveAt(start) is repeated because each removal shifts the
                                // following items down into start.
                                for (int i = 0; i < end; i++)
                                {
                                    items.RemoveAt(start);
                                    deleted = true;
                                }

                            }

                            if (deleted)
                            {
                                ForceNextSetItemsStringAndItemAdd(ctrl);
                                return;
                            }
                        }
                    }
                    else if (cmd.StartsWith("select ", StringComparison.OrdinalIgnoreCase))
                    {
                        // select clamps instead of throwing. A negative index clears the selection
                        // and an index past the end selects the last item; on an empty list Count
                        // - 1 is -1, which also clears it. Unlike the editing commands, it sets no
                        // force flags.
                        int argstart = ExprParser.NextParam(cmd, 7, out int index);
                        if (argstart > 0)
                        {
                            if (index < 0) index = -1;
                            if (index >= items.Count) index = items.Count - 1;
                            ctrl.SelectedIndex = index;
                        }

                    }
                }

            }
        }

        /// <summary>
        /// Any index outside 0 to Count - 1 becomes -1 (no selection) instead of reaching the base
        /// ListBox, which throws ArgumentOutOfRangeException for such values.
        /// </summary>
        public override int SelectedIndex
        {
            get
            {
                return base.SelectedIndex;
            }
            set
            {
                if (value >= 0 && value < Items.Count)
                {
                    base.SelectedIndex = value;
                }
                else
                {
                    base.SelectedIndex = -1;
                }
            }
        }

        public TVBListBox()
        {
            SelectedIndex = -1;
            // Allows a BackColor with an alpha component to be assigned.
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }

        #region IGridCell Members

        Support.CellLocation _gridCell;
        /// <summary>
        /// Gets or sets a value that specifies the cell location in a grid layout
        /// </summary>
        [Category("Layout")]
        [Browsable(true)]
        [DefaultValue(typeof(Support.CellLocation), "0,0,0,0")]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Description("Set/get the grid cell setting of this element. Used with GridLayout.")]
        public Support.CellLocation GridCell
        {
            get
            {
                return _gridCell;
            }
            set
            {
                // Only a changed value raises GridCellChanged and asks the parent to redo its
                // layout.
                if (!_gridCell.Equals(value))
                {
                    _gridCell = value;
                    if (GridCellChanged != null)
                    {
                        GridCellChanged(this, EventArgs.Empty);
                    }
                    ControlHelper.InvalidateParentLayout(this);
                }
            }
        }

        /// <summary>
        /// Occurs when the GridCell property value changed
        /// </summary>
        public event EventHandler GridCellChanged;

        Support.Padding _margins;
        /// <summary>
        /// Gets or sets the margins around the grid cell
        /// </summary>
        [Category("Layout")]
        [Browsable(true)]
        [DefaultValue(typeof(Support.Padding), "0,0,0,0")]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Description("Set/get the magins within a grid cell. Used with GridLayout.")]
        public Support.Padding Margins
        {
            get
            {
                return _margins;
            }
            set
            {
                // Same pattern as GridCell: only a changed value raises MarginsChanged and
                // invalidates the parent layout.
                if (!_margins.Equals(value))
                {
                    _margins = value;
                    if (MarginsChanged != null)
                    {
                        MarginsChanged(this, EventArgs.Empty);
                    }
                    ControlHelper.InvalidateParentLayout(this);
                }
            }
        }

        /// <summary>
        /// Occurs when the Margins property value changed
        /// </summary>
        public event EventHandler MarginsChanged;

        /// <summary>
        /// Gets or sets the base size
        /// </summary>
        public Size BaseSize { get; set; }

        /// <summary>
        /// Raises the Resize event.
        /// </summary>
        /// <param name="e">
        /// An EventArgs that contains the event data.
        /// </param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // BaseSize records only sizes not imposed by the parent's layout pass, so
            // layout-driven resizing never overwrites it.
            if (!ControlHelper.IsParentPerformingLayout(this))
            {
                BaseSize = Size;
            }
        }

        #endregion

        #region IStylable Members
        string _customStyle;
        /// <summary>
        /// Gets or sets the CustomStyle property
        /// </summary>
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Description("Set/get the custom style ID.")]
        public virtual string CustomStyle
        {
            get
            {
                return _customStyle;
            }
            set
            {
                // A change reapplies the style through the provider (also when the new value is
                // null), repaints, then raises CustomStyleChanged.
                if (_customStyle != value)
                {
                    _customStyle = value;
                    ApplyStyle();
                    Invalidate();
                    OnCustomStyleChanged(value);
                }
            }
        }

        /// <summary>
        /// Raises the CustomStyleChanged event
        /// </summary>
        /// <param name="style">A value that specifies the new value of CustomStyle property.</param>
        protected virtual void OnCustomStyleChanged(string style)
        {
            if (CustomStyleChanged != null)
            {
                CustomStyleChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Occurs when the CustomStyle property value has changed
        /// </summary>
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Description("Raised when CustomStyle property changed")]
        public event EventHandler CustomStyleChanged;

        /// <summary>
        /// Sets the style provider
        /// </summary>
        /// <param name="styleProvider">A callback used during control styling</param>
        public void SetStyleProvider2(StyleProviderDelegate2 styleProvider)
        {
            if (_styleProvider != styleProvider)
            {
                _styleProvider = styleProvider;
                // With no custom style set, a new provider is stored but not called until
                // CustomStyle is assigned.
                if (_customStyle != null)
                {
                    ApplyStyle();
                }
            }
        }

        /// <summary>
        /// Gets the style provider if any
        /// </summary>
        public StyleProviderDelegate2 StyleProvider
        {
            get { return _styleProvider; }
        }

        private void ApplyStyle()
        {
            if (_styleProvider != null)
            {
                // The provider receives the control, the style ID and 0, and its ulong result is
                // kept in _styledProperties. Without a provider, styling is skipped.
                _styledProperties = _styleProvider(this, _customStyle, 0);
            }
        }

        StyleProviderDelegate2 _styleProvider;
        ulong _styledProperties;
        #endregion

        /// <summary>
        /// Shared one-element separator array for string.Split, holding the newline character.
        /// </summary>
        private static char[] _charSeparator = new char[] { CharSeparator };
    }
}
