using System.ComponentModel;
using System.IO;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// An external program that compares / merges two program texts: its name (as the
    /// ProgramMergeProvider setting keeps it), executable and argument pattern.
    /// </summary>
    public class MergeTool : INotifyPropertyChanged
    {
        public MergeTool(string name, string exe, string args, bool isCustom)
        {
            Name = name;
            Exe = exe;
            Args = args;
            IsCustom = isCustom;
            RefreshInstallStatus();
        }

        public string Name { get; private set; }
        public string Exe { get; private set; }
        public string Args { get; private set; }
        public bool IsCustom { get; private set; }

        private bool _isInstalled;
        /// <summary>
        /// True while the executable exists.
        /// </summary>
        public bool IsInstalled
        {
            get { return _isInstalled; }
            private set
            {
                if (_isInstalled != value)
                {
                    _isInstalled = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsInstalled"));
                }
            }
        }

        public void RefreshInstallStatus()
        {
            IsInstalled = !string.IsNullOrEmpty(Exe) && File.Exists(Exe);
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
