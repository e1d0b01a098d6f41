/*
 * Finds three compiled help (.chm) files in the folder of the plug-in assembly and opens them
 * through DisplayHelp objects that the constructor creates once. LaunchGeneralHelpFile picks one
 * of the three files by its base name. LaunchProgrammingHelp looks a keyword up in the
 * function-block help first and falls back to the commands help.
 */
namespace Jalvador.PlugIns.IECProjectProvider
{
    using System.IO;
    using System.Reflection;

    using Jalvador.SharedLibrary.Help;

    public class IECHelp
    {
        public static string IECProgrammingHelp = "IECProgrammingHelp";
        public static string IECCommands = "IECCommands";
        public static string JalvadorIECFunctionBlocks = "JalvadorIECFunctionBlocks";

        private DisplayHelp IECGeneralHelp;
        private DisplayHelp IECCommandsHelp;
        private DisplayHelp JalvadorBlocksHelp;

        private static string GetIECHelpFilesFolder()
        {
            // The folder comes from the assembly that holds IECControllerItemPlugInInfo, so the
            // help files must be deployed beside that DLL.
            Assembly plugInAssembly = typeof(IECControllerItemPlugInInfo).Assembly;

            if (plugInAssembly == null)
            {
                return string.Empty;
            }

            string path = plugInAssembly.Location;
            string hfolder = Path.GetDirectoryName(path);
            return hfolder;
        }

        private static string GetHelpFilePath(string fileName)
        {
            string hfolder = GetIECHelpFilesFolder();
            string helpFilePath = string.Empty;

            if (hfolder != null && Directory.Exists(hfolder))
            {
                // For example, the name "IECCommands" becomes IECCommands.chm inside that folder.
                helpFilePath = Path.Combine(hfolder, string.Format("{0}.chm", fileName));
            }

            return Path.GetFullPath(helpFilePath);
        }

        private static string GetIECHelpFilePath()
        {
            return GetHelpFilePath(IECProgrammingHelp);
        }

        private static string GetIECCommandsHelpFilePath()
        {
            return GetHelpFilePath(IECCommands);
        }

        private static string GetJalvadorBlocksHelpFilePath()
        {
            return GetHelpFilePath(JalvadorIECFunctionBlocks);
        }

        public IECHelp()
        {
            // The paths are resolved only here, so each instance keeps the files it found at
            // construction. The general help gets null as its second argument, while both other
            // files get "kwl".
            this.IECGeneralHelp = new DisplayHelp(IECHelp.GetIECHelpFilePath(), null);
            this.IECCommandsHelp = new DisplayHelp(IECHelp.GetIECCommandsHelpFilePath(), "kwl");
            this.JalvadorBlocksHelp = new DisplayHelp(IECHelp.GetJalvadorBlocksHelpFilePath(), "kwl");
        }

        public void LaunchGeneralHelpFile(string fileName)
        {
            // The string comparison is case-sensitive. Any other name, including null, opens the
            // general help with an empty topic.
            if (fileName == IECHelp.IECCommands)
            {
                this.IECCommandsHelp.LaunchHelp();
            }
            else if (fileName == IECHelp.JalvadorIECFunctionBlocks)
            {
                this.JalvadorBlocksHelp.LaunchHelp();
            }
            else
            {
                this.LaunchGeneralHelp(string.Empty);
            }
        }

        public void LaunchGeneralHelp(string topic)
        {
            this.IECGeneralHelp.LaunchHelp(DisplayHelp.PrepareKeyword(topic));
        }

        public void LaunchProgrammingHelp(string topic)
        {
            // The same prepared keyword is used for both the lookup and the launch, so the
            // function-block help wins whenever it has an entry.
            if (this.JalvadorBlocksHelp.HasHelpFor(DisplayHelp.PrepareKeyword(topic)))
            {
                this.JalvadorBlocksHelp.LaunchHelp(DisplayHelp.PrepareKeyword(topic));
            }
            else
            {
                this.IECCommandsHelp.LaunchHelp(DisplayHelp.PrepareKeyword(topic));
            }
        }
    }
}
