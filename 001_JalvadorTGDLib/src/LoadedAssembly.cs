using System;
using System.Collections.Generic;
using System.Reflection;

namespace Jalvador.TGDLib
{
    /// <summary>
    /// An assembly whose types the designs name (controls, property types). Type names in a
    /// design are resolved against the registered assemblies first, then against every assembly
    /// loaded in the application domain.
    /// </summary>
    public class LoadedAssembly
    {
        private static readonly List<LoadedAssembly> s_assemblies = new List<LoadedAssembly>();

        public Assembly Assembly { get; private set; }

        /// <summary>
        /// The HMI client's own assembly (its controls): the one registered last, since the
        /// designer registers the client after the assemblies it depends on. Null before any
        /// registration.
        /// </summary>
        public static LoadedAssembly HMIClientAssembly { get; private set; }

        private LoadedAssembly(Assembly assembly)
        {
            Assembly = assembly;
        }

        /// <summary>
        /// Registering an assembly twice keeps the first entry.
        /// </summary>
        public static LoadedAssembly RegisterLoadedAssembly(Assembly assembly)
        {
            lock (s_assemblies)
            {
                foreach (LoadedAssembly la in s_assemblies)
                {
                    if (la.Assembly == assembly)
                        return HMIClientAssembly = la;
                }
                LoadedAssembly result = new LoadedAssembly(assembly);
                s_assemblies.Add(result);
                return HMIClientAssembly = result;
            }
        }

        /// <summary>
        /// The name a design stores for the assembly of type, the one ResolveType matches.
        /// </summary>
        public static string GetAssemblyName(Type type)
        {
            return type.Assembly.GetName().Name;
        }

        private static bool IsNamed(Assembly assembly, string assemblyName)
        {
            return String.IsNullOrEmpty(assemblyName)
                || String.Compare(assembly.GetName().Name, assemblyName, StringComparison.OrdinalIgnoreCase) == 0
                || String.Compare(assembly.FullName, assemblyName, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Finds typeName (nested types with '+', arrays with "[]") in the assembly named
        /// assemblyName, or in any assembly when assemblyName is null. Returns null when no
        /// assembly has it.
        /// </summary>
        public static Type ResolveType(string assemblyName, string typeName)
        {
            if (String.IsNullOrEmpty(typeName))
                return null;

            List<Assembly> candidates = new List<Assembly>();
            lock (s_assemblies)
            {
                foreach (LoadedAssembly la in s_assemblies)
                    candidates.Add(la.Assembly);
            }
            candidates.AddRange(AppDomain.CurrentDomain.GetAssemblies());

            foreach (Assembly assembly in candidates)
            {
                if (!IsNamed(assembly, assemblyName))
                    continue;
                Type type = assembly.GetType(typeName, false);
                if (type != null)
                    return type;
            }
            return null;
        }
    }
}
