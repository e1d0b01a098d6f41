/*
 * Keeps live per-axis controller variables in a shared parameter block and copies their values
 * into Controller's Axis objects. It also supplies scope helpers, disposed in reverse, that hold
 * the block, postpone project-modified events, mark file transfers in progress and pause HMI file
 * transfers. AxisInfoFetcher acquires the block through a Locker, whose Dispose calls Reset.
 * InitAxes rebuilds the axis collection and UpdateAxes refreshes it, both inside a Locker.
 * Parameter callbacks arriving from the block then write into the matching Axis.
 */
using System;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Pelrorix.Windows.Controls;
using System.Globalization;
using System.Threading;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.Generic;
using Microsoft.Win32;
using ICSharpCode.SharpZipLib.Zip;

using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary.UI;
using Jalvador.SharedLibrary.Extensions;
using Jalvador.SharedLibrary.XSD;
using Jalvador.Themes;
namespace Jalvador.MotionPerfect
{
    #region Controller class

    public partial class Controller : NotifyPropertyChangedBase, SharedLibrary.IController, SharedLibrary.IGroupManager, IDisposable
    {
        #region AxisInfoFetcher

        private partial class AxisInfoFetcher : SharedLibrary.IControllerAxisParameters
        {
            #region ParameterWithRefCount

            /// <summary>
            /// Pairs a parameter name with a reference count. AddRef and Release change the count
            /// atomically through Interlocked and return the new value.
            /// </summary>
            private class ParameterWithRefCount
            {
#nullable disable
                private string _parameter;
                /// <summary>
                /// The count starts at 1, because creating an entry counts as its first reference.
                /// </summary>
                private int _refCount = 1;
                public ParameterWithRefCount(string name)
                {
                    _parameter = name;
                }
                public string Parameter { get { return _parameter; } }
                public int AddRef()
                {
                    return Interlocked.Increment(ref _refCount);
                }
                public int Release()
                {
                    return Interlocked.Decrement(ref _refCount);
                }
#nullable enable
            }
            #endregion

            #region Locker

            /// <summary>
            /// Construction calls Initialize on the fetcher with the context, and Dispose calls
            /// Reset. Setting _fetcher to null makes every later Dispose a no-op, so the shared
            /// count is decremented at most once per Locker.
            /// </summary>
            public class Locker : IDisposable
            {
#nullable disable
                private AxisInfoFetcher _fetcher;
                private CommunicationsLibrary.ICommunicationsContext _context;
                public Locker(AxisInfoFetcher fetcher, CommunicationsLibrary.ICommunicationsContext context)
                {
                    _fetcher = fetcher;
                    _context = context;
                    _fetcher.Initialize(context);
                }
                public void Dispose()
                {
                    Dispose(_context);
                }
                /// <summary>
                /// This overload lets the caller release the block through a context other than the
                /// one it was initialised with.
                /// </summary>
                public void Dispose(CommunicationsLibrary.ICommunicationsContext context)
                {
                    if (_fetcher is object)
                    {
                        _fetcher.Reset(context);
                        _fetcher = null;
                    }
                }
#nullable enable
            }
            #endregion

            #region Methods

            /// <summary>
            /// Decrements the shared lock count and detaches the block only when the count reaches
            /// zero. The block's ReleaseBlock call is made after both locks are left, so the
            /// communication round trip does not run while other threads wait on them. A failure to
            /// release is logged rather than thrown.
            /// </summary>
            private void Reset(CommunicationsLibrary.ICommunicationsContext oc)
            {
                SharedLibrary.IParamBlock? block = null;
                lock (_blockAxisVariablesLock)
                {
                    // The fetcher lock is always taken before the handler's SyncRoot. Other code
                    // that takes both locks must use the same order.
                    lock (_ctrl.ParamBlockHandler.SyncRoot)
                    {
                        // While the handler is not initialised, the count is left untouched and
                        // the block is kept.
                        if (!_ctrl.ParamBlockHandler.NotInitialised)
                        {
                            // Both handlers are unsubscribed before the field is cleared, so no
                            // callback reaches the fetcher after the block is given up.
                            if (--_blockAxisVariablesLockCount == 0 && _blockAxisVariables is object)
                            {
                                block = _blockAxisVariables;
                                _blockAxisVariables.BlockUpdated -= new ParamBlockUpdatedDelegate(OnBlockUpdated);
                                _blockAxisVariables.ParamUpdated -= new ParamUpdatedDelegate(OnAxisParamUpdated);
                                _blockAxisVariables = null;
                            }
                        }
                    }
                }
                if(block is not null)
                {
                    try
                    {
                        block.ReleaseBlock(oc);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMessage(LogMessageType.Error, StringTable.StrFailedToReleaseBlockForUpdatingAxisParameters_ + ex.Message, ex);
                    }
                }
            }
            #endregion Methods

