using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IECProjectProvider.Controls;

namespace Jalvador.PlugIns.IECProjectProvider.Windows
{
    /// <summary>
    /// Intellisense using popup
    /// </summary>
    public partial class IntellisenseEditorPopup : EditorPopup
    {
        #region Fields

        private Func<bool, bool> _closedHandler;
        private IntellisenseContentControl _editor;
        /// <summary>
        /// Guards against a second apply while the first one is still closing the popup.
        /// </summary>
        private bool _isAlreadyClosing;
        /// <summary>
        /// Stays false when the popup closes without a successful selection, and is passed to the
        /// closed handler.
        /// </summary>
        private bool _changesApplied;

        #endregion

        #region Properties

        /// <summary>
        /// Element that receives the focus when the popup opens
        /// </summary>
        public override IInputElement FocusTarget
        {
            get
            {
                if (_editor == null)
                    return null;
                return _editor.EditBox;
            }
        }

        #endregion

        #region Initialization / cleanup

        /// <summary>
        /// Initializes the pop up window
        /// </summary>
        public IntellisenseEditorPopup(List<FunctionBlockInfo> blocks, string selectedSymbol, K5ControlBase control, string itemsSourceName, string preferredSymbolType, Func<bool, bool> closedHandler)
        {
            // Must run before InitializeComponent so the popup starts docked and not maximized.
            SetDefaultLockedState(isMaximized: false, isDocked: true);
            this.InitializeComponent();

            // Reload picks up a size saved by an earlier popup in this session before reading it.
            Properties.Settings.Default.Reload();

            // A stored size of zero or less means none was saved yet, so the 300 by 500 default is
            // used instead.
            if (Properties.Settings.Default.uiIntellisenseWidth > 0 &&
                Properties.Settings.Default.uiIntellisenseHeight > 0)
            {
                __content.Width = Properties.Settings.Default.uiIntellisenseWidth;
                __content.Height = Properties.Settings.Default.uiIntellisenseHeight;
            }
            else
            {
                __content.Width = 300;
                __content.Height = 500;
            }

            // The editor receives this popup so it can close it after a selection.
            __content.Content = _editor = new IntellisenseContentControl(blocks, selectedSymbol, control, itemsSourceName, preferredSymbolType, this);
            _closedHandler = closedHandler;

            // Marked modified from the start so closing is treated as having pending changes.
            this.IsModified = true;
        }

        #endregion

        #region Overrides / event handlers

        /// <summary>
        /// Overriden from <see cref="EditorPopup"/>, applies the selection when Enter is pressed
        /// </summary>
        protected override void OnEnterPressed(KeyEventArgs e)
        {
            this.ApplyAndClose();
        }

        /// <summary>
        /// Applies a specific symbol and closes the popup
        /// </summary>
        /// <param name="e">Specific symbol to be applied (<c>null</c> to define this yourself)</param>
        public void ApplyAndClose(VariableTreeNode e)
        {
            // Enter and a direct symbol pick can both arrive; only the first call selects, and
            // later calls are ignored.
            if (!_isAlreadyClosing)
            {
                _isAlreadyClosing = true;
                // A null node lets the editor pick the symbol from its own current state.
                _changesApplied = _editor.SelectAndClose(e);
            }
        }

        /// <summary>
        /// Applies the symbol as defined in here and closes the popup
        /// </summary>
        public override void ApplyAndClose()
        {
            this.ApplyAndClose(null);
        }

        /// <summary>
        /// Closed event handling
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            // ActualWidth and ActualHeight hold the size the user resized to, which becomes the
            // starting size of the next popup.
            Properties.Settings.Default.uiIntellisenseWidth = __content.ActualWidth;
            Properties.Settings.Default.uiIntellisenseHeight = __content.ActualHeight;
            Properties.Settings.Default.Save();

            // The closed handler runs after the base close and receives whether a selection was
            // applied.
            base.OnClosed(e);

            if (_closedHandler != null)
                _closedHandler(_changesApplied);
        }

        #endregion
    }
}
