#region Using Directives

using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Jalvador.EtherCATLib.ESI;
using Jalvador.SharedLibrary;

#endregion Using Directives

namespace Jalvador.EtherCATLib
{
    /// <summary>
    /// Provides support for reading ESI files.
    /// </summary>
    public static class EsiFileLoader
    {
        /// <summary>
        /// Held so that all ESI loads refer to this library's assembly.
        /// </summary>
        private static Assembly s_ThisAssembly = typeof(EsiFileLoader).Assembly;

        /// <summary>
        /// Loads the specified infox from a file.
        /// </summary>
        /// <param name="path">The file location.</param>
        /// <returns></returns>
        public static EtherCATInfo Load(string path)
        {
            EtherCATInfo retVal = null;
            // The result stays null if the repository call does not set it.
            ParameterRepository.DeserializeFromXMLFile(path, (System.IO.Stream)null, out retVal);

            return retVal;
        }

        /// <summary>
        /// Loads the dictionary.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public static DictionaryType LoadDictionary(string path)
        {
            EtherCATDict retVal = null;
            ParameterRepository.DeserializeFromXMLFile(path, (System.IO.Stream)null, out retVal);

            // Throws NullReferenceException if deserialization leaves the root null; only the
            // inner dictionary is returned.
            return retVal.Dictionary;
        }

        /// <summary>
        /// Loads the external modules.
        /// </summary>
        /// <param name="path">The path.</param>
        public static ModuleType[] LoadExternalModules(string path)
        {
            EtherCATModule retVal = null;
            ParameterRepository.DeserializeFromXMLFile(path, (System.IO.Stream)null, out retVal);

            // A module file whose root has no Modules element gives null here; callers check for
            // null before iterating.
            ModuleType[] returnValues = retVal.Modules;
            return returnValues;
        }
    }
}