            #region IControllerAxisParameters

            public bool IsInitialized { get => _blockAxisVariables is object; }

            public object SyncRoot
            { get { return _blockAxisVariablesLock; } }

            public bool SupportsAXISLIST
            { get { return _supportsAXISLIST; } }

            public bool SupportsAXISLISTEvents
            { get { return _supportsAXISLISTEvents; } }


#nullable disable
            /// <summary>
            /// Copies one updated parameter into the axis whose Index matches. Every value is
            /// parsed as a double and then cast to the property's type, so the text "3" for ATYPE
            /// becomes 3.0 and then Type = 3. Aliases without a case are ignored.
            /// </summary>
            private void OnAxisParamUpdated(IParamBlock block, ParamInfo param)
            {
                // The axis is looked up by its index, since the collection may start at an
                // axis other than zero.
                Axis axis = _ctrl._axes.FirstOrDefault(a => a.Index == param.AxisIndex);
                // Updates for an axis that is not in the current collection are dropped.
                if (axis is null)
                    return;
                switch (param.Alias)
                {
                    case "AXISSTATUS":
                        axis.AxisStatus = (ulong)GetParamValue(param);
                        break;

                    case "ATYPE":
                        axis.Type = (int)GetParamValue(param);
                        break;

                    case "ROBOTSTATUS":
                        axis.RobotStatus = (ulong)GetParamValue(param);
                        break;

                    case "ERRORMASK":
                        axis.ErrorMask = (ulong)GetParamValue(param);
                        break;

                    case "DRIVE_STATUS":
                        axis.DriveStatus = (uint)GetParamValue(param);
                        break;

                    case "SLOT_NUMBER":
                        axis.Slot = (int)GetParamValue(param);
                        break;

                    default:
                        break;
                }
            }

