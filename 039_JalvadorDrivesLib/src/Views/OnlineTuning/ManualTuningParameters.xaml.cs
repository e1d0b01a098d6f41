/*
 * Shows a parameter panel that matches the current tuning mode and rebuilds it whenever the data
 * context changes. The panel type is chosen from the model's concrete type, and the panel is given
 * the keys of that model's Editors; any other context clears the panel. CmdOpenEditor opens one
 * editor in a child dialog. Its parameter is an editor key, which is looked up in the context's
 * Editors, and the matching editor's inner ParameterEditor is shown centred and titled with the
 * editor's name.
 */
using Pelrorix.Windows.Controls;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.DrivesLib.Models.Tuning;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.DrivesLib.Views.OnlineTuning
{
    public partial class ManualTuningParameters : UserControl
    {
        /// <summary>
        /// The command's parameter is expected to be a string equal to one of the current context's
        /// editor keys.
        /// </summary>
        public static RoutedCommand CmdOpenEditor { get; } = new RoutedCommand(Localizable.StrOpenEditor, typeof(ManualTuningParameters));

        public ManualTuningParameters()
        {
            // Subscribing before InitializeComponent means a context change raised while the XAML
            // loads is still handled.
            DataContextChanged += ManualTuningParameters_DataContextChanged;
            InitializeComponent();
        }

        private void ManualTuningParameters_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            switch (DataContext)
            {
                case Models.Tuning.ManualTuningPositionCtrlMode positionCtrlMode:
                    // The model types and the view types share names, so the Models.Tuning prefix
                    // selects the model in each case and the bare name builds the view.
                    _mtParameterEditor.Content = new ManualTuningPositionCtrlMode(positionCtrlMode.Editors.Select(item => item.Key).ToList());
                    break;
                case Models.Tuning.ManualTuningSpeedCtrlMode speedCtrlMode:
                    _mtParameterEditor.Content = new ManualTuningSpeedCtrlMode(speedCtrlMode.Editors.Select(item => item.Key).ToList());
                    break;
                case Models.Tuning.ManualTuningFullClosedMode fullClosedMode:
                    _mtParameterEditor.Content = new ManualTuningFullClosedMode(fullClosedMode.Editors.Select(item => item.Key).ToList());
                    break;
                case Models.Tuning.ManualTuningModelFollowMode modelFollowMode:
                    _mtParameterEditor.Content = new ManualTuningModelFollowMode(modelFollowMode.Editors.Select(item => item.Key).ToList());
                    break;
                default:
                    // A null or unrecognised context leaves the editor area empty.
                    _mtParameterEditor.Content = null;
                    break;
            }
        }

        private void CmdOpenEditor_CanExecute(object source, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CmdOpenEditor_Executed(object source, ExecutedRoutedEventArgs e)
        {
            var context = DataContext as ManualTuningGroupParameterEditorBase;
            var editorKey = e.Parameter as string;
            // The key must match an entry, because First throws when none does; the match is then
            // used as a ListParametersEditorBase.
            var parameterEditor = context.Editors.First(item => item.Key == editorKey) as ListParametersEditorBase;

            var dialog = new ManualTuningParameterEditor(parameterEditor.ParameterEditor);
            dialog.Title = parameterEditor.Name;
            // The dialog is anchored to the element that raised the command.
            MPSingletons.MainWindow.ShowChildDialog(e.OriginalSource as FrameworkElement, dialog, true, WindowLocation.Center);
        }
    }
}
