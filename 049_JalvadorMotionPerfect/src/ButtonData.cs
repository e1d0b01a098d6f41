/*
 * Holds one macro button's title, command and visibility, and raises PropertyChanged for a
 * property whenever its setter stores a new value, so bound views refresh; the copy constructor
 * lets an editor work on duplicates.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Jalvador.MotionPerfect
{
   public class ButtonData : INotifyPropertyChanged
   {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private string _title;
        public string Title
        {
            get => _title;

            set
            {
                // Assigning an equal value does nothing and raises no event; for strings, !=
                // compares content, not references.
                if (value != _title)
                {
                    _title = value;
                    NotifyPropertyChanged(nameof(Title));
                }
            }
        }

        private string _command;
        public string Command
        {
            get => _command;

            set
            {
                if (value != _command)
                {
                    _command = value;
                    NotifyPropertyChanged(nameof(Command));
                }
            }
        }

        private bool _isVisible;
        public bool IsVisible
        {
            get => _isVisible;

            set
            {
                if (value != _isVisible)
                {
                    _isVisible = value;
                    NotifyPropertyChanged(nameof(IsVisible));
                }
            }
        }

        /// <summary>
        /// Copies only the three values; handlers attached to the source's PropertyChanged are not
        /// carried over.
        /// </summary>
        public ButtonData(ButtonData src) : this(src._title, src._command, src._isVisible) { }

        /// <summary>
        /// Writes the backing fields directly, so construction raises no PropertyChanged.
        /// </summary>
        public ButtonData(string title, string command, bool visible)
        {
            _title = title;
            _command = command;
            _isVisible = visible;
        }
    }
}