            /// <summary>
            /// Parses with invariant culture and float style, so "1.5e3" gives 1500 whatever the UI
            /// locale is. On failure TryParse leaves the value at 0, so the error is logged and 0
            /// is returned.
            /// </summary>
            private double GetParamValue(ParamInfo param)
            {
                if (!double.TryParse(param.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                {
                    Logger.LogMessage(LogMessageType.Error, string.Format(SharedLibrary.Properties.Localizable.StrErrorParsing_0_Value_1_, param.Alias, param.Value));
                }
                return value;
            }

            /// <summary>
            /// Forwards the block-wide update as ParamsUpdated with empty arguments.
            /// </summary>
            private void OnBlockUpdated(IParamBlock block)
            {
                ParamsUpdated?.Invoke(this, EventArgs.Empty);
            }

            /// <summary>
            /// Adjusts the parameter list to what the token table supports, then rebuilds the axis
            /// collection while a Locker holds the block. Each axis in range is created, marked
            /// active from AXISLIST and subscribed for FriendlyName changes. The block is asked for
            /// values of the active axes only, with progress reported per active axis.
            /// </summary>
            public void InitAxes(CommunicationsLibrary.ICommunicationsContext context)
            {
                // Try to add ROBOTSTATUS, if not already there and if the controller supports it
                if (_ctrl.TokenTable.HasToken<TOKENTABLE.TokenSystemVariable_t>("ROBOTSTATUS"))
                {
                    if (!_paramNames.Any(p => string.Equals(p.Parameter, "ROBOTSTATUS", StringComparison.OrdinalIgnoreCase)))
                        _paramNames.Add(new ParameterWithRefCount("ROBOTSTATUS"));
                }
                else
                {
                    // When the controller lacks ROBOTSTATUS, any earlier entry is dropped so the
                    // block does not request it.
                    _paramNames.RemoveAll(pn => string.Equals(pn.Parameter, "ROBOTSTATUS", StringComparison.OrdinalIgnoreCase));
                }

                using (new Locker(this, context))
                {
                    IProgressIndicator? progressIndicator = CancelableOperation.Progress;
                    using (SimpleProgressHelper simpleProgress = new(progressIndicator, true, false))
                    {
                        progressIndicator.LogMessage(StringTable.StrInitializingAxesInfo);

                        // Without static axis data the range is 0 to 7. With it,
                        // FirstAssignableAxis 2 and MaxAxisIndex 15 give the range 2 to 15,
                        // because max is exclusive.
                        int min = 0;
                        int max = 8;
                        var axisConfig = _ctrl.StaticData?.Axes;
                        if (axisConfig is object)
                        {
                            min = axisConfig.FirstAssignableAxis;
                            max = axisConfig.MaxAxisIndex + 1;
                        }

                        // Stays null when AXISLIST is unsupported, in which case every axis in
                        // range is treated as active.
                        int[]? axesToInit = null;
                        _supportsAXISLIST = _ctrl.TokenTable.HasToken<TOKENTABLE.TokenNormal_t>("AXISLIST");
                        if (_supportsAXISLIST)
                        {
                            _supportsAXISLISTEvents = _ctrl.SupportsFeature("AXISLIST_Channel9_Event");
                            if (!AXISLIST.Execute(_ctrl.CommandQueue, out axesToInit, context))
                                Logger.LogMessage(LogMessageType.Error, context.Error.ErrorString);
                            // ERRORMASK is requested only on controllers that support AXISLIST,
                            // and is removed otherwise.
                            if (!_paramNames.Any(pn => string.Equals(pn.Parameter, "ERRORMASK", StringComparison.OrdinalIgnoreCase)))
                                _paramNames.Add(new ParameterWithRefCount("ERRORMASK"));
                        }
                        else
                        {
                            _paramNames.RemoveAll(pn => string.Equals(pn.Parameter, "ERRORMASK", StringComparison.OrdinalIgnoreCase));
                        }

                        // New axes are added to the collection instance read before ClearAxes, not
                        // to a newly fetched reference.
                        ObservableCollectionEx<Axis> oldAxes = _ctrl._axes;

                        _ctrl.ClearAxes();
                        // This is the progress divisor, never below 1 so it can't divide by zero.
                        // If AXISLIST returns four axes, each initialised axis adds 25 percent.
                        int max2 = axesToInit == null ? 1 : Math.Max(axesToInit.Length, 1);
                        // A cancel on the context stops creating further axes. Axes already added
                        // stay in the collection.
                        for (int axisIndex = min, counter = 0; axisIndex < max && !context.Cancel; axisIndex++)
                        {
                            Axis? axis = new Axis(axisIndex, _ctrl);
                            bool init = axesToInit == null ? true : axesToInit.Contains(axisIndex);
                            axis.IsActive = init;
                            axis.PropertyChanged += OnAxis_PropertyChanged;
                            oldAxes.Add(axis);
                            if (init)
                            {
                                lock (_blockAxisVariablesLock)
                                {
                                    // If the block has been released meanwhile, the method returns
                                    // at once. The remaining axes are not created and the error
                                    // flag update is skipped, but the using blocks still dispose
                                    // the Locker.
                                    if (_blockAxisVariables is null)
                                        return;
                                    _blockAxisVariables.UpdateValues(true, axisIndex, context);
                                }
                                progressIndicator.Percentage = (++counter * 100.0) / max2;
                            }
                        }
                        _ctrl.UpdateAxesErrorFlag(false, null, context);
                    }
                }
            }

            /// <summary>
            /// A rename of an axis counts as a change to the remote project data.
            /// </summary>
            private void OnAxis_PropertyChanged(object? sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(Axis.FriendlyName))
                    _ctrl.RaiseRemoteProjectDataModified();
            }
#nullable enable

            /// <summary>
            /// Refreshes which axes are active at most once per second. Comparing the difference of
            /// tick counts, rather than the counts themselves, keeps the test valid when
            /// Environment.TickCount wraps, under C#'s default unchecked arithmetic.
            /// </summary>
            public void UpdateActivatedAxesList(CommunicationsLibrary.ICommunicationsContext context)
            {
                // Rate-limit the polling to make sure we don't slow down the responsiveness of the program.
                int currentTime = Environment.TickCount;
                if (currentTime - _nextAXISLISTUpdateTime > 0)
                {
                    _nextAXISLISTUpdateTime = currentTime + 1000; // 1 second between updates
                    if (_supportsAXISLIST)
                    {
                        var axes = _ctrl._axes;
                        if (!AXISLIST.Execute(_ctrl.CommandQueue, out int[]? newActiveAxes, context))
                            Logger.LogMessage(LogMessageType.Error, context.Error.ErrorString);

                        bool changed = false;
                        foreach (var axis in axes)
                        {
                            bool oldActiveState = axis.IsActive;
                            // A null list marks every axis active. Otherwise an axis is active
                            // only if its Index is listed.
                            axis.IsActive = newActiveAxes == null || newActiveAxes.Contains(axis.Index);
                            changed |= oldActiveState != axis.IsActive;
                        }
                        // ActiveAxisListChanged is raised only when at least one axis changed
                        // state.
                        if (changed)
                            _ctrl.ActiveAxisListChanged?.Invoke(this, EventArgs.Empty);
                    }
                }
            }

            /// <summary>
            /// Inside a Locker, resends the parameter list if it changed and refreshes the active
            /// axes when allAxes is set. It then reads values for the locked axes, plus the active
            /// ones when allAxes is true. A full update is forced whenever the parameter list or
            /// the set of axes differs from the last call.
            /// </summary>
            public void UpdateAxes(bool allAxes, CommunicationsLibrary.ICommunicationsContext context)
            {
                using (new Locker(this, context))
                {
                    // Starts from any pending forced update and turns true on either change below.
                    // The result is passed to UpdateValues.
                    var oldForceFullUpdate = _forceFullUpdate;
                    int[]? currentAxesToUpdate;
                    SharedLibrary.IParamBlock? blockAxisVariables;
                    lock (_blockAxisVariablesLock)
                    {
                        if (_blockAxisVariables is object && _paramNamesChanged)
                        {
                            _paramNamesChanged = false;
                            // Names are deduplicated case-insensitively, keeping the first
                            // spelling, so "ERRORMASK" and "errormask" become one item.
                            PRMBLK.ItemsList_t paramItemsList = new(PRMBLK.BlockType_t.Axis, _paramNames.Select(p => p.Parameter).Distinct(StringComparer.OrdinalIgnoreCase).ToArray());
                            // The block's parameters are replaced only when the count or the order
                            // of names differs. An unchanged list costs no round trip.
                            if (paramItemsList.names.Length != _blockAxisVariables.NumParams || !paramItemsList.names.SequenceEqual(_blockAxisVariables.Aliases, StringComparer.OrdinalIgnoreCase))
                            {
                                _blockAxisVariables.AddBlockParams(true, paramItemsList, context);
                                oldForceFullUpdate = true;
                            }
                        }
                    }


                    if (allAxes)
                        UpdateActivatedAxesList(context);

                    // The set is computed outside the lock because UpdateActivatedAxesList may
                    // have just changed IsActive.
                    currentAxesToUpdate = _ctrl._axes.Where(axis => axis.IsLockedForUpdate || (allAxes && axis.IsActive)).Select(axis => axis.Index).ToArray();
                    blockAxisVariables = null;
                    lock (_blockAxisVariablesLock)
                    {
                        // A different axis set, or the first call, replaces the stored set and
                        // forces a full update so the newly included axes get complete values.
                        if (_lastAxesToUpdate is null || _lastAxesToUpdate.Length != currentAxesToUpdate.Length || !_lastAxesToUpdate.SequenceEqual(currentAxesToUpdate))
                        {
                            _lastAxesToUpdate = currentAxesToUpdate;
                            oldForceFullUpdate = true;
                        }

                        // The pending flag is cleared only when something will be updated. With no
                        // axes, a pending full update carries over to the next call.
                        if (_lastAxesToUpdate.Length > 0)
                        {
                            _forceFullUpdate = false;
                            blockAxisVariables = _blockAxisVariables;
                        }
                    }

                    // The block reference is snapshotted under the lock, and the slow UpdateValues
                    // call runs outside it.
                    if (blockAxisVariables is object)
                        blockAxisVariables.UpdateValues(oldForceFullUpdate, currentAxesToUpdate, context);
                }
            }
            #endregion
        }
        #endregion AxisInfoFetcher

