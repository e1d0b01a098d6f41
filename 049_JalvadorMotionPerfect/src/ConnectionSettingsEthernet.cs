using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using System;
using System.Collections.Generic;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Connection settings for Ethernet (TCP: the command line port and the remote port).
    /// </summary>
    public class ConnectionSettingsEthernet : ConnectionSettings
    {
        /// <summary>
        /// Default controller address.
        /// </summary>
        public const string DefaultIP = "192.168.0.250";
        /// <summary>
        /// Default command line port.
        /// </summary>
        public const ushort DefaultPort = 23;
        /// <summary>
        /// Default remote port.
        /// </summary>
        public const ushort DefaultRemotePort = 3240;
        /// <summary>
        /// Default keep-alive timeout (ms).
        /// </summary>
        public const uint DefaultKeepAliveTimeout = 500;

        /// <summary>
        /// Initialise the Ethernet settings to default values.
        /// </summary>
        public ConnectionSettingsEthernet()
        {
            LoadDefaults();
        }

        /// <summary>
        /// Load the defaults.
        /// </summary>
        public void LoadDefaults()
        {
            IP = DefaultIP;
            Port = DefaultPort;
            RemotePort = DefaultRemotePort;
            KeepAliveTimeout = DefaultKeepAliveTimeout;
            Naggle = false;
            ConnectionAttempts = 1;
        }

        #region Properties
        /// <summary>
        /// Get/Set the ip address (or host name).
        /// </summary>
        public string IP
        {
            get;
            set;
        }
        /// <summary>
        /// Get/Set the command line port.
        /// </summary>
        public ushort Port
        {
            get;
            set;
        }
        /// <summary>
        /// Get/Set the remote port.
        /// </summary>
        public ushort RemotePort
        {
            get;
            set;
        }
        /// <summary>
        /// Get/Set the keep-alive timeout (ms).
        /// </summary>
        public uint KeepAliveTimeout
        {
            get;
            set;
        }
        /// <summary>
        /// Get/Set the Naggle algorithm use.
        /// </summary>
        public bool Naggle
        {
            get;
            set;
        }
        /// <summary>
        /// Get/Set the connection attempts.
        /// </summary>
        public uint ConnectionAttempts
        {
            get;
            set;
        }
        #endregion

        #region Keys
        /// <summary>
        /// The settings that applies (public: callers read the IP of the dictionary by it).
        /// </summary>
        public enum Keys
        {
            IP,
            Port,
            RemotePort,
            KeepAliveTimeout,
            Naggle,
            ConnectionAttempts
        };
        #endregion

        #region Factories
        /// <summary>
        /// Create settings from a dictionary.
        /// </summary>
        public static ConnectionSettingsEthernet CreateFrom(Dictionary<string, string> src)
        {
            string userDescription;
            if (!src.TryGetValue(_keyUserDescription, out userDescription))
            {
                userDescription = string.Empty;
            }
            string strIP;
            if (!src.TryGetValue(Keys.IP.ToString(), out strIP))
            {
                throw new ApplicationException(string.Format(StringTable.ErrSettingXMissing, Keys.IP));
            }
            string strPort;
            if (!src.TryGetValue(Keys.Port.ToString(), out strPort))
            {
                throw new ApplicationException(string.Format(StringTable.ErrSettingXMissing, Keys.Port));
            }
            string strRemotePort;
            if (!src.TryGetValue(Keys.RemotePort.ToString(), out strRemotePort))
            {
                throw new ApplicationException(string.Format(StringTable.ErrSettingXMissing, Keys.RemotePort));
            }
            // the other keys are optional: missing ones keep their defaults
            string strKeepAlive, strNaggle, strAttempts;
            src.TryGetValue(Keys.KeepAliveTimeout.ToString(), out strKeepAlive);
            src.TryGetValue(Keys.Naggle.ToString(), out strNaggle);
            src.TryGetValue(Keys.ConnectionAttempts.ToString(), out strAttempts);
            return CreateFromParams(strIP, strPort, strRemotePort, strKeepAlive, strNaggle, strAttempts, userDescription);
        }

        /// <summary>
        /// Create settings from parameters; an empty keep-alive, Naggle or attempts string keeps
        /// the default.
        /// </summary>
        public static ConnectionSettingsEthernet CreateFromParams(string strIP, string strPort, string strRemotePort,
            string strKeepAliveTimeout, string strNaggle, string strConnectionAttempts, string strUserDescription)
        {
            ConnectionSettingsEthernet sets = new ConnectionSettingsEthernet();
            if (string.IsNullOrEmpty(strIP))
            {
                throw new ApplicationException(string.Format(StringTable.ErrSettingXWrong, Keys.IP));
            }
            sets.IP = strIP;
            ushort port;
            if (!ushort.TryParse(strPort, out port) || port == 0)
            {
                throw new ApplicationException(string.Format(StringTable.ErrSettingXWrong, Keys.Port));
            }
            sets.Port = port;
            ushort remotePort;
            if (!ushort.TryParse(strRemotePort, out remotePort) || remotePort == 0)
            {
                throw new ApplicationException(string.Format(StringTable.ErrSettingXWrong, Keys.RemotePort));
            }
            sets.RemotePort = remotePort;
            if (!string.IsNullOrEmpty(strKeepAliveTimeout))
            {
                uint keepAlive;
                if (!uint.TryParse(strKeepAliveTimeout, out keepAlive))
                {
                    throw new ApplicationException(string.Format(StringTable.ErrSettingXWrong, Keys.KeepAliveTimeout));
                }
                sets.KeepAliveTimeout = keepAlive;
            }
            if (!string.IsNullOrEmpty(strNaggle))
            {
                bool naggle;
                if (!bool.TryParse(strNaggle, out naggle))
                {
                    throw new ApplicationException(string.Format(StringTable.ErrSettingXWrong, Keys.Naggle));
                }
                sets.Naggle = naggle;
            }
            if (!string.IsNullOrEmpty(strConnectionAttempts))
            {
                uint attempts;
                if (!uint.TryParse(strConnectionAttempts, out attempts) || attempts == 0)
                {
                    throw new ApplicationException(string.Format(StringTable.ErrSettingXWrong, Keys.ConnectionAttempts));
                }
                sets.ConnectionAttempts = attempts;
            }
            sets.UserDescription = strUserDescription ?? string.Empty;
            return sets;
        }
        #endregion

        #region ConnectionSettings - Virtual Overrides
        /// <summary>
        /// Create a communications port: 017's TCP port on the address and the two ports.
        /// </summary>
        public override void CreateCommsPort(CommunicationsPort comm, ICommunicationsContext context)
        {
            // 017 keeps the port numbers in a short and reads them back unsigned
            if (!comm.CreateTCP(IP, unchecked((short)Port), unchecked((short)RemotePort), KeepAliveTimeout, TimeoutConnect, Naggle, context))
            {
                throw new ApplicationException(StringTable.ErrCreateTcpConnection);
            }
        }
        /// <summary>
        /// Prepare communications port.
        /// </summary>
        public override void PrepareCommsPort()
        {
        }
        #endregion

        #region Properties - Virtual Overrides
        /// <summary>
        /// Get dictionary of data.
        /// </summary>
        public override Dictionary<string, string> ToDictionary()
        {
            Dictionary<string, string> dict = base.ToDictionary();
            dict.Add(Keys.IP.ToString(), IP);
            dict.Add(Keys.Port.ToString(), Port.ToString());
            dict.Add(Keys.RemotePort.ToString(), RemotePort.ToString());
            dict.Add(Keys.KeepAliveTimeout.ToString(), KeepAliveTimeout.ToString());
            dict.Add(Keys.Naggle.ToString(), Naggle.ToString());
            dict.Add(Keys.ConnectionAttempts.ToString(), ConnectionAttempts.ToString());
            return dict;
        }

        /// <summary>
        /// Return description of this connection.
        /// </summary>
        public override string Description
        {
            get { return string.Format("{0},{1}", ConnectionType.Ethernet.ToString(), IP); }
        }

        /// <summary>
        /// Return description of this connection without the type string (i.e. PCI, Serial, TCP)
        /// </summary>
        public override string DescriptionNoType
        {
            get { return string.Format("{0},{1}", IP, Port); }
        }

        /// <summary>
        /// Return the connection type.
        /// </summary>
        public override ConnectionType ConnectionType
        {
            get { return ConnectionType.Ethernet; }
        }

        /// <summary>
        /// Get/Set maximum attempts for connection
        /// </summary>
        public override uint MaxConnectionAttempts
        {
            get { return ConnectionAttempts; }
            set { ConnectionAttempts = value; }
        }
        #endregion

        #region Object - Overrides
        /// <summary>
        /// Ethernet settings are equal when the address and both ports match.
        /// </summary>
        public override bool Equals(object obj)
        {
            ConnectionSettingsEthernet x = obj as ConnectionSettingsEthernet;
            if (x == null || x.GetType() != GetType()) { return false; }
            if (IP != x.IP) { return false; }
            if (Port != x.Port) { return false; }
            if (RemotePort != x.RemotePort) { return false; }
            return true;
        }

        /// <summary>
        /// Get the hashcode.
        /// </summary>
        public override int GetHashCode()
        {
            return (IP, Port, RemotePort).GetHashCode();
        }
        #endregion
    }
}
