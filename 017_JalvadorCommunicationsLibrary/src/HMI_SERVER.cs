/*
 * Builds HMI_SERVER controller commands for HMI editor events, client and server status queries,
 * page activation, connection-timeout polling and file-transfer control. Each one is sent through
 * the inherited Command.Execute with the caller's queue and context, and its success flag is
 * passed back. Numeric status replies are parsed as integers. The client-list reply is split into
 * lines and decoded by HmiClientData.FromString into records that compare by value. A static
 * support table, read only by IsSupported, ties named functions to minimum server and client
 * versions, and any name missing from it counts as supported.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Net;

namespace Jalvador.CommunicationsLibrary
{
    public class HMI_SERVER : Command
    {
        /// <summary>
        /// Event codes for the HMI_SERVER(2,...) command. The values are powers of two;
        /// ExecuteActivatePageOnDevice sends code 32, which has no name here.
        /// </summary>
        public enum HMI_EDITOR_EVENT_t
        {
            HMI_FILE_CHANGED = 1,
            REQUEST_TGI_FILE = 2,
            TGI_FILE_CHANGED = 4,
            FIRMWARE_CHANGED = 8,
            POLL_TIMEOUT_ENABLE = 16
        };

        /// <summary>
        /// Item codes placed after the 3 in HMI_SERVER(3,item,...) client-status queries.
        /// </summary>
        public enum HMI_CLIENT_STATUS_t
        {
            HMI_CLIENT_STARTUP = 0,
            HMI_CLIENT_CURRENT_PAGE = 1
        };

        /// <summary>
        /// Item codes placed after the 1 in HMI_SERVER(1,item) server-status queries. The
        /// client-list query sends item 4, which is outside this enum.
        /// </summary>
        public enum HMI_SERVER_STATUS_t
        {
            HMI_SERVER_ERROR_NUMBER = 0,
            HMI_SERVER_ERROR_STRING,
            HMI_SERVER_ERROR_PROGRAM,
            HMI_SERVER_ERROR_PROCESS
        };


        public const int PlatformWindowsCE = 1;
        public const int PlatformWindowsDesktop = 2;
        public const int PlatformLinuxD = 3;
        public const int PlatformLinuxE1 = 4;
        public const int PlatformLinuxF1 = 5;
        public const int PlatformLinuxH = 6;
        public const int PlatformLinuxE2 = 7;
        public const int PlatformLinuxE3 = 8;
        public const int PlatformAndroid = 9;
        public const int PlatformLinuxF2 = 10;

        /// <summary>
        /// A client's platform as the controller reports it (HmiClientData.platform), by the numbers above
        /// (other platforms keep their numbers without a name here).
        /// </summary>
        public enum HmiPlatform
        {
            WindowsCE = PlatformWindowsCE,
            DesktopPC = PlatformWindowsDesktop
        }

        /// <summary>
        /// One row of the support table: a function name, optional leading argument values that
        /// must match, and the lowest server and client versions that carry the function. A null
        /// MinClientVersion sets no client limit.
        /// </summary>
        private class FunctionSupport
        {
            public string Name;
            public object[] Args;
            public double MinServerVersion;
            public Version MinClientVersion;

            public FunctionSupport(string name, double servVer, Version clientVer, params object[] args)
            {
                Name = name;
                MinServerVersion = servVer;
                MinClientVersion = clientVer;
                Args = args;
            }
        }

        /// <summary>
        /// Read only by IsSupported. Its single entry makes ExecuteHmiConnectionTimeoutPoll need
        /// client 1.20.1 or later and a server version of at least 0.0. The entry lists no args, so
        /// the args given to IsSupported never rule it out.
        /// </summary>
        private static FunctionSupport[] s_FunctionSupportInfo = new FunctionSupport[]
        {
            new FunctionSupport("ExecuteHmiConnectionTimeoutPoll", 0.0, new Version(1, 20, 1)),
        };

        /// <summary>
        /// One connected HMI client, decoded from a line of the client-list reply. Two records are
        /// equal only when every field matches.
        /// </summary>
        public class HmiClientData : ICloneable, IEquatable<HmiClientData>
        {
            public short session;                           // Session ID number (positive or negative)
            public Version version;                     // Client version number
            public IPAddress address;                       // Client IP address
            public int platform;                            // Client platform
            public double osVersion;                        // OS Version
            public Size dimensions;                           // Client display dimensions
            /// <summary>
            /// Raw fields 2 to 5 rejoined with ';' (address, version, platform, OS word,
            /// dimensions). The session number is left out.
            /// </summary>
            public string DeviceID;

            /// <summary>
            /// Parses session;version;address;platform;osword;dims with an optional trailing ':',
            /// and ignores any fields after the sixth. Returns null when there are fewer than six
            /// fields or when any parse throws; the exception message goes to Trace.
            /// </summary>
            public static HmiClientData FromString(string value)
            {
                string s = value.Trim();
                // An empty trimmed value has fewer than 6 fields, so null is returned.
                if (s.Length > 0 && s[s.Length - 1] == ':')
                {
                    s = s.Substring(0, s.Length - 1);
                }
                string[] parts = s.Split(new []{';'});
                if (parts.Length >= 6)
                {
                    try
                    {
                        short session = short.Parse(parts[0]);
                        // An unreadable version does not reject the line; it falls back to 0.0.
                        if (!Version.TryParse(parts[1], out var version))
                        {
                            version = new Version();
                        }

                        IPAddress ip = IPAddress.Parse(parts[2]);
                        int platform = int.Parse(parts[3]);
                        // The OS word is hex. Its low 16 bits are thousandths and its high 16 bits
                        // the whole part, so A01F4 gives 10 + 500/1000 = 10.5.
                        ulong size = ulong.Parse(parts[4], NumberStyles.AllowHexSpecifier);
                        double osVersion = (ushort) (size & 0xFFFF)/1000.0 + (ushort) ((size >> 16) & 0xFFFF);
                        // Dimensions are hex, with the width in the high 16 bits and the height in
                        // the low 16 bits: 032001E0 gives 800 by 480.
                        uint dim = uint.Parse(parts[5].Trim(), NumberStyles.HexNumber);
                        Size dimensions = new Size((ushort)((dim >> 16) & 0xFFFF), (ushort)(dim & 0xFFFF));
                        return new HmiClientData()
                        {
                            session = session,
                            version = version,
                            address = ip,
                            platform = platform,
                            osVersion = osVersion,
                            dimensions = dimensions,
                            DeviceID = parts[2] + ";" + parts[1] + ";" + parts[3] + ";" + parts[4] + ";" + parts[5]
                        };
                    }
                    catch(Exception e) 
                    {
                        Trace.WriteLine(e.Message);
                    }
                }
                return null;
            }

            /// <summary>
            /// Shallow copy: the clone shares the version and address objects with the original,
            /// and the remaining fields are copied as values.
            /// </summary>
            public HmiClientData Clone()
            {
                return (HmiClientData)MemberwiseClone();
            }

            object ICloneable.Clone()
            {
                return Clone();
            }

            /// <summary>
            /// XOR of the same fields that Equals compares, so equal records hash alike. A null
            /// address or DeviceID counts as 0.
            /// </summary>
            public override int GetHashCode()
            {
                return session.GetHashCode() ^ version.GetHashCode() ^ (address?.GetHashCode() ?? 0) ^ platform.GetHashCode() ^ osVersion.GetHashCode() ^ dimensions.GetHashCode() ^ (DeviceID?.GetHashCode() ?? 0);
            }

            public override bool Equals(object obj)
            {
                HmiClientData other = obj as HmiClientData;
                if (other == null)
                {
                    return false;
                }
                return Equals(other);
            }

            /// <summary>
            /// Compares field by field. Version and IPAddress are compared by value, not by
            /// reference.
            /// </summary>
            public bool Equals(HmiClientData other)
            {
                return session == other.session && version == other.version && Object.Equals(address, other.address) && platform == other.platform && osVersion == other.osVersion && dimensions == other.dimensions && string.Equals(DeviceID, other.DeviceID);
            }
        }

        /// <summary>
        /// These three overloads never send HMI_FILE_CHANGED; for that event they return true at
        /// once without touching the queue. ExecuteSetHmiFileEvent is the method that sends that
        /// code. Other events go out as HMI_SERVER(2,event).
        /// </summary>
        public static bool ExecuteSetHmiEditorEvent(CommandQueue commandQueue, HMI_EDITOR_EVENT_t hmiEvent, ICommunicationsContext context)
        {
            return hmiEvent == HMI_EDITOR_EVENT_t.HMI_FILE_CHANGED || Execute(commandQueue, string.Format("HMI_SERVER(2,{0})", (int)hmiEvent), context);
        }

        /// <summary>
        /// Same rule for HMI_FILE_CHANGED. Other events are sent with a quoted file name and the
        /// client address in its string form, also quoted.
        /// </summary>
        public static bool ExecuteSetHmiEditorEvent(CommandQueue commandQueue, HMI_EDITOR_EVENT_t hmiEvent, string fileName, IPAddress clientAddress, ICommunicationsContext context)
        {
            return hmiEvent == HMI_EDITOR_EVENT_t.HMI_FILE_CHANGED || Execute(commandQueue, string.Format("HMI_SERVER(2,{0},\"{1}\",\"{2}\")", (int)hmiEvent, fileName, clientAddress.ToString()), context);
        }

        /// <summary>
        /// Same rule for HMI_FILE_CHANGED. The integer value goes unquoted before the quoted client
        /// address; ExecuteHmiConnectionTimeoutPoll uses this form for a single device.
        /// </summary>
        public static bool ExecuteSetHmiEditorEvent(CommandQueue commandQueue, HMI_EDITOR_EVENT_t hmiEvent, int value, IPAddress clientAddress, ICommunicationsContext context)
        {
            return hmiEvent == HMI_EDITOR_EVENT_t.HMI_FILE_CHANGED || Execute(commandQueue, string.Format("HMI_SERVER(2,{0},{1},\"{2}\")", (int)hmiEvent, value, clientAddress.ToString()), context);
        }

        /// <summary>
        /// Sends HMI_SERVER(2,1) to report a changed HMI file.
        /// </summary>
        public static bool ExecuteSetHmiFileEvent(CommandQueue commandQueue, ProgramType_t programType, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("HMI_SERVER(2,{0})", (int)HMI_EDITOR_EVENT_t.HMI_FILE_CHANGED), context);
        }

        /// <summary>
        /// The trailing 0 asks for the numeric form of the item, while the string overload sends 1.
        /// A failed send sets value to 0 and returns false. A reply that is not an integer also
        /// returns false, and TryParse leaves value at 0.
        /// </summary>
        public static bool ExecuteGetHmiClientStatus(CommandQueue commandQueue, HMI_CLIENT_STATUS_t status, out int value, ICommunicationsContext context)
        {
            string s;
            if (!Execute(commandQueue, string.Format("HMI_SERVER(3,{0},0)", (int)status), out s, context))
            {
                value = 0;
                return false;
            }

            if (!int.TryParse(s, out value))
            {
                return false;
            }

            return true;
        }

        public static bool ExecuteGetHmiClientStatus(CommandQueue commandQueue, HMI_CLIENT_STATUS_t status, out string value, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("HMI_SERVER(3,{0},1)", (int)status), out value, context);
        }

        /// <summary>
        /// Same send-then-parse steps as the numeric client-status query. The numeric and string
        /// overloads send the identical command and differ only in whether the reply is parsed.
        /// </summary>
        public static bool ExecuteGetHmiServerStatus(CommandQueue commandQueue, HMI_SERVER_STATUS_t status, out int value, ICommunicationsContext context)
        {
            string s;
            if (!Execute(commandQueue, string.Format("HMI_SERVER(1,{0})", (int)status), out s, context))
            {
                value = 0;
                return false;
            }

            if (!int.TryParse(s, out value))
            {
                return false;
            }

            return true;
        }

        public static bool ExecuteGetHmiServerStatus(CommandQueue commandQueue, HMI_SERVER_STATUS_t status, out string value, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("HMI_SERVER(1,{0})", (int)status), out value, context);
        }

        /// <summary>
        /// Uses event code 32 with the quoted page name and the quoted device address.
        /// </summary>
        public static bool ExecuteActivatePageOnDevice(CommandQueue commandQueue, string pageName, IPAddress deviceIP, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("HMI_SERVER(2,32,\"{0}\",\"{1}\")", pageName, deviceIP.ToString()), context);
        }

        /// <summary>
        /// Each CR/NL-separated reply line that FromString accepts is added to the list, and lines
        /// it rejects are dropped without notice. If the send succeeds but no line parses, the
        /// method returns true with data still null, so callers must check for null rather than for
        /// an empty list.
        /// </summary>
        public static bool ExecuteGetHmiClientData(CommandQueue commandQueue, out List<HmiClientData> data, ICommunicationsContext context)
        {
            data = null;
            string s;
            if (!Execute(commandQueue, "?HMI_SERVER(1,4);", out s, context))
                {
                return false;
                }
            foreach (string line in s.Split(CommandData.split_ch_CR_NL, StringSplitOptions.RemoveEmptyEntries))
            {
                if (line.Length > 0)
                {
                    HmiClientData clientData = HmiClientData.FromString(line);
                    if (clientData != null)
                    {
                        if (data == null)
                        {
                            data = new List<HmiClientData>();
                        }
                        data.Add(clientData);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// With no address, the poll-timeout flag is sent without a client and the reply is
        /// discarded. With an address, the call goes through the value overload of
        /// ExecuteSetHmiEditorEvent. Enable is sent as -1 and disable as 0.
        /// </summary>
        public static bool ExecuteHmiConnectionTimeoutPoll(CommandQueue commandQueue, bool enable, IPAddress deviceIP, ICommunicationsContext context)
        {
            if (deviceIP == null)
            {
                if (!Execute(commandQueue, string.Format("HMI_SERVER(2,{0},{1})", (int)HMI_EDITOR_EVENT_t.POLL_TIMEOUT_ENABLE, enable ? -1 : 0), out var _, context))
                {
                    return false;
                }
            }
            else
            {
                return ExecuteSetHmiEditorEvent(commandQueue, HMI_EDITOR_EVENT_t.POLL_TIMEOUT_ENABLE, enable ? -1 : 0, deviceIP, context);
            }

            return true;
        }

        /// <summary>
        /// Scans the table for entries whose name matches ordinally. An entry whose args differ
        /// from the given ones, compared only over the shorter list, is skipped and the scan goes
        /// on. The first matching entry decides the result: the server must meet its minimum, and
        /// so must the client unless either client version is null. A name with no usable entry
        /// returns true. Example: client 1.20 checked against 1.20.1 gives false, because Version
        /// treats the missing build number as lower.
        /// </summary>
        public static bool IsSupported(double verServer, Version verClient, string functionName, params object[] args)
        {
            for (int lcv = 0; lcv < s_FunctionSupportInfo.Length; lcv++)
            {
                FunctionSupport support = s_FunctionSupportInfo[lcv];
                if (string.CompareOrdinal(functionName, support.Name) == 0)
                {
                    bool badargs = false;
                    if ((support.Args != null) && (args != null))
                    {
                        int count = Math.Min(support.Args.Length, args.Length);
                        for (int index = 0; index < count; index++)
                        {
                            if (!support.Args[index].Equals(args[index]))
                            {
                                badargs = true;
                                break;
                            }
                        }
                    }
                    if (!badargs)
                    {
                        return (support.MinServerVersion <= verServer) && ((support.MinClientVersion == null) || (verClient == null) || (support.MinClientVersion <= verClient));
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Sends HMI_SERVER(9,1). ExecuteReEnableFileTransfers sends the matching (9,0) to undo it.
        /// </summary>
        public static bool ExecuteAbortFileTransfers(CommandQueue commandQueue, ICommunicationsContext context)
        {
            return Execute(commandQueue, "HMI_SERVER(9,1)", context);
        }

        public static bool ExecuteReEnableFileTransfers(CommandQueue commandQueue, ICommunicationsContext context)
        {
            return Execute(commandQueue, "HMI_SERVER(9,0)", context);
        }

    }
}
