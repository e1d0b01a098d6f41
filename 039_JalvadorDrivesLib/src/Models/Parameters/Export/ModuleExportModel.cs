using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models.Parameters.Export
{
    /// <summary>
    /// Export tree node for a module: its parameters (grouped as the drive groups them), then its
    /// child modules. The selection filter, when given, decides which parameters start selected.
    /// </summary>
    public class ModuleExportModel : ItemExportModelBase
    {
        private readonly Predicate<object> _selectionFilter;
        private readonly List<ParameterExportModel> _parameters = new List<ParameterExportModel>();
        private readonly List<ParameterGroupModel> _parameterGroups = new List<ParameterGroupModel>();
        private readonly List<ModuleExportModel> _modules = new List<ModuleExportModel>();

        /// <summary>
        /// Set by the drive node, the root of the tree: only it reports read progress.
        /// </summary>
        protected bool _updateReadParametersdProgress;

        internal event ExportParameters.ExportProgressHandler ExportParametersProgress;

        public ModuleExportModel(Module module, Predicate<object> selectionFilter, ICommunicationsContext oc)
        {
            Module = module;
            _selectionFilter = selectionFilter;
            AvailableForSelection = true;
            IconKey = Axis16;
            LoadParameters();
            LoadModules(oc);
            UpdatePresentationTexts();
        }

        public Module Module { get; private set; }

        /// <summary>
        /// The export nodes of the sub-modules.
        /// </summary>
        public IEnumerable<ModuleExportModel> Modules
        {
            get { return _modules; }
        }

        /// <summary>
        /// The parameter groups of this module and of every sub-module below it.
        /// </summary>
        public IEnumerable<ParameterGroupModel> GetParameterGroups()
        {
            return _parameterGroups.Concat(_modules.SelectMany(module => module.GetParameterGroups()));
        }

        private void LoadParameters()
        {
            var parametersComponent = Module.GetComponent<Component_Parameters>();
            if (parametersComponent == null || parametersComponent.Parameters == null)
            {
                return;
            }

            // Same choice of parameters as the import: advanced ones only with the access they need,
            // and only those the data link can address.
            var parameterGroups = parametersComponent.Parameters
                .Where(parameter =>
                    (!parameter.Info.isAdvancedParameter ||
                     (parameter.Info.advancedAccessMask & Module.Drive.State.CurrentAccessMask) == parameter.Info.advancedAccessMask) &&
                    Module.Drive.DataLink.IsObjectSupported(parameter))
                .GroupBy(parameter => parameter.Group)
                .ToList();

            foreach (var parameterGroup in parameterGroups)
            {
                var items = parameterGroup.Select(parameter => new ParameterExportModel(parameter, Module)).ToList();
                if (parameterGroup.Key == null)
                {
                    _parameters.AddRange(items);
                    AddChildren(items);
                }
                else
                {
                    var group = new ParameterGroupModel(parameterGroup.Key.DisplayName, items);
                    _parameterGroups.Add(group);
                    AddChild(group);
                }
            }

            foreach (var item in _parameters.Concat(_parameterGroups.SelectMany(g => g.Parameters)))
            {
                item.IsSelected = _selectionFilter == null || _selectionFilter(item.Parameter);
            }
        }

        private void LoadModules(ICommunicationsContext oc)
        {
            if (Module.Modules == null)
            {
                return;
            }

            foreach (var module in Module.Modules)
            {
                var moduleExport = new ModuleExportModel(module, _selectionFilter, oc);
                _modules.Add(moduleExport);
                AddChild(moduleExport);
            }
        }

        private void UpdatePresentationTexts()
        {
            var description = new StringBuilder();
            OnUpdatePresentationTexts(description);
            Description = description.ToString();
        }

        /// <summary>
        /// Fills the title and the description lines of the node.
        /// </summary>
        protected virtual void OnUpdatePresentationTexts(StringBuilder description)
        {
            Title = Module.ModuleID;
            description.AppendLine(Module.ModuleID);
        }

        /// <summary>
        /// Parameters of this module (grouped or not), selected for export.
        /// </summary>
        internal IEnumerable<Parameter> SelectedParameters
        {
            get
            {
                return _parameters.Concat(_parameterGroups.SelectMany(g => g.Parameters))
                    .Where(item => item.IsSelected == true)
                    .Select(item => item.Parameter);
            }
        }

        /// <summary>
        /// Reads from the device the selected parameters whose value is not known yet, module by
        /// module; cancelling stops between modules.
        /// </summary>
        internal void ReadSelectedParameters(ICommunicationsContext context)
        {
            var modules = new List<ModuleExportModel>();
            CollectSelectedModules(modules);

            for (int i = 0; i < modules.Count; i++)
            {
                var module = modules[i];
                if (_updateReadParametersdProgress)
                {
                    OnExportParametersProgress(string.Format(Properties.Localizable.StrReadParametersFor_, module.Title), (i * 100) / modules.Count);
                }

                var parameters = module.SelectedParameters.Where(p => p.Value.State == ValueState.Unknown).ToList();
                if (parameters.Any())
                {
                    module.Module.Drive.DataLink.ReadMultipleValues(parameters, context);
                }

                context.CheckForCancelAndThrow();
            }

            if (_updateReadParametersdProgress)
            {
                OnExportParametersProgress(Properties.Localizable.StrExportParameters, 100);
            }
        }

        private void CollectSelectedModules(List<ModuleExportModel> modules)
        {
            if (IsSelected != false)
            {
                modules.Add(this);
                foreach (var module in _modules)
                {
                    module.CollectSelectedModules(modules);
                }
            }
        }

        private void OnExportParametersProgress(string message, int percentage)
        {
            ExportParametersProgress?.Invoke(message, percentage);
        }

        public override void Dispose()
        {
            base.Dispose();
            Module = null;
        }
    }
}
