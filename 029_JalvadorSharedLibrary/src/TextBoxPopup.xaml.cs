/*
 * A popup editor for the initial value of a typed parameter. The constructor stores the completion
 * callback and the parameter, then fills the text box. ApplyAndClose checks the text against the
 * parameter's type definition. On failure it shows an error tooltip and stays open. Otherwise it
 * normalizes the text, passes it to the callback and force-closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.SharedLibrary.Global;

namespace Jalvador.SharedLibrary
{
    public partial class TextBoxPopUp : EditorPopup
    {
        public override string HelpKeyword { get { return "MotionPerfect"; } }

        /// <summary>
        /// Keyboard focus goes straight to the value text box.
        /// </summary>
        public override IInputElement FocusTarget { get { return __txtIntialValue; } }
        private Action<string, object> _editCompleteHandler = null;
        private IHasTypeDefinition _parameter = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextBoxPopUp"/> class.
        /// </summary>
        /// <param name="intialValue">The intial value.</param>
        /// <param name="editCompleteHandler">The edit complete handler.</param>
        /// <param name="parameter">The parameter.</param>
        public TextBoxPopUp(string intialValue, Action<string, object> editCompleteHandler, IHasTypeDefinition parameter)
        {
            _editCompleteHandler = editCompleteHandler;
            _parameter = parameter;

            SetDefaultLockedState(false, true);
            this.StaysOpen = true;

            InitializeComponent();

            __txtIntialValue.Text = intialValue;
            // Marked modified at once, before the user has typed anything.
            IsModified = true;
        }

        /// <summary>
        /// Handles the <see cref="E:EnterPressed"/> event.
        /// </summary>
        /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
        protected override void OnEnterPressed(KeyEventArgs e)
        {
        }

        /// <summary>
        /// Applies the and close.
        /// </summary>
        public override void ApplyAndClose()
        {
            // With no parameter there is no type to validate against, so nothing is applied and
            // the popup stays open.
            if (_parameter == null)
                return;

            string msg = _parameter.TypeDefinition.IsExpressionValid(__txtIntialValue.Text) ? null : Properties.Localizable.StrInitialValueIsNotValid_;
            if (!string.IsNullOrEmpty(msg))
            {
                __popupContent.Header.ShowErrorToolTip(msg);
                return;
            }

            // Time values get their prefix before the decimal conversion runs.
            if (_parameter.TypeDefinition.SystemDataType is TimeDataType)
                __txtIntialValue.Text = ToTimeExpression(__txtIntialValue.Text);

            // The converted text is written back into the box, so the callback receives exactly
            // what the box shows.
            __txtIntialValue.Text = Global.SystemDataTypes.ConvertNumberToDecimalRepresentation(__txtIntialValue.Text, _parameter.TypeDefinition.SystemType);
            if (_editCompleteHandler != null)
                _editCompleteHandler(__txtIntialValue.Text, _parameter);

            // Closes only after the callback has run.
            this.ForceClose(false);
        }

        /// <summary>
        /// Converts to time expression.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <returns>System.String.</returns>
        string ToTimeExpression(string time)
        {
            // Blank input stays blank, so it never becomes a lone "T#".
            if (string.IsNullOrWhiteSpace(time))
                return time;

            // Case-insensitive. For example, " 5s " becomes "T#5s", while "time#5s" is returned as
            // is, untrimmed.
            if (!time.StartsWith("TIME#", StringComparison.InvariantCultureIgnoreCase) &&
                !time.StartsWith("T#", StringComparison.InvariantCultureIgnoreCase))
                return "T#" + time.Trim();

            return time;
        }
    }
}
