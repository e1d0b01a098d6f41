namespace Jalvador.ProfilesLib.Models
{
    /// <summary>
    /// Link Options Values for CamLink/FlexLink Output
    /// </summary>
    public enum LinkOptionsValues
    {
        /// <summary>
        /// Values are bit flags even though the enum has no Flags attribute, so combine and test
        /// them bitwise.
        /// </summary>
        none = 0x00,
        start_on_mark = 0x01,
        start_on_pos = 0x02,
        repeat = 0x04,
        disable_ve_link = 0x20,
        start_on_markb = 0x100,
        start_on_r_mark = 0x200,
        //Note: combinations
        START_MASK = start_on_mark | start_on_pos | start_on_markb | start_on_r_mark
    }
}
