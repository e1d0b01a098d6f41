/*
 * Tracks the program items held on the motion controller and the processes running them. Compile
 * and link errors from RUN are turned into per-item error state and a CompileStateChanged event.
 * Create, copy, rename and bulk-remove commands run on worker threads inside a TransferLock from
 * BeginTransfer. The two remote-state collections are changed here only inside actions passed to
 * CancelableOperation.ExecuteInUIContext. Program state events drive a RunningProcess list:
 * processes are created from a PROCESS query on Start, given extra modules on Update and Stop, and
 * removed or re-checked on End, sometimes after a delay.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.ErrorContext;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    public partial class Controller :
        Jalvador.BaseLib.NotifyPropertyChangedBase,
        Jalvador.SharedLibrary.IController,
        Jalvador.SharedLibrary.IGroupManager
    {
        #region Public Members

        #region State Mask/Storage conversion

        /// <summary>
        /// Maps Flash to StorageMask.Flash and every other storage value, including any value that
        /// is neither Flash nor SD card, to StorageMask.SDCard. ProgramStorageToMask below instead
        /// ignores values it does not recognise.
        /// </summary>
        public static StorageMask GetStorageMask( Jalvador.CommunicationsLibrary.ProgramStorage_t storage )
        {
            if( storage != ProgramStorage_t.ProgramStorage_FLASH )
                return StorageMask.SDCard;
            
            return StorageMask.Flash;
        }

        #endregion

        #endregion

        #region Private Members

        /// <summary>
        /// A non-null error is stored on the program, and on the included program when it can be
        /// found, and CompileStateChanged is raised. A null error clears the stored error and also
        /// clears the error on the matching runnable project item.
        /// </summary>
        private void SetCompileError( ProgramRemoteState prs, MinoLinError error )
        {
            if( error != null )
            {
                var line = error.lineNumber;
                // The clamp only affects the stored ProgramError. The event args below still carry
                // the raw lineNumber, so a value such as -1 reaches listeners unchanged.
                if( line < 0 )
                    line = 0;
                string message = error.errorText;
                // This test rejects whitespace-only names, but the lookup and the event below only
                // test for empty. A name of spaces is therefore not wrapped into the message but
                // is still used for the lookup and in the event.
                if( !string.IsNullOrWhiteSpace( error.includeProgramName ) )
                    message = string.Format( Jalvador.MotionPerfect.LocalResources.StringTable.StrCompilationErrorOccursInIncludedFile, error.includeProgramName, message );

                prs.CompileError = new ProgramError( line, message, error.errorNumber );

                ProgramRemoteState rs = null;

                if( !string.IsNullOrEmpty( error.includeProgramName ) )
                {
                    // The included program gets the error at includeProgramLine with the unwrapped
                    // error text, while the including program keeps its own line and the wrapped
                    // message.
                    rs = this.FindRemoteStateByName( error.includeProgramName ) as ProgramRemoteState;
                    if( rs != null )
                        rs.CompileError = new ProgramError( error.includeProgramLine, error.errorText, error.errorNumber );
                }

                COMPILEStateEventArgs args;
                // The event names the file where the error actually sits: the included program and
                // its line when there is one, otherwise the program being run and its line.
                if (string.IsNullOrEmpty( error.includeProgramName ))
                    args = new COMPILEStateEventArgs( prs.DisplayName, error.errorNumber, error.lineNumber, error.errorText );
                else
                    args = new COMPILEStateEventArgs
                    (
                        error.includeProgramName,
                        error.errorNumber, 
                        error.includeProgramLine, 
                        error.errorText
                    );

                CompileStateChanged?.Invoke( this, args );
            }
            else
            {
                prs.CompileError = null;

                // Called through the IController interface. Only items that implement
                // IRunnableItem have an error to clear; any other item is left alone.
                var item = ( (IController)this ).FindItemByName<IProjectItem>(prs.ItemName);
                if( item != null )
                {
                    var runnableItem = item as IRunnableItem;
                    if( runnableItem != null )
                        runnableItem.ClearCompileError();
                }
            }
        }

        /// <summary>
        /// A negative lineNumber, for example -1, means the controller gave no line. Null is
        /// treated the same way.
        /// </summary>
        private static bool ErrorContainsLineInfo( MinoLinError error )
        {
            return error != null && error.lineNumber >= 0;
        }

        private static MinoLinError GetCompileOrLinkError( ErrorContext context )
        {
            var compileError = GetCommandError( context, "COMPILE" );
            var linkError = GetCommandError( context, "LINK" );

            if( compileError == null || ( !ErrorContainsLineInfo( compileError ) && ErrorContainsLineInfo( linkError ) ) )
                compileError = linkError;

            return compileError;
        }

        /// <summary>
        /// Returns the first entry whose command matches case-insensitively, or null when none
        /// matches. A null or empty command matches the first entry. A null or empty list gives
        /// null.
        /// </summary>
        private static MinoLinError GetCommandError( ErrorContext context, string command )
        {
            var errorList = context.MinoLinErrorList;

            if( errorList != null && errorList.Count > 0 )
            {
                foreach( var item in errorList )
                {
                    if( string.IsNullOrEmpty( command ) || string.Compare( command, item.command, true ) == 0 )
                    {
                        return item;
                    }
                }
            }

            return null;
        }

        #region RunProgram/StopProgram

        /// <summary>
        /// Runs on the program's ProcessAffinity. An item that is not a ProgramRemoteState is
        /// ignored, so nothing is sent.
        /// </summary>
        public void RunProgram( IProjectItemRemoteState prs )
        {
            var _prs = prs as ProgramRemoteState;
            if( _prs != null )
            {
                RunProgram( prs, _prs.ProcessAffinity );
            }
        }

        /// <summary>
        /// The apply-code-changes notification is raised before the debug command is queued. A
        /// process below FirstProcessIndex selects the RUN overload that takes no process number.
        /// </summary>
        public void RunProgram( IProjectItemRemoteState prs, int process )
        {
            var _prs = prs as ProgramRemoteState;
            if( _prs != null )
                _prs.RaiseNotifyApplyCodeChangesEvent( this );

            ExecuteDebugCommand
            (
                prs,
                DebugProgramCommandID.Run,
                process,
                ( oc ) =>
                {
                    bool result = 
                        process >= StaticData.Programs.FirstProcessIndex ?
                        ProcessCommand<RUN>.Execute( this.CommandQueue, prs.ItemName, process, oc )
                        : ProcessCommand<RUN>.Execute( this.CommandQueue, prs.ItemName, oc );


                    if (_prs != null)
                    {
                        // Runs whether RUN succeeded or not. When the error list holds no COMPILE
                        // or LINK entry, GetCompileOrLinkError returns null and an older error is
                        // cleared. Because this happens before the throw below, a failed run still
                        // leaves its error on the item.
                        SetCompileError(_prs, GetCompileOrLinkError(oc.Error));
                    }

                    // Carries the controller error number as well as its text. StopProgram raises
                    // a plain ApplicationException with only the text.
                    if (!result)
                        throw new ControllerCommandFailedException(oc.Error.ErrorNumber, oc.Error.ErrorString);
                }
            );
        }

        public void StopProgram( IProjectItemRemoteState prs, int process )
        {
            ExecuteDebugCommand
            (
                prs,
                DebugProgramCommandID.Stop,
                process,
                ( oc ) =>
                {
                    // Uses the same threshold as RunProgram: a process below FirstProcessIndex
                    // selects the STOP overload without a process number.
                    var result =
                        process >= StaticData.Programs.FirstProcessIndex ?
                        ProcessCommand<STOP>.Execute( this.CommandQueue, prs.ItemName, process, oc )
                        : ProcessCommand<STOP>.Execute( this.CommandQueue, prs.ItemName, oc );

                    if( !result )
                        throw new ApplicationException( oc.Error.ErrorString );
                }
            );
        }

        public void StopProgram( IProjectItemRemoteState prs )
        {
            // FirstProcessIndex - 1 is below the threshold by one, so this always uses the
            // overload that sends no process number.
            StopProgram( prs, StaticData.Programs.FirstProcessIndex - 1 );
        }
        #endregion

        #region Transfer Context

        /// <summary>
        /// Number of transfer locks currently open. DeferredCacheVariables refuses to queue work
        /// while it is non-zero.
        /// </summary>
        internal int ActiveTransferLocks
        {
            get { return _activeTransferLocks; }
        }

        /// <summary>
        /// The returned TransferLock must be disposed, normally with a using block, so that the
        /// transfer scope ends. Every method in this file scopes its controller changes this way.
        /// </summary>
        public IDisposable BeginTransfer( string fileName = null, bool updateFiles = true, StorageMask storageMask = StorageMask.all )
        {
            return new TransferLock( this, fileName, updateFiles, storageMask );
        }

        #endregion

        #region IFileSystemProvider Members

        /// <summary>
        /// The name is upper-cased before use. Outside channel mode the worker action does nothing
        /// and no error is raised, whereas CopyItem, RemoveItem and RenameItem throw in that case.
        /// </summary>
        public void CreateItem( string name, ProgramType_t type )
        {
            name = name.ToUpper();

            CancelableOperation.ExecuteInThread
            (
                ( oc ) =>
                {
                    if( IsInChannelMode )
                    {
                        var storageMask = StorageMask.Flash;

                        // The transfer is scoped to Flash only, whatever storage the new program
                        // might later use.
                        using( BeginTransfer( name, true, storageMask ) )
                        {
                            CancelableOperation.Progress.LogMessage( String.Format( Jalvador.MotionPerfect.LocalResources.StringTable.MsgCreatingProgramX, name ) );

                            if( !SELECT.Execute( CommandQueue, name, type, oc ) )
                                throw new ApplicationException
                                (
                                    String.Format( Jalvador.MotionPerfect.LocalResources.StringTable.ErrCreateProgramOnTheControllerErrorX,
                                                  oc.Error.ErrorString )
                                );
                        }
                    }
                },

                new SimpleCommunicationsContext(),

                200

            );
        }

        /// <summary>
        /// A Flash-to-Flash copy is done on the controller with COPY. Every other pairing of source
        /// and target storage needs localFile, which is downloaded under copyName into the target
        /// storage. The item's descriptor converts copyName to an item name before either path.
        /// </summary>
        internal void CopyItem( IProjectItemRemoteState prs, string copyName, ProgramStorage_t targetStorage, string localFile )
        {
            CancelableOperation.ExecuteInThread
            (
                ( oc ) =>
                {
                    using( this.BeginTransfer( null, true, GetStorageMask( targetStorage ) ) )
                    {
                        using( this.CreateFileTransferHelper( prs.Type.IsHMIType() ) )
                        {
                            copyName = prs.Descriptor.GetItemName( copyName );

                            // The channel-mode check runs only after the transfer lock and the
                            // file transfer helper have been opened. Both are disposed by their
                            // using blocks when this throws.
                            if( !this.IsInChannelMode )
                                throw new ApplicationException( Jalvador.MotionPerfect.LocalResources.StringTable.StrCommandNotAvailableInDirectMode );

                            if( targetStorage == ProgramStorage_t.ProgramStorage_FLASH && prs.Storage == ProgramStorage_t.ProgramStorage_FLASH )
                            {
                                CancelableOperation.Progress.LogMessage( String.Format( Jalvador.MotionPerfect.LocalResources.StringTable.MsgCopyingProgramX, copyName ) );

                                if( !COPY.Execute( this.CommandQueue, prs.ItemName, copyName, oc ) )
                                {
                                    throw new ApplicationException
                                    (
                                        String.Format( Jalvador.MotionPerfect.LocalResources.StringTable.ErrCopyProgramOnControllerErrorX,
                                                      oc.Error.ErrorString )
                                    );
                                }
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(localFile))
                                    throw new ArgumentException(nameof(localFile));

                                this.TransferToControllerAndSync(localFile, copyName, prs.Type, targetStorage, ProgramDownloadType_t.remove);
                            }
                        }
                    }
                },

                new SimpleCommunicationsContext(),
                200
            );
        }


        public event RemoveProjectItemRemoteStateHandler OnItemRemoved;

        #endregion

        /// <summary>
        /// The item must belong to this controller and be in either the known or the unknown
        /// collection. rsb.Remove() runs first, and only then does RemoveItemCore drop it from the
        /// collections on the UI context.
        /// </summary>
        internal void RemoveItem( IProjectItemRemoteState rs )
        {
            if( rs == null )
                throw new ArgumentNullException( "rs" );

            RemoteStateBase rsb = rs as RemoteStateBase;
            if( rs.Controller != this || !( RemoteStates.Contains( rsb ) || UnknownRemoteStates.Contains( rsb ) ) )
                throw new InvalidOperationException( Jalvador.MotionPerfect.LocalResources.StringTable.ErrRemovingProgramThatIsNotOnController );

            if( !IsInChannelMode )
                throw new ApplicationException( Jalvador.MotionPerfect.LocalResources.StringTable.StrRemovingItemsOnlyAllowedInSyncMode );
            
            rsb.Remove();
            RemoveItemCore( rsb );
        }

        /// <summary>
        /// Removes the item from both collections, since it can only be in one of them, and raises
        /// OnItemRemoved. The finally block disposes the item only after handlers have run, and
        /// still disposes it when a handler throws.
        /// </summary>
        private void RemoveItemCore( RemoteStateBase rsb )
        {
            void action( ICommunicationsContext oc )
            {
                _remoteStates.Remove( rsb );

                _unknownRemoteStates.Remove( rsb );

                if( rsb != null )
                {
                    try
                    {
                        OnItemRemoved?.Invoke( this, rsb );
                    }
                    finally
                    {
                        // Have to dispose after clearing item's usage in Editors
                        rsb.Dispose();
                    }
                }
            }

            CancelableOperation.ExecuteInUIContext(action, _defaultUIDelay);
        }

        /// <summary>
        /// Unknown items go into _unknownRemoteStates, which RemoveItem and ClearRemoteItemsCore
        /// treat separately from the known list.
        /// </summary>
        private void AddItemCore( RemoteStateBase rsb, bool isUnknownItem = false )
        {
            void action( ICommunicationsContext oc )
            {
                if (!isUnknownItem)
                {
                    _remoteStates.Add(rsb);
                }
                else
                {
                    _unknownRemoteStates.Add(rsb);
                }
            }

            CancelableOperation.ExecuteInUIContext(action, _defaultUIDelay);
        }

        /// <summary>
        /// Matches only when the item's storage corresponds to a bit set in the mask. With
        /// Flash|SDCard both storages match, and any other storage value never matches.
        /// </summary>
        private static bool ItemStorageMaskEquals( StorageMask mask, ProgramStorage_t storage )
        {
            return ( ( mask & StorageMask.Flash ) == StorageMask.Flash && storage == ProgramStorage_t.ProgramStorage_FLASH ) ||
                    ( ( mask & StorageMask.SDCard ) == StorageMask.SDCard && storage == ProgramStorage_t.ProgramStorage_SD_CARD );
        }

        /// <summary>
        /// Adds the bit for the storage to the existing mask. Example: Flash with an SD card
        /// storage gives Flash|SDCard. An unrecognised storage returns the mask unchanged.
        /// </summary>
        public static StorageMask ProgramStorageToMask( StorageMask currentMask, ProgramStorage_t storage )
        {
            if( storage == ProgramStorage_t.ProgramStorage_FLASH )
                currentMask |= StorageMask.Flash;

            if( storage == ProgramStorage_t.ProgramStorage_SD_CARD )
                currentMask |= StorageMask.SDCard;

            return currentMask;
        }

        private static void ClearItemsFromContainer( ObservableCollection<RemoteStateBase> container, StorageMask mask )
        {
            // ToList takes a snapshot first, because removing from the ObservableCollection while
            // the Where query is still enumerating it would throw.
            foreach( var item in container.Where( ( rs ) => ItemStorageMaskEquals( mask, rs.Storage ) ).ToList() )
            {
                container.Remove( item );

                item.Dispose();
            }
        }

        private void ClearRemoteItemsCore( bool onlyUnknownItems, StorageMask mask )
        {
            void action( ICommunicationsContext oc )
            {
                // When the mask covers both Flash and SD card, whole collections are cleared,
                // including items whose storage is neither. Any narrower mask removes only the
                // matching items through ClearItemsFromContainer.
                if( ( mask & ( StorageMask.Flash | StorageMask.SDCard ) ) == ( StorageMask.Flash | StorageMask.SDCard ) )
                {
                    // onlyUnknownItems leaves the known items in place; unknown items are always
                    // cleared for the chosen mask.
                    if( !onlyUnknownItems )
                    {
                        foreach( var item in this._remoteStates )
                        {
                            // Each item is disposed before Clear, because after Clear the
                            // collection no longer holds a reference to it.
                            item.Dispose();
                        }
                        this._remoteStates.Clear();
                    }

                    foreach( var item in _unknownRemoteStates )
                    {
                        item.Dispose();
                    }
                    _unknownRemoteStates.Clear();
                }
                else
                {
                    if( !onlyUnknownItems )
                        ClearItemsFromContainer( this._remoteStates, mask );

                    ClearItemsFromContainer( this._unknownRemoteStates, mask );
                }
            }

            CancelableOperation.ExecuteInUIContext(action, _defaultUIDelay);
        }

        public event RenameItemHandler OnItemRenamed;

        /// <summary>
        /// Renames an item
        /// </summary>
        internal void RenameItem( IProjectItemRemoteState prs, string newName, bool updateRemoteStates )
        {
            // Unlike RemoveItem, only the known RemoteStates collection is accepted, so an unknown
            // item cannot be renamed.
            RemoteStateBase rsb = prs as RemoteStateBase;

            if( ( rsb.Controller != this || !this.RemoteStates.Contains( rsb ) ) )
                throw new InvalidOperationException( Jalvador.MotionPerfect.LocalResources.StringTable.StrCannotRenameAItemThatDoesNotBelongToTheController );

            if( !this.IsInChannelMode )
                throw new ApplicationException( Jalvador.MotionPerfect.LocalResources.StringTable.ErrProgramCannotRenameNotConnectedInToolMode );

            string oldName = rsb.ItemName;

            // updateRemoteStates is passed to the lock as its updateFiles flag. The lock is scoped
            // to the item's storage and is disposed before OnItemRenamed is raised with the old
            // and new names.
            using( BeginTransfer( null, updateRemoteStates, GetStorageMask( prs.Storage ) ) )
                rsb.Rename( newName );

            OnItemRenamed?.Invoke( oldName, newName );
        }

        /// <summary>
        /// Flash programs are removed with a single NEW ALL. SD card files are listed with DIR and
        /// deleted one at a time with DEL. Outside channel mode the transfer lock is still opened
        /// and closed, but no command is sent.
        /// </summary>
        internal void RemoveControllerPrograms( StorageMask mask )
        {
            CancelableOperation.ExecuteInThread
            (
                ( oc ) =>
                {
                    using( BeginTransfer( null, true, mask ) )
                    {
                        if( IsInChannelMode )
                        {
                            if( ( mask & StorageMask.Flash ) == StorageMask.Flash )
                            {
                                CancelableOperation.Progress.LogMessage( Jalvador.MotionPerfect.LocalResources.StringTable.MsgRemovingAllPrograms );

                                if( !NEW.Execute( this.CommandQueue, "ALL", oc ) )
                                    throw new ApplicationException( oc.Error.ErrorString );
                            }

                            // The NEW command does not remove programs from SD card, so explicitly call DEL for them.

                            if( ( mask & StorageMask.SDCard ) == StorageMask.SDCard )
                            {
                                // The SD card branch does nothing unless the controller supports
                                // SD memory and a card is present, so an SDCard-only mask can
                                // finish without sending any command.
                                if( this.StaticData.Memory.SupportsSDMemoryCard && this.IsSDCardPresent )
                                {
                                    // The listing and every DEL happen inside both disposable
                                    // scopes, which close only after the last file is deleted or
                                    // an error is thrown.
                                    using( new mcLocker( this ) )
                                    {
                                        string resultText = null;

                                        using( new mcProjectItemsFolderChanger( this, oc ) )
                                        {
                                            if( !FILE.ExecuteDIR( this.CommandQueue, out resultText, oc ) )
                                                throw new ApplicationException( oc.Error.ErrorString );

                                            if( !string.IsNullOrEmpty( resultText ) )
                                            {
                                                // Turning CR into LF lets matchFilesOnSD see each
                                                // entry ending in LF whether the listing used CR, LF
                                                // or CRLF. CRLF becomes two LFs, which gives an
                                                // empty line between entries.
                                                resultText = resultText.Replace( '\r', '\n' );

                                                // oc.Cancel is checked before each deletion, so
                                                // cancelling ends the loop normally with some files
                                                // left. The first DEL that fails throws, and the
                                                // remaining files are skipped.
                                                for( Match m = matchFilesOnSD.Match( resultText ); !oc.Cancel && m.Success; m = m.NextMatch() )
                                                {
                                                    string fileName = m.Groups["fn"].Value;

                                                    if( !FILE.ExecuteDEL( this.CommandQueue, fileName, oc ) )
                                                        throw new ApplicationException( oc.Error.ErrorString );
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                        }
                    }
                },

                new SimpleCommunicationsContext(),
                200
            );
        }

        #region Process Tracking

        /// <summary>
        /// Asks the controller for its current process list on every call; nothing cached is used.
        /// Module names are requested only when PROCESS_X2_Supported is available.
        /// </summary>
        private bool CheckForProcess( ProgramStateEvent e )
        {
            return CancelableOperation
                    .ExecuteWithResultInThread
                    (
                            ( oc ) => GetProcessList( oc, this.SupportsFeature( "PROCESS_X2_Supported" ) ? PROCESS.ProcessEntry.ExtendedProperty.MODULE_NAME : PROCESS.ProcessEntry.ExtendedProperty.NONE ),
                            new SimpleCommunicationsContext(),
                            _defaultUIDelay
                    )
                    .FirstOrDefault( ( p ) => p.processNumber == e._processID ) != null;
        }

        /// <summary>
        /// Returns null when the process is not in the controller's list or its program has no
        /// ProgramRemoteState here. Otherwise the new RunningProcess is added to the tracked list
        /// before it is returned.
        /// </summary>
        private RunningProcess CreateProcessHelper( ProgramStateEvent e )
        {
            PROCESS.ProcessEntry pe = CancelableOperation
                    .ExecuteWithResultInThread
                    (
                            ( oc ) => GetProcessList( oc, this.SupportsFeature( "PROCESS_X2_Supported" ) ? PROCESS.ProcessEntry.ExtendedProperty.MODULE_NAME : PROCESS.ProcessEntry.ExtendedProperty.NONE ),
                            new SimpleCommunicationsContext(),
                            _defaultUIDelay
                    )
                    .FirstOrDefault( ( p ) => p.processNumber == e._processID );

            if( pe != null )
            {
                ProgramRemoteState rs = FindRemoteStateByName( pe.programName ) as ProgramRemoteState;
                if( rs != null )
                {
                    // RUNNING, STEPPING and SUSPENDED all count as running. SUSPEND is a separate
                    // status that is recorded only as waiting for input.
                    bool isRunning = pe.processStatus == PROCESS.ProcessEntry.ProcessStatus.RUNNING ||
                                     pe.processStatus == PROCESS.ProcessEntry.ProcessStatus.STEPPING ||
                                     pe.processStatus == PROCESS.ProcessEntry.ProcessStatus.SUSPENDED;

                    bool waitingForInput = pe.processStatus == PROCESS.ProcessEntry.ProcessStatus.SUSPEND;

                    RunningProcess running = new RunningProcess( rs, pe.processNumber, isRunning, waitingForInput, pe.programLineNumber, pe.moduleName );

                    AddProcess( running );

                    return running;
                }
            }
            return null;
        }

        private void OnProgramStateChanged( ProgramStateEvent e )
        {
            // Any positive error code is logged. Code 31, the abort-by-another-process case
            // described in the End branch, is logged as a normal message rather than as an error.
            if( e._programError > 0 )
            {
                string name = e._programName;
                if( string.IsNullOrEmpty( name ) )
                {
                    // When the event names no program, the name comes from the tracked process's
                    // main module. Otherwise the error text shows an empty name.
                    var process = FindProcess( e._processID );
                    if( process != null )
                        name = process.MainModule.ItemName;
                }
                if( e._programError == 31 )
                {
                    Jalvador.SharedLibrary.Logger.LogMessage(Jalvador.SharedLibrary.LogMessageType.Normal, e._originalMessage);
                }
                else
                {
                    Jalvador.SharedLibrary.Logger.LogMessage(Jalvador.SharedLibrary.LogMessageType.Error, string.Format(Jalvador.MotionPerfect.LocalResources.StringTable.StrRuntimeErrorIn_0_1_, name, e._originalMessage));
                }
            }

            switch( e._programState )
            {
                case ProgramStateEvent.State.End:
                    {
                        RunningProcess rp = FindProcess( e._processID );
                        if( rp != null )
                        {
                            // With code 31 the process is removed without asking the controller.
                            // Other errors are checked against the process list, immediately when
                            // PROCESS_ReportsOnMultiCoreFixed is supported and otherwise after the
                            // deferred delay.
                            if (e._programError == 31) // Program aborted by another process - the controller does not report as a stopped process, so remove it from the list ourselves.
                            {
                                RemoveProcess(rp);
                            }
                            else
                            {
                                if (this.SupportsFeature("PROCESS_ReportsOnMultiCoreFixed"))
                                {
                                    OnProgramErrorCore(rp, e);
                                }
                                else
                                {
                                    DeferredOnProgramError(rp, e);
                                }
                            }
                        }
                    }
                    break;

                case ProgramStateEvent.State.Start:
                    {
                        RunningProcess rp = FindProcess( e._processID );

                        // A Start event for an untracked process costs one PROCESS query. When
                        // that query does not find the process, the event only reaches listeners
                        // and nothing is tracked.
                        if( rp == null )
                            rp = CreateProcessHelper( e );

                        if( rp != null )
                        {
                            // The nameless event is replaced by a copy carrying the main module's
                            // name. UpdateProcessModules and the ProgramStateChanged listeners
                            // then both see that name.
                            if( string.IsNullOrEmpty( e._programName ) && rp.MainModule != null )
                                e = new ProgramStateEvent( e._processID, rp.MainModule.ItemName, e._programLine, e._programError, e._programErrorMsg, e._programState, e._originalMessage );

                            UpdateProcessModules( e._programName, rp );
                            rp.UpdateProcessState( false, true, e._programLine-1, e._programName );
                        }
                    }
                    break;

                case ProgramStateEvent.State.Update:
                    {
                        // Output the "Program Started Successfully Message" directly to avoid it getting duplicated.
                        Jalvador.SharedLibrary.Logger.LogMessage(Jalvador.SharedLibrary.LogMessageType.Normal, e._originalMessage);

                        RunningProcess rp = FindProcess( e._processID );

                        // An untracked process seen in an Update is added without a PROCESS query:
                        // not running, not waiting for input, with the event's line and an empty
                        // module name.
                        if( rp == null )
                        {
                            ProgramRemoteState rs = FindRemoteStateByName( e._programName ) as ProgramRemoteState;
                            if( rs != null )
                            {
                                AddProcess( new RunningProcess( rs, e._processID, false, false, e._programLine, string.Empty ) );
                            }
                      
                        }
                        else
                        {
                            UpdateProcessModules( e._programName, rp );
                        }
                    }
                    break;

                case ProgramStateEvent.State.Stop:
                    {
                        // Output the "Program Stopped Message" directly to avoid it getting duplicated.
                        Jalvador.SharedLibrary.Logger.LogMessage(Jalvador.SharedLibrary.LogMessageType.Normal, e._originalMessage);

                        RunningProcess rp = FindProcess( e._processID );

                        if( rp != null )
                        {
                            UpdateProcessModules( e._programName, rp );

                            // Stopping keeps the process in the list but resets it with line -1
                            // and an empty program name.
                            rp.UpdateProcessState( false, false, -1, string.Empty );
                        }
                    }
                    break;
            }

            // The delegate is copied to a local first, so a handler that unsubscribes between the
            // null check and the call cannot cause a null invocation.
            var method = ProgramStateChanged;

            if( method != null )
            {
                System.Diagnostics.Debug.Assert( e != null );
                method( e );
            }
            // Runs after every state event, including events for processes that are not tracked.
            AsyncProcessControllerFilesChanges(true);
        }

        private void DeferredOnProgramError( RunningProcess pr, ProgramStateEvent e )
        {
            // Without PROCESS_ReportsOnMultiCoreFixed the End handling is queued on
            // _deferredProgramErrorHandler instead of running on the caller's thread.
            _deferredProgramErrorHandler.AddAction
            (
                ( oc ) =>
                {
                    // The controller delays the updating of list of processes. This can lead to us
                    // removing the process from the list while the controller thinks its still running.
                    // This in turn makes it ignore any RUN commands we send to it. To get around this
                    // we intercept the PROGRAM END messages and process them after a brief delay.

                    Thread.Sleep( 200 );
                    OnProgramErrorCore( pr, e );
                }
            );
        }

        /// <summary>
        /// Returns null, and queues nothing, while a connection state change is in progress or any
        /// transfer lock is open. Callers must treat null as nothing to wait for.
        /// </summary>
        public WaitHandle DeferredCacheVariables( Action<ICommunicationsContext, IController> cacheProc )
        {
            if( !this.IsInConnectionStateChangeSequence && this.ActiveTransferLocks == 0 )
            {
                return _deferredProgramVariablesHandler.AddAction
                (
                    ( oc ) =>
                    {
                        cacheProc( oc, this );
                    }
                );
            }

            return null;
        }

        /// <summary>
        /// The controller is asked again whether the process exists. A process that is gone is
        /// removed. One still listed is kept and updated with the first flag set, line -1 and the
        /// event's program name.
        /// </summary>
        private void OnProgramErrorCore( RunningProcess pr, ProgramStateEvent e )
        {
            if( !CheckForProcess( e ) )
            {
                RemoveProcess( pr );
            }
            else
            {
                pr.UpdateProcessState( true, false, -1, e._programName );
            }
        }

        /// <summary>
        /// A module is added only when the event names a program other than the main module
        /// (compared case-insensitively) that is known here and not already attached. Only a newly
        /// attached module triggers UpdateModuleProcesses.
        /// </summary>
        private void UpdateProcessModules( string programName, RunningProcess process )
        {
            if( !string.IsNullOrEmpty( programName ) &&
                 string.Compare( process.MainModule.ItemName, programName, true ) != 0 )
            {
                RemoteStateBase rs = FindRemoteStateByName( programName );
                if( rs != null )
                {
                    if( !process.HasModule( rs ) )
                    {
                        process.AddModule( rs );
                        UpdateModuleProcesses( rs );
                    }
                }
            }
        }

        #endregion

        #endregion

        #region events
        public event EventHandler ControllerDirectoryCorrupted;

        /// <summary>
        /// Raises ControllerDirectoryCorrupted with empty arguments when at least one handler is
        /// subscribed.
        /// </summary>
        private void RaiseControllerDirectoryCorrupted()
        {
            if( this.ControllerDirectoryCorrupted != null )
                this.ControllerDirectoryCorrupted( this, EventArgs.Empty );
        }
        #endregion
    }
}
