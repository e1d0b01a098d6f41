using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using System;
using System.Collections.Generic;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Connection settings for none
    /// </summary>
    public class ConnectionSettingsVoid : ConnectionSettings
    {
        /// <summary>
        /// Initialise the settings.
        /// </summary>
        private ConnectionSettingsVoid()
        {
        }


        #region ConnectionSettings - Virtual Overrides 
        /// <summary>
        /// Is communications port creation supported:
        /// </summary>
        public override bool CanCreateCommsPort
        {
            // A connection with no settings cannot open a port, so callers that check this before
            // calling CreateCommsPort avoid its exception.
            get { return false; }
        }

        /// <summary>
        /// Create a communications port.
        /// </summary>
        /// <param name="comm">The comms port</param>
        /// <param name="context">The context to set to.</param>
        public override void CreateCommsPort(CommunicationsPort comm, ICommunicationsContext context)
        {
            // This always throws; it is reached only when a caller ignores CanCreateCommsPort.
            throw new ApplicationException(StringTable.ErrUnsupportedConnectionType);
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
        /// <returns>Dictionary of the data.</returns>
        public override Dictionary<string, string> ToDictionary()
        {
            // No settings are saved for this type, so the result is always an empty dictionary.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            return dict;
        }

        /// <summary>
        /// Return description of this connection.
        /// </summary>
        public override string Description
        {
            get { return StringTable.StrNoConnectionDefined; }
        }

        /// <summary>
        /// Return description of this connection without the type string (i.e. PCI, Serial, TCP)
        /// </summary>
        public override string DescriptionNoType
        {
            get { return StringTable.StrNoConnectionDefined; }
        }

        /// <summary>
        /// Return the connection type.
        /// </summary>
        public override ConnectionType ConnectionType
        {
            get { return ConnectionType.Type; }
        }

        /// <summary>
        /// Get maximum attempts for connection
        /// </summary>
        public override uint MaxConnectionAttempts
        {
            // Only one connection attempt is reported, and assignments are ignored.
            get { return 1; }
            // not settable, changing it has no effect
            set { }
        }
        #endregion

        #region Object - Overrides
        /// <summary>
        /// Equals compares objects of this type.
        /// </summary>
        /// <param name="obj">The object to check against.</param>
        /// <returns>
        /// <b>true</b> If the two objects are equal. 
        /// <br/><b>false</b> If the two objects are not equal.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Any two instances of this class compare equal because it carries no settings, so
            // only the type check decides the result.
            ConnectionSettingsVoid x = obj as ConnectionSettingsVoid;
            if (x == null) { return false; }
            return true;
        }

        /// <summary>
        /// Get the hashcode.
        /// </summary>
        /// <returns>The hashcode of object.</returns>
        public override int GetHashCode()
        {
            return 0;
        }
        #endregion

        #region Singleton
        /// <summary>
        /// The singleton instance of this class.
        /// </summary>
        public static ConnectionSettingsVoid Instance
        {
            get { return _instance; }
        }
        /// <summary>
        /// The constructor is private, so this field holds the only instance of the class.
        /// </summary>
        private static ConnectionSettingsVoid _instance = new ConnectionSettingsVoid();

        #endregion
    }

    /// <summary>
    /// Connection settings for Serial.
    /// </summary>
    public class ConnectionSettingsSerial : ConnectionSettings
    {
        /// <summary>
        /// Initialise the serial settings to default values.
        /// </summary>
        public ConnectionSettingsSerial()
        {
            LoadDefaults();
        }

        /// <summary>
        /// Load the defaults.
        /// </summary>
        public void LoadDefaults()
        {
            // These defaults apply to every new instance, including the one built by
            // CreateFromParams before its fields are replaced.
            Port = "COM1";
            PortMode = PortMode_t.normal;
        }

        #region Properties

        /// <summary>
        /// Get/Set the Port.
        /// </summary>
        public string Port
        {
            get;
            set;
        }

        /// <summary>
        /// Get/Set the PortMode.
        /// </summary>
        public PortMode_t PortMode
        {
            get;
            set;
        }
        #endregion

        #region Keys
        /// <summary>
        /// The settings that applies.
        /// </summary>
        protected enum Keys
        {
            Port,
            PortMode
        };

        #endregion

        #region Factories
        /// <summary>
        /// Try parse.
        /// </summary>
        /// <typeparam name="T">Enum type.</typeparam>
        /// <param name="str">String to parse.</param>
        /// <param name="value">The value on conversion, if successful.</param>
        /// <returns><b>true</b> If the conversion is successful, <b>false</b> if not.</returns>
        public static bool TryParse<T>(string str, out T value)
        {
            try
            {
                // Enum.Parse is case-sensitive here and also accepts a numeric string, so "5"
                // parses even if no named member has that value; any exception, including a null
                // string, is turned into a false result.
                value = (T)Enum.Parse(typeof(T), str);
                return true;
            }
            catch (Exception)
            {
                // On failure the out value is the enum default, which callers must not use because
                // the false result signals the error.
                value = default(T);
                return false;
            }
        }

        /// <summary>
        /// Create settings from a dictionary.
        /// </summary>
        /// <param name="src">The dictionary.</param>
        /// <returns>The settings.</returns>
        public static ConnectionSettingsSerial CreateFrom(Dictionary<string, string> src)
        {
            string userDescription;
            // The user description is optional in stored settings, so a missing entry becomes an
            // empty string instead of an error.
            if (!src.TryGetValue(_keyUserDescription, out userDescription))
            {
                userDescription = string.Empty;
            }
            string strPort;
            // Keys are looked up by the enum member name, so renaming a Keys member changes the
            // stored key and older saved settings would no longer load.
            if (!src.TryGetValue(Keys.Port.ToString(), out strPort))
            {
                throw new ApplicationException(string.Format(StringTable.ErrSettingXMissing, Keys.Port));
            }
            string strPortMode;
            if (!src.TryGetValue(Keys.PortMode.ToString(), out strPortMode))
            {
                throw new ApplicationException(string.Format(StringTable.ErrSettingXMissing, Keys.PortMode));
            }
            // Both required keys are checked for presence first; their values are then validated
            // in CreateFromParams.
            return CreateFromParams(strPort, strPortMode, userDescription);
        }

        /// <summary>
        /// Create settings from parameters.
        /// </summary>
        /// <param name="strPort">The port.</param>
        /// <param name="strPortMode">The port mode.</param>
        /// <param name="strUserDescription">User's description.</param>
        /// <returns>The settings.</returns>
        public static ConnectionSettingsSerial CreateFromParams(string strPort, string strPortMode, string strUserDescription)
        {
            // The new instance starts with the defaults from the constructor, and each field is
            // overwritten only after its value is validated, so an exception leaves no partly
            // filled settings to the caller.
            ConnectionSettingsSerial sets = new ConnectionSettingsSerial();
            // An empty port name is reported as missing rather than wrong, the same as when the
            // key is absent; a null string throws before this message is reached.
            if (strPort.Length == 0)
            {
                throw new ApplicationException(string.Format(StringTable.ErrSettingXMissing, Keys.Port));
            }
            sets.Port = strPort;
            PortMode_t mode;
            // The mode must be the name of a PortMode_t member, matching what ToDictionary writes
            // through PortMode.ToString(), so a saved dictionary loads back to the same mode.
            if (!TryParse<PortMode_t>(strPortMode, out mode))
            {
                throw new ApplicationException(string.Format(StringTable.ErrSettingXWrong, Keys.PortMode));
            }
            sets.PortMode = mode;
            sets.UserDescription = strUserDescription;
            return sets;
        }
        #endregion

        #region ConnectionSettings - Virtual Overrides 
        /// <summary>
        /// Create a communications port.
        /// </summary>
        /// <param name="comm">The comms port</param>
        /// <param name="context">The context to set to.</param>
        public override void CreateCommsPort(CommunicationsPort comm, ICommunicationsContext context)
        {
            // A false result from the port creation is turned into an exception, so callers only
            // need to handle exceptions.
            if (!comm.CreateRS232(Port, PortMode, context))
            {
                throw new ApplicationException(StringTable.ErrCreateSerialConnection);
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
        /// <returns>Dictionary of the data.</returns>
        public override Dictionary<string, string> ToDictionary()
        {
            // The base dictionary is filled first, so the keys added here must not clash with its
            // keys; Dictionary.Add throws on a duplicate key.
            Dictionary<string, string> dict = base.ToDictionary();
            dict.Add(Keys.Port.ToString(), Port);
            dict.Add(Keys.PortMode.ToString(), PortMode.ToString());
            return dict; ;
        }

        /// <summary>
        /// Return description of this connection.
        /// </summary>
        public override string Description
        {
            // The serial description shows the type and port only; the port mode appears only in
            // DescriptionNoType.
            get { return string.Format("{0},{1}", ConnectionType.Serial.ToString(), Port); }
        }

        /// <summary>
        /// Return description of this connection without the type string (i.e. PCI, Serial, TCP)
        /// </summary>
        public override string DescriptionNoType
        {
            // For example a port of COM1 at the default mode gives "COM1,BAUD_115200".
            get { return string.Format("{0},{1}", Port, PortMode); }
        }

        /// <summary>
        /// Return the connection type.
        /// </summary>
        public override ConnectionType ConnectionType
        {
            get { return ConnectionType.Serial; }
        }

        /// <summary>
        /// Get maximum attempts for connection
        /// </summary>
        public override uint MaxConnectionAttempts
        {
            get { return 1; }
            // not settable, changing it has no effect
            set { }
        }
        #endregion

        #region Object - Overrides
        /// <summary>
        /// Equals compares objects of this type.
        /// </summary>
        /// <param name="obj">The object to check against.</param>
        /// <returns>
        /// <b>true</b> If the two objects are equal. 
        /// <br/><b>false</b> If the two objects are not equal.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Serial settings are equal when port and mode match; the user description is not
            // compared, so two entries that differ only in description count as the same
            // connection.
            ConnectionSettingsSerial x = obj as ConnectionSettingsSerial;
            if (x == null) { return false; }
            if (Port != x.Port) { return false; }
            if (PortMode != x.PortMode) { return false; }
            return true;
        }

        /// <summary>
        /// Get the hashcode.
        /// </summary>
        /// <returns>The hashcode of object.</returns>
        public override int GetHashCode()
        {
            return (Port, PortMode).GetHashCode();
        }
        #endregion
    }

    /// <summary>
    /// Connection settings for PCI
    /// </summary>
    public class ConnectionSettingsPCI : ConnectionSettings
    {
        /// <summary>
        /// Initialise the PCI settings to default values.
        /// </summary>
        public ConnectionSettingsPCI()
        {
            LoadDefaults();
        }

        /// <summary>
        /// Load the defaults.
        /// </summary>
        public void LoadDefaults()
        {
            BoardNumber = 0;
        }

        /// <summary>
        /// Get/Set the BoardNumber.
        /// </summary>
        public int BoardNumber
        {
            get;
            set;
        }

        /// <summary>
        /// The settings that applies.
        /// </summary>
        protected enum Keys
        {
            BoardNumber,
        };

        #region Factories       
        /// <summary>
        /// Create settings from a dictionary.
        /// </summary>
        /// <param name="src">The dictionary.</param>
        /// <returns>The settings.</returns>
        public static ConnectionSettingsPCI CreateFrom(Dictionary<string, string> src)
        {
            string userDescription;
            if (!src.TryGetValue(_keyUserDescription, out userDescription))
            {
                userDescription = string.Empty;
            }
            string strBoardNumber;
            if (!src.TryGetValue(Keys.BoardNumber.ToString(), out strBoardNumber))
            {
                throw new ApplicationException(string.Format(StringTable.ErrSettingXMissing, Keys.BoardNumber));
            }
            return CreateFromParams(strBoardNumber, userDescription);
        }

        /// <summary>
        /// Create settings from parameters.
        /// </summary>
        /// <param name="strBoardNumber">The board number.</param>
        /// <param name="strUserDescription">User's description.</param>
        /// <returns>The settings.</returns>
        public static ConnectionSettingsPCI CreateFromParams(string strBoardNumber, string strUserDescription)
        {
            ConnectionSettingsPCI sets = new ConnectionSettingsPCI();
            Int32 boardNumber;
            // The board number must parse as a 32-bit integer; Int32.TryParse accepts leading or
            // trailing spaces and a sign, so a negative number passes this check.
            if (!Int32.TryParse(strBoardNumber, out boardNumber))
            {
                throw new ApplicationException(string.Format(StringTable.ErrSettingXWrong, Keys.BoardNumber));
            }
            sets.BoardNumber = boardNumber;
            sets.UserDescription = strUserDescription;
            return sets;
        }
        #endregion

        #region ConnectionSettings - Virtual Overrides 
        /// <summary>
        /// Create a communications port.
        /// </summary>
        /// <param name="comm">The comms port</param>
        /// <param name="context">The context to set to.</param>
        public override void CreateCommsPort(CommunicationsPort comm, ICommunicationsContext context)
        {
            // The board number is passed through unchanged, so its range is decided by the
            // communications library.
            if (!comm.CreatePCI(BoardNumber, context))
            {
                throw new ApplicationException(StringTable.ErrCreatePciConnection);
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
        /// <returns>Dictionary of the data.</returns>
        public override Dictionary<string, string> ToDictionary()
        {
            Dictionary<string, string> dict = base.ToDictionary();
            // The number is written with the current culture's integer format, which
            // CreateFromParams reads back with Int32.TryParse.
            dict.Add(Keys.BoardNumber.ToString(), BoardNumber.ToString());
            return dict;
        }

        /// <summary>
        /// Return description of this connection.
        /// </summary>
        public override string Description
        {
            // For example board 0 gives "PCI,0".
            get { return string.Format("{0},{1}", ConnectionType.PCI.ToString(), BoardNumber.ToString()); }
        }

        /// <summary>
        /// Return description of this connection without the type string (i.e. PCI, Serial, TCP)
        /// </summary>
        public override string DescriptionNoType
        {
            get { return string.Format("{0}", BoardNumber.ToString()); }
        }

        /// <summary>
        /// Return the connection type.
        /// </summary>
        public override ConnectionType ConnectionType
        {
            get { return ConnectionType.PCI; }
        }

        /// <summary>
        /// Get maximum attempts for connection
        /// </summary>
        public override uint MaxConnectionAttempts
        {
            get { return 1; }
            // not settable, changing it has no effect
            set { }
        }
        #endregion

        #region Object - Overrides
        /// <summary>
        /// Equals compares objects of this type.
        /// </summary>
        /// <param name="obj">The object to check against.</param>
        /// <returns>
        /// <b>true</b> If the two objects are equal. 
        /// <br/><b>false</b> If the two objects are not equal.
        /// </returns>
        public override bool Equals(object obj)
        {
            ConnectionSettingsPCI x = obj as ConnectionSettingsPCI;
            if (x == null) { return false; }
            // Only the board number is compared; the user description does not affect equality.
            if (BoardNumber != x.BoardNumber) { return false; }
            return true;
        }

        /// <summary>
        /// Get the hashcode.
        /// </summary>
        /// <returns>The hashcode of object.</returns>
        public override int GetHashCode()
        {
            return BoardNumber.GetHashCode();
        }
        #endregion
    }

    /// <summary>
    /// Connection settings for USB
    /// </summary>
    public class ConnectionSettingsUSB : ConnectionSettings
    {
        /// <summary>
        /// Initialise the USB settings to default values.
        /// </summary>
        public ConnectionSettingsUSB()
        {
            LoadDefaults();
        }

        /// <summary>
        /// Load the defaults.
        /// </summary>
        public void LoadDefaults()
        {
            // The device id is kept as a string, so "0" and "00" are different ids for equality
            // and for saving.
            DeviceID = "0";
        }

        /// <summary>
        /// Get/Set the USB device id.
        /// </summary>
        public string DeviceID
        {
            get;
            set;
        }

        /// <summary>
        /// The settings that applies.
        /// </summary>
        protected enum Keys
        {
            DeviceID
        };

        #region Factories       
        /// <summary>
        /// Create settings from a dictionary.
        /// </summary>
        /// <param name="src">The dictionary.</param>
        /// <returns>The settings.</returns>
        public static ConnectionSettingsUSB CreateFrom(Dictionary<string, string> src)
        {
            string userDescription;
            // As for the other connection types, a missing user description loads as an empty
            // string.
            if (!src.TryGetValue(_keyUserDescription, out userDescription))
            {
                userDescription = string.Empty;
            }
            string strNodeID;
            if (!src.TryGetValue(Keys.DeviceID.ToString(), out strNodeID))
            {
                throw new ApplicationException(string.Format(StringTable.ErrSettingXMissing, Keys.DeviceID));
            }
            return CreateFromParams(strNodeID, userDescription);
        }

        /// <summary>
        /// Create settings from parameters.
        /// </summary>
        /// <param name="strDeviceID">String of the USB device id.</param>
        /// <param name="strUserDescription">User description.</param>
        /// <returns>The settings.</returns>
        public static ConnectionSettingsUSB CreateFromParams(string strDeviceID, string strUserDescription)
        {
            ConnectionSettingsUSB sets = new ConnectionSettingsUSB();
            // Only emptiness is checked; any non-empty text is accepted as a device id.
            if (strDeviceID.Length == 0)
            {
                throw new ApplicationException(string.Format(StringTable.ErrSettingXWrong, Keys.DeviceID));
            }
            sets.DeviceID = strDeviceID;
            sets.UserDescription = strUserDescription;
            return sets;
        }
        #endregion

        #region ConnectionSettings - Virtual Overrides 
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
        /// <returns>Dictionary of the data.</returns>
        public override Dictionary<string, string> ToDictionary()
        {
            Dictionary<string, string> dict = base.ToDictionary();
            dict.Add(Keys.DeviceID.ToString(), DeviceID);
            return dict;
        }

        /// <summary>
        /// Return description of this connection.
        /// </summary>
        public override string Description
        {
            // For example the default id gives "USB,0".
            get { return string.Format("{0},{1}", ConnectionType.USB.ToString(), DeviceID.ToString()); }
        }

        /// <summary>
        /// Return description of this connection without the type string (i.e. PCI, Serial, TCP)
        /// </summary>
        public override string DescriptionNoType
        {
            get { return string.Format("{0}", DeviceID.ToString()); }
        }

        /// <summary>
        /// Return the connection type.
        /// </summary>
        public override ConnectionType ConnectionType
        {
            get { return ConnectionType.USB; }
        }

        /// <summary>
        /// Get maximum attempts for connection
        /// </summary>
        public override uint MaxConnectionAttempts
        {
            get { return 1; }
            // not settable, changing it has no effect
            set { }
        }
        #endregion

        #region Object - Overrides
        /// <summary>
        /// Equals compares objects of this type.
        /// </summary>
        /// <param name="obj">The object to check against.</param>
        /// <returns>
        /// <b>true</b> If the two objects are equal. 
        /// <br/><b>false</b> If the two objects are not equal.
        /// </returns>
        public override bool Equals(object obj)
        {
            ConnectionSettingsUSB x = obj as ConnectionSettingsUSB;
            if (x == null) { return false; }
            // Ids are compared as ordinal strings, so the comparison is case-sensitive.
            if (DeviceID != x.DeviceID) { return false; }
            return true;
        }

        /// <summary>
        /// Get the hashcode.
        /// </summary>
        /// <returns>The hashcode of object.</returns>
        public override int GetHashCode()
        {
            return DeviceID?.GetHashCode() ?? 0;
        }
        #endregion
    }

    /// <summary>
    /// Connection settings for FINS
    /// </summary>
    public class ConnectionSettingsFINS : ConnectionSettings
    {
        /// <summary>
        /// Initialise the FINS settings to default values.
        /// </summary>
        public ConnectionSettingsFINS()
        {
            LoadDefaults();
        }

        /// <summary>
        /// Load the defaults.
        /// </summary>
        public void LoadDefaults()
        {
            // These defaults are used by the constructor, so every instance starts with them
            // before a factory overwrites the fields.
            IP = "192.168.0.250";
            Port = 23;
            Address = 0;
        }

        /// <summary>
        /// Get/Set the ip address.
        /// </summary>
        public string IP
        {
            get;
            set;
        }
        /// <summary>
        /// Get/Set the ip port.
        /// </summary>
        public short Port
        {
            // The port is a signed 16-bit value, so only numbers up to 32767 can be held or
            // loaded.
            get;
            set;
        }
        /// <summary>
        /// Get/Set the address.
        /// </summary>
        public byte Address
        {
            // The address is a single byte, so it ranges from 0 to 255.
            get;
            set;
        }
        /// <summary>
        /// The settings that applies.
        /// </summary>
        protected enum Keys
        {
            IP,
            Port,
            Address
        };

        #region Factories
        /// <summary>
        /// Create settings from a dictionary.
        /// </summary>
        /// <param name="src">The dictionary.</param>
        /// <returns>The settings.</returns>
        public static ConnectionSettingsFINS CreateFrom(Dictionary<string, string> src)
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
            string strAddress;
            if (!src.TryGetValue(Keys.Address.ToString(), out strAddress))
            {
                throw new ApplicationException(string.Format(StringTable.ErrSettingXMissing, Keys.Address));
            }
            return CreateFromParams(strIP, strPort, strAddress, userDescription);
        }

        /// <summary>
        /// Create settings from parameters.
        /// </summary>
        /// <param name="strIP">The ip address.</param>
        /// <param name="strPort">The port.</param>
        /// <param name="strAddres">The FINS address.</param>
        /// <param name="strUserDescription">User's description.</param>
        /// <returns>The settings.</returns>
        public static ConnectionSettingsFINS CreateFromParams(string strIP, string strPort, string strAddres, string strUserDescription)
        {
            ConnectionSettingsFINS sets = new ConnectionSettingsFINS();
            // Only an empty address string is rejected here; the text is not checked as an IP
            // address before it is stored.
            if (strIP.Length == 0)
            {
                throw new ApplicationException(string.Format(StringTable.ErrSettingXWrong, Keys.IP));
            }
            sets.IP = strIP;
            Int16 port;
            // Int16.TryParse rejects text outside the range from -32768 to 32767, and such a port
            // is reported as a wrong setting.
            if (!Int16.TryParse(strPort, out port))
            {
                throw new ApplicationException(string.Format(StringTable.ErrSettingXWrong, Keys.Port));
            }
            sets.Port = port;
            Byte address;
            // Byte.TryParse rejects negative values and values above 255.
            if (!Byte.TryParse(strAddres, out address))
            {
                throw new ApplicationException(string.Format(StringTable.ErrSettingXWrong, Keys.Address));
            }
            sets.Address = address;
            sets.UserDescription = strUserDescription;
            return sets;
        }
        #endregion

        #region ConnectionSettings - Virtual Overrides 
        /// <summary>
        /// Create a communications port.
        /// </summary>
        /// <param name="comm">The comms port</param>
        /// <param name="context">The context to set to.</param>
        public override void CreateCommsPort(CommunicationsPort comm, ICommunicationsContext context)
        {
            // IP, port and address are passed together; a false result becomes an exception, as
            // for the other port types.
            if (!comm.CreateFINS(IP, Port, Address, context))
            {
                throw new ApplicationException(StringTable.ErrCreateFinsConnection);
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
        /// <returns>Dictionary of the data.</returns>
        public override Dictionary<string, string> ToDictionary()
        {
            Dictionary<string, string> dict = base.ToDictionary();
            // The three FINS keys are added after the base keys and are read back by CreateFrom
            // under the same enum names.
            dict.Add(Keys.IP.ToString(), IP);
            dict.Add(Keys.Port.ToString(), Port.ToString());
            dict.Add(Keys.Address.ToString(), Address.ToString());
            return dict; ;
        }

        /// <summary>
        /// Return description of this connection.
        /// </summary>
        public override string Description
        {
            get { return string.Format("{0},{1}", ConnectionType.FINS.ToString(), IP); }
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
            get { return ConnectionType.FINS; }
        }

        /// <summary>
        /// Get maximum attempts for connection
        /// </summary>
        public override uint MaxConnectionAttempts
        {
            get { return 1; }
            // not settable, changing it has no effect
            set { }
        }
        #endregion

        #region Object - Overrides
        /// <summary>
        /// Equals compares objects of this type.
        /// </summary>
        /// <param name="obj">The object to check against.</param>
        /// <returns>
        /// <b>true</b> If the two objects are equal. 
        /// <br/><b>false</b> If the two objects are not equal.
        /// </returns>
        public override bool Equals(object obj)
        {
            ConnectionSettingsFINS x = obj as ConnectionSettingsFINS;
            if (x == null) { return false; }
            // FINS settings are equal when IP, port and address all match; the IP is compared as
            // text, so different spellings of the same address count as different.
            if (IP != x.IP) { return false; }
            if (Port != x.Port) { return false; }
            if (Address != x.Address) { return false; }
            return true;
        }

        /// <summary>
        /// Get the hashcode.
        /// </summary>
        /// <returns>The hashcode of object.</returns>
        public override int GetHashCode()
        {
            return (IP, Port, Address).GetHashCode();
        }
        #endregion
    }

}
