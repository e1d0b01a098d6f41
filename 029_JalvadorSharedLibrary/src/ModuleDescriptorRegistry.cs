using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The module descriptors that plug-ins add: they say which controller module IDs they handle
    /// and create the module controls. The "Safe" calls log a failing descriptor and give null.
    /// </summary>
    public static class ModuleDescriptorRegistry
    {
        private static readonly List<IModuleDescriptor> s_descriptors = new List<IModuleDescriptor>();

        public static void Add(IModuleDescriptor descriptor)
        {
            if (descriptor == null)
                throw new ArgumentNullException(nameof(descriptor));
            lock (s_descriptors)
            {
                if (!s_descriptors.Contains(descriptor))
                    s_descriptors.Add(descriptor);
            }
        }

        public static void Remove(IModuleDescriptor descriptor)
        {
            lock (s_descriptors)
                s_descriptors.Remove(descriptor);
        }

        /// <summary>
        /// The first descriptor added that handles the module ID, or null.
        /// </summary>
        public static IModuleDescriptor SafeGetDescriptor(int moduleId)
        {
            IModuleDescriptor[] descriptors;
            lock (s_descriptors)
                descriptors = s_descriptors.ToArray();
            foreach (var descriptor in descriptors)
            {
                try
                {
                    if (descriptor.IsDescriptorOf(moduleId))
                        return descriptor;
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
            }
            return null;
        }

        /// <summary>
        /// The control of the module from its descriptor; null when no descriptor handles the
        /// module or creating it fails.
        /// </summary>
        public static IControllerModuleControl SafeCreateModuleControl(ControllerModule module)
        {
            var descriptor = SafeGetDescriptor(module.Id);
            if (descriptor == null)
                return null;
            try
            {
                return descriptor.CreateModule(module);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                return null;
            }
        }
    }
}
