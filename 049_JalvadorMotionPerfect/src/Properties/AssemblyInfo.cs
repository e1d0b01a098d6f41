using System.Reflection;

// The version the program reports (AppSolution's splash configuration names 5.6.1.32404; the
// single-instance mutex is that of 5.6).
[assembly: AssemblyVersion("5.6.1.32404")]
[assembly: AssemblyFileVersion("5.6.1.32404")]
