using System.Runtime.CompilerServices;

// the robot data service and its proxy (internal) are made by the tests as the plug-in makes them
[assembly: InternalsVisibleTo("RoboTool.MPPlugIn.Tests")]
