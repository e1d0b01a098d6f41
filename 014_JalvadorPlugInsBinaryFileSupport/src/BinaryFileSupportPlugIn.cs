using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using Jalvador.PlugIns.BinaryFileSupport.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.BinaryFileSupport
{
    /// <summary>
    /// The plug-in: it registers the binary item factory (the binary file items and their editor).
    /// </summary>
    internal static class BinaryFileSupport
    {
        private static PlugInBase _instance = new PlugInBase(new ResourceDictionary[0], new BinaryItemFactory());

        public static PlugInBase Instance => _instance;
    }

    internal class BinaryFileSupportPlugInInfo : PlugInInfoBase
    {
        public BinaryFileSupportPlugInInfo()
            : base(Localizable.ResourceManager, nameof(Localizable.PlugInFriendlyName), nameof(Localizable.PlugInDescription), () => BinaryFileSupport.Instance)
        {
        }

        /// <summary>
        /// This plug-in supplies no acknowledgements.
        /// </summary>
        public override IEnumerable<Block> Acknowledgements => null;
    }
}
