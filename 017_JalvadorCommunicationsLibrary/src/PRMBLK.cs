/*
 * Works with the controller's PRMBLK parameter blocks: defining the items a block holds, reading
 * the items list back, reading and writing item values, and deleting blocks. Definitions go
 * through ItemsList_t, which parses a "type:items" reply and writes the command prefix that
 * ExecuteSetItems extends. The reads build their command in GenerateGetCommand, which caches each
 * block and axis combination in a static list, and then split the reply into ItemValue_t entries.
 * Each reply value passes through ItemValue_t's decoding, which also sets the entry's type.
 * Entries past the last value get index -1, and writes send the re-encoded text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalvador.CommunicationsLibrary.Properties;

namespace Jalvador.CommunicationsLibrary
{
    public class PRMBLK : Command
    {
        /// <summary>
        /// Cache of built read commands. Each entry holds the block index, the axis sequence (null
        /// or empty for none), the all-values command and the other form. Lookups compare axis
        /// sequences element by element, so equal arrays from different callers reuse one entry.
        /// </summary>
        static List<Tuple<int /*blockIndex*/, int[] /*axisIndices*/, string /*getValuesCommand*/, string /*getCommand*/> >
            s_GetCommandsCache = new List<Tuple<int, int[], string, string>>();

        static string GenerateGetCommand(int blockIndex, bool allValues, IOSPACE.Direction direction)
        {
            // Input maps to axis index 0 and every other direction to 1. I/O reads therefore share
            // cache entries with axis reads of index 0 or 1.
            return GenerateGetCommand(blockIndex, allValues, new int[] { direction != IOSPACE.Direction.Input ? 1 : 0 });
        }

        static string GenerateGetCommand(int blockIndex, bool allValues, int[] axisIndices)
        {
            bool hasAxisIndices = axisIndices != null && axisIndices.Length > 0;
            // An entry matches only if its block index is the same and either both have no axes or
            // both list the same axes in the same order.
            var cmds = s_GetCommandsCache.FirstOrDefault((Tuple<int, int[], string, string> c) => {
                return c.Item1 == blockIndex &&
                    ((!hasAxisIndices && (c.Item2 == null || c.Item2.Length == 0)) ||
                    (hasAxisIndices && c.Item2 != null && axisIndices.SequenceEqual(c.Item2)));
            });
            if (cmds == null)
            {
                // Both forms are built from the all-values text "PRMBLK(3,block,axes)".
                var cmdBuilder = new StringBuilder("PRMBLK(3,", 12 + 3 * (hasAxisIndices ? axisIndices.Length : 0));
                cmdBuilder.Append(blockIndex);
                if (hasAxisIndices)
                {
                    int axesCount = axisIndices.Length;
                    for (int i = 0; i < axesCount; i++)
                    {
                        int axis = axisIndices[i];
                        cmdBuilder.Append(',');
                        cmdBuilder.Append(axis);

                        // Looks ahead for a run of consecutive ascending axes. For {0,1,2,3,5,6},
                        // the first pass sees 0 through 3, appends "..3" and skips to 5. The pair
                        // 5,6 is too short for a range and is written as ",5,6", giving
                        // "PRMBLK(3,b,0..3,5,6)".
                        int end = i + 1;
                        while (end < axesCount && axis + 1 == axisIndices[end])
                        {
                            end++;
                            axis++;
                        }
                        // Only runs of three or more collapse into "first..last". For a pair, axis
                        // has already been advanced but i is left alone, so the second axis is
                        // still written on the next pass.
                        if (end > i + 2)
                        {
                            i = end - 1;
                            cmdBuilder.Append("..");
                            cmdBuilder.Append(axis);
                        }
                    }
                }
                cmdBuilder.Append(')');
                string getValuesCmd = cmdBuilder.ToString();
                // Index 7 is the digit right after "PRMBLK(". The other form therefore differs
                // from the all-values one only in that digit, with 3 becoming 4.
                cmdBuilder[7] = '4';
                string getCmd = cmdBuilder.ToString();

                cmds = Tuple.Create(blockIndex, axisIndices, getValuesCmd, getCmd);
                s_GetCommandsCache.Add(cmds);
            }
            // allValues selects the form whose reply is plain values. The callers parse the other
            // form's reply as index:value pairs.
            return allValues ? cmds.Item3 : cmds.Item4;
        }


        /// <summary>
        /// One block's item definition: its type and item names, plus, for Locals blocks, a program
        /// name and process number that go into the command prefix.
        /// </summary>
        public struct ItemsList_t
        {
            public BlockType_t blockType;
            public string[] names;           //Axis/System types use only this
            public string programName;       //Locals type uses these 
            public int processNumber;

            /// <summary>
            /// For non-Locals blocks, programName stays null and processNumber stays -1, and
            /// GenerateCommandPrefix leaves both out.
            /// </summary>
            public ItemsList_t(BlockType_t blockType, params string[] names)
            {
                this.blockType = blockType;
                this.names = names;
                this.programName = null;
                this.processNumber = -1;
            }

            public ItemsList_t(string programName, int processNumber, params string[] variables)
            {
                this.blockType = BlockType_t.Locals;
                this.names = variables;
                this.programName = programName;
                this.processNumber = processNumber;
            }

            /// <summary>
            /// Parses a reply of the form "type:item,item,...". For a Locals block the first two
            /// items are the program name and the process number, so "4:MAIN,2,a,b" gives program
            /// MAIN, process 2 and names {a,b}. Other types keep every item as a name.
            /// </summary>
            public bool Init(string strItemsList)
            {
                // Starts from a blank Invalid value so that nothing from an earlier parse
                // survives.
                this = new ItemsList_t(BlockType_t.Invalid);
                string[] sections = strItemsList.Split(':');
                // A second ':' anywhere in the text, or an empty side, fails the parse.
                if (sections.Length != 2 || string.IsNullOrEmpty(sections[0]) || string.IsNullOrEmpty(sections[1]))
                {
                    return false;
                }
                int blockType;
                // Enum.IsDefined accepts -1, so "-1:x" passes this check. The final return turns
                // that case into a failure.
                if (!int.TryParse(sections[0], out blockType) || !Enum.IsDefined(typeof(BlockType_t), blockType))
                {
                    return false;
                }
                this.blockType = (BlockType_t)blockType;
                string[] itemList = sections[1].Split(',');
                if (this.blockType == BlockType_t.Locals)
                {
                    int count = itemList.Length;
                    // A Locals block needs a program name, a process number and at least one
                    // variable.
                    if (count < 3)
                    {
                        return false;
                    }
                    programName = itemList[0];
                    if (!int.TryParse(itemList[1], out processNumber))
                    {
                        return false;
                    }
                    names = new string[count - 2];
                    for (int i = 2; i < count; i++)
                    {
                        names[i - 2] = itemList[i];
                    }
                }
                else
                {
                    names = itemList;
                }
                return this.blockType != BlockType_t.Invalid;
            }

            /// <summary>
            /// Writes "PRMBLK(flag,block,type" without the closing parenthesis. The flag is '1' to
            /// append and '0' otherwise, and Locals adds ,"program",process. For example, append
            /// false, block 2 and an Axis block give "PRMBLK(0,2,0", while a Locals block gives
            /// PRMBLK(0,2,4,"MAIN",2.
            /// </summary>
            public void GenerateCommandPrefix(StringBuilder sb, int blockIndex, bool append)
            {
                sb.AppendFormat(blockType == BlockType_t.Locals ? "PRMBLK({0},{1},{2},\"{3}\",{4}" : "PRMBLK({0},{1},{2}",
                    append ? '1' : '0', blockIndex, (int)blockType, programName, processNumber);
            }
        }

        /// <summary>
        /// Items are packed into as many commands as needed, each kept under 80 characters; an item
        /// too long for that goes alone in a command of its own. Only the first command uses the
        /// caller's append flag; every later one appends, so the block is not cleared partway
        /// through.
        /// </summary>
        public static bool ExecuteSetItems(CommandQueue commandQueue, int blockIndex, ItemsList_t itemsList, bool append, ICommunicationsContext context)
        {
            // With no names the call returns false and no command is sent.
            string[] itemNames = itemsList.names;
            if (itemNames == null || itemNames.Length == 0)
            {
                return false;
            }

            //Generate full command with mulitple names list, up to 78 characters
            var commandLineSb = new StringBuilder(80);
            // The length of the prefix alone. It tells whether the current command holds any item
            // yet.
            int prefixLength = 0;
            // i runs one past the last name, and that extra pass sends the last pending command. i
            // advances only when a name is appended, so a name that did not fit is tried again at
            // the start of the next command.
            for (int i = 0; i <= itemNames.Length;)
            {
                if (i < itemNames.Length)
                {
                    //command start
                    if (commandLineSb.Length == 0)
                    {
                        itemsList.GenerateCommandPrefix(commandLineSb, blockIndex, append);
                        prefixLength = commandLineSb.Length;
                        append = true;
                    }

                    //item name check
                    if (string.IsNullOrEmpty(itemNames[i]))
                    {
                        // An empty name stops the whole call, and the error carries the unfinished
                        // command text. Commands already sent for earlier names are not undone.
                        context.Error.Add(new ErrorContext.MinoLinError(commandLineSb.ToString(), 
                            -1, Resources.StrNullOrEmptyParameterNameProvided));
                        return false;
                    }

                    //Check whether can we still add items into a single command
                    if (commandLineSb.Length + itemNames[i].Length + 4 < 80 || commandLineSb.Length == prefixLength)
                    {
                        // The +4 in the fit test leaves room for this comma, the two quotes a
                        // Locals name gets, and the closing parenthesis. With a 12-character
                        // prefix a 63-character name fits (12+63+4=79). A longer name still goes
                        // in when the command holds no item yet.
                        commandLineSb.Append(',');
                        if (itemsList.blockType == BlockType_t.Locals)
                        {
                            commandLineSb.Append('"');
                            commandLineSb.Append(itemNames[i++]);
                            commandLineSb.Append('"');
                        }
                        else
                        {
                            commandLineSb.Append(itemNames[i++]);
                        }
                        continue;
                    }
                }

                //Execute command and reset command_line string
                if (commandLineSb.Length > 0)
                {
                    // Reached when the next name does not fit or all names are used. A failed send
                    // ends the call before the remaining names are sent.
                    commandLineSb.Append(')');
                    if (!Execute(commandQueue, commandLineSb.ToString(), context))
                    {
                        return false;
                    }
                    if (i >= itemNames.Length)
                    {
                        break;
                    }
                    // Emptying the builder makes the next pass write a fresh prefix.
                    commandLineSb.Length = 0;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads every value of a block that has no axis list. itemValues is grown to fit but never
        /// shrunk, and entries past the last value read get paramIndex -1 so callers can find the
        /// end.
        /// </summary>
        public static bool ExecuteGetValues(CommandQueue commandQueue, int blockIndex, bool allValues, ref ItemValue_t[] itemValues, ICommunicationsContext context)
        {
            string cmd = GenerateGetCommand(blockIndex, allValues, (int[])null);
            string response;
            if (!Execute(commandQueue, cmd, out response, context))
            {
                return false;
            }

            // An empty reply is an error only for the all-values form. For the other form it means
            // no values, and every entry is then marked -1.
            if (allValues && string.IsNullOrEmpty(response))
            {
                context.Error.Add(new ErrorContext.MinoLinError(cmd, -1, Resources.StrUnexpectedEmptyResponse));
                return false;
            }

            // Trailing split_ch_CR_NL characters are trimmed first so they do not end up inside
            // the last value. Empty fields are dropped.
            string[] lineResponse = response?.TrimEnd(CommandData.split_ch_CR_NL).Split(CommandData.split_ch_comma, StringSplitOptions.RemoveEmptyEntries);
            int valueCount = response == null ? 0 : lineResponse.Length;
            if (valueCount > 0)
            {
                if (itemValues == null || itemValues.Length < valueCount)
                {
                    Array.Resize(ref itemValues, valueCount);
                }
                // In the all-values reply a value's position is its parameter index, so "5,7"
                // gives index 0 the value 5 and index 1 the value 7.
                if (allValues)
                {
                    for (int i = 0; i < lineResponse.Length; i++)
                    {
                        itemValues[i].paramIndex = i;
                        itemValues[i].controller_value = lineResponse[i];
                    }
                }
                else
                {
                    // This reply lists "index:value" fields, so "3:1.5" gives index 3 the value
                    // 1.5. A field without ':' or with a non-integer index adds an error and fails
                    // the call, leaving the entries already filled in place.
                    for (int i = 0; i < valueCount; i++)
                    {
                        string responseLine = lineResponse[i];

                        int paramIndex = responseLine.IndexOf(':');
                        if (paramIndex < 0)
                        {
                            context.Error.Add(new ErrorContext.MinoLinError(cmd,
                                -1, Resources.StrExpectingParameterIndexAndValueToBeSeparatedBy_));
                            return false;
                        }

                        // Only the first ':' splits the field, so the value part may itself
                        // contain ':'.
                        string strId = responseLine.Substring(0, paramIndex);
                        string strVal = responseLine.Substring(paramIndex + 1);
                        int id;
                        if (!int.TryParse(strId, out id))
                        {
                            context.Error.Add(new ErrorContext.MinoLinError(cmd,
                                -1, Resources.StrUnableToParseParameterIndex));
                            return false;
                        }

                        itemValues[i].paramIndex = id;
                        itemValues[i].controller_value = strVal;
                    }
                }
            }
            if (itemValues != null && itemValues.Length > valueCount)
            {
                for (int i = valueCount; i < itemValues.Length; i++)
                {
                    itemValues[i].paramIndex = -1;
                }
            }
            return true;
        }

        /// <summary>
        /// One item value. value holds the plain text, while controller_value is the form sent to
        /// and received from the controller, with strings quoted and escaped.
        /// </summary>
        public struct ItemValue_t
        {
            public const byte BOOLEAN_FALSE = 0;
            public const byte BOOLEAN_TRUE = 255;

            public int paramIndex;
            public int axisIndex;
            public LOOKUP.SymbolType_t type;

            string _value;
            /// <summary>
            /// Setting this decodes the controller text and also sets type: STRING if the text
            /// began with a quote, SCALAR otherwise. Reading it encodes according to the current
            /// type.
            /// </summary>
            public string controller_value
            {
                get { return encode(_value); }
                set { _value = decode(value); }
            }

            /// <summary>
            /// Reads and writes the stored text without any encoding and without changing type.
            /// </summary>
            public string value
            {
                get { return _value; }
                set { _value = value; }
            }

            /// <summary>
            /// Only STRING values change. They are wrapped in double quotes, and control
            /// characters, '&amp;', ',' and '"' become '&amp;' plus two lower-case hex digits, so
            /// the text a,b is sent as "a&amp;2cb". Escaping commas keeps a value from splitting
            /// the comma-separated command and reply lists.
            /// </summary>
            private string encode(string s)
            {
                if (type == LOOKUP.SymbolType_t.STRING)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append('\"');
                    for (int i = 0; i < s.Length; i++)
                    {
                        char ch = s[i];
                        if (ch < ' ' || ch == '&' || ch == ',' || ch == '\"') sb.AppendFormat("&{0:x2}", (int)s[i]);
                        else sb.Append(s[i]);
                    }
                    sb.Append('\"');
                    s = sb.ToString();
                }
                return s;
            }

            /// <summary>
            /// Reverses encode for quoted text. The first and last characters are dropped, each
            /// '&amp;hh' becomes the character with that hex code, and "&amp;&amp;" becomes a
            /// single '&amp;'. The work is done in place: o is the write position and trails the
            /// read position i.
            /// </summary>
            private string decode(string s)
            {
                if (s[0] == '\"')
                {
                    type = LOOKUP.SymbolType_t.STRING;
                    s = s.Substring(1, s.Length - 2);
                    if (s.Contains('&'))
                    {
                        const int STATE_NORMAL = 0;
                        const int STATE_HEX_DIGIT1 = 1;
                        const int STATE_HEX_DIGIT2 = 2;
                        StringBuilder sb = new StringBuilder(s);
                        int state = STATE_NORMAL;
                        int o, i;
                        // Tracing "a&2cb": 'a' is copied, '&' moves to the first digit, '2' stores
                        // 0x20 at o, 'c' ORs in 12 to make 0x2C (',') and advances o, and 'b' is
                        // copied, giving a,b.
                        for (o = i = 0; i < sb.Length; i++)
                        {
                            char ch = sb[i];
                            switch (state)
                            {
                                case STATE_NORMAL:
                                    if (ch == '&') state = STATE_HEX_DIGIT1;
                                    else sb[o++] = sb[i];
                                    break;
                                case STATE_HEX_DIGIT1:
                                    if (ch == '&')
                                    {
                                        sb[o++] = sb[i];
                                        state = STATE_NORMAL;
                                        break;
                                    }
                                    // Hex digits of either case are accepted, and any other
                                    // character counts as 0.
                                    sb[o] = (char)(ch >= '0' && ch <= '9' ? ch - '0'
                                        : (ch >= 'A' && ch <= 'F' ? (ch - 'A' + 10)
                                        : (ch >= 'a' && ch <= 'f' ? (ch - 'a' + 10) : 0)));
                                    sb[o] = (char)(sb[o] << 4);
                                    state = STATE_HEX_DIGIT2;
                                    break;
                                case STATE_HEX_DIGIT2:
                                    sb[o++] |= (char)(ch >= '0' && ch <= '9' ? ch - '0'
                                        : (ch >= 'A' && ch <= 'F' ? (ch - 'A' + 10)
                                        : (ch >= 'a' && ch <= 'f' ? (ch - 'a' + 10) : 0)));
                                    state = STATE_NORMAL;
                                    break;
                            }
                        }
                        // Only the first o characters are the decoded text. The rest is stale
                        // input left over from the in-place copy.
                        s = sb.ToString(0, o);
                    }
                }
                else
                {
                    type = LOOKUP.SymbolType_t.SCALAR;
                }
                return s;
            }
        }

        /// <summary>
        /// Reads a block for a list of axes, and a null or empty list fails at once without sending
        /// anything. Each reply line belongs to one axis in the order given, and the values are
        /// stored flat in itemValues. For example, axes {1,2} with lines "10,20" and "30" give
        /// (axis 1, index 0, 10), (1, 1, 20) and (2, 0, 30) in the all-values form.
        /// </summary>
        public static bool ExecuteGetValuesForAxes(CommandQueue commandQueue, int blockIndex, bool allValues, ref ItemValue_t[] itemValues, ICommunicationsContext context, params int[] axisIndices)
        {
            if (axisIndices == null || axisIndices.Length == 0)
            {
                return false;
            }
            string cmd = GenerateGetCommand(blockIndex, allValues, axisIndices);
            string responseStr;
            if (!Execute(commandQueue, cmd, out responseStr, context))
            {
                return false;
            }

            if (allValues && string.IsNullOrEmpty(responseStr))
            {
                return false;
            }

            // Lines are split without dropping empty ones, so the count check below sees every
            // line the reply contains.
            string[] responseLines = responseStr.Split(CommandData.split_ch_CR_NL);
            int lineCount = responseLines.Length;

            // The all-values form must return exactly one line per axis, while the other form is
            // accepted with as few as one line fewer than the axes. Failures here return false
            // without adding an error.
            if (allValues && lineCount != axisIndices.Length || !allValues && lineCount < axisIndices.Length - 1)
            {
                return false;
            }

            var responseByAxis = new string[lineCount][];
            for (int i = 0; i < lineCount; i++)
            {
                responseByAxis[i] = responseLines[i].Split(CommandData.split_ch_comma, StringSplitOptions.RemoveEmptyEntries);
            }
            // The total field count over all lines sizes itemValues and marks where the -1 entries
            // begin.
            int valueCount = responseByAxis.Sum((string[] sa) => sa.Length);

            if (valueCount > 0)
            {
                if (itemValues == null || itemValues.Length < valueCount)
                {
                    Array.Resize(ref itemValues, valueCount);
                }
                // pos carries across lines, so the values of later axes follow those of earlier
                // ones.
                int pos = 0;
                for (int axis = 0; axis < lineCount; axis++)
                {
                    int axisIdx = axisIndices[axis];
                    string[] axisResponse = responseByAxis[axis];
                    if (allValues)
                    {
                        for (int i = 0; i < axisResponse.Length; i++)
                        {
                            itemValues[pos].axisIndex = axisIdx;
                            itemValues[pos].paramIndex = i;
                            itemValues[pos].controller_value = axisResponse[i];
                            pos++;
                        }
                    }
                    else
                    {
                        for (int i = 0; i < axisResponse.Length; i++)
                        {
                            string responseLine = axisResponse[i];
                            // As in ExecuteGetValues, the first ':' separates the parameter index
                            // from the value.
                            int idxSplit = responseLine.IndexOf(':');
                            var parts = new[]
                            {
                                responseLine.Substring(0, idxSplit),
                                responseLine.Substring(idxSplit + 1)
                            };
                            if (parts.Length != 2)
                            {
                                return false;
                            }
                            int id;
                            if (!int.TryParse(parts[0], out id))
                            {
                                return false;
                            }
                            itemValues[pos].axisIndex = axisIdx;
                            itemValues[pos].paramIndex = id;
                            itemValues[pos].controller_value = parts[1];
                            pos++;
                        }
                    }
                }
            }
            // Unused entries get both indices set to -1.
            if (itemValues != null && itemValues.Length > valueCount)
            {
                for (int i = valueCount; i < itemValues.Length; i++)
                {
                    itemValues[i].axisIndex = -1;
                    itemValues[i].paramIndex = -1;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads an I/O block for one direction, and only Input and Output are accepted. The reply
        /// is a single comma-separated list. Every entry gets axisIndex 0 for Input or 1 for
        /// Output, the same index GenerateGetCommand put in the command.
        /// </summary>
        public static bool ExecuteGetValuesForIO(CommandQueue commandQueue, int blockIndex, bool allValues, ref ItemValue_t[] itemValues, IOSPACE.Direction direction, ICommunicationsContext context)
        {
            if (direction != IOSPACE.Direction.Input && direction != IOSPACE.Direction.Output)
            {
                return false;
            }
            string cmd = GenerateGetCommand(blockIndex, allValues, direction);
            string responseStr;
            if (!Execute(commandQueue, cmd, out responseStr, context))
            {
                return false;
            }

            if (allValues && string.IsNullOrEmpty(responseStr))
            {
                return false;
            }

            string[] responseLines = responseStr.TrimEnd(CommandData.split_ch_CR_NL).Split(CommandData.split_ch_comma, StringSplitOptions.RemoveEmptyEntries);
            int valueCount = responseLines.Length;
            int paramAxisIndex = direction != IOSPACE.Direction.Input ? 1 : 0;

            if (valueCount > 0)
            {
                if (itemValues == null || itemValues.Length < valueCount)
                {
                    Array.Resize(ref itemValues, valueCount);
                }
                int pos = 0;
                if (allValues)
                {
                    for (int i = 0; i < responseLines.Length; i++)
                    {
                        itemValues[pos].axisIndex = paramAxisIndex;
                        itemValues[pos].paramIndex = i;
                        itemValues[pos].controller_value = responseLines[i];
                        pos++;
                    }
                }
                else
                {
                    int idxSplit;
                    for (int i = 0; i < responseLines.Length; i++)
                    {
                        string responseLine = responseLines[i];
                        idxSplit = responseLine.IndexOf(':');
                        var parts = new[]
                        {
                            responseLine.Substring(0, idxSplit),
                            responseLine.Substring(idxSplit + 1)
                        };
                        if (parts.Length != 2)
                        {
                            return false;
                        }
                        int id;
                        if (!int.TryParse(parts[0], out id))
                        {
                            return false;
                        }
                        itemValues[pos].axisIndex = paramAxisIndex;
                        itemValues[pos].paramIndex = id;
                        itemValues[pos].controller_value = parts[1];
                        pos++;
                    }
                }
            }
            if (itemValues != null && itemValues.Length > valueCount)
            {
                for (int i = valueCount; i < itemValues.Length; i++)
                {
                    itemValues[i].axisIndex = -1;
                    itemValues[i].paramIndex = -1;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true only when the reply is a non-empty integer. Whenever false is returned,
        /// maxBlocks is 0, because TryParse also writes 0 on failure.
        /// </summary>
        public static bool ExecuteGetMaxDataBlocks(CommandQueue commandQueue, out int maxBlocks, ICommunicationsContext context)
        {
            maxBlocks = 0;
            string strMaxBlocks;
            if (!Execute(commandQueue, "?PRMBLK(5)[0];", out strMaxBlocks, context))
            {
                return false;
            }
            return !string.IsNullOrEmpty(strMaxBlocks) ? int.TryParse(strMaxBlocks, out maxBlocks) : false;
        }

        /// <summary>
        /// Follows the same pattern as ExecuteGetMaxDataBlocks, and maxItems is 0 whenever false is
        /// returned.
        /// </summary>
        public static bool ExecuteGetMaxItemsPerBlock(CommandQueue commandQueue, out int maxItems, ICommunicationsContext context)
        {
            maxItems = 0;
            string strMaxItems;
            if (!Execute(commandQueue, "?PRMBLK(6)[0];", out strMaxItems, context))
            {
                return false;
            }
            return !string.IsNullOrEmpty(strMaxItems) ? int.TryParse(strMaxItems, out maxItems) : false;
        }

        /// <summary>
        /// An empty reply counts as success and leaves itemsList Invalid with no names, so callers
        /// must check blockType as well as the result. Otherwise success depends on
        /// ItemsList_t.Init.
        /// </summary>
        public static bool ExecuteGetItemsList(CommandQueue commandQueue, int blockIndex, out ItemsList_t itemsList, ICommunicationsContext context)
        {
            itemsList = new ItemsList_t(BlockType_t.Invalid);
            string strItemsList;
            if (!Execute(commandQueue, string.Format("PRMBLK(7,{0})", blockIndex), out strItemsList, context))
            {
                return false;
            }
            return string.IsNullOrEmpty(strItemsList) ? true :
                itemsList.Init(strItemsList.TrimEnd(CommandData.split_ch_CR_NL));
        }

        public static bool ExecuteDeleteBlock(CommandQueue commandQueue, int blockIndex, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("PRMBLK(8,{0})", blockIndex), context);
        }

        public static bool ExecuteDeleteAllBlocks(CommandQueue commandQueue, ICommunicationsContext context)
        {
            return Execute(commandQueue, "PRMBLK(9)", context);
        }

        /// <summary>
        /// Writes one value by parameter index. controller_value quotes and escapes STRING values,
        /// so a STRING a,b at index 2 of block 1 is sent as PRMBLK(10,1,2,"a&amp;2cb").
        /// </summary>
        public static bool ExecuteSetValue(CommandQueue commandQueue, int blockIndex, ItemValue_t value, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("PRMBLK(10,{0},{1},{2})",
                blockIndex, value.paramIndex, value.controller_value), context);
        }

        /// <summary>
        /// Same as ExecuteSetValue, with the axis index placed after the parameter index.
        /// </summary>
        public static bool ExecuteSetValueForAxis(CommandQueue commandQueue, int blockIndex, ItemValue_t value, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("PRMBLK(10,{0},{1},{2},{3})",
                blockIndex, value.paramIndex, value.axisIndex, value.controller_value), context);
        }

        /// <summary>
        /// Init and GenerateCommandPrefix use these values as integers, so their order fixes the
        /// number each type is sent as: Axis is 0 and Locals is 4. The upper-case names and Monitor
        /// are aliases of existing numbers.
        /// </summary>
        public enum BlockType_t
        {
            Invalid = -1,
            Axis,
            System,
            VR,
            TABLE,
            Locals,
            IO,
            Program,        // this build's own value: a block of the names 011's robot data reads for every axis
            // upper-case names some callers use
            AXIS = Axis,
            SYSTEM = System,
            // the drive monitor block of an axis
            Monitor = Axis
        }

    }
}
