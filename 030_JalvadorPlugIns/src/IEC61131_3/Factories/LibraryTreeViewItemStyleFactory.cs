/*
 * Gives the base style factory two deferred lookups from the IEC resource dictionary: the library
 * item style and its in-package variant.
 */
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.UI;

namespace Jalvador.PlugIns.IEC61131_3.Factories
{
    internal class LibraryTreeViewItemStyleFactory : TreeViewItemStyleFactory
    {
        public LibraryTreeViewItemStyleFactory(IProjectItemDescriptor descriptor)
            : base(descriptor, () => IECResourceDictionary.LibraryTreeViewItemStyle,
                   () => IECResourceDictionary.LibraryTreeViewItemStyleInPackage)
        {
        }
    }
}
