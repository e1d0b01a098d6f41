using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    ///     Modular crc16 checksums with an easy to use API that supports chunking and streaming
    /// </summary>

    public class CRC16 : HashAlgorithm
    {
        /// <summary>
        /// CRC-16 polynomial 0x8005, processed most significant bit first (the table is built
        /// without bit reflection).
        /// </summary>
        public static readonly UInt16 DefaultPolynomial = 0x8005;

        /// <summary>
        /// Lookup tables are shared across instances and keyed by polynomial, so each table is
        /// built once. The cache is synchronized because constructors may run on different threads.
        /// </summary>
        private static readonly Hashtable _crc16TablesCache;

        /// <summary>
        ///     The crc16 lookup table
        /// </summary>
        private readonly ushort[] _crc16Table;

        /// <summary>
        ///     A crc16 instance that uses the default polynomial
        /// </summary>
        private static readonly CRC16 _defaultCRC;

        /// <summary>
        ///     The crc16 checksum
        /// </summary>
        private ushort _crc;

        /// <summary>
        ///     Constructor
        /// </summary>
        public CRC16()
            : this(DefaultPolynomial)
        {
        }

        /// <summary>
        ///     Constructor that supports building crc16 checksums using a polynomial other than the default
        /// </summary>
        /// <param name="polynomial"></param>
        public CRC16(UInt16 polynomial)
        {
            HashSizeValue = 16;

            // The cache returns null for a polynomial not seen yet. In that case the table is
            // built and stored for later instances.
            _crc16Table = (ushort[]) _crc16TablesCache[polynomial];
            if (_crc16Table == null)
            {
                _crc16Table = _buildCRC16Table(polynomial);
                _crc16TablesCache.Add(polynomial, _crc16Table);
            }

            // Get ready to start!
            Initialize();
        }

        #region HashAlgorithm Implementation

        /// <summary>
        ///     Resets the crc16
        /// </summary>
        public override void Initialize()
        {
            _crc = 0;
        }

        /// <summary>
        ///     Updates the crc16 with the provided data
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        protected override void HashCore(byte[] buffer, int offset, int count)
        {
            // This is the augmented table-driven form. Each input byte enters the low byte of the
            // register while the high byte selects the table entry, so the last two message bytes
            // are not fully reduced until HashFinal flushes them.
            for (var i = 0; i < count; i++)
            {
                ushort tableEntry = _crc16Table[((_crc >> 8)) & 0xFF];
                _crc = (ushort) (((_crc << 8) | buffer[offset + i]) ^ tableEntry);
            }
        }

        /// <summary>
        ///     Completes the resulting crc16
        /// </summary>
        /// <returns></returns>
        protected override byte[] HashFinal()
        {
            // HashFinal reads _crc but never changes it. Calling ComputeHash again without
            // Initialize therefore continues the same running checksum, which is what makes
            // chunking work.
            var temp = new byte[2];

            ushort n = _crc;
            // Feeding two zero bytes pushes the 16 augmentation bits through the table. Without
            // these two steps the result is not the finished CRC of the data.
            n = (ushort) ((n << 8) ^ _crc16Table[(n >> 8) & 0xFF]);
            n = (ushort) ((n << 8) ^ _crc16Table[(n >> 8) & 0xFF]);
            // The result is stored low byte first. ToUint16 reads it back with BitConverter, which
            // on a little-endian machine rebuilds the same ushort value n.
            temp[0] = (byte) ((n >> 0) & 0xFF);
            temp[1] = (byte) ((n >> 8) & 0xFF);

            return temp;
        }
        #endregion

        #region Instance Convenience Methods

        /// <summary>
        ///     Performs a convenience check to compute a checksum in one line
        /// </summary>
        /// <param name="asciiString"></param>
        /// <returns></returns>
        public static UInt16 Compute(string asciiString)
        {
            lock (_defaultCRC)
            {
            // Initialize
            _defaultCRC.Initialize();

            // The string is encoded with CommunicationsPort.GetEncoding() before hashing, so the
            // checksum depends on that encoding.
            return ToUint16(_defaultCRC.ComputeHash(asciiString));
            }
        }

        public static UInt16 Compute(Stream inputStream)
        {
            lock (_defaultCRC)
            {
            // Initialize
            _defaultCRC.Initialize();

            return ToUint16(_defaultCRC.ComputeHash(inputStream));
            }
        }

        public static UInt16 Compute(byte[] buffer)
        {
            lock (_defaultCRC)
            {
            // Initialize
            _defaultCRC.Initialize();

            return ToUint16(_defaultCRC.ComputeHash(buffer));
            }
        }


        public static UInt16 Compute(byte[] buffer, int offset, int count)
        {
            lock (_defaultCRC)
            {
            // Initialize
            _defaultCRC.Initialize();

            return ToUint16(_defaultCRC.ComputeHash(buffer, offset, count));
            }
        }

        #endregion

        #region Instance Methods

        /// <summary>
        ///     Computes a checksum of the encoded characters
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public byte[] ComputeHash(char[] buffer, int offset, int count)
        {
            // Convert to ASCII Byte Array
            byte[] asciiBytes = CommunicationsPort.GetEncoding().GetBytes (buffer, offset, count);

            return ComputeHash(asciiBytes);
        }

        /// <summary>
        /// Uses the same encoding source as the char[] overload, so a string and its characters
        /// give equal checksums.
        /// </summary>
        public byte[] ComputeHash(string asciiString)
        {
            // Convert to ASCII Byte Array
            byte[] asciiBytes = CommunicationsPort.GetEncoding().GetBytes(asciiString);

            return ComputeHash(asciiBytes);
        }

        public byte[] ComputeHash(Stream inputStream)
        {
            // Reads the stream in 4096-byte chunks until Read returns 0. This overload does not
            // reset, so a call that follows earlier input continues that checksum.
            var buffer = new byte[4096];
            int bytesRead;

            while ((bytesRead = inputStream.Read(buffer, 0, 4096)) > 0)
                HashCore(buffer, 0, bytesRead);

            return HashFinal();
        }

        public byte[] ComputeHash(byte[] buffer)
        {
            // Compute crc16
            return ComputeHash(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// This overload does not reset either; callers that want a fresh checksum call Initialize
        /// first.
        /// </summary>
        public byte[] ComputeHash(byte[] buffer, int offset, int count)
        {
            // Compute crc16
            HashCore(buffer, offset, count);

            return HashFinal();
        }
        #endregion

        /// <summary>
        ///     Builds a crc16 table given a polynomial
        /// </summary>
        /// <param name="polynomial"></param>
        /// <returns></returns>
        private static ushort[] _buildCRC16Table(ushort polynomial)
        {
            // Each entry is the remainder of the index byte placed in the high byte, shifted
            // through 8 steps. Example for 0x8005 and i = 1: 0x0100 shifts to 0x8000 after 7
            // steps, then the top bit falls out and the result is 0x0000 ^ 0x8005 = 0x8005.
            var table = new ushort[256];

            for (ushort i = 0; i < table.Length; ++i)
            {
                ushort value = (ushort) (i << 8);
                for (byte j = 0; j < 8; ++j)
                    // Reduce X16 ^ polynomial
                    value = (ushort) ((value << 1) ^ ((value & 0x8000) == 0 ? 0 : polynomial));

                table[i] = value;
            }

            return table;
        }

        /// <summary>
        ///     Converts an array of bytes into a UInt16
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        private static ushort ToUint16(byte[] buffer)
        {
            // Reinterprets the two bytes from HashFinal as an unsigned value without overflow
            // checking.
            return unchecked((ushort) BitConverter.ToInt16(buffer, 0));
        }

        /// <summary>
        /// The cache must exist before _defaultCRC is constructed, because the constructor reads
        /// and writes _crc16TablesCache.
        /// </summary>
        static CRC16()
        {
            _crc16TablesCache = Hashtable.Synchronized(new Hashtable());
            _defaultCRC = new CRC16();
        }
    }
}
