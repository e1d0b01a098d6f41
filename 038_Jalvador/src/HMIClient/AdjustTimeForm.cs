/*
 * Checks the system clock against Program.BuildDate and, when it is 40 years or more away, shows a
 * full-screen modal calendar for picking a new date. Done is enabled only for dates IsDateTimeOk
 * accepts, and it writes the chosen date, with the current time of day, to the system clock.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Jalvador.HMIClient
{
  public partial class AdjustTimeForm : Form
  {
    private const int maxYears = 40;

    #region Constructor

    public AdjustTimeForm()
    {
      InitializeComponent();

      _labelTimeWarning.Text = string.Format(_labelTimeWarning.Text, DateTime.Now);

      _dateTimePicker.TodayDate = DateTime.Now;
      DateTime buildDate = Program.BuildDate;
      // 365 * 40 = 14600 days after the build, the same limit IsDateTimeOk uses; picks start two
      // days before the build.
      _dateTimePicker.MaxDate = buildDate + new TimeSpan(365 * 40, 0, 0, 0);
      _dateTimePicker.MinDate = buildDate - new TimeSpan(2, 0, 0, 0);
         
      _buttonDone.Enabled = IsDateTimeOk(_dateTimePicker.SelectionStart);
    }

    #endregion

    #region Helper

    private static bool IsDateTimeOk(DateTime d)
    {
      // date/time is acceptable if within 40 years of the build date
      DateTime buildDate = Program.BuildDate;
      return Math.Abs((d - buildDate).TotalDays) < 365 * 40; 
    }

    #endregion

    public static bool EnsureSystemDateTimeIsRight(Form owner)
    {
      if (IsDateTimeOk(DateTime.Now))
        return true;

      AdjustTimeForm form = new AdjustTimeForm();
      
      form.Size = owner.Size;
      form.Location = Point.Empty;
      form.Owner = owner;
      form.ShowDialog();

      // Rechecked after the dialog closes, so false means the clock is still out of range.
      return IsDateTimeOk(DateTime.Now);
    }

    private void OnDone_Click(object sender, EventArgs e)
    {
      if (IsDateTimeOk(_dateTimePicker.SelectionStart))
      {
        // preserve time of day
        DateTime dt = DateTime.Now;
        // Keeps the current hour, minute and second; milliseconds become zero.
        dt = new DateTime(_dateTimePicker.SelectionStart.Year, _dateTimePicker.SelectionStart.Month, _dateTimePicker.SelectionStart.Day, 
                          dt.Hour, dt.Minute, dt.Second);

        // SetSystemTime takes UTC.
        Jalvador.HMI.Support.Win32.SYSTEMTIME sysTime = new Jalvador.HMI.Support.Win32.SYSTEMTIME(dt.ToUniversalTime());

        if (!Jalvador.HMI.Support.Win32.SetSystemTime(ref sysTime))
        {
          int err = HMI.Support.Win32.GetLastError();
          // The form stays open so another date can be tried.
          MessageBox.Show(string.Format("Error {0} (0x{0:X}) occured when adjusting the system time", err), "Error", 
                          MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
        }
        else
          Close();
      }
    }

    private void OnSelectedDate_Changed(object sender, DateRangeEventArgs e)
    {
      _buttonDone.Enabled = IsDateTimeOk(_dateTimePicker.SelectionStart);
      _labelTimeWarning.Visible = !_buttonDone.Enabled;
    }

    protected override void OnResize(EventArgs e)
    {
      base.OnResize(e);
      _buttonDone.Left = (Width - _buttonDone.Width) / 2;
      // Centers the button in the space below the calendar: height 480, calendar bottom 403 and
      // button height 40 give top 421.
      _buttonDone.Top = (Height + _dateTimePicker.Bottom - _buttonDone.Height) / 2;
      _dateTimePicker.Left = (Width - _dateTimePicker.Width) / 2;
    }
  }
}
