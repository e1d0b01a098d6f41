namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// The properties of an object of an IEC project that its properties window edits: a copy,
    /// written back to the object only when the window is accepted.
    /// </summary>
    public class IECObjectDescriptor
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string Comment { get; set; }
    }
}
