/*
 * Runs a rename dialog for a recipe column: Show loads the current name, the names already taken
 * and a callback, then opens the popup. On Enter or apply, the name must be non-blank and must not
 * match a taken name regardless of case. A failure shows a tooltip under the text box and leaves
 * the popup open, while success passes the typed name to the callback and force-closes the popup.
 * Closing clears the name so the next Show starts fresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// Interaction logic for JalvadorEditRecipeRenameColumnPopup.xaml
    /// </summary>
    public partial class JalvadorEditRecipeRenameColumnPopup
    {
        #region Fields
        /// <summary>
        /// Callback supplied by Show; it receives the accepted name in the casing the user typed.
        /// </summary>
        private Action<string> _setNewValueHandler;
        /// <summary>
        /// Taken names are stored lowercased so the check in ApplyAndClose ignores case; null means
        /// no name is rejected.
        /// </summary>
        private string[] _notPermitedNames;
        private string _columnName;
        #endregion //Fields

        #region Properties
        public override IInputElement FocusTarget => __tbColumnName;

        public override string HelpKeyword => "IEC";

        public string ColumnName
        {
            get => _columnName;
            set
            {
                // Assigning the same value neither marks the popup modified nor raises a change
                // notification.
                if (value != _columnName)
                {
                    _columnName = value;
                    IsModified = true;
                    NotifyPropertyChanged(nameof(ColumnName));
                }
            }
        }
        #endregion

        #region Constructors
        public JalvadorEditRecipeRenameColumnPopup()
        {
            SetDefaultLockedState(false, true);
            InitializeComponent();
        }
        #endregion //Constructors

        #region Methods
        public void Show(string columnName, IList<string> notPermitedNames, Action<string> setNewValueHandler)
        {
            ColumnName = columnName;
            _setNewValueHandler = setNewValueHandler;
            _notPermitedNames = notPermitedNames?.Select(item => item.ToLower()).ToArray();
            IsOpen = true;
            __tbColumnName.SelectAll();
            // The ColumnName assignment above set IsModified, so it is reset here to make the
            // freshly loaded name count as unchanged.
            IsModified = false;
        }

        protected override void OnEnterPressed(KeyEventArgs e)
        {
            // Moves focus off the text box before ApplyAndClose reads ColumnName.
            if (Keyboard.FocusedElement is TextBox tb)
            {
                tb.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
            _isClosedByKey = true;
            ApplyAndClose();
            e.Handled = true;
        }

        public override void ApplyAndClose()
        {
            try
            {
                //Check data
                if (string.IsNullOrWhiteSpace(ColumnName))
                {
                    NewNameNotValidTooltip(Jalvador.SharedLibrary.Properties.Localizable.ErrEmptyName);
                    return;
                }

                // Both sides are lowercased, so typing "Temp" is rejected when "TEMP" is taken.
                var columnName = ColumnName.ToLower();

                if (_notPermitedNames != null && _notPermitedNames.Contains(columnName))
                {
                    NewNameNotValidTooltip(Localizable.ErrColumnWithSuchNameExists);
                    return;
                }

                _setNewValueHandler(ColumnName);

                //Close tooltip and layer as well. Needed because of tabs saving processes runs soon after apply changes.
                ForceClose(false);
            }
            catch (Exception ex)
            {
                // Cancellation exceptions are dropped silently; any other failure is logged rather
                // than rethrown.
                if (!ex.IsCancel())
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.None);
                }
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Runs after the base close logic; like any change through the setter, this also sets
            // IsModified.
            ColumnName = string.Empty;
        }

        private void NewNameNotValidTooltip(string message)
        {
            // Focusing and selecting the whole text lets the user retype the rejected name at
            // once.
            __tbColumnName.Focus();
            __tbColumnName.SelectAll();
            ShowToolTip(Dispatcher, __tbColumnName, message);
        }

        internal static void ShowToolTip(Dispatcher dispather, FrameworkElement element, string message)
        {
            if (element is null)
            {
                return;
            }

            var toolTip = new TooltipPopup
            {
                StaysOpen = false
            };

            // Queued at ApplicationIdle so the tooltip opens after pending input and layout work,
            // placed below the element with a three-second span.
            _ = dispather.BeginInvoke(new Action(() => toolTip.Show(element, System.Windows.Controls.Primitives.PlacementMode.Bottom, message, TimeSpan.FromSeconds(3d))), DispatcherPriority.ApplicationIdle);
        }
        #endregion //Methods
    }
}
