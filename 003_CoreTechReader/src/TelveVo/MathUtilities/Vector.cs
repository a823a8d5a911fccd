namespace TelveVo.MathUtilities
{
    /// <summary>
    /// A homogeneous vector. A new Vector() is the origin point (W = 1), so a matrix moves it by its
    /// translation; a direction has W = 0.
    /// </summary>
    public class Vector
    {
        public double X;
        public double Y;
        public double Z;
        public double W = 1;

        public Vector()
        {
        }

        public Vector(double x, double y, double z, double w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }
    }
}
