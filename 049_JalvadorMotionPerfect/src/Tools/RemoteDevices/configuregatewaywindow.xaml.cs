/*
 * Opens a dialog for editing a remote device gateway's settings. The window builds a configuration
 * object for the gateway, loads it through a cancelable worker operation and makes it the
 * DataContext. It then asks ConfigureGatewayViewFactory for the gateway-specific view to host. OK
 * applies the configuration back to the gateway and closes with a true result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.RemoteDeviceLib.Models;
using Jalvador.RemoteDeviceLib.ViewModels;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.MotionPerfect.Tools.RemoteDevices
{
  public class ConfigureGatewayViewFactory
  {
    /// <summary>
    /// Keyed by gateway factory, each entry pairs a constructor for the editor view with a lookup
    /// of its context menu in the supplied resource dictionary. Gateway kinds not registered here
    /// get no view or menu.
    /// </summary>
    private Dictionary<IRemoteDeviceGatewayFactory, (Func<UIElement> createGateway, Func<ContextMenu> createContextMenu)> _factories
      = new Dictionary<IRemoteDeviceGatewayFactory, (Func<UIElement> createGateway, Func<ContextMenu> createContextMenu)>();

    public ConfigureGatewayViewFactory(ResourceDictionary resourceDictionary)
    {
      _factories[RemoteDeviceGatewayManager.FactoryPCEcat] = (() => new ConfigureGateway_PCEcat(), () => resourceDictionary["cmGatewayPCEcat"] as ContextMenu);
      _factories[RemoteDeviceGatewayManager.FactoryOfflineFile] = (() => new ConfigureGateway_OfflineFile(), () => resourceDictionary["cmGatewayOffline"] as ContextMenu);
      _factories[RemoteDeviceGatewayManager.FactoryModbus] = (() => new ConfigureGateway_ModbusTCP(), () => resourceDictionary["cmGatewayModbusTCP"] as ContextMenu);
      _factories[RemoteDeviceGatewayManager.FactoryModbusRTU] = (() => new ConfigureGateway_ModbusRTU(), () => resourceDictionary["cmGatewayModbusRTU"] as ContextMenu);
    }

    public UIElement CreateView(IRemoteDeviceGateway gateway)
    {
      // The first listed factory that claims the gateway picks the entry. A gateway that no
      // factory claims, or whose factory has no entry, yields null.
      IRemoteDeviceGatewayFactory factory = RemoteDeviceGatewayManager.Factories.FirstOrDefault(f => f.IsFactoryOf(gateway));
      if (factory == null)
        return null;

      if (!_factories.ContainsKey(factory))
        return null;

      return _factories[factory].createGateway();
    }

    public ContextMenu CreateContextMenu(IRemoteDeviceGateway gateway)
    {
      IRemoteDeviceGatewayFactory factory = RemoteDeviceGatewayManager.Factories.FirstOrDefault(f => f.IsFactoryOf(gateway));
      if (factory == null)
        return null;

      if (!_factories.ContainsKey(factory))
        return null;

      // The menu is looked up on each call; a missing key or a resource of another type gives
      // null.
      return _factories[factory].createContextMenu();
    }
  }

  public partial class ConfigureGatewayWindow : Jalvador.Themes.TWindow
  {
    private IRemoteDeviceGateway _gateway;

    public ConfigureGatewayWindow(IRemoteDeviceGateway gateway, ConfigureGatewayViewFactory viewFactory) : base()
    {
      _gateway = gateway;

      IGatewayConfiguration configuration = GatewayConfigurationFactory.CreateConfiguration(gateway);
      // A failed load is only logged, so the window still opens with the configuration as it
      // stands after the failure.
      try
      {
        CancelableOperation.ExecuteInThread(oc =>
        {
          configuration.Load(gateway, oc);
        }, new SimpleCommunicationsContext());
      }
      catch (Exception ex)
      {
        Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
      }
      DataContext = configuration;

      // DataContext is set before InitializeComponent so the XAML bindings see the configuration,
      // and the hosted view reads the same configuration through its DataContext.
      InitializeComponent();
      __view.Content = viewFactory.CreateView(gateway);
    }

    private void OnOkClick(object sender, RoutedEventArgs e)
    {
      if(DataContext is IGatewayConfiguration configuration)
      {
        try
        {
          CancelableOperation.ExecuteInThread(oc =>
          {
            configuration.Apply(_gateway, oc);
          }, new SimpleCommunicationsContext());
          // DialogResult is set only when Apply finishes without throwing; on error the report is
          // shown and the window stays open.
          DialogResult = true;
        }
        catch (Exception ex)
        {
          MPErrorReport.ReportError(sender, Localizable.StrError, ex);
        }
      }
    }
  }
}
