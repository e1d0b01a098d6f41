/*
 * Bit flags for a folder's content; the top bit, Achive, combines with MPV2 or MPV3, so
 * MPV2Archive is 0x80000001.
 */
using System;

namespace Jalvador.SharedLibrary
{
    [Flags]
    public enum FolderContent : uint
    {
        Unknown      = 0,
        MPV2         = 1,
        MPV3         = 2,
        RobotProject = 4,
        Achive       = 0x80000000,
        MPV2Archive  = Achive | MPV2,
        MPV3Archive  = Achive | MPV3
    }
}
