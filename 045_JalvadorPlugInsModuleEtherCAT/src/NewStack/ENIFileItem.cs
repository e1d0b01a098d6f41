/*
 * Represents an ENI XML project item. Its find and replace work on a shared ENIContentModel, which
 * LoadModelAndValidate loads lazily from FileNameAndPath, and fall back to the base text search
 * when that model holds no RawXML. ReplaceAll collects new matches through the model's find
 * iterator and applies them inside one undo group. It then saves the model to disk, transfers the
 * item to the controller and raises a code-file change. Bookmarks live in a sidecar XML file that
 * SaveMetadata writes, LoadMetadata reads and SynchronizeMetadata resets or deletes. Open editors
 * for the item are found by comparing each open document's Item to this instance.
 */
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.TextEditing;
using Jalvador.CommunicationsLibrary;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;

namespace Jalvador.PlugIns.ModuleEtherCAT.NewStack
{
    public class ENIFileItem : TextProjectItemBase, IFindReplaceProvider
    {
        /// <summary>
        /// Extension swapped onto the item's path to name the bookmark sidecar, so a path such as
        /// folder/name.ext becomes folder/name.prg.
        /// </summary>
        private const string _extMetadata = ".prg";
        /// <summary>
        /// Root element name of the sidecar file; LoadMetadata rejects any document whose root has
        /// another name.
        /// </summary>
        private const string _keyMetadata = "Program";
        /// <summary>
        /// Created once in the constructor and never replaced, so the editor and every find or
        /// replace call on this item share one model instance and its loaded state.
        /// </summary>
        private ENIContentModel _mainModel;

        /// <summary>
        /// Appends each match the model's find iterator yields to the caller's list without
        /// clearing it, so callers can tell this call's results apart by the count taken before it.
        /// The iterator is reset and the selected result cleared first, so the scan starts from the
        /// beginning and not from an earlier position.
        /// </summary>
        private static void GetAllMatches(IFindReplaceTextParams search, List<IFindReplaceResult> matches, ENIContentModel model, ICommunicationsContext operationContext)
        {
            var finder = model.FindIterator;
            finder.Reset();
            model.SelectedResult = null;
            // The loop ends at the first failed FindNext or once the context reports Cancel; with
            // a null context only running out of matches ends it.
            while (finder.FindNext(search, forward: true, rewind: false, out var result)
                && (operationContext == null || !operationContext.Cancel))
            {
                matches.Add(result);
            }

        }

        public override void FindAll(IFindReplaceTextParams search, List<IFindReplaceResult> matches, ICommunicationsContext operationContext)
        {
            // LoadModelAndValidate swallows load failures, so the RawXML check below is what
            // chooses between the XML model search and the plain text search of the base class.
            var model = LoadModelAndValidate(null);

            if (model?.RawXML != null)
            {
                // Progress is logged only when a context is given; a null context searches
                // silently.
                if (operationContext != null)
                {
                    CancelableOperation.Progress.LogMessage(Localizable.StrSearchingIn, DisplayName);
                }

                GetAllMatches(search, matches, model, operationContext);
            }
            else
            {
                base.FindAll(search, matches, operationContext);
            }
        }

        public override void ReplaceAll(IFindReplaceTextParams search, List<IFindReplaceResult> matches, ICommunicationsContext operationContext)
        {
            // As in FindAll, a model without RawXML sends the whole operation to the base text
            // replace.
            var model = LoadModelAndValidate(null);

            if (model?.RawXML == null)
            {
                base.ReplaceAll(search, matches, operationContext);
            }
            else
            {
                // remember prev
                var prev = matches.Count;

                GetAllMatches(search, matches, model, operationContext);

                // Nothing new was found, so there is nothing to mark, replace, save or transfer.
                if (prev == matches.Count)
                    return;

                // ok... in this case, if we can't replace do like regular control and return without finding
                if (!CanReplace)
                {
                    // update status of new additions
                    foreach (var result in matches.Skip(prev).OfType<ENI_FindReplaceResultBase>())
                    {
                        // Without replace rights the new matches are only reported as found, and
                        // the file is left untouched.
                        result.Status = FindReplaceResultStatus.Found;
                    }
                    return;
                }

                // will replace so get a cancelable
                if (operationContext != null)
                {
                    // A cancel that arrived during the search abandons the replace before anything
                    // changes; the collected matches stay in the list with their current status.
                    if (operationContext.Cancel) return;
                    CancelableOperation.Progress.LogMessage(Localizable.StrReplacingIn, DisplayName);
                }

                // The iterator's reset inhibitor is held around the whole replace loop and
                // disposed only after every new result has been replaced.
                using (model.FindIterator.GetResetInhibitor())
                {
                    // always use a single change set (needed for SelectedResult recall)
                    using (var undoGroup = new UndoGroupScope(model.UndoStack, Localizable.StrReplaceAll))
                    {
                        // Only results added by this call are replaced, and entries that are not
                        // ENI_FindReplaceResultBase are passed over.
                        foreach (var result in matches.Skip(prev).OfType<ENI_FindReplaceResultBase>())
                        {
                            result.Replace();
                        }
                    }
                }

                // The model is saved before the transfer is attempted, so the replaced content is
                // on disk even when the transfer fails.
                var context = new TransferToControllerContext(TransferToControllerFlags.UseTempFolder, null);
                model.Save(FileNameAndPath);
                if (!MPSingletons.Controller.TransferToController(this, context))
                {
                    // The message comes from the context's error when there is one, otherwise from
                    // a formatted text naming the item.
                    MPErrorReport.ReportError(MPSingletons.MainWindow.Window, Localizable.StrReplaceAll, context.error?.ErrorString ?? string.Format(Localizable.StrFailedToTransfer_0_ToController, ItemName));
                }

                // Raised whether or not the transfer succeeded, because the file on disk has
                // changed either way.
                RaiseCodeFileChanged(this);
            }
        }

