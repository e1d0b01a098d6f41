/*
 * Base class for one entry in a program build result, holding a line number, a message text and a
 * numeric code. Each setter stores a new value and raises a change notification named after the
 * property, but only when the value differs. The constructor writes the fields directly, so
 * creating an entry raises no notifications.
 */
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    public abstract class ProgramBuildResultEntry : NotifyPropertyChangedBase
    {
        private int _line;
        private string _text;
        private int _code;

        protected ProgramBuildResultEntry(int line, string text, int code)
        {
            this._line = line;
            this._text = text;
            this._code = code;
        }

        public int Line
        {
            get
            {
                return this._line;
            }

            set
            {
                if (value != this._line)
                {
                    this._line = value;
                    this.NotifyPropertyChanged("Line");
                }
            }
        }

        public string Text
        {
            get
            {
                return this._text;
            }

            set
            {
                // The != operator on strings compares their content, so assigning an equal but
                // separate string raises nothing.
                if (value != this._text)
                {
                    this._text = value;
                    this.NotifyPropertyChanged("Text");
                }
            }
        }

        public int Code
        {
            get
            {
                return this._code;
            }

            set
            {
                if (value != this._code)
                {
                    this._code = value;
                    this.NotifyPropertyChanged("Code");
                }
            }
        }
    }
}
