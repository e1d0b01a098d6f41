using System.Windows;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Converts items of InputType into protected items of OutputType.
    /// </summary>
    public interface IProjectItemEncryptor
    {
        IProjectItem Encrypt(IProjectItem item, IEncryptionService srvc);

        IProjectItemDescriptor InputType
        {
            get;
        }

        IProjectItemDescriptor OutputType
        {
            get;
        }

        /// <summary>
        /// When true, the encrypted item must be placed in an encryption group.
        /// </summary>
        bool NeedsEncryptionGroup
        {
            get;
        }

        /// <summary>
        /// Icon for OutputType (if a project item is involved)
        /// </summary>
        ResourceKey OutputTypeIconKey
        {
            get;
        }
    }
}
