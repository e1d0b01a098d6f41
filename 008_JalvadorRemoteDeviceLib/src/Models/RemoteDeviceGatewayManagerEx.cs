/*
 * Registry of the gateway factories the application offers. The static constructor builds four
 * generic factories, one each for EtherCAT, offline file, Modbus TCP and Modbus RTU gateways. Each
 * factory wraps a delegate that constructs its gateway type, and registers it under a fixed string
 * id. Callers look factories up by id, or recover the id from a factory, for example to save and
 * restore which gateway was used. Each factory passes itself to the gateway it creates, so the
 * gateway can later raise OnGatewayOpen on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Jalvador.DrivesLib.Models;
using Jalvador.RemoteDeviceLib.Models.ModbusRTU;
using Jalvador.RemoteDeviceLib.Models.ModbusTCP;
using Jalvador.RemoteDeviceLib.Models.OfflineFile;
using Jalvador.RemoteDeviceLib.Models.PCEcat;
using Jalvador.RemoteDeviceLib.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.RemoteDeviceLib.Models
{
    /// <summary>
    /// Shared base for every gateway factory. RemoteDeviceGateway.RaiseGatewayOpen calls
    /// RaiseGatewayOpen here.
    /// </summary>
    abstract class RemoteDeviceGatewayFactory : NameAndIconInfoProviderBase, IRemoteDeviceGatewayFactory
    {
        public abstract IRemoteDeviceGateway Create(IList<IRemoteDeviceGateway> owner);
        public abstract bool IsFactoryOf(IRemoteDeviceGateway gateway);

        public event EventHandler<GatewayOpenEventArgs> OnGatewayOpen;
        protected RemoteDeviceGatewayFactory(string displayName, ResourceKey icon)
            : base(displayName, icon)
        {
        }

        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        public void RaiseGatewayOpen(RemoteDeviceGateway gateway, uint vendorId, uint productId)
        {
            if (OnGatewayOpen != null)
                OnGatewayOpen(this, new GatewayOpenEventArgs(gateway, vendorId, productId));
        }
    }

    /// <summary>
    /// T fixes both the gateway type that the delegate builds and the type that IsFactoryOf
    /// accepts.
    /// </summary>
    class RemoteDeviceGatewayFactoryImpl<T> : RemoteDeviceGatewayFactory where T:RemoteDeviceGateway
    {
        private Func<IList<IRemoteDeviceGateway>, RemoteDeviceGatewayFactory, T> _creator;

        public RemoteDeviceGatewayFactoryImpl(string displayName, ResourceKey icon, Func<IList<IRemoteDeviceGateway>, RemoteDeviceGatewayFactory, T > creator)
            : base(displayName, icon)
        {
            _creator = creator;
        }

        public override IRemoteDeviceGateway Create(IList<IRemoteDeviceGateway> owner)
        {
            // Passes itself as the factory argument, so the new gateway reports openings to this
            // instance.
            return _creator(owner, this);
        }

        public override bool IsFactoryOf(IRemoteDeviceGateway gateway)
        {
            // Needs an exact type match, so a gateway whose type derives from T is not claimed.
            return gateway.GetType() == typeof(T);
        }
    }

    public static class RemoteDeviceGatewayManager
    {
        #region Static members
        /// <summary>
        /// The only writes happen in the static constructor, so the set of ids is fixed once the
        /// class is initialized.
        /// </summary>
        private static Dictionary<string, IRemoteDeviceGatewayFactory> _factories = new Dictionary<string, IRemoteDeviceGatewayFactory>();
        public static IEnumerable<IRemoteDeviceGatewayFactory> Factories
        {
            get { return _factories.Values; }
        }

        private const string s_keyPCEcat = "PCEcat";
        private const string s_keyFile = "File";
        private const string s_keyModbusTCP = "ModbusTCP";
        private const string s_keyModbusRTU = "ModbusRTU";

        private static IRemoteDeviceGatewayFactory _factoryPCEcat;
        private static IRemoteDeviceGatewayFactory _factoryOfflineFile;
        private static RemoteDeviceGatewayFactory _factoryModbus;
        private static RemoteDeviceGatewayFactory _factoryModbusRTU;

        /// <summary>
        /// Runs once, before the first member of the class is used.
        /// </summary>
        static RemoteDeviceGatewayManager()
        {
            _factoryPCEcat = new RemoteDeviceGatewayFactoryImpl<PCEcatRemoteDeviceGateway>(
                        "EtherCAT", IconSet.Ethercat_16,
                        (IList<IRemoteDeviceGateway> owner, RemoteDeviceGatewayFactory factory) => { return new PCEcatRemoteDeviceGateway(owner, factory); });

            _factoryOfflineFile = new RemoteDeviceGatewayFactoryImpl<OfflineFileRemoteDeviceGateway>(
                        Resources.StrOffline, IconSet.File,
                        (IList<IRemoteDeviceGateway> owner, RemoteDeviceGatewayFactory factory) => { return new OfflineFileRemoteDeviceGateway(owner, factory); });
            
            _factoryModbus = new RemoteDeviceGatewayFactoryImpl<ModbusTCPDeviceGateway>(
                        "EoE", IconSet.Port_16,
                        (IList<IRemoteDeviceGateway> owner, RemoteDeviceGatewayFactory factory) => { return new ModbusTCPDeviceGateway(owner, factory); });

            _factoryModbusRTU = new RemoteDeviceGatewayFactoryImpl<ModbusRTUDeviceGateway>(
                        "USB", IconSet.Port_16,
                        (IList<IRemoteDeviceGateway> owner, RemoteDeviceGatewayFactory factory) => { return new ModbusRTUDeviceGateway(owner, factory); });

            _factories[s_keyPCEcat] = _factoryPCEcat;
            _factories[s_keyFile] = _factoryOfflineFile;
            _factories[s_keyModbusTCP] = _factoryModbus;
            _factories[s_keyModbusRTU] = _factoryModbusRTU;
        }
        #endregion

        public static IRemoteDeviceGatewayFactory FactoryPCEcat
        {
            get { return _factories[s_keyPCEcat]; }
        }

        public static IRemoteDeviceGatewayFactory FactoryOfflineFile
        {
            get { return _factories[s_keyFile]; }
        }

        /// <summary>
        /// Reads the field rather than the dictionary. Both hold the same instance, because the
        /// dictionary is filled from these fields and never written again.
        /// </summary>
        public static IRemoteDeviceGatewayFactory FactoryModbus
        {
            get { return _factoryModbus ; }
        }


        public static IRemoteDeviceGatewayFactory FactoryModbusRTU
        {
            get { return _factoryModbusRTU; }
        }

        /// <summary>
        /// Returns null for an unknown id. A null id makes Dictionary.ContainsKey throw
        /// ArgumentNullException.
        /// </summary>
        public static IRemoteDeviceGatewayFactory FindFactory(string id)
        {
            if (!_factories.ContainsKey(id)) return null;
            return _factories[id];
        }

        public static string GetFactoryId(IRemoteDeviceGatewayFactory factory)
        {
            // The interface == operator compares references. A factory that is not registered
            // matches nothing, so the default pair is returned and its Key is null.
            return _factories.FirstOrDefault(v => v.Value == factory).Key;
        }
    }
}
