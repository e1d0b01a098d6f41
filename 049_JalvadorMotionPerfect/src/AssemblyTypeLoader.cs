/*
 * Loads the assembly at a path, instantiates the first non-abstract type implementing IPlugInInfo,
 * and returns its full type name, friendly name and description through out parameters. Deriving
 * from MarshalByRefObject lets an instance living in another application domain be called through
 * a proxy.
 */
using System;
using System.Linq;
using System.Reflection;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    public class AssemblyTypeLoader : MarshalByRefObject
    {
        public AssemblyTypeLoader()
        {
            
        }

        public bool LoadAssembly(string path, out string pluginTypeName, out string friendlyName, out string description)
        {
            // Outputs start empty so they are defined whenever false is returned.
            pluginTypeName = friendlyName = description = string.Empty;

            var validTypes =
                from type in Assembly.LoadFrom(path).GetTypes()
                where !type.IsAbstract
                      && type.GetInterfaces().Contains(typeof(IPlugInInfo))
                select type;

            // When several types qualify, only the first in GetTypes order is used.
            Type puginType = validTypes.FirstOrDefault();
            if (puginType != null)
            {
                // CreateInstance needs a parameterless constructor.
                IPlugInInfo plugin = Activator.CreateInstance(puginType) as IPlugInInfo;
                if (plugin != null)
                {
                    pluginTypeName = puginType.FullName;
                    friendlyName = plugin.FriendlyName;
                    description = plugin.Description;
                    return true;
                }
            }
            return false;
        }



    }
}
