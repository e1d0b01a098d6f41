/*
 * Window class style bits; each value is one distinct bit, so styles combine with bitwise OR.
 */
namespace Windows.Native
{
    using System;

    [Flags]
    public enum ClassStyles : uint
    {
        ByteAlignClient = 0x1000,
        ByteAlignWindow = 0x2000,
        ClassDC = 0x40,
        DoubleClicks = 8,
        DropShadow = 0x00020000,
        GlobalClass = 0x4000,
        HorizontalRedraw = 2,
        NoClose = 0x200,
        OwnDC = 0x20,
        ParentDC = 0x80,
        SaveBits = 0x800,
        VerticalRedraw = 1
    }
}
