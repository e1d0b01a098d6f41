using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Gives the property descriptors a type cache holds.
    /// </summary>
    public interface ITypeCacheProvider
    {
        IEnumerable<IPropertyItemDescriptor> ItemDescriptors { get; }
    }
}