        /// <summary>
        /// Returns -1 both for results of other types and for ENI results that carry no line.
        /// </summary>
        public override int ToTextEditorDocumentLine(IFindReplaceResult result)
        {
            if (result is ENI_FindReplaceResultBase res)
            {
                return res.Line == null ? -1 : res.Line.Value;
            }

            return -1;
        }

        // shared model
        public ENIContentModel MainModel => _mainModel;

        public override IFindReplaceScopeEntryCollection<FindReplaceContentScope> SupportedContentScopes { get; } = FindReplaceContentScopeEntryCollection.AllScopesXML;

        public ENIFileItem(IProject project, string name, ProgramStorage_t? storage)
            : base(project, name, ENIFileItemDescriptor.Instance, storage)
        {
            _mainModel = new ENIContentModel(project);
        }

        /// <summary>
        /// Computes the checksum of the file that the descriptor names for itemName inside
        /// projectFolder.
        /// </summary>
        internal static byte[] GetItemCRC(string itemName, XmlElement serializedItem, string projectFolder)
        {
            string fileName = ENIFileItemDescriptor.Instance.GetFileName(itemName);
            string pathName = Path.Combine(projectFolder, fileName);
            if (File.Exists(pathName))
            {
                return GetFileCRC(pathName);
            }
            else
            {
                // A missing file yields a new two-byte array in place of a checksum, so callers
                // always get a non-null value.
                return new byte[2];
            }
        }

        public override void SaveAsXml(XmlWriter sw)
        {
        }

        public override void LoadFromXml(XmlElement element)
        {
        }

        /// <summary>
        /// Builds the sidecar path by replacing the extension of the item's file path under
        /// pathProjectFolder.
        /// </summary>
        protected string GetMetadataFileName(string pathProjectFolder)
        {
            return Path.ChangeExtension(GetItemFilePathName(pathProjectFolder), _extMetadata);
        }

        public override void SaveMetadata(string pathFolder)
        {
            string pathFile = GetMetadataFileName(pathFolder);

            try
            {
                // FileMode.Create truncates any existing sidecar, so each save rewrites the whole
                // bookmark list.
                using (var fs = new FileStream(pathFile, FileMode.Create, FileAccess.Write))
                {
                    using (var sw = new XmlTextWriter(fs, System.Text.Encoding.UTF8))
                    {
                        sw.Formatting = Formatting.Indented;
                        sw.Indentation = 4;
                        sw.WriteStartDocument();
                        {
                            // LoadMetadata reads back only those children of this root that are
                            // named Bookmarks.
                            sw.WriteStartElement(_keyMetadata);
                            Bookmarks.SaveAsXml(sw);
                            sw.WriteEndElement();
                        }
                        sw.WriteEndDocument();
                    }
                }
            }
            catch (Exception ex)
            {
                // Write failures are logged and not rethrown, so a failed metadata save does not
                // abort the caller.
                Logger.LogMessage(LogMessageType.Error, ex.Message, error: ex);
            }
        }

