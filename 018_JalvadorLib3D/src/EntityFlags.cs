/*
 * Hands out single-bit entity flags from a process-wide 64-bit allocation mask, and tests flag
 * values against masks. The static constructor marks every Reserved value as taken. AllocFlag then
 * returns the lowest free bit, so the first call yields 0x100000 and the next yields 0x400000.
 */
using System;

namespace Jalvador.Lib3D
{
    public static class EntityFlags
    {
        public static long AllocFlag()
        {
            long allocatedFlag = 0x1;
            for (int flagIndex = 0; flagIndex < sizeof(long) * 8; ++flagIndex)
            {
                if ((s_AllocatedFlags & allocatedFlag) == 0)
                {
                    s_AllocatedFlags |= allocatedFlag;
                    return allocatedFlag;
                }

                allocatedFlag <<= 1;
            }

            // All 64 bits are in use, so 0 is returned.
            return 0;
        }

        /// <summary>
        /// Clears every bit passed, reserved ones included, making them available to AllocFlag
        /// again.
        /// </summary>
        public static void ReleaseFlag(long flag)
        {
            s_AllocatedFlags &= ~flag;
        }


        public static bool IsOn(long flags, Reserved toCheckFor)
        {
            // True only when every bit of toCheckFor is set. A mask of None (0) is always reported
            // as on.
            return (flags & (long)toCheckFor) == (long)toCheckFor;
        }

        public static bool IsOn(long flags, long toCheckFor)
        {
            return (flags & toCheckFor) == toCheckFor;
        }

        [Flags]
        public enum Reserved : long
        {
            Hidden = 0x1,
            NoHitTest = 0x2,
            ModelPart = 0x4,
            Selected = 0x8,
            Joint = 0x10,
            JointVisual = 0x20,
            VolumeChanged = 0x40,
            ParentLocked = 0x80,
            SlaveJoint = 0x100,
            ChildrenChangedBit = 0x200,
            TransparentBit = 0x400,
            CountObjectChanged = 0x800,
            SelectionState = 0x1000,
            TransparentInXRayModus = 0x2000,
            UserHighlight = 0x4000,
            Visibility = 0x8000,
            Unassigned = 0x10000,
            CustomState1 = 0x20000,
            CustomState2 = 0x40000,
            Reserved0 = 0x80000,
            Reserved2 = 0x200000,
            None = 0,
            Flag0 = Hidden,
            Flag7 = ParentLocked,
        }

        static long s_AllocatedFlags = 0;

        static EntityFlags()
        {
            foreach (object val in Enum.GetValues(typeof(Reserved))) { s_AllocatedFlags |= (long)val; }
        }
    }
}
