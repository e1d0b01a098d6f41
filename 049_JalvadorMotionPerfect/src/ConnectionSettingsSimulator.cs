using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.Simulator;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Connection settings for the MC400 simulator: a local TCP connection to a simulator process,
    /// which is started (with the settings as /key=value arguments) when none with these settings
    /// runs. The simulator tells its settings over its pipe (SimulatorProxy).
    /// </summary>
    public class ConnectionSettingsSimulator : ConnectionSettings
    {
        /// <summary>
        /// Default simulator address.
        /// </summary>
        public const string DefaultIP = "127.0.0.1";
        public const ushort DefaultPort = 23;
        public const ushort DefaultRemotePort = 3240;
        public const ushort DefaultIECPort = 41100;
        public const ushort DefaultHMIPort = 10000;
        public const ushort DefaultTextFileLoaderPort = 10001;
        public const ushort DefaultTextFileLoaderNPPort = 3241;
        /// <summary>
        /// The simulator needs a moment to start listening, so more than one attempt is made.
        /// </summary>
        public const uint DefaultConnectionAttempts = 3;

        /// <summary>
        /// Initialise the simulator settings to default values.
        /// </summary>
        public ConnectionSettingsSimulator()
        {
            LoadDefaults();
        }

        /// <summary>
        /// Load the defaults.
        /// </summary>
        public void LoadDefaults()
        {
            _ip = DefaultIP;
            Port = DefaultPort;
            RemotePort = DefaultRemotePort;
            IECPort = DefaultIECPort;
            HMIPort = DefaultHMIPort;
            TextFileLoaderPort = DefaultTextFileLoaderPort;
            TextFileLoaderNPPort = DefaultTextFileLoaderNPPort;
            _version = string.Empty;
            _pathToImage = string.Empty;
            ConnectionAttempts = DefaultConnectionAttempts;
            Naggle = false;
        }

        #region Properties
        string _ip;
        /// <summary>
        /// Get/Set the ip address of the simulator.
        /// </summary>
        public string IP
        {
            get { return _ip; }
            set { if (_ip != value) { _ip = value; NotifyPropertyChanged("IP"); } }
        }
        /// <summary>
        /// Get/Set the command line (MPE) port.
        /// </summary>
        public ushort Port { get; set; }
        /// <summary>
        /// Get/Set the remote port.
        /// </summary>
        public ushort RemotePort { get; set; }
        /// <summary>
        /// Get/Set the IEC port.
        /// </summary>
        public ushort IECPort { get; set; }
        /// <summary>
        /// Get/Set the HMI port.
        /// </summary>
        public ushort HMIPort { get; set; }
        /// <summary>
        /// Get/Set the text file loader port.
        /// </summary>
        public ushort TextFileLoaderPort { get; set; }
        /// <summary>
        /// Get/Set the text file loader (no protocol) port.
        /// </summary>
        public ushort TextFileLoaderNPPort { get; set; }
        /// <summary>
        /// Get/Set the Naggle algorithm use.
        /// </summary>
        public bool Naggle { get; set; }
        /// <summary>
        /// Get/Set the connection attempts.
        /// </summary>
        public uint ConnectionAttempts { get; set; }

        string _version;
        /// <summary>
        /// Get/Set the simulator version to run (empty: any, the latest to start).
        /// </summary>
        public string Version
        {
            get { return _version; }
            set { value = value ?? string.Empty; if (_version != value) { _version = value; NotifyPropertyChanged("Version"); } }
        }

        string _pathToImage;
        /// <summary>
        /// Get/Set the simulator executable to run (empty: chosen by version).
        /// </summary>
        public string PathToImage
        {
            get { return _pathToImage; }
            set { value = value ?? string.Empty; if (_pathToImage != value) { _pathToImage = value; NotifyPropertyChanged("PathToImage"); } }
        }
        #endregion

        #region Keys
        /// <summary>
        /// The settings that applies.
        /// </summary>
        protected enum Keys
        {
            IP,
            Port,
            RemotePort,
            IECPort,
            HMIPort,
            TextFileLoaderPort,
            TextFileLoaderNPPort,
            Version,
            PathToImage
        };
        #endregion

        #region Factories
        /// <summary>
        /// Create settings from a dictionary.
        /// </summary>
        public static ConnectionSettingsSimulator CreateFrom(Dictionary<string, string> src)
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
            string strIECPort, strHMIPort, strTFLPort, strTFLNPPort, strVersion, strPath;
            src.TryGetValue(Keys.IECPort.ToString(), out strIECPort);
            src.TryGetValue(Keys.HMIPort.ToString(), out strHMIPort);
            src.TryGetValue(Keys.TextFileLoaderPort.ToString(), out strTFLPort);
            src.TryGetValue(Keys.TextFileLoaderNPPort.ToString(), out strTFLNPPort);
            src.TryGetValue(Keys.Version.ToString(), out strVersion);
            src.TryGetValue(Keys.PathToImage.ToString(), out strPath);
            return CreateFromParams(strIP, strPort, strRemotePort, strIECPort, strHMIPort, strTFLPort, strTFLNPPort,
                strVersion, strPath, userDescription);
        }

        /// <summary>
        /// Create settings from parameters; an empty optional port keeps its default.
        /// </summary>
        public static ConnectionSettingsSimulator CreateFromParams(string strIP, string strPort, string strRemotePort,
            string strIECPort, string strHMIPort, string strTextFileLoaderPort, string strTextFileLoaderNPPort,
            string strVersion, string strPathToImage, string strUserDescription)
        {
            ConnectionSettingsSimulator sets = new ConnectionSettingsSimulator();
            IPAddress ip;
            if (string.IsNullOrEmpty(strIP) || !IPAddress.TryParse(strIP, out ip))
            {
                throw new ApplicationException(string.Format(StringTable.ErrSettingXWrong, Keys.IP));
            }
            sets.IP = strIP;
            sets.Port = ParsePort(strPort, Keys.Port, null);
            sets.RemotePort = ParsePort(strRemotePort, Keys.RemotePort, null);
            sets.IECPort = ParsePort(strIECPort, Keys.IECPort, DefaultIECPort);
            sets.HMIPort = ParsePort(strHMIPort, Keys.HMIPort, DefaultHMIPort);
            sets.TextFileLoaderPort = ParsePort(strTextFileLoaderPort, Keys.TextFileLoaderPort, DefaultTextFileLoaderPort);
            sets.TextFileLoaderNPPort = ParsePort(strTextFileLoaderNPPort, Keys.TextFileLoaderNPPort, DefaultTextFileLoaderNPPort);
            sets.Version = strVersion;
            sets.PathToImage = strPathToImage;
            sets.UserDescription = strUserDescription ?? string.Empty;
            return sets;
        }

        /// <summary>
        /// A port is 1..65535; an empty optional one gives its default.
        /// </summary>
        private static ushort ParsePort(string str, Keys key, ushort? defaultValue)
        {
            if (string.IsNullOrEmpty(str) && defaultValue.HasValue)
            {
                return defaultValue.Value;
            }
            ushort port;
            if (!ushort.TryParse(str, out port) || port == 0)
            {
                throw new ApplicationException(string.Format(StringTable.ErrSettingXWrong, key));
            }
            return port;
        }

        /// <summary>
        /// Create settings from what a running simulator tells over its pipe; with withVersion /
        /// withPath the version / executable of its process are taken too. Throws when the
        /// simulator's parameters could not be read.
        /// </summary>
        public static ConnectionSettingsSimulator CreateFromSimulator(SimulatorProxy sim, bool withVersion, bool withPath)
        {
            SimulatorParameters parameters = sim.SimulatorParameters;
            if (parameters == null)
            {
                throw new ApplicationException(StringTable.StrSimulatorExitedUnexpectedly);
            }
            ConnectionSettingsSimulator sets = new ConnectionSettingsSimulator();
            sets.ReadParameters(parameters);
            if ((withVersion || withPath) && sim.SimulatorProcess != null)
            {
                string path = sim.SimulatorProcess.MainModule.FileName;
                if (withPath)
                {
                    sets.PathToImage = path;
                }
                if (withVersion)
                {
                    sets.Version = FileVersionInfo.GetVersionInfo(path).FileVersion;
                }
            }
            return sets;
        }

        /// <summary>
        /// Settings for a new simulator instance beside the existing ones: the first local address
        /// (127.0.0.1, 127.0.0.2 ...) that none of them uses, with the default ports.
        /// </summary>
        public static ConnectionSettingsSimulator CreateNewInstanceSettings(IEnumerable<SimulatorParameters> existing,
            SimulatorInstallation installation, bool withVersion, bool withPath, uint connectionAttempts, bool naggle)
        {
            HashSet<string> used = new HashSet<string>(
                from p in existing ?? Enumerable.Empty<SimulatorParameters>()
                where p[SimulatorParameters.KeyIP] != null
                select p[SimulatorParameters.KeyIP].ToString());
            for (int host = 1; host < 255; host++)
            {
                string ip = "127.0.0." + host;
                if (!used.Contains(ip))
                {
                    ConnectionSettingsSimulator sets = new ConnectionSettingsSimulator();
                    sets.IP = ip;
                    sets.ConnectionAttempts = connectionAttempts;
                    sets.Naggle = naggle;
                    if (installation != null)
                    {
                        if (withVersion)
                        {
                            sets.Version = installation.Version;
                        }
                        if (withPath)
                        {
                            sets.PathToImage = installation.PathToImage;
                        }
                    }
                    return sets;
                }
            }
            return null;
        }
        #endregion

        #region Simulator parameters
        /// <summary>
        /// The parameters the simulator is started with (its /key=value arguments).
        /// </summary>
        public SimulatorParameters CreateParameters()
        {
            SimulatorParameters parameters = new SimulatorParameters();
            parameters[SimulatorParameters.KeyIP] = IPAddress.Parse(IP);
            parameters[SimulatorParameters.KeyMPEPort] = Port;
            parameters[SimulatorParameters.KeyRemotePort] = RemotePort;
            parameters[SimulatorParameters.KeyIECPort] = IECPort;
            parameters[SimulatorParameters.KeyHMIPort] = HMIPort;
            parameters[SimulatorParameters.KeyTextFileLoaderPort] = TextFileLoaderPort;
            parameters[SimulatorParameters.KeyTextFileLoaderNPPort] = TextFileLoaderNPPort;
            parameters[SimulatorParameters.KeyNaggle] = Naggle;
            return parameters;
        }

        /// <summary>
        /// Take the address and ports that the parameters hold.
        /// </summary>
        private void ReadParameters(SimulatorParameters parameters)
        {
            if (parameters[SimulatorParameters.KeyIP] != null) { IP = parameters[SimulatorParameters.KeyIP].ToString(); }
            if (parameters[SimulatorParameters.KeyMPEPort] != null) { Port = Convert.ToUInt16(parameters[SimulatorParameters.KeyMPEPort]); }
            if (parameters[SimulatorParameters.KeyRemotePort] != null) { RemotePort = Convert.ToUInt16(parameters[SimulatorParameters.KeyRemotePort]); }
            if (parameters[SimulatorParameters.KeyIECPort] != null) { IECPort = Convert.ToUInt16(parameters[SimulatorParameters.KeyIECPort]); }
            if (parameters[SimulatorParameters.KeyHMIPort] != null) { HMIPort = Convert.ToUInt16(parameters[SimulatorParameters.KeyHMIPort]); }
            if (parameters[SimulatorParameters.KeyTextFileLoaderPort] != null) { TextFileLoaderPort = Convert.ToUInt16(parameters[SimulatorParameters.KeyTextFileLoaderPort]); }
            if (parameters[SimulatorParameters.KeyTextFileLoaderNPPort] != null) { TextFileLoaderNPPort = Convert.ToUInt16(parameters[SimulatorParameters.KeyTextFileLoaderNPPort]); }
            if (parameters[SimulatorParameters.KeyNaggle] is bool) { Naggle = (bool)parameters[SimulatorParameters.KeyNaggle]; }
        }

        /// <summary>
        /// True when the other settings name the same simulator: same address and ports, and the
        /// same version / executable where both give one.
        /// </summary>
        public bool Match(ConnectionSettingsSimulator other)
        {
            if (other == null) { return false; }
            if (IP != other.IP || Port != other.Port || RemotePort != other.RemotePort) { return false; }
            if (!string.IsNullOrEmpty(Version) && !string.IsNullOrEmpty(other.Version) && Version != other.Version) { return false; }
            if (!string.IsNullOrEmpty(PathToImage) && !string.IsNullOrEmpty(other.PathToImage) &&
                !string.Equals(PathToImage, other.PathToImage, StringComparison.OrdinalIgnoreCase)) { return false; }
            return true;
        }

        /// <summary>
        /// Copy all settings from the other ones.
        /// </summary>
        public void CopyFrom(ConnectionSettingsSimulator other)
        {
            IP = other.IP;
            Port = other.Port;
            RemotePort = other.RemotePort;
            IECPort = other.IECPort;
            HMIPort = other.HMIPort;
            TextFileLoaderPort = other.TextFileLoaderPort;
            TextFileLoaderNPPort = other.TextFileLoaderNPPort;
            Naggle = other.Naggle;
            ConnectionAttempts = other.ConnectionAttempts;
            Version = other.Version;
            PathToImage = other.PathToImage;
            UserDescription = other.UserDescription;
        }
        #endregion

        #region ConnectionSettings - Virtual Overrides
        /// <summary>
        /// Create a communications port: 017's TCP port to the simulator.
        /// </summary>
        public override void CreateCommsPort(CommunicationsPort comm, ICommunicationsContext context)
        {
            if (!comm.CreateTCP(IP, unchecked((short)Port), unchecked((short)RemotePort), ConnectionSettingsEthernet.DefaultKeepAliveTimeout,
                TimeoutConnect, Naggle, context))
            {
                throw new ApplicationException(StringTable.ErrCreateTcpConnection);
            }
        }
        /// <summary>
        /// Prepare communications port: start the simulator unless one with these settings runs.
        /// </summary>
        public override void PrepareCommsPort()
        {
            using (SimulatorManager sm = new SimulatorManager())
            {
                sm.CheckOrRunSimulator(this);
            }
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
            dict.Add(Keys.IECPort.ToString(), IECPort.ToString());
            dict.Add(Keys.HMIPort.ToString(), HMIPort.ToString());
            dict.Add(Keys.TextFileLoaderPort.ToString(), TextFileLoaderPort.ToString());
            dict.Add(Keys.TextFileLoaderNPPort.ToString(), TextFileLoaderNPPort.ToString());
            dict.Add(Keys.Version.ToString(), Version);
            dict.Add(Keys.PathToImage.ToString(), PathToImage);
            return dict;
        }

        /// <summary>
        /// Return description of this connection.
        /// </summary>
        public override string Description
        {
            get { return string.Format("{0},{1}", ConnectionType.Simulator.ToString(), IP); }
        }

        /// <summary>
        /// Return description of this connection without the type string.
        /// </summary>
        public override string DescriptionNoType
        {
            get { return string.Format(StringTable.StrSimulatorOnIP, IP); }
        }

        /// <summary>
        /// Return the connection type.
        /// </summary>
        public override ConnectionType ConnectionType
        {
            get { return ConnectionType.Simulator; }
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
        /// Simulator settings are equal when they name the same simulator the same way.
        /// </summary>
        public override bool Equals(object obj)
        {
            ConnectionSettingsSimulator x = obj as ConnectionSettingsSimulator;
            if (x == null) { return false; }
            return IP == x.IP && Port == x.Port && RemotePort == x.RemotePort && Version == x.Version && PathToImage == x.PathToImage;
        }

        /// <summary>
        /// Get the hashcode.
        /// </summary>
        public override int GetHashCode()
        {
            return (IP, Port, RemotePort, Version, PathToImage).GetHashCode();
        }
        #endregion
    }
}
