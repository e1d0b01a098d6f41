using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A plug-in made of resource dictionaries that the application merges and factories that are
    /// registered on Initialize and unregistered on Dispose. Subclasses add their own work in
    /// OnInitialize and OnDispose and call the base.
    /// </summary>
    public class PlugInBase : IPlugIn
    {
        private readonly ResourceDictionary[] _resourceDictionaries;
        private readonly IFactoryBase[] _factories;
        private bool _isDisposed;

        public PlugInBase(ResourceDictionary[] resourceDictionaries, params IFactoryBase[] factories)
        {
            _resourceDictionaries = resourceDictionaries ?? new ResourceDictionary[0];
            _factories = factories ?? new IFactoryBase[0];
        }

        public IEnumerable<ResourceDictionary> AppMergedDictionaries
        {
            get { return _resourceDictionaries.Where(rd => rd != null); }
        }

        public void Initialize()
        {
            OnInitialize();
        }

        /// <summary>
        /// Registers every factory; a factory that is already registered is registered again.
        /// </summary>
        protected virtual void OnInitialize()
        {
            foreach (var factory in _factories)
            {
                if (factory != null)
                    factory.Register();
            }
        }

        /// <summary>
        /// Unregisters the factories in reverse order of registration.
        /// </summary>
        protected virtual void OnDispose()
        {
            foreach (var factory in Enumerable.Reverse(_factories))
            {
                if (factory != null)
                    factory.Unregister();
            }
        }

        public virtual void WriteLogInfo(WritePair entryWriter)
        {
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;
            _isDisposed = true;
            OnDispose();
            GC.SuppressFinalize(this);
        }
    }
}
