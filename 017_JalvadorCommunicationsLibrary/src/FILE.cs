/*
 * Wraps the controller's FILE sub-commands as static methods. Each one formats a command string,
 * sends it through the inherited Execute and, where a reply matters, converts it. Names go inside
 * double quotes exactly as given. Numeric queries parse the reply text into an out value. Block
 * reads decode a packed text reply into bytes with unencode64. ExecuteBLOCK_START reads a
 * file-size header before decoding, whereas ExecuteBLOCK_NEXT decodes its reply from the first
 * character.
 */
using System;

namespace Jalvador.CommunicationsLibrary
{
    public class FILE : Command
    {
        #region " Controller Commands "
		public static bool ExecuteCD(CommandQueue commandQueue, string directory, ICommunicationsContext context)
		{
			return Execute(commandQueue, string.Format("FILE \"CD\" \"{0}\"", directory), context);
		}

        /// <summary>
        /// The two names are separated by a comma here, unlike ExecuteCOPY, which uses a space:
        /// from "a" to "b" sends FILE "REN" "a","b".
        /// </summary>
        public static bool ExecuteREN(CommandQueue commandQueue, string from, string to, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("FILE \"REN\" \"{0}\",\"{1}\"", from, to), context);
        }

        public static bool ExecuteMD(CommandQueue commandQueue, string directory, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("FILE \"MD\" \"{0}\"", directory), context);
        }

        public static bool ExecuteRD(CommandQueue commandQueue, string directory, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("FILE \"RD\" \"{0}\"", directory), context);
        }

        public static bool ExecuteDEL(CommandQueue commandQueue, string file, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("FILE \"DEL\" \"{0}\"", file), context);
        }

        public static bool ExecuteLOAD_PROGRAM(CommandQueue commandQueue, string file, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("FILE \"LOAD_PROGRAM\" \"{0}\"", file), context);
        }

		public static bool ExecuteLOAD_PROJECT(CommandQueue commandQueue, string project, ICommunicationsContext context)
		{
			return Execute(commandQueue, string.Format("FILE \"LOAD_PROJECT\" \"{0}\"", project), context);
		}		
		
		public static bool ExecuteSAVE_PROGRAM(CommandQueue commandQueue, string file, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("FILE \"SAVE_PROGRAM\" \"{0}\"", file), context);
        }

		public static bool ExecuteSAVE_PROJECT(CommandQueue commandQueue, string project, ICommunicationsContext context)
		{
			return Execute(commandQueue, string.Format("FILE \"SAVE_PROJECT\" \"{0}\"", project), context);
		}

        public static bool ExecuteLOAD_SYSTEM(CommandQueue commandQueue, string file, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("FILE \"LOAD_SYSTEM\" \"{0}\"", file), context);
        }

        public static bool ExecuteTYPE(CommandQueue commandQueue, string file, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("FILE \"TYPE\" \"{0}\"", file), context);
        }

        /// <summary>
        /// Hands back the raw listing text in response without splitting it into entries.
        /// </summary>
        public static bool ExecuteDIR(CommandQueue commandQueue, out string response, ICommunicationsContext context)
        {
            return Execute(commandQueue, "FILE \"DIR\"", out response, context);
        }

        /// <summary>
        /// detect stays false unless the command succeeds, and any nonzero number means true; a
        /// reply that is not an integer makes int.Parse throw instead of returning false.
        /// </summary>
        public static bool ExecuteDETECT(CommandQueue commandQueue, out bool detect, ICommunicationsContext context)
        {
            detect = false;
            string response;
            if (Execute(commandQueue, "?FILE \"DETECT\"[0];", out response, context))
            {
                detect = int.Parse(response) != 0;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Success depends only on the command itself; size stays 0 both for a reply of 0 and for a
        /// reply that does not parse as a long.
        /// </summary>
        public static bool ExecuteDISK_SIZE(CommandQueue commandQueue, out long size, ICommunicationsContext context)
        {
            size = 0;
            string response;
            if (Execute(commandQueue, "?FILE \"DISK_SIZE\"", out response, context))
            {
                long parseSize;
                if (long.TryParse(response, out parseSize))
                    size = parseSize;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Works like ExecuteDISK_SIZE: success depends on the command alone, and an unparseable
        /// reply leaves freeSpace at 0.
        /// </summary>
        public static bool ExecuteDISK_FREE(CommandQueue commandQueue, out long freeSpace, ICommunicationsContext context)
        {
            freeSpace = 0;
            string response;
            if (Execute(commandQueue, "?FILE \"DISK_FREE\"", out response, context))
            {
                long freeSize;
                if (long.TryParse(response, out freeSize))
                    freeSpace = freeSize;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// directory receives whatever the base Execute wrote to its response, on failure as well
        /// as on success.
        /// </summary>
        public static bool ExecutePWD(CommandQueue commandQueue, out string directory, ICommunicationsContext context)
        {
            if (Execute(commandQueue, "FILE \"PWD\"", out directory, context))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool ExecuteFORMAT(CommandQueue commandQueue, string label, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("FILE \"FORMAT\" \"{0}\"", label), context);
        }

        /// <summary>
        /// Decodes a text packet in which each character minus 32 is a six-bit digit. The four
        /// characters at offset give the byte count, lowest digit first, and the rest are data bits
        /// packed least significant first. An empty string gives an empty array and true. Fewer
        /// than four characters after offset give null and false.
        /// </summary>
        private static bool unencode64(out byte[] block, string data64, int offset)
        {
            if (data64.Length == 0)
            {
                block = new byte[0];
                return true;
            }

            if (data64.Length - offset < 4)
            {
                block = null;
                return false;
            }

            int cp = offset;
            int size;

            // Size example: the characters "#!  " give 3 + (1 << 6) = 67; with characters 32 to 95
            // each digit is 0 to 63, so four digits span 24 bits.
            size = data64[cp++] - 32;
            size = size | ((data64[cp++] - 32) << 6);
            size = size | ((data64[cp++] - 32) << 12);
            size = size | ((data64[cp++] - 32) << 18);

            block = new byte[size];
            // w holds the bits not yet emitted and bitsleft counts them; at most 12 are ever held,
            // so a UInt16 is wide enough.
            int bitsleft = 0;
            int out_cp = 0;
            UInt16 w = 0;

            while ((out_cp < size) && ((cp < data64.Length) || (bitsleft > 0)))
            {
                // Pulls characters until at least one byte is buffered or input ends: four
                // characters yield 24 bits, exactly three bytes, while three characters yield two
                // bytes with 2 bits carried over.
                while ((bitsleft < 8) && (cp < data64.Length))
                {
                    w |= (UInt16)((data64[cp++] - 32) << bitsleft);
                    bitsleft += 6;
                }
                // When input ends mid-byte, the remaining bits are emitted with zero padding. If
                // input ends before size bytes, the rest of block stays zero and the method still
                // returns true.
                block[out_cp++] = (byte)(w & 0xFF);
                w >>= 8;
                bitsleft -= 8;
            }

            return true;
        }



        // block transfers
        public static bool ExecuteBLOCK_START(CommandQueue commandQueue, string file, out int file_size, out byte[] block, ICommunicationsContext context)
        {
            string startPackage;
            // The reply must hold at least eight characters: four for the file size, then the
            // block's own four-character byte count.
            if (Execute(commandQueue, String.Format("FILE \"BLOCK_START\" \"{0}\"", file), out startPackage, context) && 
                (startPackage.Length >= 8))
            {
                // first four characters hold the length, six bits each
                file_size = startPackage[0] - 32;
                file_size = file_size | ((startPackage[1] - 32) << 6);
                file_size = file_size | ((startPackage[2] - 32) << 12);
                file_size = file_size | ((startPackage[3] - 32) << 18);
                // Decoding starts at offset 4, so characters 4 to 7 give this block's byte count
                // and data starts at character 8.
                return unencode64(out block, startPackage, 4);
            }

            // On any failure, including a reply shorter than eight characters, file_size is -1 and
            // block is null.
            block = null;
            file_size = -1;
            return false;
        }

        /// <summary>
        /// This reply has no file-size header, so decoding starts at character 0 with the block's
        /// byte count; an empty reply gives an empty block and true.
        /// </summary>
        public static bool ExecuteBLOCK_NEXT(CommandQueue commandQueue, string file, out byte[] block, ICommunicationsContext context)
        {
            string nextPackage;
            if (Execute(commandQueue, "FILE \"BLOCK_NEXT\"", out nextPackage, context) )
            {
                return unencode64(out block, nextPackage, 0);    
            }

            block = null;
            return false;
        }

        public static bool ExecuteBLOCK_ABORT(CommandQueue commandQueue, ICommunicationsContext context)
        {
            return Execute(commandQueue, "FILE \"BLOCK_ABORT\"", context);
        }

        /// <summary>
        /// The reply is parsed as a decimal UInt16; non-numeric text or a value outside 0 to 65535
        /// makes UInt16.Parse throw rather than return false.
        /// </summary>
        public static bool ExecuteCRC16(CommandQueue commandQueue, string file, out UInt16 crc, ICommunicationsContext context)
        {
            string parseCrc;
            if (Execute(commandQueue, String.Format("FILE \"CRC16\" \"{0}\"", file), out parseCrc, context) )
            {
                crc = UInt16.Parse(parseCrc);
                return true;
            }

            crc = 0;
            return false;
        }

        /// <summary>
        /// Goes through the FILE command and, unlike the top-level COPY class, passes no "OK" to
        /// the base Execute.
        /// </summary>
        public static bool ExecuteCOPY(CommandQueue commandQueue, string from, string to, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("FILE \"COPY\" \"{0}\" \"{1}\"", from, to), context);
        }
		#endregion " Controller Commands "
	}
}
