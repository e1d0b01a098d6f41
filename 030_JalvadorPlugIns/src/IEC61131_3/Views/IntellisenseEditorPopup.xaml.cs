/*
 * Hosts an intellisense content control in a popup, sizing it from stored settings and writing
 * size and filter options back when it closes. The constructor reloads settings, picks a size,
 * creates the content control and keeps the close callback. Enter and explicit apply requests both
 * go through ApplyAndClose, which uses a flag so that SelectAndClose is reached once, and records
 * whether changes were applied. On close, settings are saved only if something differs, and then
 * the callback receives the applied result.
 */
using System;
using System.Collections.Generic;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IEC61131_3.Models;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// Interaction logic for IntellisenseEditorPopup.xaml
    /// </summary>
    public partial class IntellisenseEditorPopup : EditorPopup
    {
        /// <summary>
        /// Called at the end of OnClosed with ChangesApplied; when null, closing calls nothing.
        /// </summary>
        private Func<bool, bool> _closedHandler;
        private IntellisenseContentControl _editor;
        /// <summary>
        /// Set before SelectAndClose is called, so a second apply request during selection does
        /// nothing; passed by ref so the content control can change it.
        /// </summary>
        private bool _isAlreadyClosing;

        /// <summary>
        /// Returns the HelpKeyword for this popup (IEC)
        /// </summary>
        public override System.String HelpKeyword
        {
            get
            {
                return "IEC";
            }
        }

        public override System.Windows.IInputElement FocusTarget
        {
            get
            {
                // Null until the constructor has created the content control.
                if (_editor == null)
                {
                    return null;
                }
                else
                {
                    return _editor.EditBox;
                }
            }
        }

        public IntellisenseEditorPopup(List<VariableTreeNode> blocks, System.String selectedSymbol, IItemView control, IntellisenseComponents mode, System.String preferredSymbolType, Func<bool, bool> closedHandler, System.String title)
        {
            SetDefaultLockedState(false, true);

            InitializeComponent();

            // Reload rereads the persisted values, so size and options come from storage rather
            // than from an unsaved in-memory copy.
            Properties.Settings.Default.Reload();
            // The stored size is used only when both dimensions are positive; for example, width
            // 420 with height 0 falls back to 300 by 500.
            if(Properties.Settings.Default.uiIntellisenseWidth > 0.0 && Properties.Settings.Default.uiIntellisenseHeight > 0.0)
            {
                this.__content.Width = Properties.Settings.Default.uiIntellisenseWidth;
                this.__content.Height = Properties.Settings.Default.uiIntellisenseHeight;
            }
            else
            {
                //Default to something reasonable.
                this.__content.Width = 300;
                this.__content.Height = 500;
            }

            // The content control receives this popup. It is kept in _editor for FocusTarget,
            // ApplyAndClose and OnClosed.
            __content.Content = _editor = new IntellisenseContentControl(blocks, selectedSymbol, control, mode, preferredSymbolType, this, title);
            _closedHandler = closedHandler;

            IsModified = true;
        }

        protected override void OnEnterPressed(System.Windows.Input.KeyEventArgs e)
        {
            ApplyAndClose();
            // Marking the key handled stops Enter from being processed further once the popup has
            // applied.
            e.Handled = true;
        }

        public bool ChangesApplied { get; set; }

        public void ApplyAndClose(VariableTreeNode e)
        {
            if (!_isAlreadyClosing)
            {
                _isAlreadyClosing = true;
                ChangesApplied = _editor.SelectAndClose(e, ref _isAlreadyClosing);
            }
        }

        public override void ApplyAndClose()
        {
            ApplyAndClose(null);
        }

        protected override void OnClosed(System.EventArgs e)
        {
            // Writes happen only if at least one value differs. When an option's ...Forced flag is
            // set, that option is left out of both the comparison and the write, so its stored
            // preference keeps its old value.
            if (Properties.Settings.Default.uiIntellisenseWidth != __content.ActualWidth ||
                Properties.Settings.Default.uiIntellisenseHeight != __content.ActualHeight ||
                Properties.Settings.Default.CaseSensitiveSearch != _editor.CaseSensitiveSearch ||
                Properties.Settings.Default.ShowLocalVarsOnly != _editor.ShowLocalVarsOnly ||
                Properties.Settings.Default.HideFBInstances != _editor.HideFBInstances ||
                (Properties.Settings.Default.HideConstants != _editor.HideConstants && !_editor.HideConstantsForced) ||
                (Properties.Settings.Default.HideKeywords != _editor.HideKeywords && !_editor.HideKeywordsForced) ||
                (Properties.Settings.Default.HideFunctions != _editor.HideFunctions && !_editor.HideFunctionsForced) ||
                Properties.Settings.Default.ShowDetails != _editor.ShowDetails)
            {
                // ActualWidth and ActualHeight capture the size after any resizing; the next
                // popup's constructor reads it back.
                Properties.Settings.Default.uiIntellisenseWidth = __content.ActualWidth;
                Properties.Settings.Default.uiIntellisenseHeight = __content.ActualHeight;
                Properties.Settings.Default.CaseSensitiveSearch = _editor.CaseSensitiveSearch;
                Properties.Settings.Default.ShowLocalVarsOnly = _editor.ShowLocalVarsOnly;
                Properties.Settings.Default.HideFBInstances = _editor.HideFBInstances;
                if (!_editor.HideConstantsForced)
                {
                    Properties.Settings.Default.HideConstants = _editor.HideConstants;
                }
                if (!_editor.HideKeywordsForced)
                {
                    Properties.Settings.Default.HideKeywords = _editor.HideKeywords;
                }
                if (!_editor.HideFunctionsForced)
                {
                    Properties.Settings.Default.HideFunctions = _editor.HideFunctions;
                }
                Properties.Settings.Default.ShowDetails = _editor.ShowDetails;

                Properties.Settings.Default.Save();
            }

            // The callback runs after base close handling and after settings are saved.
            base.OnClosed(e);
            if (_closedHandler != null)
            {
                _closedHandler(ChangesApplied);
            }
        }
    }
}
