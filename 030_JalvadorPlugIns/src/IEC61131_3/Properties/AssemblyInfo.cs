using System.Runtime.CompilerServices;

// the IEC data formatter (internal) is tested directly
[assembly: InternalsVisibleTo("IECProjectProvider.MPPlugIn.Tests")]
