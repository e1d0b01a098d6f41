/*
 * Generic WPF base control that opens a popup parameter editor when
 * TuningHelper.Cmd_OpenPopUpEditor is raised from a child element such as a text box. The
 * constructor binds the command on this control. CanExecute enables it only while the DataContext
 * is a ParametersEditorBase that is not ReadOnly. Executed goes through
 * TuningHelper.ExecuteIfType<T> on the DataContext, looks up the Component_Parameters for the
 * command parameter, and shows a ManualTuningParameterEditor as a centered child dialog.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.DrivesLib.Models.Tuning;
using Jalvador.DrivesLib.Views.TuningGraphics;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Extensions;

namespace Jalvador.DrivesLib.Views.OnlineTuning
{
    public class ManualTuningGainSwitchingEditor<T>: UserControl 
        where T:ManualTuningGainSwitchingEditor
    {
        public ManualTuningGainSwitchingEditor()
        {
            //Note - this is a work around because WPF does not get catch command executed when the command was initiated
            //by a Text Box.The command has to be at a level above the commandsource(ie the Text Box)
            this.CommandBindings.Add(new CommandBinding(TuningHelper.Cmd_OpenPopUpEditor, CommandOpenPopupEditor_Executed,CommandOpenPopupEditor_CanExecute ));
        }


        protected void OpenPopupEditor(FrameworkElement sender, Models.Component_Parameters pe)
        {
            ManualTuningParameterEditor mte = new ManualTuningParameterEditor(pe);
            // The dialog title is the first parameter's DisplayName, so First throws if Parameters
            // is empty.
            mte.Title = pe.Parameters.First().DisplayName;
            MPSingletons.MainWindow.ShowChildDialog(sender, mte as Window, true, global::Jalvador.Themes.WindowLocation.CenterScreen);



        }


        protected void CommandOpenPopupEditor_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Any other DataContext, including null, leaves the command disabled.
            if (this.DataContext is ParametersEditorBase pe)
            {
                e.CanExecute = !pe.ReadOnly;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        private void CommandOpenPopupEditor_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            TuningHelper.ExecuteIfType<T>(DataContext, (dc) =>
            {
               // A command parameter that is not a Models.Parameter becomes null through the
               // as-cast before the lookup.
               Models.Component_Parameters pe= dc.GetEditorByParameter(e.Parameter as Models.Parameter);
               // OriginalSource is the element that raised the command and is used as the dialog's
               // owner; a source that is not a FrameworkElement passes null.
               OpenPopupEditor(e.OriginalSource as FrameworkElement, pe);
            }
                 );

        }


    }
}
