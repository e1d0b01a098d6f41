namespace Jalvador.MathLib
{
    /// <summary>
    /// A four component vector of doubles.
    /// </summary>
    public struct DVector4
    {
        public double X;
        public double Y;
        public double Z;
        public double W;

        public DVector4(double x, double y, double z, double w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public DVector4(DVector3 value, double w)
            : this(value.X, value.Y, value.Z, w)
        {
        }
    }
}
