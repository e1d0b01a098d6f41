using System;
using System.Globalization;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// CANopen over EtherCAT (CoE) object access: reads and writes one entry (index, sub-index) of
    /// a device's object dictionary with the ETHERCAT functions EC_GET_SLAVE_CANOPEN_OBJ and
    /// EC_SET_SLAVE_CANOPEN_OBJ, e.g. "?ETHERCAT($41,0,1001,24641,0,6)". The reply holds the value
    /// line (reads) and the status line -1 on success.
    /// </summary>
    public class CO : Command
    {
        /// <summary>
        /// CANopen data type codes, as the controller and the object descriptions report them
        /// (ETHERCAT.CoE casts the "Data Type" number of a description to this type).
        /// </summary>
        public enum DataType
        {
            BOOLEAN = 0x01,
            INTEGER8 = 0x02,
            INTEGER16 = 0x03,
            INTEGER32 = 0x04,
            UNSIGNED8 = 0x05,
            UNSIGNED16 = 0x06,
            UNSIGNED32 = 0x07,
            REAL32 = 0x08,
            VISIBLE_STRING = 0x09,
            OCTET_STRING = 0x0A,
            REAL64 = 0x11,
            INTEGER64 = 0x15,
            UNSIGNED64 = 0x1B,

            // Other names the callers use for the same codes
            STRING = VISIBLE_STRING,
            UINT32 = UNSIGNED32,
            BOOLType = BOOLEAN,
            INT8Type = INTEGER8,
            INT16Type = INTEGER16,
            INT32Type = INTEGER32,
            INT64Type = INTEGER64,
            UINT8Type = UNSIGNED8,
            UINT16Type = UNSIGNED16,
            UINT32Type = UNSIGNED32,
            UINT64Type = UNSIGNED64,
            REAL32Type = REAL32,
            REAL64Type = REAL64,
            OCTETSTRINGType = OCTET_STRING,
            NMCY_BOOLEAN = BOOLEAN,
            NMCY_BYTE = UNSIGNED8,
            NMCY_INT8 = INTEGER8,
            NMCY_INT16 = INTEGER16,
            NMCY_UINT16 = UNSIGNED16,
            NMCY_INT32 = INTEGER32,
            NMCY_UINT32 = UNSIGNED32,
            NMCY_INT64 = INTEGER64,
            NMCY_UINT64 = UNSIGNED64,
            NMCY_REAL32 = REAL32,
            NMCY_REAL64 = REAL64,
            NMCY_VISIBLE_STRING = VISIBLE_STRING,
        }

        private static bool IsString(DataType dataType)
        {
            return dataType == DataType.VISIBLE_STRING || dataType == DataType.OCTET_STRING;
        }

        private static object[] ReadParameters(int slot, uint device, uint index, uint subIndex, DataType dataType)
        {
            return new object[] { slot, device, index, subIndex, (int)dataType };
        }

        private static string WriteValue(DataType dataType, string value)
        {
            return IsString(dataType) ? "\"" + value + "\"" : value;
        }

        /// <summary>
        /// The value is the first line of the reply, without the status line.
        /// </summary>
        private static bool ReadLowLevel(CommandQueue commandQueue, ICommunicationsContext context, out string value, params object[] parameters)
        {
            value = null;
            string[] lines;
            if (!ETHERCAT.ExecuteLowLevel(commandQueue, context, out lines, true, ETHERCAT.Functions.EC_GET_SLAVE_CANOPEN_OBJ, parameters))
            {
                return false;
            }
            if (lines.Length == 0)
            {
                ReportError(context, ETHERCAT.PrepareCommandString(ETHERCAT.Functions.EC_GET_SLAVE_CANOPEN_OBJ, parameters), Properties.Resources.StrUnexpectedEmptyResponse);
                return false;
            }
            value = lines[0].Trim();
            return true;
        }

        /// <summary>
        /// Converts the printed value to the .NET type of the data type (UNSIGNED32 gives a uint,
        /// BOOLEAN a bool, strings a string). Returns false when the text is no such value.
        /// </summary>
        private static bool ParseValue(string text, DataType dataType, out object value)
        {
            value = null;
            text = (text ?? string.Empty).Trim();
            if (IsString(dataType))
            {
                value = text;
                return true;
            }
            decimal d;
            if (!decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            {
                return false;
            }
            try
            {
                switch (dataType)
                {
                    case DataType.BOOLEAN: value = d != 0; break;
                    case DataType.INTEGER8: value = (sbyte)d; break;
                    case DataType.INTEGER16: value = (short)d; break;
                    case DataType.INTEGER32: value = (int)d; break;
                    case DataType.INTEGER64: value = (long)d; break;
                    case DataType.UNSIGNED8: value = (byte)d; break;
                    case DataType.UNSIGNED16: value = (ushort)d; break;
                    case DataType.UNSIGNED32: value = (uint)d; break;
                    case DataType.UNSIGNED64: value = (ulong)d; break;
                    case DataType.REAL32: value = (float)d; break;
                    case DataType.REAL64: value = (double)d; break;
                    default: value = d; break;
                }
            }
            catch (OverflowException)
            {
                return false;
            }
            return true;
        }

        public static bool ExecuteCANOpenRead(CommandQueue commandQueue, int slot, uint device, uint index, uint subIndex, DataType dataType, out object value, ICommunicationsContext context)
        {
            value = null;
            string str;
            object[] parameters = ReadParameters(slot, device, index, subIndex, dataType);
            if (!ReadLowLevel(commandQueue, context, out str, parameters))
            {
                return false;
            }
            if (!ParseValue(str, dataType, out value))
            {
                ReportError(context, ETHERCAT.PrepareCommandString(ETHERCAT.Functions.EC_GET_SLAVE_CANOPEN_OBJ, parameters), Properties.Resources.StrInvalidResponse_ + str);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads an octet string of at most size bytes; the value is the text the controller prints.
        /// </summary>
        public static bool ExecuteCANOpenRead(CommandQueue commandQueue, int slot, uint device, uint index, uint subIndex, int size, out object value, ICommunicationsContext context)
        {
            value = null;
            string str;
            if (!ReadLowLevel(commandQueue, context, out str, slot, device, index, subIndex, (int)DataType.OCTET_STRING, size))
            {
                return false;
            }
            value = str;
            return true;
        }

        /// <summary>
        /// Reads several entries in one queue request; fails as a whole when any entry fails.
        /// </summary>
        public static bool ExecuteCANOpenReadMultiple(CommandQueue commandQueue, int slot, uint device, uint[] indices, uint[] subIndices, DataType[] dataTypes, out object[] values, ICommunicationsContext context)
        {
            values = null;
            string[] strings;
            if (!ExecuteCANOpenReadMultiple(commandQueue, slot, device, indices, subIndices, dataTypes, out strings, context))
            {
                return false;
            }
            var result = new object[strings.Length];
            for (int i = 0; i < strings.Length; i++)
            {
                if (!ParseValue(strings[i], dataTypes[i], out result[i]))
                {
                    ReportError(context, ETHERCAT.PrepareCommandString(ETHERCAT.Functions.EC_GET_SLAVE_CANOPEN_OBJ, ReadParameters(slot, device, indices[i], subIndices[i], dataTypes[i])), Properties.Resources.StrInvalidResponse_ + strings[i]);
                    return false;
                }
            }
            values = result;
            return true;
        }

        public static bool ExecuteCANOpenReadMultiple(CommandQueue commandQueue, int slot, uint device, uint[] indices, uint[] subIndices, DataType[] dataTypes, out string[] values, ICommunicationsContext context)
        {
            values = null;
            var commandDatas = new CommandData[indices.Length];
            for (int i = 0; i < indices.Length; i++)
            {
                commandDatas[i] = new CommandData(ETHERCAT.PrepareCommandString(ETHERCAT.Functions.EC_GET_SLAVE_CANOPEN_OBJ, ReadParameters(slot, device, indices[i], subIndices[i], dataTypes[i])));
            }
            if (!Execute(commandQueue, commandDatas, context))
            {
                return false;
            }
            var result = new string[commandDatas.Length];
            for (int i = 0; i < commandDatas.Length; i++)
            {
                string[] lines;
                if (!SplitAnswerToLinesAndCheckForSuccess(commandDatas[i].data, out lines, true, commandDatas[i].command, context))
                {
                    return false;
                }
                if (lines.Length == 0)
                {
                    ReportError(context, commandDatas[i].command, Properties.Resources.StrUnexpectedEmptyResponse);
                    return false;
                }
                result[i] = lines[0].Trim();
            }
            values = result;
            return true;
        }

        public static bool ExecuteCANOpenWrite(CommandQueue commandQueue, int slot, uint device, uint index, uint subIndex, DataType dataType, string value, ICommunicationsContext context)
        {
            return ETHERCAT.ExecuteLowLevel(commandQueue, context, true, ETHERCAT.Functions.EC_SET_SLAVE_CANOPEN_OBJ,
                slot, device, index, subIndex, (int)dataType, WriteValue(dataType, value));
        }

        /// <summary>
        /// Writes each entry in turn and returns one result per entry; null when nothing could be sent.
        /// </summary>
        public static bool[] ExecuteCANOpenWriteMultiple(CommandQueue commandQueue, int slot, uint device, uint[] indices, uint[] subIndices, DataType[] dataTypes, string[] values, ICommunicationsContext context)
        {
            if (commandQueue == null)
            {
                context.Error.Add(new ErrorContext.MinoLinError(Properties.Resources.StrNotConnected));
                return null;
            }
            var results = new bool[indices.Length];
            for (int i = 0; i < indices.Length; i++)
            {
                results[i] = ExecuteCANOpenWrite(commandQueue, slot, device, indices[i], subIndices[i], dataTypes[i], values[i], context);
            }
            return results;
        }
    }
}
