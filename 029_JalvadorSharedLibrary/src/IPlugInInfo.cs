/*
 * Metadata and factory for a plugin. It holds the name, description, settings defaults and
 * settings page types, acknowledgement text blocks, diagnostics categories and dependent
 * assemblies. InstanceCreator builds the IPlugIn, and WriteInfo writes entries through the given
 * writer.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Windows.Documents;

namespace Jalvador.SharedLibrary
{
    public interface IPlugInInfo
    {
        string FriendlyName { get; }
        string Description { get; }
        IEnumerable<ApplicationSettingsBase> SettingsDefaults { get; }
        IEnumerable<Type> SettingsPageTypes { get; }
        Func<IPlugIn> InstanceCreator { get; }
        IEnumerable<Block> Acknowledgements { get; }
        IEnumerable<DiagnosticEvent> DiagnosticsCategories { get; }
        IEnumerable<AssemblyInfo> DependantAssemblies { get; }
        void WriteInfo(WritePair entryWriter);
    }
}
