namespace Jalvador.SharedLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Jalvador.CommunicationsLibrary;
    using Jalvador.SharedLibrary.Properties;


    public static class RegistryProjectItemDescriptors
    {
        /// <summary>
        /// Registered descriptors are compared by reference unless a descriptor overrides equality.
        /// </summary>
        private static HashSet<IProjectItemDescriptor> _dictDescriptors = new HashSet<IProjectItemDescriptor>();
        /// <summary>
        /// The sets here are created on first lookup and always hold the source descriptor itself.
        /// </summary>
        private static Dictionary<IProjectItemDescriptor, HashSet<IProjectItemDescriptor>> _dictCopyToDescriptors = new Dictionary<IProjectItemDescriptor, HashSet<IProjectItemDescriptor>>();




        /// <summary>
        /// Gets the entire list of registered item descriptors.
        /// </summary>
        public static IEnumerable<IProjectItemDescriptor> Descriptors => _dictDescriptors;

        /// <summary>
        /// Gets the entire list of registered item descriptors supported by a controller.
        /// </summary>
        /// <remarks>Since not all types of items are actually supported by a controller,
        /// and also not all clients always deal with controllers, then this method is a extra layer of filtering.</remarks> 
        /// <param name="controller"></param>
        /// <returns></returns>
        public static IEnumerable<IProjectItemDescriptor> DescriptorsOfSupportedTypes(IController controller)
        {
            // Evaluated lazily, so registrations made after the call are still seen when
            // enumerated.
            return Descriptors.Where(d => IsSupportedType(d.Type, controller));
        }

        /// <summary>
        /// Gets the entire list of registered item descriptors of project item types supported by a controller.
        /// </summary>
        /// <remarks>Since not all types of items are actually supported by a controller,
        /// and also not all clients always deal with controllers, then this method is a extra layer of filtering.</remarks> 
        /// <param name="controller"></param>
        /// <returns></returns>
        public static System.Collections.Generic.IEnumerable<IProjectItemDescriptor> DescriptorsOfProjectItemTypes(IController controller)
        {
            return Descriptors.Where(d => IsSupportedType(d.Type, controller) && d.IsProjectItemType());
        }

        /// <summary>
        /// Registers a copy to feature between 2 item types types.
        /// </summary>
        /// <param name="sourceDescriptor"></param>
        /// <param name="targetDescriptor"></param>
        public static void AddCopyToDescriptor(IProjectItemDescriptor sourceDescriptor, IProjectItemDescriptor targetDescriptor)
        {
            GetCopyToDescriptorsInternal(sourceDescriptor).Add(targetDescriptor);
        }

        private static HashSet<IProjectItemDescriptor> GetCopyToDescriptorsInternal(IProjectItemDescriptor sourceDescriptor)
        {
            HashSet<IProjectItemDescriptor> ret;
            if (!_dictCopyToDescriptors.TryGetValue(sourceDescriptor, out ret))
            {
                // A descriptor can always be copied to its own type, so it is added on creation.
                _dictCopyToDescriptors[sourceDescriptor] = ret = new HashSet<IProjectItemDescriptor>();
                ret.Add(sourceDescriptor);
            }
            return ret;
        }

        /// <summary>
        /// Returns all project item types a program of given descriptor type can be copied to.
        /// </summary>
        /// <param name="sourceDescriptor"></param>
        /// <returns></returns>
        public static IEnumerable<IProjectItemDescriptor> GetCopyToDescriptors(IProjectItemDescriptor sourceDescriptor)
        {
            // Even a lookup creates and stores the entry for an unknown descriptor.
            return GetCopyToDescriptorsInternal(sourceDescriptor);
        }

        /// <summary>
        /// Registers a descriptor.
        /// </summary>
        /// <param name="descriptor"></param>
        public static void Add(IProjectItemDescriptor descriptor)
        {
            if (descriptor == null)
                throw new ArgumentNullException("descriptor");
            if (_dictDescriptors.Contains(descriptor))
                throw new ArgumentException(string.Format(Localizable.StrDescriptorFor_0_KeyAlreadyRegistered, descriptor.FriendlyName), "descriptor");
            FixedNameItemDescriptor fnd = descriptor as FixedNameItemDescriptor;
            // Two fixed name descriptors may not share an item name, compared here with case;
            // IsNameReserved compares without case.
            if (fnd != null && _dictDescriptors.OfType<FixedNameItemDescriptor>().Any(d => d.FixedItemName == fnd.FixedItemName))
                throw new ArgumentException(string.Format(Localizable.StrFixedNameDescriptorFor_0_ItemNameAlreadyRegistered, fnd.FixedItemName), "descriptor");
            _dictDescriptors.Add(descriptor);
        }

        /// <summary>
        /// Removes a descriptor.
        /// </summary>
        /// <param name="descriptor"></param>
        /// <returns></returns>
        public static bool Remove(IProjectItemDescriptor descriptor)
        {
            if (descriptor == null)
                throw new ArgumentNullException("descriptor");
            // Copy-to entries are not removed with the descriptor.
            return _dictDescriptors.Remove(descriptor);
        }

        public static bool IsNameReserved(string name, IProjectItemDescriptor pid)
        {
            string itemName = pid.GetItemName(name);
            string displayName = pid.GetDisplayName(name);
            // A name is reserved when its item name or display name matches any fixed name
            // descriptor.
            var foundDescriptor = _dictDescriptors.OfType<FixedNameItemDescriptor>().FirstOrDefault(d => string.Equals(d.FixedItemName, itemName, System.StringComparison.OrdinalIgnoreCase) ||
                                                                                           string.Equals(d.FixedDisplayName, displayName, System.StringComparison.OrdinalIgnoreCase));
            // A descriptor never reserves a name against itself.
            return foundDescriptor != null && foundDescriptor != pid;
            
        }



        /// <summary>
        /// Returns the fixed name descriptor that matches the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static FixedNameItemDescriptor GetFixedNameDescriptor(string name)
        {
            return _dictDescriptors.OfType<FixedNameItemDescriptor>().FirstOrDefault(d => string.Equals(d.FixedItemName, name, System.StringComparison.OrdinalIgnoreCase) ||
                                                                                         string.Equals(d.FixedFileName, name, System.StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns a project item descriptor by controller item type and item name (which may have suffixes as well).
        /// </summary>
        /// <param name="projectItemType">Item name as reported by a controller.</param>
        /// <param name="itemName">Item name, without prefix or suffix.</param>
        /// <param name="programType"></param>
        /// <param name="storage"></param>
        /// <returns></returns>
        public static IProjectItemDescriptor GetDescriptorByType(string projectItemType, string itemName, ProgramType_t? programType = null, ProgramStorage_t? storage = null)
        {
            // When several descriptors match, the highest SearchOrder wins.
            return _dictDescriptors.Where(d => d.ItemType == projectItemType && d.IsDescriptorOfItem(itemName, programType, storage)).OrderByDescending(d => d.SearchOrder).FirstOrDefault();
        }

        /// <summary>
        /// Returns a project item descriptor by program type.
        /// </summary>
        /// <param name="programType"></param>
        /// <param name="itemName">Item name, without prefix or suffix.</param>
        /// <param name="storage"></param>
        /// <returns></returns>
        public static IProjectItemDescriptor GetDescriptorByProgramType(ProgramType_t programType, string itemName = null, ProgramStorage_t? storage = null)
        {
            return _dictDescriptors.Where(d => d.Type == programType && d.IsDescriptorOfItem(itemName, programType, storage)).OrderByDescending(d => d.SearchOrder).FirstOrDefault();
        }

        /// <summary>
        /// Returns a project item descriptor by key.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static IProjectItemDescriptor GetDescriptorByKey(object key)
        {
            // Compares by reference only; a key of another type never matches.
            return _dictDescriptors.FirstOrDefault(d => d == key);
        }

        /// <summary>
        /// Returns a project item descriptor by item name (which may have suffixes as well).
        /// </summary>
        /// <param name="name">Item name, without prefix or suffix.</param>
        /// <param name="type"></param>
        /// <param name="storage"></param>
        /// <returns></returns>
        public static IProjectItemDescriptor FindDescriptor(string name, ProgramType_t? type, ProgramStorage_t? storage)
        {
            IProjectItemDescriptor foundDescriptor = _dictDescriptors.Where(d => d.IsDescriptorOfItem(name, type, storage)).OrderByDescending(d => d.SearchOrder).FirstOrDefault();
            if (foundDescriptor != null)
                return foundDescriptor;
            // Fallback by program type, then by the type's enum name as controller item type.
            if (type.HasValue)
                return GetDescriptorByProgramType(type.Value, name) ?? GetDescriptorByType(type.ToString(), name, type, storage);
            return null;
        }

        public static IItemDescriptorBase GetDescriptorByExtension(string extension)
        {
            foreach (var item in Descriptors)
            {
                if (item.FileExtensions != null)
                {
                    foreach (var ext in item.FileExtensions)
                    {
                        // Extensions match without case; the top level descriptor is tried before
                        // its sub item descriptors.
                        if (string.Compare(ext, extension, true) == 0)
                            return item;
                    }
                }
                if (item.SubItemDescriptors != null)
                {
                    foreach (var fnd in item.SubItemDescriptors)
                    {
                        if (fnd.FileExtensions != null)
                        {
                            foreach (var ext in fnd.FileExtensions)
                            {
                                if (string.Compare(ext, extension, true) == 0)
                                    return fnd;
                            }
                        }
                    }
                }
            }
            return null;
        }



        /// <summary>
        /// Checks if a project item descriptor is supported the type by the controller.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="controller"></param>
        /// <returns></returns>
        public static bool IsSupportedType(ProgramType_t type, IController controller)
        {
            if (!type.IsSupportedType())
                return false;

            // With no controller there is nothing to filter against, so every supported type
            // counts.
            if (controller == null)
                return true;

            switch (type)
            {
                case ProgramType_t.ProgramRecipeData: return controller.SupportsFeature("Recipe_Data");
                case ProgramType_t.ProgramRobotLibrartyEncrypted:
                case ProgramType_t.ProgramRobotLibrartyPlain:
                    return controller.SupportsFeature("Robot_Libraries");
                case ProgramType_t.ProgramRobotRobotProgramEncrypted:
                case ProgramType_t.ProgramRobotRobotProgramPlain:
                    return controller.SupportsFeature("Robot_Programs");
                case ProgramType_t.ProgramBasicLibrary: return controller.SupportsFeature("BASIC_Library");
                case ProgramType_t.ProgramHmiLibrary: return controller.SupportsFeature("HMI_Libraries");
                case ProgramType_t.ProgramLibIEC: return controller.SupportsFeature("IEC_Library");
                case ProgramType_t.ProgramBasicProtectedBasicLibrary: return controller.SupportsFeature("BASIC_Encrypted_Library");
                case ProgramType_t.ProgramLibRealTime:
                case ProgramType_t.ProgramRealTimeKernelLibrary:
                    return controller.SupportsFeature("Real_Time_Libraries");
                case ProgramType_t.ProgramIECApplicationProtectedTask:
                    return controller.SupportsFeature("IEC_Encrypted_Task");
                // Types not listed need no controller feature.
                default: return true;
            }
        }
    }
}
