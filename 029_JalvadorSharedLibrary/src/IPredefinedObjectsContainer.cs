/*
 * A versioned set of predefined objects of type T, with release notes.
 */
using System;
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    public interface IPredefinedObjectsContainer<T> where T : IPredefinedObject
    {
        Version Version { get; }
        string ReleaseNotes { get; }
        IEnumerable<T> Objects { get; }
    }
}
