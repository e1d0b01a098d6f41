using System.Windows;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// One project item offered for export or encryption: whether it is kept (IsSelected) and
    /// whether it is to be protected (MarkForEncryption). Whether it can be protected at all comes
    /// from the item's project (IProject.CanProtectItem).
    /// </summary>
    public class ProgramEntry : NotifyPropertyChangedBase
    {
        private bool _isSelected = true;
        private bool _markForEncryption;

        public ProgramEntry(IProjectItem program)
            : this(program, true)
        {
        }

        /// <summary>
        /// canBeModified is false for items whose group may not be changed.
        /// </summary>
        public ProgramEntry(IProjectItem program, bool canBeModified)
        {
            Program = program;
            CanBeModified = canBeModified;

            if (program != null && program.Project != null)
            {
                bool needsEncryptionGroup;
                ResourceKey encryptedTypeIconKey;
                IProjectItemDescriptor encryptedType;
                CanBeMarkedForEncryption = program.Project.CanProtectItem(program, out needsEncryptionGroup, out encryptedTypeIconKey, out encryptedType);
                NeedsEncryptionGroup = CanBeMarkedForEncryption && needsEncryptionGroup;
                EncryptedType = CanBeMarkedForEncryption ? encryptedType : null;
            }
        }

        /// <summary>
        /// Null for entries that stand for no single item (a group).
        /// </summary>
        public IProjectItem Program { get; private set; }

        public bool CanBeModified { get; private set; }

        public bool CanBeMarkedForEncryption { get; private set; }

        /// <summary>
        /// True when the protected item must be placed in an encryption group.
        /// </summary>
        public bool NeedsEncryptionGroup { get; private set; }

        /// <summary>
        /// The descriptor the item takes when protected; null when it cannot be protected.
        /// </summary>
        public IProjectItemDescriptor EncryptedType { get; private set; }

        public virtual bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        public virtual bool MarkForEncryption
        {
            get { return _markForEncryption; }
            set
            {
                if (_markForEncryption != value)
                {
                    _markForEncryption = value;
                    NotifyPropertyChanged("MarkForEncryption");
                }
            }
        }

        public override string ToString()
        {
            return Program != null ? Program.ToString() : base.ToString();
        }
    }
}
