/*
 * Adapts the file encryptor to an encryption service. The caller sets Password and Overwrite
 * first, and each Encrypt call then passes them through with the file paths.
 */
using System;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    public class FileEncryptionService : IEncryptionService
    {
        public readonly object Context;

        public string Password
        {
            get;
            set;
        }

        public bool Overwrite
        {
            get;
            set;
        }

        public FileEncryptionService(object context)
        {
            Context = context;
        }

        public void Encrypt(string sourceFile, string destinationFile, ref uint crc, bool binary)
        {
            // Overwrite is passed as a numeric flag, 1 when set and 0 otherwise. The crc is
            // forwarded by reference so the encryptor can update the caller's value. A false
            // result becomes an exception naming the source file.
            if (!FileEncryptor.EncryptFile(sourceFile, destinationFile, Password, ref crc, Overwrite ? 1u : 0u, binary))
            {
                throw new ApplicationException(string.Format(Localizable.StrFailedToEncryptFile_X, sourceFile));
            }
        }


        public string EncryptionGroup { get; set; }

        public bool IsEncryptionGroupOnController { get; set; }
    }
}
