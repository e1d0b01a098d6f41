/*
 * Represents one axis of this drive family in the intelligent-axis framework. ProductName,
 * SerialNo and IsAbsoluteEncoder are fetched on first read through the drive's module control and
 * then cached. A failed fetch registers the property for a delayed update and leaves the cached
 * value unset. Axis commands, including fault reset, are command strings run on a worker thread
 * through AxisManipulate. Errors there are logged and not rethrown. The tool window is delegated
 * to the owning drive. The tooltip and context menu come from the shared resource dictionary
 * instance.
 */
using System;
using System.Windows;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.ModulePanasonicRTEX.Themes;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.ModulePanasonicRTEX
{
    public class PanasonicRTEXAxis : IntelligentAxisBase<PanasonicRTEXDrive>
    {
        #region --- Constants ---

        public const string cmdDriveClear = "DRIVE_CLEAR";
        public const string cmdClearCurrentAlarm = "DRIVE_READ($20001)";
        public const string cmdClearAllAlarm = "DRIVE_READ($20011)";
        public const string cmdClearExternalAlarm = "DRIVE_READ($20021)";
        public const string cmdStoreInEEPROM = "DRIVE_WRITE(128,0)";
        #endregion

        #region --- Properties ---

        public override string ProductName
        {
            get
            {
                // Cached in the base property once fetched. While a fetch fails, the getter
                // returns null and tries again on the next read. SerialNo below works the same
                // way.
                if (base.ProductName == null)
                {
                    string productName;
                    if (Drive.ModuleControl.AsyncFetchInfo(Axis.Index, 66080, out productName))
                    {
                        base.ProductName = productName;
                    }
                    else
                    {
                        AddPropertyForDelayedUpdate("ProductName");
                    }
                }
                return base.ProductName;
            }
        }

        public override string SerialNo
        {
            get
            {
                if (base.SerialNo == null)
                {
                    string serialNo;
                    if (Drive.ModuleControl.AsyncFetchInfo(Axis.Index, 66096, out serialNo))
                    {
                        base.SerialNo = serialNo;
                    }
                    else
                    {
                        AddPropertyForDelayedUpdate("SerialNo");
                    }
                }
                return base.SerialNo;
            }
        }

        private bool? _isAbsoluteEncoder;
        public bool IsAbsoluteEncoder
        {
            get
            {
                // Null means not yet known. A negative info id on the drive data settles the value
                // as false at once. A failed fetch leaves it null, so the getter reports false for
                // now and fetches again on a later read.
                if (_isAbsoluteEncoder == null)
                {
                    if (Drive.DriveData.absoluteEncoderInfoId >= 0)
                    {
                        string absoluteEncoder;
                        if (Drive.ModuleControl.AsyncFetchInfo(Axis.Index, Drive.DriveData.absoluteEncoderInfoId, out absoluteEncoder))
                        {
                            int intAbsoluteEncoder;
                            // True only when the fetched text parses to 0 or 2. Any other number,
                            // or text that does not parse, caches false.
                            _isAbsoluteEncoder = (int.TryParse(absoluteEncoder, out intAbsoluteEncoder) && (intAbsoluteEncoder == 0 || intAbsoluteEncoder == 2));
                        }
                        else
                        {
                            AddPropertyForDelayedUpdate("IsAbsoluteEncoder");
                        }
                    }
                    else
                    {
                        _isAbsoluteEncoder = false;
                    }
                }
                return _isAbsoluteEncoder == null ? false : (bool)_isAbsoluteEncoder;
            }
        }

        public override string HelpKeyword
        {
            get
            {
                return "MotionPerfect/Intelligent_Drives_RTEXAxis";
            }
        }

        public override object ToolTip
        {
            get
            {
                // Resolved from the shared dictionary instance on first access and then kept on
                // the base property. ContextMenu below does the same.
                if (base.ToolTip == null)
                    base.ToolTip = PanasonicRTEXResourceDictionary.Instance[@"AxisToolTip"];
                return base.ToolTip;
            }
            protected set
            {
                base.ToolTip = value;
            }
        }

        public override object ContextMenu
        {
            get
            {
                if (base.ContextMenu == null)
                    base.ContextMenu = PanasonicRTEXResourceDictionary.Instance[@"AxisAndDriveContextMenu"];
                return base.ContextMenu;
            }
            protected set
            {
                base.ContextMenu = value;
            }
        }

        public PanasonicRTEXAxis(PanasonicRTEXDrive drive, IAxis axis)
            : base(drive, axis)
        {
            SmallImageKey = IconSet.Motor_Unknown_small;
            BigImageKey = IconSet.Motor_Unknown_big;
            // All instances share the same static connector array, which holds a single "AIN"
            // connector at offset X 0.5, Y 0.
            ConnectorsInfo = _connectorsInfo;
        }

        protected override bool InitializeCore(bool remote, bool force, ref bool childrenNeedInit, ICommunicationsContext context)
        {
            bool res = base.InitializeCore(remote, force, ref childrenNeedInit, context);

            return res;
        }

        private static connectorInfo_t[] _connectorsInfo = new connectorInfo_t[]
        {
            new connectorInfo_t()
            {
                Name = "AIN",
                Offset = new offset_t() {X = 0.5, Y = 0}
            }
        };
        #endregion

        public override IToolControl OpenToolWindow(FrameworkElement sender)
        {
            return Drive.OpenToolWindow(sender);
        }

        #region --- Intelligent Drive Command ---

        protected override void ResetFaultCore()
        {
            // A fault reset clears only the current alarm. The all-alarm and external-alarm
            // commands are not used here.
            ExecuteAxisCommand(cmdClearCurrentAlarm);
        }


        /// <summary>
        /// パナソニック固有のコマンドを実行する
        /// </summary>
        public void ExecuteAxisCommand(string axisCommand)
        {
            // Exceptions, including the ApplicationException thrown when AxisManipulate reports
            // failure, are caught and logged, so callers get no failure signal. 500 is the wait
            // value passed to CancelableOperation.ExecuteInThread.
            try
            {
                CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
                {
                    if (AxisManipulate.Execute(Drive.ModuleControl.Module.Controller.CommandQueue, axisCommand, Axis.Index, oc) == false)
                    {
                        throw new ApplicationException(oc.Error.ErrorString);
                    }
                }, new SimpleCommunicationsContext(), 500);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
            }
        }

        #endregion

        #region --- IIS300 Control Mode ---

        public override int? CtrlMode
        {
            get
            {
                // Axis types 50, 51 and 52 map to control modes 1, 2 and 3. Any other type, or a
                // null Axis, yields null.
                switch (this.Axis?.Type)
                {
                    case 50:
                        return 1;
                    case 51:
                        return 2;
                    case 52:
                        return 3;

                }
                return null;
            }
        }

        #endregion
    }
}
