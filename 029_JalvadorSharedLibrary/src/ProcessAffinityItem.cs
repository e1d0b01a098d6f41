/*
 * Represents one selectable entry in a process-affinity list, with change notification on each
 * property. GenerateProcessList builds that list in a fixed order: an optional no-autorun entry, a
 * default entry, then one entry per process index. Only ProcessNum and FriendlyName are filled
 * there.
 */
using Jalvador.BaseLib;
using System.Collections.Generic;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.SharedLibrary
{
    public class ProcessAffinityItem : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Marks the optional no-autorun entry, keeping it apart from -1, which marks the default
        /// entry.
        /// </summary>
        public const int InvalidProcessNumber = -65535;

        private int _processNum;
        public int ProcessNum
        {
            get { return _processNum; }
            set
            {
                if(_processNum != value)
                {
                    _processNum = value;
                    NotifyPropertyChanged("ProcessNum");
                }
            }
        }

        private string _friendlyName;
        public string FriendlyName
        {
            get { return _friendlyName; }
            set
            {
                if (_friendlyName != value)
                {
                    _friendlyName = value;
                    NotifyPropertyChanged("FriendlyName");
                }
            }
        }

        private bool _isUsed;
        public bool IsUsed
        {
            get { return _isUsed; }
            set
            {
                if (_isUsed != value)
                {
                    _isUsed = value;
                    NotifyPropertyChanged("IsUsed");
                }
            }
        }

        private string _programName;
        public string ProgramName
        {
            get { return _programName; }
            set
            {
                if (_programName != value)
                {
                    _programName = value;
                    NotifyPropertyChanged("ProgramName");
                }
            }
        }

        /// <summary>
        /// Generate Process List for Process affinity assignment
        /// </summary>
        /// <param name="programConfig">Controller internal program configuration</param>
        /// <param name="processNoAutorunName">"No autorun" friendly name, disabled if null</param>
        /// <returns></returns>
        public static ProcessAffinityItem[] GenerateProcessList(programsConfig_t programConfig, string processNoAutorunName)
        {
            var ret = new List<ProcessAffinityItem>();
            // A null name omits this entry, while an empty string still adds it.
            if (processNoAutorunName != null)
            {
                ret.Add(new ProcessAffinityItem()
                {
                    ProcessNum = InvalidProcessNumber,
                    FriendlyName = processNoAutorunName,
                });
            }
            ret.Add(new ProcessAffinityItem()
            {
                ProcessNum = -1,
                FriendlyName = Localizable.StrDefault,
            });
            // The upper bound is exclusive. For example, FirstProcessIndex 1 and MaxProcesses 4
            // add entries 1, 2 and 3, shown by their numbers, after the default entry. A first
            // index at or above the maximum adds none.
            for (int pi = programConfig.FirstProcessIndex; pi < programConfig.MaxProcesses; pi++)
            {
                ret.Add(new ProcessAffinityItem()
                {
                    ProcessNum = pi,
                    FriendlyName = pi.ToString(),
                });
            }
            return ret.ToArray();
        }
    }
}
