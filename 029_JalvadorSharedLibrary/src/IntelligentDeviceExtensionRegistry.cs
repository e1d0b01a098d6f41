/*
 * Keeps a process-wide list of intelligent-device extension descriptors and resolves them by
 * communications type, vendor ID and product ID. Registration adds descriptors to a shared static
 * list. Lookups scan that list in registration order and take the first descriptor matching all
 * three keys. CreateDeviceExtension uses the matched descriptor as a factory and returns null when
 * no descriptor matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    public static class IntelligentDeviceExtensionRegistry
    {
        /// <summary>
        /// Registers an intelligent device extension.
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        /// <exception cref="System.ArgumentNullException">descriptor</exception>
        /// <exception cref="System.ApplicationException"></exception>
        public static void Register(IIntelligentDeviceExtensionDescriptor descriptor)
        {
            if ( descriptor == null)
            {
                throw new ArgumentNullException(nameof(descriptor));
            }
            // The duplicate check uses the descriptor's equality, not its keys. Two distinct
            // descriptors with the same comms type, vendor and product can both be registered, and
            // lookups then return only the one registered first.
            if ( _registry.Contains(descriptor))
            {
                throw new ApplicationException(string.Format(Localizable.StrDescriptor_0_AlreadyRegistered, descriptor.DisplayName));
            }
            _registry.Add(descriptor);
        }

        public static void Unregister(IIntelligentDeviceExtensionDescriptor descriptor)
        {
            // Removing a descriptor that was never registered does nothing, because List.Remove
            // simply returns false.
            _registry.Remove(descriptor);
        }

        public static IIntelligentDeviceExtensionDescriptor GetDescriptor(KnownModuleIDs commsType, uint vendorID, uint productID)
        {
            // Returns null when nothing matches. When several descriptors match, the earliest one
            // registered wins.
            return _registry.FirstOrDefault(d => d.CommsType == commsType && d.VendorID == vendorID && d.ProductID == productID);
        }

        public static IIntelligentDeviceExtension CreateDeviceExtension(KnownModuleIDs commsType, uint vendorID, uint productID, IIntelligentDevice device, IControllerModuleControl module, IController controller, IIntelligentDeviceExtension parent)
        {
            // Uses the same match rule as GetDescriptor, so both methods always resolve to the
            // same descriptor.
            var descriptor = _registry.FirstOrDefault(d => d.CommsType == commsType && d.VendorID == vendorID && d.ProductID == productID);
            if ( descriptor == null)
            {
                return null;
            }
            return descriptor.CreateDeviceExtension(device, module, controller, parent);
        }


        /// <summary>
        /// Shared by every caller; the order of registration decides which descriptor wins among
        /// duplicates.
        /// </summary>
        private static List<IIntelligentDeviceExtensionDescriptor> _registry = new List<IIntelligentDeviceExtensionDescriptor>();
    }
}
