/*
 * Reads a block of controller table entries into a typed array. A Range_t subclass gives the first
 * and last table index, the target array and where in it to start writing. Execute checks the
 * range, sends the TABLEVALUES request it builds and hands the reply to ParseReply, which splits
 * it into tokens, expands repeat groups and converts each token with the subclass's Convert. The
 * array overload checks every range, sends all requests as one batch and parses the replies in the
 * same order.
 */
using System;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Parses JALVADOR Motion Coordinator TABLEVALUES command
    /// </summary>
    public class TABLEVALUES : Command
    {
        /// <summary>
        /// TABLEVALUES range
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public abstract class Range_t<T>
        {
            public readonly int startAddress;
            public readonly int endAddress;
            /// <summary>
            /// Inclusive entry count: start 10 and end 14 give 14 - 10 + 1 = 5; an end below the
            /// start gives zero or less, which Check rejects.
            /// </summary>
            public readonly int sizeRange;

            public readonly int format;
            public readonly T[] array;
            /// <summary>
            /// Index in array of the first table value, so values fill array[offset] up to
            /// array[offset + sizeRange - 1].
            /// </summary>
            public readonly int offset;

            protected Range_t(int startAddress, int endAddress, T[] array, int offset)
            {
                this.startAddress = startAddress;
                this.endAddress = endAddress;
                this.sizeRange = endAddress - startAddress + 1;

                this.format = 1; // VBasic
                // Without a caller array one is allocated just large enough for range plus offset;
                // Math.Max keeps a negative size away from the array constructor and leaves the
                // bad range for Check to refuse.
                this.array = array ?? new T[Math.Max(0, sizeRange + offset)];
                this.offset = offset;
            }

            /// <summary>
            /// Construct command from the range
            /// </summary>
            /// <returns></returns>
            public string ConstructCommand()
            {
                return string.Format("TABLEVALUES({0},{1},{2})", this.startAddress, this.endAddress, this.format);
            }

            protected abstract T Convert(string sValue);

            /// <summary>
            /// Check if range is valid
            /// </summary>
            /// <returns></returns>
            public bool Check()
            {
                if (this.sizeRange <= 0)
                {
                    return false;
                }

                if (this.array == null)
                {
                    return false;
                }

                if (this.offset < 0)
                {
                    return false;
                }

                // A caller-supplied array must hold every value after the offset; range 0 to 4
                // with offset 2 needs at least 7 elements.
                if (this.array.Length < this.sizeRange + this.offset)
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Parse command reply
            /// </summary>
            /// <param name="reply"></param>
            /// <returns></returns>
            public bool ParseReply(string reply)
            {
                // Commas become carriage returns and a doubled separator collapses to one space,
                // so the whitespace split yields one token per value rather than empty tokens;
                // "1,k3,2,5" gives tokens 1, k3, 2, 5.
                var values = reply.Replace(',', '\r').Replace("\r\r", " ").Trim().Split();
                switch (this.format)
                {
                    case 0: // build in format
                        {
                            // This branch stores each token as one value, so the token count must
                            // equal the range size exactly.
                            if (this.startAddress + values.Length != this.endAddress + 1)
                            {
                                return false;
                            }

                            for (int i = 0; i < values.Length; i++)
                            {
                                this.array[i + this.offset] = Convert(values[i]);
                            }
                        }
                        break;
                    case 1: // VBasic format
                        {
                            int j = 0;
                            for (int i = 0; i < values.Length; i++)
                            {
                                // A token starting with k holds a repeat count and the next token
                                // is the value to repeat, so tokens 1, k3, 2, 5 fill five entries
                                // as 1, 2, 2, 2, 5.
                                if ((values[i].Length > 0) && (values[i][0] == 'k')) // RLE values
                                {
                                    // A count that is not a number, or is zero or negative, fails
                                    // the whole parse.
                                    if (!int.TryParse(values[i].Substring(1), out int c) || (c <= 0))
                                    {
                                        return false;
                                    }

                                    // A k token with nothing after it also fails the parse.
                                    i++;
                                    if (i >= values.Length)
                                    {
                                        return false;
                                    }

                                    // The value is converted once and the same result is stored
                                    // for every repeat.
                                    T v = Convert(values[i]);
                                    for (; c > 0; c--)
                                    {
                                        this.array[j + this.offset] = v;
                                        // j counts entries written; it may equal sizeRange once
                                        // the range is full, and the parse returns false as soon
                                        // as it goes beyond that.
                                        if (++j > this.sizeRange)
                                        {
                                            return false;
                                        }
                                    }
                                }
                                else
                                {
                                    this.array[j + offset] = this.Convert(values[i]);
                                    if (++j > this.sizeRange)
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                        break;
                    default:
                        {
                            return false;
                        }
                }

                return true;
            }
        }

        /// <summary>
        /// Execute TABLEVALUES command for the ranges
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="commandQueue"></param>
        /// <param name="range"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool Execute<T>(CommandQueue commandQueue, Range_t<T> range, ICommunicationsContext context)
        {
            // An invalid range is refused before anything is sent to the controller.
            if (!range.Check())
            {
                return false;
            }

            string sCommand = range.ConstructCommand();
            if (!Execute(commandQueue, sCommand, out string sRes, context))
            {
                return false;
            }

            return range.ParseReply(sRes);
        }

        /// <summary>
        /// Execute TABLEVALUES command for the ranges
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="commandQueue"></param>
        /// <param name="ranges"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool Execute<T>(CommandQueue commandQueue, Range_t<T>[] ranges, ICommunicationsContext context)
        {
            if ((ranges == null) || (ranges.Length == 0))
            {
                return false;
            }

            int n = ranges.Length;
            var commands = new CommandData[n];
            for (int i = 0; i < n; i++)
            {
                // Because every range is checked in this first loop, one bad range stops the whole
                // batch before any command is sent.
                if (!ranges[i].Check())
                {
                    return false;
                }
                commands[i] = new CommandData(ranges[i].ConstructCommand());
            }

            // The commands go out together, and each reply is read back from its CommandData in
            // the same order as the ranges.
            if (!Execute(commandQueue, commands, context))
            {
                return false;
            }

            for (int i = 0; i < n; i++)
            {
                // Parsing stops at the first bad reply, so earlier ranges are already filled and
                // later ones are left untouched.
                if (!ranges[i].ParseReply(commands[i].data))
                {
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Range of floating point values
        /// </summary>
        public class RangeDouble_t : Range_t<double>
        {
            public RangeDouble_t(int startAddress, int endAddress, double[] array = null, int offset = 0) : base(startAddress, endAddress, array, offset) { }

            protected override double Convert(string sValue) { return FromStringFromControllerToDouble(sValue); }
        }

        /// <summary>
        /// Range of nullable floating point values
        /// </summary>
        public class RangeNullableDouble_t : Range_t<double?>
        {
            public RangeNullableDouble_t(int startAddress, int endAddress, double?[] array = null, int offset = 0) : base(startAddress, endAddress, array, offset) { }

            protected override double? Convert(string sValue) { return FromStringFromControllerToNullableDouble(sValue); }
        }

        /// <summary>
        /// Range of string values
        /// </summary>
        public class RangeString_t : Range_t<string>
        {
            public RangeString_t(int startAddress, int endAddress, string[] array = null, int offset = 0) : base(startAddress, endAddress, array, offset) { }

            /// <summary>
            /// Tokens are stored exactly as split from the reply, without conversion.
            /// </summary>
            protected override string Convert(string sValue) { return sValue; }
        }
    }
}
