namespace Jalvador.SharedLibrary.Functionalities
{
    /// <summary>
    /// Where a functionality shows in the functionality configuration tree: a node name with its
    /// icon and, optionally, the path below it. The static paths are the standard top-level
    /// nodes; Clone puts a path below one of them without changing the shared instance.
    /// </summary>
    public class FunctionalityPath
    {
        public static readonly FunctionalityPath Build = new FunctionalityPath(Properties.Localizable.FunctionalityPathBuild, null);
        public static readonly FunctionalityPath Controller = new FunctionalityPath(Properties.Localizable.FunctionalityPathController, null);
        public static readonly FunctionalityPath EtherCATDevices = new FunctionalityPath(Properties.Localizable.FunctionalityPathEtherCATDevices, null);
        public static readonly FunctionalityPath Help = new FunctionalityPath(Properties.Localizable.FunctionalityPathHelp, null);
        public static readonly FunctionalityPath IntelligentDrives = new FunctionalityPath(Properties.Localizable.FunctionalityPathIntelligentDrives, null);
        public static readonly FunctionalityPath Search = new FunctionalityPath(Properties.Localizable.FunctionalityPathSearch, null);
        public static readonly FunctionalityPath Tools = new FunctionalityPath(Properties.Localizable.FunctionalityPathTools, null);
        public static readonly FunctionalityPath Window = new FunctionalityPath(Properties.Localizable.FunctionalityPathWindow, null);

        public FunctionalityPath(string path, object icon = null, FunctionalityPath subPath = null)
        {
            Path = path;
            Icon = icon;
            SubPath = subPath;
        }

        public string Path { get; private set; }
        public object Icon { get; private set; }
        public FunctionalityPath SubPath { get; private set; }

        /// <summary>
        /// A copy of this path with the given path appended at its deepest node.
        /// </summary>
        public FunctionalityPath Clone(FunctionalityPath subPath)
        {
            return new FunctionalityPath(Path, Icon, SubPath == null ? subPath : SubPath.Clone(subPath));
        }
    }
}
