/*
 * A predefined object that is a package: ID, encrypting authority, item entries, and extraction of
 * its contents into a folder.
 */
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    public interface IPackage : IPredefinedObject
    {
        string Id { get; }
        string EncryptingAuthority { get; }
        IEnumerable<IItemPackageEntry> Entries { get; }
        void ExtractContentsToFolder(string targetDir);
    }
}
