/*
 * Bit flags for profile link options; each value is a distinct power of two, so they combine, and
 * START_MASK (1|2|256|512 = 771) isolates the start flags.
 */
namespace Jalvador.ProfilesLib
{
    #region [LinkOptionsValues enumeration] profile link property sources

    public enum LinkOptionsValues
    {
        none = 0,
        start_on_mark = 1,
        start_on_pos = 2,
        repeat = 4,
        disable_ve_link = 32,
        start_on_markb = 256,
        start_on_r_mark = 512,
        START_MASK = start_on_mark | start_on_pos | start_on_markb | start_on_r_mark,
    }

    #endregion
}
