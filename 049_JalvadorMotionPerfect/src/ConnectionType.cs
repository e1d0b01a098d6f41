namespace Jalvador.MotionPerfect
{
    // WARNING WARNING WARNING
    // This must match the items of cmb_ConnectionType in (Page_Connect.xaml)
    // Note that this is also defined in JalvadorCommunicationLibrary with JalvadorConnection.Type (used by CommandIF)
    public enum ConnectionType
    {
        /// <summary>
        /// Order matters because the values must line up with the combobox entries; Type is the
        /// first slot.
        /// </summary>
        Type, Serial, Ethernet, USB, PCI, FINS, Simulator,

        /// <summary>
        /// Kept after the listed types; moving it shifts the combobox indices.
        /// </summary>
        External
    }
}
