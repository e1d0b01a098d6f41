namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Defines methods for handling encryption related operations.
    /// </summary>
    public interface IEncryptionService
    {
        /// <summary>
        /// Encrypt the file
        /// </summary>
        /// <param name="sourceFile">The file to encrypt</param>
        /// <param name="destinationFile">Encrypted file</param>
        /// <param name="crc">CRC value</param>
        /// <param name="binary">Is it a binary file or not</param>
        void Encrypt(string sourceFile, string destinationFile, ref uint crc, bool binary);

        /// <summary>
        /// Gets the encryption group
        /// </summary>
        string EncryptionGroup { get;}

        /// <summary>
        /// Gets the password to use
        /// </summary>
        string Password { get;}

        /// <summary>
        /// Get's whether encryption group is available on the controller.
        /// </summary>
        bool IsEncryptionGroupOnController { get;}
    }
}
