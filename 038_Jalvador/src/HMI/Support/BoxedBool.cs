/*
 * Provides shared boxed booleans so callers reuse one object per value. The basic variants box
 * doubles instead, with true as -1 and false as 0.
 */
namespace Jalvador.HMI.Support
{
    public static class BoxedBool
    {
        public static readonly object False = false;
        public static readonly object FALSE_basic = 0d;
        public static readonly object ON_basic = 1d;
        public static readonly object True = true;
        public static readonly object TRUE_basic = -1d;

        public static object Box(bool value)
        {
            return (!value ? False : True);
        }

        public static object BoxForBasic(bool value)
        {
            return (!value ? FALSE_basic : TRUE_basic);
        }
    }
}
