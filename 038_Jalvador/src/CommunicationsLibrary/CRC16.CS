using System;
using System.Text;
using System.IO;

namespace Jalvador.CommunicationsLibrary
{
    public class CRC16 : System.Security.Cryptography.HashAlgorithm
    {
        #region Static Members

        /// <summary>
        /// Default polynomial used in this implementation.
        /// </summary>
        public static readonly UInt16 DefaultPolynomial = 0x8005;

        /// <summary>
        /// Factory ethod to create an instance.
        /// </summary>
        /// <returns></returns>
        public new static CRC16 Create() { return _defaultCRC; }


        private static CRC16 _defaultCRC;


        private static System.Collections.Hashtable _crc16TablesCache;

        #endregion

        private UInt16[] _crc16Table;

        private UInt16 _crc;

        /// <summary>
        /// Constructor to initialize using default polynomial.
        /// </summary>
        public CRC16() : this(DefaultPolynomial) {}

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="polynomial">Polynomial to use.</param>
        public CRC16(UInt16 polynomial)
            : base()
        {
            HashSizeValue = 16;
            _crc16Table = (System.UInt16[]) _crc16TablesCache[polynomial];

            if (_crc16Table == null)
            {
                _crc16Table = _buildCRC16Table(polynomial);
                _crc16TablesCache.Add(polynomial, _crc16Table);
            }

            Initialize();
        }

