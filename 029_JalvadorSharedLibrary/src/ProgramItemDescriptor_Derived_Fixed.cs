namespace Jalvador.SharedLibrary
{
    using System.Collections.Generic;
    using System.Windows;
    using Jalvador.CommunicationsLibrary;

    /// <summary>
    /// Describes items which may only have a fixed name.
    /// </summary>
    public abstract class FixedNameItemDescriptor : FixedSuffixItemDescriptor
    {
        #region Constructors
        
        /// <summary>
        /// Constructs a new descriptor for a project item which has a fixed (and usually unique) name.
        /// </summary>
        /// <param name="fixedName">The item's name.</param>
        public FixedNameItemDescriptor(string fixedName, string fixedSuffix, ResourceKey iconKey, string friendlyName, bool itemNameIsFileName,
                                      string itemType, ProgramType_t remoteType, ProgramStorage_t remoteStorage, ProjectItemTypeCapabilities capabilities,
                                      IEnumerable<string> fileExtensions, string uiGroup)
           : base(fixedSuffix, iconKey, friendlyName, itemNameIsFileName, itemType, remoteType, remoteStorage, capabilities, uint.MaxValue, fileExtensions, uiGroup, default(double?))
        {
            // These call the base suffix logic directly. The overrides below return the stored
            // fixed values, and they would be read before being set if called here.
            FixedDisplayName = base.GetDisplayName(fixedName);
            FixedFileName = base.GetFileName(fixedName);
            FixedItemName = base.GetItemName(fixedName);
        }

        public string FixedDisplayName { get; protected set; }
        public string FixedItemName { get; protected set; }
        public string FixedFileName { get; protected set; }
        
        #endregion

        #region Implementation of IProjectItem

        /// <summary>
        /// Check if a project item could be of the type, storage and name described by this descriptor object.
        /// </summary>
        /// <param name="name">The item's Display Name or its File Name, as this is the previously only distinguishing attributes of project items.</param>
        /// <param name="type">The item's ProgramType_t if it is known</param>
        /// <param name="storage">The item's storage type if it is known</param>
        /// <returns>True if the tree element could be of this type, false if it can't</returns>
        public override bool IsDescriptorOfItem(string name, ProgramType_t? type, ProgramStorage_t? storage)
        {
            // The name must equal the fixed item name, ignoring case. A matching suffix alone is
            // not enough.
            return CheckTypeStorageAndNameNonEmpty(name, type, storage) && FixedItemName.Equals(name, System.StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Returns the fixed item name, whatever name is passed in.
        /// </summary>
        public override string GetItemName(string name)
        {
            // The name argument is ignored; every item of this descriptor shares the one fixed
            // name.
            return FixedItemName;
        }

        public override string GetDisplayName(string name)
        {
            return FixedDisplayName;
        }

        public override string GetFileName(string name)
        {
            return FixedFileName;
        }
        #endregion
    }

    /// <summary>
    /// Describes items which may only have names with a fixed suffix
    /// </summary>    
    public abstract class FixedSuffixItemDescriptor : ItemDescriptor
    {

        #region Constructors and Destructors
        /// <summary>
        /// Constructs a new descriptor for a project item.
        /// </summary>
        /// <param name="fixedSuffix">The suffix sequence that all item names must end with. If it doesn't begin with a dot, a dot is prepended.</param>
        /// <param name="capabilities">Capabilities of the project item</param>
        /// <param name="fileExtensions">The file extensions of files which belong to this type.</param>
        protected FixedSuffixItemDescriptor(string fixedSuffix,
                                         ResourceKey iconKey,
                                         string friendlyName,
                                         bool itemNameIsFileName,
                                         string itemType,
                                         ProgramType_t remoteType,
                                         ProgramStorage_t remoteStorage,
                                         ProjectItemTypeCapabilities capabilities,
                                         IEnumerable<string> fileExtensions,
                                         string uiGroup,
                                         double? minimumFwVersionSupported = default(double?))
           : this(fixedSuffix, iconKey, friendlyName, itemNameIsFileName, itemType, remoteType, remoteStorage, capabilities, int.MaxValue, fileExtensions, uiGroup, minimumFwVersionSupported)
        {
        }

        /// <summary>
        /// The other constructor passes int.MaxValue as createOrder, while FixedNameItemDescriptor
        /// passes uint.MaxValue.
        /// </summary>
        protected FixedSuffixItemDescriptor(string fixedSuffix,
                                         ResourceKey iconKey,
                                         string friendlyName,
                                         bool itemNameIsFileName,
                                         string itemType,
                                         ProgramType_t remoteType,
                                         ProgramStorage_t remoteStorage,
                                         ProjectItemTypeCapabilities capabilities,
                                         uint createOrder,
                                         IEnumerable<string> fileExtensions,
                                         string uiGroup,
                                         double? minimumFwVersionSupported = default(double?))
           : base(iconKey, friendlyName, itemNameIsFileName, itemType, remoteType, remoteStorage, capabilities, createOrder, fileExtensions, uiGroup, minimumFwVersionSupported)
        {
            // The suffix is trimmed, upper-cased and given a leading dot, so "bas" becomes ".BAS".
            // A null suffix throws here. Comparisons against it ignore case.
            fixedSuffix = fixedSuffix.Trim().ToUpper();
            this.FixedSuffix = fixedSuffix.StartsWith(".") ? fixedSuffix : "." + fixedSuffix;
        }

        public string FixedSuffix { get; private set; }

        /// <summary>
        /// Check if a project item could be of the type, storage and name described by this descriptor object.
        /// </summary>
        /// <param name="name">The item's Display Name or its File Name, as this is the previously only distinguishing attributes of project items.</param>
        /// <param name="type">The item's ProgramType_t if it is known</param>
        /// <param name="storage">The item's storage type if it is known</param>
        /// <returns>True if the tree element could be of this type, false if it can't</returns>
        public override bool IsDescriptorOfItem(string name, ProgramType_t? type, ProgramStorage_t? storage)
        {
            // The suffix is only checked when item names are file names. Otherwise any name
            // accepted by the base check passes.
            return base.IsDescriptorOfItem(name, type, storage) && (!ItemNameIsFileName || name.EndsWith(FixedSuffix, System.StringComparison.InvariantCultureIgnoreCase));
        }

        public override string GetFileName(string name)
        {
            return GetNameWithSuffix(name);
        }

        public override string GetDisplayName(string name)
        {
            return GetNameNoSuffix(name);
        }

        /// <summary>
        /// Returns the name for an item or file with the suffix that belongs to this descriptor
        /// </summary>
        public string GetNameWithSuffix(string name)
        {
            return GetNameWithSuffix(name, FixedSuffix);
        }

        /// <summary>
        /// Returns the name without the suffix that belongs to this descriptor
        /// </summary>
        public string GetNameNoSuffix(string name)
        {
            return GetNameNoSuffix(name, FixedSuffix);
        }

        /// <summary>
        /// Deliberately empty: fixed-suffix items need no work after project synchronisation.
        /// </summary>
        public override void OnProjectSynchronized(IProject p)
        {
        }
        #endregion
    }
}
