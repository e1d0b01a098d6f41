/*
 * One encryptable entry of an item package. It holds the item's descriptor, program type, names,
 * file and item type, an optional storage value and autorun settings. It is read from an
 * XmlElement and written to an XmlWriter.
 */
using System;
using System.Xml;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    public interface IItemPackageEntry : IEncryptableItem
    {
        IProjectItemDescriptor Descriptor { get; }
        ProgramType_t Type { get; }
        string DisplayName { get; }
        string ItemName { get; }
        string FileName { get; }
        string ItemType { get; }
        /// <summary>
        /// Nullable, so an entry may name no storage.
        /// </summary>
        ProgramStorage_t? Storage { get; }
        bool IsAutorun { get; }
        int AutorunProcess { get; }
        void LoadFromXml(XmlElement el);
        void SaveToXml(XmlWriter sw);
    }
}