        #region ControllerLockedException
        /// <summary>
        /// Carries, besides the message, whether the failure happened on the final attempt.
        /// </summary>
        public class ControllerLockedException : ApplicationException
        {
            private bool _isLastAttempt;
            public ControllerLockedException(string message, bool isLastAttempt)
                : base(message)
            {
                _isLastAttempt = isLastAttempt;
            }
            public bool IsLastAttempt { get { return _isLastAttempt; } }
        }
        #endregion ControllerLockedException

#region RemoteProjectDataModifiedEventLocker
        /// <summary>
        /// Defers RemoteProjectDataModified while any instance is alive. Construction increments
        /// the controller's count. The first Dispose, made single by Interlocked.Exchange,
        /// decrements it, and when the count reaches zero with a change recorded meanwhile, the
        /// event is raised once. The finalizer runs the same Dispose if the caller never did.
        /// </summary>
        private class RemoteProjectDataModifiedEventLocker : IDisposable
        {
#nullable disable
            private Controller _ctrl;
            public RemoteProjectDataModifiedEventLocker(Controller ctrl)
            {
                _ctrl = ctrl;
                ++ctrl._remoteProjectModifyLockCount;
            }
            ~RemoteProjectDataModifiedEventLocker()
            {
                Dispose();
            }
            public void Dispose()
            {
                int count;
                Controller ctrl = Interlocked.Exchange(ref _ctrl, null);
                if (ctrl is object)
                {
                    GC.SuppressFinalize(this);
                    count = Interlocked.Decrement(ref ctrl._remoteProjectModifyLockCount);
                    if (count == 0 && ctrl._remoteProjectModifyNeeded)
                    {
                        ctrl.RaiseRemoteProjectDataModified();
                    }
                }
            }
#nullable enable
        }

#endregion RemoteProjectDataModifiedEventLocker

#region TransferLock
        /// <summary>
        /// Marks a file transfer in progress. It sets the pending program-list flag, hides the file
        /// from the file state tracker and counts the transfer. Dispose undoes these in a finally
        /// block and restores the previous flag value rather than false, so nested locks leave the
        /// outer lock's state in place.
        /// </summary>
        private class TransferLock : IDisposable
        {
#nullable disable
            private bool _updateFiles;
            private bool _previousLockValue;
            private StorageMask _storageMask;
            private Controller _controller;
            private string _fileName;
            public TransferLock(Controller controller, string fileName, bool updateFiles, StorageMask storageMask)
            {
                // Channel mode is sampled at construction, and it decides whether Dispose
                // refreshes the program list.
                _updateFiles = updateFiles && controller.IsInChannelMode;
                _controller = controller;
                _storageMask = storageMask;
                _previousLockValue = _controller._pendingProgramListUpdate;
                _controller._pendingProgramListUpdate = true;
                if (!string.IsNullOrEmpty(fileName))
                {
                    // Upper-casing gives the add and the later remove the same key whatever case
                    // the caller used.
                    _fileName = fileName.ToUpperInvariant();
                    _controller.ControllerFileStateTrackerIgnoreList.Add(_fileName);
                }
                _controller._activeTransferLocks++;
            }

