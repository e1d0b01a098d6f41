/*
 * Encryptor for project items: a DesignItem is encrypted in place through its own Encrypt method
 * with the given service. Any other item passes through unchanged. Because the same object is
 * returned, the input and output descriptors are the same instance. The constructor rejects null
 * arguments.
 */
using System;
using System.Windows;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.HMIDesigner
{
    internal class DesignEncryptor : IProjectItemEncryptor
    {
        private IProjectItemDescriptor _itemDescriptor;
        private ResourceKey _outputTypeIconKey;

        public DesignEncryptor(IProjectItemDescriptor itemDescriptor, ResourceKey outputTypeIconKey)
        {
            if (itemDescriptor == null)
                throw new ArgumentNullException("itemDescriptor");
            if (outputTypeIconKey == null)
                throw new ArgumentNullException("outputTypeIconKey");

            _itemDescriptor = itemDescriptor;
            _outputTypeIconKey = outputTypeIconKey;
        }

        public IProjectItem Encrypt(IProjectItem item, IEncryptionService srvc)
        {
            var design = item as DesignItem;
            if (design != null)
                design.Encrypt(srvc);
            // Returns the same instance whether or not it was encrypted.
            return item;
        }

        public IProjectItemDescriptor InputType
        {
            get { return _itemDescriptor; }
        }

        public IProjectItemDescriptor OutputType
        {
            get { return _itemDescriptor; }
        }

        public bool NeedsEncryptionGroup
        {
            get { return true; }
        }

        public ResourceKey OutputTypeIconKey
        {
            get { return _outputTypeIconKey; }
        }
    }
}
