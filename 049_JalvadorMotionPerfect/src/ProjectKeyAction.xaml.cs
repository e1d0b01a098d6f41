using System.Collections.Generic;
using System.Linq;
using Pelrorix.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Content of the "resolve project key" dialog: generate a new key for the encryption group or
    /// use an existing one.
    /// </summary>
    public partial class ProjectKeyAction
    {
        public enum ProjectKeyOption
        {
            GenerateNew,
            UseExisting
        }

        public ProjectKeyOption Option { get; private set; }

        /// <summary>
        /// Text shown above the choices; null or empty hides it.
        /// </summary>
        public string TopMessage
        {
            get { return __topMessage.Text; }
            set { __topMessage.Text = value; }
        }

        public bool ShowGroup { get; private set; }

        public string Group { get; private set; }

        /// <summary>
        /// The encrypted programs of the group.
        /// </summary>
        public IEnumerable<IEncryptableItem> Programs { get; private set; }

        public ProjectKeyAction(TaskDialogWindow parentWindow, bool showGroup, string group, IEnumerable<IEncryptableItem> programs)
        {
            ShowGroup = showGroup;
            Group = group;
            Programs = programs.ToList();
            DataContext = this;
            Option = ProjectKeyOption.GenerateNew;

            InitializeComponent();

            this.__btnGenerateNew.Click += (o, e) =>
            {
                Option = ProjectKeyOption.GenerateNew;
                parentWindow.DialogResult = true;
            };

            this.__btnUseExisting.Click += (o, e) =>
            {
                Option = ProjectKeyOption.UseExisting;
                parentWindow.DialogResult = true;
            };
        }
    }
}
