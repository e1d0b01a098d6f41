/*
 * A loadable plugin: it is initialized and disposed, writes its log info, and contributes resource
 * dictionaries for merging into the application.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    public interface IPlugIn : IDisposable
    {
        void Initialize();
        void WriteLogInfo(WritePair entryWriter);
        IEnumerable<ResourceDictionary> AppMergedDictionaries { get; }
    }
}
