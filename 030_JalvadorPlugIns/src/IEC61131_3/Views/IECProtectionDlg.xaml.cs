/*
 * A dialog that asks for a password twice and then protects or unprotects either a whole IEC
 * project or a chosen set of its programs. The option passed to the constructor sets the title
 * and, through Protect, which branch the button handler takes. An empty program list routes the
 * call to the container's project-level methods, a non-empty one to the program-level methods. A
 * tooltip under the confirm box warns while the two entries differ, and the handler goes no
 * further until they match. Closing or unloading the dialog releases its references to the project
 * and programs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Themes;
using Jalvador.Themes;

using IconSet = Jalvador.SharedLibrary.Themes.IconSet;
namespace Jalvador.PlugIns.IEC61131_3.Views
{
   public partial class IECProtectionDlg : TWindow, INotifyPropertyChanged, IHelp, IDisposable
   {
      public string HelpKeyword => "IEC/" + SharedLibrary.Known.IECHelpKeyword.GeneralIECTopic;


      IECContainer _project;
      IEnumerable<IECObjectPOU> _programs;
      /// <summary>
      /// Created once and reused; the show and hide helpers only move it and toggle IsOpen.
      /// </summary>
      ToolTip _tooltipPwdNotMatch = new ToolTip { Content = new IconAndMessage(IconSet.Warning_16, new Thickness(0, 0, DefaultSizes.HalfMarginValue, 0), Localizable.StrPasswordsMismatch), Placement = PlacementMode.Bottom };
      IECObjectPOU.ProtectOption _options;

      public IECProtectionDlg(IECContainer project, IEnumerable<IECObjectPOU> programs, IECObjectPOU.ProtectOption options)
      {
         _project = project;
         _options = options;
         _programs = programs;

         if (_options == IECObjectPOU.ProtectOption.Protect)
            Title = Localizable.StrProtect;
         else
            Title = Localizable.StrUnProtect;

         InitializeComponent();

         // Puts the cursor in the first password box so the user can type at once.
         __pswdBox.Focus();
      }

      /// <summary>
      /// True only for ProtectOption.Protect; every other option takes the unprotect path.
      /// </summary>
      public bool Protect
      {
         get => _options == IECObjectPOU.ProtectOption.Protect;
      }

      private void __btnProtect_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            // A mismatch opens the warning and returns with nothing changed and the dialog still
            // open.
            if (__pswdBox.Password != __pswdBoxConfirm.Password)
            {
               // show tooltip warning
               ShowPwdNotMatchWarning();
               return;
            }
            else
            {
               HidePwdNotMatchWarning();
            }

            // The password is copied before the box is cleared, so the calls below still get it
            // while the box no longer holds it.
            var pwd = __pswdBox.Password;

            // clear the password in the pwd box for security reasons
            __pswdBox.Password = string.Empty;

            if (Protect)
            {
               // When the program list holds no items the whole project is protected; otherwise
               // only the listed programs are.
               if (_programs?.Any() == false)
                  _project.ProtectProject(pwd);
               else
                  _project.ProtectPrograms(_programs, pwd);

            }
            else // unprotect
            {
               if (_programs?.Any() == false)
               {
                  // The last argument tells the container whether the option is exactly Unprotect
                  // rather than another non-Protect option.
                  _project.UnprotectProject(pwd, _options == IECObjectPOU.ProtectOption.Unprotect);
               }
               else
               {
                  _project.UnprotectPrograms(_programs, pwd, _options == IECObjectPOU.ProtectOption.Unprotect);
               }
            }

            // Reached only when the container call did not throw; setting DialogResult closes a
            // dialog shown modally.
            DialogResult = true;
         }
         catch (ApplicationException ex)
         {
            // Exceptions that IsCancel marks as cancellations are dropped silently; application
            // errors show their message, anything else goes to the error report.
            if (ex.IsCancel() == false)
            {
               MPMessageBox.Show(MPMessageBox.Outlook.Error, this, Title, ex.Message);
            }
         }
         catch (Exception error)
         {
            if (error.IsCancel() == false)
            {
               MPErrorReport.ReportError(this, Localizable.TitleError, error);
            }
         }
      }



      /// <summary>
      /// Occurs when a property value changes.
      /// </summary>
      public event PropertyChangedEventHandler PropertyChanged;

      /// <summary>
      /// Notifies the property changed.
      /// </summary>
      /// <param name="name">The name.</param>
      void NotifyPropertyChanged([CallerMemberName] String name = null)
      {
         if (PropertyChanged != null)
         {
            PropertyChanged(this, new PropertyChangedEventArgs(name));
         }
      }

      #region IDisposable implementation

      private void __This_Unloaded(object sender, RoutedEventArgs e)
      {
         Dispose();
      }

      private void __This_Closing(object sender, CancelEventArgs e)
      {
         Dispose();
      }

      /// <summary>
      /// Drops the project and program references so the window no longer holds them; runs on both
      /// Closing and Unloaded, and a second call just sets the same nulls again.
      /// </summary>
      public void Dispose()
      {
         _project = null;
         _programs = null;

         DataContext = null;
      }

      #endregion


      /// <summary>
      /// Re-checks on every change in the confirm box, so the warning follows the typing.
      /// </summary>
      private void __pswdBoxConfirm_PasswordChanged(object sender, RoutedEventArgs e)
      {
         RefreshPasswordMatchWarningState();
      }

      private void ShowPwdNotMatchWarning()
      {
         // The target is set each time because hiding clears it.
         _tooltipPwdNotMatch.PlacementTarget = __pswdBoxConfirm;
         _tooltipPwdNotMatch.IsOpen = true;
      }

      void HidePwdNotMatchWarning()
      {
         _tooltipPwdNotMatch.IsOpen = false;
         _tooltipPwdNotMatch.PlacementTarget = null;
      }

      void RefreshPasswordMatchWarningState()
      {
         if (__pswdBox.Password != __pswdBoxConfirm.Password)
         {
            // show tooltip warning
            ShowPwdNotMatchWarning();
         }
         else
         {
            HidePwdNotMatchWarning();
         }
      }

      /// <summary>
      /// Leaving the confirm box hides the warning; the button handler shows it again if the
      /// entries still differ.
      /// </summary>
      private void __pswdBoxConfirm_LostFocus(object sender, RoutedEventArgs e)
      {
         HidePwdNotMatchWarning();
      }
   }
}
