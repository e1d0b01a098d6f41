/*
 * Holds native constants for window manager attributes and device capability queries.
 */
namespace Windows.Native
{
    public enum DWMWA : uint
    {
        NCRENDERING_ENABLED = 1,
        /// <summary>
        /// Each unmarked member is one more than the previous, so LAST is 16 and inserting a member
        /// shifts every later value.
        /// </summary>
        NCRENDERING_POLICY,
        TRANSITIONS_FORCEDISABLED,
        ALLOW_NCPAINT,
        CAPTION_BUTTON_BOUNDS,
        NONCLIENT_RTL_LAYOUT,
        FORCE_ICONIC_REPRESENTATION,
        FLIP3D_POLICY,
        EXTENDED_FRAME_BOUNDS,
        HAS_ICONIC_BITMAP,
        DISALLOW_PEEK,
        EXCLUDED_FROM_PEEK,
        CLOAK,
        CLOAKED,
        FREEZE_REPRESENTATION,
        LAST
    }

    public enum DeviceCap : int
    {
        BITSPIXEL = 12,
        PLANES = 14,
        LOGPIXELSX = 88,
        LOGPIXELSY = 90,
    }
}
