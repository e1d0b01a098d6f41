/*
 * Confirmation step that only shows its title and description and relabels the Next button with
 * the reprogram text, so moving on from here enters the page that starts programming as soon as it
 * is activated.
 */
using System.Windows;
using System.Windows.Controls;

using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for ProgramFPGAWizardPage_Confirm.xaml
    /// </summary>
    public partial class ProgramFPGAWizardPage_Confirm : WizardPageBase
    {
        public ProgramFPGAWizardPage_Confirm(WizardDialog dlg) : base(StringTable.StrConfirm, StringTable.StrConfirmFPGADescription, dlg)
        {
            InitializeComponent();
        }

        public override string NextButtonText
        {
            get { return StringTable.StrReProgram; }
        }
    }
}
