using System.Runtime.CompilerServices;

// the plug-in's internal services and models are tested directly
[assembly: InternalsVisibleTo("ModuleEtherCAT.MPPlugIn.Tests")]
