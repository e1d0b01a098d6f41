namespace Jalvador.MathLib
{
    /// <summary>
    /// A two component vector of doubles.
    /// </summary>
    public struct DVector2
    {
        public double X;
        public double Y;

        public DVector2(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}
