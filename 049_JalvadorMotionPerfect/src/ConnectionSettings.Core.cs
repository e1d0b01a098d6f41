using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Base of the connection settings: what a controller connection is made with. Each kind
    /// (serial, Ethernet, PCI, USB, FINS, simulator, external) creates its own port on a
    /// CommunicationsPort; the settings travel as a dictionary, as XML (the solution file) and as a
    /// string (the work history, the other AppDomains).
    /// </summary>
    public abstract class ConnectionSettings : IConnectionSettings
    {
        /// <summary>
        /// Key of the connection type in the dictionary.
        /// </summary>
        protected const string _keyConnectionType = "ConnectionType";
        /// <summary>
        /// Key of the user's description in the dictionary.
        /// </summary>
        protected const string _keyUserDescription = "UserDescription";
        /// <summary>
        /// Name of the XML element that holds the settings.
        /// </summary>
        public const string XmlElementName = "Connection";

        /// <summary>
        /// Initialise the timeouts to the communications defaults.
        /// </summary>
        protected ConnectionSettings()
        {
            UserDescription = string.Empty;
            TimeoutConnect = CommunicationsPort.DefaultConnectTimeoutMilliSeconds;
            TimeoutCommand = CommunicationsPort.DefaultCommandTimeoutMilliSeconds;
            TimeoutData = CommunicationsPort.DefaultPollTimeoutMilliSeconds;
        }

        #region Properties
        /// <summary>
        /// Get/Set the user's description.
        /// </summary>
        public string UserDescription
        {
            get { return _userDescription; }
            set
            {
                if (_userDescription != value)
                {
                    _userDescription = value;
                    NotifyPropertyChanged(nameof(UserDescription));
                }
            }
        }
        private string _userDescription;

        /// <summary>
        /// Get/Set the connect timeout (ms).
        /// </summary>
        public int TimeoutConnect
        {
            get { return _timeoutConnect; }
            set
            {
                if (_timeoutConnect != value)
                {
                    _timeoutConnect = value;
                    NotifyPropertyChanged(nameof(TimeoutConnect));
                }
            }
        }
        private int _timeoutConnect;

        /// <summary>
        /// Get/Set the command timeout (ms).
        /// </summary>
        public int TimeoutCommand
        {
            get { return _timeoutCommand; }
            set
            {
                if (_timeoutCommand != value)
                {
                    _timeoutCommand = value;
                    NotifyPropertyChanged(nameof(TimeoutCommand));
                }
            }
        }
        private int _timeoutCommand;

        /// <summary>
        /// Get/Set the data timeout (ms).
        /// </summary>
        public int TimeoutData
        {
            get { return _timeoutData; }
            set
            {
                if (_timeoutData != value)
                {
                    _timeoutData = value;
                    NotifyPropertyChanged(nameof(TimeoutData));
                }
            }
        }
        private int _timeoutData;

        /// <summary>
        /// Raised when a setting changes, so views bound to the settings follow.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Virtual
        /// <summary>
        /// Is communications port creation supported.
        /// </summary>
        public virtual bool CanCreateCommsPort
        {
            get { return true; }
        }

        /// <summary>
        /// Create a communications port. A kind that opens no port of its own (USB has no
        /// override) is not supported for connecting.
        /// </summary>
        public virtual void CreateCommsPort(CommunicationsPort comm, ICommunicationsContext context)
        {
            throw new ApplicationException(StringTable.ErrConnectionTypeUnsupported);
        }

        /// <summary>
        /// Prepare communications port (before it is created).
        /// </summary>
        public abstract void PrepareCommsPort();

        /// <summary>
        /// Get dictionary of data: the type and the user's description; each kind adds its keys.
        /// </summary>
        public virtual Dictionary<string, string> ToDictionary()
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add(_keyConnectionType, ConnectionType.ToString());
            dict.Add(_keyUserDescription, UserDescription ?? string.Empty);
            return dict;
        }

        /// <summary>
        /// Return description of this connection.
        /// </summary>
        public abstract string Description { get; }

        /// <summary>
        /// Return description of this connection without the type string (i.e. PCI, Serial, TCP)
        /// </summary>
        public abstract string DescriptionNoType { get; }

        /// <summary>
        /// Return the connection type.
        /// </summary>
        public abstract ConnectionType ConnectionType { get; }

        /// <summary>
        /// Get maximum attempts for connection
        /// </summary>
        public abstract uint MaxConnectionAttempts { get; set; }
        #endregion

        #region Factories
        /// <summary>
        /// Create settings from a dictionary; the type key chooses the kind. A dictionary without
        /// a type (what the void settings write) gives the void settings.
        /// </summary>
        public static ConnectionSettings CreateFrom(Dictionary<string, string> src)
        {
            if (src == null)
            {
                throw new ArgumentNullException("src");
            }
            string strType;
            if (!src.TryGetValue(_keyConnectionType, out strType))
            {
                return ConnectionSettingsVoid.Instance;
            }
            ConnectionType type;
            if (!Enum.TryParse(strType, out type))
            {
                throw new ApplicationException(string.Format(StringTable.ErrSettingXWrong, _keyConnectionType));
            }
            switch (type)
            {
                case ConnectionType.Type:
                    return ConnectionSettingsVoid.Instance;
                case ConnectionType.Serial:
                    return ConnectionSettingsSerial.CreateFrom(src);
                case ConnectionType.Ethernet:
                    return ConnectionSettingsEthernet.CreateFrom(src);
                case ConnectionType.USB:
                    return ConnectionSettingsUSB.CreateFrom(src);
                case ConnectionType.PCI:
                    return ConnectionSettingsPCI.CreateFrom(src);
                case ConnectionType.FINS:
                    return ConnectionSettingsFINS.CreateFrom(src);
                case ConnectionType.Simulator:
                    return ConnectionSettingsSimulator.CreateFrom(src);
                case ConnectionType.External:
                    return ConnectionSettingsExternal.CreateFrom(src);
                default:
                    throw new ApplicationException(StringTable.ErrUnsupportedConnectionType);
            }
        }

        /// <summary>
        /// Create settings from the XML element that SaveAsXml writes.
        /// </summary>
        public static ConnectionSettings CreateFromXml(XElement xe)
        {
            if (xe == null)
            {
                throw new ArgumentNullException("xe");
            }
            return CreateFrom(xe.Attributes().ToDictionary(xa => xa.Name.LocalName, xa => xa.Value));
        }

        /// <summary>
        /// Create settings from the string that ToString gives; null or empty gives null, a string
        /// that is no settings throws ApplicationException.
        /// </summary>
        public static ConnectionSettings CreateFromString(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }
            XElement xe;
            try
            {
                xe = XElement.Parse(str);
            }
            catch (XmlException ex)
            {
                throw new ApplicationException(ex.Message, ex);
            }
            return CreateFromXml(xe);
        }
        #endregion

        #region Serialisation
        /// <summary>
        /// Save the settings as an XML element (one attribute per dictionary entry).
        /// </summary>
        public XElement SaveAsXml()
        {
            return new XElement(XmlElementName,
                from kv in ToDictionary() select new XAttribute(kv.Key, kv.Value ?? string.Empty));
        }

        /// <summary>
        /// The settings as a string, read back by CreateFromString.
        /// </summary>
        public override string ToString()
        {
            return SaveAsXml().ToString(SaveOptions.DisableFormatting);
        }
        #endregion
    }
}
