/*
 * Specialises the bitwise check converter so that a match gives boxed true and no match gives
 * boxed false. Instance is a shared, ready-made copy.
 */
namespace Jalvador.SharedLibrary
{
	public class BitwiseCheckToBoolConverter: BitwiseCheckToObjectConverter
	{
		#region Constructors

		public BitwiseCheckToBoolConverter()
		{
			MapMatchTo = BaseLib.BoxedBool.True;
			MapNoMatchTo = BaseLib.BoxedBool.False;
		}

		#endregion

		#region Instance

		public static readonly BitwiseCheckToBoolConverter Instance = new BitwiseCheckToBoolConverter();

		#endregion
	}
}
