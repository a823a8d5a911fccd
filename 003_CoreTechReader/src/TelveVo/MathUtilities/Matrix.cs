namespace TelveVo.MathUtilities
{
    /// <summary>
    /// A 4x4 homogeneous transform held as its columns: N, O, A (the axes) and P (the position).
    /// A new Matrix() is the identity.
    /// </summary>
    public class Matrix
    {
        public Vector N = new Vector(1, 0, 0, 0);
        public Vector O = new Vector(0, 1, 0, 0);
        public Vector A = new Vector(0, 0, 1, 0);
        public Vector P = new Vector(0, 0, 0, 1);

        /// <summary>The 16 numbers column by column: N, O, A, P.</summary>
        public double[] Array
        {
            get
            {
                return new double[] { N.X, N.Y, N.Z, N.W, O.X, O.Y, O.Z, O.W, A.X, A.Y, A.Z, A.W, P.X, P.Y, P.Z, P.W };
            }
        }

        public static Vector operator *(Matrix m, Vector v)
        {
            return new Vector(
                m.N.X * v.X + m.O.X * v.Y + m.A.X * v.Z + m.P.X * v.W,
                m.N.Y * v.X + m.O.Y * v.Y + m.A.Y * v.Z + m.P.Y * v.W,
                m.N.Z * v.X + m.O.Z * v.Y + m.A.Z * v.Z + m.P.Z * v.W,
                m.N.W * v.X + m.O.W * v.Y + m.A.W * v.Z + m.P.W * v.W);
        }

        /// <summary>a * b applies b first, then a.</summary>
        public static Matrix operator *(Matrix a, Matrix b)
        {
            Matrix m = new Matrix();
            m.N = a * b.N;
            m.O = a * b.O;
            m.A = a * b.A;
            m.P = a * b.P;
            return m;
        }
    }
}
