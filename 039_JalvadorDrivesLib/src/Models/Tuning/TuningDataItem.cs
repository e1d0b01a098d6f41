namespace Jalvador.DrivesLib.Models.Tuning
{
    /// <summary>
    /// One choice of a tuning setting: the value the drive takes and the text shown for it.
    /// </summary>
    public class TuningDataItem
    {
        public TuningDataItem(string value, string displayName)
        {
            Value = value;
            DisplayName = displayName;
        }

        public string Value { get; }

        public string DisplayName { get; }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
