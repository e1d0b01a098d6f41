/*
 * Keeps a shared list of gateways and hands them out with reference counts. A request for a
 * factory and configuration already in the list returns that gateway with one more reference
 * instead of opening another. CloseGateway and Dispose drop references. The manager also holds the
 * single registered device page host and raises a change notification when it changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Modules.Views;

namespace Jalvador.RemoteDeviceLib.Models
{
	public class RemoteDeviceManager : NotifyPropertyChangedBase, IRemoteDeviceManager
	{
		private ObservableCollectionEx<IRemoteDeviceGateway> _gateways = new ObservableCollectionEx<IRemoteDeviceGateway>();
		private IDevicePageHostControl _pageHost;

		public void Dispose()
		{
			foreach (var gw in _gateways)
				((IRefCountedObject)gw).RemoveRef();
			_gateways.Clear();
		}

		public IEnumerable<IRemoteDeviceGateway> Gateways { get { return _gateways; } }

		public IRemoteDeviceGateway OpenGateway(IRemoteDeviceGatewayFactory factory, string configuration, bool open, ICommunicationsContext context)
		{
			// Reuse needs both the factory that made the gateway and the exact configuration
			// string, so the same configuration through a different factory gives a separate
			// gateway.
			IRemoteDeviceGateway result = _gateways.FirstOrDefault(g => factory.IsFactoryOf(g) && g.Configuration == configuration);
			if (result == null)
			{
				result = factory.Create(_gateways); // the factory will add the gateway to collection
				// An empty or null configuration leaves the new gateway created but not opened; it
				// still gets a reference below.
				if (!string.IsNullOrEmpty(configuration))
				{
					try
					{
						result.Open(configuration, open, context);
					}
					catch (Exception ex)
					{
						Logger.LogMessage(LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.SystemStack);
						// When opening fails, the new gateway is disposed before the exception is
						// rethrown, so the caller never receives a reference to it.
						result.Dispose();
						throw ExceptionExtensions.PreserveStack(ex);
					}
				}
			}

			((IRefCountedObject)result).AddRef();

			return result;
		}
		public void CloseGateway(IRemoteDeviceGateway gateway)
		{
			((IRefCountedObject)gateway).RemoveRef();
		}
		public IDevicePageHostControl PageHost
		{
			get { return _pageHost; }
			private set
			{
				if (_pageHost != value)
				{
					_pageHost = value;
					NotifyPropertyChanged("PageHost");
				}
			}
		}

		public void RegisterPageHost(IDevicePageHostControl host)
		{
			PageHost = host;
		}

		public void UnregisterPageHost(IDevicePageHostControl host)
		{
			// Only the host that is currently registered can clear itself, so a late unregister
			// from a replaced host leaves the newer host in place.
			if (PageHost == host)
				PageHost = null;
		}
	}
}
