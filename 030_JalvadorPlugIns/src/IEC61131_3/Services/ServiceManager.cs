/*
 * Keeps one instance per concrete runtime type in a static dictionary and hands them out by exact
 * type. InitializeDefaultServices must run before any GetService call. Its order matters because
 * some constructors and arguments resolve earlier services. DisposeServices disposes every
 * IDisposable service and then empties the registry.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Jalvador.PlugIns.IEC61131_3.Factories;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Views;

using Jalvador.PlugIns.IEC61131_3.Views.Panels.TasksBrowser;
namespace Jalvador.PlugIns.IEC61131_3.Services
{
    /// <summary>
    /// Provides a globally accessible shared instance of a service.
    /// </summary>
    public static class ServiceManager
    {
        /// <summary>
        /// Create instances of services used across the module.
        /// </summary>
        public static void InitializeDefaultServices()
        {
            RegisterService(new EncodingUTF8NoBom());
            RegisterService(new GroupFactoryService());
            RegisterService(new PluginFolderLocator());
            RegisterService(new ApplicationEventsSink());
            RegisterService(new LibraryDescriptor());
            RegisterService(new TaskDescriptor());
            RegisterService(new EncryptedTaskDescriptor());
            RegisterService(new IECObjectFactory());
            // Needs TaskDescriptor and EncryptedTaskDescriptor registered above; moving this line
            // earlier makes GetService throw.
            RegisterService(new IECProgramEncryptor(GetService<TaskDescriptor>(), GetService<EncryptedTaskDescriptor>()));
            RegisterService(new IECProgramEncryptorComponent());
            // Registers an existing static instance, keyed by that object's runtime type.
            RegisterService(global::Jalvador.PlugIns.IEC61131_3.Views.IECVariablesToolControl.Factory);
            RegisterService(new IECUIFactory());
            RegisterService(new BookmarkSerializer());
            RegisterService(new BreakpointSerializer());
            RegisterService(new IECNameGenerator());
            RegisterService(new IECNavigator());
            RegisterService(new HWDefUpdater());
            RegisterService(new IECHelp());
            RegisterService(new RuntimeContentsService());
            RegisterService(new SupportedFunctionBlocksFilter());
            RegisterService(new SystemFunctionBlocksCache());
            RegisterService(new ItemViewContentSerializer());
            RegisterService(new HibernationManager());
            RegisterService(new HibernationManagerTaskPOU());
            RegisterService(new HibernationManagerLibraryPOU());
            RegisterService(new IECWatchToolFactory());
            // Its constructor subscribes to ApplicationEventsSink, so that service must already be
            // registered.
            RegisterService(new SpyListToWatchService());
            RegisterService(new STCodeGeneratorFactory());
            RegisterService(new JalvadorIconsCache());
            // Both style factories take the descriptors registered earlier in this method.
            RegisterService(new LibraryTreeViewItemStyleFactory(GetService<LibraryDescriptor>()));
            RegisterService(new TaskTreeViewItemStyleFactory(GetService<TaskDescriptor>()));
            RegisterService(new IECDataFormatter());
            // Creating this service does not load types; the registry is read on the first access
            // to its Types property.
            RegisterService(new IECSystemTypesCache());
        }

        /// <summary>
        /// Store a new service instance.
        /// </summary>
        public static void RegisterService(object serviceInstance)
        {
            // Keyed by runtime type, so a second instance of the same class throws
            // ApplicationException, while different classes sharing an interface are both
            // accepted.
            if (_services.ContainsKey(serviceInstance.GetType()))
            {
                throw new ApplicationException(string.Format(Localizable.StrServiceManagerAlreadyContainsAServiceOfType_0_, serviceInstance.GetType()));
            }
            _services[serviceInstance.GetType()] = serviceInstance;
        }

        /// <summary>
        /// Retrieve a stored service instance.
        /// </summary>
        public static T GetService<T>() where T : class
        {
            // Lookup uses typeof(T) exactly, so asking for an interface or base class does not
            // find a service stored under its concrete class. The dictionary indexer throws
            // KeyNotFoundException for an unregistered type.
            return _services[typeof(T)] as T;
        }

        /// <summary>
        /// Returns whether a service representing a particular interface is still registered.
        /// </summary>
        public static bool IsServiceRegistered<T>() where T : class
        {
            // Same exact-type match as GetService; after DisposeServices this returns false for
            // every type.
            return _services.ContainsKey(typeof(T));
        }

        /// <summary>
        /// Call when shutting down to free any resources held by services.
        /// </summary>
        public static void DisposeServices()
        {
            // All services are disposed before the dictionary is cleared, so a Dispose method such
            // as SpyListToWatchService's can still resolve other services.
            foreach (var service in _services.Values)
            {
                if (service is IDisposable)
                {
                    (service as IDisposable).Dispose();
                }
            }
            _services.Clear();
        }

        public static System.Collections.IEnumerable GetServices()
        {
            // Returns the dictionary's live value collection, not a copy, so later registrations
            // or clearing show through it.
            return _services.Values;
        }

        private static Dictionary<Type, object> _services = new Dictionary<Type, object>();
    }
}
