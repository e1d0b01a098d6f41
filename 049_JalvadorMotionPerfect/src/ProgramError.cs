/*
 * Holds one program error: its line, text and code. Setting a property to a different value raises
 * a property change notification.
 */
using Jalvador.BaseLib;

namespace Jalvador.MotionPerfect
{
    public class ProgramError : NotifyPropertyChangedBase
    {
        private int _line;
        private string _errorText;
        private int _errorCode;

        /// <summary>
        /// The fields are written directly, so the initial values raise no notifications.
        /// </summary>
        public ProgramError(int line, string errorText, int errorCode)
        {
            _line = line;
            _errorText = errorText;
            _errorCode = errorCode;
        }

        public int Line
        {
            get { return _line; }
            set
            {
                // Setting an equal value raises nothing, so listeners hear only of real changes.
                if (value != _line)
                {
                    _line = value;
                    NotifyPropertyChanged("Line");
                }
            }
        }

        public string ErrorText
        {
            get { return _errorText; }
            set
            {
                if (value != _errorText)
                {
                    _errorText = value;
                    NotifyPropertyChanged("ErrorText");
                }
            }
        }

        public int ErrorCode
        {
            get { return _errorCode; }
            set
            {
                if (value != _errorCode)
                {
                    _errorCode = value;
                    NotifyPropertyChanged("ErrorCode");
                }
            }
        }
    }
}
