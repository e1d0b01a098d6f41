using System.Linq;
using System.Collections.Generic;

using Jalvador.BaseLib;
using Jalvador.SharedLibrary.XSD;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Represents the data displayed as a part of a ProcessAffinity combo box
    /// </summary>
    public class ProcessAffinityItem : NotifyPropertyChangedBase
    {
        #region Statics and Constants

        /// <summary>
        /// Marks the "no autorun" entry; chosen so it cannot clash with -1 (the default entry) or
        /// any real process number.
        /// </summary>
        public const int InvalidProcessNumber = -65535;

        /// <summary>
        /// Returns an array of process affinity data for use in the config GUI
        /// </summary>
        public static ProcessAffinityItem[] GenerateProcessList(programsConfig_t programConfig, string processNoAutorunName)
        {
            List<ProcessAffinityItem> processAffinityList =
                new List<ProcessAffinityItem>();
            // A null name leaves out the "no autorun" entry entirely, so the list then starts with
            // the default entry.
            if (processNoAutorunName != null)
            {
                processAffinityList.Add(
                    new ProcessAffinityItem()
                    {
                        ProcessNum = InvalidProcessNumber,
                        FriendlyName = processNoAutorunName,
                    });
            }
            // The default entry uses -1 and is always present, even when the config allows no
            // numbered processes.
            processAffinityList.Add(
                new ProcessAffinityItem()
                {
                    ProcessNum = -1,
                    FriendlyName = StringTable.StrDefault,
                });
            // One entry per process from FirstProcessIndex up to but not including MaxProcesses;
            // if FirstProcessIndex is not below MaxProcesses, no numbered entries are added.
            for (int processNum = programConfig.FirstProcessIndex;
                processNum < programConfig.MaxProcesses;
                processNum++)
            {
                processAffinityList.Add(new ProcessAffinityItem()
                {
                    ProcessNum = processNum,
                    FriendlyName = processNum.ToString(),
                });
            }
            return processAffinityList.ToArray();
        }

        #endregion // Statics and Constants

        #region Properties

        int _processNum;
        /// <summary>
        /// Process number
        /// </summary>
        public int ProcessNum
        {
            get { return _processNum; }
            set
            {
                // Raises PropertyChanged only on a real change, so assigning the same value does
                // not refresh bound controls.
                if (_processNum != value)
                {
                    _processNum = value;
                    // The name passed must match the property name exactly or WPF bindings will
                    // not update.
                    this.NotifyPropertyChanged("ProcessNum");
                }
            }
        }

        string _friendlyName;
        /// <summary>
        /// The string used over the UI, eg. "Process" or "Uncompiled NC Program"
        /// </summary>
        public string FriendlyName
        {
            get { return _friendlyName; }
            set
            {
                if (_friendlyName != value)
                {
                    _friendlyName = value;
                    this.NotifyPropertyChanged("FriendlyName");
                }
            }
        }

        bool _isUsed;
        /// <summary>
        /// Indicates the specific pipe/process is configured to run a program on autorun.
        /// </summary>
        public bool IsUsed
        {
            get { return _isUsed; }
            set
            {
                if (_isUsed != value)
                {
                    _isUsed = value;
                    this.NotifyPropertyChanged("IsUsed");
                }
            }
        }

        string _programName;
        /// <summary>
        /// Program name of the process
        /// </summary>
        public string ProgramName
        {
            get { return _programName; }
            set
            {
                if (_programName != value)
                {
                    _programName = value;
                    this.NotifyPropertyChanged("ProgramName");
                }
            }
        }

        #endregion // Properties
    }
}
