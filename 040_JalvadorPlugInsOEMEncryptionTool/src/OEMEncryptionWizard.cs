/*
 * Registers one encryption task with the application host when this factory is registered. When
 * the host runs the task, it builds a two-page wizard bound to the encryption context and shows
 * it. Whether the task is offered at all depends on the controller's connection state. Install and
 * Uninstall use the same static task and key, so the host can match the removal to the earlier
 * install.
 */
using System;
using System.Windows;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Themes;
using Jalvador.PlugIns.OEMEncryptionTool.Properties;

namespace Jalvador.PlugIns.OEMEncryptionTool;

public class OEMEncryptionWizard : FactoryBase
{
    /// <summary>
    /// The field is static, so one task exists per application domain and is shared by every
    /// OEMEncryptionWizard instance.
    /// </summary>
    private static IEncryptionTask task = new ProjectEncryptorTask(
        Localizable.TitleOemEncryptionTask,
        Localizable.DescriptionOemEncryptionTask,
        IconSet.StoreKeyToController_24,
        TaskStoreOemSecurityCode,
        CanRunTaskStoreOemSecurityCode);

    protected override void OnRegister()
    {
        Install(MPSingletons.App);
    }

    protected override void OnUnregister()
    {
        Uninstall(MPSingletons.App);
    }

    public void Install(IComponentHost host)
    {
        // The key string must stay identical to the one passed in Uninstall.
        host.InstallComponent("App.EncryptionTask", task, task);
    }

    public void Uninstall(IComponentHost host)
    {
        host.UninstallComponent("App.EncryptionTask", task);
    }

    private static Window CreateStoreOemKeyWizard(IEncryptionContext enc)
    {
        var wizard = new WizardDialog();
        wizard.DataContext = enc;
        wizard.Title = Localizable.TitleWizard;
        wizard.Icon = ImageHelper.LoadCurrentImageFromResources(IconSet.StoreKeyToController_24, wizard);

        // Both pages get the same key string.
        string key = "MotionPerfect/Project_Encryption_Storing_a_User_Secutirty_Code";
        // Pages are added in order, so PageFEC comes before PageStoreSecurityCode.
        wizard.AddPage(new PageFEC(wizard, false, key));
        wizard.AddPage(new PageStoreSecurityCode(wizard, false, key));
        return wizard;
    }

    private static bool CanRunTaskStoreOemSecurityCode(IEncryptionContext context)
    {
        // The task is offered only when a controller object exists and is either ConnTool or
        // ConnSync; any other connection state hides or disables it.
        return context.MainWindow.Controller != null &&
               (context.MainWindow.Controller.ConnectionState == ConnectionState.ConnTool ||
                context.MainWindow.Controller.ConnectionState == ConnectionState.ConnSync);
    }

    private static bool TaskStoreOemSecurityCode(IEncryptionContext context)
    {
        try
        {
            var wizard = CreateStoreOemKeyWizard(context);
            context.MainWindow.ShowChildDialog(context.MainWindow.Window, wizard, true);
        }
        catch (Exception ex)
        {
            MPErrorReport.ReportError(context.MainWindow.Window, Localizable.StrError, ex);
            // Task failed
            return false;
        }
        // The normal path also returns false; a failure is shown to the user through MPErrorReport
        // rather than signalled by a different result.
        return false;
    }
}