            public void Dispose()
            {
                try
                {
                    if (!string.IsNullOrEmpty(_fileName))
                    {
                        _controller.ControllerFileStateTrackerIgnoreList.Remove(_fileName);
                    }
                    _fileName = string.Empty;
                    if (_updateFiles)
                    {
                        _controller.UpdateControllerProgramList(_storageMask);
                    }
                }
                finally
                {
                    _controller._pendingProgramListUpdate = _previousLockValue;
                    _controller._activeTransferLocks--;
                }
            }
#nullable enable
        }
#endregion TransferLock

#region CommandFileTransferHelper
        /// <summary>
        /// Pauses controller-side HMI file transfers around local transfers. A use counter makes
        /// nested calls cheap: only the first disable sends the abort, and only the last re-enable
        /// sends the re-enable and the HMI design event. Init must be called before either method.
        /// </summary>
        private class CommandFileTransferHelper : Command
        {
            private bool _supportsAbortTransfer;
            private bool _hmiFileTransferred;

#nullable disable
            private IController _ctrl;
#nullable enable

            private int _useCounter;

            public int UseCounter { get => _useCounter; }

            public void Init(IController ctrl)
            {
                _ctrl = ctrl;
                _supportsAbortTransfer = ctrl.SupportsFeature("HMI_SERVER_file_abort");
            }
            public void ExecuteDisable(bool hmiFileTransferred)
            {
                // The first user sets the flag and nested users OR into it. Disable(false)
                // followed by Disable(true) leaves it true, so the final re-enable still sends the
                // HMI event.
                _hmiFileTransferred = _useCounter == 0 ? hmiFileTransferred : _hmiFileTransferred | hmiFileTransferred;
                // Post-increment: when the counter was 0, execution continues and the counter
                // becomes 1. Later calls only count.
                if (_useCounter++ > 0)
                    return;

                // Without abort support, nothing is sent here, but the counter is still raised so
                // the re-enable pairing stays balanced.
                if (_supportsAbortTransfer)
                {
                    try
                    {
                        // The command runs on a worker thread through CancelableOperation. A
                        // failed command is turned into an exception, and any exception other than
                        // a cancel is logged.
                        CancelableOperation.ExecuteInThread((SimpleCommunicationsContext oc) =>
                        {
                            if (!HMI_SERVER.ExecuteAbortFileTransfers(_ctrl.CommandQueue, oc))
                                throw new ApplicationException(oc.Error.ErrorString);
                        }, new SimpleCommunicationsContext(), _defaultUIDelay);
                    }
                    catch (Exception ex)
                    {
                        if (!ex.IsCancel())
                            Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                    }
                }
            }

