/*
 * Gives subclasses one string lookup over several resource managers, so a localizer can find a key
 * in whichever manager holds it.
 */
using System.Resources;

namespace Jalvador.SharedLibrary.UIBuilder.Configuration
{
    public abstract class ConfigurationLocalizer<T> : IConfigurationLocalizer<T>
    {
        private ResourceManager[] _resourceManagers;

        public abstract void Localize(T configuration);
        protected ConfigurationLocalizer(ResourceManager[] resourceManagers)
        {
            _resourceManagers = resourceManagers;
        }

        /// <summary>
        /// Asks the managers in array order and stops at the first non-null string, so earlier
        /// managers win; with no match or an empty array the result is null.
        /// </summary>
        protected string GetString(string key)
        {
            string str = null;
            foreach (ResourceManager resourceManager in _resourceManagers)
            {
                if ((str = resourceManager.GetString(key)) != null)
                    break;
            }

            return str;
        }

        public virtual void Dispose()
        {
            _resourceManagers = null;
        }
    }
}
