namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A value field as text: what the user typed or the controller sent, checked and converted
    /// by the field.
    /// </summary>
    public interface IValueField
    {
        string ValueAsString { get; set; }
    }
}
