/*
 * Holds the saved state of a closed or suspended MC_CONFIG editor, which is the ActivePage XML,
 * and reopens the editor from it. AwakeIn checks that viewing is allowed, that a project
 * containing the MC_CONFIG item is loaded and that no editor already owns the item. If the local
 * file is missing or fails its CRC check, it first fetches the program from the controller. It
 * then builds the editor and restores the active page from the stored XML.
 */
using System.Linq;
using System.Xml.Linq;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using static Jalvador.SharedLibrary.MPSingletons;

namespace Jalvador.MotionPerfect.Editor.MC_CONFIG
{
    internal class MC_CONFIGEditorHibernated : IHibernatedContent
    {
        public const string MC_CONFIG_KEY = "MC_CONFIG";

        /// <summary>
        /// Null when built with the parameterless constructor. ToXml then writes an empty MC_CONFIG
        /// element, and waking passes null to the editor's settings.
        /// </summary>
        private XElement _activePageContent;

        /// <summary>
        /// Only direct children named ActivePage are kept. If there are several, the last one wins.
        /// </summary>
        public void FromXml(XElement node)
        {
            foreach (var element in node.Elements())
            {
                if (element.Name == "ActivePage")
                {
                    _activePageContent = element;
                }
            }
        }

        public XElement ToXml()
        {
            return new XElement(MC_CONFIG_KEY, _activePageContent);
        }

        public MC_CONFIGEditorHibernated(XElement element)
        {
            FromXml(element);
        }
        public MC_CONFIGEditorHibernated(MC_CONFIGEditor editor) : this()
        {
            // An empty name makes the editor write its default ActivePage element, which FromXml
            // later finds.
            _activePageContent = editor.Settings.UserSettings.ToXml(string.Empty);
        }

        public MC_CONFIGEditorHibernated()
        {

        }

        public IDocumentControl AwakeIn(IDocumentContainer container, bool activate)
        {
            var mw = MainWindow.Instance;

            // Each failed precondition closes the new container and returns null, so no empty
            // document is left open.
            if(!NativeProjectItemFactory._cidMCConfig.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanView))
            {
                container.Close();
                return null;
            }

            if (mw.Project == null || !mw.Project.IsProject)
            {
                container.Close();
                return null;
            }

            var mcConfig = mw.Project.Items.FirstOrDefault(x => x is Program_MC_CONFIG) as Program_MC_CONFIG;
            if (mcConfig == null)
            {
                container.Close();
                return null;
            }

            // if already open, close this and activate that one
            var openContainer = mw.HasOpenedDocumentFor(mcConfig);
            if (openContainer != null)
            {
                // already open... deactivate this one and activate that
                if (!(openContainer.Content is MC_CONFIGEditor) && MPMessageBox.Show(MPMessageBox.Outlook.Question, mw.Window, StringTable.StrItemAlreadyEditedHeader, StringTable.StrItemAlreadyEditedPrompt, Pelrorix.Windows.Controls.TaskDialogButton.Yes, Pelrorix.Windows.Controls.TaskDialogResult.Yes) == Pelrorix.Windows.Controls.TaskDialogResult.Yes)
                    openContainer.Close();
                else
                {
                    container.Close();

                    if (activate)
                        openContainer.Activate();
                    return null;
                }
            }

            MC_CONFIGEditor editor;
            {
                // not already open so ... create it
                // but first if the file does not exist... attempt to transfer

                if (!System.IO.File.Exists(mcConfig.FileNameAndPath) || !mw.Controller.ProgramCRCCheck(mcConfig))
                {
                    if (!mw.Controller.TransferFromController(mcConfig))
                    {
                        var message = string.Format(Localizable.StrCannotDownload_0_ProgramFromController, mcConfig.DisplayName);
                        Logger.LogMessage(LogMessageType.Warning, message);
                        MPMessageBox.Show(MPMessageBox.Outlook.Error, mw.Window, Localizable.ErrProgramDownloadError, message);
                        container.Close();
                        return null;
                    }
                }

                editor = new MC_CONFIGEditor(mcConfig, container, mw.Controller);

                container.Content = editor;         // the control for the document content
                container.DataContext = mcConfig;   // the data item that the container is a 'view' of
                container.Title = mcConfig.DisplayName;
                // The state is applied after the editor exists and is set as content, so the saved
                // page title can select one of its pages.
                editor.Settings.UserSettings.FromXml(_activePageContent);

                if (activate)
                    container.Activate();       // gets the container shown
                else
                    container.Install();        // prepares the container to be shown.
            }

            return editor;
        }

        /// <summary>
        /// Any other MC_CONFIG hibernation matches completely, whatever page it stores. Null or
        /// other types do not match.
        /// </summary>
        public bool Match(IHibernatedContent obj, out bool completeMatch)
        {
            if(obj == null)
            {
                completeMatch = false;
                return false;
            }

            if(!(obj is MC_CONFIGEditorHibernated))
            {
                completeMatch = false;
                return false;
            }
            else
            {
                completeMatch = true;
                return true;
            }
        }
    }
}
