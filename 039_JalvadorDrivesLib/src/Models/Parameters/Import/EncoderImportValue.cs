namespace Jalvador.DrivesLib.Models.Parameters.Import
{
    /// <summary>
    /// An encoder value of a module, current and imported, each with its units.
    /// </summary>
    public class EncoderImportValue : FieldImportValue
    {
        public EncoderImportValue(string id, string currentValue, string currentDisplayValue, string displayName, string currentUnits)
            : base(id, currentValue, currentDisplayValue, displayName)
        {
            CurrentUnits = currentUnits;
        }

        public string CurrentUnits { get; }

        public string ImportedUnits { get; set; }
    }
}
