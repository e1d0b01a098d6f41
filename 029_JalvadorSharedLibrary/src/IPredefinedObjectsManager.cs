/*
 * Manages installed predefined objects. BeginUse returns a disposable scope. Update files and
 * object files are read into file containers. Updates are generated from objects, a version and
 * notes into a target file, and installed from a file.
 */
using System;
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    public interface IPredefinedObjectsManager<T> : IPredefinedObjectsContainer<T> where T : IPredefinedObject
    {
        IDisposable BeginUse();
        IPredefinedObjectFile<T> ReadUpdateFile(string fileName);
        IPredefinedObjectFile<T> ReadObjectFile(string fileName);
        void GenerateUpdate(IEnumerable<T> objects, Version version, string releaseNotes, string targetFile);
        void InstallUpdate(string fileName);
    }
}
