/*
 * Supplies thermocouple device pages and their icons by running one of two visitors over a
 * DriveComponent. CreateView builds a fresh ViewCreator around the host on each call, while
 * GetIcon reuses the single IconCreator held by the singleton. Both visitors give a result for
 * only four component kinds (Monitor, Setup, Alarms and Parameters) and return null for every
 * other kind, so callers must expect null views and null icon keys.
 */
using System.Windows;

using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Views;
using Jalvador.SharedLibrary.Themes;
using Jalvador.SharedLibrary.Modules.Views;

namespace Jalvador.PlugIns.Slices.Views
{
   /// <summary>
   /// Singleton IViewFactory for thermocouple components; its private constructor means Instance is
   /// the only way to reach it.
   /// </summary>
   public class ThermocoupleViewFactory : IViewFactory
   {
      private static ThermocoupleViewFactory _instance = new ThermocoupleViewFactory();

      public static IViewFactory Instance
      {
         get { return _instance; }
      }

      /// <summary>
      /// IconCreator has no fields, so one instance can serve every GetIcon call.
      /// </summary>
      private IconCreator _iconCreator = new IconCreator();

      private ThermocoupleViewFactory()
      {
      }

      /// <summary>
      /// Maps each component kind to an icon resource key, with null meaning the kind gets no icon
      /// here.
      /// </summary>
      private class IconCreator : IComponentVisitor<ResourceKey>
      {
         ResourceKey IComponentVisitor<ResourceKey>.Visit(Component_Advanced module)
         {
            // Advanced gets no icon, as do Tuning, Jog, PJog, Encoder, Info, State, Scope,
            // CableBreakProtection and LED below.
            return null;
         }

         ResourceKey IComponentVisitor<ResourceKey>.Visit(Component_Alarms module)
         {
            // Alarms is shown with the hollow warning icon, matching the error log view
            // ViewCreator builds for the same kind.
            return IconSet.WarningHollow_24;
         }

         ResourceKey IComponentVisitor<ResourceKey>.Visit(Component_Monitor module)
         {
            // Monitor gets the thermometer icon.
            return IconSet.Thermometer_20;
         }

         ResourceKey IComponentVisitor<ResourceKey>.Visit(Component_Parameters module)
         {
            return IconSet.Parameters_24;
         }

         ResourceKey IComponentVisitor<ResourceKey>.Visit(Component_Tuning module)
         {
            return null;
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
            return null;
         }

         ResourceKey IComponentVisitor<ResourceKey>.Visit(Component_Info module)
         {
            return null;
         }

         ResourceKey IComponentVisitor<ResourceKey>.Visit(Component_State module)
         {
            return null;
         }

         ResourceKey IComponentVisitor<ResourceKey>.Visit(Component_Setup module)
         {
            // Setup uses Settings, the only mapped key without a size suffix.
            return IconSet.Settings;
         }

         ResourceKey IComponentVisitor<ResourceKey>.Visit(Component_Scope module)
         {
            return null;
         }

         ResourceKey IComponentVisitor<ResourceKey>.Visit(Component_CableBreakProtection module)
         {
            return null;
         }

         ResourceKey IComponentVisitor<ResourceKey>.Visit(Component_LED module)
         {
            return null;
         }
      }

      /// <summary>
      /// Creates a new ViewCreator per call because the host differs between calls; the visitor
      /// picks the view from the runtime kind of module.
      /// </summary>
      public UIElement CreateView(DriveComponent module, IDevicePageHostControl host)
      {
         return module.AcceptModuleVisitor(new ViewCreator(host));
      }

      /// <summary>
      /// Shares the stateless _iconCreator, so repeated calls allocate no visitor.
      /// </summary>
      public ResourceKey GetIcon(DriveComponent module)
      {
         return module.AcceptModuleVisitor<ResourceKey>(_iconCreator);
      }

      /// <summary>
      /// Builds the page for one component kind around the host given to CreateView, or null for
      /// kinds with no thermocouple page.
      /// </summary>
      private class ViewCreator : IComponentVisitor<UIElement>
      {
         private IDevicePageHostControl _host;

         public ViewCreator(IDevicePageHostControl host)
         {
            _host = host;
         }

         UIElement IComponentVisitor<UIElement>.Visit(Component_Advanced module)
         {
            return null;
         }

         UIElement IComponentVisitor<UIElement>.Visit(Component_Alarms module)
         {
            // Alarms gets the thermocouple error log, which also receives the host.
            return new ThermocoupleErrorLog(module, _host);
         }

         UIElement IComponentVisitor<UIElement>.Visit(Component_Monitor module)
         {
            return new ThermocoupleMonitors(module);
         }

         UIElement IComponentVisitor<UIElement>.Visit(Component_Parameters module)
         {
            // Reads _host.MainWindow, so this kind needs a non-null host or it throws a
            // NullReferenceException, unlike Setup, which checks for null.
            return new ParameterEditor(module, _host.MainWindow);
         }

         UIElement IComponentVisitor<UIElement>.Visit(Component_Tuning module)
         {
            return null;
         }

         /// <summary>
         /// Jog and PJog are implemented as public methods rather than explicitly, so they can also
         /// be called directly on a ViewCreator; both still return null.
         /// </summary>
         public UIElement Visit(Component_Jog module)
         {
            return null;
         }

         public UIElement Visit(Component_PJog module)
         {
            return null;
         }

         UIElement IComponentVisitor<UIElement>.Visit(Component_Encoder module)
         {
            return null;
         }

         UIElement IComponentVisitor<UIElement>.Visit(Component_Info module)
         {
            return null;
         }

         UIElement IComponentVisitor<UIElement>.Visit(Component_State module)
         {
            return null;
         }

         UIElement IComponentVisitor<UIElement>.Visit(Component_Setup module)
         {
            // Setup is the only kind whose view depends on whether a host exists.
            var view = new ThermocoupleBasicSetup(module);

            // With a host, the setup view is wrapped in a ScrollViewer that shows either scrollbar
            // only when the content overflows; with a null host the bare view is returned. The "as
            // UIElement" gives both branches of the conditional a common type.
            return _host != null
               ? new System.Windows.Controls.ScrollViewer { HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto, VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto, Content = view }
               : view as UIElement;
         }

         UIElement IComponentVisitor<UIElement>.Visit(Component_Scope module)
         {
            return null;
         }

         UIElement IComponentVisitor<UIElement>.Visit(Component_CableBreakProtection module)
         {
            return null;
         }

         UIElement IComponentVisitor<UIElement>.Visit(Component_LED module)
         {
            // LED, the last kind, has no thermocouple page.
            return null;
         }
      }
   }
}
