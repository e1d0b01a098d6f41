using System;
using System.Linq;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interface that defines a help reference/content system. 
    /// </summary>
    public interface IHelpRegistry
    {
        ///<summary>
        /// Act on a help key, if given NULL or EMPTY, we launch the default topic.
        /// Prioritizes based on the extension of the specified help keyword
        ///</summary>
        void LaunchHelp(string helpTopicUrl);

        /// <summary>
        /// Determines if a URL exists in the underlying help framework
        /// </summary>
        /// <param name="url">URL to evaluate for existence</param>
        /// <returns>True if the URL given exists, false otherwise</returns>
        bool IsURLExist(string url);

        /// <summary>
        /// Performs the mapping between a help file constant (like IC5000Chm) to a file name in the current
        /// help search path
        /// </summary>
        /// <param name="helpFileConstant">Help file constant (IC5000Chm)</param>
        /// <param name="fileName">Physical filename on disk where the priority file exists</param>
        /// <param name="extensions">Array of extensions for which this file is priority for</param>
        /// <param name="priority">Priority of the file (lower better)</param>
        void RegisterHelpFile(string helpFileConstant, int priority, string fileName, params string[] extensions);

        /// <summary>
        /// Unregisters a help file's priority support from the repository
        /// </summary>
        /// <param name="helpFileConstant">Constant in IHelpRepository.HELPFILES</param>
        void UnregisterHelpFile(string helpFileConstant);
    }
}
