/*
 * Maps drive components to WPF views and icon resource keys through two visitors. Each component
 * dispatches to the Visit overload for its own type. GetIcon reuses one stateless IconCreator.
 * CreateView builds a new ViewCreator per call, because it carries the host. Only Parameters and
 * Setup components get a view, and Alarms, Monitor, Parameters and Setup get an icon. Every other
 * component yields null from both.
 */
using System.Windows;

using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Views;
using Jalvador.DrivesLib.Views.Parameters;
using Jalvador.SharedLibrary.Modules.Views;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.PlugIns.Slices.Views {
    public class AnalogueIOViewFactory : IViewFactory {
        /// <summary>
        /// Created eagerly, and the private constructor keeps this the only instance.
        /// </summary>
        private static AnalogueIOViewFactory _instance = new AnalogueIOViewFactory();
        private IconCreator _iconCreator = new IconCreator();

        private AnalogueIOViewFactory() {
        }

        public static IViewFactory Instance { get { return _instance; } }

        /// <summary>
        /// The module calls back the Visit overload matching its concrete type, and that overload's
        /// result is returned.
        /// </summary>
        public UIElement CreateView(DriveComponent module, IDevicePageHostControl host) {
            return module.AcceptModuleVisitor(new ViewCreator(host));
        }

        /// <summary>
        /// One shared IconCreator is enough, since it holds no state.
        /// </summary>
        public ResourceKey GetIcon(DriveComponent module) {
            return module.AcceptModuleVisitor(_iconCreator);
        }

        /// <summary>
        /// Returns the icon key for a component type, with null where that component has no icon.
        /// </summary>
        private class IconCreator : IComponentVisitor<ResourceKey> {
            public ResourceKey Visit(Component_Advanced module) {
                return null;
            }

            public ResourceKey Visit(Component_Alarms module) {
                return IconSet.WarningHollow_24;
            }

            public ResourceKey Visit(Component_Monitor module) {
                return IconSet.Thermometer_20;
            }

            public ResourceKey Visit(Component_Parameters module) {
                return IconSet.Parameters_24;
            }

            public ResourceKey Visit(Component_Tuning module) {
                return null;
            }

            public ResourceKey Visit(Component_Jog module) {
                return null;
            }

            public ResourceKey Visit(Component_PJog module) {
                return null;
            }

            public ResourceKey Visit(Component_Encoder module) {
                return null;
            }

            public ResourceKey Visit(Component_Info module) {
                return null;
            }

            public ResourceKey Visit(Component_State module) {
                return null;
            }

            public ResourceKey Visit(Component_Setup module) {
                return IconSet.Settings;
            }

            public ResourceKey Visit(Component_Scope module) {
                return null;
            }

            public ResourceKey Visit(Component_CableBreakProtection module) {
                return null;
            }

            public ResourceKey Visit(Component_LED module) {
                return null;
            }
        }

        /// <summary>
        /// Builds the page for a component type. It keeps the host that the Parameters and Setup
        /// pages need.
        /// </summary>
        private class ViewCreator : IComponentVisitor<UIElement> {
            private IDevicePageHostControl _host;

            public ViewCreator(IDevicePageHostControl host) {
                _host = host;
            }

            public UIElement Visit(Component_Advanced module) {
                return null;
            }

            public UIElement Visit(Component_Alarms module) {
                return null;
            }

            public UIElement Visit(Component_Monitor module) {
                return null;
            }

            public UIElement Visit(Component_Parameters module) {
                // Reads the host's MainWindow for the editor, so this case needs a non-null host.
                return new ParameterEditor(module, _host.MainWindow);
            }

            public UIElement Visit(Component_Tuning module) {
                return null;
            }

            public UIElement Visit(Component_Jog module) {
                return null;
            }

            public UIElement Visit(Component_PJog module) {
                return null;
            }

            public UIElement Visit(Component_Encoder module) {
                return null;
            }

            public UIElement Visit(Component_Info module) {
                return null;
            }

            public UIElement Visit(Component_State module) {
                return null;
            }

            public UIElement Visit(Component_Setup module) {
                // The Setup component uses the ThermocoupleBasicSetup control here.
                var setup = new ThermocoupleBasicSetup(module);
                // Inside a host, the page is wrapped in a ScrollViewer with automatic scroll bars
                // in both directions. Without a host, the bare control is returned for the caller
                // to place.
                if (_host != null) {
                    return new System.Windows.Controls.ScrollViewer() { HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto, VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto, Content = setup };
                } else {
                    return setup;
                }
            }

            public UIElement Visit(Component_Scope module) {
                return null;
            }

            public UIElement Visit(Component_CableBreakProtection module) {
                return null;
            }

            public UIElement Visit(Component_LED module) {
                return null;
            }
        }
    }
}
