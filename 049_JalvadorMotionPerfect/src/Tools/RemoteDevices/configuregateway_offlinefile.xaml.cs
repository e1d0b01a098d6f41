/*
 * Lets the user pick the file behind an offline-file gateway configuration. When a new
 * configuration is selected, a browse click asks for a save location and then creates or empties
 * that file. Otherwise it asks for an existing file. In both cases the chosen path is written back
 * to the bound configuration, and any exception is logged rather than shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Jalvador.SharedLibrary;
using Jalvador.RemoteDeviceLib.ViewModels;

namespace Jalvador.MotionPerfect.Tools.RemoteDevices
{
  public partial class ConfigureGateway_OfflineFile : UserControl
  {
    private OfflineFileGatewayConfiguration Context { get => DataContext as OfflineFileGatewayConfiguration; }

    public ConfigureGateway_OfflineFile()
    {
      InitializeComponent();
    }

    private void OnBrowseClick(object sender, RoutedEventArgs e)
    {
      GetFileName();
    }

    private void GetFileName()
    {
      try
      {
        // Without a bound OfflineFileGatewayConfiguration the click does nothing.
        if (Context != null)
        {
          if (Context.NewConfigurationSelected)
          {
            string fileExtension = "mpdConfig";
            string filter = string.Format("Drives configuration files|*.{0}", fileExtension);
            FileSaveDialog fileDialog = new FileSaveDialog(fileExtension);
            fileDialog.Filter = filter;
            fileDialog.FileName = Context.FileName;
            var result = fileDialog.ShowDialog(this);
            if (!result.GetValueOrDefault())
              return;

            // The file is touched only after the user confirms: it is created when absent or
            // truncated to zero length when present, so a new configuration starts from an empty
            // file.
            if(!System.IO.File.Exists(fileDialog.FileName))
            {
              using (System.IO.FileStream fs = System.IO.File.Create(fileDialog.FileName)) { }
            }
            else
            {
              System.IO.File.WriteAllText(fileDialog.FileName, string.Empty);
            }

            Context.FileName = fileDialog.FileName;
          }
          else
          {
            string fileExtension = "mpdConfig";
            string filter = string.Format("Drives configuration files|*.{0}", fileExtension);
            FileOpenDialog fileDialog = new FileOpenDialog(fileExtension);
            fileDialog.FileName = Context.FileName;
            fileDialog.Filter = filter;
            var result = fileDialog.ShowDialog(Window.GetWindow(this));
            // A cancelled dialog returns null, which counts as false and leaves FileName
            // unchanged.
            if (!result.GetValueOrDefault())
              return;
            Context.FileName = fileDialog.FileName;
          }
        }
      }
      catch (Exception ex)
      {
        Logger.LogMessage(SharedLibrary.LogMessageType.Error, ex.Message, ex);
      }
    }
  }
}
