/*
 * Follows the same visitor layout as the thermocouple factory, with a singleton instance, a shared
 * icon visitor and a view visitor built per call around the host. Here every Visit method in both
 * visitors returns null, for each component kind, so neither a view nor an icon key is produced
 * for any component. The host passed to CreateView is stored but never read.
 */
using System.Windows;

using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Views;
using Jalvador.SharedLibrary.Modules.Views;

namespace Jalvador.PlugIns.Slices.Views
{
   /// <summary>
   /// Singleton IViewFactory, reachable only through Instance since its constructor is private.
   /// </summary>
   public class ViewFactory : IViewFactory
   {
      private static ViewFactory _instance = new ViewFactory();

      public static IViewFactory Instance
      {
         get { return _instance; }
      }

      /// <summary>
      /// Stateless, so one IconCreator is shared by every GetIcon call.
      /// </summary>
      private IconCreator _iconCreator = new IconCreator();

      private ViewFactory()
      {
      }

      /// <summary>
      /// Answers null for all fourteen component kinds, so no component gets an icon from this
      /// factory.
      /// </summary>
      private class IconCreator : IComponentVisitor<ResourceKey>
      {
         ResourceKey IComponentVisitor<ResourceKey>.Visit(Component_Advanced module)
         {
            return null;
         }

         ResourceKey IComponentVisitor<ResourceKey>.Visit(Component_Alarms module)
         {
            // Alarms gets no icon here, unlike in the thermocouple factory, which maps it to a
            // warning icon.
            return null;
         }

         ResourceKey IComponentVisitor<ResourceKey>.Visit(Component_Monitor module)
         {
            return null;
         }

         ResourceKey IComponentVisitor<ResourceKey>.Visit(Component_Parameters module)
         {
            return null;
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
            // Setup likewise returns null rather than a settings icon.
            return null;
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
      /// Allocates a ViewCreator per call to carry the host, although none of its Visit methods
      /// uses it.
      /// </summary>
      public UIElement CreateView(DriveComponent module, IDevicePageHostControl host)
      {
         return module.AcceptModuleVisitor(new ViewCreator(host));
      }

      /// <summary>
      /// Passes the shared visitor; the returned key comes from IconCreator, which is null for
      /// every kind.
      /// </summary>
      public ResourceKey GetIcon(DriveComponent module)
      {
         return module.AcceptModuleVisitor<ResourceKey>(_iconCreator);
      }

      /// <summary>
      /// View visitor whose methods all return null, so CreateView yields no page for any kind.
      /// </summary>
      private class ViewCreator : IComponentVisitor<UIElement>
      {
         /// <summary>
         /// Set by the constructor and never read by any Visit method.
         /// </summary>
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
            // Alarms has no view here; the thermocouple factory builds an error log for it.
            return null;
         }

         UIElement IComponentVisitor<UIElement>.Visit(Component_Monitor module)
         {
            return null;
         }

         UIElement IComponentVisitor<UIElement>.Visit(Component_Parameters module)
         {
            return null;
         }

         UIElement IComponentVisitor<UIElement>.Visit(Component_Tuning module)
         {
            return null;
         }

         /// <summary>
         /// Jog and PJog are public implicit implementations, unlike the explicit ones around them,
         /// so they can be called directly on a ViewCreator.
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
            // Setup returns null outright, with none of the ScrollViewer wrapping used by the
            // thermocouple factory.
            return null;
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
            // LED, the last kind handled, also returns null.
            return null;
         }
      }
   }
}
