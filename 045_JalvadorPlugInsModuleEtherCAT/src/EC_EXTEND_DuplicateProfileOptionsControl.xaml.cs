/*
 * Supplies the choice panel inside a task dialog for duplicating a profile. The two buttons choose
 * between copying only the profile and copying everything. Each button records the choice in
 * DuplicateAll and then closes the dialog with a true result, so the caller reads DuplicateAll
 * after the dialog returns.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;


namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// Interaction logic for EC_EXTEND_DuplicateProfileOptionsControl.xaml
    /// </summary>
    public partial class EC_EXTEND_DuplicateProfileOptionsControl : UserControl
    {
        public bool DuplicateAll { get; private set; }


        public EC_EXTEND_DuplicateProfileOptionsControl(Pelrorix.Windows.Controls.TaskDialogWindow tdw)
        {
            InitializeComponent();

            this.__tdcbDuplicateProfileOnly.Click += (o, e) =>
            {
                this.DuplicateAll = false;
                ((Window)tdw).DialogResult = true;
            };

            this.__tdcbDuplicateAll.Click += (o, e) =>
            {
                this.DuplicateAll = true;
                ((Window)tdw).DialogResult = true;
            };
        }
    }
}
