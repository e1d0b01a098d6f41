/*
 * Holds one imported value next to its matching drive parameter, or only the imported name when no
 * parameter matches. Import reads the "Value" attribute into the imported value. The item is
 * selectable only when a drive parameter exists, and it is preselected when the value is valid.
 * Any exception during Import is shown as a format error. HasChanges compares the drive's
 * displayed value with the imported one and is recomputed whenever the drive value's DisplayValue
 * changes. Apply copies the imported raw value into the drive parameter.
 */
namespace Jalvador.DrivesLib.Models.Parameters.Import
{
    using SharedLibrary;
    using SharedLibrary.XSD;
    using System;
    using System.ComponentModel;

    internal class ParameterImport : ItemImportBase
    {
        string _importedParameterName;
        Boolean? _importedValueIsValid;

        bool _errorOnImport;
        /// <summary>
        /// The imported value starts as a clone of the drive value with its display text cleared.
        /// The subscription made here is removed in Dispose.
        /// </summary>
        public ParameterImport(Parameter parameter)
        {
            Parameter = parameter;
            Parameter.Value.PropertyChanged += ParameterValue_PropertyChanged;
            ImportedValue = Parameter.Value.Clone() as IParameterValue;
            ImportedValue.DisplayValue = String.Empty;
        }

        void ParameterValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DisplayValue")
                UpdateHasChanges();
        }

        /// <summary>
        /// Name-only form: the value is a ParameterValue_Unknown, and no drive value is subscribed
        /// to.
        /// </summary>
        public ParameterImport(string name)
        {
            _importedParameterName = name;
            ImportedValue = new ParameterValue_Unknown();
        }

        public Parameter Parameter { get; }
        
        public override string Title
        {
            get {
                // For example, DisplayNO "12" and DisplayName "Speed" give "12 - Speed".
                if (Parameter != null)
                    return String.Format("{0} - {1}", Parameter.DisplayNO, Parameter.DisplayName);

                return _importedParameterName;
            }
        }

        public override string Description
        {
            get {
                // Empty when there is no drive parameter or no description item.
                if (Parameter == null ||Parameter.Info.description.Item==null)
                    return String.Empty;                
                
                return Parameter.Info.description.Item.ToString();
            }
        }

        public override void Import(IDataImport dataImport)
        {
            try
            {
                _errorOnImport=false;

                ImportedValue.RawValue = dataImport.GetValue("Value");

                // Selection is offered only when a drive parameter exists, but IsSelected still
                // follows validity for name-only entries.
                AvailableForSelection = Parameter != null;
                IsSelected = ImportedValue.IsValid;
                ImportedValueIsValid = ImportedValue.IsValid;
                UpdateHasChanges();
            }
            catch (Exception)
            {
                // The flag makes DisplayImportedValue show the format error text instead of the
                // value.
                _errorOnImport = true;
                IsSelected = false;
                AvailableForSelection = false;
                ImportedValueIsValid = false;
            }
        }

        IParameterValue ImportedValue { get; }

        public String DisplayImportedValue
        {
            get {                
                
                if (_errorOnImport)
                    return Properties.Localizable.StrValueNotInCorrectFormat;
                else
                    return ImportedValue.DisplayValue;
            }
        }

        public override void Apply()
        {
            // Copies the raw imported text, not the display text, into the drive value.
            Parameter.Value.RawValue = ImportedValue.RawValue;
        }

        void UpdateHasChanges()
        {
            // For example, if the drive shows "100" and the file gave "120", HasChanges is true
            // when the item is selectable. A name-only item never has changes.
            HasChanges = Parameter != null && Parameter.Value.DisplayValue != DisplayImportedValue && AvailableForSelection;

        }

        public Boolean? ImportedValueIsValid
        {
            get { return _importedValueIsValid; }
            private set
            {
                if (_importedValueIsValid != value)
                {
                    _importedValueIsValid = value;
                    NotifyPropertyChanged("ImportedValueIsValid");
                }
            }
        }

        /// <summary>
        /// Unsubscribes from the drive value so it no longer references this item.
        /// </summary>
        public override void Dispose()
        {
            if (Parameter != null)
                Parameter.Value.PropertyChanged -= ParameterValue_PropertyChanged;

            base.Dispose();
        }
        
    }   
}
