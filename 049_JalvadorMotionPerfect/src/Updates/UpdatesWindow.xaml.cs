/*
 * Shows the update service's list of update actions and, when asked to check, starts a check and
 * polls every 500 ms until no action reports that it is still checking. Bindings learn of the
 * change through PropertyChanged, raised once at construction and again when polling ends.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.Themes;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace Jalvador.MotionPerfect.Updates
{
  public partial class UpdatesWindow : TWindow, INotifyPropertyChanged, IHelp
  {
    public string HelpKeyword
    {
      get { return "MotionPerfect"; }
    }

    #region ShowOnlyUpdates
    private bool _showOnlyUpdates = true;
    #endregion

    /// <summary>
    /// Constructor
    /// </summary>
    public UpdatesWindow(bool checkForUpdates)
    {
      // The timer is created before InitializeComponent, but its first tick runs later on the
      // dispatcher, so __updates is assigned by then.
      if (checkForUpdates)
      {
        Singleton<UpdateService>.Instance.CheckForUpdates(false);

        DispatcherTimer timer = new DispatcherTimer();
        timer.Interval = TimeSpan.FromMilliseconds(500);
        timer.Tick += OnCheckForUpdatesTick;
        timer.Start();
      }

      DataContext = this;
      InitializeComponent();

      __updates.UpdateActions = Singleton<UpdateService>.Instance.UpdateActions;

      // Raised right after the list is bound, so bindings see a check that has just started as in
      // progress.
      NotifyPropertyChanged("IsCheckingForUpdates");
    }

    private void OnCheckForUpdatesTick(object sender, EventArgs e)
    {
      bool isChecking = false;
      // Stops at the first action still checking; an empty list counts as finished.
      foreach (IUpdateComponent updateAction in __updates.UpdateActions)
      {
        if (updateAction.IsCheckingForUpdates)
        {
          isChecking = true;
          break;
        }
      }

      if (!isChecking)
      {
        // Unsubscribing and stopping end the polling; no event is raised while any check is still
        // running.
        DispatcherTimer timer = sender as DispatcherTimer;
        if (timer != null)
        {
          timer.Tick -= OnCheckForUpdatesTick;
          timer.Stop();
        }

        NotifyPropertyChanged("IsCheckingForUpdates");
      }
    }

    public bool ShowOnlyUpdates
    {
      get { return _showOnlyUpdates; }
      set
      {
        // Equal values raise nothing; CallerMemberName supplies ShowOnlyUpdates as the property
        // name.
        if (_showOnlyUpdates != value)
        {
          _showOnlyUpdates = value;
          NotifyPropertyChanged();
        }
      }
    }

    /// <summary>
    /// Property indicating whether or not the content list is currently checking for updates.
    /// </summary>
    public bool IsCheckingForUpdates
    {
      get
      {
        // __updates can be null before InitializeComponent assigns it, and false is returned then.
        if (__updates != null)
        {
          return __updates.UpdateActions.FirstOrDefault(p => p.IsCheckingForUpdates) != null;
        }
        return false;
      }
    }

    #region INotifyPropertyChanged implementation
    public event PropertyChangedEventHandler PropertyChanged;

    private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }
    #endregion
  }
}
