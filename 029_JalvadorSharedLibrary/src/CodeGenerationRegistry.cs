using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Process-wide list of the program generator factories, one per programming language
    /// ("MinoLin", the IEC languages ...); the application fills it with the components installed
    /// under AppTarget.CodeGeneration.
    /// </summary>
    public static class CodeGenerationRegistry
    {
        private static readonly List<KeyValuePair<string, IProgramGeneratorFactory>> _registry = new List<KeyValuePair<string, IProgramGeneratorFactory>>();

        /// <summary>
        /// Registers the factory of a language; a second registration of the language replaces the
        /// first.
        /// </summary>
        public static void Register(string language, IProgramGeneratorFactory factory)
        {
            if (language == null)
            {
                throw new ArgumentNullException(nameof(language));
            }
            if (factory == null)
            {
                throw new ArgumentNullException(nameof(factory));
            }
            lock (_registry)
            {
                Unregister(language);
                _registry.Add(new KeyValuePair<string, IProgramGeneratorFactory>(language, factory));
            }
        }

        public static void Unregister(string language)
        {
            lock (_registry)
            {
                _registry.RemoveAll(e => string.Equals(e.Key, language, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// The factory of a language (the name's case does not matter), or null when none is
        /// registered.
        /// </summary>
        public static IProgramGeneratorFactory GetFactory(string language)
        {
            lock (_registry)
            {
                return _registry.FirstOrDefault(e => string.Equals(e.Key, language, StringComparison.OrdinalIgnoreCase)).Value;
            }
        }

        /// <summary>
        /// Calls the callback with each language and its factory, in registration order, until it
        /// returns false.
        /// </summary>
        public static void EnumFactories(Func<string, IProgramGeneratorFactory, bool> callback)
        {
            KeyValuePair<string, IProgramGeneratorFactory>[] entries;
            lock (_registry)
            {
                entries = _registry.ToArray();
            }
            foreach (var entry in entries)
            {
                if (!callback(entry.Key, entry.Value))
                {
                    break;
                }
            }
        }
    }
}
