using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Jalvador.SharedLibrary.Help
{
    /// <summary>
    /// One compiled help file (.chm): opens it at a keyword of its index. The extension names the
    /// kind of keywords the file is meant for ("tpl", "kwl" ...); null for a general file.
    /// </summary>
    public class DisplayHelp
    {
        public DisplayHelp(string helpFilePath, string extension)
        {
            HelpFilePath = helpFilePath;
            Extension = extension;
        }

        public string HelpFilePath { get; private set; }
        public string Extension { get; private set; }

        public bool HelpExists()
        {
            return !string.IsNullOrEmpty(HelpFilePath) && File.Exists(HelpFilePath);
        }

        /// <summary>
        /// Opens the file at the keyword, or at its start for an empty keyword.
        /// </summary>
        public void LaunchHelp(string keyword)
        {
            if (!HelpExists())
                throw new FileNotFoundException(string.Format(Properties.Localizable.ErrFileXNotFound, HelpFilePath), HelpFilePath);
            if (string.IsNullOrEmpty(keyword))
                System.Windows.Forms.Help.ShowHelp(null, HelpFilePath);
            else
                System.Windows.Forms.Help.ShowHelp(null, HelpFilePath, System.Windows.Forms.HelpNavigator.KeywordIndex, keyword);
        }

        /// <summary>
        /// Help keywords are compared without surrounding blanks; null becomes empty.
        /// </summary>
        public static string PrepareKeyword(string topic)
        {
            return string.IsNullOrEmpty(topic) ? string.Empty : topic.Trim();
        }

        /// <summary>
        /// The help file beside the assembly of the type, or in its Help folder; the path beside
        /// the assembly when it is in neither.
        /// </summary>
        public static string LocateHelpFile(Type typeInAssembly, string fileName)
        {
            string folder = Path.GetDirectoryName(typeInAssembly.Assembly.Location) ?? string.Empty;
            var candidates = new List<string> { Path.Combine(folder, fileName), Path.Combine(folder, "Help", fileName) };
            return candidates.FirstOrDefault(File.Exists) ?? candidates[0];
        }

        /// <summary>
        /// Closes the help windows this process opened.
        /// </summary>
        public static void DisposeHelpFileServices()
        {
            foreach (System.Windows.Forms.Form form in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToList())
            {
                if (form.GetType().Name.IndexOf("Help", StringComparison.OrdinalIgnoreCase) >= 0)
                    form.Close();
            }
        }
    }
}
