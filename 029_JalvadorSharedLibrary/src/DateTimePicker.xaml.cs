/*
 * Lets the user pick a date from a calendar while keeping the time of day held in
 * DateTimeSelected. The constructor seeds DateTimeSelected with the current time, then subscribes
 * to the calendar so each picked day is merged with the stored time. Mouse capture left on the
 * calendar is released after every mouse-up.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// DateTimePicker.xaml 的交互逻辑
    /// </summary>
    public partial class DateTimePicker : UserControl
    {
        /// <summary>
        /// Registered without metadata, as are MinDate and MaxDate. The default is therefore
        /// DateTime.MinValue, and the property binds one-way unless a binding asks otherwise.
        /// </summary>
        public static DependencyProperty DateTimeSelectedProperty =
                                        DependencyProperty.Register("DateTimeSelected", typeof(DateTime),
                                        typeof(DateTimePicker));

        public static DependencyProperty MinDateProperty =
                                       DependencyProperty.Register("MinDate", typeof(DateTime),
                                       typeof(DateTimePicker));

        public static DependencyProperty MaxDateProperty =
                                        DependencyProperty.Register("MaxDate", typeof(DateTime),
                                        typeof(DateTimePicker));
        /// <summary>
        /// Defaults to false and binds two-way by default.
        /// </summary>
        public static readonly DependencyProperty ShowMillisecondProperty =
                                        DependencyProperty.Register("ShowMillisecond", typeof(bool),
                                        typeof(DateTimePicker),
                                        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
                                        );

        public bool ShowMillisecond
        {
            get { return (bool)this.GetValue(ShowMillisecondProperty); }
            set { this.SetValue(ShowMillisecondProperty, value); }
        }
        public DateTimePicker()
        {
            // Seeds the value so the time of day used for merging is the current one until it is
            // changed.
            DateTimeSelected = DateTime.Now;
            this.InitializeComponent();
            this.__calender.SelectedDatesChanged += __calender_SelectedDatesChanged;
        }

        protected override void OnPreviewMouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            // The calendar keeps mouse capture after a click. Releasing it lets the next click
            // outside the calendar reach its target at once.
            if (System.Windows.Input.Mouse.Captured is CalendarItem)
            {
                System.Windows.Input.Mouse.Capture(null);
            }
        }

        void __calender_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection leaves DateTimeSelected unchanged.
            var date = __calender.SelectedDate;
            if (date.HasValue)
            {
                if (date.HasValue)
                {
                    // Only the date comes from the calendar; hour, minute and second come from the
                    // previous value, and milliseconds are dropped. Picking 5 March while
                    // 10:20:30.500 is held gives 5 March 10:20:30.000.
                    DateTime time = new DateTime(date.Value.Year, date.Value.Month, date.Value.Day, DateTimeSelected.Hour, DateTimeSelected.Minute, DateTimeSelected.Second);
                    DateTimeSelected = time;
                }
            }
        }

        public DateTime DateTimeSelected
        {
            get { return (DateTime)GetValue(DateTimeSelectedProperty); }
            set { SetValue(DateTimeSelectedProperty, value); }
        }

        public DateTime MinDate
        {
            get { return (DateTime)GetValue(MinDateProperty); }
            set { SetValue(MinDateProperty, value); }
        }
        public DateTime MaxDate
        {
            get { return (DateTime)GetValue(MaxDateProperty); }
            set { SetValue(MaxDateProperty, value); }
        }
    }

}
