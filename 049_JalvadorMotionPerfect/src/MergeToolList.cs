using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// The merge tools the user can choose for comparing programs: the custom tool the user set
    /// (kept in MergeTools.xml in the application data).
    /// </summary>
    public class MergeToolList : ObservableCollection<MergeTool>
    {
        private const string _keyMergeTools = "MergeTools";
        private const string _keyTool = "Tool";
        private const string _keyName = "Name";
        private const string _keyExe = "Exe";
        private const string _keyArgs = "Args";
        /// <summary>
        /// Name of the user's own tool.
        /// </summary>
        public const string CustomToolName = "Custom";

        private static string ConfigFile
        {
            get { return Path.Combine(AppFolders.s_AppDataAbsFolder, "MergeTools.xml"); }
        }

        /// <summary>
        /// Reads the custom tool.
        /// </summary>
        public void Load()
        {
            Clear();
            try
            {
                if (!File.Exists(ConfigFile))
                {
                    return;
                }
                XElement xe = XElement.Load(ConfigFile);
                foreach (XElement xeTool in xe.Elements(_keyTool))
                {
                    Add(new MergeTool((string)xeTool.Attribute(_keyName) ?? CustomToolName,
                        (string)xeTool.Attribute(_keyExe) ?? string.Empty,
                        (string)xeTool.Attribute(_keyArgs) ?? string.Empty, true));
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
            }
        }

        /// <summary>
        /// Saves the custom tool.
        /// </summary>
        public void SaveCustom()
        {
            XElement xe = new XElement(_keyMergeTools,
                from tool in this
                where tool.IsCustom
                select new XElement(_keyTool,
                    new XAttribute(_keyName, tool.Name),
                    new XAttribute(_keyExe, tool.Exe ?? string.Empty),
                    new XAttribute(_keyArgs, tool.Args ?? string.Empty)));
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
            xe.Save(ConfigFile);
        }

        /// <summary>
        /// Checks again which tools are installed.
        /// </summary>
        public void RefreshToolsInstallStatus()
        {
            foreach (MergeTool tool in this)
            {
                tool.RefreshInstallStatus();
            }
        }

        /// <summary>
        /// Sets the custom tool (replacing the previous one) and returns it.
        /// </summary>
        public MergeTool SetCutomTool(string exe, string args)
        {
            foreach (MergeTool old in this.Where(t => t.IsCustom).ToList())
            {
                Remove(old);
            }
            MergeTool tool = new MergeTool(CustomToolName, exe, args, true);
            Add(tool);
            return tool;
        }
    }
}
