/*
 * The project item for the fixed-name robot definitions program, which builds on the BASIC program
 * item and adds find/replace and validation. Find results can jump to a line in the guided editor
 * rather than select text. The CRC is read from the item's file on disk. Before a project check or
 * a validation, open guided editors are saved so that the file matches the edits. Validation then
 * loads that file into a fresh content model, sends the entries to the compile-check tool window,
 * and may show a success message that the user can switch off.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Xml;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.PlugIns.RoboTool
{
    public class ROBOT_DEFINITIONS_ProjectItem : Program_BASIC, Jalvador.SharedLibrary.Interfaces.IFindReplaceProvider
    {
        /// <summary>
        /// A find result that jumps by line number when the item is open in the guided editor; any
        /// other editor gets the base selection behaviour.
        /// </summary>
        class MyFindReplaceResult : TextProjectItemBase.FindReplaceResult
        {
            public MyFindReplaceResult(TextProjectItemBase item, string lineText, int lineNumber, int posLineStart, int posMatch, int matchLength, IFindReplaceTextParams search)
                    : base(item, lineText, lineNumber, posLineStart, posMatch, matchLength, search)
            { }

            protected override bool TrySelectInAlternativeEditor(IDocumentContainer dc)
            {
                if (dc.Content is ROBOT_DEFINITIONS_GuidedEditorControl control)
                {
                    control.ShowObjectOnLine(_lineNumber);

                    return true;
                }

                return base.TrySelectInAlternativeEditor(dc);
            }
        }

        /// <summary>
        /// Constructs the object and sets the item name.
        /// </summary>
        public ROBOT_DEFINITIONS_ProjectItem(IProject project, string name) : base(project
                                                                                   , ROBOT_DEFINITIONS_ProjectItemDescriptor.Instance
                                                                                   , name)
        { }

        /// <summary>
        /// Calculates the "serialized item CRC" based on the specified item name.
        /// </summary>
        /// <param name="itemName">The name of the serialized item.</param>
        /// <param name="serializedItem">The serialized data of the item.</param>
        /// <param name="projectFolder">The folder containing the project file.</param>
        internal static byte[] GetItemCRC(string itemName, XmlElement serializedItem, string projectFolder)
        {
            string fileName = ROBOT_DEFINITIONS_ProjectItemDescriptor.Instance.GetFileName(itemName);

            string fileNameAndPath = System.IO.Path.Combine(projectFolder, fileName);

            // Computes the CRC from the item's file in the project folder; if the file is missing,
            // a new two-byte array is returned instead.
            return System.IO.File.Exists(fileNameAndPath) ? ProjectItemBase.GetFileCRC(fileNameAndPath) : new byte[2];
        }

        public override void CloseOpenedContentEditors(UserCancelEventArgs args)
        {
            // Takes a snapshot with ToArray before closing containers, so the loop does not
            // enumerate a collection that closing may shrink. Only guided editors bound to this
            // exact item instance are closed.
            CancelableOperation.ExecuteInUIContext(oc =>
            {
                foreach (IDocumentContainer ted in MPSingletons.MainWindow.OpenDocuments.ToArray())
                {
                    if (ted.Content is ROBOT_DEFINITIONS_GuidedEditorControl editor && ReferenceEquals(editor.Item, this))
                        editor.Container.Close();
                }
            }, 500);
        }

        public override void PrepareForProjectCheck(UserCancelEventArgs args)
        {
            base.PrepareForProjectCheck(args);

            // A null args counts as not cancelled. Every open guided editor is saved, not only
            // this item's. A failed save cancels the check when args is given, and the later
            // editors are still saved.
            if (args?.Cancel != true)
            {
                foreach (IDocumentContainer ted in MPSingletons.MainWindow.OpenDocuments)
                {
                    if (ted.Content is ROBOT_DEFINITIONS_GuidedEditorControl editor)
                    {
                        var saveResult = editor.SaveDocument(true);

                        if (args != null && !saveResult)
                            args.Cancel = true;
                    }
                }
            }
        }

        public override void OnAddedByUser(FrameworkElement sender, ItemOrigin origin)
        {
            // Opens the default editor only when RemoteState is set.
            if (RemoteState != null)
                MPSingletons.MainWindow.OpenDefaultEditor(this, true);
        }

        public void Validate(List<ICompileCheckEntry> validationErrors, bool useController)
        {
            try
            {
                // Saving open guided editors first makes the file loaded below include unsaved
                // edits. Passing null means a failed save does not stop validation.
                PrepareForProjectCheck(null);

                var context = new ROBOT_DEFINITIONS_ContentModel();

                context.LoadFromFile(FileNameAndPath);
                context.ValidateContents(validationErrors);
            }
            catch (Exception ex)
            {
                // A cancellation is dropped silently; any other failure becomes a single Error
                // entry holding the exception message.
                if (!ex.IsCancel())
                    validationErrors.Add(new ROBOT_DEFINITIONS_ContentModel.ValidateEntry(CompileCheckEntryType.Error, ex.Message));
            }
        }

        public void Validate()
        {
            var validationErrors = new List<ICompileCheckEntry>();

            Validate(validationErrors, true);

            var mainWindow = MPSingletons.MainWindow;

            if (mainWindow.OpenToolWindow("tool_CompileCheckControl", true) is ICompileCheckTool tool)
                tool.Add(validationErrors.Count > 0 ? validationErrors : null, this);

            // Only Error entries block the success message; warnings alone still count as success.
            if (!validationErrors.Any(v => v.Type == CompileCheckEntryType.Error))
            {
                var settings = Properties.Settings.Default;

                if (settings.ShowValidationSuccessMsg)
                {
                    var msg = new MessageWithCheckBox(String.Format(Jalvador.SharedLibrary.Properties.Localizable.StrNoErrorsWereFoundWhileValidating_0_File, ROBOT_DEFINITIONS_ProjectItemDescriptor.nameROBOT_DEFINITIONS));

                    MPMessageBox.Show(MPMessageBox.Outlook.OK, mainWindow.Window, Jalvador.SharedLibrary.Properties.Localizable.StrValidationSuccess, msg, true);

                    // Ticking the box turns the message off for good: the setting is saved and
                    // pushed to the other domains.
                    if (msg.IsChecked)
                    {
                        settings.ShowValidationSuccessMsg = false;

                        settings.Save();
                        MPSingletons.App.PropagateSettingsChangesCrossDomains<Properties.Settings>();
                    }
                }
            }
        }

        #region IFindReplaceProvider Members

        /// <summary>
        /// Makes find results from this item MyFindReplaceResult instances, so they can navigate
        /// the guided editor.
        /// </summary>
        public override IFindReplaceResult CreateFindReplaceResult(string lineText, int lineNumber, int posLineStart, int posMatch, int matchLength, IFindReplaceTextParams search)
        {
            return new MyFindReplaceResult(this, lineText, lineNumber, posLineStart, posMatch, matchLength, search);
        }

        /// <summary>
        /// The explicit interface members forward to the base class's FindAll, CanReplace and
        /// ReplaceAll.
        /// </summary>
        void IFindReplaceProvider.FindAll(IFindReplaceTextParams search, List<IFindReplaceResult> matches, Jalvador.CommunicationsLibrary.ICommunicationsContext operationContext)
            => FindAll(search, matches, operationContext);

        bool IFindReplaceProvider.CanReplace => CanReplace;

        void IFindReplaceProvider.ReplaceAll(IFindReplaceTextParams search, List<IFindReplaceResult> matches, Jalvador.CommunicationsLibrary.ICommunicationsContext operationContext)
            => ReplaceAll(search, matches, operationContext);

        #endregion IFindReplaceProvider Members
    }
}
