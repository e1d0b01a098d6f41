using Microsoft.Win32;
using Pelrorix.Windows.Controls;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using TM = Jalvador.MotionPerfect;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for DeletePackageAction.xaml
    /// </summary>
    public partial class DeletePackageAction : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The parent's DialogResult is set by the buttons here, and setting it closes that window.
        /// </summary>
        private TaskDialogWindow _parent;

        /// <summary>
        /// If <c>true</c>, the whole package will be deleted (including backup and ethercat_xml) for all versions. Otherwise we delete backup and ethercat_xml
        /// for the selected version.
        /// </summary>
        public bool DeleteAll { get; private set; }

        /// <summary>
        /// The text used to indicate that only the selected version will be deleted
        /// </summary>
        public string DeleteSelectedVersionText { get; private set; }

        /// <summary>
        /// The text used to indicate that all versions will be deleted
        /// </summary>
        public string DeleteAllVersionsText { get; private set; }

        /// <summary>
        /// Panel offering to delete either the selected version or all versions of a package.
        /// </summary>
        public DeletePackageAction(TaskDialogWindow parent, string packageName, string version)
        {
            _parent = parent;
            // The format string takes the version as {0} and the package name as {1}.
            DeleteSelectedVersionText = string.Format(StringTable.StrDeleteSelectedPackage_0_1_, version, packageName);
            DeleteAllVersionsText = string.Format(StringTable.StrDeleteAllPackage_0_, packageName);

            // Set the datacontext to this so that we can bind to properties like the title etc
            DataContext = this;

            InitializeComponent();
            // DeleteAll is assigned before DialogResult because setting DialogResult closes the
            // parent window.
            this.__btnSelectedVersion.Click += (o, e) => { DeleteAll = false; _parent.DialogResult = true; };
            this.__btnAll.Click += (o, e) => { DeleteAll = true; _parent.DialogResult = true; };
            // Cancel leaves DeleteAll at its default of false, so callers must check DialogResult
            // before acting on DeleteAll.
            this.__btnCancel.Click += (o, e) => { _parent.DialogResult = false; };
        }

    }
}
