/*
 * Builds the project encryption wizards as WizardDialogs that share one encryption context as
 * their DataContext. Each factory adds its pages in the order the user steps through them. Some
 * factories also attach a Finish handler that closes the dialog and, for project key generation,
 * reports whether a key was produced. CreateContext supplies the context object the wizards
 * expect.
 */
using System.Windows;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Themes;
using Localizable_MotionPerfect = Jalvador.MotionPerfect.LocalResources.StringTable;

namespace Jalvador.MotionPerfect
{
    public static class ProjectEncryptWizard
    {
        #region General

        /// <summary>
        /// The returned ProjectEncryptor wraps the given main window and is what the factories
        /// below take as their context.
        /// </summary>
        public static IEncryptionContext CreateContext(IMainWindow mw)
        {
            return new ProjectEncryptor(mw);
        }
        #endregion


        // Wizard Creation
        #region Wizard Creation

        static WizardDialog CreateDialog(IEncryptionContext enc, string title, ResourceKey iconKey)
        {
            // When no icon key is given, the dialog falls back to the project encryptor icon.
            WizardDialog wd = new WizardDialog() { DataContext = enc, Title = title, IconKey = iconKey ?? Jalvador.MotionPerfect.Themes.IconSet.ProjectEncryptor };
            return wd;
        }

        public static Window CreateStoreUserKeyWizard(IEncryptionContext enc)
        {
            WizardDialog wd = CreateDialog(enc, Localizable_MotionPerfect.TitleStoreUserSecurityCode, Jalvador.SharedLibrary.Themes.IconSet.StoreKeyToController_24);
            const string HelpTopic = "MotionPerfect/Project_Encryption_Storing_a_User_Secutirty_Code";

            // The store-user-key wizard has two pages and no Finish handler, so finishing is left
            // to the WizardDialog's own behaviour.
            wd.AddPage(new PageFEC(wd, true, HelpTopic));
            wd.AddPage(new PageStoreSecurityCode(wd, true, HelpTopic));

            return wd;
        }
        
        public static Window CreateValidationKeyGenerationWizard(IEncryptionContext enc)
        {
            WizardDialog wd = CreateDialog(enc, Localizable_MotionPerfect.StrValidationKeys, Jalvador.MotionPerfect.Themes.IconSet.MultiKey_icon24);
            
            const string HelpTopic = "MotionPerfect/Project_Encryption_Validation_Keys";
            // The pages run in order: choose the encryption type in validation-key mode, enter the
            // security key, then generate keys on PageValidationKeys.
            wd.AddPage(new PageSelectEncryptionType(wd, PageSelectEncryptionType.PageMode.GenerateValidationKeys, HelpTopic));
            wd.AddPage(new PageSecurityKey(wd, true, HelpTopic));
            wd.AddPage(new PageValidationKeys(wd, HelpTopic));
            // Finish only closes the dialog and sets no DialogResult.
            wd.Finish += (s,e)=> { wd.Close(); };
            return wd;
        }

        public static Window CreateProjectKeyGenerationWizard(IEncryptionContext enc, bool enterPassword = true)
        {
            WizardDialog wd = CreateDialog(enc, Localizable_MotionPerfect.StrControllerKey, Jalvador.MotionPerfect.Themes.IconSet.Key_Icon24);

            const string HelpTopic = "MotionPerfect/PROJECT_ENCRYPTION_GENERATION_A_PROJECT_KEY";
            // Passing enterPassword as false drops the password page, so the wizard starts at the
            // encryption type choice.
            if (enterPassword)
            {
                wd.AddPage(new PageSetPassword(
                    wd,
                    Localizable_MotionPerfect.TitlePassword,
                    Localizable_MotionPerfect.StrPasswordDescription,
                    HelpTopic));
            }
            wd.AddPage(new PageSelectEncryptionType(wd, HelpTopic));
            wd.AddPage(new PageSecurityKey(wd, HelpTopic));
            // DialogResult is true only if a non-empty project key exists on the context when
            // Finish is pressed. Callers can test the result instead of reading the key.
            wd.Finish += (s,e)=> { wd.DialogResult = !string.IsNullOrEmpty(enc.ProjectKey); wd.Close(); };
            return wd;
        }

        public static Window CreateProjectEncryptWizard(IEncryptionContext enc)
        {
            WizardDialog wd = CreateDialog(enc, Localizable_MotionPerfect.TitleProjectEncryptor, Jalvador.MotionPerfect.Themes.IconSet.EncryptProject24);

            const string HelpTopic = "MotionPerfect/Project_Encryption_Encrypt_Project";
            // The steps run as follows: choose the project, set its password, choose the target,
            // then show the result page. No Finish handler is attached here.
            wd.AddPage(new PageChooseProject(wd, HelpTopic));
            
            wd.AddPage(new PageSetPassword(
                wd,
                Localizable_MotionPerfect.TitleProjectPassword,
                Localizable_MotionPerfect.StrEnterAPasswordForEncryptionDescription,
                HelpTopic));
            
            wd.AddPage(new PageChooseTarget(wd, HelpTopic));
            wd.AddPage(new PageEncryptionFinished(wd, HelpTopic));

            return wd;
        }

        public static Window CreateEnterProjectKeyWizard(IEncryptionContext enc)
        {
            WizardDialog wd = CreateDialog(enc, Localizable_MotionPerfect.TitleProjectKey, Jalvador.SharedLibrary.Themes.IconSet.StoreKeyToController_24);

            const string HelpTopic = "MotionPerfect/PROJECT_ENCRYPTION_GENERATION_A_PROJECT_KEY";
            // The type page runs in its SetProjectKey mode, followed by the page where the key is
            // entered.
            wd.AddPage(new PageSelectEncryptionType(wd, PageSelectEncryptionType.PageMode.SetProjectKey, HelpTopic));
            wd.AddPage(new PageSetProjectKey(wd, true, HelpTopic));

            return wd;
        }
        #endregion
    }
}
