using System;
using System.Linq;
using System.Windows;

namespace Jalvador.Lib3D
{
	/// <summary>
	/// Flag manager for entities
	/// 
	/// Reserved flags are defined here. Application specific defined in respected
	/// application assembly (XXX.LIB3D)
	/// 
	/// </summary>
	public static class EntityFlags
	{
		[Flags]
		public enum Reserved: long {
			/// <summary>
			/// Bits 0 through 6 are reserved; AllocFlag hands out only higher bits.
			/// </summary>
			Hidden			= 0x0000000000000001,	// mostly used by hittest (hide object from a hit test render)
													//We are pretty much constrained by the number of actual visual shown in the view,
													//so there is not likely more than 64 to exlucde

			NoHitTest		= 0x0000000000000002,
			ModelPart       = 0x0000000000000004,

			Selected        = 0x0000000000000008,   // Rendering of the entity will include selection highlight (Not includes parent's selection highlight)

			Joint			= 0x0000000000000010, 
			JointVisual		= 0x0000000000000020, 

			VolumeChanged	= 0x0000000000000040,
		};

		/// <summary>
		/// Bit set of flags in use. Shared by the whole process and not synchronized.
		/// </summary>
		static long s_AllocatedFlags;

		static EntityFlags()
		{
			foreach (Int64 flag in Enum.GetValues(typeof(Reserved)))
			{
				s_AllocatedFlags |= flag;
			}
		}

		/// <summary>
		/// Allocate a usable flag
		/// </summary>
		public static long AllocFlag()
		{
			long flag = 1; int i = 0;
			for (; i < sizeof(long)*8; ++i)
			{
				if ((s_AllocatedFlags & flag) == 0)
				{
					s_AllocatedFlags |= flag;
					return flag;
				}
				flag <<= 1;
			}
			return 0;
		}

		/// <summary>
		/// Free flag no longer used
		/// </summary>
		public static void ReleaseFlag(long flag)
		{
			// Releasing a reserved bit makes it available to AllocFlag again.
			s_AllocatedFlags &= ~flag;
		}

		public static bool IsOn(long flags, Reserved toCheckFor)
		{
			// True only when every bit of toCheckFor is set; an empty mask always gives true.
			return (flags & (long)toCheckFor) == (long)toCheckFor;
		}

		public static bool IsOn(long flags, long toCheckFor)
		{
			return (flags & toCheckFor) == toCheckFor;
		}
	}
}
