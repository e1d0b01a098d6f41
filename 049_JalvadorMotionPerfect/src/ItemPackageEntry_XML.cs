using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using System;
using System.Globalization;
using System.Xml;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// A package entry read from the package's XML, with the attributes that
    /// ItemPackageEntry_Reference writes through Project.SaveItemAsXml_Latest.
    /// </summary>
    public class ItemPackageEntry_XML : IItemPackageEntry, IEncryptableItem
    {
        #region Implementation
        public IProjectItemDescriptor Descriptor { get; private set; }

        public ProgramType_t Type
        {
            get { return Descriptor.Type; }
        }

        public string DisplayName
        {
            get { return ItemName; }
        }

        public string ItemName { get; private set; }

        public string FileName { get; private set; }

        public string ItemType { get; private set; }

        public ProgramStorage_t? Storage { get; private set; }

        public bool IsAutorun { get; private set; }

        public int AutorunProcess { get; private set; } = -1;

        public bool IsItemEncrypted
        {
            get { return Type.IsEncrypted(); }
        }

        public string EncryptionGroup { get; set; }

        public ushort EncryptionCRC { get; set; }

        public void LoadFromXml(XmlElement el)
        {
            ItemName = el.GetAttribute("Name");
            ItemType = el.GetAttribute("Type");
            FileName = el.GetAttribute("FileName");
            ProgramStorage_t storage;
            Storage = Enum.TryParse(el.GetAttribute("Storage"), out storage) ? storage : (ProgramStorage_t?)null;
            Descriptor = RegistryProjectItemDescriptors.GetDescriptorByType(ItemType, ItemName, null, Storage);
            if (Descriptor == null)
                throw new ApplicationException(string.Format(LocalResources.StringTable.StrInvalidValueFor_0_1_, "Type", ItemType));

            bool isAutorun;
            IsAutorun = bool.TryParse(el.GetAttribute("IsAutorun"), out isAutorun) && isAutorun;
            int process;
            if (int.TryParse(el.GetAttribute("Autorun"), NumberStyles.Integer, CultureInfo.InvariantCulture, out process))
                AutorunProcess = process;
            ushort crc;
            if (ushort.TryParse(el.GetAttribute("EncryptionCRC"), NumberStyles.Integer, CultureInfo.InvariantCulture, out crc))
                EncryptionCRC = crc;
            EncryptionGroup = el.HasAttribute("EncryptionGroup") ? el.GetAttribute("EncryptionGroup") : null;
        }

        public void SaveToXml(XmlWriter sw)
        {
            sw.WriteAttributeString("Name", ItemName);
            sw.WriteAttributeString("Type", ItemType);
            sw.WriteAttributeString("Storage", Storage.ToString());
            sw.WriteAttributeString("FileName", FileName);
            if (AutorunProcess >= 0)
            {
                sw.WriteAttributeString("Autorun", AutorunProcess.ToString(CultureInfo.InvariantCulture));
                sw.WriteAttributeString("IsAutorun", IsAutorun.ToString());
            }
            if (IsItemEncrypted)
            {
                sw.WriteAttributeString("EncryptionCRC", EncryptionCRC.ToString(CultureInfo.InvariantCulture));
                if (!string.IsNullOrEmpty(EncryptionGroup))
                    sw.WriteAttributeString("EncryptionGroup", EncryptionGroup);
            }
        }
        #endregion Implementation
    }
}
