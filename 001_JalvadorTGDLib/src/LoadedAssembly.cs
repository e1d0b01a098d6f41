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

        /// <summary>
        /// Whether the designer exports its designs as TGD for this (the client's) assembly.
        /// </summary>
        public bool ExportTGD { get; private set; }

        /// <summary>
        /// The assemblies whose types the client's controls use (a generated client assembly names
        /// "System.Windows.Forms", "HMIComponents"); ResolveControlType looks in them too.
        /// </summary>
        public string[] ReferencedAssemblyNames { get; private set; }

        private LoadedAssembly(Assembly assembly)
        {
            Assembly = assembly;
            ReferencedAssemblyNames = new string[0];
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
        /// Registers the HMI client's assembly with the names of the assemblies its controls use;
        /// like the one-argument version it becomes HMIClientAssembly.
        /// </summary>
        public static LoadedAssembly RegisterLoadedAssembly(Assembly assembly, bool exportTGD, params string[] referencedAssemblyNames)
        {
            lock (s_assemblies)
            {
                LoadedAssembly result = RegisterLoadedAssembly(assembly);
                result.ExportTGD = exportTGD;
                result.ReferencedAssemblyNames = referencedAssemblyNames ?? new string[0];
                return result;
            }
        }

        /// <summary>
        /// Finds the type of a control or of a control's property: in the HMI client's assembly and
        /// the assemblies it names first, then as ResolveType does. Returns null when none has it.
        /// </summary>
        public static Type ResolveControlType(string assemblyName, string typeName)
        {
            if (String.IsNullOrEmpty(typeName))
                return null;

            LoadedAssembly client = HMIClientAssembly;
            if (client != null)
            {
                if (IsNamed(client.Assembly, assemblyName))
                {
                    Type type = client.Assembly.GetType(typeName, false);
                    if (type != null)
                        return type;
                }
                foreach (string name in client.ReferencedAssemblyNames)
                {
                    if (!String.IsNullOrEmpty(assemblyName) && String.Compare(name, assemblyName, StringComparison.OrdinalIgnoreCase) != 0)
                        continue;
                    Type type = ResolveType(name, typeName);
                    if (type != null)
                        return type;
                }
            }
            return ResolveType(assemblyName, typeName);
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
