namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Codes of an Ethernet endpoint's data mapping (ETHERNET function 14): where its 16-bit
    /// registers are kept on the controller (parameter 1, DATALOCATION_*) and in which integer
    /// format (parameter 2, INTEGERFORMAT_*).
    /// </summary>
    /// <remarks>
    /// Nothing in the tree gives the controller's numbers for these codes: every value here is this
    /// build's own, the locations from 0 and the formats from 16, so that no location and format
    /// share a value.
    /// </remarks>
    public enum HIOCFG_16BITDATAMAPPING_t : int
    {
        DATALOCATION_INPUT = 0,             // this build's own value
        DATALOCATION_OUTPUT = 1,            // this build's own value
        DATALOCATION_VR_ALIAS = 2,          // this build's own value
        DATALOCATION_TABLE = 3,             // this build's own value
        DATALOCATION_DIO_INPUT = 4,         // this build's own value
        DATALOCATION_DIO_OUTPUT = 5,        // this build's own value
        DATALOCATION_STICK_INPUT = 6,       // this build's own value
        DATALOCATION_STICK_OUTPUT = 7,      // this build's own value

        INTEGERFORMAT_16BITINTEGER = 16,    // this build's own value
        INTEGERFORMAT_16BITUNSIGNED = 17,   // this build's own value
        INTEGERFORMAT_32BITINTEGER = 18,    // this build's own value
        INTEGERFORMAT_32BITFLOATING = 19,   // this build's own value
        INTEGERFORMAT_64BITFLOATING = 20,   // this build's own value
    }
}