        protected override void LoadMetadata()
        {
            // Reads the sidecar beside FileNameAndPath; when no sidecar exists the current
            // bookmarks are left as they are.
            string pathFileInSourceRoot = Path.ChangeExtension(FileNameAndPath, _extMetadata);
            if (!File.Exists(pathFileInSourceRoot))
                return;

            try
            {
                // Bookmarks are cleared before parsing, so a file that fails to load leaves the
                // item with none, or only those read before the failure.
                Bookmarks.Clear();

                var doc = new XmlDocument();
                doc.Load(pathFileInSourceRoot);
                // A root other than Program throws here and is caught below, so it is treated like
                // any other unreadable file.
                if (doc.DocumentElement == null || doc.DocumentElement.Name != _keyMetadata)
                    throw new ApplicationException(Localizable.ErrUnexpectedXmlContent);

                foreach (XmlElement child in doc.DocumentElement.ChildNodes)
                {
                    if (child.Name == "Bookmarks")
                    {
                        Bookmarks.LoadFromXml(child);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only AddItem and ItemRenamed rewrite the sidecar, each from an empty bookmark list, and
        /// DeleteItem removes it; every other action, including any reaching default, does nothing.
        /// </summary>
        public override void SynchronizeMetadata(IController c, ProjectItemSyncAction action)
        {
            switch (action)
            {
                default:
                case ProjectItemSyncAction.Download:
                case ProjectItemSyncAction.Upload:
                    break;
                case ProjectItemSyncAction.AddItem:
                    Bookmarks.Clear();
                    SaveMetadata();
                    break;
                case ProjectItemSyncAction.DeleteItem:
                    {
                        string path = GetMetadataFileName(null);
                        try
                        {
                            // File.Delete does not throw when the file is already gone, so the
                            // warning is logged only for failures such as denied access.
                            File.Delete(path);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogMessage(LogMessageType.Warning, string.Format(Localizable.StrCannotDelete_0_1_, path, ex.Message), error: ex);
                        }
                    }
                    break;
                case ProjectItemSyncAction.LoadItem:
                    break;
                case ProjectItemSyncAction.ItemRenamed:
                    Bookmarks.Clear();
                    SaveMetadata();
                    break;
            }
        }

        public override bool CreateContent()
        {
            // first make an empty and SAVE it
            var eniGroupModel = new ENIContentModel(Project);
            // this will force a proper non-new model to be generated when opened
            eniGroupModel.Root.IsModified = true;
            // Exceptions from Save are not caught here, so CreateContent either returns true or
            // throws.
            eniGroupModel.Save(FileNameAndPath);

            return true;
        }

        public override void LoadContent()
        {
        }

        public override void EraseContent()
        {
        }

        public override void CloseOpenedContentEditors(UserCancelEventArgs args)
        {
            // Runs on the UI context through CancelableOperation; any open text or guided editor
            // whose Item is this very instance is closed.
            CancelableOperation.ExecuteInUIContext(oc =>
            {
                foreach (var doc in MPSingletons.MainWindow.OpenDocuments.ToArray())   // copy, as close modifies the collection
                {
                    if (doc.Content is ENIXmlTextEditorControl cntr)
                    {
                        if (ReferenceEquals(cntr.Item, this))
                            cntr.Container.Close();
                    }

                    if (doc.Content is ENIGuidedEditorControl cntrm)
                    {
                        if (ReferenceEquals(cntrm.Item, this))
                            cntrm.Container.Close();
                    }
                }
            }, 500);
        }

        /// <summary>
        /// Flushes unsaved editor changes before a project check. A text editor for this item that
        /// holds edits must save successfully; if saving fails and args is given, the check is
        /// cancelled and marked as already prompted, and the scan stops, so later documents are not
        /// visited.
        /// </summary>
        public override void PrepareForProjectCheck(UserCancelEventArgs args)
        {
            foreach (var doc in MPSingletons.MainWindow.OpenDocuments)
            {
                var text_ctrl = doc.Content as ENIXmlTextEditorControl;

                if (text_ctrl != null)
                {
                    if (ReferenceEquals(text_ctrl.Item, this))
                    {
                        if (text_ctrl.IsModified && !text_ctrl.__Editor.SaveProgram(true))
                        {
                            if (args != null)
                            {
                                args.Cancel = true;
                                args.UserPrompted = true;
                                break;
                            }
                        }
                    }
                }

                var modeller_ctrl = doc.Content as ENIGuidedEditorControl;

                if (modeller_ctrl != null)
                    modeller_ctrl.SaveContent();
            }
        }

        public override bool FileNeedsUpload { get; set; }

        public override void OnAddedByUser(FrameworkElement sender, ItemOrigin origin)
        {
            // The default editor is opened only when RemoteState is set; otherwise adding the item
            // opens nothing.
            if (RemoteState != null)
            {
                MPSingletons.MainWindow.OpenDefaultEditor(this, true);
            }
        }

        public override void OnDelete()
        {
        }

        public override void RemoveSubItem(ISubItem item, bool deleteLocalFiles)
        {
        }

        public override void RaiseLineCountChanged(int startLine, int delta)
        {
        }

        // load shared main model
        public ENIContentModel LoadModelAndValidate(List<ICompileCheckEntry> problems)
        {
            // Loads from FileNameAndPath only when the model is not loaded yet, so repeated calls
            // reuse one load, and the shared model is returned even when loading fails.
            var model = MainModel;

            try
            {
                if (!model.IsLoaded)
                {
                    model.Load(FileNameAndPath);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are passed to IsCancel and then dropped, so callers must inspect the
                // returned model, for example its RawXML, instead of expecting an exception.
                ex.IsCancel();
            }

            return model;
        }
    }
}
