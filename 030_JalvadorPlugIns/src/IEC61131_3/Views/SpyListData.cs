using System.Collections.Generic;
using System.Text;
using Jalvador.BaseLib;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// One spy list offered for conversion to a watch window: its "Task\List" name, its variables
    /// and the watch window (1 to 4) it goes to.
    /// </summary>
    public class SpyListData : NotifyPropertyChangedBase
    {
        private int _watchIndex = 1;

        public SpyListData(string name, List<string> variables, int defaultWatchIndex)
        {
            // TaskName is the text before the first backslash. It stays null when the name has
            // no backslash or starts with one (index 0).
            int index = name.IndexOf('\\');
            if (index > 0)
            {
                this.TaskName = name.Substring(0, index);
            }
            this.Variables = variables;
            this.Name = name;
            this.WatchIndex = defaultWatchIndex;
            StringBuilder builder = new StringBuilder();
            foreach (string str in variables)
            {
                if (builder.Length != 0)
                {
                    builder.Append("\r\n");
                }
                builder.Append(str.Replace('/', '\\'));
            }
            this.Summary = builder.ToString();
        }

        public string TaskName { get; private set; }

        public string Name { get; private set; }

        public List<string> Variables { get; private set; }

        /// <summary>
        /// The variables, one a line, with '\' for '/'.
        /// </summary>
        public string Summary { get; private set; }

        public int WatchIndex
        {
            get { return _watchIndex; }
            set
            {
                if (_watchIndex != value)
                {
                    _watchIndex = value;
                    NotifyPropertyChanged("WatchIndex");
                }
            }
        }
    }
}
