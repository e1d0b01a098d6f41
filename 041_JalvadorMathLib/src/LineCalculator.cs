namespace Jalvador.MathLib
{
    public static class LineCalculator
    {
        /// <summary>
        /// Returns the line through (x1, y1) and (x2, y2) as the polynomial {slope, offset}.
        /// </summary>
        public static Polynomial Calculate(double x1, double y1, double x2, double y2)
        {
            double slope = (y2 - y1) / (x2 - x1);
            return new Polynomial(new double[] { slope, y1 - slope * x1 });
        }
    }
}
