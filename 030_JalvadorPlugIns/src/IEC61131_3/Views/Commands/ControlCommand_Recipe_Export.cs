/*
 * Toolbar-only command that exports the recipe open in a recipe editor to a CSV file through
 * RecipeViewModel.ExportRecipe. Its enabled state is recomputed in OnUpdateState from the
 * container's protection and loading state and from the CanCompile capability. A change
 * notification is raised only when that state flips.
 */
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Themes;
using Jalvador.PlugIns.IEC61131_3.ViewModels;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
	public class ControlCommand_Recipe_Export : ControlCommand_Base<IItemView>
    {
        private bool _isEnabled;

        public ControlCommand_Recipe_Export(IItemView control)
			: base(control, Localizable.StrExport_, IconSet.ExportDescriptions16, null)
		{
            // The getter returns _isEnabled itself, so the command starts disabled until
            // OnUpdateState runs.
            _isEnabled = IsEnabled;
            AppearsInToolBar = true;
            AppearsInContextMenu = false;
        }

        public override bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
        }

		/// <summary>
		/// DoExecute does not check IsEnabled; if the control is not a JalvadorEditRecipe, it does
		/// nothing.
		/// </summary>
		protected override void DoExecute()
        {
            var recipeEditor = _control as JalvadorEditRecipe;
            if (recipeEditor != null)
            {
                RecipeViewModel.ExportRecipe(recipeEditor.Recipe, recipeEditor);
            }
        }

        protected override void OnUpdateState()
        {
            bool currentIsEnabled = false;

            var recipeEditor = _control as JalvadorEditRecipe;
            // A missing editor, recipe or container leaves the command disabled.
            if (recipeEditor != null && recipeEditor.Recipe != null && recipeEditor.Recipe.Container != null)
            {
                var container = recipeEditor.Recipe.Container;
                // All three conditions must hold: the container is not protected, its content is
                // loaded, and the TaskDescriptor service reports the CanCompile capability.
                currentIsEnabled = !container.IsProtected && container.IsContentLoaded
                    && ServiceManager.GetService<TaskDescriptor>().IsCapabilityEnabled(ProjectItemTypeCapabilities.CanCompile);
            }

            // The property change is raised only when the value flips, so repeated state updates
            // do not make the toolbar rebind.
            if (_isEnabled != currentIsEnabled)
            {
                _isEnabled = currentIsEnabled;
                NotifyPropertyChanged("IsEnabled");
            }
        }
    }
}
