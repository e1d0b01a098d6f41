/*
 * Turns an IEC program item into its protected form by passing it to ProjectIO.StripSources and
 * returning it. The input and output types are both the descriptor given at construction.
 */
namespace Jalvador.PlugIns.IECProjectProvider
{
    using System;

    using Jalvador.PlugIns.IECProjectProvider.IEC61331;
    using Jalvador.PlugIns.IECProjectProvider.Properties;
    using Jalvador.SharedLibrary;

    public class IECProgramEncryptor : IProjectItemEncryptor
    {
        private IProjectItemDescriptor _desc;

        public IECProgramEncryptor(IProjectItemDescriptor desc)
        {
            _desc = desc;
        }

        #region IProjectItemEncryptor Members

        public IProjectItem Encrypt(IProjectItem item, IEncryptionService srvc)
        {
            // The item must match this encryptor's descriptor and must also be an IECProject.
            // Either failure throws the same ApplicationException.
            if (item.Descriptor != _desc)
            {
                throw new ApplicationException(Localizable.StrNotSupportedType);
            }

            IECProject prj = item as IECProject;

            if (prj == null)
            {
                throw new ApplicationException(Localizable.StrNotSupportedType);
            }

            ProjectIO.StripSources(prj);

            // The returned item is the same reference that was passed in, not a new item.
            return prj;
        }

        public IProjectItemDescriptor InputType
        {
            get { return _desc; }
        }

        public IProjectItemDescriptor OutputType
        {
            get { return _desc; }
        }

        #endregion IProjectItemEncryptor Members
    }
}
