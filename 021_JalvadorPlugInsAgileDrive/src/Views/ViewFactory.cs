/*
 * Maps drive components to their pages and icons through double dispatch: each component's
 * AcceptModuleVisitor calls back the Visit overload for its type on a ViewCreator or IconCreator.
 * CreateView builds a new ViewCreator per call carrying the page host, while GetIcon reuses one
 * IconCreator held by the single shared factory. Advanced, state, cable break protection and LED
 * components get neither a page nor an icon here. Tuning, jog, PJog and info components produce a
 * page only for specific subclasses.
 */
using System.Windows;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.EtherCAT;
using Jalvador.DrivesLib.Views;
using Jalvador.SharedLibrary.Modules.Views;
using Jalvador.PlugIns.AgileDrive.Models;
using Jalvador.PlugIns.AgileDrive.Models.Functions.LoadInertia;
using Jalvador.SharedLibrary.Themes;
using Encoder = Jalvador.DrivesLib.Views.Encoder;

namespace Jalvador.PlugIns.AgileDrive.Views
  {
  public class ViewFactory : IViewFactory
    {
    /// <summary>
    /// The private constructor leaves Instance as the only way to obtain the factory.
    /// </summary>
    private ViewFactory()
      {
      }

    public static IViewFactory Instance
      {
      get { return _instance; }
      }
    
    #region ViewCreator
    /// <summary>
    /// Returns a new control on each visit; the host may be null, and only the alarm, parameter and
    /// setup pages use it.
    /// </summary>
    class ViewCreator : IComponentVisitor<UIElement>
      {
      public ViewCreator(IDevicePageHostControl host)
        {
        _host = host;
        }

      #region IComponentVisitor members
      UIElement IComponentVisitor<UIElement>.Visit(Component_Advanced module)
        {
        return null;
        }

      UIElement IComponentVisitor<UIElement>.Visit(Component_Alarms module)
        {
        return new Jalvador.DrivesLib.Views.Alarms(module, _host);
        }

      UIElement IComponentVisitor<UIElement>.Visit(Component_Monitor module)
        {
        return new Jalvador.DrivesLib.Views.Monitor(module);
        }

      UIElement IComponentVisitor<UIElement>.Visit(Component_Parameters module)
        {
        return new Jalvador.DrivesLib.Views.ParameterEditor(module, _host?.MainWindow);
        }

      UIElement IComponentVisitor<UIElement>.Visit(Jalvador.DrivesLib.Models.Component_Tuning module)
        {
        // Only the SolnoZoComponent_Tuning subclass gets a page, and it receives this factory so
        // its embedded Move panel can create views too.
        if (module is SolnoZoComponent_Tuning tuning)
          return new Tuning(tuning, ViewFactory.Instance);
        return null;
        }

            UIElement IComponentVisitor<UIElement>.Visit(Component_Jog module)
        {
        // Both drive jog types use Jog's Component_Jog constructor, while an external jog is cast
        // so that the Component_JogExternal overload is chosen.
        if ((module is SolnoZoComponent_Jog) || (module is JalvadorDX1DriveComponent_Jog))
          return new Jog(module);
        else if (module is Component_JogExternal)
          return new Jog((module as Component_JogExternal));
        return null;
        }

      /// <summary>
      /// Only the external PJog has a page here (the drives have no PJog of their own).
      /// </summary>
      UIElement IComponentVisitor<UIElement>.Visit(Component_PJog module)
        {
        // Any other PJog type yields null.
        if (module is Component_PJogExternal)
          return new PJog(module as Component_PJogExternal);
        return null;
        }

      UIElement IComponentVisitor<UIElement>.Visit(Component_Encoder module)
        {
        return new Encoder(module);
        }

      UIElement IComponentVisitor<UIElement>.Visit(Component_Info module)
        {
        // Only motor info components get a page; other info components yield null.
        if (module is Component_MotorInfo component_MotorInfo)
          return new MotorData(component_MotorInfo);
        return null;
        }

      UIElement IComponentVisitor<UIElement>.Visit(Component_State module)
        {
        return null;
        }

      UIElement IComponentVisitor<UIElement>.Visit(Component_Setup module)
        {
        var setupPage = new Jalvador.DrivesLib.Views.BasicSetup.BasicSetupPage(module);
        // Inside a device page host, the setup page is wrapped in a ScrollViewer that shows each
        // scroll bar only when needed; without a host, the bare page is returned.
        if (_host != null)
          {
          return new System.Windows.Controls.ScrollViewer
          {
            HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
            Content = setupPage
          };
          }
        return setupPage;
        }


      UIElement IComponentVisitor<UIElement>.Visit(Component_Scope module)
      {
          // Like the tuning page, the scope view receives the shared factory instance.
          return new ScopeView(module, Instance);
      }

      UIElement IComponentVisitor<UIElement>.Visit(Component_CableBreakProtection module)
        {
        return null;
        }
      UIElement IComponentVisitor<UIElement>.Visit(Component_LED module)
        {
        return null;

        }
      #endregion
      /// <summary>
      /// Set once in the constructor and may be null, which the parameter and setup visits check.
      /// </summary>
      IDevicePageHostControl _host;
      }
    #endregion
    #region IconCreator
    /// <summary>
    /// Holds no state, so one instance serves every GetIcon call.
    /// </summary>
    class IconCreator : IComponentVisitor<ResourceKey>
      {
      #region IComponentVisitor Members
      ResourceKey IComponentVisitor<ResourceKey>.Visit(Component_Advanced module)
        {
        return null;
        }

      ResourceKey IComponentVisitor<ResourceKey>.Visit(Component_Alarms module)
        {
        return IconSet.AlarmB_24;
        }

      ResourceKey IComponentVisitor<ResourceKey>.Visit(Component_Monitor module)
        {
        return IconSet.Monitor_24;
        }

      ResourceKey IComponentVisitor<ResourceKey>.Visit(Component_Parameters module)
        {
        return IconSet.Parameters_24;
        }

      ResourceKey IComponentVisitor<ResourceKey>.Visit(Jalvador.DrivesLib.Models.Component_Tuning module)
        {
        // Names the DrivesLib IconSet explicitly, while the other cases use the unqualified
        // IconSet.
        return Jalvador.DrivesLib.Themes.IconSet.Tuning_24;
        }

      ResourceKey IComponentVisitor<ResourceKey>.Visit(Component_Jog module)
        {
        return null;
        }

      ResourceKey IComponentVisitor<ResourceKey>.Visit(Component_PJog module)
        {
        return null;
        }

      ResourceKey IComponentVisitor<ResourceKey>.Visit(Component_Encoder module)
        {
        return IconSet.Encoder_24;
        }

      ResourceKey IComponentVisitor<ResourceKey>.Visit(Component_Info module)
        {
        // Mirrors ViewCreator: only motor info gets the servo motor icon.
        if (module is Component_MotorInfo)
          return IconSet.ServoMotor_24;
        return null;
        }

      ResourceKey IComponentVisitor<ResourceKey>.Visit(Component_State module)
        {
        return null;
        }

      ResourceKey IComponentVisitor<ResourceKey>.Visit(Component_Setup module)
        {
        return IconSet.Settings;
        }

      ResourceKey IComponentVisitor<ResourceKey>.Visit(Component_Scope module)
        {
        return IconSet.Scope_24;
        }

      ResourceKey IComponentVisitor<ResourceKey>.Visit(Component_CableBreakProtection module)
        {
        return null;
        }
      ResourceKey IComponentVisitor<ResourceKey>.Visit(Component_LED module)
        {
        return null;
        }
      #endregion
      }
    #endregion
    /// <summary>
    /// Created by the static field initializer, so Instance is never null when read.
    /// </summary>
    private static ViewFactory _instance = new ViewFactory();

    private IconCreator _iconCreator = new IconCreator();
    public UIElement CreateView(DriveComponent module, IDevicePageHostControl host)
      {
      // A new ViewCreator per call ties each created view to the host passed in that call.
      return module.AcceptModuleVisitor<UIElement>(new ViewCreator(host));
      }
    public ResourceKey GetIcon(DriveComponent module)
      {
      // Returns null for component types that have no icon here.
      return module.AcceptModuleVisitor<ResourceKey>(_iconCreator);
      }

    }
  }
