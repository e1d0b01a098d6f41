using System.Runtime.CompilerServices;

// the compatibility issues (internal) are tested directly
[assembly: InternalsVisibleTo("CamGenTool.MPPlugIn.Tests")]
