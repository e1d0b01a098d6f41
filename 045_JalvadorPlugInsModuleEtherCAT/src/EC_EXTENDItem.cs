/*
 * Manages a project item whose content is an EtherCAT XML file: it creates that file, checks it
 * and searches or replaces text in it. Editing, find/replace and validation all share one content
 * model per item (MainModel); LoadModelAndValidate loads it from disk on first use. Bookmarks are
 * kept in a separate ".prg" metadata file next to the item file, written with a "Program" root and
 * read back by LoadMetadata. SynchronizeMetadata rewrites or deletes that metadata depending on
 * the sync action. ReplaceAll edits the shared model, saves it, downloads the item to the
 * controller and then raises a code-file-changed notification.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.TextEditing;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    public class EC_EXTENDItem : TextProjectItemBase, IFindReplaceProvider
    {
        public EC_EXTENDItem(IProject project, string name, ProgramStorage_t? storage) :
            base(project, name, EC_EXTENDItemDescriptor.Instance, storage)
        {
        }

        /// <summary>
        /// One model instance per item, created empty; it is filled lazily by LoadModelAndValidate
        /// and then reused by find/replace, so later searches see edits made through it rather than
        /// re-reading the file.
        /// </summary>
        EC_EXTENDContentModel _mainModel = new EC_EXTENDContentModel();

        /// <summary>
        /// Return main model of this item regardless of its data-scope
        /// </summary>
        /// <remarks>This model should be accessed under: MPSingletons.UIDispatcher</remarks>
        public EC_EXTENDContentModel MainModel
        {
            get { return _mainModel; }
        }

        /// <summary>
        /// Returns item CRC for download-check purposes
        /// </summary>
        /// <param name="itemName">Item-name</param>
        /// <param name="serializedItem">Serialized content of the item in *.MEIPRJ file</param>
        /// <param name="projectFolder">Project's folder</param>
        /// <returns>Item's CRC [16-bit]</returns>
        internal static byte[] GetItemCRC(string itemName, XmlElement serializedItem, string projectFolder)
        {
            // The content file name comes from the item descriptor, so the CRC is read from the
            // same file the descriptor names for this item, under the given project folder.
            string fileNnm = EC_EXTENDItemDescriptor.Instance.GetFileName(itemName);
            string pathfile = Path.Combine(projectFolder, fileNnm);
            // A missing file yields two zero bytes, which keeps the result the same 16-bit size as
            // a real CRC instead of failing.
            if (!File.Exists(pathfile))
                return new byte[2];

            byte[] crc = GetFileCRC(pathfile);
            return crc;
        }

        /// <summary>
        /// Serialize genenic item's properties to XmlElement
        /// </summary>
        /// <remarks>Inherited from ProjectItemBase</remarks>
        public override void SaveAsXml(XmlWriter sw)
        {
            // EC_EXTENDItem includes no persistedly data
        }

        /// <summary>
        /// Read and set genenic item's properties from XmlElement
        /// </summary>
        /// <remarks>Inherited from ProjectItemBase</remarks>
        public override void LoadFromXml(XmlElement element)
        {
            // EC_EXTENDItem includes no persistedly data
        }

        protected string GetMetadataFileName(string pathProjectFolder)
        {
            // The metadata file shares the item file's path and name, with only the extension
            // swapped to ".prg".
            return Path.ChangeExtension(GetItemFilePathName(pathProjectFolder), _extMetadata);
        }

        const string _extMetadata = ".prg";
        const string _keyMetadata = "Program";

        public override void SaveMetadata(string pathFolder)
        {
            // Writing never throws to the caller: any I/O or XML failure is caught below and
            // logged as a warning, and the previous metadata file may already have been truncated
            // by FileMode.Create.
            string fileName = GetMetadataFileName(pathFolder);
            try
            {
                using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                {
                    // The UTF8Encoding(true) argument makes the writer emit a byte-order mark at
                    // the start of the file.
                    using (XmlTextWriter w = new XmlTextWriter(stream, new UTF8Encoding(true)))
                    {
                        w.Formatting = Formatting.Indented;
                        w.Indentation = 4;

                        w.WriteStartDocument();
                        w.WriteStartElement(_keyMetadata);
                        // Bookmarks write their own child element inside the "Program" root, which
                        // LoadMetadata later finds by the name "Bookmarks".
                        Bookmarks.SaveAsXml(w);
                        w.WriteEndElement();
                        w.WriteEndDocument();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogMessage(LogMessageType.Warning, e.Message, e);
            }

        }


        protected override void LoadMetadata()
        {
            string fileName = Path.ChangeExtension(FileNameAndPath, _extMetadata);
            if (!File.Exists(fileName))
                return;
            try
            {
                // Bookmarks are cleared before parsing, so if the file is unreadable or has the
                // wrong root the item ends up with no bookmarks rather than stale ones; the
                // exception is swallowed below.
                Bookmarks.Clear();

                XmlDocument d = new XmlDocument();
                d.Load(fileName);
                // A document whose root is not "Program" is rejected through the exception path,
                // which the empty catch turns into a silent return.
                if (d.DocumentElement == null || d.DocumentElement.Name != _keyMetadata)
                {
                    throw new ApplicationException(Jalvador.SharedLibrary.Properties.Localizable.ErrUnexpectedXmlContent);
                }

                // Only a child named "Bookmarks" is used; any other element under the root is
                // skipped.
                foreach (XmlElement subElement in d.DocumentElement.ChildNodes)
                {
                    if (subElement.Name == "Bookmarks")
                    {
                        Bookmarks.LoadFromXml(subElement);
                        continue;
                    }
                }
            }
            catch (Exception) { }
        }

        public override void SynchronizeMetadata(IController c, ProjectItemSyncAction action)
        {
            // The zero-copy transfer actions leave metadata untouched; Upload and UpFast clear
            // bookmarks and rewrite the file; Eject removes the metadata file.
            switch (action)
            {
                case ProjectItemSyncAction.DownloadZC:
                case ProjectItemSyncAction.UploadZC:
                    break;
                case ProjectItemSyncAction.Upload:
                    Bookmarks.Clear();
                    SaveMetadata();
                    break;
                case ProjectItemSyncAction.Eject:
                    // Eject passes a null folder to GetMetadataFileName, so the path comes from
                    // whatever GetItemFilePathName returns for null.
                    string fileName = GetMetadataFileName(null);
                    try
                    {
                        // A failed delete is logged as an error with the file name and message and
                        // does not stop the eject.
                        File.Delete(fileName);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMessage(LogMessageType.Error, string.Format(Jalvador.SharedLibrary.Properties.Localizable.StrCannotDelete_0_1_, fileName, ex.Message),  ex);
                    }
                    break;
                case ProjectItemSyncAction.UpFast:
                    Bookmarks.Clear();
                    SaveMetadata();
                    break;
            }
        }

        public override bool CreateContent()
        {
            // The new content is a minimal document, an "EtherCAT" root holding only a "Version"
            // element set to "1.0.0"; FileMode.Create overwrites any existing file at the item
            // path.
            System.Xml.Linq.XElement xE = new System.Xml.Linq.XElement("EtherCAT", new System.Xml.Linq.XElement("Version", "1.0.0"));
            using (var ms = new System.IO.FileStream(this.FileNameAndPath, System.IO.FileMode.Create))
                xE.Save(ms);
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
            // Runs on the UI context, closing both the XML text editor and the guided editor when
            // either is bound to this item.
            CancelableOperation.ExecuteInUIContext(oc =>
            {
                // ToArray takes a snapshot first, so the loop walks a fixed list while containers
                // are being closed.
                var openEditors = MPSingletons.MainWindow.OpenDocuments.ToArray();
                foreach (var it in openEditors)
                {
                    var ctrl = it.Content as EC_EXTENDXmlTextEditorControl;
                    if (ctrl != null && ctrl.Item == this)
                        ctrl.Container.Close();
                    var guidctrl = it.Content as EC_EXTENDGuidedEditorControl;
                    if (guidctrl != null && guidctrl.Item == this)
                        guidctrl.Container.Close();
                }
            }, 500);
        }

        public override void PrepareForProjectCheck(UserCancelEventArgs args)
        {
            // Open XML editors bound to this item are saved if modified; a failed save with
            // non-null args marks the operation cancelled and user-prompted and stops the loop.
            foreach (var it in MPSingletons.MainWindow.OpenDocuments)
            {
                var ctrl = it.Content as EC_EXTENDXmlTextEditorControl;
                if (ctrl != null && ctrl.Item == this)
                {
                    if (ctrl.IsModified)
                    {
                        if (!ctrl.__Editor.SaveProgram(true))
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

                // Guided editors save their content here without the item check used for the XML
                // text editor above.
                var guidctrl = it.Content as EC_EXTENDGuidedEditorControl;
                if (guidctrl != null)
                    guidctrl.SaveContent();
            }

        }

        /// <summary>
        /// True if the content of the item should be uploaded alone while the whole project stays behind
        /// </summary>
        /// <remarks>Inherited from ProjectItemBase</remarks>
        public override bool FileNeedsUpload
        {
            get;
            set;
        }

        public override void OnAddedByUser(System.Windows.FrameworkElement sender, ItemOrigin origin)
        {
            // The default editor is opened only when the item has a remote state; otherwise adding
            // it does nothing further.
            if (RemoteState != null)
            {
                MPSingletons.MainWindow.OpenDefaultEditor(this, true);
            }

        }

        /// <summary>
        /// Called just before the item is actually deleted
        /// </summary>
        /// <remarks>Inherited from ProjectItemBase</remarks>
        public override void OnDelete()
        {
        }

        public override void RemoveSubItem(ISubItem item, bool deleteLocalFiles)
        {
            // EC_EXTENDItem has no subItems
        }


        public override void RaiseLineCountChanged(int startLine, int delta)
        {
            // EC_EXTENDItem has no notion of line-offsets
        }

        #region IFindReplaceProvider

        public override IFindReplaceScopeEntryCollection<FindReplaceContentScope> SupportedContentScopes
        {
            // Search scopes are the full XML scope set shared by the text-editing library.
            get;
        } = Jalvador.SharedLibrary.TextEditing.FindReplaceContentScopeEntryCollection.AllScopesXML;

        public override int ToTextEditorDocumentLine(IFindReplaceResult result)
        {
            var typedResult = result as EC_EXTEND_FindReplaceResultBase;
            // Results of another type, or results without a line, map to -1.
            return typedResult == null ? -1 : (typedResult.Line != null ? typedResult.Line.Value : -1);
        }

        public override void FindAll(IFindReplaceTextParams search, List<IFindReplaceResult> matches, ICommunicationsContext operationContext)
        {
            // Passing null as the problem list means any load or validation errors found here are
            // dropped; only a model with raw XML is searched, otherwise the base text search runs.
            var model = LoadModelAndValidate(null);
            if (model != null && model.RawXML != null)
            {
                if (operationContext != null)
                    CancelableOperation.Progress.LogMessage(Jalvador.SharedLibrary.Properties.Localizable.StrSearchingIn, DisplayName);
                GetAllMatches(search, matches, model, operationContext);
                return;
            }
            base.FindAll(search, matches, operationContext);
        }

        static void GetAllMatches(IFindReplaceTextParams search, List<IFindReplaceResult> matches, EC_EXTENDContentModel model, ICommunicationsContext operationContext)
        {
            // Resetting the iterator and clearing SelectedResult makes the scan start from the
            // beginning of the model, not from the current selection.
            var iterator = model.FindIterator;
            iterator.Reset();
            model.SelectedResult = null;
            IFindReplaceResult result;
            // Cancellation is checked after each FindNext, so a match found after cancel was
            // requested is not added; matches are appended after whatever the list already holds.
            while (iterator.FindNext(search, true, false, out result) && (operationContext == null || !operationContext.Cancel))
                matches.Add(result);
        }

        public override void ReplaceAll(IFindReplaceTextParams search, List<IFindReplaceResult> matches, ICommunicationsContext operationContext)
        {
            var model = LoadModelAndValidate(null);
            if (model == null || model.RawXML == null)
            {
                base.ReplaceAll(search, matches, operationContext);
                return;
            }
            // The list may already hold results from other items, so the count before searching
            // marks where this item's results start. Example: 4 existing entries plus 3 new hits
            // gives Count 7, and Skip(4) touches only the 3 new ones.
            var prev = matches.Count;
            GetAllMatches(search, matches, model, operationContext);
            // When nothing new was found, no save, download or change notification happens.
            if (prev == matches.Count)
                return;
            if (!CanReplace)
            {
                // When the item cannot be replaced, this item's new matches are left in the list
                // but marked NotAllowed so the caller can show why they were skipped.
                foreach (var match in matches.Skip(prev).OfType<EC_EXTEND_FindReplaceResultBase>())
                    match.Status = FindReplaceResultStatus.NotAllowed;
                return;
            }
            else
            {
                if (operationContext != null)
                {
                    if (operationContext.Cancel)
                    {
                        return;
                    }
                    else
                    {
                        CancelableOperation.Progress.LogMessage(Jalvador.SharedLibrary.Properties.Localizable.StrReplacingIn, DisplayName);
                    }
                }
                // All replacements run while the find iterator's reset inhibitor is held, and
                // inside an undo group scope labelled with the Replace All string on the model's
                // undo stack.
                using (model.FindIterator.GetResetInhibitor())
                using (new UndoGroupScope(model.UndoStack, Jalvador.SharedLibrary.Properties.Localizable.StrReplaceAll))
                    foreach (var match in matches.Skip(prev).OfType<EC_EXTEND_FindReplaceResultBase>())
                        match.Replace();
                // The edited model is written back to the item file before the download, so the
                // controller receives the replaced content.
                model.Save(FileNameAndPath);
                var transferToControllerContext = new TransferToControllerContext(TransferToControllerFlags.Download, null);
                // A failed download is reported with the transfer context's error text, or a
                // formatted "failed to transfer" message naming the item if no error object was
                // set.
                if (!MPSingletons.Controller.TransferToController(this, transferToControllerContext ))
                {
                    MPErrorReport.ReportError(MPSingletons.MainWindow.Window, Jalvador.SharedLibrary.Properties.Localizable.StrReplaceAll,
                        transferToControllerContext.error?.ErrorString ??
                        string.Format(Jalvador.SharedLibrary.Properties.Localizable.StrFailedToTransfer_0_ToController, this.ItemName));
                }
                // The change notification is raised whether or not the download succeeded.
                RaiseCodeFileChanged(this);
            }
        }
        #endregion

        public void Validate(List<ICompileCheckEntry> validationErrors, bool useController)
        {
            try
            {
                // Open editors are saved first so validation reads the latest content from disk; a
                // fresh model is loaded rather than MainModel, so the shared model is not
                // disturbed.
                PrepareForProjectCheck(null);

                EC_EXTENDContentModel model = new EC_EXTENDContentModel();
                model.Load(FileNameAndPath);
                model.ValidateContents(validationErrors);

                if (useController)
                {
                    var c = MPSingletons.Controller;
                    // A controller whose token table lacks ETHERCAT, or whose product id is 400,
                    // gets only a warning and no controller-side check.
                    if (!c.TokenTable.HasToken<TokenNormal_t>("ETHERCAT") || c.ProductId == 400)
                        validationErrors?.Add(new EC_EXTENDContentModel.ValidateEntry(CompileCheckEntryType.Warning,
                                string.Format(Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.Str_0_DoesNotSupportETHERCATCommand, c.ProductName), null));
                    else
                        CancelableOperation.ExecuteInThread(oc =>
                        {
                            // The controller check runs on a worker thread through the command
                            // queue; a false result adds an error carrying the context's error
                            // text.
                            if (!CommunicationsLibrary.ETHERCAT.ValidateEC_EXTEND(MPSingletons.CommandQueue, oc))
                                validationErrors?.Add(new EC_EXTENDContentModel.ValidateEntry(CompileCheckEntryType.Error, oc.Error.ErrorString, null));
                        }, new SimpleCommunicationsContext(), 500);
                }
            }
            catch (Exception ex)
            {
                // Cancellation exceptions are ignored; any other failure becomes an error entry
                // with the XML line number when an XML exception is found in the chain.
                if (!ex.IsCancel())
                {
                    validationErrors?.Add(new EC_EXTENDContentModel.ValidateEntry(CompileCheckEntryType.Error, ex.Message, ex.GetXmlExceptionIfExsist()?.LineNumber));
                }
            }
        }

        public void Validate()
        {
            List<ICompileCheckEntry> items = new List<ICompileCheckEntry>();
            Validate(items, true);

            IMainWindow mw = MPSingletons.MainWindow;
            ICompileCheckTool validationResults = mw.OpenToolWindow("tool_CompileCheckControl", true) as ICompileCheckTool;
            // The tool window receives null when there are no entries, rather than an empty list.
            validationResults?.Add(items.Count > 0 ? items : null, this);
            // Warnings alone still count as success; the success box appears only while the
            // ShowValidationSuccessMsg setting is on.
            if (!items.Any(v => v.Type == CompileCheckEntryType.Error))
            {
                var settings = Jalvador.PlugIns.ModuleEtherCAT.Properties.Settings.Default;
                if (settings.ShowValidationSuccessMsg)
                {
                    string message = string.Format(Jalvador.SharedLibrary.Properties.Localizable.StrNoErrorsWereFoundWhileValidating_0_File, "EC_EXTEND");
                    MessageWithCheckBox mwcb = new MessageWithCheckBox(message);
                    MPMessageBox.Show(MPMessageBox.Outlook.Information, mw.Window, Jalvador.SharedLibrary.Properties.Localizable.StrValidationSuccess, mwcb, true);
                    // Ticking the checkbox turns the message off for good: the setting is saved
                    // and propagated to the other domains.
                    if (mwcb.IsChecked)
                    {
                        settings.ShowValidationSuccessMsg = false;
                        settings.Save();
                        MPSingletons.App.PropagateSettingsChangesCrossDomains<Jalvador.PlugIns.ModuleEtherCAT.Properties.Settings>();
                    }
                }
            }
        }

        public EC_EXTENDContentModel LoadModelAndValidate(List<ICompileCheckEntry> problems = null)
        {
            var model = this.MainModel;
            try
            {
                // The file is read only on first use; later calls re-validate the already loaded,
                // possibly edited, model.
                if (!model.IsLoaded)
                {
                    model.Load(this.FileNameAndPath);
                }
                model.ValidateContents(problems);
            }
            catch (Exception ex)
            {
                if (!ex.IsCancel())
                {
                    // Errors go to the problem list only when one was supplied, and the model is
                    // returned even when loading failed.
                    problems?.Add(new EC_EXTENDContentModel.ValidateEntry(CompileCheckEntryType.Error, ex.Message));
                }
            }
            return model;
        }
    }

}
