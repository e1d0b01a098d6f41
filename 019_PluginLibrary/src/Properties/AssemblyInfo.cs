using System.Runtime.CompilerServices;

// the options form (internal) is tested directly
[assembly: InternalsVisibleTo("PluginLibrary.Tests")]
