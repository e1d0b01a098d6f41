/*
 * Holds the state of a firmware-load wizard and checks a chosen upgrade file against the connected
 * controller. The constructor receives the controller, its connection, a reconnect helper, the
 * boot-mode flag and optional static data. Setting FileName runs ValidateFile, which checks the
 * file name against SystemFilePrefixes and compares a compatibility ID read from the controller
 * with one read from the end of the file. The result is stored in LoadError for binding. The
 * static helpers query the controller on a worker thread or inspect its static data, and they turn
 * communication failures into defaults rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using static Jalvador.CommunicationsLibrary.FILE;
using static Jalvador.CommunicationsLibrary.SystemVariable;

namespace Jalvador.MotionPerfect
{
    public class LoadFirmwareContext : NotifyPropertyChangedBase
    {
        public enum StorePhase
        {
            Before,
            During,
            After
        }

        public enum ReconnectPhase
        {
            FirstAttempt,
            ConfirmSecondAttempt,
            SecondAttempt
        }

        private ControllerConnection _connection = default;
        private Controller _controller = default;
        private controllerStaticData_t _controllerStaticData = default;
        private ReconnectHelper _rh = default;
        private StorePhase _storePhase = default;
        private ReconnectPhase _reconnectPhase = default;
        /// <summary>
        /// Tracks the controller's current boot-mode state, while _wasInBootMode keeps the value
        /// given at construction.
        /// </summary>
        private bool _inBootMode = default;
        private bool _wasInBootMode = default;
        private bool _flashProgrammed = default;
        private string _fileName = default;
        /// <summary>
        /// Starts with the "no file selected" message, so HasLoadError is true until a file is
        /// chosen.
        /// </summary>
        private string _loadError = StringTable.ErrNoFileSelected;
        private string _generalError = default;
        private MainWindow _mw = default;
        /// <summary>
        /// Lazily built cache for SystemFilePrefixes. It stays null while no system software config
        /// is available.
        /// </summary>
        private List<string> _systemFilePrefixes = null;

        public LoadFirmwareContext(Controller c, ControllerConnection connection, ReconnectHelper rh, bool inBootMode, MainWindow mw, controllerStaticData_t staticData)
        {
            Controller = c;
            Connection = connection;
            ReconnectHelper = rh;
            _inBootMode = inBootMode;
            _wasInBootMode = inBootMode;
            _mw = mw;
            _controllerStaticData = staticData;
        }

        public ControllerConnection Connection
        {
            get => _connection;
            set => _connection = value;
        }

        public Controller Controller
        {
            get => _controller;
            set => _controller = value;
        }

        public ReconnectHelper ReconnectHelper
        {
            get => _rh;
            set => _rh = value;
        }

        public StorePhase StoringPhase
        {
            get => _storePhase;
            set => _storePhase = value;
        }

        public ReconnectPhase ReconnectionPhase
        {
            get => _reconnectPhase;
            set => _reconnectPhase = value;
        }
        public bool HasReconnected { get; set; } = default;

        public bool InBootMode
        {
            get => _inBootMode;
            set => _inBootMode = value;
        }

        public bool WasInBootMode
        {
            get => _wasInBootMode;
            set => _wasInBootMode = value;
        }

        public bool FlashProgrammed
        {
            get => _flashProgrammed;
            set => _flashProgrammed = value;
        }

        public bool ProgramFPGA { get; set; } = default;
        public bool ControllerSupportsFPGAProgramming { get; set; } = default;
        public bool ControllerFPGAhasFlash { get; set; } = default;

        public string FileName
        {
            get => _fileName;
            set
            {
                // Validation runs only when the name actually changes. Setting the same name again
                // does not refresh LoadError.
                if (_fileName != value)
                {
                    _fileName = value;
                    NotifyPropertyChanged("FileName");

                    if (!string.IsNullOrEmpty(_fileName))
                    {
                        bool canLoad = false;
                        // Only the message is kept. The canLoad flag is discarded here and
                        // rechecked by callers such as the wizard's next-page handler.
                        LoadError = ValidateFile(out canLoad);
                    }
                    else
                    {
                        LoadError = StringTable.ErrNoFileSelected;
                    }
                }
            }
        }

        public string LoadError
        {
            get => _loadError;
            private set
            {
                if (_loadError != value)
                {
                    _loadError = value;
                    // HasLoadError is derived from LoadError, so both names are raised to keep
                    // bindings in step.
                    NotifyPropertyChanged("HasLoadError");
                    NotifyPropertyChanged("LoadError");
                }
            }
        }

        public bool HasLoadError => !string.IsNullOrEmpty(LoadError);

        public string GeneralError
        {
            get => _generalError;
            set
            {
                if (_generalError != value)
                {
                    _generalError = value;
                    NotifyPropertyChanged("GeneralError");
                    NotifyPropertyChanged("HasGeneralError");
                }
            }
        }

        public bool HasGeneralError => !string.IsNullOrEmpty(GeneralError);


        /// <summary>
        /// Reads LINUX_ENV_COMPAT_ID from the controller on a worker thread, allowing three times
        /// the command timeout. It returns null if the get fails, if the value is not an integer,
        /// or if anything throws.
        /// </summary>
        private static int? GetCompatID(Controller controller)
        {
            int? compatibilityLevel = null;
            try
            {
                CancelableOperation.ExecuteInThread((TimeoutCommunicationsContext oc) =>
                {
                    var info = new Info_t("LINUX_ENV_COMPAT_ID");
                    oc.InitTimeout(controller.ConnectionSettings.TimeoutCommand * 3);
                    var success = ExecuteGet(controller.CommandQueue, info, null, 0, oc);
                    if (!success)
                    {
                        return;
                    }
                    if (!int.TryParse(info.value, out int level))
                    {
                        return;
                    }
                    compatibilityLevel = level;
                }, new TimeoutCommunicationsContext(), -1);
            }
            catch (Exception)
            {
            }

            return compatibilityLevel;
        }

        /// <summary>
        /// Reads a 12-byte trailer at the end of the file. The trailer must start with "COMPAT",
        /// and the remaining 6 characters are parsed as the level. For example, a file ending in
        /// "COMPAT000004" yields 4. Files shorter than 12 bytes, a missing marker, a non-numeric
        /// tail or any I/O error all yield null.
        /// </summary>
        private static int? GetFileCompatID(string fileName)
        {
            const int StringSize = 12;
            const string StringValue = "COMPAT";
            try
            {
                using (var file = File.OpenRead(fileName))
                {
                    // A seek that cannot land exactly 12 bytes before the end means the file is
                    // too short for a trailer.
                    if (file.Seek(-StringSize, SeekOrigin.End) != file.Length - StringSize)
                    {
                        return null;
                    }

                    var data = new byte[StringSize];
                    if (file.Read(data, 0, StringSize) != StringSize)
                    {
                        return null;
                    }

                    if (Encoding.UTF8.GetString(data, 0, StringValue.Length) != StringValue)
                    {
                        return null;
                    }

                    return int.TryParse(Encoding.UTF8.GetString(data, StringValue.Length, StringSize - StringValue.Length), out int level) ? level : (int?)null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns an empty string when all checks pass, otherwise one or more messages separated
        /// by blank lines. canLoad is false only when no name is set or the file cannot be opened.
        /// Prefix and compatibility problems still leave canLoad true, so those messages are
        /// advisory.
        /// </summary>
        public string ValidateFile(out bool canLoad)
        {
            canLoad = false;
            if (string.IsNullOrEmpty(FileName))
            {
                return StringTable.MsgFileError;
            }

            try
            {
                // Opening and immediately closing the file only proves that it exists and is
                // readable.
                using (File.OpenRead(FileName)) // validate file access
                {
                }
            }
            catch
            {
                return StringTable.MsgFileError;
            }

            var productName = ProductName;
            var prefixes = SystemFilePrefixes;
            canLoad = true;
            string error = string.Empty;

            var fileName = Path.GetFileName(FileName);

            if (SystemSoftwareConfig == null)
            {
                error = StringTable.StrFileErrorNoPrefix;
            }
            else if (prefixes == null || prefixes.Count <= 0)
            {
                error = string.Format(StringTable.StrFileErrorNoPrefixForController, productName);
            }
            else if (prefixes.All(prefix => !fileName.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase)
                    || (fileName.Length > prefix.Length && char.IsLetterOrDigit(fileName[prefix.Length]))))
            {
                error = string.Format(StringTable.StrFileErrorWrongPrefix, prefixes.Format(",", f => string.Format("\"{0}\"", f)), productName);
            }

            // Nullable comparisons are false when a side is null. So controller 1 with no file ID
            // gives no warning, while controller null with file 2 warns because 2 > 1 and 2 !=
            // null. Equal IDs never warn.
            var controllerCompatID = GetCompatID(Controller);
            var fileCompatID = GetFileCompatID(FileName);
            if ((controllerCompatID > 1 || fileCompatID > 1)
                && fileCompatID != controllerCompatID)
            {
                var compatIDWarning = StringTable.StrTheUpgradeFileIsNotCompatibleWithCurrentlyInstalledFirmware_ItIsRecommendedToDoFullUpgradeViaSDCard_;
                if (string.IsNullOrEmpty(error))
                {
                    error = compatIDWarning;
                }
                else
                {
                    // The compatibility warning is appended after any prefix error rather than
                    // replacing it.
                    error = error + "\n\n" + compatIDWarning;
                }
            }

            return error;
        }

        public MainWindow MainWindow
        {
            get => _mw;
            set => _mw = value;
        }

        /// <summary>
        /// Treats any error entry with errorNumber 1 in the context's error list as an unknown
        /// command.
        /// </summary>
        public static bool IsUnknownCommand(ICommunicationsContext context)
        {
            return context.Error.MinoLinErrorList.Any(tbe => tbe.errorNumber == 1);
        }

        /// <summary>
        /// Defaults to true when static data or memory info is missing. It returns false only when
        /// the memory info explicitly says there is no SD card support.
        /// </summary>
        public static bool ControllerSupportsMC(Controller controller)
        {
            if (controller.StaticData != null && controller.StaticData.Memory != null &&
                !controller.StaticData.Memory.SupportsSDMemoryCard)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a message plus a found flag. In boot mode no query is sent, so the result is the
        /// "blind" message. Outside boot mode, DETECT failing with an unknown-command error also
        /// gives the blind message. Any other failure gives an empty string with memoryCardFound
        /// false.
        /// </summary>
        public static string CheckMemoryCard(Controller controller, bool inBootMode, out bool memoryCardFound, ICommunicationsContext oc)
        {
            memoryCardFound = false;
            bool? fileCardFound = null;
            if (!inBootMode)
            {
                var ok = false;
                if (!ExecuteDETECT(controller.CommandQueue, out ok, oc))
                {
                    var toc = oc as TimeoutCommunicationsContext;
                    // An expired timeout context means the controller stopped answering. That case
                    // throws instead of being reported as "no card".
                    if (toc != null && toc.IsExpired)
                    {
                        throw new ApplicationException(StringTable.MsgCommsFailed);
                    }

                    fileCardFound = IsUnknownCommand(oc) ? (bool?)null : false;
                }
                else
                {
                    fileCardFound = ok;
                }
            }

            if (!fileCardFound.HasValue)
            {
                memoryCardFound = false;
                return StringTable.MsgMemoryCardBlind;
            }
            else if (fileCardFound.Value)
            {
                memoryCardFound = true;
                return StringTable.MsgMemoryCard;
            }

            memoryCardFound = false;
            return string.Empty;
        }

        /// <summary>
        /// Without static data, this queries CONTROL on a worker thread and treats a value above
        /// 1000 as locked. Any failure or unparsable value leaves the result false. With static
        /// data, the controller's own IsLocked is used.
        /// </summary>
        public static bool IsControllerLocked(Controller controller)
        {
            bool controllerIsLocked = false;
            if (controller.StaticData == null)
            {
                try
                {
                    CancelableOperation.ExecuteInThread((TimeoutCommunicationsContext oc) =>
                    {
                        var info = new Info_t("CONTROL");
                        oc.InitTimeout(controller.ConnectionSettings.TimeoutCommand * 3);
                        var success = ExecuteGet(controller.CommandQueue, info, null, 0, oc);
                        if (!success)
                        {
                            return;
                        }

                        if (!int.TryParse(info.value, out int control))
                        {
                            return;
                        }

                        controllerIsLocked = control > 1000;
                    }, new TimeoutCommunicationsContext(), -1);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                controllerIsLocked = controller.IsLocked;
            }

            return controllerIsLocked;
        }

        /// <summary>
        /// Static data passed to the constructor takes precedence over the controller's own values.
        /// The same precedence applies to SystemSoftwareConfig.
        /// </summary>
        public string ProductName => _controllerStaticData != null ? _controllerStaticData.Name : Controller.ProductName;

        public systemSoftwareConfig_t SystemSoftwareConfig => _controllerStaticData != null ? _controllerStaticData.SystemSoftware : Controller.StaticData?.SystemSoftware;

        /// <summary>
        /// Built once and then reused, so later config changes are not picked up. The main prefix
        /// comes first. Alternate prefixes are split on ',' or ';', trimmed, and added only if not
        /// already present, ignoring case. For example, "MC" with alternates "mc; MCX,," gives
        /// ["MC", "MCX"].
        /// </summary>
        public IReadOnlyList<string> SystemFilePrefixes
        {
            get
            {
                if (_systemFilePrefixes == null)
                {
                    var dsd = SystemSoftwareConfig;
                    if (dsd != null)
                    {
                        _systemFilePrefixes = new List<string>();
                        if (dsd.SystemFilePrefixSpecified && !string.IsNullOrWhiteSpace(dsd.SystemFilePrefix))
                        {
                            _systemFilePrefixes.Add(dsd.SystemFilePrefix.Trim());
                        }

                        if (dsd.AltSystemFilePrefixesSpecified)
                        {
                            var items = dsd.AltSystemFilePrefixes?.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                            if (items != null && items.Length > 0)
                            {
                                foreach (var i in items)
                                {
                                    if (!string.IsNullOrWhiteSpace(i))
                                    {
                                        var item = i.Trim();
                                        if (!_systemFilePrefixes.Contains(item, StringComparer.InvariantCultureIgnoreCase))
                                        {
                                            _systemFilePrefixes.Add(item);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return _systemFilePrefixes;
            }
        }
    }
}
