/*
 * Wraps one drive component of a module as a view item. The display name comes from the component,
 * views and icons come from the shared view factory, and XML load and save pass the component to
 * the remote device deserializer and serializer.
 */
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.DrivesLib.Models;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Modules.Views;

namespace Jalvador.RemoteDeviceLib.Models
{
	class RemoteDevicePluginComponent : NotifyPropertyChangedBase, IRemoteDeviceComponent
	{
		private Module _module;
		private DriveComponent _component;
		private Jalvador.DrivesLib.Views.IViewFactory _viewFactory;
		private string _gatewayConfiguration;
		private System.Windows.ResourceKey _icon;
		private uint _deviceAddress;

		public RemoteDevicePluginComponent(Module module, DriveComponent component, Jalvador.DrivesLib.Views.IViewFactory viewFactory, string gatewayConfiguration, uint addres)
		{
			_module = module;
			_component = component;
			_viewFactory = viewFactory;
			_gatewayConfiguration = gatewayConfiguration;
			_deviceAddress = addres;
		}

		/// <summary>
		/// Only drops references; members that read _component, _module or _viewFactory cannot be
		/// used afterwards.
		/// </summary>
		public void Dispose()
		{
			_module = null;
			_component = null;
			_viewFactory = null;
		}

		public string DisplayName { get { return _component.DisplayName; } }

		/// <summary>
		/// The icon is asked from the view factory and cached. With no factory, or when the factory
		/// returns null, the fixed sub-options icon is returned, and a null result means the
		/// factory is asked again next time.
		/// </summary>
		public System.Windows.ResourceKey Icon { get { return _icon ?? (_viewFactory != null ? (_icon = _viewFactory.GetIcon(_component)) : null) ?? SharedLibrary.Themes.IconSet.SubOptions_16; } }

		public string Path
		{
			get
			{
				// With configuration cfg, address 5, module Axis and component Tuning, this gives
				// cfg\5\Axis\Tuning.
				return $"{_gatewayConfiguration}\\{_deviceAddress}\\{_module.DisplayName}\\{_component.DisplayName}";
			}
		}


		public System.Windows.UIElement CreateView(IDevicePageHostControl host)
		{
			return _viewFactory.CreateView(_component, host);
		}

		public void FromXml(XElement element)
		{
			var deser = new RemoteDeviceDeserializer(element);
			deser.Deserialize(_component);
		}

		public XElement ToXml(string elementName)
		{
			var ser = new RemoteDeviceSerializer(elementName);
			return ser.Serialize(_component);
		}
	}
}
