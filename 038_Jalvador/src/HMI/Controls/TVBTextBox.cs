using System;
using System.Windows.Forms;

using Jalvador.HMI.Support;

namespace Jalvador.HMI.Controls
{
    /// <summary>
    /// The design's text box: a text box whose text is checked against its format (text, integer,
    /// real). The result is ValidationError, and keypads enable their Enter key only while it is
    /// NoError.
    /// </summary>
    public class TVBTextBox : TextBox, IValueVerification
    {
        public enum ValidateErrorCode
        {
            NoError,
            Invalid,
            OutOfRangeLower,
            OutOfRangeUpper,
            TooManyDP,
        }

        private TVBTextFormat _formatType = TVBTextFormat.FORMAT_TEXT;
        private ValidateErrorCode _validationError = ValidateErrorCode.NoError;
        private bool _password;

        public event EventHandler ValidationErrorChanged;

        public TVBTextFormat FormatType
        {
            get { return _formatType; }
            set
            {
                _formatType = value;
                UpdateValidation();
            }
        }

        /// <summary>
        /// Shows '*' for each character instead of the text.
        /// </summary>
        public bool Password
        {
            get { return _password; }
            set
            {
                _password = value;
                PasswordChar = value ? '*' : '\0';
            }
        }

        public ValidateErrorCode ValidationError
        {
            get { return _validationError; }
        }

        public bool NeedsValidation
        {
            get { return _formatType != TVBTextFormat.FORMAT_TEXT; }
        }

        /// <summary>
        /// True when the value fits the format; the display data is left as it is.
        /// </summary>
        public bool ValidateValue(string value, ref ValidationDisplayData[] display)
        {
            return Check(value) == ValidateErrorCode.NoError;
        }

        private ValidateErrorCode Check(string value)
        {
            if (!NeedsValidation)
                return ValidateErrorCode.NoError;
            TVBTextFormatter.FormatResult result;
            TVBTextFormatter.CheckFormat(value, _formatType, 15, double.MinValue, double.MaxValue, false,
                SharedEnvironment.Instance != null ? SharedEnvironment.Instance.Culture : System.Globalization.CultureInfo.CurrentCulture, out result);
            switch (result)
            {
                case TVBTextFormatter.FormatResult.OK: return ValidateErrorCode.NoError;
                case TVBTextFormatter.FormatResult.OutOfRangeLower: return ValidateErrorCode.OutOfRangeLower;
                case TVBTextFormatter.FormatResult.OutOfRangeUpper: return ValidateErrorCode.OutOfRangeUpper;
                case TVBTextFormatter.FormatResult.TooManyDP: return ValidateErrorCode.TooManyDP;
                default: return ValidateErrorCode.Invalid;
            }
        }

        private void UpdateValidation()
        {
            ValidateErrorCode error = Check(Text);
            if (error != _validationError)
            {
                _validationError = error;
                EventHandler h = ValidationErrorChanged;
                if (h != null)
                    h(this, EventArgs.Empty);
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            UpdateValidation();
        }
    }
}
