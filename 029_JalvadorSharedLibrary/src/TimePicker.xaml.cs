/*
 * Lets a user edit the time of day of a DateTime dependency property through separate hour,
 * minute, second and millisecond fields. Time holds the value; its change callback copies each
 * component into cached fields and raises PropertyChanged for those that differ. Setting a
 * component updates its cache, notifies, then rebuilds Time with the same date and other
 * components. That rebuild re-enters the callback, which then finds nothing left to announce. The
 * increment and decrement buttons act on whichever text box last received focus, falling back to
 * the hour.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for TimePicker.xaml
    /// </summary>
    public partial class TimePicker : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Cached components of Time, compared against Time in OnTimePropertyChanged so that only
        /// components that changed are announced.
        /// </summary>
        private int _hour = 0;
        private int _minute = 0;
        private int _second = 0;
        private int _millisecond = 0;

        /// <summary>
        /// Text box that last got focus; it is null until one is focused, and is reset on load and
        /// unload.
        /// </summary>
        private TextBox _selectedTextBox;

        /// <summary>
        /// Registered without a default value, so Time starts as DateTime.MinValue, whose
        /// components match the zero-initialised cache fields.
        /// </summary>
        public static DependencyProperty TimeProperty = DependencyProperty.Register
            ("Time", typeof(DateTime), typeof(TimePicker),
            new PropertyMetadata(TimePropertyChanged));

        private static void TimePropertyChanged(DependencyObject obj,
                DependencyPropertyChangedEventArgs args)
        {
            var ctl = obj as TimePicker;
            if (ctl != null)
            {
                ctl.OnTimePropertyChanged();
            }
        }
        /// <summary>
        /// Runs after every Time change, including those made by the component setters. By then the
        /// setter has already stored its own field, so that component compares equal and is not
        /// announced a second time.
        /// </summary>
        private void OnTimePropertyChanged()
        {
            if (_hour != Time.Hour)
            {
                _hour = Time.Hour;
                NotifyPropertyChanged("Hour");
            }
            if (_minute != Time.Minute)
            {
                _minute = Time.Minute;
                NotifyPropertyChanged("Minute");
            }
            if (_second != Time.Second)
            {
                _second = Time.Second;
                NotifyPropertyChanged("Second");
            }
            if (_millisecond != Time.Millisecond)
            {
                _millisecond = Time.Millisecond;
                NotifyPropertyChanged("Millisecond");
            }
        }
        public DateTime Time
        {
            get { return (DateTime)GetValue(TimeProperty); }
            set { SetValue(TimeProperty, value); }
        }
        public int Hour
        {
            get { return _hour; }
            set
            {
                // Equal values are ignored. Out-of-range values jump to the opposite end of the
                // range: 24 becomes 0 and -1 becomes 23, but 30 also becomes 0 and -5 becomes 23.
                if (value != _hour)
                {
                    // wrap around 24 hour clock
                    if (value < 0)
                    {
                        value = 23;
                    }
                    if (value > 23)
                    {
                        value = 0;
                    }

                    _hour = value;
                    NotifyPropertyChanged();

                    // Rebuilds Time from its own date and remaining components, so only the hour
                    // changes. Assigning Time then triggers OnTimePropertyChanged.
                    DateTime newTime = new DateTime(Time.Year, Time.Month, Time.Day, _hour, Time.Minute, Time.Second, Time.Millisecond);
                    Time = newTime;
                }
            }
        }
        public int Minute
        {
            get { return _minute; }
            set
            {
                // Wraps over 0 to 59 by the same rule as Hour: 59 plus 1 gives 0 and 0 minus 1
                // gives 59, with no carry into Hour.
                if (value != _minute)
                {
                    // wrap around minutes in an hour
                    if (value < 0)
                    {
                        value = 59;
                    }
                    if (value > 59)
                    {
                        value = 0;
                    }

                    _minute = value;
                    NotifyPropertyChanged();

                    DateTime newTime = new DateTime(Time.Year, Time.Month, Time.Day, Time.Hour, _minute, Time.Second, Time.Millisecond);
                    Time = newTime;
                }
            }
        }
        public int Second
        {
            get { return _second; }
            set
            {
                // Wraps over 0 to 59 like Minute, without carrying into Minute.
                if (value != _second)
                {
                    // wrap around secconds in an minute
                    if (value < 0)
                    {
                        value = 59;
                    }
                    if (value > 59)
                    {
                        value = 0;
                    }

                    _second = value;
                    NotifyPropertyChanged();

                    DateTime newTime = new DateTime(Time.Year, Time.Month, Time.Day, Time.Hour, Time.Minute, _second, Time.Millisecond);
                    Time = newTime;
                }
            }
        }

        /// <summary>
        /// Defaults to false and binds two-way by default.
        /// </summary>
        public static readonly DependencyProperty ShowMillisecondProperty = DependencyProperty.Register("ShowMillisecond", typeof(bool), typeof(TimePicker),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public bool ShowMillisecond
        {
            get { return (bool)GetValue(ShowMillisecondProperty); }
            set { SetValue(ShowMillisecondProperty, value); }
        }
        public int Millisecond
        {
            get { return _millisecond; }
            set
            {
                // Wraps over 0 to 999, so 999 plus 1 gives 0, without carrying into Second.
                if (value != _millisecond)
                {
                    // wrap around milliseconds in an second
                    if (value < 0)
                    {
                        value = 999;
                    }
                    if (value > 999)
                    {
                        value = 0;
                    }

                    _millisecond = value;
                    NotifyPropertyChanged();

                    DateTime newTime = new DateTime(Time.Year, Time.Month, Time.Day, Time.Hour, Time.Minute, Time.Second, _millisecond);
                    Time = newTime;
                }
            }
        }

        public TimePicker()
        {
            InitializeComponent();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters pass nothing,
        /// while OnTimePropertyChanged passes names explicitly.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Applies the change through the setter of the last focused box, so wrapping and the Time
        /// rebuild both happen. For example, minute 59 with +1 becomes 0 while the hour stays. If
        /// no box has focus, Hour changes.
        /// </summary>
        private void UpdateFocusedTextBox(int change)
        {
            if (_selectedTextBox == __boxHour)
            {
                Hour += change;
            }
            else if (_selectedTextBox == __boxMinute)
            {
                Minute += change;
            }
            else if (_selectedTextBox == __boxSecond)
            {
                Second += change;
            }
            else if (_selectedTextBox == __boxMillisecond)
            {
                Millisecond += change;
            }
            else
            {
                // use Hour as fail safe
                Hour += change;
            }
        }

        private void __buttonInc_Click(object sender, RoutedEventArgs e)
        {
            UpdateFocusedTextBox(1);
        }

        private void __buttonDec_Click(object sender, RoutedEventArgs e)
        {
            UpdateFocusedTextBox(-1);
        }

        /// <summary>
        /// Records this box as the target of the buttons and selects its text, so typing replaces
        /// the whole value.
        /// </summary>
        private void __boxHour_GotFocus(object sender, RoutedEventArgs e)
        {
            _selectedTextBox = this.__boxHour;
            this.__boxHour.SelectAll();
        }

        private void __boxMinute_GotFocus(object sender, RoutedEventArgs e)
        {
            _selectedTextBox = this.__boxMinute;
            this.__boxMinute.SelectAll();
        }

        private void __boxSecond_GotFocus(object sender, RoutedEventArgs e)
        {
            _selectedTextBox = this.__boxSecond;
            this.__boxSecond.SelectAll();
        }

        private void __boxMillisecond_GotFocus(object sender, RoutedEventArgs e)
        {
            _selectedTextBox = this.__boxMillisecond;
            this.__boxMillisecond.SelectAll();
        }

        /// <summary>
        /// Clearing the target on load and unload makes a reloaded control start with Hour as the
        /// button target.
        /// </summary>
        private void __ThisTimePicker_Loaded(object sender, RoutedEventArgs e)
        {
            _selectedTextBox = null;
        }

        private void __ThisTimePicker_Unloaded(object sender, RoutedEventArgs e)
        {
            _selectedTextBox = null;
        }
    }
}
