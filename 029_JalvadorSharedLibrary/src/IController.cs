using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using System.Windows;
using System.ComponentModel;

using System.Diagnostics;
using Jalvador.SharedLibrary.XSD;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;

using Jalvador.SharedLibrary.Global;



namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Controller interface used by all components requiring access to controller endpoint.
    /// </summary>
    public interface IController : IGroupManager, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised to indicate that the connection state is about to change
        /// </summary>
        event OnConnectionStateChange ConnectionStateChanging;
        /// <summary>
        /// Raised to indicate that the connection state has changed
        /// </summary>
        event OnConnectionStateChange ConnectionStateChanged;

        /// <summary>
        /// Raised when controller enters\leaves connection state change sequence
        /// </summary>
        event ConnectionStateChangeSequenceHandler ConnectionStateChangeSequenceChanged;

        /// <summary>
        /// Raised when the state of the running program changes
        /// </summary>
        event ProgramStateChangedHandler ProgramStateChanged;

        /// <summary>
        /// Raised when the controller compiles a file
        /// </summary>
        event EventHandler<COMPILEStateEventArgs> CompileStateChanged;

        /// <summary>
        /// Raised when the controller states sub-system (CoreFunAsyncThread) has reported a file state change
        /// (e.g SDCard has been inserted or SDCard open status has been changed)
        /// </summary>
        event EventHandler<ControllerFileStateEventArgs> FileStateChanged;

        /// <summary>
        /// A list of strings representing absolute file paths (E.G. /TMP/filename, /SP/filename)
        /// Any file paths in this list are ignored from being reported in the FileStateChanged event
        /// Previously the Project Tree was being refreshed when the Scanner project was created
        /// These new files triggered the CoreFuncAsync thread to report a file state change, triggering the Project Tree refreshed
        /// </summary>
        List<string> ControllerFileStateTrackerIgnoreList { get; }

        /// <summary>
        /// Raised when breakpoint reached
        /// </summary>
        event ProgramBreakpointHandler ProgramBreakpoint;

        /// <summary>
        /// Raised when an asynchronous message is received.
        /// </summary>
        event AsyncControllerEventMessageHandler AsyncMessage;

        /// <summary>
        /// Event notifying about cache Axis Statis values cache clearing
        /// </summary>
        event EventHandler StaticCacheCleared;


        /// <summary>
        /// Event indicating about changes in working IOLines definitions for an intelligent device
        /// </summary>
        event EventHandler IOLinesChanged;


        /// <summary>
        /// Event indicating user hit to set or clear a breakpoint
        /// </summary>
        event BreakpointEventDelegate BreakpointEdit;

        ///<summary>
        /// Event raised when a previously seen program storage item is removed from the controller
        ///</summary>
        event RemoveProjectItemRemoteStateHandler OnItemRemoved;

        /// <summary>
        /// Event raised when a program item has been renamed in a storage
        /// </summary>
        event RenameItemHandler OnItemRenamed;

        /// <summary>
        /// Event raised when table protection has been changed for the controller
        /// </summary>
        event EventHandler<TableProtectEventArgs> TableProtectChanged;

        /// <summary>
        /// Gets main window the controller instance is attached to
        /// </summary>
        IMainWindow MainWindow { get; }

        /// <summary>
        /// Gets connection state
        /// </summary>
        ConnectionState ConnectionState { get; }

        /// <summary>
        /// Gets whether controller is entering\leaving connection state change sequence
        /// </summary> 
        bool IsInConnectionStateChangeSequence { get; }

        /// <summary>
        /// Gets current connection settings.
        /// </summary>
        IConnectionSettings ConnectionSettings { get; }

        /// <summary>
        /// Gets whether to cancel connection.
        /// </summary>
        bool ConnectionCancel { get; }

        /// <summary>
        /// Gets product id
        /// </summary>
        int ProductId { get; }

        /// <summary>
        /// Gets product name
        /// </summary>
        string ProductName { get; }

        /// <summary>
        /// Gets whether communications are connected.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Gets whether communications are in channel mode.
        /// </summary>
        bool IsInChannelMode { get; }

        /// <summary>
        /// Gets whether communications are synchronized in non-channel mode.
        /// </summary>
        bool IsSynchronized { get; }

        /// <summary>
        /// Gets whether communications are locked for exclusive use by the current communications identifier.
        /// </summary>
        bool IsLocked { get; }

        /// <summary>
        /// Gets information about device connected (human readable).
        /// </summary>
        string ConnectionInfo { get; }

        /// <summary>
        /// Gets command queue.
        /// </summary>
        CommandQueue CommandQueue { get; }

        /// <summary>
        /// Gest asynchronous events interface.
        /// </summary>
        CommEvents Events { get; }

        /// <summary>
        /// Gets cache controller operation variables.
        /// </summary>
        IControllerSystemVariables SysVars { get;}

        /// <summary>
        /// Gets cache controller axis parameters.
        /// </summary>
        IControllerAxisParameters AxisParams { get;}

        /// <summary>
        /// Gets periodic asynchronous updater associated with SYSVARS and AxisParams
        /// </summary>
        PeriodicAsyncUpdater PeriodicUpdater { get; }

        /// <summary>
        /// Indicates is the firmware version Alpha, Beta or Internal.
        /// </summary>
        bool IsTestFirmwareBuild { get; }

        /// <summary>
        /// Returns firmware version number.
        /// </summary>
        double FirmwareVersion { get; }

        /// <summary>
        /// Gets number of meaningful digits of firmware version (e.g. 1, 1.38 and 1.38.3 have number of digits equal to 1, 2 and 3)
        /// </summary>
        int FirmwareVersionDigits { get; }

        /// <summary>
        /// Returns official firmware version string.
        /// </summary>
        string OfficialVersion { get; }

        /// <summary>
        /// Returns full firmware version string.
        /// </summary>
        string FullVersionString { get; }


        /// <summary>
        /// Gets3 PC serial number (from secure area)
        /// </summary>
        string SerialNumber { get; }

        /// <summary>
        /// Gets controller feature flags
        /// </summary>
        ulong HWDEF_FEATURES { get; }

        /// <summary>
        /// Gets current ParamBlock handler
        /// </summary>
        IParamBlockHandler ParamBlockHandler { get; }

        /// <summary>
        /// Gets controller token table
        /// </summary>
        ITokenTable TokenTable { get; }

        /// <summary>
        /// Gets controller static data extracted from flash first\last record.
        /// </summary>
        controllerStaticData_t StaticData { get; }

        /// <summary>
        /// Gets the list of IAxis instances of the controller.
        /// </summary>
        IReadOnlyList<IAxis> Axes { get; }

        /// <summary>
        /// Gets actual number of leaf INs that controller has on setup.
        /// </summary>
        int RealIN { get; }

        /// <summary>
        /// Gets actual number of leaf IOs that controller has on setup.
        /// </summary>
        int RealIO { get; }

        /// <summary>
        /// Gets actual number of leaf AINs that controller has on setup.
        /// </summary>
        int RealAIN { get; }

        /// <summary>
        /// Gets actual number of leaf AOUTs that controller has on setup.
        /// </summary>
        int RealAOUT { get; }

        /// <summary>
        /// Gets actual number of leaf DVs that controller has on setup.
        /// </summary>
        int RealDV { get; }

        /// <summary>
        /// Gets maximum number of leaf INs that controller can support.
        /// </summary>
        int MaxIN { get; }

        /// <summary>
        /// Gets maximum number of leaf IOs that controller can support.
        /// </summary>
        int MaxIO { get; }

        /// <summary>
        /// Gets maximum number of leaf AINs that controller can support.
        /// </summary>
        int MaxAIN { get; }

        /// <summary>
        /// Gets maximum number of leaf AOUTs that controller can support.
        /// </summary>
        int MaxAOUT { get; }

        /// <summary>
        /// Gets maximum number of leaf DVs that controller can support.
        /// </summary>
        int MaxDV { get; }

        /// <summary>
        /// Digital lines of the controller's current setup, as opposed to the analogue ones listed
        /// next; implementers raise IOLinesChanged when this set changes.
        /// </summary>
        IEnumerable<IIOLine> DigitalIOLines { get; }
        /// <summary>
        /// Analogue counterpart of DigitalIOLines.
        /// </summary>
        IEnumerable<IIOLine> AnalogueIOLines { get; }

        /// <summary>
        /// Modules known to the controller, enumerated without a defined order.
        /// </summary>
        IEnumerable<ControllerModule> Modules { get; }

        /// <summary>
        /// Remote states of items the controller reports in its storages; these are the objects
        /// passed to RunProgram, StopProgram and the process lookups below.
        /// </summary>
        IEnumerable<IProjectItemRemoteState> RemoteStates { get; }

        /// <summary>
        /// Remote states the controller reports that do not map to any known project item.
        /// </summary>
        IEnumerable<IProjectItemRemoteState> UnknownRemoteStates { get; }

        /// <summary>
        /// Repository holding project data kept on the controller side; modifications are grouped
        /// by CreateRemoteProjectDataModifiedEventLock.
        /// </summary>
        PropertyRepository RemoteProjectDataRepository { get; }


        /// <summary>
        /// Gets a value indicating whether an SD card is present in the controller
        /// </summary>
        bool IsSDCardPresent { get; }

        /// <summary>
        /// Gets the change notifier which is used to cache information about all running processes
        /// </summary>
        ProcessExecutionChangeNotifier ExecutionChangeNotifier { get; }

        /// <summary>
        /// Gets a value indicating whether there are any programs running
        /// </summary>
        bool HasProgramsRunning { get; }

        /// <summary>
        /// Provides means to instantiate services of a controller in connected\disconnected mode
        /// </summary>
        ControllerServiceProvider ProgrammingServices { get; }

        /// <summary>
        /// Opens requested communications capability.
        /// </summary>
        /// <param name="capability">Capability to open.</param>
        /// <param name="context">Communications context of the caller.</param>
        /// <returns>Handle to the open capability.</returns>
        IDisposable OpenCapability(CommunicationsCapability_t capability, ICommunicationsContext context);

        /// <summary>
        /// Loads or retrieves a text file.
        /// </summary>
        /// <param name="pc_stream">Stream on PC side.</param>
        /// <param name="mc_area">Controller file system area.</param>
        /// <param name="mc_file">Controller filename.</param>
        /// <param name="protocol">Transfer protocol to use.</param>
        /// <param name="compression">Stream compressed in download progress.</param>
        /// <param name="compression_level">Compression level.</param>
        /// <param name="decompression">Stream decompressed in upload progress.</param>
        /// <param name="timeout">Enable timeout on inactivity.</param>
        /// <param name="timeout_seconds">Timeout in seconds.</param>
        /// <param name="direction">Transfer direction.</param>
        /// <param name="send_char_back_on_receive">Send previous character back after receiving current character.</param>
        /// <param name="context">Communications context of the caller.</param>
        /// <param name="done">Event to set when operation is finished.</param>
        /// <returns>True if operation completed successfully, false otherwise.</returns>
        bool TextFileLoader(Stream pc_stream, TextFileLoaderProtocol.transfer_mc_area mc_area, string mc_file, TextFileLoaderProtocol.transfer_protocol protocol, bool compression, int compression_level, bool decompression, bool timeout, int timeout_seconds, TextFileLoaderProtocol.transfer_direction direction, bool send_char_back_on_receive, ICommunicationsContext context, ManualResetEvent done);

        /// <summary>
        /// Aborts text file loader if running.
        /// </summary>
        void AbortTextFileLoader();


        /// <summary>
        /// Transfers a project item to the controller using the given transfer context and returns
        /// whether the transfer succeeded.
        /// </summary>
        bool TransferToController(IProjectItem item, TransferToControllerContext context);



        /// <summary>
        /// Transfers a file from PC to indicated storage in the controller.
        /// </summary>
        /// <param name="pathSourceFile">Name of PC file.</param>
        /// <param name="itemName">Name of the controller program.</param>
        /// <param name="dest">Storage to which to transfer.</param>
        /// <remarks>Capability must have been opened.</remarks>
        void TransferTmpFileToController(string pathSourceFile, string itemName, ProgramStorage_t dest);


        /// <summary>
        /// Transfers a project item back from the controller and returns whether it succeeded; the
        /// overload below works on a PC path and a storage instead of an item.
        /// </summary>
        bool TransferFromController(IProjectItem item);

        /// <summary>
        /// Transfers a file from a particular storage in the controller.
        /// </summary>
        /// <param name="pathTargetFile">Name of PC file.</param>
        /// <param name="itemName">Name of the controller program.</param>
        /// <param name="itemType">Type of the controller program.</param>
        /// <param name="source">Source from which to transfer.</param>
        void TransferFromController(string pathTargetFile, string itemName, ProgramType_t itemType, ProgramStorage_t source);

        /// <summary>
        /// Removes a file from SRAM or CPU bank of controller memory.
        /// </summary>
        /// <param name="itemName">Program to remove.</param>
        /// <param name="storage">The type of TMP to remove</param>
        void RemoveTmpFile(string itemName, ProgramStorage_t storage);

        /// <summary>
        /// Runs an item in it's assigned task with or without debugging.
        /// 
        /// </summary>
        void RunProgram(IProjectItemRemoteState prs, int process);

        /// <summary>
        /// Runs an item without debugging.
        /// </summary>
        void RunProgram(IProjectItemRemoteState prs);

        /// <summary>
        /// Steps an item in it's assigned task.
        /// </summary>
        void StepProgram(IProjectItemRemoteState prs, int process);

        /// <summary>
        /// Steps an item without debugging.
        /// </summary>
        void StepProgram(IProjectItemRemoteState prs);

        /// <summary>
        /// Continues an item in it's assigned task with or without debugging.
        /// </summary>
        void ProgramContinueRun(IProjectItemRemoteState prs, int process);

        /// <summary>
        /// Stops an item from running in it's assigned task.
        /// </summary>
        void StopProgram(IProjectItemRemoteState prs, int process);


        /// <summary>
        /// Stops an item from running.
        /// </summary>
        void StopProgram(IProjectItemRemoteState prs);

        /// <summary>
        /// Checks the CRC of a project item against the controller copy; true means they agree.
        /// </summary>
        bool ProgramCRCCheck(IProjectItem item);

        /// <summary>
        /// Reads the 16-bit CRC the controller holds for a program; crc is only meaningful when the
        /// call returns true.
        /// </summary>
        bool GetProgramCRC(string programName, out UInt16 crc);

        /// <summary>
        /// Gets batch of connection parameters .
        /// </summary>
        /// <returns>
        /// Key value pairs holding connection parameters values with predefined keys.
        /// </returns>
        Dictionary<string, string> GetConnectionParameters();

        /// <summary>
        /// Checks if a Jalvador valid item name has been provided.
        /// </summary>
        /// <param name="name">name to check</param>
        /// <param name="checkExisting">perform check for existing item</param>
        /// <param name="error">Error message to return if name is invalid.</param>
        bool CanBeItemName(string name, bool checkExisting, out string error);

        /// <summary>
        /// Gets object attached to controller file manager.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <returns>Object looked for if found otherwise false.</returns>
        object GetAttachedObject(string name);

        /// <summary>
        /// Sets object for controller file manager.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="obj">Object.</param>
        void SetAttachedObject(string name, object obj);

        /// <summary>
        /// Updates the reported axes
        /// </summary>
        /// <param name="context">Communications context of the caller.</param>
        void UpdateAxes(ICommunicationsContext context);

        /// <summary>
        /// Updates the live IO lines
        /// </summary>
        /// <param name="context">Communications context of the caller.</param>
        void UpdateIOLines(ICommunicationsContext context);

        /// <summary>
        /// Returns controller security code
        /// </summary>
        /// <returns>Security code</returns>
        string GetSecurityCode();

        /// <summary>
        /// Sets/modifies/removes controller security code
        /// </summary>
        /// <param name="securityCode">Security code to set the security code to</param>
        /// <param name="fec">Security code to change</param>
        /// <param name="keyType">Key type to set</param>
        void SetSecurityCode(string securityCode, string fec, PROJECT_ENCRYPTION.KeyType_t keyType);

        /// <summary>
        /// Sets controller to store project encryption key (if no key is set does nothing) or removes key (empty <paramref name="projectKey"/> specified).
        /// </summary>
        /// <param name="projectKey">Project key</param>
        /// <param name="keyType">key type to set/reset</param>
        void SetProjectKey(string projectKey, PROJECT_ENCRYPTION.KeyType_t keyType);

        /// <summary>
        /// Checks whether program item is running.
        /// </summary>
        /// <param name="rs">Remote state object</param>
        /// <returns>True if program item is running, otherwise false</returns>
        bool HasRunningProcessFor(IProjectItemRemoteState rs);

        /// <summary>
        /// Finds a process with particular process number, or, if not exists, returns the first process matching remote state descriptor object.
        /// </summary>
        /// <param name="pid">Process number to locate, on exit set to reported process' id if there is process with such id in process list. Otherwise
        /// it is set to -1.</param>
        /// <param name="rs">Remote state object to match against</param>
        /// <returns>First match for a process number or remote project item, otherwise null.</returns>
        IRunningProcess FindProcessOrDefault(ref int pid, IProjectItemRemoteState rs = null);

        /// <summary>
        /// Find a process with a particular process number
        /// </summary>
        /// <param name="pid">Process id to locate</param>
        /// <returns>A running process object</returns>
        IRunningProcess FindProcess(int pid);

        /// <summary>
        /// Enumerates processes representing a remote project item.
        /// </summary>
        /// <param name="rs">Item to enumerate processes for.</param>
        /// <returns>Enumerated list of processes matching the item.</returns>
        IEnumerable<IRunningProcess> EnumerateProcessesFor(IProjectItemRemoteState rs);

        /// <summary>
        /// Opens a transfer scope for one file; dispose the result to end it, ideally in a using
        /// block so it also ends on exceptions. updateFiles and storageMask choose what is
        /// refreshed afterwards.
        /// </summary>
        IDisposable BeginTransfer(string fileName = null, bool updateFiles = true, StorageMask storageMask = StorageMask.all);

        /// <summary>
        /// Creates RAII lock for modification of remote project data.
        /// </summary>
        /// <returns>An IDisposable object to wrap lock into a using() statement.</returns>
        IDisposable CreateRemoteProjectDataModifiedEventLock();

        /// <summary>
        /// Creates RAII instance to perform code in controller file transfer.
        /// </summary>
        /// <param name="hmiFileTransferred">After disposed notify controller file manager that hmi project files has been transferred</param>
        /// <returns>RAII wrapper type</returns>
        IDisposable CreateFileTransferHelper(bool hmiFileTransferred);

        /// <summary>
        /// Remove all breakpoints from program
        /// </summary>
        /// <param name="p">Program to remove breakpoints on</param>
        void RemoveAllBreakpoints(Program p);

        /// <summary>
        /// Sets a breakpoint in a program
        /// </summary>
        /// <param name="p">Program to set breakpoint at</param>
        /// <param name="line">line to set breakpoint on</param>
        void SetBreakpoint(Program p, int line);

        /// <summary>
        /// Removes a breakpoint in a program
        /// </summary>
        /// <param name="p">Program to remove the breakpoint from</param>
        /// <param name="line">Line from which to remove breakpoint</param>
        void RemoveBreakpoint(Program p, int line);

        /// <summary>
        /// Sends the breakpoints to the controller
        /// </summary>
        /// <param name="p">Program to send to the controller</param>
        void WriteBreakpointsToController(Program p);

        /// <summary>
        /// Gets the breakpoints from the controller
        /// </summary>
        /// <param name="p">Program to get the breakpoints for</param>
        void ReadBreakpointsFromController(Program p);

        /// <summary>
        /// Normalizes end of line in program and AppPage files
        /// </summary>
        /// <param name="p">The file to normalize</param>
        /// <param name="upload">Set to true if upload else false if download</param>
        void UnifyEndOfLine(Program p, bool upload = false);

        /// <summary>
        /// Removes breakpoints set in program not in controller and set breakpoints set in controller not in program
        /// </summary>
        /// <param name="p">Program to update the breakpoints for</param>
        void SynchBreakpointsWithController(Program p);

        /// <summary>
        /// Asks the controller to compile the item and returns the resulting error context.
        /// </summary>
        ErrorContext.MinoLinError CompileProgram(IProjectItemRemoteState prs);

        /// <summary>
        /// Reads the process list; propertiesToUpdate limits which extended properties are fetched,
        /// so fewer flags mean less traffic.
        /// </summary>
        List<PROCESS.ProcessEntry> GetProcessList(ICommunicationsContext context, PROCESS.ProcessEntry.ExtendedProperty propertiesToUpdate);

        /// <summary>
        /// Marks the item to start automatically on the given process.
        /// </summary>
        void SetAutorun(IRunnableItem prs, int process);

        /// <summary>
        /// Removes any autorun mark for the item.
        /// </summary>
        void ClearAutorun(IRunnableItem prs);

        /// <summary>
        /// Halts every running program; motionstop chooses whether motion is stopped as well.
        /// </summary>
        void HaltRunningPrograms(bool motionstop);

        /// <summary>
        /// Creates an empty item of the given type on the controller.
        /// </summary>
        void CreateItem(string name, ProgramType_t type);
    }
}
