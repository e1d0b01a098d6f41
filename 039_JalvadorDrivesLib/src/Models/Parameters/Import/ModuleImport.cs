/*
 * Mirrors a live drive or module as a tree of import nodes, then merges a saved data tree into
 * that mirror and checks it against the device. Construction fills each node's current properties,
 * encoder values and access-filtered parameters, recursing into sub-modules. Import then matches
 * the file's properties, encoders, parameters and modules by key and records which ones the device
 * lacks. The read, write and Apply methods walk the same tree: ungrouped parameters first, then
 * groups, then sub-modules. Only the node for a Drive raises progress events, and
 * GetImportedModuleInfo turns the merged tree into a summary tree for display.
 */
namespace Jalvador.DrivesLib.Models.Parameters.Import
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using SharedLibrary;
    using SharedLibrary.Themes;

    /// <summary>
    /// An import node for one module; a node built from a live module owns the ungrouped
    /// parameters, parameter groups, sub-module nodes, property fields and encoder values that the
    /// import methods match and compare.
    /// </summary>
    public class ModuleImport : GroupObjectImport
    {
        /// <summary>
        /// Property fields keyed by Id such as "VendorId", "ProductId", "MotorModel" or "Name";
        /// built from the device, then extended by ImportProperties with any extra keys the file
        /// carries.
        /// </summary>
        private readonly List<FieldImportValue> _properties = new List<FieldImportValue>();
        private readonly List<ModuleImport> _modules = new List<ModuleImport>();
        private readonly List<ParameterImport> _parameters = new List<ParameterImport>();
        private readonly List<ParameterGroup> _parametersGroups = new List<ParameterGroup>();
        private readonly List<EncoderImportValue> _encoders = new List<EncoderImportValue>();
        /// <summary>
        /// Null only for placeholder nodes made by the name-only constructor, which stand for
        /// modules found in the file but not on the device.
        /// </summary>
        private Module _module;
        /// <summary>
        /// Fixed at construction; it decides the property set, the compatibility check, whether the
        /// file must contain a "Drive" section and whether progress is reported.
        /// </summary>
        private readonly bool _isDrive;
        private bool _haveBeenParametersValuesRead;
        private string _importModuleDescription;
        internal event ImportParameters.ProgressHandler ProgressChange;

        /// <summary>
        /// Loads properties, encoder values and parameters for this module before recursing, so
        /// each child node is fully built before it is added.
        /// </summary>
        public ModuleImport(Module module, CommunicationsLibrary.ICommunicationsContext oc)
        {
            _module = module;
            _isDrive = _module is Drive;
            IconKey = _isDrive ? ServoDrive16 : Axis16;
            LoadProperties();
            LoadEncoderInfo(oc);
            LoadParameters();
            LoadModules(oc);
        }

        /// <summary>
        /// Placeholder for a module found in the file but absent from the device: _module stays
        /// null and _isDrive stays false, so it takes the module-level compatibility path.
        /// </summary>
        public ModuleImport(string moduleName)
        {
            Title = moduleName;
        }

        private void LoadProperties()
        {
            // A drive is titled by its drive name and gets VendorId and ProductId fields, which
            // CheckCompatibility later requires through First; other modules are titled by their
            // module ID.
            if (_isDrive)
            {
                Title = _module.Drive.DriveData.Name;
                // The "d" format writes the identifier as plain decimal digits; this is the string
                // that CheckCompatibility compares against the imported value.
                _properties.Add(new FieldImportValue("VendorId",
                    _module.Drive.DriveData.vendorID.ToString("d"),
                    _module.Drive.DriveData.manufacturer, Properties.Localizable.StrVendorId));
                _properties.Add(new FieldImportValue("ProductId", _module.Drive.DriveData.productID.ToString("d"), null, Properties.Localizable.StrProductId));
            }
            else
            {
                Title = _module.ModuleID;
            }

            AddModuleProperties();
        }

        private void AddModuleProperties()
        {
            // Without an info component no firmware, model or ModuleId fields are added, so
            // MotorModel is then absent and CheckCompatibility skips that comparison.
            var component = _module.GetComponent<Component_Info>();
            if (component != null)
            {
                AddPropertyValue("Firmware", component.GetField(RalvaToInfoConstants.DSP_VER, true));
                AddPropertyValue("FPGA", component.GetField(RalvaToInfoConstants.CPLD_VER, true));
                AddPropertyValue("ServoModel", component.GetField(RalvaToInfoConstants.DRIVE_MODEL_FIRST_CHAR, true), Properties.Localizable.StrServoModel);
                AddPropertyValue("MotorModel", component.GetField(RalvaToInfoConstants.MOTOR_MODEL_FIRST_CHAR, true), Properties.Localizable.StrMotorModel);
                _properties.Add(new FieldImportValue("ModuleId", _module.ModuleID, _module.ModuleID, Properties.Localizable.StrModule));
            }
        }

        /// <summary>
        /// Skips info fields the component does not provide; the display name falls back to the
        /// field's own name when none is given.
        /// </summary>
        private void AddPropertyValue(string key, IInfoField field, string displayName = null)
        {
            if (field != null)
            {
                _properties.Add(new FieldImportValue(key, field.Value, null, displayName ?? field.DisplayName));
            }
        }

        private void LoadModules(CommunicationsLibrary.ICommunicationsContext oc)
        {
            if (_module.Modules != null && _module.Modules.Any())
            {
                // Each child node repeats the whole load, including the encoder query through the
                // same context, so build time grows with the depth and size of the module tree.
                foreach (var module in _module.Modules)
                {
                    var moduleImport = new ModuleImport(module, oc);
                    _modules.Add(moduleImport);
                    AddChild(moduleImport);
                }
            }
        }

        private void LoadParameters()
        {
            var parametersComponent = _module.GetComponent<Component_Parameters>();
            // A parameter is kept when it is not advanced, or when every bit of its advanced mask
            // is in the current access mask, and only if the data link supports it. For example, a
            // mask of 0b0110 with access 0b0111 gives 0b0110 and is kept; with access 0b0100 it
            // gives 0b0100 and is dropped.
            if (parametersComponent != null && parametersComponent.Parameters != null && parametersComponent.Parameters.Any())
            {
                var parameterGroups = parametersComponent.Parameters
                    .Where(
                        parameter =>
                            (!parameter.Info.isAdvancedParameter ||
                             (parameter.Info.advancedAccessMask & _module.Drive.State.CurrentAccessMask) ==
                             parameter.Info.advancedAccessMask) && _module.Drive.DataLink.IsObjectSupported(parameter))
                    .GroupBy(item => item.Group)
                    .ToList();
                foreach (var parameterGroup in parameterGroups)
                {
                    var items = parameterGroup.Select(item => new ParameterImport(item) {IsSelected = false })
                        .ToList();
                    // GroupBy yields at most one null-key group, so the ungrouped parameters
                    // become direct children of this node once; all other groups become
                    // ParameterGroup children. Everything starts unselected.
                    if (parameterGroup.Key == null)
                    {
                        _parameters.AddRange(items);
                        AddChildren(_parameters);
                    }
                    else
                    {
                        var groupImport = new ParameterGroup(parameterGroup.Key.ID, parameterGroup.Key.DisplayName, items) { IsSelected = false };
                        _parametersGroups.Add(groupImport);
                        AddChild(groupImport);
                    }
                }
            }
        }

        public bool HaveBeenParametersValuesReaded
        {
            get { return _haveBeenParametersValuesRead; }
            set
            {
                // Notifies only on a real change, so setting the same value twice raises one
                // event.
                if (_haveBeenParametersValuesRead != value)
                {
                    _haveBeenParametersValuesRead = value;
                    NotifyPropertyChanged("HaveBeenParametersValuesReaded");
                }
            }
        }

        internal void ReadUknownParameters(CommunicationsLibrary.ICommunicationsContext context)
        {
            // Stays false if a read or cancellation throws, because it is set back to true only on
            // the last line.
            HaveBeenParametersValuesReaded = false;

            // One step for this node, one per group and two per sub-module (before and after it).
            // With 2 sub-modules and 3 groups, count is 8 and reports run 12, 25, 37, 50, 62, 75,
            // 87, 100 percent; the decimal index keeps the division from truncating to zero.
            var count = (_modules.Count * 2) + _parametersGroups.Count + 1;
            var progressIndex = (decimal)0;
            if (_isDrive)
            {
                progressIndex++;
                OnProgressChange(string.Format(Properties.Localizable.StrReadParametersForDrive_, Title), (int)((progressIndex / count) * 100));
            }

            // Only parameters whose value state is still Unknown are read, in one batch, so values
            // already read are kept.
            var parameters = _parameters.Where(item => item.Parameter != null && item.Parameter.Value.State == ValueState.Unknown).Select(item=> item.Parameter).ToList();
            if (parameters.Any())
            {
                _module.Drive.DataLink.ReadMultipleValues(parameters, context);
            }

            // Cancellation is checked once, after the ungrouped batch, before groups and
            // sub-modules are read.
            context.CheckForCancelAndThrow();

            foreach (var param in _parametersGroups)
            {
                if (_isDrive)
                {
                    progressIndex++;
                    OnProgressChange(string.Format(Properties.Localizable.StrReadParameterForGroupDrive_, param.Title, Title), (int)((progressIndex / count) * 100));
                }
                param.ReadUnknownParameters(_module, context);
            }

            foreach (var moduleImport in _modules)
            {
                if (_isDrive)
                {
                    progressIndex++;
                    OnProgressChange(string.Format(Properties.Localizable.StrReadParametersFor_, moduleImport.Title), (int)((progressIndex / count) * 100));
                }
                // The child's _isDrive is false, so it reports no progress; this node reports
                // before and after each child.
                moduleImport.ReadUknownParameters(context);
                if (_isDrive)
                {
                    progressIndex++;
                    OnProgressChange(string.Format(Properties.Localizable.StrReadParametersFor_, moduleImport.Title),
                        (int) ((progressIndex/count)*100));
                }
            }

            HaveBeenParametersValuesReaded = true;
        }

        /// <summary>
        /// Same walk and progress steps as ReadUknownParameters, but every ungrouped parameter is
        /// read again whatever its value state.
        /// </summary>
        internal void ReadAllParameters(CommunicationsLibrary.ICommunicationsContext context)
        {
            HaveBeenParametersValuesReaded = false;

            var count = (_modules.Count * 2) + _parametersGroups.Count + 1;
            var progressIndex = (decimal)0;
            if (_isDrive)
            {
                progressIndex++;
                OnProgressChange(string.Format(Properties.Localizable.StrReadParametersForDrive_, Title), (int)((progressIndex / count) * 100));
            }

            var parameters = _parameters.Where(item => item.Parameter != null).Select(item => item.Parameter).ToList();
            if (parameters.Any())
            {
                _module.Drive.DataLink.ReadMultipleValues(parameters, context);
            }

            context.CheckForCancelAndThrow();

            foreach (var param in _parametersGroups)
            {
                if (_isDrive)
                {
                    progressIndex++;
                    OnProgressChange(string.Format(Properties.Localizable.StrReadParameterForGroupDrive_, param.Title, Title), (int)((progressIndex / count) * 100));
                }
                param.ReadAllParameters(_module, context);
            }

            foreach (var moduleImport in _modules)
            {
                if (_isDrive)
                {
                    progressIndex++;
                    OnProgressChange(string.Format(Properties.Localizable.StrReadParametersFor_, moduleImport.Title), (int)((progressIndex / count) * 100));
                }
                moduleImport.ReadAllParameters(context);
                if (_isDrive)
                {
                    progressIndex++;
                    OnProgressChange(string.Format(Properties.Localizable.StrReadParametersFor_, moduleImport.Title),
                        (int) ((progressIndex/count)*100));
                }
            }

            HaveBeenParametersValuesReaded = true;
        }

        /// <summary>
        /// Writes the selected imported values down the tree and returns every parameter whose
        /// HasError is set after the write, including those from groups and sub-modules.
        /// </summary>
        internal IEnumerable<Parameter> WriteImportedParametersToDrive(CommunicationsLibrary.ICommunicationsContext context)
        {
            var parametersWrithErrors = new List<Parameter>();
            var count = (_modules.Count * 2) + _parametersGroups.Count + 1;
            var progressIndex = (decimal)0;
            if (_isDrive)
            {
                progressIndex++;
                OnProgressChange(string.Format(Properties.Localizable.StrWriteParametersForDrive_, Title), (int)((progressIndex / count) * 100));
            }

            // Ungrouped parameters are written only when explicitly selected; null or false
            // selection skips them.
            var parameters = _parameters.Where(item => item.Parameter != null && item.IsSelected.HasValue && item.IsSelected.Value).Select(item => item.Parameter).ToList();
            if (parameters.Any())
            {
                _module.Drive.DataLink.WriteMultipleValues(parameters, context);
                // Errors are collected from this batch only, after the write returns.
                parametersWrithErrors.AddRange(parameters.Where(p => p.HasError));
            }

            context.CheckForCancelAndThrow();

            foreach (var param in _parametersGroups)
            {
                if (_isDrive)
                {
                    progressIndex++;
                    OnProgressChange(string.Format(Properties.Localizable.StrWriteParameterForGroupDrive_, param.Title, Title), (int)((progressIndex / count) * 100));
                }
                // A group is skipped only when it is explicitly deselected; a null selection still
                // passes it on, and the progress step has already been counted either way.
                if (param.IsSelected .HasValue && !param.IsSelected.Value)
                    continue;
                parametersWrithErrors.AddRange(param.WrateImportedParametersToDrive(_module, context));
            }

            foreach (var moduleImport in _modules)
            {
                if (_isDrive)
                {
                    progressIndex++;
                    OnProgressChange(string.Format(Properties.Localizable.StrWriteParametersFor_, moduleImport.Title), (int)((progressIndex / count) * 100));
                }
                parametersWrithErrors.AddRange(moduleImport.WriteImportedParametersToDrive(context));
                if (_isDrive)
                {
                    progressIndex++;
                    OnProgressChange(string.Format(Properties.Localizable.StrWriteParametersFor_, moduleImport.Title),
                        (int) ((progressIndex/count)*100));
                }
            }

            return parametersWrithErrors;
        }

        private void LoadEncoderInfo(CommunicationsLibrary.ICommunicationsContext oc)
        {
            var component = _module.GetComponent<Component_Encoder>();
            // Encoder values are collected only when the component exists and
            // FillEncoderInformation returns true. Each value's Id is the encoder index as a
            // string, which is what ImportEncoders matches against the file's "Index".
            if (component!=null && component.FillEncoderInformation(oc, 2))
            {
                if (component.GetEncoderInfos() != null && component.GetEncoderInfos().Any())
                {
                    foreach (var encoder in component.GetEncoderInfos())
                    {
                        _encoders.Add(new EncoderImportValue(encoder.Index.ToString(), encoder.Value.RawValue, null, encoder.DisplayName, encoder.Value.Units));
                    }
                }
            }
        }

        public string ImportModuleDescription
        {
            // Built once on first access and cached, so later changes to imported values or
            // encoders do not appear in it; an empty result is cached too.
            get { return _importModuleDescription ?? (_importModuleDescription = PrepareImportModuleDescription()); }
        }

        private string PrepareImportModuleDescription()
        {
            var stringBuilder = new StringBuilder();
            foreach (var property in _properties)
            {
                // Properties the file did not supply are left out of the description.
                if (!string.IsNullOrWhiteSpace(property.ImportedValue))
                {
                    stringBuilder.AppendLine(string.Format("{0}: {1}", property.DisplayName, property.ImportDisplayValue));
                }
            }
            // The encoder heading appears only if at least one encoder has an imported value.
            if (_encoders.Any(item => !string.IsNullOrWhiteSpace(item.ImportedValue)))
            {
                stringBuilder.AppendLine(Properties.Localizable.StrEncoders);
                foreach (var encoder in _encoders)
                {
                    if (!string.IsNullOrWhiteSpace(encoder.ImportedValue))
                    {
                        // A null unit and an empty one count as equal, so only a real value or
                        // unit difference gives the three-line current/imported block.
                        if (encoder.ImportedValue != encoder.CurrentValue || (encoder.ImportedUnits ?? string.Empty) != (encoder.CurrentUnits ?? string.Empty))
                        {
                            stringBuilder.AppendLine(encoder.DisplayName);
                            stringBuilder.AppendLine(string.Format("    {0}: {1} {2}", Properties.Localizable.StrCurrentValue, encoder.CurrentValue, encoder.CurrentUnits));
                            stringBuilder.AppendLine(string.Format("    {0}: {1} {2}", Properties.Localizable.StrImportedValue, encoder.ImportedValue, encoder.ImportedUnits));
                        }
                        else
                        {
                            stringBuilder.AppendLine(string.Format("{0}: {1}{2}", encoder.DisplayName, encoder.ImportedValue, encoder.ImportedUnits));
                        }
                    }
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Takes this node's part of the imported data tree and merges it in; any failure marks the
        /// node unavailable for selection and is rethrown to the caller.
        /// </summary>
        public override void Import(IDataImport dataImport)
        {
            try
            {
                var importedData = dataImport;
                if (_isDrive)
                {
                    // A drive's data must sit under a "Drive" section and only the first one is
                    // used; without it the format is rejected.
                    var driveData = dataImport.GetImporData("Drive");
                    if (driveData.Any())
                    {
                        importedData = driveData.First();
                    }
                    else
                    {
                        throw new ApplicationException(Properties.Localizable.StrDataFormatIsInvalid);
                    }
                }

                // Properties and encoders are merged before the compatibility checks because those
                // checks compare their imported values with the current ones.
                ImportProperties(importedData);
                ImportEncoders(importedData);
                if (_isDrive)
                {
                    CheckCompatibility();
                }
                else
                {
                    CheckModuleCompatibility();
                }
                HasNotValidValues = false;
                // Parameters and sub-modules are merged only after the compatibility checks.
                ImportParameters(importedData);
                ImportModules(importedData);
            }
            catch (Exception)
            {
                AvailableForSelection = false;
                throw;
            }
        }

        /// <summary>
        /// Matches each file module to a live child by ModuleId; a module the device lacks gets a
        /// warning-icon placeholder. The placeholder cannot be selected and is inserted after the
        /// last existing child module, or with a null anchor when there is none.
        /// </summary>
        private void ImportModules(IDataImport dataImport)
        {
            var modulesContainer = dataImport.GetImporData("Modules");
            if (modulesContainer.Any())
            {
                var modulesData = modulesContainer.First().GetImporData("Module");
                foreach (var moduleData in modulesData)
                {
                    var moduleId = moduleData.GetValue("ModuleId");
                    var module = _modules.FirstOrDefault(item => item._module != null && item._module.ModuleID == moduleId);
                    if (module == null)
                    {
                        module = new ModuleImport(moduleId) { IconKey = Warning16, AvailableForSelection = false };
                        var lastModule = _modules.LastOrDefault();
                        _modules.Add(module);
                        AddChildAfter(lastModule, module);
                    }
                    // Recursion happens even for placeholders, so their properties, encoders and
                    // parameters from the file are still recorded for the summary.
                    module.Import(moduleData);
                }
            }
        }

        private void ImportProperties(IDataImport dataImport)
        {
            // Every key/value pair of the section is taken; keys the device lacks get a new field
            // with no current value, so a module-level comparison sees them as different.
            foreach (var importedProperty in dataImport.GetValues())
            {
                var field = _properties.FirstOrDefault(p => p.Id == importedProperty.Key);
                if (field == null)
                {
                    field = new FieldImportValue(importedProperty.Key, null, null, GetPropertyNameByKey(importedProperty.Key));
                    _properties.Add(field);
                }
                field.ImportedValue = importedProperty.Value;
            }

        }

        /// <summary>
        /// Known keys map to localized labels; any other key is shown as the key itself.
        /// </summary>
        private string GetPropertyNameByKey(string key)
        {
            var result = key;
            switch (key)
            {
                case "Firmware":
                    result = Properties.Localizable.StrFirmware;
                    break;
                case "FPGA":
                    result = Properties.Localizable.StrFPGA;
                    break;
                case "Series":
                    result = Properties.Localizable.StrSeries;
                    break;
                case "Name":
                    result = Properties.Localizable.StrName;
                    break;
                case "VendorId":
                    result = Properties.Localizable.StrVendor;
                    break;
                case "ProductId":
                    result = Properties.Localizable.StrProduct;
                    break;
                case "ServoModel":
                    result = Properties.Localizable.StrServoModel;
                    break;
                case "ModuleId":
                    result = Properties.Localizable.StrModule;
                    break;
                case "MotorModel":
                    result = Properties.Localizable.StrMotorModel;
                    break;
            }
            return result;
        }

        private void ImportEncoders(IDataImport dataImport)
        {
            var encodersContainer = dataImport.GetImporData("Encoders");
            if (encodersContainer.Any())
            {
                var encodersData = encodersContainer.First().GetImporData("Encoder");
                foreach (var encoderData in encodersData)
                {
                    // Encoders are matched by their index string; an unmatched one is added with a
                    // null current value and the name from the file.
                    var encoderInforId = encoderData.GetValue("Index");
                    var encoder = _encoders.FirstOrDefault(item => item.Id == encoderInforId);
                    if (encoder == null)
                    {
                        encoder = new EncoderImportValue(encoderInforId, null, null, encoderData.GetValue("Name"), null);
                        _encoders.Add(encoder);
                    }
                    // Value and units are overwritten from the file even when the file lacks them,
                    // which leaves them null.
                    encoder.ImportedValue = encoderData.GetValue("Value");
                    encoder.ImportedUnits = encoderData.GetValue("Units");
                }
            }
        }

        private void ImportParameters(IDataImport dataImport)
        {
            // Gathers ungrouped and grouped parameters and marks them all unavailable, so any live
            // parameter the file does not mention stays unselectable.
            var allParameters = _parameters.ToList();
            allParameters.AddRange(_parametersGroups.SelectMany(item => item.Parameters));
            allParameters.ForEach(item => { item.AvailableForSelection = false; });

            var parametersResolver = dataImport.GetImporData("Parameters");
            if (parametersResolver.Any())
            {
                var parameters = parametersResolver.First();
                ImportParameters(parameters, allParameters);
            }
        }

        /// <summary>
        /// Matches each file parameter to a live one by DisplayNO; parameters the device lacks are
        /// collected as unsupported after their own Import runs.
        /// </summary>
        private void ImportParameters(IDataImport importedParameters, IEnumerable<ParameterImport> parameters)
        {
            var parametersData = importedParameters.GetImporData("Parameter");
            var unsuportedParameters = new List<ParameterImport>();
            foreach (var parameterData in parametersData)
            {
                var parameterId = parameterData.GetValue("Id");
                // A linear search per file entry, so matching costs grow with both counts.
                var parameter = parameters.FirstOrDefault(item => item.Parameter.DisplayNO == parameterId);
                if (parameter == null)
                {
                    parameter = new ParameterImport(parameterId);
                    unsuportedParameters.Add(parameter);
                }
                parameter.Import(parameterData);
            }

            if (unsuportedParameters.Any())
            {
                // On a selectable node the unsupported parameters go into an unselectable group
                // with ID 0, placed after the last group. The group is also added to
                // _parametersGroups, so Apply and the write walk visit it. On a placeholder node
                // they become direct children.
                if (AvailableForSelection)
                {
                    var notSupportedParametersGroup = new ParameterGroup(0, Properties.Localizable.StrNotSupportedParameters, unsuportedParameters);
                    notSupportedParametersGroup.AvailableForSelection = false;
                    AddChildAfter(_parametersGroups.LastOrDefault(), notSupportedParametersGroup);
                    _parametersGroups.Add(notSupportedParametersGroup);
                }
                else
                {
                    AddChildren(unsuportedParameters);
                }
            }
        }

        /// <summary>
        /// Runs the base handling first; when the flag is set, it builds a message with the
        /// device's and the file's vendor, product and motor model and throws, stopping the
        /// operation in progress.
        /// </summary>
        protected override void OnImportDataNotCompatibleChanged()
        {
            // Local selectors let AddPropertyInfo print either the current or the imported display
            // value for the same property.
            string GetCurrentValue(FieldImportValue item)
            {
                return item.CurrentDisplayValue;
            }

            string GetImportedValue(FieldImportValue item)
            {
                return item.ImportDisplayValue;
            }

            base.OnImportDataNotCompatibleChanged();
            if (ImportDataNotCompatible)
            {
                var sb = new StringBuilder();
                sb.AppendLine(Properties.Localizable.StrFileIsForDifferentDevice);
                sb.AppendLine();
                sb.AppendLine(Properties.Localizable.StrCurrentDevice);
                AddPropertyInfo("VendorId", sb, GetCurrentValue);
                AddPropertyInfo("ProductId", sb, GetCurrentValue);
                AddPropertyInfo("MotorModel", sb, GetCurrentValue);
                sb.AppendLine();
                sb.AppendLine(Properties.Localizable.StrFileIsForDevice);
                AddPropertyInfo("VendorId", sb, GetImportedValue);
                AddPropertyInfo("ProductId", sb, GetImportedValue);
                AddPropertyInfo("MotorModel", sb, GetImportedValue);

                throw new ApplicationException(sb.ToString());
            }
        }

        /// <summary>
        /// Properties missing from the list are left out of the message rather than causing an
        /// error.
        /// </summary>
        private void AddPropertyInfo(string id, StringBuilder stringBuilder, Func<FieldImportValue, string> getValueFunc)
        {
            var property = _properties.FirstOrDefault(item => item.Id == id); 
            if (property != null)
            {
                stringBuilder.AppendLine(string.Format("{0}: {1}", property.DisplayName, getValueFunc(property)));
            }
        }

        /// <summary>
        /// Vendor is compared first, product only when the vendors match, and motor model only when
        /// both match and the property exists. Values are compared as strings, so a file without
        /// VendorId (null) against a current "42" counts as incompatible. This method only sets the
        /// flag and never clears it.
        /// </summary>
        private void CheckCompatibility()
        {
            var vendorIdProperty = _properties.First(item => item.Id == "VendorId");
            if (vendorIdProperty.CurrentValue != vendorIdProperty.ImportedValue)
            {
                ImportDataNotCompatible = true;
            }
            else
            {
                var productIdProperty = _properties.First(item => item.Id == "ProductId");
                if (productIdProperty.CurrentValue != productIdProperty.ImportedValue)
                {
                    ImportDataNotCompatible = true;
                }
            }
            if (!ImportDataNotCompatible)
            {
                var motorModel = _properties.FirstOrDefault(item => item.Id == "MotorModel");
                if (motorModel != null && motorModel.CurrentValue != motorModel.ImportedValue)
                {
                    ImportDataNotCompatible = true;
                }

            }

        }

        /// <summary>
        /// For non-drive modules a mismatch in any property or encoder only swaps the icon to a
        /// warning and does not block the import. On a placeholder, every property from the file
        /// has no current value and so triggers it.
        /// </summary>
        private void CheckModuleCompatibility()
        {
            if (_properties.Any(pr => pr.CurrentValue != pr.ImportedValue) ||
                _encoders.Any(e => e.CurrentValue != e.ImportedValue))
            {
                IconKey = AxisWarning16;
            }

        }

        /// <summary>
        /// Refuses to apply to an incompatible device. Ungrouped parameters need an explicit
        /// selection, while groups are applied unless explicitly deselected. Sub-modules then apply
        /// recursively, and one that throws stops the remaining ones.
        /// </summary>
        public override void Apply()
        {
            if (ImportDataNotCompatible)
            {
                throw new InvalidOperationException(Properties.Localizable.StrTheImportedParametersIsNotCompatibleWithThisDevice_);
            }

            foreach (var parameter in _parameters)
            {
                if (parameter.IsSelected.HasValue && parameter.IsSelected.Value)
                {
                    parameter.Apply();
                }
            }
            foreach (var parametersGroup in _parametersGroups)
            {
                if (parametersGroup.IsSelected.HasValue && !parametersGroup.IsSelected.Value)
                    continue;
                parametersGroup.Apply();
            }
            _modules.ForEach(item => item.Apply());
        }

        private void OnProgressChange(string msg, int percentage)
        {
            // No subscribers means progress is simply not reported.
            if (ProgressChange != null)
            {
                ProgressChange(msg, percentage);
            }
        }

        /// <summary>
        /// Builds the display summary recursively: the title prefers the imported "Name" value, and
        /// an incompatible node gets the stop icon. A missing device is flagged at the top of the
        /// description.
        /// </summary>
        internal ImportModuleInfo GetImportedModuleInfo()
        {
            var title = Title;
            var nameProperty = _properties.FirstOrDefault(item => item.Id == "Name");
            if (nameProperty != null)
            {
                title = nameProperty.ImportedValue;
            }
            var iconKey = IconKey;
            if (ImportDataNotCompatible)
            {
                iconKey = IconSet.MotionStop24;
            }
            var sb = new StringBuilder();
            if (_module == null)
            {
                sb.AppendLine(Properties.Localizable.StrDeviceIsMissing);
                sb.AppendLine();
            }
            sb.AppendLine(ImportModuleDescription);
            var moduleInfo = new ImportModuleInfo(title, sb.ToString(), iconKey);
            foreach (var module in _modules)
            {
                // Children are included when selectable or when they are placeholders, so a live
                // sub-module whose import failed is left out of the summary.
                if (module.AvailableForSelection || module._module == null)
                {
                    moduleInfo.Children.Add(module.GetImportedModuleInfo());
                }
            }
            return moduleInfo;
        }
    }

    /// <summary>
    /// Read-only summary node for display; only Children changes after construction, filled by
    /// GetImportedModuleInfo.
    /// </summary>
    public class ImportModuleInfo
    {
        public ImportModuleInfo(string header, string description, ResourceKey iconKey)
        {
            Header = header;
            Description = description;
            IconKey = iconKey;
        }

        public string Header { get; }
        public string Description { get; }
        public ResourceKey IconKey { get; }
        public ObservableCollection<ImportModuleInfo> Children { get; } = new ObservableCollection<ImportModuleInfo>();
    }
}
