/*
 * Builds ?ETHERCAT($function,args) command strings, sends them through a CommandQueue by way of
 * ExecuteLowLevel, and turns the reply lines into typed results: bus and slave states, device
 * lists, vendor and product lists, ESI and ESC values, profile data and CoE object details.
 * Parsing rests on static compiled regular expressions. Most formats exist in an older text layout
 * and in a newer one whose lines start with short prefixes. Profile parsing keeps a current
 * profile, and later PDO, CoE and IO lines attach to it. Assigning a profile's IOInfo then
 * reshapes a drive's axis types and PDO entries. Methods return false on failure, and several also
 * report it to the ICommunicationsContext through ReportError.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Jalvador.CommunicationsLibrary.Properties;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Classes for accessing the ETHERCAT commands on the controller
    /// </summary>
    public class ETHERCAT : Command
    {    
        #region Old Style Regular Expressions

        /// <summary>
        /// One axis item of a device line: a possibly negative axis number, optionally followed by
        /// :profile:mode, so both "4" and "4:2:9" match. It captures a_no, a_prof and a_mode, and
        /// a_all holds the whole item. It is pasted twice into each device pattern, and
        /// ExtractDevices also uses it alone to split an axes list into items.
        /// </summary>
        private static string s_regpartAxis = "(?'a_all'(?'a_no'-?\\d+)(?::(?'a_prof'\\d+):(?'a_mode'\\d+))?)";
        /// <summary>
        /// Old-style device line, in one of three forms. It can be "Error - text" or "Warning -
        /// text". Otherwise it is name:pos:alias:conf followed by a parenthesised part holding
        /// either an axes list or eight IO numbers, written as
        /// sdin:ndin/sdout:ndout/sain:nain/saout:naout. Those are the start and count of digital
        /// in, digital out, analogue in and analogue out. Text after the closing parenthesis is
        /// ignored. Example: "Drive:2:0:1(5)" gives name Drive, pos 2, alias 0, conf 1 and one axis
        /// 5.
        /// </summary>
        private static System.Text.RegularExpressions.Regex s_regDeviceInfoOld = new System.Text.RegularExpressions.Regex("^Error - (?'error'.+)$|^Warning - (?'warning'.+)$|^\\s*(?'name'[^:]+)\\s*:\\s*(?'pos'\\d+)\\s*:\\s*(?'alias'\\d+)\\s*:\\s*(?'conf'\\d+)\\s*\\((?:(?'axes'(?:" + s_regpartAxis + "(?:," + s_regpartAxis + ")*))|(?'io'(?'sdin'\\d+):(?'ndin'\\d+)/(?'sdout'\\d+):(?'ndout'\\d+)/(?'sain'\\d+):(?'nain'\\d+)/(?'saout'\\d+):(?'naout'\\d+)))\\).*$", System.Text.RegularExpressions.RegexOptions.Compiled);

        #endregion

        #region New Style Regular Expressions

        /// <summary>
        /// One IO range item start:count:type, three decimal numbers such as "0:8:0". Every slot in
        /// the list is optional, so "()" and "(,)" both match the range part.
        /// </summary>
        private static string s_regpartIORange = "(?'ior'\\d+:\\d+:\\d+)";
        /// <summary>
        /// New-style device line: "E:text", "W:text", or
        /// "D:vid,pid,pos,alias,conf,(axes),(ranges)". Here vid and pid may be negative and the
        /// axes list may be empty. The range part is pasted twice under the same group name ior, so
        /// every range lands in that one group's Captures. Example:
        /// "D:2,7,0,0,1,(0,1),(0:8:0,0:4:1)" gives two axes and two IO ranges.
        /// </summary>
        private static System.Text.RegularExpressions.Regex s_regDeviceInfoNew = new System.Text.RegularExpressions.Regex("^E:(?'error'.+)$|^W:(?'warning'.+)$|^D:(?'vid'-?\\d+),(?'pid'-?\\d+),(?'pos'\\d+),(?'alias'\\d+),(?'conf'\\d+),\\((?'axes'" + s_regpartAxis + "?(?:," + s_regpartAxis + ")*)\\),\\(" + s_regpartIORange + "?(?:," + s_regpartIORange + "?)*\\)$", System.Text.RegularExpressions.RegexOptions.Compiled);

        #endregion

        #region Regular Expressions common to New and Old styles

        /// <summary>
        /// Matches "name (0xhex)" lines case-insensitively. For example, "Widget 8 (0x1f)" gives
        /// name "Widget 8" and id 1f. The pattern has no end anchor, so text after the closing
        /// parenthesis is allowed.
        /// </summary>
        private static System.Text.RegularExpressions.Regex s_regNameIdList = new System.Text.RegularExpressions.Regex("^(?'name'.*)\\s+\\(0x(?'id'[\\da-f]+)\\)", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

        #endregion

        /// <summary>
        /// Old-style profile header: "vendor name (0x…), product name (0x…), axis type, (profile
        /// number)". It is case-insensitive, each id must have exactly eight hex digits, and the
        /// profile number may be negative. Example: "Vendor (0x00000002), Product (0x00000010), 0,
        /// (1)" gives vid 2, pid 16, axis type 0 and profile number 1.
        /// </summary>
        private static System.Text.RegularExpressions.Regex s_regProfileOld = new System.Text.RegularExpressions.Regex("^\\s*(?'vn'.*?)\\s*\\(0x(?'vid'[\\da-f]{8})\\),\\s*(?'pn'.*?)\\s*\\(0x(?'pid'[\\da-f]{8})\\),\\s*(?'at'\\d+),\\s*\\((?'prn'-?\\d+)\\)\\s*$", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

        // e.g. P:0,1690,0,1 or PU:520,389,(7,4037,8031,0,0,7),-1
        private static readonly string s_profilePatternBase = @"^{0}:(?'vid'-?\d+),(?'pid'-?\d+),((?'at'\d+)|(?'at'\([\d,]+\))),(?'prn'-?\d+)$";
        /// <summary>
        /// The base pattern's {0} becomes P here and PU for user products just below, so a header
        /// reads P:vid,pid,at,prn. The at field is either one number or a parenthesised list. A
        /// colon must follow straight after P, so PU: and PDO: lines never match this pattern.
        /// IgnoreCase also admits a lower-case p:.
        /// </summary>
        private static System.Text.RegularExpressions.Regex s_regProfileNew = new System.Text.RegularExpressions.Regex(String.Format(s_profilePatternBase, "P"), System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

        //User Defined Products
        private static System.Text.RegularExpressions.Regex s_regUserProfileNew = new System.Text.RegularExpressions.Regex(String.Format(s_profilePatternBase, "PU"), System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

        //EtherCAT_profile_print: line26: 01:  Inputs0 (Digital IO) (  8 bytes)
        private static System.Text.RegularExpressions.Regex s_regPDOLineOld = new System.Text.RegularExpressions.Regex(@"^(?'i'\d+):\s*(?'name'.*?)\s*\((?:(?'mbt'\w+),\s*)?(?'bl'\d+)\s*bytes\)\s*$", System.Text.RegularExpressions.RegexOptions.Compiled);
        /// <summary>
        /// New-style PDO line: PDO:d,i: name (optional protocol, n bytes), where d is 0 or 1.
        /// Example: "PDO:1,0: CTRL_WORD (CoE, 2 bytes)" gives d 1, index 0, name CTRL_WORD, mbt CoE
        /// and bl 2. The variant below without the word bytes adds a trailing ",axisoffset" field.
        /// </summary>
        private static System.Text.RegularExpressions.Regex s_regPDOLineNew = new System.Text.RegularExpressions.Regex(@"^PDO:(?'d'0|1),(?'i'\d+):\s*(?'name'.*?)\s*\((?:(?'mbt'\w+),\s*)?(?'bl'\d+)\s*bytes\)\s*$", System.Text.RegularExpressions.RegexOptions.Compiled);

        //PDO line with axis offset:
        //d  - PDO direction
        //i  - Index in profile
        //ao - Axis offset of pdo item
        private static System.Text.RegularExpressions.Regex s_regPDOLineNewWithAxisOffset = new System.Text.RegularExpressions.Regex(@"^PDO:(?'d'0|1),(?'i'\d+):\s*(?'name'.*?)\s*\((?:(?'mbt'\w+),\s*)?(?'bl'\d+)\s*\)\s*,(?'ao'[-\d]+)$", System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>
        /// A line matches when it begins "PDO:0,End of Data" or "PDO:1,End of Data", or when it
        /// ends in END_OF_DATA. The two alternatives are not grouped, so each carries only its own
        /// anchor.
        /// </summary>
        private static System.Text.RegularExpressions.Regex s_regPDOEndOfDataUser = new System.Text.RegularExpressions.Regex(@"^PDO:(?'d'0|1),(End of Data)|(END_OF_DATA)$", System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>
        /// Old-style CoE line: "0xindex : 0xsubindex (length) = 0xdata on state to state",
        /// case-insensitive. Index, subindex and data are hex and length is decimal. The two state
        /// words are captured as s1 and s2. Example: "0x6060:0x0 (1) = 0x8 on init to pre-op".
        /// </summary>
        private static System.Text.RegularExpressions.Regex s_regCoELineOld = new System.Text.RegularExpressions.Regex(@"^0x(?'i'[\da-f]+)\s*:\s*0x(?'si'[\da-f]+)\s*\(\s*(?'l'\d+)\s*\)\s*=\s*0x(?'d'[\da-f]+)\s+on\s+(?'s1'[^\s]+)\s+to\s+(?'s2'[^\s]+)\s*$", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
        /// <summary>
        /// New-style CoE line with all values decimal: COE:index,subindex,length,data,state.
        /// Example: "COE:24672,0,1,8,1" is index 0x6060, subindex 0, length 1, data 8, state 1. The
        /// user-defined form below has one more number before the data.
        /// </summary>
        private static System.Text.RegularExpressions.Regex s_regCoELineNew = new System.Text.RegularExpressions.Regex(@"^COE:(?'i'\d+)\s*,\s*(?'si'\d+)\s*,\s*(?'l'\d+)\s*,\s*(?'d'\d+)\s*,\s*(?'st'\d+)\s*$", System.Text.RegularExpressions.RegexOptions.Compiled);
        //Parse of COE user def lines
        private static System.Text.RegularExpressions.Regex s_regCoELineUserNew = new System.Text.RegularExpressions.Regex(@"^COE:(?'i'\d+)\s*,\s*(?'si'\d+)\s*,\s*(?'l'\d+)\s*,\s*(?'st0'\d+)\s*,\s*(?'d'\d+)\s*,\s*(?'st'\d+)\s*$", System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>
        /// Old-style IO summary, case-insensitive, e.g. "Num of Axes: 2, Dig Out: 8, Dig In: 8,
        /// Analogue Out: 0, Analogue In: 0". The fields come in the order axes, digital out,
        /// digital in, analogue out, analogue in; the new IO: form keeps the same order.
        /// </summary>
        private static System.Text.RegularExpressions.Regex s_regIOLineOld = new System.Text.RegularExpressions.Regex(@"^Num of Axes:\s*(?'ax'[\d]+)\s*,\s*Dig Out:\s*(?'do'[\d]+)\s*,\s*Dig In:\s*(?'di'[\d]+)\s*,\s*Analogue Out:\s*(?'ao'[\d]+)\s*,\s*Analogue In:\s*(?'ai'[\d]+)\s*$", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
        //IOLine: IO:3,2,0,1,4
        private static System.Text.RegularExpressions.Regex s_regIOLineNew = new System.Text.RegularExpressions.Regex(@"^IO:(?'ax'\d+)\s*,\s*(?'do'\d+)\s*,\s*(?'di'\d+)\s*,\s*(?'ao'\d+)\s*,\s*(?'ai'\d+)\s*$", System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>
        /// Prefixes of the two section headings in old-style profile text. ParseRawDataOld checks
        /// the start of each line against them to decide which PDO list the following entries go
        /// into.
        /// </summary>
        private static string s_sTxPDO = "Cyclic data objects output from the slave";
        /// <summary>
        /// A heading starting with this text sends later PDO lines to RxPDOEntries. The heading
        /// above sends them to TxPDOEntries.
        /// </summary>
        private static string s_sRxPDO = "Cyclic data objects input to slave";

        /// <summary>
        /// Shared name-to-type table. Both profile parsers use it to turn a PDO line's name into a
        /// PDOType_e. It is public and static, so every caller sees the one instance built during
        /// type initialisation.
        /// </summary>
        public static KnownPDOTypesDictionary s_KnownPDOTypes = new KnownPDOTypesDictionary();

        /// <summary>
        /// Runs once before the class is first used. The static field initialisers above, which
        /// build the regular expressions and the PDO table, have already run by then.
        /// </summary>
        static ETHERCAT()
        {
            InitKnownPDOs();
        }

        /// <summary>
        /// The ETHERCAT Function codes.
        /// </summary>
        public enum Functions
        {
            /// <summary>
            /// PrepareCommandString prints these values in hex with at least two digits after the
            /// $. So EC_INIT_PROTOCOL is sent as $00, EC_LED_WRITE as $C0, and the 0x100 range as
            /// three digits, e.g. EC_UC_RESET as $100.
            /// </summary>
            EC_INIT_PROTOCOL = 0x00,
            EC_CLOSE_PROTOCOL = 0x01,
            EC_CHECK_SLAVE_ONLINE = 0x02,
            EC_GET_NUM_BUS_SLAVES = 0x03,
            EC_GET_SLAVE_ADDR = 0x04,
            EC_GET_SLAVE_AXIS = 0x05,
            EC_GET_MASTER_STATE = 0x06,
            EC_GET_MASTER_ERR_STATUS = 0x07,
            EC_RESET_MASTER_ERR_STATUS = 0x08,
            /// <summary>
            /// ExecuteSetRingState sends EC_SET_RING_STATE with the slot and the State_e value as
            /// an integer, either alone or followed by an options argument.
            /// </summary>
            EC_SET_PROTOCOL_STATE = 0x20,
            EC_SET_RING_STATE = 0x21,
            EC_GET_RING_STATE = 0x22,
            EC_SET_RUN_MODE = 0x23,
            EC_SET_COMMISSION_MODE = 0x24,
            EC_IS_COMMISSIONING_MODE = 0x25,
            EC_DELETE_SLAVE = 0x28,
            EC_ADD_SLAVE = 0x29,
            EC_ADD_AXIS_SLAVE = 0x2A,
            /// <summary>
            /// Of the ESC functions, only the _AUTO pair is used by the ESC methods in this class.
            /// They pass a byte count of 1, 2 or 4 before the value.
            /// </summary>
            EC_SET_SLAVE_ESC_AUTO = 0x30,
            EC_GET_SLAVE_ESC_AUTO = 0x31,
            EC_SET_SLAVE_ESC_FIXED = 0x32,
            EC_GET_SLAVE_ESC_FIXED = 0x33,
            EC_SET_SLAVE_ESC_BRD = 0x34,
            EC_GET_SLAVE_ESC_BRD = 0x35,
            EC_SET_SLAVE_ESC_ALIAS_FIXED = 0x36,
            EC_GET_SLAVE_ESC_ALIAS_FIXED = 0x37,
            EC_SET_SLAVE_ESC_AXIS = 0x38,
            EC_GET_SLAVE_ESC_AXIS = 0x39,
            /// <summary>
            /// The object-info function here serves three CoE queries, told apart by the argument
            /// after the device: 0 for an object list, 1 for object details and 2 for entry
            /// details.
            /// </summary>
            EC_SET_SLAVE_CANOPEN_OBJ = 0x40,
            EC_GET_SLAVE_CANOPEN_OBJ = 0x41,
            EC_SET_AXIS_CANOPEN_OBJ = 0x42,
            EC_GET_AXIS_CANOPEN_OBJ = 0x43,
            EC_GET_SLAVE_CANOPEN_OBJ_INFO = 0x44,
            /// <summary>
            /// The ESI methods send a byte count of 2 or 4 after the memory offset. The getters end
            /// with -1 and the setters with the value.
            /// </summary>
            EC_SET_SLAVE_ESI = 0x60,
            EC_GET_SLAVE_ESI = 0x61,
            EC_SET_SLAVE_ALIAS_STATE = 0x62,
            EC_GET_SLAVE_ALIAS = 0x63,
            EC_RESET_SLAVE_ERROR = 0x64,
            EC_RESET_SLAVE = 0x65,
            EC_SET_SLAVE_MEMORY_MAPPING = 0x66,
            EC_GET_SLAVE_MEMORY_MAPPING = 0x67,
            EC_SET_SLAVE_STATE = 0x69,
            EC_SET_SLAVE_CONFIG = 0x70,
            EC_GET_SLAVE_CONFIG = 0x71,
            EC_GET_SLAVE_AXIS_NUMBER = 0x72,
            EC_GET_SLAVE_CONFIG_ADDR = 0x73,
            EC_GET_SLAVE_ALIAS_ADDR = 0x74,
            EC_GET_SLAVE_STATE = 0x75,
            EC_GET_SLAVE_ALARM = 0x76,
            EC_SET_SLAVE_PARAMETER = 0x77,
            EC_GET_SLAVE_PARAMETER = 0x78,
            EC_SET_SLAVE_WK_CNT_ERR_LIMIT = 0x79,
            EC_GET_SLAVE_WK_CNT_ERR_LIMIT = 0x7A,
            EC_SET_SLAVE_IOSTATUSMASK = 0x7B,
            EC_GET_SLAVE_IOSTATUS = 0x7C,
            EC_SET_SLAVE_WDOG_ERR_LIMIT = 0x7D,
            EC_GET_SLAVE_WDOG_ERR_LIMIT = 0x7E,
            EC_NW_CALC_TOPOLOGY = 0x80,
            EC_NW_RUN_DC_TIMINGS = 0x81,
            EC_NW_IS_DC_TIMINGS_RUNNING = 0x82,
            EC_NW_CALC_DC_TIMINGS = 0x83,
            EC_NW_GET_SYSTEM_TIME = 0x84,
            EC_NW_SLAVE_INSYNC_LIMIT = 0x85,
            EC_NW_IS_SLAVE_INSYNC = 0x86,
            /// <summary>
            /// ExecuteGetDevicesInfo sends this function. ExtractDevices reads its reply lines as
            /// device, error or warning lines.
            /// </summary>
            EC_NW_DISPLAY_CONFIG = 0x87,
            EC_NW_SET_STARTUPTIMEOUT = 0x88,
            EC_NW_GET_STARTUPTIMEOUT = 0x89,
            EC_NW_SET_WK_CNT_LIMIT = 0x8A,
            EC_NW_GET_WK_CNT_LIMIT = 0x8B,
            EC_NW_SET_WDOG_LIMIT = 0x8C,
            EC_NW_GET_WDOG_LIMIT = 0x8D,
            EC_NW_SET_TELEGRAM_LEN = 0x8E,
            EC_NW_GET_TELEGRAM_LEN = 0x8F,
            EC_GET_LINK_STATUS = 0x90,
            EC_EEPROM_READ_MAC = 0xA0,
            EC_EEPROM_READ_LOCK = 0xA1,
            EC_EEPROM_READ_AXES = 0xA2,
            EC_EEPROM_READ_SERIAL = 0xA3,
            EC_EEPROM_WRITE_MAC = 0xB0,
            EC_EEPROM_WRITE_LOCK = 0xB1,
            EC_EEPROM_WRITE_AXES = 0xB2,
            EC_EEPROM_WRITE_SERIAL = 0xB3,
            EC_EEPROM_ERASE = 0xBF,
            EC_LED_WRITE = 0xC0,
            EC_PRINT_DEBUG_STATS = 0xD0,
            EC_RESET_DEBUG_STATS = 0xD1,
            EC_CTRL_MAC_DEBUG_STATS = 0xD2,
            EC_PRINT_MAC_DEBUG_STATS = 0xD3,
            EC_DEBUG_RESET_ERROR_LOG = 0xD4,
            EC_DEBUG_GET_ERROR_LOG_ENTRY = 0xD5,
            EC_DEBUG_GET_ERROR_LOG_COUNT = 0xD6,
            EC_DEBUG_TIMER_CTRL = 0xD7,
            EC_SET_DEBUG_STARTUP = 0xD8,
            EC_GET_DEBUG_STARTUP = 0xD9,
            EC_SET_EMERGENCY_MSG_CTRL = 0xE0,
            EC_GET_EMERGENCY_MSG_CTRL = 0xE1,
            EC_RESET_EMERGENCY_MSG = 0xE2,
            EC_GET_EMERGENCY_MSG_STATUS = 0xE3,
            EC_GET_EMERGENCY_MSG_DATA = 0xE4,
            EC_GET_EMERGENCY_MSG_COUNT = 0xE5,
            /// <summary>
            /// ResetEC_EXTEND sends EC_UC_RESET and ValidateEC_EXTEND sends EC_UC_VALIDATE.
            /// EC_UC_GET_SLAVE_CONFIG also serves ExecuteGetUserDefinedProductsListRaw.
            /// </summary>
            EC_UC_RESET = 0x100,
            EC_UC_VALIDATE = 0x101,
            EC_UC_ADD_SLAVE_CONFIG = 0x101,
            EC_UCP_GET_SLAVE_CONFIG = 0x102,
            EC_UC_GET_SLAVE_CONFIG = 0x103,
            EC_INT_GET_SLAVE_CONFIG = 0x104,
            EC_UC_SET_SLAVE_IO_CONFIG = 0x105,
            EC_UCP_GET_SLAVE_IO_CONFIG = 0x106,
            EC_UC_GET_SLAVE_IO_CONFIG = 0x107,
            EC_INT_GET_SLAVE_IO_CONFIG = 0x108,
            EC_UC_SET_SLAVE_SM_CONFIG = 0x109,
            EC_UCP_GET_SLAVE_SM_CONFIG = 0x10A,
            EC_UC_GET_SLAVE_SM_CONFIG = 0x10B,
            EC_INT_GET_SLAVE_SM_CONFIG = 0x10C,
            EC_UC_RESET_SLAVE_COE_CONFIG = 0x10D,
            EC_UC_SET_SLAVE_COE_CONFIG = 0x10E,
            EC_UCP_GET_SLAVE_COE_CONFIG = 0x10F,
            EC_UC_GET_SLAVE_COE_CONFIG = 0x110,
            EC_INT_GET_SLAVE_COE_CONFIG = 0x111,
            EC_UC_RESET_SLAVE_PDO_CONFIG = 0x112,
            EC_UC_SET_SLAVE_PDO_CONFIG = 0x113,
            EC_UCP_GET_SLAVE_PDO_CONFIG = 0x114,
            EC_UC_GET_SLAVE_PDO_CONFIG = 0x115,
            EC_INT_GET_SLAVE_PDO_CONFIG = 0x116,
            EC_UC_SET_SLAVE_CYC_CONFIG = 0x117,
            EC_UCP_GET_SLAVE_CYC_CONFIG = 0x118,
            EC_UC_GET_SLAVE_CYC_CONFIG = 0x119,
            EC_INT_GET_SLAVE_CYC_CONFIG = 0x11A,
            EC_UC_SET_AXIS_COE_CONFIG = 0x107,
            EC_UC_GET_AXIS_COE_CONFIG = 0x108,
            EC_UC_SET_AXIS_SM_CONFIG = 0x10B,
            EC_UC_GET_AXIS_SM_CONFIG = 0x10C,
            EC_UC_SET_AXIS_FMMU_CONFIG = 0x10F,
            EC_UC_GET_AXIS_FMMU_CONFIG = 0x110,
            EC_UC_SET_AXIS_PDO_CONFIG = 0x113,
            EC_UC_GET_AXIS_PDO_CONFIG = 0x114,
            EC_UC_SET_AXIS_SDO_CONFIG = 0x117,
            EC_UC_GET_AXIS_SDO_CONFIG = 0x118,
            /// <summary>
            /// Sent with no argument for the vendor list, and with a vendor id for that vendor's
            /// product list.
            /// </summary>
            EC_GET_VENDORS_LIST = 0x120,
            EC_FOE_SEND_FILE = 0x140,
            EC_FOE_RECV_FILE = 0x141,
            EC_FOE_SEND_PROGRESS = 0x142,
            EC_FOE_SEND_LAST_ERROR = 0x143,

            /// <summary>
            /// The names the profile database reads use: the profile configuration, its PDO and its CoE
            /// part, of the profiles the controller holds (INT) or of the user defined ones (UC, "UD");
            /// EtherCATAll is the old format's whole slave configuration.
            /// </summary>
            EtherCATAll = EC_GET_SLAVE_CONFIG,
            EtherCATConfig = EC_INT_GET_SLAVE_CONFIG,
            EtherCATPDO = EC_INT_GET_SLAVE_PDO_CONFIG,
            EtherCATCoE = EC_INT_GET_SLAVE_COE_CONFIG,
            EtherCATConfigUD = EC_UC_GET_SLAVE_CONFIG,
            EtherCATPDOUD = EC_UC_GET_SLAVE_PDO_CONFIG,
            EtherCATCoEUD = EC_UC_GET_SLAVE_COE_CONFIG,
        };

        #region ErrorInfo_t
        /// <summary>
        /// Structure containing error information returned from the standard driver
        /// </summary>
        public class ErrorInfo_t
        {
            /// <summary>
            /// A brief description of the error
            /// </summary>
            public String Message { get; private set; }
            /// <summary>
            /// More information on the preceding message
            /// </summary>
            public String Details { get; private set; }
            /// <summary>
            /// True if this notification should be considered a warning rather than an error.
            /// </summary>
            public Boolean IsWarning { get; private set; }
            /// <summary>
            /// ExtractDevices passes only the text after the E:/W: or "Error - "/"Warning - "
            /// prefix. So Details stays null for every entry it builds, and IsWarning is set only
            /// for warning lines.
            /// </summary>
            public ErrorInfo_t(String message, String details = null, Boolean isWarning = false)
            {
                Message= message;
                Details = details;
                IsWarning = isWarning;
            }
        }

        #endregion

        #region DeviceInfo_t
        /// <summary>
        /// IO range.
        /// </summary>
        public class IORange_t
        {
            /// <summary>
            /// Index of the first input or output.
            /// </summary>
            public readonly int start;
            /// <summary>
            /// Number of inputs or outputs.
            /// </summary>
            public readonly int count;
            /// <summary>
            /// Type of the IO.
            /// </summary>
            public readonly IOType_e type;

            /// <summary>
            /// Constructor.
            /// </summary>
            public IORange_t(int start, int count, IOType_e type)
            {
                // ExtractDevices builds these ranges in two ways. An old-style line gives four
                // fixed ranges; a new-style line gives one range per start:count:type item, with
                // Unknown for an unrecognised type digit.
                this.start = start;
                this.count = count;
                this.type = type;
            }
        }

        /// <summary>
        /// Axis information.
        /// </summary>
        public class AxisInfo_t
        {
            /// <summary>
            /// Added to a drive control mode that stands in a profile's axis type list for an axis
            /// the controller has no type for, so it stays apart from the controller's axis types;
            /// this build's own value.
            /// </summary>
            public const uint CONTROL_MODE_FLAG = 0x10000;

            /// <summary>
            /// Axis number.
            /// </summary>
            public readonly int axis_no;
            /// <summary>
            /// Drive profile type.
            /// </summary>
            public readonly int? drive_profile;
            /// <summary>
            /// Drive mode.
            /// </summary>
            public readonly int? drive_mode;

            /// <summary>
            /// Constructor.
            /// </summary>
            public AxisInfo_t(int axis_no, int? drive_profile = null, int? drive_mode = null)
            {
                // drive_profile and drive_mode are both null when the device line gives only the
                // axis number. They are both set when the :profile:mode suffix is present, because
                // the pattern takes them as a pair.
                this.axis_no = axis_no;
                this.drive_profile = drive_profile;
                this.drive_mode = drive_mode;
            }
        }

        /// <summary>
        /// Structure containing information about an EtherCAT device, as returned by the ETHERCAT(EC_NW_DISPLAY_CONFIG) function.
        /// </summary>
        public class DeviceInfo_t
        {
            /// <summary>
            /// Vendor ID
            /// </summary>
            public readonly uint? vendorID;
            /// <summary>
            /// Product Code.
            /// </summary>
            public readonly uint? productID;
            /// <summary>
            /// Product name
            /// </summary>
            public readonly String productName;
            /// <summary>
            /// Bus address
            /// </summary>
            public readonly uint position;
            /// <summary>
            /// Alias address
            /// </summary>
            public readonly uint alias;
            /// <summary>
            /// Number of axes (device is configured)
            /// </summary>
            public readonly uint configured;
            /// <summary>
            /// Axes of the device
            /// </summary>
            public readonly AxisInfo_t[] axes;
            ///<summary>
            /// IO ranges
            ///</summary>
            public readonly IORange_t[] IORanges;

            /// <summary>
            /// Constructor.
            /// </summary>
            public DeviceInfo_t(uint vendorID, uint productID, String productName, uint position, uint alias, uint configured, IORange_t[] IOranges, AxisInfo_t[] axes)
            {
                // vendorID and productID are nullable fields, but these constructors always store
                // a value. Old-style lines carry a name instead of ids and store 0. New-style
                // lines store the parsed ids and leave productName null.
                this.vendorID = vendorID;
                this.productID = productID;
                this.productName = productName;
                this.position = position;
                this.alias = alias;
                this.configured = configured;
                this.IORanges = IOranges;
                this.axes = axes;
            }

            /// <summary>
            /// Constructor.
            /// </summary>
            public DeviceInfo_t(uint vendorID, uint productID, String productName, uint position, uint alias, uint configured, params AxisInfo_t[] axes) : this(vendorID, productID, productName, position, alias, configured, null, axes)
            {
            }
        }
        #endregion

        #region NameAndId
        /// <summary>
        /// Combined id and name.
        /// </summary>
        public sealed class NameAndId
        {
            /// <summary>
            /// Gets the unique numeric ID.
            /// </summary>
            public UInt32 Id { get; private set; }
            /// <summary>
            /// Gets the human readable name.
            /// </summary>
            public String Name { get; private set; }
            /// <summary>
            /// Constructor.
            /// </summary>
            public NameAndId(uint id, String name)
            {
                Id = id;
                Name = name;
            }

            /// <summary>
            /// Two items are equal only when both Id and Name match. Name is compared with string
            /// ==, which is ordinal and case-sensitive, and two null names count as equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                var item = obj as NameAndId;

                if (item == null)
                {
                    return false;
                }

                return this.Id == item.Id && this.Name == item.Name;
            }

            /// <summary>
            /// XORs the id's hash with the name's hash, leaving the name out when it is null. This
            /// keeps items that are equal under Equals hashing alike. For example, id 5 with a null
            /// name hashes as 5.
            /// </summary>
            public override int GetHashCode()
            {
                var hashCode = Id.GetHashCode();
                if (Name != null)
                {
                    hashCode = hashCode ^ Name.GetHashCode();
                }
                return hashCode;
            }
        }
        #endregion

        #region ProfileInfo_t
        /// <summary>
        /// ProfileInfo 
        /// </summary>
        public class ProfileInfo_t
        {
            /// <summary>
            /// Backing field for IOInfo. It stays all zero until a parser assigns an IO line. The
            /// property setter is the only path that triggers the axis and PDO adjustment.
            /// </summary>
            private IOInfo_t _ioInfo;
            /// <summary>
            /// Vendor ID
            /// </summary>
            public uint VendorId { get; private set; }
            /// <summary>
            /// Product ID
            /// </summary>
            public uint ProductId { get; private set; }
            /// <summary>
            /// Profile type (CoE, SoE - only CoE is supported at this time).
            /// </summary>
            public Protocol_e Protocol { get; set; }
            /// <summary>
            /// List of axes types in the profile.
            /// </summary>
            public uint[] AxisType { get; private set; }
            /// <summary>
            /// True if this device is a drive.
            /// </summary>
            public Boolean IsDriveProfile { get { return AxisType != null && AxisType.Length > 0 && AxisType[0] != 0; } }
            /// <summary>
            /// Profile Number. 
            /// </summary>
            public int ProfileNo { get; private set; }
            /// <summary>
            /// Record the number of axes, digital input, digital output, analogue input and analogue output
            /// </summary>
            public IOInfo_t IOInfo
            {
                get { return _ioInfo; }
                // Assigning reshapes AxisType and the PDO lists from the new NumAxes, acting on
                // whatever PDO entries the lists already hold. The parsers assign it when they
                // reach an IO line, which follows that profile's PDO lines. Assigning again runs
                // the adjustment again on the lists already adjusted.
                set
                {
                    _ioInfo = value;
                    FixAtypeAndPdo();
                }
            }
            /// <summary>
            /// The constructor creates the two PDO lists and CoEEntries empty. They are never
            /// replaced, only added to: by the parsers and by MultiplyPdo.
            /// </summary>
            public List<PDOEntry_t> RxPDOEntries { get; private set; }
            public List<PDOEntry_t> TxPDOEntries { get; private set; }
            public List<CoEEntry_t> CoEEntries { get; private set; }
            /// <summary>
            /// User Defined
            /// </summary>
            public Boolean IsUserDefined { get; private set; }
            /// <summary>
            /// Constructor.
            /// </summary>
            public ProfileInfo_t(uint vendorId, uint productId, Protocol_e protocol, uint[] axisType, int profileNo, Boolean isUserDefined)
            {
                // axisType is kept as the given reference. It may be lengthened or shortened later
                // when IOInfo is assigned. Protocol starts as passed, and any PDO line that names
                // a protocol overwrites it.
                this.VendorId = vendorId;
                this.ProductId = productId;
                this.Protocol = protocol;
                this.AxisType = axisType;
                this.ProfileNo = profileNo;
                this.RxPDOEntries = new List<PDOEntry_t>();
                this.TxPDOEntries = new List<PDOEntry_t>();
                this.CoEEntries = new List<CoEEntry_t>();
                this.IsUserDefined = isUserDefined;
            }

            /// <summary>
            /// Check for a match.
            /// </summary>
            public Boolean Match(uint vid, uint pid, int? profileNo = null, uint[] axisTypes = null, bool? isUserDefined = null)
            {
                // vid and pid must both match. Each optional argument narrows the result only when
                // it is given.
                var result = this.VendorId == vid && this.ProductId == pid;

                if (profileNo != null && result)
                {
                    result = this.ProfileNo == profileNo.Value;
                }

                // When the lengths agree, axis types are compared element by element. A single
                // given type is checked against every stored type, and a stored 0 matches
                // anything. E.g. stored {65, 0} matches {65, 7}, while stored {65, 66} fails
                // against {65} at the second element. A two-element query against a three-element
                // profile fails outright.
                if (axisTypes != null && result)
                {
                    if (axisTypes.Length == this.AxisType.Length)
                    {
                        for (int i = 0; i < axisTypes.Length && result; ++i)
                        {
                            result = axisTypes[i] == this.AxisType[i] || this.AxisType[i] == 0; // 0=any.
                        }
                    }
                    else if (axisTypes.Length == 1)
                    {
                        for (int i = 0; i < this.AxisType.Length && result; ++i)
                        {
                            result = axisTypes[0] == this.AxisType[i] || this.AxisType[i] == 0; // 0=any.
                        }
                    }
                    else
                    {
                        result = false;
                    }
                }

                // ParseRawDataOld leaves out this argument, so an old-style header can reuse a
                // profile created with either flag value.
                if (isUserDefined != null && result)
                {
                    result = this.IsUserDefined == isUserDefined.Value;
                }

                return result;
            }

            /// <summary>
            /// When the device is a drive, adjusts the axis types and the PDO configuration to the number of axes.
            /// </summary>
            private void FixAtypeAndPdo()
            {
                // A profile that is not a drive is left untouched, PDO lists included. That means
                // its first axis type is 0 or it has no axis types.
                if (IsDriveProfile)
                {
                    var numAxes = _ioInfo.NumAxes;
                    if (numAxes > 0)
                    {
                        // Example: AxisType {65} with NumAxes 3 becomes {65, 0, 0}, and {65, 66,
                        // 67} with NumAxes 2 becomes {65, 66}. The added slots are 0, which Match
                        // treats as any type.
                        if (AxisType.Length != numAxes)
                        {
                            //copy existing values. If new length is longer, new values will be 0, otherwise they will be dropped.
                            var newTypes = new uint[numAxes];
                            if (numAxes > AxisType.Length)
                            {
                                for (int i = 0; i < AxisType.Length; ++i)
                                {
                                    newTypes[i] = AxisType[i];
                                }
                                for (int i = AxisType.Length; i < _ioInfo.NumAxes; ++i)
                                {
                                    newTypes[i] = 0;
                                }
                            }
                            else
                            {
                                for (int i = 0; i < _ioInfo.NumAxes; ++i)
                                {
                                    newTypes[i] = AxisType[i];
                                }
                            }
                            AxisType = newTypes;
                        }
                    }
                    else
                    {
                        // With no axes the list collapses to {0}. This makes IsDriveProfile false
                        // from then on, so a later IOInfo assignment leaves this profile alone.
                        AxisType = new uint[] { 0 };
                    }

                    // Axis offsets are first inferred from restarts in the PDO index sequence. The
                    // PDO lists are then repeated per axis only when they cover fewer axes than
                    // NumAxes.
                    FixAxisOffsets(RxPDOEntries);
                    FixAxisOffsets(TxPDOEntries);

                    // Example: indices 0,1 all on offset 0 give ActualNumAxes 1, so with NumAxes 2
                    // they are copied once with offset 1. Indices 0,1,0,1 already get offsets
                    // 0,0,1,1 from FixAxisOffsets, so ActualNumAxes is 2 and nothing is copied for
                    // NumAxes 2.
                    if (numAxes > ActualNumAxes())
                    {
                        MultiplyPdo(RxPDOEntries);
                        MultiplyPdo(TxPDOEntries);
                    }
                }
            }

            /// <summary>
            /// Walks the entries in list order and raises a running offset each time an index is
            /// lower than the one before, treating that as the start of the next axis's block. An
            /// equal index does not start a new block. Only entries still at offset 0 get the
            /// running offset added, so offsets read from a PDO line's axis-offset field stay as
            /// read. E.g. indices 0,1,2,0,1,2 get offsets 0,0,0,1,1,1.
            /// </summary>
            private void FixAxisOffsets(List<PDOEntry_t> entries)
            {
                int lastIndex = 0;
                int offset = 0;
                foreach (PDOEntry_t entry in entries)
                {
                    if (entry.Index < lastIndex)
                    {
                        offset++;
                    }

                    if (entry.AxisOffset == 0)
                    {
                        entry.Offset(offset);
                    }

                    lastIndex = entry.Index;
                }
            }
            /// <summary>
            /// Number of distinct axis offsets used by the PDO entries.
            /// </summary>
            /// <returns></returns>
            private UInt32 ActualNumAxes()
            {
                // Takes the larger of the two lists' distinct-offset counts. It is 0 when both
                // lists are empty, so a profile with no PDO lines and one or more axes still
                // enters MultiplyPdo, which then has nothing to copy.
                return (Math.Max(ActualNumAxes(RxPDOEntries), ActualNumAxes(TxPDOEntries)));
            }

            /// <summary>
            /// Counts distinct AxisOffset values, not their span, so offsets {0, 2} count as two
            /// axes.
            /// </summary>
            private UInt32 ActualNumAxes(List<PDOEntry_t> entries)
            {
                var offsets = new HashSet<int>();
                foreach (PDOEntry_t entry in entries)
                {
                    offsets.Add(entry.AxisOffset);
                }
                return ((UInt32)offsets.Count);
            }
            /// <summary>
            /// Repeats the PDO entries for each further axis, with the axis offset increased accordingly.
            /// </summary>
            private void MultiplyPdo(List<PDOEntry_t> entries)
            {
                // The original entries are copied to a snapshot first, so the loop never reads the
                // copies it appends. For each further axis from 1 to NumAxes-1, every original is
                // appended again with its offset raised by the axis number. Index, type,
                // description and length are kept. E.g. two entries on offset 0 with NumAxes 3
                // give six entries with offsets 0,0,1,1,2,2.
                uint numAxes = _ioInfo.NumAxes;
                var temp = new List<PDOEntry_t>();
                temp.AddRange(entries);     //Copy the original PDO entry

                for (uint axis = 1; axis < numAxes; axis++)
                {
                    foreach (PDOEntry_t entry in temp)
                    {
                        var offsetEntry = new PDOEntry_t(entry.Index, entry.Type, entry.Description, entry.Length, entry.AxisOffset + (int)axis);

                        entries.Add(offsetEntry);
                    }
                }
            }
        }
        #endregion

        #region PDOEntry_t
        /// <summary>
        /// PDOEntry 
        /// </summary>
        public class PDOEntry_t
        {
            /// <summary>
            /// Index is the number from the PDO line. FixAxisOffsets reads a drop in it as the
            /// start of another axis's block.
            /// </summary>
            public int Index { get; private set; }
            public PDOType_e Type { get; private set; }
            public string Description { get; private set; }
            public int Length { get; private set; }
            /// <summary>
            /// Axis index offset
            /// </summary>
            public int AxisOffset { get; private set; }

            /// <summary>
            /// The entry types the axis views look for: the control word and the status word.
            /// </summary>
            public static class EType
            {
                public const PDOType_e CW = PDOType_e.ControlWord;
                public const PDOType_e SW = PDOType_e.StatusWord;
            }

            /// <summary>
            /// Constructor.
            /// </summary>
            public PDOEntry_t(int index, PDOType_e type, string description, int length, int axisOffset = 0)
            {
                // axisOffset defaults to 0, which FixAxisOffsets treats as not yet assigned.
                this.Index = index;
                this.Type = type;
                this.Description = description;
                this.Length = length;
                this.AxisOffset = axisOffset;
            }

            /// <summary>
            /// FixAxisOffsets calls this on entries whose offset is still 0. It is internal, so
            /// code outside the assembly cannot shift an entry's offset.
            /// </summary>
            internal void Offset(int by)
            {
                AxisOffset += by;
            }
        }

        #endregion

        #region IOInfo_t
        /// <summary>
        /// Counts from a profile's IO line. Because this is a struct, a field of a profile's IOInfo
        /// cannot be changed through the property. A whole new value must be assigned, and that
        /// assignment is also what runs the axis adjustment.
        /// </summary>
        public struct IOInfo_t
        {
            public UInt32 NumAxes;
            public UInt32 NumDigIn;
            public UInt32 NumDigOut;
            public UInt32 NumAnaIn;
            public UInt32 NumAnaOut;
        }

        #endregion

        #region CoEEntry_t
        /// <summary>
        /// One CoE start-up entry of a profile. New-style lines give the state as a number.
        /// Old-style lines map init, pre-op, safe-op and op to 0 to 3, and any other word to 0.
        /// </summary>
        public class CoEEntry_t
        {
            public uint Index { get; private set; }
            public uint SubIndex { get; private set; }
            public uint Length { get; private set; }
            public uint Data { get; private set; }
            public uint State { get; private set; }
            public CoEEntry_t(uint index, uint subIndex, uint length, uint data, uint state)
            {
                this.Index = index;
                this.SubIndex = subIndex;
                this.Length = length;
                this.Data = data;
                this.State = state;
            }
        }

        #endregion

        #region PDOType_e
        /// <summary>
        /// PaddingParam is 0 and Unknown is -1. The parsers store Unknown when the table has no
        /// entry for a PDO line's name. Aliases below share values, so converting an alias back
        /// through the table yields the table's key, not the alias name.
        /// </summary>
        public enum PDOType_e
        {
            PaddingParam            = 0x0000,

            //txpdo
            PtrToTelegram           = 0x0001,
            
            StatusWord              = 0x1000,
            ActualPosition          = 0x1001,
            ActualSpeed             = 0x1002,
            ActualTorque            = 0x1003,
            DigitalInputs           = 0x1004,
            AnalogueInputs          = 0x1005,
            ActualVRMapped          = 0x1006,
            ActualVRint             = 0x1007,
            ActualVRuint            = 0x1008,
            ActualDriveParam        = 0x1009,
            ActualSlaveParam        = 0x100A,
            ActualControlMode       = 0x100B,
            ActualFE                = 0x100C,
            ActualCurrent           = 0x100D,
            TouchProbeStatus        = 0x100E,
            TouchProbe1Pos1         = 0x100F,
            TouchProbe1Pos2         = 0x1010,
            TouchProbe2Pos1         = 0x1011,
            TouchProbe2Pos2         = 0x1012,
            ActualPositionEncoder   = 0x1013,
            DvChannelInput          = 0x1014,
            DvChannelStatusword     = 0x1015,
            NodeStatusWord          = 0x1016,

            //rxpdo
            ControlWord             = 0x2000,
            TargetPosition          = 0x2001,
            TargetSpeed             = 0x2002,
            TargetTorque            = 0x2003,
            DigitalOutputs          = 0x2004,
            AnalogueOutputs         = 0x2005,
            TargetVRMapped          = 0x2006,
            TargetVRint             = 0x2007,
            TargetVRuint            = 0x2008,
            TargetDriveParam        = 0x2009,
            TargetSlaveParam        = 0x200A,
            TargetControlMode       = 0x200B,
            TargetMaxTorque         = 0x200C,
            TargetMaxCurrent        = 0x200D,
            TargetUpperSpeedLimit   = 0x200E,
            TargetLowerSpeedLimit   = 0x200F,
            TouchProbeFunction      = 0x2010,
            PositiveTorqueLimit     = 0x2011,
            NegativeTorqueLimit     = 0x2012,
            DvChannelOutput         = 0x2013,
            NodeControlWord         = 0x2014,

            // The short names the profile views use (EtherCATPDOConverter's table): the Map* names
            // and CW ... NTL are the types above.
            MapSw = StatusWord, MapAp = ActualPosition, MapAs = ActualSpeed, MapAt = ActualTorque,
            MapDi = DigitalInputs, MapAi = AnalogueInputs, MapAVm = ActualVRMapped, MapAVi = ActualVRint,
            MapAVu = ActualVRuint, MapADP = ActualDriveParam, MapASP = ActualSlaveParam, MapACM = ActualControlMode,
            MapAFE = ActualFE, MapAC = ActualCurrent, MapTPS = TouchProbeStatus, MapTP11 = TouchProbe1Pos1,
            MapTP12 = TouchProbe1Pos2, MapTP21 = TouchProbe2Pos1, MapTP22 = TouchProbe2Pos2, MapEnc = ActualPositionEncoder,
            MapADV = DvChannelInput, MapDVST = DvChannelStatusword, MapNSW = NodeStatusWord,
            CW = ControlWord, TP = TargetPosition, TS = TargetSpeed, TT = TargetTorque, DO = DigitalOutputs,
            AO = AnalogueOutputs, MapTVm = TargetVRMapped, MapTVi = TargetVRint, MapTVu = TargetVRuint,
            MapTDP = TargetDriveParam, MapTSP = TargetSlaveParam, MapTCM = TargetControlMode,
            MapTUSL = TargetUpperSpeedLimit, MapTLSL = TargetLowerSpeedLimit, MapTPF = TouchProbeFunction,
            PTL = PositiveTorqueLimit, NTL = NegativeTorqueLimit, MapTDV = DvChannelOutput, MapNCW = NodeControlWord,
            PTR = PtrToTelegram,

            // this build's own values: the older profile's status word ("p"), its two other control
            // mode entries and the VR-mapped entry kinds, which nothing in the tree numbers
            SW                      = 0x3000,
            TCM                     = 0x3001,
            MapTCM2                 = 0x3002,
            INT16                   = 0x3010,
            INT32                   = 0x3011,
            UINT16                  = 0x3012,
            UINT32                  = 0x3013,
            MAPPING_INT16           = 0x3014,
            MAPPING_INT32           = 0x3015,
            MAPPING_UINT16          = 0x3016,
            
            Unknown                 = -1
        }

        /// <summary>
        /// An ordered list of (key, display name, type, groups) tuples rather than a hash map.
        /// Lookups scan it from the front and return the first hit. A tuple's position in the list
        /// also serves as the sort order GetOrder returns.
        /// </summary>
        public class KnownPDOTypesDictionary
        {
            private List<Tuple<string, string, PDOType_e, IEnumerable<string>>> _dictionary = new List<Tuple<string, string, PDOType_e, IEnumerable<string>>>();

            public KnownPDOTypesDictionary()
            {
                // When an entry has groups, the first is the main group GetMainGroupName returns,
                // followed by mode names such as CSP. A null groups list means the entry has no
                // group.
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("STATUS_WORD", "Status Word", PDOType_e.StatusWord, new string[] { Resources.StrPdoGroup_Basic, "CSP", "CSV", "CST" }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("ACTUAL_POS", "Actual Position", PDOType_e.ActualPosition, new string[] { Resources.StrPdoGroup_Basic, "CSP" }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("ACTUAL_POS_ENC", "Actual Encoder Position", PDOType_e.ActualPositionEncoder, new string[] { Resources.StrPdoGroup_Basic, "CSP" }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("ACTUAL_SPEED", "Actual Speed", PDOType_e.ActualSpeed, new string[] { Resources.StrPdoGroup_Basic, "CSV" }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("ACTUAL_TORQUE", "Actual Torque", PDOType_e.ActualTorque, new string[] { Resources.StrPdoGroup_Basic, "CST" }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("DIN", "Digital Inputs", PDOType_e.DigitalInputs, new string[] { Resources.StrPdoGroup_DriveIO }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("AIN", "Analogue Inputs", PDOType_e.AnalogueInputs, new string[] { Resources.StrPdoGroup_DriveIO }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("ACTUAL_VR_MAPPED", "Actual vr mapped", PDOType_e.ActualVRMapped, new string[] { Resources.StrPdoGroup_Vr }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("ACTUAL_VR_INT", "Actual vr int", PDOType_e.ActualVRint, new string[] { Resources.StrPdoGroup_Vr }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("ACTUAL_VR_UINT", "Actual vr unsigned int", PDOType_e.ActualVRuint, new string[] { Resources.StrPdoGroup_Vr }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("ACTUAL_DRIVE_PARAM", "Actual Drive Param", PDOType_e.ActualDriveParam, null));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("ACTUAL_SLV_PARAM", "Actual Slave Param", PDOType_e.ActualSlaveParam, null));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("ACTUAL_CTRL_MODE", "Actual control mode", PDOType_e.ActualControlMode, new string[] { Resources.StrPdoGroup_Basic }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("ACTUAL_FE", "Actual FE", PDOType_e.ActualFE, new string[] { Resources.StrPdoGroup_FollowingError }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("ACTUAL_CURRENT", "Actual Current", PDOType_e.ActualCurrent, new string[] { Resources.StrPdoGroup_MeasuredCurrent }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("TOUCH_PROBE_STATUS", "Touch Probe Status", PDOType_e.TouchProbeStatus, new string[] { Resources.StrPdoGroup_TouchProbe }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("TOUCH_PROBE1_POS1", "Touch Probe 1 Pos 1", PDOType_e.TouchProbe1Pos1, new string[] { Resources.StrPdoGroup_TouchProbe }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("TOUCH_PROBE1_POS2", "Touch Probe 1 Pos 2", PDOType_e.TouchProbe1Pos2, new string[] { Resources.StrPdoGroup_TouchProbe }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("TOUCH_PROBE2_POS1", "Touch Probe 2 Pos 1", PDOType_e.TouchProbe2Pos1, new string[] { Resources.StrPdoGroup_TouchProbe }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("TOUCH_PROBE2_POS2", "Touch Probe 2 Pos 2", PDOType_e.TouchProbe2Pos2, new string[] { Resources.StrPdoGroup_TouchProbe }));
                // PTR_TX and PTR_RX share a display name and a type. So GetValue("Ptr to
                // Telegram") and GetName(PtrToTelegram) both resolve through PTR_TX, the earlier
                // entry.
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("PTR_TX", "Ptr to Telegram", PDOType_e.PtrToTelegram, null));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("ACTUAL_DV_CH", "DV Channel Input", PDOType_e.DvChannelInput, new string[] { Resources.StrPdoGroup_Dv }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("ACTUAL_DV_CH_STATUS_WORD", "DV Channel Statusword", PDOType_e.DvChannelStatusword, new string[] { Resources.StrPdoGroup_Dv }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("NODE_STATUS_WORD", "Node Status Word", PDOType_e.NodeStatusWord, new string[] { Resources.StrPdoGroup_Basic }));

                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("CTRL_WORD", "Control Word", PDOType_e.ControlWord, new string[] { Resources.StrPdoGroup_Basic, "CSP", "CSV", "CST" }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("TARGET_POS", "Target Position", PDOType_e.TargetPosition, new string[] { Resources.StrPdoGroup_Basic, "CSP" }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("TARGET_SPEED", "Target Speed", PDOType_e.TargetSpeed, new string[] { Resources.StrPdoGroup_Basic, "CSV" }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("TARGET_TORQUE", "Target Torque", PDOType_e.TargetTorque, new string[] { Resources.StrPdoGroup_Basic, "CST" }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("DOUT", "Digital Outputs", PDOType_e.DigitalOutputs, new string[] { Resources.StrPdoGroup_DriveIO }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("AOU", "Analogue Outputs", PDOType_e.AnalogueOutputs, new string[] { Resources.StrPdoGroup_DriveIO }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("TARGET_VR_MAPPED", "Target vr mapped", PDOType_e.TargetVRMapped, new string[] { Resources.StrPdoGroup_Vr }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("TARGET_VR_INT", "Target vr int", PDOType_e.TargetVRint, new string[] { Resources.StrPdoGroup_Vr }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("TARGET_VR_UINT", "Target vr unsigned int", PDOType_e.TargetVRuint, new string[] { Resources.StrPdoGroup_Vr }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("TARGET_DRIVE_PARAM", "Target Drive Param", PDOType_e.TargetDriveParam, null));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("TARGET_SLV_PARAM", "Target Slave Param", PDOType_e.TargetSlaveParam, null));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("TARGET_CTRL_MODE", "Target Control Mode", PDOType_e.TargetControlMode, new string[] { Resources.StrPdoGroup_Basic }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("TARGET_MAX_TORQUE", "Target Max Torque", PDOType_e.TargetMaxTorque, new string[] { Resources.StrPdoGroup_Limits }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("TARGET_MAX_CURRENT", "Target Max Current", PDOType_e.TargetMaxCurrent, new string[] { Resources.StrPdoGroup_Limits }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("TARGET_MAX_SPEED", "Target Upper Speed Limit", PDOType_e.TargetUpperSpeedLimit, new string[] { Resources.StrPdoGroup_Limits }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("TARGET_MIN_SPEED", "Target Lower Speed Limit", PDOType_e.TargetLowerSpeedLimit, new string[] { Resources.StrPdoGroup_Limits }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("TOUCH_PROBE_FUNCTION", "Touch Probe Function", PDOType_e.TouchProbeFunction, new string[] { Resources.StrPdoGroup_TouchProbe }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("PTR_RX", "Ptr to Telegram", PDOType_e.PtrToTelegram, null));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("POSITIVE_TORQUE_LIMIT", "Positive Torque Limit", PDOType_e.PositiveTorqueLimit, new string[] { Resources.StrPdoGroup_Limits }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("NEGATIVE_TORQUE_LIMIT", "Negative Torque Limit", PDOType_e.NegativeTorqueLimit, new string[] { Resources.StrPdoGroup_Limits }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("TARGET_DV_CH", "DV Channel Output", PDOType_e.DvChannelOutput, new string[] { Resources.StrPdoGroup_Dv }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("NODE_CTRL_WORD", "Node Control Word", PDOType_e.NodeControlWord, new string[] { Resources.StrPdoGroup_Basic }));
                _dictionary.Add(new Tuple<string, string, PDOType_e, IEnumerable<string>>("PADDING", "padding param", PDOType_e.PaddingParam, new string[] { String.Empty }));
            }

            /// <summary>
            /// True when GetValue finds the key. The parsers call both methods, so each known name
            /// is looked up twice.
            /// </summary>
            public Boolean ContainsKey(string key)
            {
                return GetValue(key) != null;
            }

            /// <summary>
            /// Compares the key with both the key column and the display name, ignoring case. So
            /// "ctrl_word" and "Control Word" both give ControlWord. A null key matches nothing,
            /// because every entry has both columns set.
            /// </summary>
            public PDOType_e? GetValue(string key)
            {
                var item = _dictionary.FirstOrDefault(e => string.Compare(e.Item1, key, true) == 0 || string.Compare(e.Item2, key, true) == 0);

                return (item != null ? item.Item3 : default(PDOType_e?));
            }

            /// <summary>
            /// Reverse lookup by type. Returns the key of the first entry with that type, or null.
            /// </summary>
            public string GetName(PDOType_e pdo)
            {
                var item = _dictionary.FirstOrDefault(e => e.Item3 == pdo);

                return (item != null ? item.Item1 : null);
            }

            /// <summary>
            /// First group of the first entry with this type. Returns null when the type is absent
            /// or the entry has no groups.
            /// </summary>
            public string GetMainGroupName(PDOType_e pdo)
            {
                var item = _dictionary.FirstOrDefault(e => e.Item3 == pdo);

                return (item != null && item.Item4 != null ? item.Item4.FirstOrDefault() : null);
            }

            /// <summary>
            /// List position of the matching entry, or Count for an unknown key, so sorting by it
            /// puts unknown names after all known ones. E.g. STATUS_WORD gives 0, CTRL_WORD gives
            /// 24, and an unknown name gives 47.
            /// </summary>
            public Int32 GetOrder(string key)
            {
                var item = _dictionary.FirstOrDefault(e => string.Compare(e.Item1, key, true) == 0 || string.Compare(e.Item2, key, true) == 0);

                return (item != null ? _dictionary.IndexOf(item) : _dictionary.Count);
            }

            /// <summary>
            /// The whole group list. It is null when the type is absent or the entry has no groups.
            /// </summary>
            public IEnumerable<string> GetGroupNames(PDOType_e pdo)
            {
                var item = _dictionary.FirstOrDefault(e => e.Item3 == pdo);

                return (item != null ? item.Item4 : null);
            }
        }

        #endregion

        #region Protocol_e
        /// <summary>
        /// The parsers set it per profile from a PDO line's protocol word. CoE and SoE are matched
        /// as exact, case-sensitive text, and any other word gives Unknown.
        /// </summary>
        public enum Protocol_e
        {
            CoE,
            SoE,
            Unknown = -1
        }

        #endregion

        #region State_e
        /// <summary>
        /// The controller sends and accepts these values as plain integers. Unknown is int.MinValue
        /// and is the out value before a state has been read. Casting a reply number keeps values
        /// that have no name, so 7 becomes (State_e)7.
        /// </summary>
        public enum State_e
        {
            Unknown = unchecked((int)0x80000000),
            Bootstrap = -1,
            Init = 0,
            PreOperational = 1,
            SafeOperational = 2,
            Operational = 3,
            /// <summary>
            /// Asks the master to reset the network; this build's own value.
            /// </summary>
            Reset = -2
        }

        #endregion

        #region IOType_e
        /// <summary>
        /// Describes the type of IO.
        /// </summary>
        [Flags]
        public enum IOType_e
        {
            /// <summary>
            /// Unknown.
            /// </summary>
            Unknown = 0x0,
            /// <summary>
            /// Digital IO flag.
            /// </summary>
            Digital = 0x4,
            /// <summary>
            /// Analogue IO flag.
            /// </summary>
            Analogue = 0x8,
            /// <summary>
            /// Input IO flag.
            /// </summary>
            Input = 0x1,
            /// <summary>
            /// Output IO flag.
            /// </summary>
            Output = 0x2,
            /// <summary>
            /// Bidirectional - most I/O is in this category.
            /// </summary>
            BiDirectional = 0x3,
            /// <summary>
            /// Type is digital input.
            /// </summary>
            DigitalInputs = 0x5,//0x01 | 0x04,
            /// <summary>
            /// Type is digital output.
            /// </summary>
            DigitalOutputs = 0x06, //0x02 | 0x04,
            /// <summary>
            /// Type is digital bidirectional.
            /// </summary>
            DigitalBiDirectional = 0x07, // 0x01 | 0x02 | 0x04,
            /// <summary>
            /// Type is analogue input.
            /// </summary>
            AnalogueInputs = 0x09, // 0x01 | 0x08,
            /// <summary>
            /// Type is analogue output.
            /// </summary>
            AnalogueOutputs = 0x0a, // 0x02 | 0x08,
            /// <summary>
            /// Type is analogue bidirectional.
            /// </summary>
            AnalogueBiDirectional = 0x0b, // 0x01 | 0x02 | 0x08
        }
        #endregion

        #region Utility methods

        /// <summary>
        /// Prepares the command string without executing anything
        /// </summary>
        /// <param name="function"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static string PrepareCommandString(Functions function, object[] parameters)
        {
            // Example: EC_GET_SLAVE_STATE with {0, 3u, -1} gives "?ETHERCAT($75,0,3,-1)", and with
            // no parameters only the function follows, as in "?ETHERCAT($120)". Each parameter is
            // written with ToString, so strings go in without quotes or escaping, and a null
            // element throws NullReferenceException.
            var cmd = new StringBuilder("?ETHERCAT($");
            cmd.Append(((int)function).ToString("X2"));
            if (parameters != null && parameters.Length > 0)
            {
                for (int i = 0; i < parameters.Length; ++i)
                {
                    cmd.Append(',');
                    cmd.Append(parameters[i].ToString());
                }
            }
            cmd.Append(")");
            return cmd.ToString();
        }

        /// <summary>
        /// For internal use.
        /// </summary>
        /// <param name="commandQueue"></param>
        /// <param name="channel"></param>
        /// <param name="context"></param>
        /// <param name="response"></param>
        /// <param name="checkForSuccess"></param>
        /// <param name="function"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static bool ExecuteLowLevel(CommandQueue commandQueue, Channel_t channel, ICommunicationsContext context, out String[] response, Boolean checkForSuccess, Functions function, params object[] parameters)
        {
            // response stays null when Command.Execute fails. Otherwise
            // SplitAnswerToLinesAndCheckForSuccess fills it from the reply text, and its return,
            // including the success check when checkForSuccess is true, becomes this method's
            // result. This overload sends on a given channel.
            response = null;

            // build function string
            var functionString = PrepareCommandString(function, parameters);

            // execute
            CommandData commandData = new CommandData(functionString);
            if (!Command.Execute(commandQueue, channel, ref commandData, context))
            {
                return false;
            }

            return Command.SplitAnswerToLinesAndCheckForSuccess(commandData.data, out response, checkForSuccess, commandData.command, context);
        }

        /// <summary>
        /// Same as the overload above but with no channel argument. Every method here except the
        /// channel overload of ExecuteInitProtocol uses this overload or the next.
        /// </summary>
        public static bool ExecuteLowLevel(CommandQueue commandQueue, ICommunicationsContext context, out String[] response, Boolean checkForSuccess, Functions function, params object[] parameters)
        {
            response = null;

            // build function string
            var functionString = PrepareCommandString(function, parameters);

            // execute
            CommandData commandData = new CommandData(functionString);
            if (!Command.Execute(commandQueue, ref commandData, context))
            {
                return false;
            }

            return Command.SplitAnswerToLinesAndCheckForSuccess(commandData.data, out response, checkForSuccess, commandData.command, context);
        }

        public static bool ExecuteLowLevel(CommandQueue commandQueue, ICommunicationsContext context, Boolean checkForSuccess, Functions function, params object[] parameters)
        {
            // Discards the reply lines, for functions whose only result is success or failure.
            String[] response;
            return ExecuteLowLevel(commandQueue, context, out response, checkForSuccess, function, parameters);
        }

        private static void ReportError(ICommunicationsContext context, Functions function, String errorMessage)
        {
            // Labels the message with the function in the command's own notation, e.g.
            // "ETHERCAT($64)" for EC_RESET_SLAVE_ERROR.
            Command.ReportError(context, String.Format("ETHERCAT(${0:X2})", (int)function), errorMessage);
        }
        #endregion

        #region Bus Configuration Functions

        /// <summary>
        /// Initialize the EtherCAT protocol with the current configuration. This will cause the EtherCAT bus to be scanned and possibly configured. 
        /// <paramref name="slot">Slot Number, same as the value passed to CfgBusPhysicalNumber, probably 0</paramref>
        /// <paramref name="mac_retries">Number of retries</paramref>
        /// <paramref name="devices">Devices reported in the response</paramref>
        /// <paramref name="errors">Collection of error information</paramref>
        /// </summary>
        /// <returns>False if response was not OTHER:OK</returns>
        public static bool ExecuteInitProtocol(CommandQueue commandQueue, int slot, int mac_retries, out IEnumerable<DeviceInfo_t> devices, IList<ErrorInfo_t> errors, ICommunicationsContext context)
        {
            // Devices are parsed whether or not the command succeeded, so error and warning lines
            // in the reply reach errors either way. ExtractDevices accepts a null reply and then
            // yields an empty list. errors must be non-null whenever the reply holds such lines.
            devices = null;
            String[] result;
            var executeOk = ExecuteLowLevel(commandQueue, context, out result, true, Functions.EC_INIT_PROTOCOL, slot, mac_retries);
            ExtractDevices(result, out devices, errors);
            return executeOk;
        }

        /// <summary>
        /// Initialize the EtherCAT protocol with the current configuration. This will cause the EtherCAT bus to be scanned and possibly configured. 
        /// <paramref name="slot">Slot Number, same as the value passed to CfgBusPhysicalNumber, probably 0</paramref>
        /// <paramref name="devices">Devices reported in the response</paramref>
        /// <paramref name="errors">Collection of error information</paramref>
        /// </summary>
        /// <returns>False if response was not OTHER:OK</returns>
        public static bool ExecuteInitProtocol(CommandQueue commandQueue, int slot, out IEnumerable<DeviceInfo_t> devices, IList<ErrorInfo_t> errors, ICommunicationsContext context)
        {
            // Same as above, but with no retry count after the slot.
            devices = null;
            String[] result;
            var executeOk = ExecuteLowLevel(commandQueue, context, out result, true, Functions.EC_INIT_PROTOCOL, slot);
            ExtractDevices(result, out devices, errors);
            return executeOk;
        }

        /// <summary>
        /// Initialize the EtherCAT protocol with the current configuration. This will cause the EtherCAT bus to be scanned and possibly configured. 
        /// <paramref name="slot">Slot Number, same as the value passed to CfgBusPhysicalNumber, probably 0</paramref>
        /// <paramref name="devices">Devices reported in the response</paramref>
        /// <paramref name="errors">Collection of error information</paramref>
        /// </summary>
        /// <returns>False if response was not OTHER:OK</returns>
        public static bool ExecuteInitProtocol(CommandQueue commandQueue, Channel_t channel, int slot, out IEnumerable<DeviceInfo_t> devices, IList<ErrorInfo_t> errors, ICommunicationsContext context)
        {
            // Same as above, sent on the given channel through the channel overload of
            // ExecuteLowLevel.
            devices = null;
            String[] result;
            var executeOk = ExecuteLowLevel(commandQueue, channel, context, out result, true, Functions.EC_INIT_PROTOCOL, slot);
            ExtractDevices(result, out devices, errors);
            return executeOk;
        }

        /// <summary>
        /// Closes the EtherCAT protocol that was established by the INIT_PROTOCOL function.
        /// <paramref name="slot">The parameter slot is the same value that was passed to the CfgBusPhysicalNumber when starting the EtherCAT protocol, normally 0.</paramref>
        /// </summary>
        /// <returns>False if response was not OTHER:OK</returns>
        public static bool ExecuteCloseProtocol(CommandQueue commandQueue, int slot, ICommunicationsContext context)
        {
            return ExecuteLowLevel(commandQueue, context, true, Functions.EC_CLOSE_PROTOCOL, slot);
        }

        /// <summary>
        /// Gets whether the EtherCAT link is online
        /// <paramref name="slot">The parameter slot is the same value that was passed to the CfgBusPhysicalNumber when starting the EtherCAT protocol, normally 0.</paramref>
        /// <paramref name="online">True if the link is online</paramref>
        /// </summary>
        /// <returns>False if response was not OTHER:OK</returns>
        public static bool ExecuteGetLinkStatus(CommandQueue commandQueue, int slot, out bool online, ICommunicationsContext context)
        {
            // Only the first reply line is read, and any nonzero integer means online: "1" gives
            // true and "0" gives false. A missing or non-numeric line is reported and returns
            // false, with online left false.
            online = false;
            String[] result;
            if (!ExecuteLowLevel(commandQueue, context, out result, true, Functions.EC_GET_LINK_STATUS, slot, -1))
            {
                return false;
            }
            int online_val;
            if (result == null || result.Length == 0 || !int.TryParse(result[0], out online_val))
            {
                ReportError(context, Functions.EC_GET_LINK_STATUS, Resources.StrInvalidResponse);
                return false;
            }
            online = online_val != 0;
            return true;
        }

        /// <summary>
        /// Check whether the slave is online
        /// <paramref name="slot">The parameter slot is the same value that was passed to the CfgBusPhysicalNumber when starting the EtherCAT protocol, normally 0.</paramref>
        /// <paramref name="slave">Slave bus position</paramref>
        /// <paramref name="online">True if the slave is online</paramref>
        /// </summary>
        /// <returns>False if response was not OTHER:OK</returns>
        public static bool ExecuteIsSlaveOnline(CommandQueue commandQueue, int slot, uint slave, out bool online, ICommunicationsContext context)
        {
            // Reads the first line the same way as ExecuteGetLinkStatus. The slave's bus position
            // is sent between the slot and the trailing -1.
            online = false;
            String[] result;
            if (!ExecuteLowLevel(commandQueue, context, out result, true, Functions.EC_CHECK_SLAVE_ONLINE, slot, slave, -1))
            {
                return false;
            }
            int online_val;
            if (result == null || result.Length == 0 || !int.TryParse(result[0], out online_val))
            {
                ReportError(context, Functions.EC_CHECK_SLAVE_ONLINE, Resources.StrInvalidResponse);
                return false;
            }
            online = online_val != 0;
            return true;
        }

        /// <summary>
        /// Resets the slave fault
        /// <paramref name="axis">Axis number</paramref>
        /// </summary>
        /// <returns>false is response was not OTHER OK</returns>
        public static bool ExecuteSlaveReset(CommandQueue commandQueue, int axis, ICommunicationsContext context) 
        {
            return ExecuteLowLevel(commandQueue, context, true, Functions.EC_RESET_SLAVE_ERROR, axis);
        }

        /// <summary>
        /// Resets the slave fault
        /// <paramref name="axis">Axis number</paramref>
        /// <paramref name="mode">Reset mode</paramref>
        /// <paramref name="timeout">Time in ms before we give up waiting for the axis to respond to the reset request</paramref>
        /// </summary>
        /// <returns>false is response was not OTHER OK</returns>
        public static bool ExecuteSlaveReset(CommandQueue commandQueue, int axis, int mode, int timeout, ICommunicationsContext context) 
        {
            // Same reset with a mode and a timeout added after the axis number.
            return ExecuteLowLevel(commandQueue, context, true, Functions.EC_RESET_SLAVE_ERROR, axis, mode, timeout);
        }

        /// <summary>
        /// Get current EtherCAT slave state
        /// <paramref name="slot">The parameter slot is the same value that was passed to the CfgBusPhysicalNumber when starting the EtherCAT protocol, normally 0.</paramref> 
        /// <paramref name="slave">Bus position in ring of the slave</paramref>
        /// <paramref name="state">Slave state returned</paramref>
        /// </summary>
        /// <returns>False if response was not OTHER:OK or state was invalid</returns>
        public static bool ExecuteGetSlaveState(CommandQueue commandQueue, int slot, uint slave, out State_e state, ICommunicationsContext context)
        {
            // The first reply line is parsed as an integer and cast straight to State_e, so "3"
            // gives Operational and "-1" gives Bootstrap. An empty reply and a non-numeric line
            // are reported separately, and the latter message ends with the offending text.
            state = State_e.Unknown;
            String[] result;
            if (!ExecuteLowLevel(commandQueue, context, out result, true, Functions.EC_GET_SLAVE_STATE, slot, slave, -1))
            {
                return false;
            }
            if (result == null || result.Length < 1)
            {
                ReportError(context, Functions.EC_GET_SLAVE_STATE, Resources.StrInvalidResponse);
                return false;
            }
            Int32 s;
            if (!Int32.TryParse(result[0], out s))
            {
                ReportError(context, Functions.EC_GET_SLAVE_STATE, Resources.StrInvalidResponse_ + result[0]);
                return false;
            }
            state = (State_e) s;
            return true;
        }

        /// <summary>
        /// Asks one slave for another EtherCAT state (e.g. Bootstrap to load its firmware, Operational again after).
        /// <paramref name="slot">The parameter slot is the same value that was passed to the CfgBusPhysicalNumber when starting the EtherCAT protocol, normally 0.</paramref>
        /// <paramref name="slave">Bus position in ring of the slave</paramref>
        /// <paramref name="newState">The state the slave is to take</paramref>
        /// </summary>
        /// <returns>False if response was not OTHER:OK</returns>
        public static bool ExecuteSetSlaveState(CommandQueue commandQueue, int slot, uint slave, State_e newState, ICommunicationsContext context)
        {
            // The state is sent as its integer value. Example: slave 2 on slot 0 going to
            // Bootstrap sends "?ETHERCAT($69,0,2,-1,-1)".
            return ExecuteLowLevel(commandQueue, context, true, Functions.EC_SET_SLAVE_STATE, slot, slave, (int)newState, -1);
        }

        /// <summary>
        /// Changes the state of the master ring and informs all axes of the changes
        /// <paramref name="slot">The parameter slot is the same value that was passed to the CfgBusPhysicalNumber when starting the EtherCAT protocol, normally 0.</paramref> 
        /// <paramref name="newState">desired state, valid values are as below.
        ///  					-	1	Boot   
        ///  					0	Init   
        ///  					1	Pre-Op   
        ///  					2	Safe-Op   
        ///  					3	Op 
        /// </paramref>
        ///  	<paramref name="errors">List of errors, filled when the command fails</paramref> 
        /// </summary>
        /// <returns>False if response was not OTHER:OK</returns>
        public static bool ExecuteSetRingState(CommandQueue commandQueue, int slot, ETHERCAT.State_e newState, IList<ErrorInfo_t> errors, ICommunicationsContext context)
        {
            String[] result;
            // On success the reply is not parsed. On failure its lines go through ExtractDevices
            // only to collect error and warning lines into errors, and the device list built there
            // is dropped.
            bool ok = ExecuteLowLevel(commandQueue, context,
                            out result, true,
                            Functions.EC_SET_RING_STATE,
                            slot, (int)newState);
            if (ok)
            {
                return (true);
            }
            IEnumerable<DeviceInfo_t> devices = null;
            ExtractDevices(result, out devices, errors);
            return (false);
        }

        /// <summary>
        /// Changes the state of the master ring and informs all axes of the changes
        /// <paramref name="slot">The parameter slot is the same value that was passed to the CfgBusPhysicalNumber when starting the EtherCAT protocol, normally 0.</paramref> 
        /// <paramref name="newState">desired state, valid values are as below.
        ///  					-	1	Boot   
        ///  					0	Init   
        ///  					1	Pre-Op   
        ///  					2	Safe-Op   
        ///  					3	Op 
        /// </paramref>
        ///  	<paramref name="options">describes how to request the state in terms of time and whether changing the next state occurs</paramref> 
        /// </summary>
        /// <returns>False is response was not OTHER:OK</returns>
        public static bool ExecuteSetRingState(CommandQueue commandQueue, int slot, ETHERCAT.State_e newState, int options, ICommunicationsContext context)
        {
            // Variant that passes an options argument instead of collecting error lines; the reply
            // is not parsed.
            return ExecuteLowLevel(commandQueue, context,
                            true,
                            Functions.EC_SET_RING_STATE,
                            slot, (int)newState, options);
        }

        /// <summary>
        /// Return the number of bus slaves
        /// <paramref name="slot">The parameter slot is the same value that was passed to the CfgBusPhysicalNumber when starting the EtherCAT protocol, normally 0.</paramref> 
        /// <paramref name="slaves">Returns the number of slaves from the driver</paramref>  
        /// </summary>
        /// <returns>False if response was not OTHER:OK</returns>
        public static bool ExecuteGetNumSlaves(CommandQueue commandQueue, int slot, out int slaves, ICommunicationsContext context)
        {
            // slaves is 0 on every failure path. When the first line is not an integer, TryParse
            // also leaves it 0.
            slaves = 0;
            String[] result;
            if (!ExecuteLowLevel(commandQueue, context, out result, true, Functions.EC_GET_NUM_BUS_SLAVES, slot, -1))
            {
                return false;
            }
            if (result == null || result.Length < 1)
            {
                ReportError(context, Functions.EC_GET_NUM_BUS_SLAVES, Resources.StrInvalidResponse);
                return false;
            }
            if (!int.TryParse(result[0], out slaves))
            {
                ReportError(context, Functions.EC_GET_NUM_BUS_SLAVES, Resources.StrInvalidResponse_ + result[0]);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Return the master state which is the lowest of all the slaves
        /// <paramref name="slot">The parameter slot is the same value that was passed to the CfgBusPhysicalNumber when starting the EtherCAT protocol, normally 0.</paramref> 
        /// </summary>
        /// <param name="state">State of the master</param>
        /// <returns>False if response was not OTHER:OK</returns>
        public static bool ExecuteGetMasterState(CommandQueue commandQueue, int slot, out State_e state, ICommunicationsContext context)
        {
            // Reads the state like ExecuteGetSlaveState, with only the slot sent before the
            // trailing -1.
            state = State_e.Unknown;
            String[] result;
            if (!ExecuteLowLevel(commandQueue, context, out result, true, Functions.EC_GET_MASTER_STATE, slot, -1))
            {
                return false;
            }
            if (result == null || result.Length < 1)
            {
                ReportError(context, Functions.EC_GET_MASTER_STATE, Resources.StrInvalidResponse);
                return false;
            }
            Int32 s;
            if (!Int32.TryParse(result[0], out s))
            {
                ReportError(context, Functions.EC_GET_MASTER_STATE, Resources.StrInvalidResponse_ + result[0]);
                return false;
            }
            state = (State_e)s;
            return true;
        }

        /// <summary>
        /// Return the info on the EtherCAT devices
        /// <paramref name="slot">The parameter slot is the same value that was passed to the CfgBusPhysicalNumber when starting the EtherCAT protocol, normally 0.</paramref> 
        /// <paramref name="devices">Devices on the EtherCAT bus</paramref>
        /// <paramref name="errors">Collection of error information</paramref>
        /// </summary>
        /// <returns>false in error in response</returns>
        public static bool ExecuteGetDevicesInfo(CommandQueue commandQueue, int slot, out IEnumerable<DeviceInfo_t> devices, IList<ErrorInfo_t> errors, ICommunicationsContext context)
        {
            // Like ExecuteInitProtocol, this parses whatever reply lines there are even when the
            // success check fails. So a false return can come with a partial or empty device list.
            devices = null;
            String[] result;
            bool executeOk = ExecuteLowLevel(commandQueue, context,
                            out result, true,
                            Functions.EC_NW_DISPLAY_CONFIG,
                            slot);
            ExtractDevices(result, out devices, errors);
            return executeOk;
        }

        #region DeviceInfo parsing
        /// <summary>
        /// Each line is tried against the new-style pattern first and the old-style one second. A
        /// line that matches neither is skipped without a report. Error and warning lines become
        /// ErrorInfo_t entries and produce no device. deviceList is assigned before any parsing, so
        /// callers get an empty list rather than null, even for a null reply.
        /// </summary>
        private static void ExtractDevices(String[] result, out IEnumerable<DeviceInfo_t> deviceList, IList<ErrorInfo_t> errors)
        {
            var devices = new List<DeviceInfo_t>();
            deviceList = devices;
            if (result != null)
            {
                foreach (var s_u in result)
                {
                    bool isNewFormat = true;
                    var m = s_regDeviceInfoNew.Match(s_u);
                    if (!m.Success)
                    {
                        isNewFormat = false;
                        m = s_regDeviceInfoOld.Match(s_u);
                        if (!m.Success)
                        {
                            continue;
                        }
                    }
                    //prepare to parse
                    GroupCollection g = m.Groups;
                    if (g["error"].Success)
                    {
                        errors.Add(new ErrorInfo_t(g["error"].Value));
                        continue;
                    }
                    if (g["warning"].Success)
                    {
                        errors.Add(new ErrorInfo_t(g["warning"].Value, null, true));
                        continue;
                    }
                    String productName = null;
                    uint vendorID = 0;
                    uint productID = 0; ;
                    if (isNewFormat)
                    {
                        // Both ids go through long and are then cast without an overflow check, in
                        // the default unchecked context. So a negative id such as "-1" becomes
                        // 4294967295.
                        vendorID = (uint)long.Parse(g["vid"].Value);
                        productID = (uint)long.Parse(g["pid"].Value);
                    }
                    else
                    {
                        // Old-style lines carry a name and no ids, so vendorID and productID stay
                        // 0.
                        productName = g["name"].Value;
                    }
                    uint position = uint.Parse(g["pos"].Value);
                    uint alias = uint.Parse(g["alias"].Value);
                    uint configured = uint.Parse(g["conf"].Value);
                    var axisInfos = new List<AxisInfo_t>();
                    IORange_t[] io = null;
                    // The axes group holds the whole list, and matching s_regpartAxis over it
                    // again yields one match per item. E.g. "1:2:8,3" gives axis 1 with profile 2
                    // and mode 8, then axis 3 with neither. An empty list "()", or an old-style
                    // line with IO numbers, gives no axes.
                    var axes = g["axes"];
                    if (axes.Success)
                    {
                        MatchCollection matchAxes = Regex.Matches(axes.Value, s_regpartAxis, RegexOptions.Compiled);
                        axisInfos = new List<AxisInfo_t>();
                        foreach (Match ma in matchAxes)
                        {
                            GroupCollection gr = ma.Groups;
                            int axis_no = int.Parse(gr["a_no"].Value);
                            int? drive_profile = null;
                            var a_prof = gr["a_prof"];
                            if (a_prof.Success)
                            {
                                drive_profile = int.Parse(a_prof.Value);
                            }
                            int? drive_mode = null;
                            var a_mode = gr["a_mode"];
                            if (a_mode.Success)
                            {
                                drive_mode = int.Parse(a_mode.Value);
                            }
                            axisInfos.Add(new AxisInfo_t(axis_no, drive_profile, drive_mode));
                        }
                    }
                    if (isNewFormat)
                    {
                        // All start:count:type items of the new-style range list sit in the
                        // Captures of the one ior group, in line order. Each item is split on ':'
                        // into start, count and a type digit.
                        var c_ior = g["ior"];
                        if (c_ior.Success)
                        {
                            var crs = c_ior.Captures;
                            int n = crs.Count;
                            io = new IORange_t[n];
                            for (int i = 0; i < n; ++i)
                            {
                                var parts = crs[i].Value.Split(':');
                                int start = int.Parse(parts[0]);
                                int count = int.Parse(parts[1]);

                                var type = IOType_e.Unknown;
                                // Type digits 0 to 5 map to digital in, out and bidirectional,
                                // then analogue in, out and bidirectional; any other digit leaves
                                // Unknown. E.g. "16:4:3" is four analogue inputs starting at 16.
                                switch (parts[2])
                                {
                                    case "0": type = IOType_e.DigitalInputs; break;
                                    case "1": type = IOType_e.DigitalOutputs; break;
                                    case "2": type = IOType_e.DigitalBiDirectional; break;
                                    case "3": type = IOType_e.AnalogueInputs; break;
                                    case "4": type = IOType_e.AnalogueOutputs; break;
                                    case "5": type = IOType_e.AnalogueBiDirectional; break;
                                }

                                io[i] = new IORange_t(start, count, type);
                            }
                        }
                    }
                    else if (g["io"].Success)
                    {
                        // Old-style lines give four fixed ranges, in the order digital in, digital
                        // out, analogue in, analogue out. If any number fails to parse, the whole
                        // device is skipped rather than added without IO.
                        int sdin, ndin, sdout, ndout, sain, nain, saout, naout;
                        if (!int.TryParse(g["sdin"].Value, out sdin) ||
                            !int.TryParse(g["ndin"].Value, out ndin) ||
                            !int.TryParse(g["sdout"].Value, out sdout) ||
                            !int.TryParse(g["ndout"].Value, out ndout) ||
                            !int.TryParse(g["sain"].Value, out sain) ||
                            !int.TryParse(g["nain"].Value, out nain) ||
                            !int.TryParse(g["saout"].Value, out saout) ||
                            !int.TryParse(g["naout"].Value, out naout)
                            )
                        {
                            continue;
                        }

                        io = new IORange_t[] {
                            new IORange_t(sdin, ndin, IOType_e.DigitalInputs),
                            new IORange_t(sdout, ndout, IOType_e.DigitalOutputs),
                            new IORange_t(sain, nain, IOType_e.AnalogueInputs),
                            new IORange_t(saout, naout, IOType_e.AnalogueOutputs)
                        };
                    }
                    // add new device
                    devices.Add(new DeviceInfo_t(
                                vendorID, productID, productName,
                                position, alias, configured, io, axisInfos.ToArray())
                    );
                }
            }
        }
        #endregion

        #endregion

        #region GetKnownVendorsList
        /// <summary>
        /// Gets the raw list of known vendors.
        /// vendorsList may be null if the command fails.
        /// </summary>
        public static bool ExecuteGetKnownVendorsListRaw(CommandQueue commandQueue, out String[] vendorsList, ICommunicationsContext context)
        {
            // Each reply line names one vendor in "name (0xid)" form. ExecuteGetKnownVendorsList
            // turns those lines into NameAndId items.
            return ExecuteLowLevel(commandQueue, context, out vendorsList, true, Functions.EC_GET_VENDORS_LIST);
        }

        /// <summary>
        /// Gets the list of known vendors.
        /// </summary>
        public static bool ExecuteGetKnownVendorsList(CommandQueue commandQueue, out IEnumerable<NameAndId> vendorsList, ICommunicationsContext context)
        {
            // vendorsList stays null on failure. On success it holds the lines that parse, in
            // reply order, and may be empty.
            vendorsList = null;
            String[] result;
            if (!ExecuteGetKnownVendorsListRaw(commandQueue, out result, context))
            {
                return false;
            }
            vendorsList = ParseIdToNamesList(result);
            return true;
        }

        /// <summary>
        /// Gets the raw list of known products of a vendor.
        /// productsList may be null if the command fails.
        /// </summary>
        public static bool ExecuteGetKnownProductsListRaw(CommandQueue commandQueue, UInt32 vendorId, out String[] productsList, ICommunicationsContext context)
        {
            // Same function as the vendor list, with the vendor id as its one parameter.
            return ExecuteLowLevel(commandQueue, context, out productsList, true, Functions.EC_GET_VENDORS_LIST, vendorId);
        }

        /// <summary>
        /// Gets the list of known products.
        /// </summary>
        public static bool ExecuteGetKnownProductsList(CommandQueue commandQueue, UInt32 vendorId, out IEnumerable<NameAndId> productsList, ICommunicationsContext context)
        {
            productsList = null;
            String[] result;
            if (!ExecuteGetKnownProductsListRaw(commandQueue, vendorId, out result, context))
            {
                return false;
            }
            productsList = ParseIdToNamesList(result);
            return true;
        }
        /// <summary>
        /// Gets the raw list of User Defined products.
        /// productsList may be null if the command fails.
        /// </summary>
        public static bool ExecuteGetUserDefinedProductsListRaw(CommandQueue commandQueue, UInt32 vendorId, out String[] productsList, ICommunicationsContext context)
        {
            // Reads the user configuration with only a vendor id.
            // ExecuteGetUserDefinedProductsList reads the PU: header lines of this reply.
            return ExecuteLowLevel(commandQueue, context, out productsList, true, Functions.EC_UC_GET_SLAVE_CONFIG, vendorId);
        }

        /// <summary>
        /// Gets the list of User Defined products.
        /// </summary>
        public static Boolean ExecuteGetUserDefinedProductsList(CommandQueue commandQueue, UInt32 vendorId, out IEnumerable<NameAndId> productsList, ICommunicationsContext context)
        {
            productsList = null;
            String[] result;
            if (!ExecuteGetUserDefinedProductsListRaw(commandQueue, vendorId, out result, context))
            {
                return (false);
            }

            // Groups each PU: line's product id under its vendor id. Names are left empty, because
            // PU: lines carry none, and a product seen twice for the same vendor is kept once.
            // Only the requested vendor's list is returned. productsList is null when no line
            // names that vendor, though the method still returns true.
            var knownVendorsAndProducts = new List<Tuple<NameAndId, List<NameAndId>>>();

            foreach (var line in result)
            {
                var mUser = s_regUserProfileNew.Match(line);
                if (mUser.Success)
                {
                    //    PU:22221,10001,(8),-1
                    //    PU:22221,10005,(10),-1
                    UInt32 vid = UInt32.Parse(mUser.Groups["vid"].Value);
                    var knownProducts = knownVendorsAndProducts.FirstOrDefault(vap => vap.Item1.Id == vid)?.Item2;
                    if (knownProducts == null)
                    {
                        knownProducts = new List<NameAndId>();
                        knownVendorsAndProducts.Add(new Tuple<NameAndId, List<NameAndId>>(new NameAndId(vid, String.Empty), knownProducts));
                    }
                    UInt32 pid = UInt32.Parse(mUser.Groups["pid"].Value);
                    if (knownProducts.FirstOrDefault(p => p.Id == pid) == null)
                    {
                        knownProducts.Add(new NameAndId(pid, String.Empty));
                    }
                }
            }
            var products = knownVendorsAndProducts.FirstOrDefault(vap_ => vap_.Item1.Id == vendorId);
            productsList = products == null ? null : products.Item2;

            return (true);
        }

        /// <summary>
        /// Parse a list of lines, where the format is name (id)
        /// </summary>
        /// <param name="responses"></param>
        /// <returns></returns>
        public static IEnumerable<NameAndId> ParseIdToNamesList(IEnumerable<String> responses)
        {
            // Lines that do not match, or whose hex id does not fit in 32 bits, are skipped, so
            // the result can be shorter than the input. E.g. "Widget 8 (0x1f)" gives id 31 and
            // name "Widget 8". responses must not be null, because the foreach would throw.
            var list = new List<NameAndId>();
            foreach (String s in responses)
            {
                //Snap 24BDC (0x139c)
                //Snap 32BDC (0x139d)
                //Snap ADC8 (0x139e)
                //Snap DAC8-H (0x1501)
                //Snap DAC8-L (0x1502)

                var m = s_regNameIdList.Match(s);
                if (m.Success)
                {
                    var groupID = m.Groups["id"];
                    uint id;
                    var groupName = m.Groups["name"];
                    if (uint.TryParse(groupID.Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out id))
                    {
                        list.Add(new NameAndId(id, groupName.Value));
                    }
                }
            }
            return (list);
        }

        #endregion

        #region Get known profile file
        private static void InitKnownPDOs()
        {

        }

        /// <summary>
        /// Get the slave configuration (normal profiles and user defined profiles)
        /// </summary>
        public static bool ExecuteGetRawSlaveConfig(CommandQueue commandQueue, Functions function, uint vendorID, uint productID, out String[] response, ICommunicationsContext context)
        {
            // function chooses which profile list is read, e.g. EtherCATConfig for the
            // controller's profiles or EtherCATConfigUD for the user-defined ones. The raw reply
            // lines are returned for the caller to parse.
            return (ExecuteLowLevel(commandQueue, context, out response, true,
                            function,
                            vendorID, productID));
        }

        /// <summary>
        /// Get the slave configuration (normal profiles and user defined profiles)
        /// </summary>
        public static bool ExecuteGetRawSlaveConfigWithOptions(CommandQueue commandQueue, Functions function, uint vendorID, uint productID, uint profileNo, int vr_index,UInt32 format, out String[] response, ICommunicationsContext context)
        {
            // Adds the profile number, vr_index and format after the ids, in that order.
            return (ExecuteLowLevel(commandQueue, context, out response, true,
                            function,
                            vendorID, productID, profileNo, vr_index,format));
        }

        /// <summary>
        /// Reads new-style profile text line by line while keeping a current profile. A P: header,
        /// or PU: when userDefined, selects an existing profile with the same vid, pid, profile
        /// number, axis types and flag, or adds a new one. The PDO:, COE: and IO: lines that follow
        /// attach to it. hasAxisOffset selects the PDO form that ends in ",axisoffset". response
        /// must not be null.
        /// </summary>
        public static void ParseRawDataNew(String[] response, ICollection<ProfileInfo_t> profileInfos, Boolean userDefined, Boolean hasAxisOffset)
        {
            if (profileInfos == null)
            {
                throw new ArgumentNullException("profileInfos");
            }
           
            // The header pattern follows userDefined. With it set, P: lines are not headers, and
            // without it PU: lines are not; such a line then matches nothing else and ends the
            // current profile.
            var regexp = userDefined ? s_regUserProfileNew : s_regProfileNew;
            var profile = (ProfileInfo_t)null;

            foreach (String s in response)
            {
                var m = regexp.Match(s);
                if (m.Success)
                {
                    var g = m.Groups;

                    //e.g. "P:0,3234,101,0"
                    var vid = (UInt32)Int64.Parse(g["vid"].Value);
                    // vid and pid go through Int64 and are then cast, so a negative value such as
                    // -1 becomes 4294967295 instead of failing to parse.
                    var pid = (UInt32)Int64.Parse(g["pid"].Value);

                    // At this time we don't know the length of axis
                    uint[] atypes = null;
                    var at_val = (UInt32)0;
                    // A plain number gives a one-element array. Otherwise the brackets are trimmed
                    // and the list is split on commas, so "(65,65)" gives {65, 65}. E.g. the
                    // header "P:2,16,65,3" gives vid 2, pid 16, axis types {65} and profile number
                    // 3.
                    if (UInt32.TryParse(g["at"].Value, out at_val))
                    {
                        atypes = new uint[] { at_val };
                    }
                    else
                    {
                        var at_array = g["at"].Value.Trim(new char[] { '(', ')' });
                        atypes = at_array.Split(new char[] { ',' }).Select(atype_val => UInt32.Parse(atype_val)).ToArray(); 
                    }
                    // The profile number also goes through Int64, so -1 stays -1 after the cast to
                    // Int32.
                    var prn = (Int32)Int64.Parse(g["prn"].Value);

                    // A header repeated with the same keys reuses the existing profile, so the
                    // lines after it add to the entries already there.
                    profile = profileInfos.FirstOrDefault(p => p.Match(vid, pid, prn, atypes, userDefined));
                    if (profile == null)
                    {
                        profile = new ProfileInfo_t(vid, pid, Protocol_e.CoE, atypes, prn, userDefined);
                        profileInfos.Add(profile);
                    }
                }
                else if (profile != null)
                {
                    // While a profile is current, each line is tried in turn as a PDO line, then
                    // as an end-of-data marker (user-defined only), then as a CoE line, then as an
                    // IO line.
                    m = hasAxisOffset ? s_regPDOLineNewWithAxisOffset.Match(s) : s_regPDOLineNew.Match(s);
                    if (m.Success)
                    {
                        var g = m.Groups;
                        // d = 1 puts the entry in RxPDOEntries and d = 0 puts it in TxPDOEntries.
                        var txPDO = g["d"].Value == "1";
                        var name = g["name"].Value;
                        var pdo = PDOType_e.Unknown;
                        // A name missing from s_KnownPDOTypes still becomes an entry, with type
                        // Unknown and the raw name as its description.
                        if (s_KnownPDOTypes.ContainsKey(name))
                        {
                            pdo = (PDOType_e)s_KnownPDOTypes.GetValue(name);
                        }
                        var i = int.Parse(g["i"].Value);

                        var bitLength = int.Parse(g["bl"].Value);

                        // Without the axis-offset form, every entry starts at offset 0.
                        // FixAxisOffsets later infers offsets from restarts in the index when
                        // IOInfo is assigned.
                        var axisOffset = hasAxisOffset ? int.Parse(g["ao"].Value) : 0;

                        var pdoEntry = new PDOEntry_t(i, pdo, name, bitLength, axisOffset);
                        if (txPDO)
                        {
                            profile.RxPDOEntries.Add(pdoEntry);
                        }
                        else
                        {
                            profile.TxPDOEntries.Add(pdoEntry);
                        }

                        // A protocol word overrides the profile's Protocol, so the last PDO line
                        // that carries one decides it. The comparison is case-sensitive, so "coe"
                        // gives Unknown.
                        var mbt = g["mbt"];
                        if (mbt.Success)
                        {
                            switch (mbt.Value)
                            {
                                case "CoE":
                                    profile.Protocol = Protocol_e.CoE;
                                    break;
                                case "SoE":
                                    profile.Protocol = Protocol_e.SoE;
                                    break;
                                default:
                                    profile.Protocol = Protocol_e.Unknown;
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // For user-defined data, an end-of-data line is skipped and the profile
                        // stays current. For other data the same line falls through, matches
                        // nothing else and ends the profile.
                        if (userDefined)
                        {
                            m = s_regPDOEndOfDataUser.Match(s);
                            if (m.Success)
                            {
                                continue;
                            }
                        }

                        // User-defined CoE lines carry six numbers and the others five. Both forms
                        // fill index, subindex, length, data and state from their named groups, so
                        // "COE:24672,0,1,8,1" gives index 0x6060, subindex 0, length 1, data 8 and
                        // state 1.
                        m = userDefined ?
                            s_regCoELineUserNew.Match(s) :
                            s_regCoELineNew.Match(s);

                        if (m.Success)
                        {
                            var g = m.Groups;
                            var i = UInt32.Parse(g["i"].Value);
                            var si = UInt32.Parse(g["si"].Value);
                            var l = UInt32.Parse(g["l"].Value);
                            var d = UInt32.Parse(g["d"].Value);
                            var st = UInt32.Parse(g["st"].Value);

                            var coeEntry = new CoEEntry_t(i, si, l, d, st);
                            profile.CoEEntries.Add(coeEntry);
                        }
                        else
                        {
                            m = s_regIOLineNew.Match(s);
                            if (m.Success)
                            {
                                var g = m.Groups;
                                var ax = UInt32.Parse(g["ax"].Value);
                                var di = UInt32.Parse(g["di"].Value);
                                var d0 = UInt32.Parse(g["do"].Value);
                                var ai = UInt32.Parse(g["ai"].Value);
                                var ao = UInt32.Parse(g["ao"].Value);

                                // Assigning IOInfo here runs the drive adjustment on the PDO
                                // entries read so far, and an IO line does not end the profile. An
                                // IO line placed before the PDO lines would adjust empty lists.
                                profile.IOInfo = new IOInfo_t { NumAxes = ax, NumDigIn = di, NumDigOut = d0, NumAnaIn = ai, NumAnaOut = ao };
                            }
                            else
                            {
                                // Any other line ends the current profile. Later lines other than
                                // headers are then ignored until the next header.
                                profile = (ProfileInfo_t)null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Old-style counterpart of ParseRawDataNew. Headers give hex ids with names, two heading
        /// lines pick the PDO list, and PDO lines seen before either heading are dropped. When
        /// knownVendorsAndProducs is given, each header also records its vendor and product there.
        /// Profiles are matched without the user-defined flag, so a header can reuse a profile
        /// created with the other flag value.
        /// </summary>
        public static void ParseRawDataOld(String[] response, Boolean userDefined, ICollection<ProfileInfo_t> profileInfos, List<Tuple<NameAndId, List<NameAndId>>> knownVendorsAndProducs = null)
        {
            if (profileInfos == null)
            {
                throw new ArgumentNullException("profileInfos");
            }

            var profile = (ProfileInfo_t)null;
            var txPDO = false;
            var rxPDO = false;

            foreach (String s in response)
            {
                var m = s_regProfileOld.Match(s);
                if (m.Success)
                {
                    var g = m.Groups;

                    // Ids always have eight hex digits here, so 0x00000010 gives 16.
                    var vid = uint.Parse(g["vid"].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    var pid = uint.Parse(g["pid"].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    if (knownVendorsAndProducs != null)
                    {
                        var vendor = g["vn"].Value;
                        var product = g["pn"].Value;

                        // A vendor is added once per vendor id, named from the first header seen
                        // for it; later headers add products but do not rename the vendor. A
                        // product keeps the first name given for its id.
                        var productsRecord = knownVendorsAndProducs.FirstOrDefault(vap => vap.Item1.Id == vid);
                        var products = productsRecord != null ? productsRecord.Item2 : null;
                        if (products == null)
                        {
                            products = new List<NameAndId>();
                            productsRecord = new Tuple<NameAndId, List<NameAndId>>(new NameAndId(vid, vendor), products);
                            knownVendorsAndProducs.Add(productsRecord);
                        }
                        if (!products.Any(p => p.Id == pid))
                        {
                            products.Add(new NameAndId(pid, product));
                        }
                    }
                    
                    // Old headers give a single axis type, so the profile starts with a
                    // one-element AxisType until IOInfo resizes it.
                    var at = UInt32.Parse(g["at"].Value);
                    var prn = int.Parse(g["prn"].Value);

                    profile = profileInfos.FirstOrDefault(p => p.Match(vid, pid, prn, new uint[] { at }));
                    if (profile == null)
                    {
                        profile = new ProfileInfo_t(vid, pid, Protocol_e.CoE, new uint[] { at }, prn, userDefined);
                        profileInfos.Add(profile);
                    }
                    // A new header clears the section, so each profile's PDO lines need a fresh
                    // heading.
                    txPDO = false;
                    rxPDO = false;
                }
                else if (profile != null)
                {
                    // A line starting with the output-from-slave heading sets rxPDO, which sends
                    // later PDO lines to TxPDOEntries. The input-to-slave heading sets txPDO and
                    // sends them to RxPDOEntries.
                    if (s.StartsWith(s_sTxPDO))
                    {
                        if (profile != null)
                        {
                            txPDO = false;
                            rxPDO = true;
                        }
                    }
                    else if (s.StartsWith(s_sRxPDO))
                    {
                        if (profile != null)
                        {
                            txPDO = true;
                            rxPDO = false;
                        }
                    }
                    else
                    {
                        //e.g. "01:  Inputs0 (Digital IO) (  8 bytes)"
                        m = s_regPDOLineOld.Match(s);
                        // A PDO line before any heading is consumed without adding anything. The
                        // continue also stops it from being tried as a CoE or IO line, or from
                        // ending the profile.
                        if (m.Success)
                        {
                            if (profile != null && (txPDO || rxPDO))
                            {
                                var g = m.Groups;
                                var name = g["name"].Value;
                                var pdo = PDOType_e.Unknown;
                                if (s_KnownPDOTypes.ContainsKey(name))
                                {
                                    pdo = (PDOType_e)s_KnownPDOTypes.GetValue(name);
                                }
                                var i = int.Parse(g["i"].Value);
                                var bitLength = int.Parse(g["bl"].Value);
                                // Old PDO lines have no axis-offset field, so entries start at
                                // offset 0 and get their offsets inferred when IOInfo is set.
                                var pdoEntry = new PDOEntry_t(i, pdo, name, bitLength);
                                if (txPDO)
                                {
                                    profile.RxPDOEntries.Add(pdoEntry);
                                }
                                else if (rxPDO)
                                {
                                    profile.TxPDOEntries.Add(pdoEntry);
                                }

                                var mbt = g["mbt"];
                                if (mbt.Success)
                                {
                                    switch (mbt.Value)
                                    {
                                        case "CoE":
                                            profile.Protocol = Protocol_e.CoE;
                                            break;
                                        case "SoE":
                                            profile.Protocol = Protocol_e.SoE;
                                            break;
                                        default:
                                            profile.Protocol = Protocol_e.Unknown;
                                            break;
                                    }
                                }
                            }
                            continue;
                        }

                        // Index, subindex and data are hex and length is decimal. The state comes
                        // from the target word s2, ignoring case: init 0, pre-op 1, safe-op 2, op
                        // 3, and any other word 0. E.g. "0x6060:0x0 (1) = 0x8 on pre-op to
                        // safe-op" gives state 2.
                        m = s_regCoELineOld.Match(s);
                        if (m.Success)
                        {
                            var g = m.Groups;
                            var i = UInt32.Parse(g["i"].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                            var si = UInt32.Parse(g["si"].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                            var l = UInt32.Parse(g["l"].Value);
                            var d = UInt32.Parse(g["d"].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                            var st = (UInt32)0;
                            switch (g["s2"].Value.ToLower())
                            {
                                case "init": st = 0; break;
                                case "pre-op": st = 1; break;
                                case "safe-op": st = 2; break;
                                case "op": st = 3; break;
                            }

                            var coeEntry = new CoEEntry_t(i, si, l, d, st);
                            profile.CoEEntries.Add(coeEntry);
                        }
                        else
                        {
                            m = s_regIOLineOld.Match(s);
                            if (m.Success)
                            {
                                var g = m.Groups;
                                var ax = UInt32.Parse(g["ax"].Value);
                                var di = UInt32.Parse(g["di"].Value);
                                var d0 = UInt32.Parse(g["do"].Value);
                                var ai = UInt32.Parse(g["ai"].Value);
                                var ao = UInt32.Parse(g["ao"].Value);

                                // As in the new parser, this runs the axis and PDO adjustment on
                                // the entries read so far.
                                profile.IOInfo = new IOInfo_t { NumAxes = ax, NumDigIn = di, NumDigOut = d0, NumAnaIn = ai, NumAnaOut = ao };
                            }
                            else
                            {
                                // Any line that matches nothing ends the current profile until the
                                // next header.
                                profile = (ProfileInfo_t)null;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Get/Set ESI
        /// <summary>
        /// 2 byte ushort
        /// </summary>
        public static Boolean ExecuteGetESIValue(CommandQueue commandQueue, int slot, UInt32 slave_pos, UInt32 mem_offset, out UInt16 value, ICommunicationsContext context)
        {
            value = 0;
            String[] result;
            if (!ExecuteLowLevel(commandQueue, context, out result, true, Functions.EC_GET_SLAVE_ESI, slot, slave_pos, mem_offset, 2, -1))
            {
                return (false);
            }

            long large;

            // The first reply line is read as a long and truncated to 16 bits without an overflow
            // check, so "70000" gives 4464 and "-1" gives 65535. A non-numeric line returns false
            // with value 0 and no error report.
            if (result.Length != 0 && long.TryParse(result[0], out large))
            {
                value = unchecked((UInt16)large);
                return (true);
            }

            return (false);
        }

        /// <summary>
        /// 4 byte uint
        /// </summary>
        public static Boolean ExecuteGetESIValue(CommandQueue commandQueue, int slot, UInt32 slave_pos, UInt32 mem_offset, out UInt32 value, ICommunicationsContext context)
        {
            value = 0;
            String[] result;
            if (!ExecuteLowLevel(commandQueue, context, out result, true, Functions.EC_GET_SLAVE_ESI, slot, slave_pos, mem_offset, 4, -1))
            {
                return (false);
            }

            long large;

            // Truncated to 32 bits, so "-1" gives 4294967295 and "4294967296" gives 0.
            if (result.Length != 0 && long.TryParse(result[0], out large))
            {
                value = unchecked((UInt32)large);
                return (true);
            }

            return (false);
        }

        /// <summary>
        /// 2 byte ushort
        /// </summary>
        public static Boolean ExecuteSetESIValue(CommandQueue commandQueue, int slot, UInt32 slave_pos, UInt32 mem_offset, ushort value, ICommunicationsContext context)
        {
            // The byte count goes before the value. For example, slot 0, slave 1, offset 16 and
            // value 5 send "?ETHERCAT($60,0,1,16,2,5)".
            return (ExecuteLowLevel(commandQueue, context, true, Functions.EC_SET_SLAVE_ESI, slot, slave_pos, mem_offset, 2, value));
        }

        /// <summary>
        /// 4 byte uint
        /// </summary>
        public static Boolean ExecuteSetESIValue(CommandQueue commandQueue, int slot, UInt32 slave_pos, UInt32 mem_offset, uint value, ICommunicationsContext context)
        {
            // Same write with a byte count of 4.
            return (ExecuteLowLevel(commandQueue, context, true, Functions.EC_SET_SLAVE_ESI, slot, slave_pos, mem_offset, 4, value));
        }

        /// <summary>
        /// Manual Calculation of ESI Checksum
        /// </summary>
        public static Byte CalculateSiiChecksum(UInt16[] data)
        {
            // data must hold at least seven words. Only the first seven are used, and any further
            // elements are ignored.
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            if (data.Length < 7)
            {
                throw new ArgumentException(Resources.StrExpectingAnArrayOfAtLeast7Elements, "data");
            }

            var bytes = new byte[14];
            var i = 0;
            var b = 0;

            // Each word is split low byte first, so 0x1234 becomes 0x34 then 0x12. The seven words
            // give the 14 bytes that are passed to CRC8.CalcCRC together with the count 7.
            while (i < 7)
            {
                var w = data[i];

                bytes[b++] = unchecked((Byte)(w & 0xff));
                bytes[b++] = unchecked((Byte)((w >> 8) & 0xff));
                ++i;
            }
            return CRC8.CalcCRC(bytes, 7);
        }
        #endregion

        #region ESC Setup
        /// <summary>
        /// Writes a 1 byte ESC value.
        /// </summary>
        public static Boolean ExecuteSetESCValue(CommandQueue commandQueue, Int32 slot, UInt32 slave_pos, UInt32 mem_offset, Byte value, ICommunicationsContext context)
        {
            // The value is sent as decimal text after a byte count of 1, 2 or 4, chosen by the
            // overload's value type. E.g. Byte 255 at offset 0x120 on slave 0, slot 0 sends
            // "?ETHERCAT($30,0,0,288,1,255)".
            return (ExecuteLowLevel(commandQueue, context, true,
                            Functions.EC_SET_SLAVE_ESC_AUTO,
                            slot, slave_pos, mem_offset, 1, value.ToString()));
        }

        /// <summary>
        /// Writes a 2 byte ESC value.
        /// </summary>
        public static Boolean ExecuteSetESCValue(CommandQueue commandQueue, Int32 slot, UInt32 slave_pos, UInt32 mem_offset, UInt16 value, ICommunicationsContext context)
        {
            return (ExecuteLowLevel(commandQueue, context, true,
                            Functions.EC_SET_SLAVE_ESC_AUTO,
                            slot, slave_pos, mem_offset, 2, value.ToString()));
        }

        /// <summary>
        /// Writes a 4 byte ESC value.
        /// </summary>
        public static Boolean ExecuteSetESCValue(CommandQueue commandQueue, Int32 slot, UInt32 slave_pos, UInt32 mem_offset, UInt32 value, ICommunicationsContext context)
        {
            return (ExecuteLowLevel(commandQueue, context, true,
                            Functions.EC_SET_SLAVE_ESC_AUTO,
                            slot, slave_pos, mem_offset, 4, value.ToString()));
        }

        /// <summary>
        /// Reads a 1 byte ESC value.
        /// </summary>
        public static Boolean ExecuteGetESCValue(CommandQueue commandQueue, int slot, UInt32 slave_pos, UInt32 mem_offset, out Byte value, ICommunicationsContext context)
        {
            value = 0;
            String[] result;
            if (!ExecuteLowLevel(commandQueue, context, out result, true, Functions.EC_GET_SLAVE_ESC_AUTO, slot, slave_pos, mem_offset, 1, -1))
            {
                return (false);
            }

            long large;

            // Same read pattern as the ESI getters, truncated to 8 bits, so "300" gives 44.
            if (result.Length != 0 && long.TryParse(result[0], out large))
            {
                value = unchecked((Byte)large);
                return (true);
            }
            
            return (false);
        }

        /// <summary>
        /// Reads a 2 byte ESC value.
        /// </summary>
        public static bool ExecuteGetESCValue(CommandQueue commandQueue, int slot, UInt32 slave_pos, UInt32 mem_offset, out UInt16 value, ICommunicationsContext context)
        {
            value = 0;
            String[] result;
            if (!ExecuteLowLevel(commandQueue, context, out result, true, Functions.EC_GET_SLAVE_ESC_AUTO, slot, slave_pos, mem_offset, 2, -1))
            {
                return (false);
            }

            long large;

            if (result.Length != 0 && long.TryParse(result[0], out large))
            {
                value = unchecked((UInt16)large);
                return (true);
            }

            return (false);
        }

        /// <summary>
        /// Reads a 4 byte ESC value.
        /// </summary>
        public static Boolean ExecuteGetESCValue(CommandQueue commandQueue, int slot, UInt32 slave_pos, UInt32 mem_offset, out UInt32 value, ICommunicationsContext context)
        {
            value = 0;
            String[] result;
            if (!ExecuteLowLevel(commandQueue, context, out result, true, Functions.EC_GET_SLAVE_ESC_AUTO, slot, slave_pos, mem_offset, 4, -1))
            {
                return (false);
            }

            long large;

            if (result.Length != 0 && long.TryParse(result[0], out large))
            {
                value = unchecked((UInt32)large);
                return (true);
            }

            return (false);
        }
        #endregion

        #region User Defined
        /// <summary>
        /// Reset to an empty configuration
        /// </summary>
        /// <returns></returns>
        public static Boolean ResetEC_EXTEND(CommandQueue commandQueue, ICommunicationsContext oc)
        {
            // Sends the user-configuration reset with no parameters, as "?ETHERCAT($100)".
            return (ExecuteLowLevel(commandQueue, oc, true,
                            Functions.EC_UC_RESET));
        }

        /// <summary>
        /// Verify the new configuration
        /// </summary>
        public static Boolean ValidateEC_EXTEND(CommandQueue commandQueue, ICommunicationsContext oc)
        {
            String[] response;
            // When validation fails and the reply has lines, every error already in oc.Error is
            // cleared. It is replaced by one ErrorContext.MinoLinError built from the first reply
            // line, so that line is the only error left.
            var success = ExecuteLowLevel(commandQueue, oc, out response, true, Functions.EC_UC_VALIDATE);
            if (!success && response != null && response.Length != 0)
            {
                oc.Error.Clear();
                oc.Error.Add(new ErrorContext.MinoLinError(response[0]));
            }
            return (success);
        }
        #endregion

        #region CoE Support

        /// <summary>
        /// CANopen over EtherCAT support.
        /// </summary>
        public static class CoE
        {
            #region ObjectInfo
            /// <summary>
            /// Info fields
            /// </summary>
            [Flags]
            public enum InfoFields
            {
                /// <summary>
                /// None
                /// </summary>
                none = 0x0,
                /// <summary>
                /// Index.
                /// </summary>
                index = 0x01,
                /// <summary>
                /// Sub index.
                /// </summary>
                subIndex = index << 1,
                /// <summary>
                /// maxSubIndex shares subIndex's bit, valueInfo shares objType's and data shares
                /// name's. So an object's max-subindex line and an entry's subindex line set the
                /// same bit, and an entry's value-info and data lines count under objType and name.
                /// The bits are index 1, subIndex 2, objType 4, dataType 8, name 16, access 32,
                /// bitLength 64.
                /// </summary>
                maxSubIndex = subIndex,
                /// <summary>
                /// Object type.
                /// </summary>
                objType = subIndex << 1,
                valueInfo = objType,
                /// <summary>
                /// Type of the data.
                /// </summary>
                dataType = objType << 1,
                /// <summary>
                /// Name of the object.
                /// </summary>
                name = dataType << 1,
                data = name,
                /// <summary>
                /// Access flags.
                /// </summary>
                access = name << 1,
                /// <summary>
                /// The number of bits of the value 0 indicates a variable-length object
                /// </summary>
                bitLength = access << 1,
                /// <summary>
                /// Checks that all the required fields were found.
                /// </summary>
                reqiredObjFields = index | objType | dataType | maxSubIndex,
                /// <summary>
                /// reqiredObjFields is 15 (index, subIndex, objType, dataType) and
                /// reqiredEntryFields is 11 (index, subIndex, dataType). HasFlag passes only when
                /// all of those bits are set, so an object reply with no Name line still passes.
                /// </summary>
                reqiredEntryFields = index | subIndex | dataType,

                // Other names the CoE views use for the fields above; OD is the value info.
                Index = index, SubIndex = subIndex, MaxSubIndex = maxSubIndex, ObjType = objType,
                ValueInfo = valueInfo, OD = valueInfo, DataType = dataType, Name = name, Data = data,
                Access = access, BitLength = bitLength
            }
            /// <summary>
            /// Describes the data assigned to the Object dictionary entries.
            /// </summary>
            [Flags]
            public enum ValueInfo
            {
                /// <summary>
                /// No options
                /// </summary>
                none = 0x0,
                /// <summary>
                /// Cast straight from an entry's hex value-info line, so bits outside these four
                /// stay in the value.
                /// </summary>
                unitType = 0x08,
                defaultValue = 0x10,
                minValue = 0x20,
                maxValue = 0x40
            }

            /// <summary>
            /// Describes the data assigned to the Object dictionary entries.
            /// </summary>
            public enum ObjType
            {
                /// <summary>
                /// Cast straight from the Object Code line, so an unlisted code keeps its number
                /// rather than becoming Unknown.
                /// </summary>
                Variable    = 7,
                Array       = 8,
                Record      = 9,
                Unknown     = -1,
            };

            /// <summary>
            /// Gets information about a CoE object, as described by Index
            /// </summary>
            [Serializable]
            public class ObjectInfo
            {
                /// <summary>
                /// Name
                /// </summary>
                public string Name { get; set; }
                /// <summary>
                /// Index
                /// </summary>
                public uint Index { get; set; }
                /// <summary>
                /// MaxSubIndex
                /// </summary>
                public uint MaxSubIndex { get; set; }
                /// <summary>
                /// ObjType
                /// </summary>
                public ObjType ObjType { get; set; }                
                /// <summary>
                /// DataType
                /// </summary>
                public CO.DataType DataType { get; set; }
                /// <summary>
                /// Which of the fields where found (if any).
                /// </summary>
                public InfoFields ValidFields { get; set; }
                /// <summary>
                /// Gets information about a CoE object of a device.
                /// </summary>
                public static bool GetInfo(CommandQueue commandQueue, int slot, uint device, uint index, out ObjectInfo objInfo,
                                           ICommunicationsContext context)
                {
                    // Sends selector 1 with the index, and each reply line must name one field. An
                    // unrecognised line is reported but does not fail the call. A duplicated
                    // field, an unparsable value, or an index other than the one requested fails
                    // it at once.
                    objInfo = null;
                    String[] list;
                    if (!ExecuteLowLevel(commandQueue, context, out list,
                                 true,
                                 Functions.EC_GET_SLAVE_CANOPEN_OBJ_INFO,
                                 slot, device, 1, index))
                    {
                        return (false);
                    }
                    var errorPrefix = string.Format(Resources.StrCoEObject0x_0_Description_, index);
                    var objInfo_ = new ObjectInfo();
                    // Records which fields have been read, so that duplicates can be rejected and
                    // the required fields checked at the end.
                    var foundInfoFields = InfoFields.none;
                    uint subIndex = 0;
                    foreach (var line in list)
                    {
                        var m = s_regObjInfo.Match(line);
                        if (!m.Success)
                        {
                            ReportError(context, Functions.EC_GET_SLAVE_CANOPEN_OBJ_INFO, errorPrefix + Resources.StrUnrecognizedLineInResponse_ + line);
                            continue;
                        }
                        var groups = m.Groups;
                        uint test_index = 0;
                        bool? result;
                        // The field helpers return null when a line is not their field, so they
                        // are tried in turn until one returns true. A false result means the line
                        // was that field but was duplicated or malformed, and the helper has
                        // already reported it.
                        result = TryGetHexIntInfoField(groups, "id", ref foundInfoFields, InfoFields.index, out test_index, errorPrefix, context);
                        if (result == false)
                        {
                            return (false);
                        }
                        if (result == true)
                        {
                            // E.g. asking for 0x6060 and receiving "Index: 0x6061" fails here with
                            // the received index in the message.
                            if (index != test_index)
                            {
                                ReportError(context, Functions.EC_GET_SLAVE_CANOPEN_OBJ_INFO, String.Format(Resources.Str_0_indexMismatch0x_1_, errorPrefix, test_index));
                                return (false);
                            }
                            objInfo_.Index = test_index;
                            continue;
                        }
                        int val;
                        result = TryGetIntInfoField(groups, "dt", ref foundInfoFields, InfoFields.dataType, out val, errorPrefix, context);
                        if (result == false)
                        {
                            return (false);
                        }
                        if (result == true)
                        {
                            objInfo_.DataType = (CO.DataType)val;
                            continue;
                        }
                        result = TryGetIntInfoField(groups, "oc", ref foundInfoFields, InfoFields.objType, out val, errorPrefix, context);
                        if (result == false)
                        {
                            return (false);
                        }
                        if (result == true)
                        {
                            objInfo_.ObjType = (ObjType)val;
                            continue;
                        }
                        // The max-subindex value is recorded under the subIndex bit, which
                        // maxSubIndex shares.
                        result = TryGetIntInfoField(groups, "msi", ref foundInfoFields, InfoFields.subIndex, out subIndex, errorPrefix, context);
                        if (result == false)
                        {
                            return (false);
                        }
                        if (result == true)
                        {
                            objInfo_.MaxSubIndex = subIndex;
                            continue;
                        }
                        // The delegate stores the name. It runs only after the duplicate check and
                        // always reports success.
                        result = TryGetInfoField(groups, "name", ref foundInfoFields, InfoFields.name,
                            delegate(String field) 
                            {
                                objInfo_.Name = field;
                                return(true);
                            },
                            errorPrefix, context);
                        if (result == false)
                        {
                            return (false);
                        }
                        if (result == true)
                        {
                            continue;
                        }
                    }
                    objInfo_.ValidFields = foundInfoFields;

                    // Example: lines for index, data type, max subindex and object code set bits
                    // 1, 8, 2 and 4, giving 15, and pass even without a name. Dropping the Object
                    // Code line leaves 11, which fails.
                    if (!foundInfoFields.HasFlag(InfoFields.reqiredObjFields))
                    {
                        ReportError(context, Functions.EC_GET_SLAVE_CANOPEN_OBJ_INFO, errorPrefix + Resources.StrMissingFields);
                        return (false);
                    }

                    objInfo = objInfo_;
                    return (true);
                }

                /// <summary>
                /// Each line is one of "Index: 0x…", "Data Type: n", "Max subindex: n", "Object
                /// Code: n" or "Name: text". Matching ignores case, and there is exactly one space
                /// after each colon.
                /// </summary>
                private static Regex s_regObjInfo = new Regex("^(?:(?:Index: 0x(?'id'[\\da-f]+))|(?:Data Type: (?'dt'\\d+))|(?:Max subindex: (?'msi'\\d+))|(?:Object Code: (?'oc'\\d+))|(?:Name: (?'name'.+)))$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            }
            
            /// <summary>
            /// Gets information about a CoE object by device.
            /// </summary>   
            public static bool ExecuteGetCoEObjectInfo(CommandQueue commandQueue, int slot, uint device, uint obj, out ObjectInfo objInfo,
                                       ICommunicationsContext context)
            {
                // Entry point that passes obj as the object index to ObjectInfo.GetInfo.
                return ObjectInfo.GetInfo(commandQueue, slot, device, obj, out objInfo, context);
            }
            #endregion

            #region Entry Info
            /// <summary>
            /// Describes how EtherCAT drivers are allowed to access an object. If none of the PreOp, SafeOp, Op flags are found, 'Access.R-All' is assumed.
            /// </summary>
            [Flags]
            public enum Access
            {
                /// <summary>
                /// Readable in pre-op state.
                /// </summary>
                R_PreOp = 0x01,
                /// <summary>
                /// Readable in safe-op state.
                /// </summary>
                R_SafeOp = 0x02,
                /// <summary>
                /// Readable in op state.
                /// </summary>
                R_Op = 0x04,
                /// <summary>
                /// Readable in any state.
                /// </summary>
                R_All = R_PreOp | R_SafeOp | R_Op,
                /// <summary>
                /// Read bits are 1, 2 and 4 and write bits are 8, 16 and 32. So an access value of
                /// 0x3f is readable and writable in all three states, and 0x07 is readable in all
                /// of them but not writable.
                /// </summary>
                RdInPreOperationalState = R_PreOp,
                RdInSafeOperationalState = R_SafeOp,
                RdInOperationalState = R_Op,
                ReadMask = R_All,
                /// <summary>
                /// Writable in pre-op state.
                /// </summary>
                W_PreOp = 0x08,
                /// <summary>
                /// Writable in safe-op state.
                /// </summary>
                W_SafeOp = 0x10,
                /// <summary>
                /// Writable in op state.
                /// </summary>
                W_Op = 0x20,
                /// <summary>
                /// Writable in any state.
                /// </summary>
                W_All = W_PreOp | W_SafeOp | W_Op,
                /// <summary>
                /// Mappable to a RxPDO.
                /// </summary>
                RxPDO = 0x40,
                /// <summary>
                /// Mappable to a TxPDO.
                /// </summary>
                TxPDO = 0x80,
                /// <summary>
                /// Target may backup parameter values.
                /// </summary>
                Backup = 0x100,
                /// <summary>
                /// Settings parameter.
                /// </summary>
                Settings = 0x200,
                /// <summary>
                /// Reserverd.
                /// </summary>
                Reserved = 0xfc00,

                // Other names the CoE views use for the flags above.
                WriteInPreOperationalState = W_PreOp,
                WriteInSafeOperationalState = W_SafeOp,
                WriteInOperationalState = W_Op,
                WriteMask = W_All,
                MappableInRxPDOProfile = RxPDO,
                MappableInTxPDOProfile = TxPDO,
                CanBeUsedForBackup = Backup,
                CanBeUsedForSettings = Settings,
            }

            /// <summary>
            /// Gets information about an entry (index and sub-index within a CoE object) by device.
            /// </summary>
            [Serializable]
            public class EntryInfo
            {
                /// <summary>
                /// Entry index
                /// </summary>
                public uint Index { get; set; }
                /// <summary>
                /// Sub Index
                /// </summary>
                public uint SubIndex { get; set; }
                /// <summary>
                /// Data Type
                /// </summary>
                public CO.DataType DataType { get; set; }
                /// <summary>
                /// Access
                /// </summary>
                public Access Access { get; set; }
                /// <summary>
                /// ValueInfo
                /// </summary>
                public ValueInfo ValueInfo { get; set; }
                /// <summary>
                /// BitLength
                /// </summary>
                public uint BitLength { get; set; }
                /// <summary>
                /// Data
                /// </summary>
                public string Data { get; set; }
                /// <summary>
                /// Valid fields
                /// </summary>
                public InfoFields ValidFields { get; set; }
                /// <summary>
                /// Get information about an entry (index and sub-index within a CoE object).
                /// </summary>
                public static bool GetInfo(CommandQueue commandQueue, int slot, uint device, uint index, uint subIndex, out EntryInfo entryInfo, ICommunicationsContext context)
                {
                    // Sends selector 2 with the index, the subindex and a trailing 0. Fields are
                    // read as in ObjectInfo.GetInfo, and both index and subindex are checked
                    // against the request.
                    entryInfo = null;
                    String[] list;
                    if (!ExecuteLowLevel(commandQueue, context, out list,
                                 true,
                                 Functions.EC_GET_SLAVE_CANOPEN_OBJ_INFO,
                                 slot, device, 2, index, subIndex, 0))
                    {
                        return (false);
                    }
                    var errorPrefix = string.Format(Resources.StrCoEObjectEntry0x_0_1_Description_, index, subIndex);
                    var entryInfo_ = new EntryInfo();
                    var foundInfoFields = InfoFields.none;
                    foreach (var line in list)
                    {
                        var m = s_regEntryInfo.Match(line);
                        if (!m.Success)
                        {
                            ReportError(context, Functions.EC_GET_SLAVE_CANOPEN_OBJ_INFO, errorPrefix + Resources.StrUnrecognizedLineInResponse_ + line);
                            continue;
                        }
                        var groups = m.Groups;
                        uint test_index = 0;
                        bool? result;
                        result = TryGetHexIntInfoField(groups, "ind", ref foundInfoFields, InfoFields.index, out test_index, errorPrefix, context);
                        if (result == false)
                        {
                            return (false);
                        }
                        if (result == true)
                        {
                            if (index != test_index)
                            {
                                ReportError(context, Functions.EC_GET_SLAVE_CANOPEN_OBJ_INFO, String.Format(Resources.Str_0_indexMismatch0x_1_, errorPrefix, test_index));
                                return (false);
                            }
                            entryInfo_.Index = test_index;
                            continue;
                        }
                        // Subindex is decimal here, while index is hex. A mismatch fails with the
                        // received value appended to the message.
                        result = TryGetIntInfoField(groups, "sind", ref foundInfoFields, InfoFields.subIndex, out test_index, errorPrefix, context);
                        if (result == false)
                        {
                            return (false);
                        }
                        if (result == true)
                        {
                            if (subIndex != test_index)
                            {
                                ReportError(context, Functions.EC_GET_SLAVE_CANOPEN_OBJ_INFO, errorPrefix + Resources.StrSub_indexMismatch + test_index);
                                return (false);
                            }
                            entryInfo_.SubIndex = test_index;
                            continue;
                        }
                        int val;
                        result = TryGetIntInfoField(groups, "dt", ref foundInfoFields, InfoFields.dataType, out val, errorPrefix, context);
                        if (result == false)
                        {
                            return (false);
                        }
                        if (result == true)
                        {
                            entryInfo_.DataType = (CO.DataType)val;
                            continue;
                        }
                        // Value info is hex and counts under the objType bit, which valueInfo
                        // shares; the raw number is cast to ValueInfo.
                        result = TryGetHexIntInfoField(groups, "vi", ref foundInfoFields, InfoFields.objType, out test_index, errorPrefix, context);
                        if (result == false)
                        {
                            return (false);
                        }
                        if (result == true)
                        {
                            entryInfo_.ValueInfo = (ValueInfo)test_index;
                            continue;
                        }
                        // Access is hex and cast straight, so 0x47 means readable in every state
                        // and mappable to an RxPDO.
                        result = TryGetHexIntInfoField(groups, "oa", ref foundInfoFields, InfoFields.access, out test_index, errorPrefix, context);
                        if (result == false)
                        {
                            return (false);
                        }
                        if (result == true)
                        {
                            entryInfo_.Access = (Access)test_index;
                            continue;
                        }                       
                        // Bit length is read as an unsigned decimal.
                        result = TryGetIntInfoField(groups, "bl", ref foundInfoFields, InfoFields.bitLength, out test_index, errorPrefix, context);
                        if (result == false)
                        {
                            return (false);
                        }
                        if (result == true)
                        {
                            entryInfo_.BitLength = test_index;
                            continue;
                        }
                        // Data counts under the name bit it shares. The text after "Data: " is
                        // kept as it is.
                        result = TryGetInfoField(groups, "data", ref foundInfoFields, InfoFields.name,
                            delegate(String field)
                            {
                                entryInfo_.Data = field;
                                return (true);
                            },
                            errorPrefix, context);
                        if (result == false)
                        {
                            return (false);
                        }
                        if (result == true)
                        {
                            continue;
                        }
                    }
                    entryInfo_.ValidFields = foundInfoFields;

                    // Only index, subindex and data type are required. Access, value info, bit
                    // length and data may all be missing.
                    if (!foundInfoFields.HasFlag(InfoFields.reqiredEntryFields))
                    {
                        ReportError(context, Functions.EC_GET_SLAVE_CANOPEN_OBJ_INFO, errorPrefix + Resources.StrMissingFields);
                        return (false);
                    }

                    entryInfo = entryInfo_;
                    return (true);
                }
                /// <summary>
                /// Unlike the object reply, the data type line here is "Data Type n" with no colon.
                /// Value info and access are hex with 0x, while subindex and bit length are
                /// decimal.
                /// </summary>
                private static Regex s_regEntryInfo = new Regex("^(?:(?:Index: 0x(?'ind'[\\da-f]+))|(?:Subindex: (?'sind'\\d+))|(?:Data Type (?'dt'\\d+))|(?:Value info: 0x(?'vi'[\\da-f]+))|(?:Bit Length: (?'bl'\\d+))|(?:Object Access: 0x(?'oa'[\\da-f]+))|(?:Data: (?'data'.+)))$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            }

            /// <summary>
            /// Gets information about an entry (index and sub-index within a CoE object) by device.
            /// </summary>
            public static bool ExecuteGetCoEObjectEntryInfo(CommandQueue commandQueue, int slot, uint device, uint index, uint subIndex, out EntryInfo entryInfo, ICommunicationsContext context)
            {
                return EntryInfo.GetInfo(commandQueue, slot, device, index, subIndex, out entryInfo, context);
            }
            #endregion

            #region GetCoEObjectsList
            /// <summary>
            /// The first reply line must be a run of 0x-prefixed hex ids, each followed by
            /// whitespace, the last one included. Every id is kept in the obj group's Captures.
            /// </summary>
            private static Regex s_regObjList = new Regex("^(?:0x(?'obj'[\\da-f]+)\\s+)+$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

            /// <summary>
            /// Parses the field as hex into the captured variable valueOut, which is then copied to
            /// value. value is 0 when the field is absent or cannot be parsed.
            /// </summary>
            private static Boolean? TryGetHexIntInfoField(GroupCollection groups, String field_id, ref InfoFields found_fields, InfoFields mask, out uint value, String errorPrefix, ICommunicationsContext context)
            {
                var valueOut = (uint)0;
                var result = TryGetInfoField(groups, field_id, ref found_fields, mask,
                    delegate(String field)
                    {
                        return UInt32.TryParse(field, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out valueOut);
                    },
                    errorPrefix, context);
                value = valueOut;
                return (result);
            }

            /// <summary>
            /// Decimal variant for uint fields. A negative number fails to parse, and so fails the
            /// field.
            /// </summary>
            private static Boolean? TryGetIntInfoField(GroupCollection groups, String field_id, ref InfoFields found_fields, InfoFields mask, out uint value, String errorPrefix, ICommunicationsContext context)
            {
                var valueOut = (uint)0;
                var result = TryGetInfoField(groups, field_id, ref found_fields, mask,
                    delegate(String field)
                    {
                        return UInt32.TryParse(field, out valueOut);
                    },
                    errorPrefix, context);
                value = valueOut;
                return (result);
            }

            /// <summary>
            /// Signed decimal variant, used for data type and object code.
            /// </summary>
            private static Boolean? TryGetIntInfoField(GroupCollection groups, String field_id, ref InfoFields found_fields, InfoFields mask, out int value, String errorPrefix, ICommunicationsContext context)
            {
                var valueOut = 0;
                var result = TryGetInfoField(groups, field_id, ref found_fields, mask,
                    delegate(String field)
                    {
                        return int.TryParse(field, out valueOut);
                    },
                    errorPrefix, context);
                value = valueOut;
                return (result);
            }

            /// <summary>
            /// Returns a three-way result. It is null when the line lacks this field. It is false,
            /// after a report, when the mask's bit is already set or try_get_field rejects the
            /// text. It is true once the text is accepted and the bit is set. The duplicate check
            /// uses the bit, so fields sharing one, such as value info and object type, count as
            /// duplicates of each other.
            /// </summary>
            private static Boolean? TryGetInfoField(GroupCollection groups, String field_id, ref InfoFields found_fields, InfoFields mask, Func<String, Boolean> try_get_field, String errorPrefix, ICommunicationsContext context)
            {
                var groupID = groups[field_id];
                if (!groupID.Success)
                {
                    return (null);
                }
                if (found_fields.HasFlag(mask))
                {
                    ReportError(context, Functions.EC_GET_SLAVE_CANOPEN_OBJ_INFO, errorPrefix + Resources.StrDuplicatedLineInResponse);
                    return (false);
                }
                if (try_get_field(groupID.Value))
                {
                    found_fields |= mask;
                    return (true);
                }
                ReportError(context, Functions.EC_GET_SLAVE_CANOPEN_OBJ_INFO, errorPrefix + Resources.StrFailedToParseField + field_id);
                return (false);
            }

            /// <summary>
            /// Gets the list of known CoE objects, optionally restricting the result to PDO-mappable objects or other subsets of all known objects.
            /// </summary>
            public static bool ExecuteGetCoEObjectsList(CommandQueue commandQueue, int slot, uint device, int list_type, out uint[] objs, ICommunicationsContext context)
            {
                // Sends selector 0 with list_type. An empty reply is reported as the device not
                // supporting object lists. A first line in the wrong form is also reported, and
                // later lines are never read.
                objs = null;
                String[] list;
                if (!ExecuteLowLevel(commandQueue, context, out list, true,
                        Functions.EC_GET_SLAVE_CANOPEN_OBJ_INFO,
                        slot, device, 0, list_type))
                {
                    return (false);
                }
                if (list == null || list.Length == 0)
                {
                    ReportError(context, Functions.EC_GET_SLAVE_CANOPEN_OBJ_INFO, Resources.StrCoEObjectDescriptionListNotSupportedByDevice);
                    return (false);
                }
                var m = s_regObjList.Match(list[0]);
                if (!m.Success)
                {
                    ReportError(context, Functions.EC_GET_SLAVE_CANOPEN_OBJ_INFO, Resources.StrCoEObjectDescriptionListIsNotInExpectedFormat);
                    return (false);
                }

                var groupObjs = m.Groups["obj"];
                var objs_ = new List<uint>();
                // Ids too long for 32 bits are skipped.
                foreach (var cap_id in groupObjs.Captures)
                {
                    uint id;
                    if (UInt32.TryParse(((Capture)cap_id).Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out id))
                    {
                        objs_.Add(id);
                    }
                }
                // objs is set only when the first id equals list_type. That id is removed and the
                // rest are returned, so "0x1 0x1000 0x1018 " with list_type 1 gives {0x1000,
                // 0x1018}. When the first id differs, or none parse, the call still returns true
                // with objs null.
                if (objs_.Count > 0 && objs_[0] == list_type)
                {
                    objs_.RemoveAt(0);
                    objs = objs_.ToArray();
                }
                return (true);
            }
            #endregion
        }
        #endregion
    }
}
