namespace Jalvador.DrivesLib.Models.Parameters.Import
{
    /// <summary>
    /// One property of a module (vendor, product, firmware...) as the device reports it and as the
    /// imported file gives it. The current value may come with a text to show for it (a vendor
    /// name for a vendor id); the imported value is shown with that text when both are the same.
    /// </summary>
    public class FieldImportValue
    {
        private readonly string _currentDisplayValue;

        public FieldImportValue(string id, string currentValue, string currentDisplayValue, string displayName)
        {
            Id = id;
            CurrentValue = currentValue;
            _currentDisplayValue = currentDisplayValue;
            DisplayName = displayName;
        }

        public string Id { get; }

        public string DisplayName { get; }

        public string CurrentValue { get; }

        public string ImportedValue { get; set; }

        public string CurrentDisplayValue
        {
            get { return _currentDisplayValue ?? CurrentValue; }
        }

        public string ImportDisplayValue
        {
            get { return ImportedValue == CurrentValue ? CurrentDisplayValue : ImportedValue; }
        }
    }
}
