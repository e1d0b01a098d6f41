/*
 * Sends compile, debug, listing, process and breakpoint commands to the controller through
 * CommandQueue, and mirrors the replies into local remote-state items, running processes and
 * breakpoints. Controller calls run inside CancelableOperation helpers, and results come back
 * through variables the worker lambdas capture. Debug commands first raise the apply-code-changes
 * notification on the program, then go through ExecuteDebugCommand, which raises starting, failed
 * or started events around the action. The program-list refresh is guarded by
 * _isUpdatingProgramList, and it rebuilds RemoteStates for internal memory and the SD card.
 * CompileProgram and the internal listing both finish by calling UpdateProcesses, which matches
 * controller processes to items by program name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Threading;
using System.Xml.Serialization;

using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.ErrorContext;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.MotionPerfect
{
    /// <summary>Main view model class for the controller.</summary>
    public partial class Controller : NotifyPropertyChangedBase, IController, IGroupManager
    {
        #region IController interface and related

        /// <summary>
        /// Acts only on a ProgramRemoteState; any other implementation returns null without sending
        /// anything. A compile or link error found in the controller's reply is stored on the item
        /// and returned. Any other command failure is thrown instead.
        /// </summary>
        public MinoLinError CompileProgram(IProjectItemRemoteState prs_)
        {
            // Stays null unless the worker sets it from GetCompileOrLinkError; the branches after
            // the call read this captured value.
            MinoLinError compileError = null;

            if (prs_ is ProgramRemoteState prs)
            {
                // The notification goes out before any controller command, so its handlers run
                // ahead of SELECT and COMPILE.
                prs.RaiseNotifyApplyCodeChangesEvent(this);

                if (Properties.Settings.Default.ShowCompileResults)
                    MainWindow.OpenToolWindow("tool_CompileCheckControl", false);

                CancelableOperation.ExecuteInThread(oc =>
                {
                    CancelableOperation.Progress.LogMessage(string.Format(LocalResources.StringTable.StrCompiling_0_, prs.DisplayName));

                    // COMPILE takes no program name, so SELECT must succeed first to choose which
                    // program it acts on.
                    if (!SELECT.Execute(CommandQueue, prs.ItemName, oc))
                        throw new ApplicationException(string.Format(LocalResources.StringTable.ErrCannotSelectProgramErrorX, oc.Error.ErrorString));

                    var wasCompileSuccessful = COMPILE.Execute(CommandQueue, oc);
                    compileError = GetCompileOrLinkError(oc.Error);

                    // A failed compile that carries a recognised compile or link error is reported
                    // through the return value. A failed compile without one throws with the raw
                    // controller error string.
                    if (!wasCompileSuccessful && compileError == null)
                        throw new ApplicationException(oc.Error.ErrorString);
                }, new SimpleCommunicationsContext(), _defaultUIDelay);

                // On success the stored error is cleared with null and the process list is
                // refreshed.
                if (compileError == null)
                {
                    SetCompileError(prs, null);

                    UpdateProcesses();
                }
                else
                {
                    SetCompileError(prs, compileError);
                }
            }

            return compileError;
        }

        /// <summary>
        /// Builds event arguments with line -1 and a null module as defaults, then runs the action
        /// off the UI thread. An exception raises the failed event and is thrown again; a normal
        /// return sets the Started stage and raises ProgramDebugCommandExecution. When prs is null
        /// no events are raised, but the action still runs.
        /// </summary>
        private void ExecuteDebugCommand(IProjectItemRemoteState prs, DebugProgramCommandID command, int process, Action<ICommunicationsContext> action)
        {
            var eventArgs = new ProgramDebugCommandExecutionEventArgs
            {
                CommandID = command,
                ProcessID = process,
                CurrentLine = -1,
                CurrentModule = null
            };

            if (prs != null)
            {
                // The step position comes from the tracked RunningProcess; when FindProcess
                // returns null, listeners see line -1 and a null module.
                var runningProcess = FindProcess(process);
                if (runningProcess != null)
                {
                    eventArgs.CurrentLine = runningProcess.StepLine;
                    eventArgs.CurrentModule = runningProcess.StepModule;
                }
            }

            if (prs != null)
                eventArgs.RaiseCommandStarting(prs);

            try
            {
                CancelableOperation.ExecuteInThread(action, new SimpleCommunicationsContext(), _defaultUIDelay);
            }
            catch (Exception ex)
            {
                if (prs != null)
                    eventArgs.RaiseCommandFailed(prs);

                // Thrown again after the failed event, so the caller still sees the exception from
                // the action.
                throw ex.PreserveStack();
            }

            if (prs != null)
            {
                // Reached only when the action returned without throwing.
                eventArgs.CommandStage = DebugProgramCommandStage.Started;
                prs.RaiseProgramDebugCommandExecution(eventArgs);
            }
        }

        /// <summary>
        /// Uses the program's ProcessAffinity; other item types pass -1, which picks the name-only
        /// STEPLINE form whenever -1 is below StaticData.Programs.FirstProcessIndex.
        /// </summary>
        public void StepProgram(IProjectItemRemoteState prs)
        {
            if (prs is ProgramRemoteState _prs)
                StepProgram(prs, _prs.ProcessAffinity);
            else
                StepProgram(prs, -1);
        }

        public void StepProgram(IProjectItemRemoteState prs, int process)
        {
            var _prs = prs as ProgramRemoteState;
            _prs?.RaiseNotifyApplyCodeChangesEvent(this);

            ExecuteDebugCommand(prs, DebugProgramCommandID.Step, process, oc =>
            {
                // Numbers at or above FirstProcessIndex address one process. Lower values send
                // STEPLINE with the program name alone.
                var success = (process >= StaticData.Programs.FirstProcessIndex)
                    ? ProcessCommand<STEPLINE>.Execute(CommandQueue, prs.ItemName, process, oc)
                    : ProcessCommand<STEPLINE>.Execute(CommandQueue, prs.ItemName, oc);

                // Runs whether or not the step succeeded, so the stored error always reflects this
                // reply and a null result clears an older error.
                if (_prs != null)
                    SetCompileError(_prs, GetCompileOrLinkError(oc.Error));

                if (!success)
                    throw new ApplicationException(oc.Error.ErrorString);
            });
        }

        /// <summary>
        /// Unlike StepProgram, always sends the process number, with no name-only fallback.
        /// </summary>
        internal void ProgramStepInto(ProgramRemoteState prs, int process)
        {
            prs.RaiseNotifyApplyCodeChangesEvent(this);

            ExecuteDebugCommand(prs, DebugProgramCommandID.StepInto, process, oc =>
            {
                var success = ProcessCommand<STEPINTO>.Execute(CommandQueue, prs.ItemName, process, oc);

                SetCompileError(prs, GetCompileOrLinkError(oc.Error));

                if (!success)
                    throw new ApplicationException(oc.Error.ErrorString);
            });
        }

        /// <summary>
        /// Sends TRON with the same process-number rule as StepProgram. It does not raise the
        /// apply-code-changes notification and leaves the stored compile error unchanged.
        /// </summary>
        internal void ProgramPause(ProgramRemoteState prs, int process)
        {
            ExecuteDebugCommand(prs, DebugProgramCommandID.Step, process, oc =>
            {
                var success = (process >= StaticData.Programs.FirstProcessIndex)
                    ? ProcessCommand<TRON>.Execute(CommandQueue, prs.ItemName, process, oc)
                    : ProcessCommand<TRON>.Execute(CommandQueue, prs.ItemName, oc);

                if (!success)
                    throw new ApplicationException(oc.Error.ErrorString);
            });
        }

        /// <summary>
        /// Moves the execution point of a process to line. SETLINE.ExecuteSetNextLine is given the
        /// process number, not the program name.
        /// </summary>
        internal void ProgramSetNextLine(ProgramRemoteState prs, int process, int line)
        {
            prs.RaiseNotifyApplyCodeChangesEvent(this);

            ExecuteDebugCommand(prs, DebugProgramCommandID.SetLine, process, oc =>
            {
                var success = SETLINE.ExecuteSetNextLine(CommandQueue, process, line, oc);

                SetCompileError(prs, GetCompileOrLinkError(oc.Error));

                if (!success)
                    throw new ApplicationException(oc.Error.ErrorString);
            });
        }

        /// <summary>
        /// Starts program by name at line. No process number is passed, so -1 goes to
        /// ExecuteDebugCommand, and the event keeps line -1 unless FindProcess(-1) finds a process.
        /// </summary>
        internal void ProgramStartAtLine(ProgramRemoteState prs, string program, int line)
        {
            prs.RaiseNotifyApplyCodeChangesEvent(this);

            ExecuteDebugCommand(prs, DebugProgramCommandID.SetLine, -1, oc =>
            {
                var success = SETLINE.ExecuteStartFromLine(CommandQueue, program, line, oc);

                SetCompileError(prs, GetCompileOrLinkError(oc.Error));

                if (!success)
                    throw new ApplicationException(oc.Error.ErrorString);
            });
        }

        /// <summary>
        /// Sends TROFF for the process and skips the apply-code-changes notification and
        /// compile-error update that stepping does.
        /// </summary>
        public void ProgramContinueRun(IProjectItemRemoteState prs, int process)
        {
            ExecuteDebugCommand(prs, DebugProgramCommandID.Run, process, oc =>
            {
                var success = ProcessCommand<TROFF>.Execute(CommandQueue, prs.ItemName, process, oc);

                if (!success)
                    throw new ApplicationException(oc.Error.ErrorString);

            });
        }

        /// <summary>
        /// Refreshes both storages.
        /// </summary>
        public void UpdateControllerProgramList()
        {
            UpdateControllerProgramList(StorageMask.internalStorage | StorageMask.sdcardStorage);
        }

        /// <summary>
        /// Rebuilds the local item list from the controller for the storages selected in mask. It
        /// returns at once while channel mode is exiting. CompareExchange moves the flag from 0 to
        /// 1 atomically, so a second caller that finds 1 returns without waiting for the running
        /// update.
        /// </summary>
        public void UpdateControllerProgramList(StorageMask mask)
        {
            if (_controllerIsExitingChannelMode) return;

            if (Interlocked.CompareExchange(ref _isUpdatingProgramList, 1, 0) != 0) return;

            try
            {
                // Holds every item seen in this pass, plus the items of any storage not refreshed;
                // items in RemoteStates missing from it are removed at the end.
                var itemsToLeave = new List<RemoteStateBase>();

                ClearRemoteItemsCore(true, mask);

                // For example, a mask of sdcardStorage alone skips this block, and the else branch
                // keeps all internal items.
                if ((mask & StorageMask.internalStorage) == StorageMask.internalStorage)
                {
                    // Listeners are told about corruption, then the directory is queried again.
                    // The update aborts only if that second query still reports corruption; the
                    // finally block still resets the flag.
                    if (IsDirectoryCorrupt())
                        RaiseControllerDirectoryCorrupted();

                    if (IsDirectoryCorrupt())
                    {
                        throw new ApplicationException(LocalResources.StringTable.StrDirectoryCorrupt);
                    }
                    {
                        // Picks the richest listing format the controller supports:
                        // ExtendedAutoRunMcConfig first, then ExtendedAutoRun, then Extended. The
                        // same mode is passed to ParseDirResponse so it reads the reply in that
                        // format.
                        var dirMode = DIR.Extended;
                        if (this.SupportsFeature("DIR_Mode_ExtendedAutoRunMcConfig"))
                        {
                            dirMode = DIR.ExtendedAutoRunMcConfig;
                        }
                        else if (this.SupportsFeature("DIR_Mode_ExtentedAutoRun"))
                        {
                            dirMode = DIR.ExtendedAutoRun;
                        }
                        string response = null;
                        CancelableOperation.ExecuteInThread(oc =>
                        {
                            if (!DIR.Execute(CommandQueue, dirMode, out response, oc))
                                throw new ApplicationException(string.Format(LocalResources.StringTable.ErrGetProgramNamesErrorX, oc.Error.ErrorString));
                        }, new SimpleCommunicationsContext(), 1000);

                        // The callback runs once per directory entry. The parser also reports
                        // through isModifiedMC_CONFIG, which is copied to IsModifiedMC_CONFIG
                        // after parsing.
                        ParseDirResponse(response, (name, type, codeSize, compiledSize, autorunProcess, isEditable, isAutorun) =>
                        {
                            // When the registry has no descriptor for this name and type, the
                            // unknown descriptor for the type is used.
                            var productDescriptor = RegistryProjectItemDescriptors.FindDescriptor(name, type, ProgramStorage_t.Internal) ??
                                                    UnknownProjectItemDescriptor.Instance(type) as IProjectItemDescriptor;

                            // Supported types reuse an existing entry matched by name regardless
                            // of case, so "Main" matches "MAIN". An entry with that name that is
                            // not a ProgramRemoteState, or that has a different type, is removed
                            // and recreated.
                            if (RegistryProjectItemDescriptors.IsSupportedType(type, this))
                            {
                                var _prs = RemoteStates.FirstOrDefault(prs_ => prs_.ItemName.Equals(name, StringComparison.InvariantCultureIgnoreCase));
                                var prs = _prs as ProgramRemoteState;

                                var mustAddToRemoteStates = false;

                                if (prs == null || (prs.Type != type))
                                {
                                    if (_prs != null)
                                        RemoveItemCore(_prs);

                                    prs = RemoteStateBase.CreateRemoteState(this, name, productDescriptor,ProgramStorage_t.Internal) as ProgramRemoteState;
                                    
                                    mustAddToRemoteStates = true;
                                }

                                itemsToLeave.Add(prs);

                                // Sizes and autorun flags are refreshed on every pass, for reused
                                // and new entries alike; a new entry is added only after they are
                                // set.
                                prs.CodeSize = codeSize;
                                prs.CompiledSize = compiledSize;
                                prs.AutorunProcess = autorunProcess;
                                prs.IsAutorun = isAutorun;
                                prs.IsEditable = isEditable;

                                if (mustAddToRemoteStates)
                                    AddItemCore(prs);
                            }
                            else
                            {
                                // Unsupported types go to the unknown list: any earlier unknown
                                // entry with this name is removed and a fresh one is created on
                                // each pass.
                                var rs = _unknownRemoteStates.FirstOrDefault(us => us.ItemName.Equals(name, StringComparison.InvariantCultureIgnoreCase));
                                if (rs != null)
                                    RemoveItemCore(rs);

                                var unknown = RemoteStateBase.CreateRemoteState(this, name, productDescriptor, ProgramStorage_t.Internal) as RemoteStateInternal;
                                unknown.CodeSize = codeSize;

                                AddItemCore(unknown, true);
                            }

                        }, out bool isModifiedMC_CONFIG, dirMode);

                        IsModifiedMC_CONFIG = isModifiedMC_CONFIG;
                    }

                    // Runs after the listing because UpdateProcesses resolves running programs by
                    // name against RemoteStates.
                    UpdateProcesses();
                }
                else
                {
                    // keep these items
                    itemsToLeave.AddRange(RemoteStates.Where(rs => rs.Storage == ProgramStorage_t.Internal));
                }

                if ((mask & StorageMask.sdcardStorage) == StorageMask.sdcardStorage)
                {
                    // The SD card is listed only when StaticData exists, reports SD support and
                    // the card is present; the null-conditional skips the listing when StaticData
                    // is null.
                    if ((StaticData?.Memory.SupportsSDMemoryCard == true) && IsSDCardPresent)
                    {
                        try
                        {
                            string mcFilesContents = null;

                            CancelableOperation.ExecuteInThread(oc =>
                            {
                                // Both helpers wrap FILE.ExecuteDIR in using blocks, so they are
                                // disposed in reverse order even when the listing throws.
                                using (new mcLocker(this))
                                using (new mcProjectItemsFolderChanger(this, oc))
                                {
                                    if (!FILE.ExecuteDIR(CommandQueue, out mcFilesContents, oc))
                                        throw new ApplicationException(LocalResources.StringTable.StrFailedToGetTheItemsListOnSDCard);
                                }
                            }, new SimpleCommunicationsContext(), _defaultUIDelay);

                            if (!string.IsNullOrEmpty(mcFilesContents))
                            {
                                // Carriage returns become newlines so every line of the reply ends
                                // in \n; a "\r\n" pair becomes two newlines.
                                mcFilesContents = mcFilesContents.Replace('\r', '\n');

                                for (var m = matchFilesOnSD.Match(mcFilesContents); m.Success; m = m.NextMatch())
                                {
                                    var name = m.Groups["fn"].Value;
                                    // A size that Int64.Parse rejects throws, and the catch below
                                    // turns it into the memory-card message; files after it are
                                    // not reached in this pass.
                                    var size = Int64.Parse(m.Groups["fs"].Value);

                                    var productDescriptor = (RegistryProjectItemDescriptors.GetDescriptorByExtension(Path.GetExtension(name)) as IProjectItemDescriptor)
                                                            ?? UnknownProjectItemDescriptor.Instance(ProgramType_t.invalid);

                                    name = productDescriptor.GetItemName(name);

                                    // Only non-runnable project-item types become SD items.
                                    // Runnable or unrecognised files go to the unknown list.
                                    if (productDescriptor.IsProjectItemType() && !productDescriptor.Type.IsRunnableType())
                                    {
                                        var _prs = RemoteStates.FirstOrDefault(rs_ => rs_.ItemName.Equals(name, StringComparison.InvariantCultureIgnoreCase));
                                        var prs = _prs as RemoteStateSDCard;

                                        // An existing entry is reused only if it is already an SD
                                        // item; a same-named entry of another kind is removed
                                        // first.
                                        if (prs == null)
                                        {
                                            if (_prs != null)
                                                RemoveItemCore(_prs);

                                            prs = RemoteStateBase.CreateRemoteState(this, name, productDescriptor, ProgramStorage_t.sdcardStorage, size) as RemoteStateSDCard;

                                            AddItemCore(prs);
                                        }

                                        itemsToLeave.Add(prs);
                                    }
                                    else
                                    {
                                        var rs = _unknownRemoteStates.FirstOrDefault(us => us.ItemName.Equals(name, StringComparison.InvariantCultureIgnoreCase));
                                        if (rs != null)
                                            RemoveItemCore(rs);

                                        AddItemCore(RemoteStateBase.CreateRemoteState(this, name, productDescriptor, ProgramStorage_t.sdcardStorage, size), true);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // An SD failure does not abort the update. The message is shown in the
                            // UI context, and the removal step still runs, so SD entries not
                            // reached in this pass are dropped.
                            MainWindow.Window.ExecuteInUIContext(() =>
                            {
                                MPMessageBox.Show(MPMessageBox.Outlook.Critical, MainWindow.Window, LocalResources.StringTable.StrErrorAccessingMemoryCard, string.Format(LocalResources.StringTable.StrThereWasAnErrorAccessingMemoryCard_0_, ex.Message), true);
                            });
                        }
                    }
                }
                else
                {
                    // keep sd card
                    itemsToLeave.AddRange(RemoteStates.Where(rs => rs.Storage == ProgramStorage_t.sdcardStorage));
                }

                // remieves from SD card and internal memory, since these were lost
                foreach (var item in RemoteStates.Except(itemsToLeave).ToArray())
                    RemoveItemCore(item);
            }
            finally
            {
                // Released in the finally block, so a thrown exception such as a corrupt directory
                // does not block later updates.
                Interlocked.Exchange(ref _isUpdatingProgramList, 0);

                // Raised on every exit from the try block, including exceptions, but not on the
                // two early returns before it.
                NotifyPropertyChanged(nameof(SdProjectItemsCount));
                NotifyPropertyChanged(nameof(SdUnsupportedItemsCount));
                NotifyPropertyChanged(nameof(InternalAllItemsCount));
                NotifyPropertyChanged(nameof(InternalProjectItemsCount));
                NotifyPropertyChanged(nameof(InternalHiddenItemsCount));
                NotifyPropertyChanged(nameof(InternalTempItemsCount));
                NotifyPropertyChanged(nameof(InternalUnsupportedItemsCount));
            }
        }

        /// <summary>
        /// Throws when the EDPROG query itself fails, which is kept apart from a successful query
        /// that reports corruption.
        /// </summary>
        private bool IsDirectoryCorrupt()
        {
            var corrupt = CancelableOperation.ExecuteWithResultInThread(oc =>
            {
                if (!EDPROG.ExecuteIsDirectoryCorrupt(CommandQueue, out var c, oc))
                    throw new ApplicationException(string.Format(LocalResources.StringTable.ErrGetProgramNamesErrorX, oc.Error.ErrorString));

                return c;
            }, new SimpleCommunicationsContext(), 1000);

            return corrupt;
        }

        /// <summary>
        /// Gates UpdateSDCardPresence; when false, no detection is sent.
        /// </summary>
        public bool EnableSDCardCheck
        {
            get => _enableSDCardCheck;
            set => _enableSDCardCheck = value;
        }

        /// <summary>
        /// Returns true only when presence changed. With the check disabled it returns false and
        /// leaves IsSDCardPresent untouched. Without SD support, detection is skipped and presence
        /// becomes false, so a card previously marked present yields true.
        /// </summary>
        public bool UpdateSDCardPresence(ICommunicationsContext context, bool resetSDCardError)
        {
            if (resetSDCardError)
                ClearSDCardError();

            if (EnableSDCardCheck)
            {
                var isSDCardPresent = false;
                // The old value is read before the property setter below changes it.
                var isSDCardPresentOld = _isSDCardPresent;

                if (StaticData.Memory.SupportsSDMemoryCard && !FILE.ExecuteDETECT(CommandQueue, out isSDCardPresent, context))
                    throw new ApplicationException(LocalResources.StringTable.StrFailedToDetectSDCardPresence);

                IsSDCardPresent = isSDCardPresent;
                return isSDCardPresentOld != isSDCardPresent;
            }

            return false;
        }

        /// <summary>
        /// Maps the requested property to a PROCESS variant: CPU_TIME_AND_PERCENTAGE uses X,
        /// CPU_TIME_PERCENTAGE_AND_CORE uses X1, MODULE_NAME uses X2, and any other value sends the
        /// plain command. It runs on the caller's context and throws with that context's error.
        /// </summary>
        public List<PROCESS.ProcessEntry> GetProcessList(ICommunicationsContext context, PROCESS.ProcessEntry.ExtendedProperty propertiesToUpdate)
        {
            List<PROCESS.ProcessEntry> processes = null;

            if (propertiesToUpdate == PROCESS.ProcessEntry.ExtendedProperty.CPU_TIME_AND_PERCENTAGE)
            {
                if (!PROCESS.ExecuteExtended(CommandQueue, out processes, context, PROCESS.X))
                    throw new ApplicationException(string.Format(LocalResources.StringTable.ErrGetProcessListErrorX, context.Error.ErrorString));
            }
            else if (propertiesToUpdate == PROCESS.ProcessEntry.ExtendedProperty.CPU_TIME_PERCENTAGE_AND_CORE)
            {
                if (!PROCESS.ExecuteExtended(CommandQueue, out processes, context, PROCESS.X1))
                    throw new ApplicationException(string.Format(LocalResources.StringTable.ErrGetProcessListErrorX, context.Error.ErrorString));
            }
            else if (propertiesToUpdate == PROCESS.ProcessEntry.ExtendedProperty.MODULE_NAME)
            {
                if (!PROCESS.ExecuteExtended(CommandQueue, out processes, context, PROCESS.X2))
                    throw new ApplicationException(string.Format(LocalResources.StringTable.ErrGetProcessListErrorX, context.Error.ErrorString));
            }
            else
            {
                if (!PROCESS.Execute(CommandQueue, out processes, context))
                    throw new ApplicationException(string.Format(LocalResources.StringTable.ErrGetProcessListErrorX, context.Error.ErrorString));
            }

            return processes;
        }

        /// <summary>
        /// Fetches the list off the UI thread, then applies it in the UI context. Module names are
        /// requested only when the controller supports X2; otherwise the plain list is used.
        /// </summary>
        public void UpdateProcesses()
        {
            var processes = CancelableOperation.ExecuteWithResultInThread(
                oc => GetProcessList(oc, this.SupportsFeature("PROCESS_X2_Supported")
                    ? PROCESS.ProcessEntry.ExtendedProperty.MODULE_NAME
                    : PROCESS.ProcessEntry.ExtendedProperty.NONE), new SimpleCommunicationsContext(), _defaultUIDelay);

            // update local objects, raise ui events
            CancelableOperation.ExecuteInUIContext(ui =>
            {
                foreach (var p in processes)
                {
                    // Entries without a program name are not applied, yet they still count in the
                    // removal check below, which searches the full list.
                    if (!string.IsNullOrEmpty(p.programName))
                    {
                        // Paused, sleeping and suspended all count as paused; only Errorstopped
                        // counts as an error; any other status is neither.
                        var isPausedState = p.processStatus == PROCESS.ProcessEntry.ProcessStatus.PAUSED ||
                                            p.processStatus == PROCESS.ProcessEntry.ProcessStatus.SLEEPING ||
                                            p.processStatus == PROCESS.ProcessEntry.ProcessStatus.SUSPENDED;

                        var isErrorState = p.processStatus == PROCESS.ProcessEntry.ProcessStatus.Errorstopped;

                        var runningProcess = FindProcess(p.processNumber);
                        if (runningProcess != null)
                        {
                            runningProcess.UpdateProcessState(isErrorState, isPausedState, p.programLineNumber, p.moduleName);
                        }
                        else
                        {
                            // A new RunningProcess is created only when the program name resolves
                            // to a ProgramRemoteState; processes of other items are not tracked.
                            if (FindRemoteStateByName(p.programName) is ProgramRemoteState prs)
                            {
                                runningProcess = new RunningProcess(prs, p.processNumber, isPausedState, isErrorState, p.programLineNumber, p.moduleName);

                                AddProcess(runningProcess);
                            }
                        }

                        if (runningProcess != null)
                            UpdateProcessModules(p.moduleName, runningProcess);
                    }
                }

                // A tracked process whose number no longer appears in the controller list is
                // removed.
                foreach (RunningProcess pp in EnumerateProcessesFor(null))
                {
                    if (processes.FirstOrDefault(p => p.processNumber == pp.ProcessID) == null)
                        RemoveProcess(pp);
                }

                // Raised once after all adds and removals.
                NotifyPropertyChanged(nameof(HasProgramsRunning));
            }, _defaultUIDelay);
        }

        /// <summary>
        /// Replaces the local breakpoints with the controller's list and marks each new
        /// ProgramBreakpoint with true. The list is cleared only after the controller call returns.
        /// </summary>
        public void ReadBreakpointsFromController(Program p)
        {
            List<BREAK.BreakPoint> breakPoints = null;

            CancelableOperation.ExecuteInThread(oc =>
            {
                if (!BREAK.ExecuteList(CommandQueue, p.ItemName, out breakPoints, oc))
                    throw new ApplicationException(oc.Error.ErrorString);
            }, new SimpleCommunicationsContext(), 200);

            // update ui items
            p.Breakpoints.Clear();
            foreach (var br in breakPoints)
                p.Breakpoints.Add(new ProgramBreakpoint(p, br.lineNumber, true));
        }

        /// <summary>
        /// Skips encrypted items. Otherwise it clears the controller's list, then adds each enabled
        /// local breakpoint, so disabled ones remain only locally.
        /// </summary>
        public void SynchBreakpointsWithController(Program p)
        {
            if (p.IsItemEncrypted)
                return;

            CancelableOperation.ExecuteInThread(oc =>
                {
                    if (!BREAK.ExecuteReset(CommandQueue, p.ItemName, oc))
                        throw new ApplicationException(oc.Error.ErrorString);

                    foreach (var b in p.Breakpoints)
                    {
                        // Only the last breakpoint's error is set to show a message; earlier ones
                        // are ignored by the context. If the last breakpoint is disabled, no add
                        // shows a message.
                        oc.ErrorHandlingPolicy = b == p.Breakpoints.Last() ? HandlePolicy.ShowMessage : HandlePolicy.Ignore;

                        // The policy affects only how the context reports the error: a failed add
                        // still throws and stops the loop.
                        if (b.IsBkpEnabled && !BREAK.ExecuteAdd(CommandQueue, p.ItemName, Convert.ToInt32(b.Line), out var value, oc))
                            throw new ApplicationException(oc.Error.ErrorString);
                    }
                },
                new SimpleCommunicationsContext(), 200);
        }

        /// <summary>
        /// Raised by SetBreakpoint once the controller has accepted the breakpoint.
        /// </summary>
        public event BreakpointEventDelegate BreakpointEdit;

        public void SetBreakpoint(Program p, int line)
        {
            int actualLine = line;

            CancelableOperation.ExecuteInThread(oc =>
            {
                if (!BREAK.ExecuteAdd(CommandQueue, p.ItemName, line, out actualLine, oc))
                    throw new ApplicationException(oc.Error.ErrorString);
            }, new SimpleCommunicationsContext(), _defaultUIDelay);

            BreakpointEdit?.Invoke(new BreakpointEventArgs(p, actualLine, BreakpointEventArgs.Action.Set));
        }

        #endregion
    }
}
