/*
 * Maps a device's vendor id, product id and gateway to the factory that builds its plugin.
 * Factories sit in a static list, and a lookup takes the first registered factory whose
 * CanCreatePlugin accepts all three, so registration order decides between overlapping factories.
 * The generic implementation accepts only its own ids on gateways made by its gateway factory, and
 * it hands creation to a supplied function. The children enumerator gives the firmware wizard the
 * drives of every plugin on a gateway that shares one vendor and product id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jalvador.DrivesLib.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.RemoteDeviceLib.Models
{
	public class RemoteDevicePluginFactoryRegistry
	{
		static List<RemoteDevicePluginFactory> _factories = new List<RemoteDevicePluginFactory>();

		/// <summary>
		/// Duplicates are kept; each UnregisterFactory call removes one occurrence.
		/// </summary>
		public static void RegisterFactory(RemoteDevicePluginFactory factory)
		{
			_factories.Add(factory);
		}

		public static void UnregisterFactory(RemoteDevicePluginFactory factory)
		{
			_factories.Remove(factory);
		}

		public static bool CanCreatePlugin(uint vid, uint pid, IRemoteDeviceGateway gateway)
		{
			var factory = FindFactory(vid, pid, gateway);
			// Returns false when no registered factory accepts the ids and gateway.
			if (factory == null) return false;
			return factory.CanCreatePlugin(vid, pid, gateway);
		}

		public static IRemoteDevice CreatePlugin(uint vid, uint pid, uint pos, IRemoteDeviceGateway gateway, IDataLink dataLink, IDriveControl gatewayControl, Jalvador.CommunicationsLibrary.ICommunicationsContext context)
		{
			var factory = FindFactory(vid, pid, gateway);
			if (factory != null)
				return factory.CreatePlugin(vid, pid, pos, gateway, dataLink, gatewayControl, context);
			// Null means no registered factory matched.
			return null;
		}

		public static RemoteDevicePluginFactory FindFactory(uint vid, uint pid, IRemoteDeviceGateway gateway)
		{
			return _factories.FirstOrDefault(f => f.CanCreatePlugin(vid, pid, gateway));
		}


		public static IEnumerable<RemoteDevicePluginFactory> EnumFactories()
		{
			return _factories;
		}
	}
	public abstract class RemoteDevicePluginFactory : INameAndIconInfoProvider, INotifyPropertyChanged, IDisposable
	{
		public abstract string DisplayName { get; }
		public abstract System.Windows.ResourceKey Icon { get; }
		public abstract uint VendorID { get; }
		public abstract uint ProductID { get; }

		public abstract bool CanCreatePlugin(uint vendorId, uint productId, IRemoteDeviceGateway gateway);

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(String propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public abstract IRemoteDevice CreatePlugin(uint vendorId, uint productId, uint address, IRemoteDeviceGateway gateway, IDataLink dataLink, IDriveControl gatewayControl, Jalvador.CommunicationsLibrary.ICommunicationsContext context);

		public void Dispose()
		{

		}
	}

	public class RemoteDevicePluginFactoryImpl<T> : RemoteDevicePluginFactory where T : IRemoteDevice
	{
		private uint _vendorId;
		private uint _productId;
		private string _productName;
		private System.Windows.ResourceKey _icon;
		private IRemoteDeviceGatewayFactory _gatewayFactory;
		private Func<uint, uint, uint, IRemoteDeviceGateway, IDataLink, IDriveControl, Jalvador.CommunicationsLibrary.ICommunicationsContext, IRemoteDevice> _creator;


		public RemoteDevicePluginFactoryImpl(uint vendorId, uint productId, string productName, System.Windows.ResourceKey icon, IRemoteDeviceGatewayFactory gatewayFactory, Func<uint, uint, uint, IRemoteDeviceGateway, IDataLink, IDriveControl, Jalvador.CommunicationsLibrary.ICommunicationsContext, IRemoteDevice> creator)
		{
			this._vendorId = vendorId;
			this._productId = productId;
			this._productName = productName;
			this._icon = icon;
			this._gatewayFactory = gatewayFactory;
			this._creator = creator;
		}

		public override bool CanCreatePlugin(uint vendorId, uint productId, IRemoteDeviceGateway gateway)
		{
			// The gateway must come from the gateway factory given to the constructor, so matching
			// ids on another kind of gateway are refused.
			return _vendorId == vendorId && _productId == productId && _gatewayFactory.IsFactoryOf(gateway);
		}

		public override IRemoteDevice CreatePlugin(uint vendorId, uint productId, uint address, IRemoteDeviceGateway gateway, IDataLink dataLink, IDriveControl gatewayControl, Jalvador.CommunicationsLibrary.ICommunicationsContext context)
		{
			// The arguments go to the creator unchanged; the ids are not checked again here.
			return _creator(vendorId, productId, address, gateway, dataLink, gatewayControl, context);
		}

		public override string DisplayName => _productName;

		public override System.Windows.ResourceKey Icon => _icon;

		public override uint VendorID => _vendorId;

		public override uint ProductID => _productId;
	}

	public class GatewayChildrenEnumerator
	{
		uint _vid;
		uint _pid;
		IRemoteDeviceGateway _gateway;
		public GatewayChildrenEnumerator(IRemoteDeviceGateway gateway, uint vid, uint pid)
		{
			_vid = vid;
			_pid = pid;
			_gateway = gateway;
		}

		public IEnumerable<Drive> EnumSaveDevices()
		{
			if (_gateway != null)
			{
				// Only devices that are RemoteDevicePlugin instances count. The list is built at
				// call time with ToList, so later changes to the gateway's devices do not show in
				// it.
				return _gateway.Devices.Where(d => d.VendorId == _vid && d.ProductId == _pid && d is RemoteDevicePlugin).Select(sameDevice => (sameDevice as RemoteDevicePlugin).Device).ToList();
			}
			// With no gateway, the result is empty.
			return Enumerable.Empty<Drive>();
		}
	}
}
