using System;

namespace WarpMapMaker2
{
    /// <summary>
    /// A 4x4 matrix applied to column vectors: x' = m11*x + m12*y + m13*z + m14, so the
    /// translation stands in m14, m24 and m34 and the last row is (0, 0, 0, 1).
    /// </summary>
    public struct Matrix3D
    {
        private double[] m;

        public Matrix3D(double m11, double m12, double m13, double m14,
                        double m21, double m22, double m23, double m24,
                        double m31, double m32, double m33, double m34,
                        double m41, double m42, double m43, double m44)
        {
            m = new double[] { m11, m12, m13, m14, m21, m22, m23, m24, m31, m32, m33, m34, m41, m42, m43, m44 };
        }

        public void SetIdentity()
        {
            m = new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
        }

        /// <summary>
        /// Applies the rotation after the transforms already held, so successive calls rotate in
        /// the order they are made.
        /// </summary>
        public void Rotate(Quaternion3D q)
        {
            double[] r = q.ToMatrix();
            double[] result = new double[16];
            for (int row = 0; row < 4; row++)
            {
                for (int col = 0; col < 4; col++)
                {
                    double sum = 0;
                    for (int k = 0; k < 4; k++)
                    {
                        sum += r[row * 4 + k] * m[k * 4 + col];
                    }
                    result[row * 4 + col] = sum;
                }
            }
            m = result;
        }

        public Point3D Transform(Point3D p)
        {
            Vector3D v = TransformVector(p);
            double w = m[12] * p.X + m[13] * p.Y + m[14] * p.Z + m[15];
            return new Point3D((v.X + m[3]) / w, (v.Y + m[7]) / w, (v.Z + m[11]) / w);
        }

        internal Vector3D TransformVector(Vector3D v)
        {
            return new Vector3D(m[0] * v.X + m[1] * v.Y + m[2] * v.Z,
                                m[4] * v.X + m[5] * v.Y + m[6] * v.Z,
                                m[8] * v.X + m[9] * v.Y + m[10] * v.Z);
        }
    }

    /// <summary>
    /// A rotation by an angle in degrees about an axis.
    /// </summary>
    public struct Quaternion3D
    {
        private readonly double x, y, z, w;

        public Quaternion3D(Vector3D axis, double angle)
        {
            axis.Normalize();
            double half = angle * Math.PI / 360.0;
            double s = Math.Sin(half);
            x = axis.X * s;
            y = axis.Y * s;
            z = axis.Z * s;
            w = Math.Cos(half);
        }

        internal double[] ToMatrix()
        {
            return new double[]
            {
                1 - 2 * (y * y + z * z), 2 * (x * y - z * w), 2 * (x * z + y * w), 0,
                2 * (x * y + z * w), 1 - 2 * (x * x + z * z), 2 * (y * z - x * w), 0,
                2 * (x * z - y * w), 2 * (y * z + x * w), 1 - 2 * (x * x + y * y), 0,
                0, 0, 0, 1
            };
        }
    }
}
