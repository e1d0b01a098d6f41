using System.IO;
using System.Reflection;

namespace Jalvador.ProfilesLib.Logic
{
    /// <summary>
    /// Reads the XML code templates that are embedded in an assembly under their manifest resource
    /// names.
    /// </summary>
    public static class XmlResourceLoader
    {
        /// <summary>
        /// Returns the whole text of the named resource; a name that is not in the assembly throws.
        /// </summary>
        public static string LoadXmlResource(string resourceName, Assembly assembly)
        {
            var stream = assembly.GetManifestResourceStream(resourceName);
            if (stream == null)
                throw new FileNotFoundException(string.Format("Resource {0} not found in {1}.", resourceName, assembly.GetName().Name), resourceName);

            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }
    }
}
