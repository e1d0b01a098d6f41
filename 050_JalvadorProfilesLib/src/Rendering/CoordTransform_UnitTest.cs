/*
 * Exposes the internal CoordTransform self-check through a public static method.
 */
namespace Jalvador.ProfilesLib.Rendering
{
    public class CoordTransform_UnitTest
    {
        public static void UnitTest()
        {
            CoordTransform.UnitTest();
        }
    }
}
