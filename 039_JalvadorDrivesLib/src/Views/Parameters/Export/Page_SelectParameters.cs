using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.Parameters.Export;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Views.Parameters.Export
{
    public partial class Page_SelectParameters : ExportParametersPageBase
    {
        private ExportParameters _exportParameters = default;

        public Page_SelectParameters(WizardDialog parent) : base(Localizable.StrSelectParameters, string.Empty, parent, false)
        {
            InitializeComponent();

			_exportParameters = DataContext as ExportParameters;
            _exportParameters.PropertyChanged += ExportParameters_PropertyChanged;
		}

		/// <summary>
		/// Handling changed events of export parameters
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">Event arguments</param>
		private void ExportParameters_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The tree is rebuilt on the dispatcher whenever the module export changes, with the
			// root module as its only top-level item.
			if (e.PropertyName == "ModuleExport")
			{
				Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
				{
					__tvExportParameters.ItemsSource = new ModuleExportModel[] { _exportParameters.ModuleExport };
                    // All modules are expanded initially so parameters are visible without manual
                    // expanding.
                    SetExpandModules(_exportParameters.ModuleExport, true);
				}));
			}
		}

        /// <summary>
        /// Expand all modules
        /// </summary>
        /// <param name="model">Module info</param>
        /// <param name="isExpanded">True if expanded</param>
        private void SetExpandModules(ModuleExportModel model, bool isExpanded)
        {
            // The recursion walks every nested module, so the whole module tree takes the same
            // expanded state.
            model.IsExpanded = isExpanded;

            foreach (var item in model.Modules)
            {
                SetExpandModules(item, isExpanded);
            }
        }

        /// <summary>
        /// Expand all parameter groups
        /// </summary>
        /// <param name="isExpanded">True if expanded</param>
        private void SetGroupExpand(bool isExpanded)
        {
            // A missing context or module export is treated the same as having no groups, and
            // nothing changes.
            var parameterGroups = _exportParameters?.ModuleExport?.GetParameterGroups();
            if (parameterGroups != null && parameterGroups.Any())
            {
                foreach (var item in parameterGroups)
                {
                    item.IsExpanded = isExpanded;
                }
            }
        }

		protected override bool RecognizeState(IFunctionState state) => state is State_SelectParameters;

        /// <summary>
        /// Can collapse all module execution handler 
        /// </summary>
        /// <param name="sender">Sender object with routing event</param>
        /// <param name="e">Event arguments</param>
        private void Cmd_Collapse_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
			e.CanExecute = true;
        }
        
        /// <summary>
        /// Execute collapse all modules command
        /// </summary>
        /// <param name="sender">Sender object with routing event</param>
        /// <param name="e">Executed event arguments</param>
		private void Cmd_Collapse_Executed(object sender, ExecutedRoutedEventArgs e)
		{
            // Only parameter groups collapse; the expanded state of the modules is left as it is.
            SetGroupExpand(false);
		}

        /// <summary>
        /// Can expand all modules handler 
        /// </summary>
        /// <param name="sender">Sender object with routing event</param>
        /// <param name="e">Event arguments</param>
        private void Cmd_Expand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

        /// <summary>
        /// Execute expand all modules command
        /// </summary>
        /// <param name="sender">Sender object with routing event</param>
        /// <param name="e">Executed event arguments</param>
		private void Cmd_Expand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			SetGroupExpand(true);
		}
		
		/// <summary>
		/// Routing command to collapse all modules
		/// </summary>
		public static readonly RoutedCommand
			Cmd_CollapseAllGroups = new RoutedUICommand(Localizable.StrCollapseAllGroups, "Cmd_CollapseAllGroups", typeof(Page_SelectParameters));

        /// <summary>
        /// Routing command to expand all modules
        /// </summary>
        public static readonly RoutedCommand
			Cmd_ExpandAllGroups = new RoutedUICommand(Localizable.StrExpandAllGroups, "Cmd_ExpandAllGroups", typeof(Page_SelectParameters));
	}
}