            public void ExecuteReEnable()
            {
                // Pre-decrement: only the call that brings the counter to zero or below goes on to
                // send commands.
                if (--_useCounter > 0)
                    return;

                if (_supportsAbortTransfer || _hmiFileTransferred)
                {
                    try
                    {
                        CancelableOperation.ExecuteInThread((SimpleCommunicationsContext oc) =>
                        {
                            // Each command is sent only when it applies. If the first fails, the
                            // exception skips the HMI event.
                            if (_supportsAbortTransfer && !HMI_SERVER.ExecuteReEnableFileTransfers(_ctrl.CommandQueue, oc))
                                throw new ApplicationException(oc.Error.ErrorString);
                            if (_hmiFileTransferred && !HMI_SERVER.ExecuteSetHmiFileEvent(_ctrl.CommandQueue, ProgramType_t.hmiDesign, oc))
                                throw new ApplicationException(oc.Error.ErrorString);
                        }, new SimpleCommunicationsContext(), _defaultUIDelay);
                    }
                    catch (Exception ex)
                    {
                        if (!ex.IsCancel())
                            Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                    }
                }
            }
        }
#endregion CommandFileTransferHelper

#region FileTransferHelper
        /// <summary>
        /// Scope wrapper that pauses HMI transfers on construction and resumes them on Dispose. The
        /// controller's _cmdFileTransferHelper must be non-null when it is constructed.
        /// </summary>
        private class FileTransferHelper : IDisposable
        {
#nullable disable
            private Controller _ctrl;
#nullable enable

            public FileTransferHelper(Controller ctrl, bool hmiFileTransferred)
            {
                _ctrl = ctrl;
                _ctrl._cmdFileTransferHelper!.ExecuteDisable(hmiFileTransferred);
            }

            ~FileTransferHelper()
            {

            }

            /// <summary>
            /// Implemented explicitly, so it is reachable only through IDisposable, as a using
            /// statement does. Clearing _ctrl first makes every later Dispose a no-op.
            /// </summary>
            void IDisposable.Dispose()
            {
                var ctrl = _ctrl;
                _ctrl = null!;
                if (ctrl is object)
                {
                    GC.SuppressFinalize(this);
                    ctrl._cmdFileTransferHelper!.ExecuteReEnable();
                }
            }
        }
#endregion FileTransferHelper
    }
#endregion Controller class
}