        static CRC16()
        {
            _crc16TablesCache = System.Collections.Hashtable.Synchronized(new System.Collections.Hashtable());
            _defaultCRC = new CRC16();
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Initialize()
        {
            _crc = 0;
        }

        /// <summary>
        /// Add the contents of <paramref name="buffer"/> to this current CRC.
        /// </summary>
        /// <param name="buffer">The buffer to add to the CRC.</param>
        /// <param name="offset">The byte number to start adding.</param>
        /// <param name="count">The number of bytes to add.</param>
        protected override void HashCore(byte[] buffer, int offset, int count)
        {
            for (int i = offset; i < offset + count; i++)
            {
                UInt16 bRow = _crc16Table[(_crc >> 8) & 0xFF];
                _crc = (UInt16)((_crc << 8) | buffer[i]);
                _crc ^= bRow;
            }
        }

        /// <summary>
        /// All unprocessed bytes have been passed to <see cref="HashCore"/>.  Pad the
        /// unprocessed bytes to HashSize with zeros and return the hash.
        /// </summary>
        /// <returns>The resulting hash.</returns>
        /// <remarks>The algorithm is post-processed with 2 zero bytes to work reliably.</remarks>
        protected override byte[] HashFinal()
        {
            var HashValue = new byte[2];

            UInt16 bRow = _crc;
            bRow = (UInt16) ((bRow << 8) ^ _crc16Table[(bRow >> 8) & 0xFF]);  // add 2 zero bytes.
            bRow = (UInt16) ((bRow << 8) ^ _crc16Table[(bRow >> 8) & 0xFF]);  // add 2 zero bytes.

            HashValue[0] = (Byte) (bRow);
            HashValue[1] = (Byte) ((bRow >> 8) & 0xFF);

            return HashValue;
        }


        /// <summary>
        /// Convenience function to calculate the CRC for a string.  This calculates the hash of
        /// each character as a default-encoding byte, meaning that the resulting CRC is correct
        /// for only ASCII characters.  See <see cref="ComputeHash(byte[])"/>
        /// </summary>
        /// <param name="asciiString">String to return hash of.</param>
        /// <returns></returns>
        public static Int16 Compute(string asciiString)
        {
            _defaultCRC.Initialize();
            return ToInt16(_defaultCRC.ComputeHash(asciiString));
        }


        /// <summary>
        /// Convenience function to compute the hash of a given stream.
        /// </summary>
        /// <param name="inputStream">The data stream to compute the hash on.</param>
        /// <returns>The hash.</returns>
        public static Int16 Compute(Stream inputStream)
        {
            _defaultCRC.Initialize();
            return ToInt16(_defaultCRC.ComputeHash(inputStream));
        }


        /// <summary>
        /// Convenience function to compute the hash of a given buffer.
        /// </summary>
        /// <param name="buffer">The buffer to compute the hash of.</param>
        /// <returns>The hash.</returns>
        public static Int16 Compute(Byte[] buffer)
        {
            _defaultCRC.Initialize();
            return ToInt16(_defaultCRC.ComputeHash(buffer));
        }


        /// <summary>
        /// Convenience function to compute the hash of a given buffer.
        /// </summary>
        /// <param name="buffer">The buffer to compute the hash of.</param>
        /// <param name="offset">Start byte.</param>
        /// <param name="count">The number of bytes to iterate.</param>
        /// <returns>The hash.</returns>
        public static Int16 Compute(Byte[] buffer, Int32 offset, Int32 count)
        {
            _defaultCRC.Initialize();
            return ToInt16(_defaultCRC.ComputeHash(buffer, offset, count));
        }


        /// <summary>
        /// Convenience function to calculate the CRC for a range in an array of characters.  This calculates the hash of
        /// each character as a default-encoding byte, meaning that the resulting CRC is correct for only ASCII characters.  See <see cref="ComputeHash(byte[])"/>
        /// </summary>
        /// <param name="buffer">Array of characters to return hash of.</param>
        /// <param name="offset">The 0-based offset of <paramref name="buffer"/> to start hashing from.</param>
        /// <param name="count">The number of characters to hash, starting at <paramref name="offset"/>.</param>
        public Byte[] ComputeHash(Char[] buffer, int offset, int count)
        {
            Byte[] asciiBytes = System.Text.Encoding.Default.GetBytes(buffer, offset, count);
            return ComputeHash(asciiBytes);
        }


        /// <summary>
        /// Convenience function to calculate the CRC for a string.  This calculates the hash of
        /// each character as a default-encoding byte, meaning that the resulting CRC is correct
        /// for only ASCII characters.  See <see cref="ComputeHash(byte[])"/>
        /// </summary>
        /// <param name="asciiString">String to return hash of.</param>
        public Byte[] ComputeHash(String asciiString)
        {
            Byte[] asciiBytes = System.Text.Encoding.Default.GetBytes(asciiString);
            return ComputeHash(asciiBytes);
        }


        /// <summary>
        /// Computes the hash of a given stream.
        /// </summary>
        /// <param name="inputStream">The data stream to compute the hash on.</param>
        /// <returns>The resultant hash.</returns>
        public Byte[] ComputeHash(Stream inputStream)
        {
            Byte[] buffer = new Byte[4096];
            Int32 bytesRead;

            while ((bytesRead = inputStream.Read(buffer, 0, 4096)) > 0)
                HashCore(buffer, 0, bytesRead);

            return HashFinal();
        }


        /// <summary>
        /// Computes the hash of a buffer.
        /// </summary>
        /// <param name="buffer">The buffer to compute the hash of.</param>
        /// <returns>The resultant hash of <paramref name="buffer"/>.</returns>
        public Byte[] ComputeHash(Byte[] buffer)
        {
            return ComputeHash(buffer, 0, buffer.Length);
        }


        public Byte[] ComputeHash(Byte[] buffer, Int32 offset, Int32 count)
        {
            HashCore(buffer, offset, count);
            return HashFinal();
        }


        /// <summary>
        /// Compute the hash of a buffer in as many blocks the caller needs.  Once called, <see cref="TransformFinalBlock"/>
        /// must be called to get the final hash.
        /// </summary>
        /// <param name="buffer">The buffer to hash.</param>
        /// <param name="offset">The offset in buffer to start hashing.</param>
        /// <param name="count">The number of bytes to hash, starting at offset.</param>
        public void TransformBlock(Byte[] buffer, Int32 offset, Int32 count)
        {
            HashCore(buffer, offset, count);
        }

        
        /// <summary>
        /// Compute the hash of the unprocessed bytes of the last call to <see cref="HashCore"/>.
        /// </summary>
        /// <returns>The hash.</returns>
        public Byte[] TransformFinalBlock()
        {
            return HashFinal();
        }


        /// <summary>
        /// Helper function to build the lookup table for the given polynomial.
        /// </summary>
        /// <param name="polynomial">The polynomial to build the lookup table for.</param>
        /// <returns>One-byte lookup table.</returns>
        private static UInt16[] _buildCRC16Table(UInt16 polynomial)
        {
            var lookupTable = new UInt16[0x100];

            for (UInt16 uiTableEntry = 0; uiTableEntry < lookupTable.Length; uiTableEntry++)
            {
                UInt16 uiCurrentCRC = (UInt16)(uiTableEntry << 8);
                for (Byte ucJ = 0; ucJ < 8; ucJ++)
                {
                    Int32 iCRC = uiCurrentCRC << 1;
                    uiCurrentCRC = (UInt16) (iCRC ^ (((uiCurrentCRC & 0x8000) == 0) ? 0 : polynomial));
                }
                lookupTable[uiTableEntry] = uiCurrentCRC;
            }

            return lookupTable;
        }


        /// <summary>
        /// Helper function to convert a byte array to an Int16.
        /// </summary>
        /// <param name="buffer">The array to extract the UInt16 from.</param>
        /// <returns>The resulting UInt16.</returns>
        private static Int16 ToInt16(Byte[] buffer)
        {
            return BitConverter.ToInt16(buffer, 0);
        }
    }
}
