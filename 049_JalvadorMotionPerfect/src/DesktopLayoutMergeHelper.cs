/*
 * Moves per-extension XML files between a project's own location (the project file path with its
 * extension swapped) and one shared file per extension in the default folder. The shared file is
 * named from the controller's connection info and the tool connection state. The outgoing copy
 * stamps the project file name as the Owner attribute of the root Contents element. The incoming
 * copy writes back only when that stored owner names the same project, ignoring extension and
 * case. Each extension has its own try block, so a missing or unreadable file is logged and the
 * remaining extensions still run.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Jalvador.BaseLib;
using ICSharpCode.SharpZipLib.Zip;

using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    internal static class DesktopLayoutMergeHelper
    {

        /// <summary>
        /// Loads each project-side file, records the project as its owner and saves it over the
        /// shared file; a missing project-side file makes Load throw, and that is logged.
        /// </summary>
        internal static void CopySyncFilesToTools(Project p, string[] extensions)
        {
            foreach (var ext in extensions)
            {
                var fDesktop = Path.ChangeExtension(p.FileName, ext);
                // The same controller and extension always give the same shared path, so a later
                // copy from any project overwrites it; the Owner stamp is what lets
                // CopyToolFilesToSync tell whose copy it is.
                var fTools = MakeDefaultPathName(p.Controller, AppFolders.s_DefaultAbsFolder,
                                                 null, ConnectionState.ConnTool.ToString(), ext);

                try
                {
                    var xml = XDocument.Load(fDesktop);
                    UpdateOwner(xml, p.FileName);
                    xml.Save(fTools);
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
            }
        }

        internal static void CopyToolFilesToSync(IController controller, string projectFile, string[] extensions)
        {
            if (string.IsNullOrWhiteSpace(projectFile) || !File.Exists(projectFile)) return;

            foreach (var ext in extensions)
            {
                var fDesktop = Path.ChangeExtension(projectFile, ext);
                var fTools = MakeDefaultPathName(controller, AppFolders.s_DefaultAbsFolder,
                                                 null, ConnectionState.ConnTool.ToString(), ext);
                // ChangeExtension with an empty extension drops the text after the last period but
                // keeps the period, so C:\p\Proj.mpv becomes C:\p\Proj.; the owner is trimmed the
                // same way, so C:\P\proj.xml matches case-insensitively, while a null owner stays
                // null and never matches.
                var projectName = Path.ChangeExtension(projectFile, String.Empty);

                try
                {
                    var xml = XDocument.Load(fTools);
                    var xmlProjectName = GetOwner(xml);
                    // If owners match, copy
                    if (string.Compare(projectName, Path.ChangeExtension(xmlProjectName, String.Empty), true) == 0)
                    {
                        xml.Save(fDesktop);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
            }
        }

        #region Helpers

        /// <summary>
        /// Builds prefix, connection info, an underscore plus the state, then the suffix, and
        /// replaces every invalid file-name character with an underscore, so info A/B, state S and
        /// suffix .xml give A_B_S.xml; the folder is joined only afterwards so its separators
        /// survive.
        /// </summary>
        internal static string MakeDefaultPathName(IController controller, string path, string prefix,
                                                   string connectionState, string suffix)
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(prefix))
            {
                sb.Append(prefix);
            }

            sb.Append(controller.ConnectionInfo);
            if (!string.IsNullOrWhiteSpace(connectionState))
            {
                sb.Append('_');
                sb.Append(connectionState);
            }
            if (!string.IsNullOrEmpty(suffix))
            {
                sb.Append(suffix);
            }
            var invalids = Path.GetInvalidFileNameChars();
            for (var i = 0; i < invalids.Length; ++i)
            {
                sb.Replace(invalids[i], '_');
            }

            return Path.Combine(path, sb.ToString());
        }

        #endregion

        #region XmlHelpers

        /// <summary>
        /// Returns null when the root element is not Contents or has no Owner attribute;
        /// UpdateOwner likewise does nothing in the first case.
        /// </summary>
        private static string GetOwner(XDocument element)
        {
            var contents = element.Element(ItemsContentsXMLKnownElements.Contents);
            return contents?.Attribute(ItemsContentsXMLKnownElements.Attributes.Owner)?.Value;
        }

        private static void UpdateOwner(XDocument doc, string owner)
        {
            var contents = doc.Element(ItemsContentsXMLKnownElements.Contents);
            contents?.SetAttributeValue(ItemsContentsXMLKnownElements.Attributes.Owner, owner);
        }
        #endregion

        #region Constants

        private static class DesktopLayoutXMLKnownElements
        {
            internal const string LayoutRoot = "LayoutRoot";
            internal const string LayoutAnchorablePaneGroup = "LayoutAnchorablePaneGroup";
            internal const string LayoutAnchorablePane = "LayoutAnchorablePane";
            internal const string LayoutAnchorable = "LayoutAnchorable";
            internal const string Hidden = "Hidden";

            internal static class Attributes
            {
                internal const string ContentId = "ContentId";
            }
        }

        private static class ItemsContentsXMLKnownElements
        {
            internal const string Contents = "Contents";
            internal const string Content = "Content";
            internal const string Tool = "Tool";

            internal static class Attributes
            {
                internal const string Name = "Name";
                internal const string Owner = "Owner";
            }
        }

        #endregion
    }
}
