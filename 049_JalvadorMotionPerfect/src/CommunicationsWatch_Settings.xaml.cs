/*
 * Dialog for editing the periodic update rate in milliseconds, exposed through PropertyChanged for
 * binding; the OK and Cancel handlers set DialogResult to report the choice, then close the
 * window.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.MotionPerfect
{
  /// <summary>
  /// Interaction logic for CommunicationsWatch_Settings.xaml
  /// </summary>
  public partial class CommunicationsWatch_Settings : TWindow, System.ComponentModel.INotifyPropertyChanged
  {
    private long _periodicUpdateRateMS;

    #region Properties
    public long PeriodicUpdateRateMS
    {
      get { return _periodicUpdateRateMS; }
      set
      {
        // Equal values raise no event, so assigning the same rate sends no change notification.
        if (_periodicUpdateRateMS != value)
        {
          _periodicUpdateRateMS = value;
          NotifyPropertyChanged();
        }
      }
    }
    #endregion

    #region Constructors and Destructor
    /// <summary>
    /// Creates the dialog showing the given periodic update rate in milliseconds.
    /// </summary>
    public CommunicationsWatch_Settings(long periodicUpdateRateMS)
    {
      this.InitializeComponent();
      this.PeriodicUpdateRateMS = periodicUpdateRateMS;
    }
    #endregion

    #region Event handlers

    // OK button handler
    void OnOKButtonClick(object sender, RoutedEventArgs e)
    {
      // True marks acceptance; the rate stays readable from the property after the window closes.
      this.DialogResult = true;

      Close();
    }

    // Cancel button handler
    void OnCancelButtonClick(object sender, RoutedEventArgs e)
    {
      this.DialogResult = false;

      Close();
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
    {
      // With no subscribers the event is null and nothing is raised; CallerMemberName supplies the
      // calling property's name.
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    #endregion
  }

}
