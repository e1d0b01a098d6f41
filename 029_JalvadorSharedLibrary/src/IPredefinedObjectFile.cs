/*
 * A predefined object container backed by a named file, released through Dispose.
 */
using System;

namespace Jalvador.SharedLibrary
{
    public interface IPredefinedObjectFile<T> : IPredefinedObjectsContainer<T>, IDisposable where T : IPredefinedObject
    {
        string FileName { get; }
    }
}
