using System;
using System.Linq;
using System.Xml.Linq;
using Pelrorix.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.Themes;
using System.IO;

namespace Jalvador.PlugIns.RoboTool
{
    public partial class ROBOT_DEFINITIONS_GuidedEditorControl
    {

        #region Hibernated

        /// <summary>
        /// Holds only an optional line. ToXml writes an empty element, so the line does not survive
        /// serialization.
        /// </summary>
        public class Hibernated : IHibernatedContent
        {
            private int? _line;
            public Hibernated(ROBOT_DEFINITIONS_GuidedEditorControl editor)
            {

            }

            public Hibernated(XElement content)
            {
                ((IHibernatedContent)this).FromXml(content);
            }

            public Hibernated(IItemBase item, EditorOpenArgs args)
            {
                // The location is taken only when args are given.
                int? line = args != null ? args.Location : null;
                if (line != null)
                    _line = line.Value;
            }

            #region Implementation of IHibernatedContent

            public void FromXml(XElement node)
            {

            }

            public XElement ToXml()
            {
                // Same string as HibernationManager.ItemTypeKey.
                return new XElement("ROBOT_DEFINITIONS_Guided");
            }

            /// <summary>
            /// Create a new document editor as a child of the specified container
            /// </summary>
            /// <param name="container">The container to hold the document editor</param>
            /// <param name="activate">True to show the editor (as opposed to install it as a background)</param>
            /// <returns>The installed document editor</returns>
            public IDocumentControl AwakeIn(IDocumentContainer container, bool activate)
            {
                // Make sure the guided robot definition editor is enabled if we attempt to open it
                if (ROBOT_DEFINITIONS_ProjectItemDescriptor.Instance.IsCapabilityEnabled(ProjectItemTypeCapabilities.CanEditInGuidedMode) == false)
                {
                    // Every early exit closes the reserved container and returns null, so no empty
                    // container is left behind.
                    container.Close();
                    return null;
                }

                // Clear out any associated editors, we are definitive source now!
                IMainWindow mw = MPSingletons.MainWindow;

                if (mw.Project == null || !mw.Project.IsProject)
                {
                    container.Close();
                    return null;
                }

                // Get or create the project item
                ROBOT_DEFINITIONS_ProjectItem item = mw.Project.Items.FirstOrDefault(x => x is ROBOT_DEFINITIONS_ProjectItem) as
                    ROBOT_DEFINITIONS_ProjectItem;
                if (item == null)
                {
                    // Didn't find any robot definition...
                    container.Close();
                    return null;
                }

                //
                // Cleanup any associated editor windows ...
                //

                // this project is associated with some kind of editor window/content... do we replace it?
                IDocumentContainer dc = mw.HasOpenedDocumentFor(item);
                if (dc != null)
                {
                    // Is this a text editor on a program that is already open?
                    if (Singleton<HibernationManager>.Instance.IsHibernatorOf(dc.Content))
                    {
                        // We're already open just close this hibernated container
                        container.Close();
                        if (activate)
                            dc.Activate();

                        // In the case where we need to scroll to a location
                        if (_line != null)
                        {
                            var guidedEditor = dc.Content as ROBOT_DEFINITIONS_GuidedEditorControl;
                            if (guidedEditor != null)
                                guidedEditor.ShowObjectOnLine(_line.Value);
                        }

                        return null;
                    }
                    else
                    {
                        // the content already open is a different editor...
                        if (MPMessageBox.Show(MPMessageBox.Outlook.Warning, mw.Window,
                            string.Format(Localizable.Str_0_AlreadyOpenInAnotherEditor, "ROBOT_DEFINITIONS"),
                            string.Format(Localizable.Str_0_FileIsAlreadyOpenInAnotherEditor___,
                                "ROBOT_DEFINITIONS", Singleton<HibernationManager>.Instance.EditorTitle),
                            TaskDialogButton.YesNo,
                            TaskDialogResult.No)
                            == TaskDialogResult.Yes)
                        {
                            dc.Close();
                        }
                        else
                        {
                            // Don't open our editor if user says no!
                            container.Close();
                            return null;
                        }
                    }
                }

                // Search all documents..
                // (there can be more than one program open. the loop continues until you find the one for your program or no more programs are open.)
                foreach (IDocumentContainer dc2 in MPSingletons.MainWindow.OpenDocuments)
                {
                    // The constructor sets container.DataContext to the item, which is what this
                    // search matches.
                    if (dc2.DataContext == item)
                    {
                        if (activate)
                            dc2.Activate();

                        if (_line != null)
                        {
                            var guidedEditor = dc2.Content as ROBOT_DEFINITIONS_GuidedEditorControl;
                            if (guidedEditor != null)
                                guidedEditor.ShowObjectOnLine(_line.Value);
                        }

                        container.Close();
                        return null;
                    }
                }

                // The file is fetched from the controller when the local file is missing or its
                // CRC differs. A failed transfer aborts opening.
                if (!File.Exists(item.FileNameAndPath) || !mw.Controller.ProgramCRCCheck(item))
                {
                    // Always make sure our current local version is same as the controller's just in case
                    // we are opening this program for editing and not blindly installing into a controller (which would overwrite
                    // potential different changes made in the guided editor in the controller's memory)
                    if (!mw.Controller.TransferFromController(item))
                    {
                        string msg = string.Format(Localizable.StrCannotDownload_0_ProgramFromController, item.DisplayName);
                        Logger.LogMessage(LogMessageType.Error, msg);
                        MPMessageBox.Show(MPMessageBox.Outlook.Error, mw.Window, Localizable.ErrProgramDownloadError, msg);
                        container.Close();
                        return null;
                    }
                }

                // Create a new editor window into the reserved container
                ROBOT_DEFINITIONS_GuidedEditorControl control = null;
                try
                {
                    // The constructor installs itself as the container's content.
                    control = new ROBOT_DEFINITIONS_GuidedEditorControl(item, container, _line);
                    // add to the container and make it visible
                    if (activate)
                        container.Activate();
                    else
                        container.Install();
                }
                catch (Exception x)
                {
                    // control is non-null only when Activate or Install threw, so the constructed
                    // editor is detached.
                    if (control != null)
                    {
                        control.DetachItem();
                        control = null;
                    }

                    if (MPMessageBox.Show(MPMessageBox.Outlook.Error, mw.Window, Localizable.StrError,
                        string.Format(Localizable.StrUnableToEdit_0_FileInGuidedMode_n_nWouldYouLikeToOpenInTextModeInstead_,
                        item.DisplayName), x.Message, null, TaskDialogIcon.Warning, TaskDialogButton.YesNo, TaskDialogResult.No) == TaskDialogResult.Yes)
                    {
                        // Try text mode
                        IDocumentControl textEditor = null;
                        // The text editor is opened as a fallback. Its result is not used and null
                        // is returned.
                        mw.RunTryCatchBlock(() => { textEditor = mw.OpenTextEditor(item, activate); });
                    }
                }
                return control;
            }



            public bool Match(IHibernatedContent obj, out bool completeMatch)
            {
                Hibernated hib = obj as Hibernated;
                // Any Hibernated counts as a complete match, since no per-item data is compared.
                return (completeMatch = hib != null);
            }
            #endregion

        }
        #endregion

    }
}
