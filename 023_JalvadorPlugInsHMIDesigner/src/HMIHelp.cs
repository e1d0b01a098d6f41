using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Jalvador.SharedLibrary.Help;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Opens the plug-in's compiled help file, which is expected in the same folder as this
    /// assembly, at a keyword topic.
    /// </summary>
    public static class HMIHelp
    {
        private static DisplayHelp HMIGeneralHelp;

        /// <summary>
        /// Initializes static members of the <see cref="HMIHelp"/> class.
        /// Initialise the help from the help file next to this assembly.
        /// </summary>
        static HMIHelp()
        {
            // Runs once on first use of the class, so the help path is fixed for the process; a
            // moved assembly is not picked up.
            HMIGeneralHelp = new DisplayHelp(Path.Combine(GetHelpFilesFolder(), "HMIHelp.chm"), (string)null);
        }

        /// <summary>
        /// Gets the help files folder.
        /// </summary>
        /// <returns></returns>
        private static string GetHelpFilesFolder()
        {
            var design = typeof(HMIHelp).Assembly;
            // When this returns empty, Path.Combine yields just "HMIHelp.chm", a path relative to
            // the working directory.
            if (design == null)
            {
                return string.Empty;
            }
 
                return Path.GetDirectoryName(design.Location);
        }

        #region Launch Help

        /// <summary>
        /// Launches the general help.  Use this method when no custom help file is being used
        /// </summary>
        /// <param name="topic">The topic.</param>
        public static void LaunchGeneralHelp(string topic)
        {
            // The topic is trimmed first, so " Tags " and "Tags" open the same topic.
            HMIGeneralHelp.LaunchHelp(PrepareKeyword(topic));
        }       
        #endregion

        #region Methods Prepare Keywords

        /// <summary>
        /// Prepares the keyword
        /// </summary>
        /// <param name="topic">The topic.</param>
        /// <returns></returns>
        private static string PrepareKeyword(string topic)
        {
            // Null and empty topics both become an empty keyword rather than throwing.
            if (string.IsNullOrEmpty(topic))
            {
                return string.Empty;
            }

            return topic.Trim();            
        }
        #endregion
    }
}
