using System.Runtime.CompilerServices;

// the device address (internal) is tested directly
[assembly: InternalsVisibleTo("MSBus.MPPlugIn.Tests")]
