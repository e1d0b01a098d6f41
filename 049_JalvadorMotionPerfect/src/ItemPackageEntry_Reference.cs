/*
 * Wraps a project item so it can be written into an item package: every descriptive and encryption
 * property reads from, or writes through to, the wrapped item, and saving serializes that item in
 * the project's latest XML format.
 */
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace Jalvador.MotionPerfect
{
    public class ItemPackageEntry_Reference : IItemPackageEntry, IEncryptableItem
    {
        /// <summary>
        /// Never null, since the constructor rejects null, so the pass-through members need no
        /// checks.
        /// </summary>
        private readonly IProjectItem _item;
        public ItemPackageEntry_Reference(IProjectItem item)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            _item = item;
        }

        #region Implementation
        public IProjectItemDescriptor Descriptor
        {
            get { return _item.Descriptor; }
        }

        public ProgramType_t Type
        {
            get { return _item.Type; }
        }

        public string DisplayName
        {
            get { return _item.DisplayName; }
        }

        public string ItemName
        {
            get { return _item.ItemName; }
        }

        public string FileName
        {
            get { return _item.FileName; }
        }

        public string ItemType
        {
            get { return _item.ItemType; }
        }

        public ProgramStorage_t? Storage
        {
            get { return _item.Storage; }
        }

        public bool IsAutorun
        {
            get
            {
                // Only runnable items carry autorun data; any other item reports false here.
                var item = _item as IRunnableItem;
                return item != null && item.IsAutorun;
            }
        }

        public int AutorunProcess
        {
            get
            {
                var item = _item as IRunnableItem;
                // Items that are not runnable report -1 as their autorun process.
                return item == null ? -1 : item.AutorunProcess;
            }
        }

        public bool IsItemEncrypted
        {
            get { return _item.IsItemEncrypted; }
        }

        public string EncryptionGroup
        {
            get { return _item.EncryptionGroup; }
            // Setters write straight to the wrapped item, so encryption settings applied to this
            // entry change the project item itself.
            set { _item.EncryptionGroup = value; }
        }

        public ushort EncryptionCRC
        {
            get
            {
                return _item.EncryptionCRC;
            }
            set
            {
                _item.EncryptionCRC = value;
            }
        }

        public void LoadFromXml(XmlElement el)
        {
            throw new NotImplementedException("This entry should be used only for saving data");
        }

        public void SaveToXml(XmlWriter sw)
        {
            // Delegates to the project's current-format writer, so the package holds the same XML
            // the project would save for this item.
            Project.SaveItemAsXml_Latest(sw, _item);
        }
        #endregion Implementation
    }
}
