/*
 * Maps drive components to views and icons through a visitor. Each component's AcceptModuleVisitor
 * calls the Visit overload for its own type. IconCreator returns a resource key, or null when a
 * component has no icon. ViewCreator builds a WPF element, choosing by concrete subtype where
 * several exist, and returns null when no view applies. One stateless IconCreator is shared, while
 * each CreateView call makes a new ViewCreator around the given host.
 */
using System.Windows;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.EtherCAT;
using Jalvador.DrivesLib.Views;
using Jalvador.DrivesLib.Views.Scope;
using Jalvador.PlugIns.ComboDrive.Models;
using Jalvador.PlugIns.ComboDrive.Models.Functions.LoadInertia;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Modules.Views;
using Jalvador.SharedLibrary.Themes;
using Jalvador.DrivesLib.Views.Tools;
using Encoder = Jalvador.DrivesLib.Views.Encoder;
using Monitor = Jalvador.DrivesLib.Views.Monitor;

namespace Jalvador.PlugIns.ComboDrive.Views
{
	/// <summary>
	/// The constructor is private, so the factory is reached only through Instance.
	/// </summary>
	public class ViewFactory : IViewFactory
	{
		#region Constructor & Singleton

		private ViewFactory()
		{
		}

		/// <summary>
		/// Created eagerly during static initialization. Tuning and scope views receive this same
		/// instance.
		/// </summary>
		static ViewFactory _instance = new ViewFactory();

		public static IViewFactory Instance { get { return _instance; } }
		#endregion
		#region Inner type: ViewCreator

		/// <summary>
		/// Holds no state, so a single instance serves every GetIcon call.
		/// </summary>
		private class IconCreator : IComponentVisitor<ResourceKey>
		{
			ResourceKey IComponentVisitor<ResourceKey >. Visit(Component_Advanced module)
			{
				// Null means the component is shown without an icon.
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
			ResourceKey IComponentVisitor<ResourceKey>.Visit(Component_Tuning module)
			{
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
				// Only motor info components get an icon. Other info components get none.
				if (module is Component_MotorInfo)
				{
					return IconSet.ServoMotor_24;
				}
				return null;
			}
			ResourceKey IComponentVisitor<ResourceKey>.Visit(Component_State module)
			{
				return null;
			}
			ResourceKey IComponentVisitor<ResourceKey>.Visit(Component_Setup module)
			{
				return SharedLibrary.Themes.IconSet.Settings;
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
		}

		/// <summary>
		/// The host may be null. Advanced and parameter views then receive a null window, and the
		/// setup page is returned without a scroll wrapper.
		/// </summary>
		private class ViewCreator : IComponentVisitor<UIElement>
		{
			IDevicePageHostControl _host;

			public ViewCreator(IDevicePageHostControl host)
			{
				_host = host;
			}

			UIElement IComponentVisitor<UIElement>.Visit(Component_Advanced module)
			{
				return new Views.Advanced(module, _host?.MainWindow);
			}
			UIElement IComponentVisitor<UIElement>.Visit(Component_Alarms module)
			{
				return new Alarms(module, _host);
			}
			UIElement IComponentVisitor<UIElement>.Visit(Component_Monitor module)
			{
				return new Monitor(module);
			}
			UIElement IComponentVisitor<UIElement>.Visit(Component_Parameters module)
			{
				// Like Advanced, a null host passes a null window.
				return new ParameterEditor(module, _host?.MainWindow);
			}
			UIElement IComponentVisitor<UIElement>.Visit(Component_Tuning module)
			{
				// Only the RalvaToComponent_Tuning subtype has a view. The factory is passed along
				// so the tuning page's move panel can build its own views.
				if (module is RalvaToComponent_Tuning)
				{
					return new Tuning(module as RalvaToComponent_Tuning, ViewFactory.Instance);
				}
				return null;
			}
			/// <summary>
			/// Internal and external jog components get the same view type. Any other jog subtype
			/// gets no view.
			/// </summary>
			public UIElement Visit(Component_Jog module)
			{
				if (module is RalvaToComponent_Jog)
				{
					return new Jog(module as RalvaToComponent_Jog);
				}
				else if (module is Component_JogExternal)
				{
					return new Jog(module as Component_JogExternal);
				}
				return null;
			}
			/// <summary>
			/// Handled the same way as Jog: internal and external pointer-jog components are
			/// accepted, and other subtypes return null.
			/// </summary>
			public UIElement Visit(Component_PJog module)
			{
				if (module is RalvaToComponent_PJog)
				{
					return new PJog(module as RalvaToComponent_PJog);
				}
				else if (module is Component_PJogExternal)
				{
					return new PJog(module as Component_PJogExternal);
				}
				return null;
			}
			UIElement IComponentVisitor<UIElement>.Visit(Component_Encoder module)
			{
				return new Encoder(module);
			}
			UIElement IComponentVisitor<UIElement>.Visit(Component_Info module)
			{
				if (module is Component_MotorInfo)
				{
                    // Motor info gets the motor data view with the default margin. Every other
                    // info component gets the generic Info view.
                    return new MotorData(module as Component_MotorInfo) { Margin = new Thickness(DefaultSizes.MarginValue) };
				}
				return new Info(module);
			}

			UIElement IComponentVisitor<UIElement>.Visit(Component_State module)
			{
				return null;
			}

			UIElement IComponentVisitor<UIElement>.Visit(Component_Setup module)
			{
				// Inside a host the setup page is wrapped in a ScrollViewer with automatic scroll
				// bars. Without a host the bare page is returned.
				var page = new Jalvador.DrivesLib.Views.BasicSetup.BasicSetupPage(module);
				if (this._host != null)
				{
					return new System.Windows.Controls.ScrollViewer()
					{
						HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
						VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
						Content = page
					};
				}
				else
				{
					return page;
				}
			}

            UIElement IComponentVisitor<UIElement>.Visit(Component_Scope module)
            {
                // The scope view gets the factory singleton, not a new factory.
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
		}
		#endregion

		IconCreator _iconCreator = new IconCreator();
		/// <summary>
		/// A new visitor is created on every call because the host can differ between calls.
		/// </summary>
		public UIElement CreateView(DriveComponent module, IDevicePageHostControl host)
		{
			return module.AcceptModuleVisitor(new ViewCreator(host));
		}

		public ResourceKey GetIcon(DriveComponent module)
		{
			// Reuses the shared icon visitor, since icon lookup does not depend on a host.
			return module.AcceptModuleVisitor(_iconCreator);
		}
	}
}
