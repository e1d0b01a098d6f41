/*
 * Drives program-level work on a connected controller: breakpoints, name checks against the
 * controller's item list, halting programs, CRC comparison, moving program files to and from the
 * controller, autorun and encryption-key commands. Most operations wrap a command or connection
 * call in CancelableOperation.ExecuteInThread or ExecuteWithResultInThread and hand it a fresh
 * SimpleCommunicationsContext, whose Error supplies the text of any ApplicationException thrown.
 * Calls that touch SD-card storage take an mcLocker and then an mcProjectItemsFolderChanger, and
 * progress is routed through ConnectionProgressHelper. TransferToController_Internal is the shared
 * upload path: it uploads, lets an error handler allow one retry of failed items, and with
 * SyncBack reads mismatching files back over the PC copies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using AMC = Jalvador.CommunicationsLibrary;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.ErrorContext;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.ProfilesLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.XSD;
using System.Windows.Forms;
using static Jalvador.CommunicationsLibrary.ProgramProtocol;
using ProgramEntry = Jalvador.CommunicationsLibrary.ProgramProtocol.ProgramEntry;
using System.Windows;
using System.Runtime.CompilerServices;

namespace Jalvador.MotionPerfect
{
    public partial class Controller : NotifyPropertyChangedBase, IController
    {

        #region Program Breakpoints

        /// <summary>
        /// Deletes the breakpoint at line on a worker thread; if BREAK reports failure, the lambda
        /// throws with the program's display name and the context's error text. After
        /// ExecuteInThread returns, BreakpointEdit subscribers get an Action.Remove event for the
        /// same line. The handler is copied to a local before the null check, so a subscriber
        /// leaving between the check and the call cannot cause a null call.
        /// </summary>
        public void RemoveBreakpoint(Program p, int line)
        {
            CancelableOperation.ExecuteInThread((Action<SimpleCommunicationsContext>)(oc =>
                                                    {
                if (!BREAK.ExecuteDelete(p.Controller.CommandQueue, p.ItemName, line, oc))
                    throw new ApplicationException(string.Format(LocalResources.StringTable.ErrRemoveBreakpointInXErrorY,
                                                                    p.DisplayName, oc.Error.ErrorString));
                                               }), new SimpleCommunicationsContext(), _defaultUIDelay);

            BreakpointEventDelegate handler = (BreakpointEdit);
            if (handler != null)
                handler(new BreakpointEventArgs(p, line, BreakpointEventArgs.Action.Remove));
        }

        /// <summary>
        /// Pushes the program's breakpoints to the controller through SetBreakpoint, one line at a
        /// time; disabled breakpoints are skipped and stay only in p.Breakpoints.
        /// </summary>
        public void WriteBreakpointsToController(Program p)
        {
            CancelableOperation.ExecuteInThread((Action<SimpleCommunicationsContext>)(oc =>
                                                    {
                foreach (ProgramBreakpoint b in p.Breakpoints)
                {
                    // Checked before each breakpoint, so a cancel stops the remaining ones but
                    // leaves those already written on the controller.
                    if (oc.Cancel) return;

                    if (b.IsBkpEnabled)
                        SetBreakpoint(p, b.Line);
                }
                                               }), new SimpleCommunicationsContext(), 200);
        }

        /// <summary>
        /// Clears every breakpoint of the program with one BREAK reset, then raises a RemoveAll
        /// event whose line is -1, as no single line applies.
        /// </summary>
        public void RemoveAllBreakpoints(Program p)
        {
            CancelableOperation.ExecuteInThread((Action<SimpleCommunicationsContext>)(oc =>
                                                    {
                if (!BREAK.ExecuteReset(p.Controller.CommandQueue, p.ItemName, oc))
                    throw new ApplicationException(string.Format(LocalResources.StringTable.ErrResetBreakpointsInXErrorY,
                                                                    p.DisplayName, oc.Error.ErrorString));
                                               }), new SimpleCommunicationsContext(), 200);

            BreakpointEventDelegate handler = (BreakpointEdit);
            if (handler != null)
                handler(new BreakpointEventArgs(p, -1, BreakpointEventArgs.Action.RemoveAll));
        }

        #endregion

        #region Remote states

        /// <summary>
        /// Checks run in a fixed order and the first failure sets error and returns false: empty,
        /// too long, invalid characters, already used. A null or all-blank name trims to empty and
        /// gets ErrEmptyName. With a limit of 14, a 15-character name gets ErrLimitedToCharsX
        /// formatted with 14. Only the trimmed copy is checked; the caller's string is not changed.
        /// </summary>
        public bool CanBeItemName(string nameToTest, bool checkExisting, out string error)
        {
            nameToTest = nameToTest == null ? string.Empty : nameToTest.Trim();
            if (nameToTest.Length == 0)
            {
                error = Localizable.ErrEmptyName;
                return false;
            }

            int i = StaticData.Programs.MaxProgramNameLength;
            if (nameToTest.Length > i)
            {
                error = string.Format(Localizable.ErrLimitedToCharsX, i);
                return false;
            }
            if ( !_regexItemNameCheck.IsMatch( nameToTest ) )
            {
                error = Localizable.StrNameContainsInvalidCharacters;
                return false;
            }
            // The existing-name test is case-insensitive, so "main" is rejected when "MAIN" is
            // already on the controller, in known or unknown states.
            if (checkExisting && FindRemoteStateByName(nameToTest) != null)
            {
                error = Localizable.ErrProgramWithSuchNameExists;
                return false;
            }
            error = null;
            return true;
        }

        /// <summary>
        /// Searches RemoteStates first and only then UnknownRemoteStates, comparing names
        /// case-insensitively with the invariant culture; a known state wins when both lists hold
        /// the name, and null comes back when neither does.
        /// </summary>
        public RemoteStateBase FindRemoteStateByName(string name)
        {
            return RemoteStates.FirstOrDefault(
                (prs) =>
                    prs.ItemName.Equals(name, StringComparison.InvariantCultureIgnoreCase)) ??
                UnknownRemoteStates.FirstOrDefault(
                (prs) =>
                    prs.ItemName.Equals(name, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// A state matches when storage and name (case-insensitive) agree and either descriptor and
        /// type both agree or the item's descriptor is unknown, in which case any descriptor and
        /// type are accepted.
        /// </summary>
        private static RemoteStateBase FindItemIn(IEnumerable<RemoteStateBase> collection, IProjectItem p)
        {
            return collection.FirstOrDefault(
                prs =>
                    (((prs.Descriptor == p.Descriptor) && (prs.Type == p.Type)) || p.Descriptor.IsUnknown) &&
                        (prs.Storage == p.Storage) &&
                            prs.ItemName.Equals(p.ItemName, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Same known-before-unknown order as FindRemoteStateByName, but matched on storage,
        /// descriptor and type as well as name.
        /// </summary>
        public RemoteStateBase FindRemoteStateForItem(IProjectItem p)
        {
            return FindItemIn(RemoteStates, p) ?? FindItemIn(UnknownRemoteStates, p);
        }

        #endregion

        /// <summary>
        /// Editing is allowed whenever the controller's static data permits edits while programs
        /// run; otherwise, including when StaticData or Programs is null, only while nothing is
        /// running.
        /// </summary>
        public bool IsProgramEditEnabled
        {
            get
            {
                if ((StaticData != null) && (StaticData.Programs != null) && StaticData.Programs.CanEditWhenProgramsRunning) return true;

                return !HasProgramsRunning;
            }
        }

        /// <summary>
        /// Rescans RemoteStates on every read (UnknownRemoteStates are not checked) and stores the
        /// outcome in _hasProgramsRunning, the value NotifyProgramsRunningChanged compares against.
        /// </summary>
        public bool HasProgramsRunning
        {
            get
            {
                foreach (RemoteStateBase pr in RemoteStates)
                {
                    if (pr.IsRunning)
                    {
                        _hasProgramsRunning = true;
                        return true;
                    }
                }

                _hasProgramsRunning = false;

                return false;
            }
        }

        /// <summary>
        /// Raises both property notifications only when running differs from the value cached by
        /// the last read of HasProgramsRunning; the cache changes only when that getter runs.
        /// </summary>
        internal void NotifyProgramsRunningChanged(bool running)
        {
            if (running != _hasProgramsRunning)
            {
                NotifyPropertyChanged("IsProgramEditEnabled");
                NotifyPropertyChanged("HasProgramsRunning");
            }
        }

        /// <summary>
        /// Does nothing when not connected. With motionstop, SetWDOG(false) is sent before the
        /// halts and RAPIDSTOP in Enabled mode after them; each failing command throws with its own
        /// name in the message.
        /// </summary>
        public void HaltRunningPrograms(bool motionstop)
        {
            CancelableOperation.ExecuteInThread(
                (oc) =>
                {
                    if (IsConnected)
                    {
                        string actionProgram = motionstop
                            ? LocalResources.StringTable.StrStoppingProgramsAndMotion
                            : LocalResources.StringTable.StrStoppingPrograms;
                        CancelableOperation.Progress.LogMessage(actionProgram);

                        if (motionstop)
                        {
                            SetWDOG(false, oc);
                        }

                        if (!AMC.HALT.Execute(CommandQueue, oc))
                            throw new ApplicationException(
                                string.Format(LocalResources.StringTable.ErrControllerRunCommandXErrorY,
                                    "HALT", oc.Error.ErrorString));

                        //We Halt the tasks two times.(standard procedure)
                        if (!AMC.HALT.Execute(CommandQueue, oc))
                            throw new ApplicationException(
                                string.Format(LocalResources.StringTable.ErrControllerRunCommandXErrorY,
                                    "HALT", oc.Error.ErrorString));

                        if (motionstop)
                        {
                            if (!AMC.RAPIDSTOP.Execute(CommandQueue, AMC.RAPIDSTOP.Mode_t.Enabled, oc))
                                throw new ApplicationException(
                                   string.Format(LocalResources.StringTable.ErrControllerRunCommandXErrorY,
                                       "RAPIDSTOP", oc.Error.ErrorString));
                        }
                    }
                }, new SimpleCommunicationsContext(), _defaultUIDelay);
        }

        // halt: the running programs are halted; motion is stopped too only when motionstop says so.
        public void HaltRunningPrograms(bool halt, bool motionstop = false) { if (halt) HaltRunningPrograms(motionstop); }

        #region Program comparison

        /// <summary>
        /// Same comparison with progress feedback turned on.
        /// </summary>
        internal bool ProgramCRCCheck(IEnumerable<AMC.ProgramProtocol.ProgramEntry> itemsToCheck)
        {
            return ProgramCRCCheck(itemsToCheck, true);
        }

        /// <summary>
        /// Throws when StaticData is null. Returns true only when the controller reports SD-card
        /// support and at least one entry targets sdcardStorage; entries naming SD storage on a
        /// controller without that support give false.
        /// </summary>
        private bool IsSDCardStorageNeeded(IEnumerable<ProgramEntry> itemsToCheck)
        {
            if (StaticData == null)
                throw new ApplicationException(LocalResources.StringTable.ErrControllerNotConnectedInChannelMode);

            if (StaticData.Memory != null &&
                StaticData.Memory.SupportsSDMemoryCard)
                return itemsToCheck.Any(i => i.programStorage == ProgramStorage_t.sdcardStorage);
            return false;
        }

        internal bool ProgramCRCCheck(IEnumerable<AMC.ProgramProtocol.ProgramEntry> itemsToCheck, bool provideFeedback)
        {
            // Returns the connection's comparison result, which also sets each entry's success
            // flag.
            return CancelableOperation.ExecuteWithResultInThread(
                (oc) =>
                {
                    bool sdCard = IsSDCardStorageNeeded(itemsToCheck);
                    // A using on null is legal and disposes nothing, so the locker and folder
                    // changer exist only for SD-card work; disposal runs in reverse, progress
                    // helper first and locker last.
                    using (sdCard ? new mcLocker(this) : null)
                    using (sdCard ? new mcProjectItemsFolderChanger(this, oc) : null)
                    using (provideFeedback ? new ConnectionProgressHelper(Events, CancelableOperation.Progress) : null)
                        return _conn.ProgramComparePcAndController(itemsToCheck, oc);
                }, new SimpleCommunicationsContext(), 200
            );
        }

        /// <summary>
        /// Calls the connection directly on the caller's thread, with no worker thread or progress
        /// helper; the caller supplies the context.
        /// </summary>
        public bool GetProgramCRC(string programName, out ushort crc, ICommunicationsContext context)
        {
            return _conn.GetProgramCRC(programName, out crc, context);
        }

        #endregion

        #region Program transfer

        /// <summary>
        /// Returns false with context.error set on any failure that is not recovered by the retry.
        /// </summary>
        protected bool TransferToController_Internal(IEnumerable<ProgramEntry> itemList,
            TransferToControllerContext context)
        {
            // Cleared first so a reused context does not report an error from an earlier transfer.
            context.error = null;
            var errorHandler = context.errorHandler;

            return CancelableOperation.ExecuteWithResultInThread(
                (oc) =>
                {
                    // The helper is told whether any entry is an HMI type, and stays in scope for
                    // the whole transfer, sync-back included.
                    using (CreateFileTransferHelper(itemList.Any(i => i.programType.IsHMIType())))
                    {
                        bool sdCard = IsSDCardStorageNeeded(itemList);
                        using (sdCard ? new mcLocker(this) : null)
                        using (sdCard ? new mcProjectItemsFolderChanger(this, oc) : null)
                        using (new ConnectionProgressHelper(Events, CancelableOperation.Progress))
                        {
                            if (!_conn.TransferProgramToController(itemList, ControllerKeyType, ControllerKey, oc))
                            {
                                context.error = oc.Error;
                                // The query is lazy, so each enumeration (Any, the handler, the
                                // retry) rereads item.success at that moment.
                                var failedItems = from item in itemList
                                                  let success = item.success
                                                  where !success
                                                  select item;
                                // Without failed items, with the session ending, or with no
                                // handler, the first failure is final.
                                if (failedItems.Any() && !Solution.Instance.IsSessionEnding && errorHandler != null)
                                {
                                    // A true result from the handler asks for a single retry of
                                    // only the failed items; false ends with the first error kept.
                                    if (errorHandler(failedItems, context))
                                    {
                                        if (_conn.TransferProgramToController(failedItems, ControllerKeyType, ControllerKey, oc))
                                        {
                                            // A successful retry clears the error and carries on
                                            // to the sync-back step as if the first pass had
                                            // worked.
                                            context.error = null;
                                        }
                                        else
                                        {
                                            context.error = oc.Error;
                                            return false;
                                        }
                                    }
                                    else
                                        return false;
                                }
                                else return false;
                            }

                            if ((context.flags & TransferToControllerFlags.SyncBack) != 0)
                            {
                                // Copies of the entries are compared so the comparison's success
                                // flags do not overwrite those on the caller's list.
                                var transferredItemList = new List<ProgramEntry>(itemList.Select(pr => new ProgramEntry(pr)));

                                if (!_conn.ProgramComparePcAndController(transferredItemList, oc))
                                {
                                    context.error = oc.Error;
                                    return false; // error description in comparison code or in oc.Error 
                                }

                                // Entries whose controller copy does not match the PC copy after
                                // the upload.
                                var comparisonFailures = from pp in transferredItemList where !pp.success select pp;
                                if (comparisonFailures.Any())
                                {
                                    using (var tmpFiles = new FileCleanupList(true))
                                    {
                                        var filesToCompare = new List<ProgramEntry>();
                                        foreach (
                                            ProgramEntry pr in comparisonFailures)
                                        {
                                            // Each mismatch is read into a sibling file:
                                            // "C:\p\main.bas" becomes "C:\p\main.bas.tmp", keeping
                                            // CRC, name, type, storage and download type.
                                            ProgramEntry curr = new ProgramEntry(pr.fileName + ".tmp", pr.fileCRC,
                                                pr.programName, pr.programType, pr.programStorage, pr.programDownload);
                                            filesToCompare.Add(curr);
                                            // Registered with tmpFiles so the .tmp copies are
                                            // handled when the using block ends, whether the reads
                                            // worked or not.
                                            tmpFiles.Add(curr.fileName);
                                        }

                                        bool fileReadFailed = !_conn.TransferProgramFromController(filesToCompare, oc);
                                        foreach (ProgramEntry f in filesToCompare)
                                        {
                                            if (f.success)
                                            {
                                                try
                                                {
                                                    // Dropping the last four characters removes ".tmp"
                                                    // and gives back the PC path, which the copy then
                                                    // overwrites with the controller's version.
                                                    string newFileName = f.fileName.Substring(0, f.fileName.Length - 4);
                                                    File.Copy(f.fileName, newFileName, true);
                                                }
                                                catch (Exception ex)
                                                {
                                                    // A copy failure marks the whole sync as failed and
                                                    // records the message, but the loop carries on with
                                                    // the remaining files.
                                                    fileReadFailed = true;
                                                    oc.Error.Add(new MinoLinError(ex.Message));
                                                }
                                            }
                                        }

                                        if (fileReadFailed)
                                            context.error = oc.Error;
                                        return !fileReadFailed; // error description in file read code
                                    }
                                }
                            }

                            // Reached when the upload (or its retry) worked and either SyncBack is
                            // off or no file mismatched.
                            return true;
                        }
                    }
                }, new SimpleCommunicationsContext(), 200
            );
        }

        /// <summary>
        /// Thin pass-through to the shared upload path, with no CRC check or transfer scope.
        /// </summary>
        internal bool TransferToController(IEnumerable<ProgramEntry> itemList, TransferToControllerContext context)
        {
            return TransferToController_Internal(itemList, context);
        }

        /// <summary>
        /// Runs inside a BeginTransfer scope built from the SuppressHalt flag and the item's
        /// storage mask; throws ArgumentException when the item has no valid project.
        /// </summary>
        public bool TransferToController(IProjectItem item, TransferToControllerContext context)
        {
            using (BeginTransfer(null,
                (context.flags & TransferToControllerFlags.SuppressHalt) != TransferToControllerFlags.None,
                GetStorageMask(item.Storage)))
            {
                if ((item.Project == null) || !item.Project.IsProject)
                    throw new ArgumentException(LocalResources.StringTable.StrItemDoesNotRepresentAValidProject, "item");

                ProgramEntry[] pr = new ProgramEntry[]
                {
                    item.Descriptor.CreateProgramEntry(item)
                };

                bool skipTransfer = false;
                if ((context.flags & TransferToControllerFlags.CRCCheck) != 0)
                {
                    // Takes the first two bytes of the serialized CRC as an unsigned 16-bit value
                    // in machine byte order.
                    ushort pcCRC = BitConverter.ToUInt16(
                        item.Descriptor.GetSerializedItemCRC(item.DisplayName, null,
                            item.Project.GetItemFileAndPath(null)), 0);
                    // A PC CRC of zero never counts as a match, so such items are always sent;
                    // equal nonzero CRCs skip the transfer.
                    if (GetProgramCRC(item.DisplayName, out ushort crc) && (pcCRC != 0) && (pcCRC == crc))
                        skipTransfer = true;
                }

                // A skipped transfer also returns false and leaves FileNeedsUpload unchanged.
                if (skipTransfer || !TransferToController_Internal(pr, context))
                    return false;
                // Cleared only after a transfer that succeeded.
                item.FileNeedsUpload = false;
            }
            return true;
        }

        /// <summary>
        /// Sends the file as a tempFile entry with the remove download type to the given storage;
        /// failures throw from the overload below.
        /// </summary>
        public void TransferTmpFileToController(string pathSourceFile, string itemName, ProgramStorage_t dest)
        {
            TransferToController(pathSourceFile, itemName,
                ProgramType_t.tempFile, dest, ProgramDownloadType_t.remove);
        }

        /// <summary>
        /// The entry carries a CRC of 0, and with no flags and no error handler there is no retry
        /// and no sync-back; failure throws with context.error attached.
        /// </summary>
        public void TransferToController(string pathSourceFile, string itemName, ProgramType_t itemType, ProgramStorage_t dest, ProgramDownloadType_t downloadType)
        {
            ProgramEntry[] pr = new ProgramEntry[]
            {
                new ProgramEntry(pathSourceFile, 0, itemName, itemType, dest, downloadType)
            };

            TransferToControllerContext context = new TransferToControllerContext(TransferToControllerFlags.None, null);
            if (!TransferToController_Internal(pr, context))
                throw new TransferToControllerException(Localizable.StrCannotUploadFileToTheController, context.error);
        }

        /// <summary>
        /// Same as TransferToController, except that SyncBack makes mismatching files on the
        /// PC be replaced by the controller's copies.
        /// </summary>
        public void TransferToControllerAndSync(string pathSourceFile, string itemName, ProgramType_t itemType, ProgramStorage_t dest, ProgramDownloadType_t downloadType)
        {
            ProgramEntry[] pr = new ProgramEntry[]
            {
                new ProgramEntry(pathSourceFile, 0, itemName, itemType, dest, downloadType)
            };

            // No error handler is given, so failed items are not retried before the sync-back
            // compare.
            TransferToControllerContext context = new TransferToControllerContext(
                TransferToControllerFlags.SyncBack, null);
            if (!TransferToController_Internal(pr, context))
                throw new TransferToControllerException(Localizable.StrCannotUploadFileToTheController, context.error);
        }


        /// <summary>
        /// Same SD-card locking and progress routing as the CRC check; returns the connection's
        /// result and leaves per-entry outcomes in each entry's success flag.
        /// </summary>
        internal bool TransferFromController(IEnumerable<ProgramEntry> itemList)
        {
            return CancelableOperation.ExecuteWithResultInThread(
                (oc) =>
                {
                    bool sdCard = IsSDCardStorageNeeded(itemList);
                    using (sdCard ? new mcLocker(this) : null)
                    using (sdCard ? new mcProjectItemsFolderChanger(this, oc) : null)
                    using (new ConnectionProgressHelper(Events, CancelableOperation.Progress))
                        return _conn.TransferProgramFromController(itemList, oc);
                }, new SimpleCommunicationsContext(), 200
            );
        }

        /// <summary>
        /// Builds the single entry from the item's descriptor and returns false on failure rather
        /// than throwing.
        /// </summary>
        public bool TransferFromController(IProjectItem item)
        {
            ProgramEntry[] pr = new ProgramEntry[]
            {
                item.Descriptor.CreateProgramEntry(item)
            };

            return TransferFromController(pr);
        }

        /// <summary>
        /// Throws ApplicationException when the read fails instead of returning false.
        /// </summary>
        public void TransferFromController(string pathTargetFile, string itemName, ProgramType_t itemType, ProgramStorage_t source)
        {
            ProgramEntry[] pr = new ProgramEntry[] { new ProgramEntry(pathTargetFile, itemName, itemType, source) };
            if (!TransferFromController(pr))
                throw new ApplicationException(LocalResources.StringTable.ErrProgramReadFromControllerFailed);
        }

        #endregion

        #region Autoruns and Encryption

        /// <summary>
        /// Sends RUNTYPE with true and the process number; the local AutorunProcess and IsAutorun
        /// values are set only after the command succeeds, since a failure throws first.
        /// </summary>
        public void SetAutorun(IRunnableItem prs, int process)
        {
            CancelableOperation.ExecuteInThread(
                (oc) =>
                {
                    CancelableOperation.Progress.LogMessage(string.Format(LocalResources.StringTable.MsgSettingPowerUpSettingsForX, prs.DisplayName));

                    if (!AMC.RUNTYPE.Execute(CommandQueue, prs.ItemName, true, process, oc))
                        throw new ApplicationException(
                            string.Format(LocalResources.StringTable.ErrControllerRunCommandXErrorY, "RUNTYPE", oc.Error.ErrorString));

                    prs.AutorunProcess = process;
                    prs.IsAutorun = true;
                }, new SimpleCommunicationsContext(), 200
            );
        }

        /// <summary>
        /// Sends RUNTYPE with false and process 0; only IsAutorun is cleared locally,
        /// AutorunProcess keeps its last value.
        /// </summary>
        public void ClearAutorun(IRunnableItem prs)
        {
            CancelableOperation.ExecuteInThread(
                (oc) =>
                {
                    CancelableOperation.Progress.LogMessage(string.Format(LocalResources.StringTable.MsgSettingPowerUpSettingsForX, prs.DisplayName));

                    if (!AMC.RUNTYPE.Execute(CommandQueue, prs.ItemName, false, 0, oc))
                        throw new ApplicationException(
                            string.Format(LocalResources.StringTable.ErrControllerRunCommandXErrorY, "RUNTYPE", oc.Error.ErrorString));

                    prs.IsAutorun = false;
                }, new SimpleCommunicationsContext(), 200
            );
        }

        /// <summary>
        /// Sends the AUTORUN command after logging a progress message; a failure throws with the
        /// command name.
        /// </summary>
        internal void RunAutorun()
        {
            CancelableOperation.ExecuteInThread(
                (oc) =>
                {
                    CancelableOperation.Progress.LogMessage(LocalResources.StringTable.StrRunningPowerUpPrograms);

                    if (!AMC.AUTORUN.Execute(CommandQueue, oc))
                        throw new ApplicationException(
                            string.Format(LocalResources.StringTable.ErrControllerRunCommandXErrorY, "AUTORUN", oc.Error.ErrorString));
                }, new SimpleCommunicationsContext(), 200
            );
        }

        /// <summary>
        /// Sends the key type, fec and security code in one PROJECT_ENCRYPTION call; a failure
        /// throws with "SET_ENCRYPTION_KEY" and the context's error text.
        /// </summary>
        public void SetSecurityCode(string securityCode, string fec, AMC.PROJECT_ENCRYPTION.KeyType_t keyType)
        {
            CancelableOperation.ExecuteInThread(
                (oc) =>
                {
                    CancelableOperation.Progress.LogMessage(LocalResources.StringTable.MsgSettingSecurityCode);

                    if( !AMC.PROJECT_ENCRYPTION.ExecuteSetEncryptionKey( CommandQueue , keyType , fec , securityCode , oc ) )
                        throw new ApplicationException(
                            string.Format( LocalResources.StringTable.ErrControllerRunCommandXErrorY , "SET_ENCRYPTION_KEY" , oc.Error.ErrorString ) );
                }, new SimpleCommunicationsContext(), 200
            );
        }
        #endregion
    }
}
