/*
 * Value types for the geometry: image-plane points as slopes, 3D points and vectors, pixel points
 * and sizes. Point3D.ConvertToPoint2D and Point2D.ConvertToPoint3D undo each other at the same Z.
 * The view looks down -Z, so a point is in view when its Z is negative. Point minus point gives a
 * vector, and point plus vector gives a point.
 */
using System;

namespace WarpMapMaker2
{
    /// <summary>
    /// A point on the projector's image plane: X and Y are slopes (x / -z, y / -z), and IsInView
    /// tells whether the point lies in front of the camera.
    /// </summary>
    public struct Point2D
    {
        /// <summary>
        /// Points built from coordinates alone count as in view.
        /// </summary>
        public Point2D(double x, double y) : this(x, y, true)
        {
        }

        public Point2D(double x, double y, bool isInView)
        {
            X = x;
            Y = y;
            IsInView = isInView;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public bool IsInView { get; set; }

        /// <summary>
        /// The point on this point's ray at depth z: the inverse of ProjectorSetting's projection.
        /// </summary>
        public Point3D ConvertToPoint3D(double z)
        {
            // Example: (0.5, -0.25) at z = -4 gives (2, -1, -4). ConvertToPoint2D maps that back
            // to (-2/-4, 1/-4) = (0.5, -0.25).
            return new Point3D(-X * z, -Y * z, z);
        }

        public static Vector2D operator -(Point2D a, Point2D b)
        {
            return new Vector2D(a.X - b.X, a.Y - b.Y);
        }

        public static Point2D operator +(Point2D a, Vector2D b)
        {
            // The sum keeps the point's IsInView flag.
            return new Point2D(a.X + b.X, a.Y + b.Y, a.IsInView);
        }
    }

    public struct Point3D
    {
        public Point3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        /// <summary>
        /// Projects as ProjectorSetting does: (-X/Z, -Y/Z), in view when Z is negative.
        /// </summary>
        public Point2D ConvertToPoint2D()
        {
            // Z = 0 gives infinite or NaN slopes and marks the point out of view. Positive Z also
            // counts as out of view.
            return new Point2D(-X / Z, -Y / Z, Z < 0.0);
        }

        public static Point3D operator +(Point3D p, Vector3D v)
        {
            return new Point3D(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        }

        public static Vector3D operator -(Point3D a, Point3D b)
        {
            return new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        /// <summary>
        /// Implicit, so a point can be passed directly where a vector is needed, as Common does in
        /// DotProduct.
        /// </summary>
        public static implicit operator Vector3D(Point3D p)
        {
            return new Vector3D(p.X, p.Y, p.Z);
        }
    }

    /// <summary>
    /// A pixel position on a window or on the projector's image.
    /// </summary>
    public struct PointGDI
    {
        public PointGDI(double x, double y, bool isInView = true)
        {
            X = x;
            Y = y;
            IsInView = isInView;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public bool IsInView { get; set; }
    }

    public struct Vector2D
    {
        public Vector2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }

        public double LengthSquared
        {
            get { return X * X + Y * Y; }
        }

        public double Length
        {
            get { return Math.Sqrt(LengthSquared); }
        }

        /// <summary>
        /// The signed angle from a to b, in degrees.
        /// </summary>
        public static double AngleBetween(Vector2D a, Vector2D b)
        {
            // Atan2 of the cross and dot products gives -180..180, positive from a toward b
            // counterclockwise. Example: a = (1,0), b = (0,1) gives 90.
            return Math.Atan2(a.X * b.Y - a.Y * b.X, Multiply(a, b)) * 180.0 / Math.PI;
        }

        /// <summary>
        /// The dot product.
        /// </summary>
        public static double Multiply(Vector2D a, Vector2D b)
        {
            return a.X * b.X + a.Y * b.Y;
        }

        public static Vector2D operator *(double s, Vector2D v)
        {
            return new Vector2D(s * v.X, s * v.Y);
        }

        public static Vector2D operator +(Vector2D a, Vector2D b)
        {
            return new Vector2D(a.X + b.X, a.Y + b.Y);
        }
    }

    public struct Vector3D
    {
        public Vector3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public double LengthSquared
        {
            get { return X * X + Y * Y + Z * Z; }
        }

        public double Length
        {
            get { return Math.Sqrt(LengthSquared); }
        }

        public void Normalize()
        {
            // A zero-length vector yields NaN components. Normalize and Negate change the struct
            // in place, so calling them on a copy leaves the original untouched.
            this /= Length;
        }

        public void Negate()
        {
            this = -this;
        }

        public static Vector3D CrossProduct(Vector3D a, Vector3D b)
        {
            // Right-handed: X × Y = Z.
            return new Vector3D(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        public static double DotProduct(Vector3D a, Vector3D b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        /// <summary>
        /// Transforms a direction by the matrix: rotation and scale, no translation.
        /// </summary>
        public static Vector3D Multiply(Vector3D v, Matrix3D m)
        {
            return m.TransformVector(v);
        }

        public static Vector3D operator *(double s, Vector3D v)
        {
            return new Vector3D(s * v.X, s * v.Y, s * v.Z);
        }

        public static Vector3D operator *(Vector3D v, double s)
        {
            return s * v;
        }

        public static Vector3D operator /(Vector3D v, double s)
        {
            return new Vector3D(v.X / s, v.Y / s, v.Z / s);
        }

        public static Vector3D operator +(Vector3D a, Vector3D b)
        {
            return new Vector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vector3D operator -(Vector3D a, Vector3D b)
        {
            return new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static Vector3D operator -(Vector3D v)
        {
            return new Vector3D(-v.X, -v.Y, -v.Z);
        }

        public static explicit operator Point3D(Vector3D v)
        {
            return new Point3D(v.X, v.Y, v.Z);
        }
    }

    public struct Size2D
    {
        /// <summary>
        /// Public mutable fields rather than properties.
        /// </summary>
        public double Width;
        public double Height;

        public Size2D(double width, double height)
        {
            Width = width;
            Height = height;
        }
    }
}
