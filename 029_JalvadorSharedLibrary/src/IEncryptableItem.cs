namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Represents an item which is encryptable (sub type of a program item <see cref="IProjectItem"/>)
    /// </summary>
    public interface IEncryptableItem
    {
        /// <summary>
        /// Gets a value whether the item has encryption info
        /// </summary>
        bool IsItemEncrypted { get; }

        /// <summary>
        /// Gets/ sets a value for group
        /// </summary>
        string EncryptionGroup { get; set; }

        /// <summary>
        /// Gets/ sets a value for the CRC (of 16 bits length)
        /// </summary>
        ushort EncryptionCRC { get; set; }
    }
}
