/*
 * Adds change notification to the control and a way to start the device manually: InitializeDevice
 * finds the device's gateway, opens it in a cancelable background operation if it is not
 * initialized, then runs the tool's InitAll. Errors other than cancellation go to the error
 * report.
 */
using System;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Functionalities;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.MotionPerfect
{
  public partial class RemoteDeviceControl : System.ComponentModel.INotifyPropertyChanged
  {
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// CallerMemberName fills in the calling property's name when none is passed.
    /// </summary>
    private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }
    public void InitializeDevice(bool remote, bool force)
    {
      try
      {
        // Same path split as InitAll, but a missing '/' or an unknown gateway throws and is
        // reported to the user.
        var lastSlashIndex = _tool.DevicePath.LastIndexOf('/');
        if (lastSlashIndex < 0)
          throw new ArgumentException("Device gateway not found.");
        string gatewayName = _tool.DevicePath.Substring(0, lastSlashIndex);

        var gateway = _tool.RemoteDeviceManager?.Gateways
          .FirstOrDefault(g => g != null && g.Configuration == gatewayName);
        if (gateway == null)
          throw new ArgumentException("Device gateway not found.");
        // Opens only when IsInitialized is false; a null state skips the open and goes straight to
        // InitAll.
        if (gateway.IsInitialized == false)
          CancelableOperation.ExecuteInThread(oc =>
          {
            gateway.Open(gateway.Configuration, true, oc);
          }, new SimpleCommunicationsContext(), 500);
        _tool.InitAll();
      }
      catch (Exception exc)
      {
        // A user cancel is swallowed; other failures are shown with the localized error title.
        if (!exc.IsCancel())
          MPErrorReport.ReportError(this, Localizable.StrError, exc);
      }
    }
  }
}
