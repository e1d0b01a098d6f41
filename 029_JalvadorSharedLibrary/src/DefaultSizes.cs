using System.Windows;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The margins the views use, so that they are spaced alike.
    /// </summary>
    public static class DefaultSizes
    {
        public const double MarginValue = 8.0;
        public const double HalfMarginValue = MarginValue / 2;
        public const double SmallMarginValue = 2.0;

        public static readonly Thickness HalfMarginTopBottom = new Thickness(0, HalfMarginValue, 0, HalfMarginValue);
    }
}
