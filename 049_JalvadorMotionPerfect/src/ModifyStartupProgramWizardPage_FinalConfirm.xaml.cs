/*
 * Confirmation page of the STARTUP wizard. While it is active, it relabels the buttons and handles
 * Finish by asking the user before telling the shared context to apply all editor changes and
 * closing the dialog with a positive result.
 */
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using System.Windows;
using Jalvador.MotionPerfect.LocalResources;
using System;
using Jalvador.BaseLib;
using Jalvador.MotionPerfect;
using Pelrorix.Windows.Controls;

namespace Jalvador.MotionPerfect
{
  /// <summary>
  /// Interaction logic for ModifyStartupProgramWizardPage_FinalConfirm.xaml
  /// </summary>
  public partial class ModifyStartupProgramWizardPage_FinalConfirm : WizardPageBaseWithHelp
  {
    private ModifyStartupProgramWizard.DevicesContext _drivesContext;
    public ModifyStartupProgramWizardPage_FinalConfirm(WizardDialog wd, ModifyStartupProgramWizard.DevicesContext dc)
      : base(StringTable.StrModifySTARTUPProgram, StringTable.StrWriteTheSelectedParameterValues___, wd)
    {
      DataContext = _drivesContext = dc;
      InitializeComponent();
    }

    public override string HelpKeyword { get { return "MotionPerfect/Modify_STARTUP"; } }

    public override void OnActivatePage()
    {
      base.OnActivatePage();
      // Finish is handled only while this page is active; deactivation detaches the handler and
      // restores the default button text.
      Wizard.Finish += OnFinish;

      this.FinishButtonText = StringTable.StrModify;
      this.CloseButtonText = Jalvador.MotionPerfect.LocalResources.StringTable.StrExit;
    }

    public override void OnDeactivatePage()
    {
      base.OnDeactivatePage();
      Wizard.Finish -= OnFinish;
      this.FinishButtonText = WizardPageBase.DefaultFinishButtonText;
      this.CloseButtonText = WizardPageBase.DefaultFinishButtonText;
    }

    void OnFinish(object sender, EventArgs e)
    {
      // Changes are applied only when the user answers OK. Setting DialogResult to true afterwards
      // also stops the cancel handler from warning about discarded changes.
      if (Jalvador.SharedLibrary.MPMessageBox.Show(MPMessageBox.Outlook.Question, Wizard, StringTable.StrModifySTARTUPProgram, StringTable.StrPressOKToModifySTARTUPProgram___, TaskDialogButton.OKCancel, TaskDialogResult.OK) == TaskDialogResult.OK)
      { 
        _drivesContext.ApplyAllChanges();
        Wizard.DialogResult = true;
      }
    }
  }

}
