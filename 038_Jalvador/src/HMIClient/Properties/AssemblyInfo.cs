using System.Reflection;
using System.Runtime.CompilerServices;

using Jalvador.SharedCode;

[assembly: AssemblyTitle("HMIClient")]
[assembly: AssemblyVersion(VersionInfo.Version)]
[assembly: AssemblyFileVersion(VersionInfo.Version)]
[assembly: InternalsVisibleTo("HMIClient.Tests")]
[assembly: InternalsVisibleTo("JalvadorHMICasing.Tests")]
