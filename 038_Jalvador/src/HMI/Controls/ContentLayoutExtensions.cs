/*
 * Extension methods that test whether a ContentLayout value contains the Left, Right, Top or
 * Bottom flag. Each one returns true only when every bit of that flag is set, so a combined value
 * answers true for each flag it contains.
 */
namespace Jalvador.HMI.Controls
{
    internal static class ContentLayoutExtensions
    {
        public static bool IsLeft(this ContentLayout alignment)
        {
            return (alignment & ContentLayout.Left) == ContentLayout.Left;
        }

        public static bool IsRight(this ContentLayout alignment)
        {
            return (alignment & ContentLayout.Right) == ContentLayout.Right;
        }

        public static bool IsTop(this ContentLayout alignment)
        {
            return (alignment & ContentLayout.Top) == ContentLayout.Top;
        }

        public static bool IsBottom(this ContentLayout alignment)
        {
            return (alignment & ContentLayout.Bottom) == ContentLayout.Bottom;
        }
    }
}
