/*
 * Maps 3D points to a 2D plane and to GDI pixels for CameraBase. A view matrix built once from a
 * fixed eye point, target and up vector moves points into camera space, and dividing by depth
 * gives the plane point. A scale and center derived from Size, the horizontal field of view and
 * the two offset fractions then map that plane to pixels. The conversions read only Size, the
 * offsets and the field of view; Location is carried but does not enter them. LocationSetting is
 * the mutable x/y holder that the Location property exposes.
 */
using System;
using System.Threading.Tasks;

namespace WarpMapMaker2
{
    public class ExternalCameraSetting : CameraBase
    {
        //----------

        private LocationSetting location;
        private SizeSetting size;

        private Point3D cameraPosition3D;
        private Point3D fixationPoint3D;
        private Vector3D upperVector3D;

        private Matrix3D viewMatrix3D;

        private double horizontalOffset;
        private double verticalOffset;

        private double horizontalFieldOfViewInDegree;
        /// <summary>
        /// Holds tan(half the horizontal angle), not an angle, so 90 degrees gives tan 45° = 1.
        /// Only the sizing constructor and the HorizontalFieldOfViewInDegree setter assign it,
        /// which keeps it in step with the degree value.
        /// </summary>
        private double horizontalFieldOfView;

        //----------

        public ExternalCameraSetting()
        {
        }

        /// <summary>
        /// This constructor sets every field, so conversions work immediately. The parameterless
        /// one leaves location and size null and horizontalFieldOfView at 0, so Location and Size
        /// must be assigned before the X/Y/Width/Height properties or any conversion are used.
        /// </summary>
        public ExternalCameraSetting(double width, double height)
        {
            location = new LocationSetting(0, 0);
            size = new SizeSetting(width, height);

            // With squareSide 0.75 the target is (0, 0, −0.25) and the eye is (0.375, 0.075,
            // 0.75).
            double squareSide = 0.75;
            fixationPoint3D = new Point3D(0, 0, -(squareSide / 3));
            cameraPosition3D = new Point3D(fixationPoint3D.X + (squareSide / 2), fixationPoint3D.Y + (squareSide / 10), fixationPoint3D.Z + (squareSide));
            upperVector3D = new Vector3D(0, (-1), 0);


            // The direction from eye to target, (−0.375, −0.075, −1) before normalizing, becomes
            // the third axis.
            Vector3D vectorZInverse = fixationPoint3D - cameraPosition3D;
            vectorZInverse.Normalize();
            Vector3D vectorY = upperVector3D;
            // The up vector (0, −1, 0) is negated, giving (0, 1, 0) as the Y axis.
            vectorY.Negate();
            vectorY.Normalize();
            // The cross product of the viewing direction and Y gives the X axis, which for these
            // numbers is (1, 0, −0.375) before normalizing.
            Vector3D vectorX = Vector3D.CrossProduct(vectorZInverse, vectorY);
            vectorX.Normalize();

            // Each offset is −dot(eye, axis), so dot(p, axis) + offset equals dot(p − eye, axis),
            // the coordinate of p along that axis measured from the eye.
            double offsetX = (-Vector3D.DotProduct((Vector3D)cameraPosition3D, vectorX));
            double offsetY = (-Vector3D.DotProduct((Vector3D)cameraPosition3D, vectorY));
            double offsetZ = (-Vector3D.DotProduct((Vector3D)cameraPosition3D, vectorZInverse));

            viewMatrix3D = new Matrix3D(vectorX.X, vectorX.Y, vectorX.Z, offsetX, vectorY.X, vectorY.Y, vectorY.Z, offsetY, vectorZInverse.X, vectorZInverse.Y, vectorZInverse.Z, offsetZ, 0, 0, 0, 1);

            horizontalOffset = 0;
            verticalOffset = 0;

            horizontalFieldOfViewInDegree = 90;
            horizontalFieldOfView = Math.Tan(Common.DegreeToRadian(horizontalFieldOfViewInDegree / 2));
        }

        public LocationSetting Location
        {
            get { return this.location; }
            set { this.location = value; }
        }

        public SizeSetting Size
        {
            get { return this.size; }
            set { this.size = value; }
        }

        //----------

        public double X
        {
            // X and Y forward to the LocationSetting instance; because it is a class, any other
            // holder of that instance sees the change.
            get { return this.location.X; }
            set { this.location.X = value; }
        }

        public double Y
        {
            get { return this.location.Y; }
            set { this.location.Y = value; }
        }

        public double Width
        {
            get { return this.size.Width; }
            set { this.size.Width = value; }
        }

        public double Height
        {
            get { return this.size.Height; }
            set { this.size.Height = value; }
        }

        //----------

        public double HorizontalOffset
        {
            get { return this.horizontalOffset; }
            set { this.horizontalOffset = value; }
        }

        public double VerticalOffset
        {
            get { return this.verticalOffset; }
            set { this.verticalOffset = value; }
        }

        public double HorizontalFieldOfViewInDegree
        {
            get { return this.horizontalFieldOfViewInDegree; }
            set
            {
                this.horizontalFieldOfViewInDegree = value;
                // Recomputes the tangent on each assignment. For example, 60 degrees stores tan
                // 30° ≈ 0.577, which enlarges the pixel scale by about 1.73.
                this.horizontalFieldOfView = Math.Tan(Common.DegreeToRadian(this.horizontalFieldOfViewInDegree / 2));
            }
        }
        public double HorizontalFieldOfView
        {
            get { return this.horizontalFieldOfView; }
        }

        //----------

        public override void ConvertPoint3DTo2D(ref Point3D point3DRef, ref Point2D point2DRef)
        {
            Point3D outPoint3D = viewMatrix3D.Transform(point3DRef);

            double perspectiveScale = 1 / outPoint3D.Z;

            point2DRef.X = outPoint3D.X * perspectiveScale;
            point2DRef.Y = outPoint3D.Y * perspectiveScale;
            // A point at zero or negative depth is still converted but flagged out of view. With
            // negative depth the scale is negative, so its X and Y come out mirrored.
            point2DRef.IsInView = (outPoint3D.Z > 0);
        }

        public override void ConvertPoint3DToGDI(ref Point3D point3DRef, ref PointGDI pointGDIRef)
        {
            Point3D outPoint3D = viewMatrix3D.Transform(point3DRef);

            double perspectiveScale = 1 / outPoint3D.Z;

            // Pixels per 2D unit are half the width divided by the tangent. For example, width
            // 800, height 600, 90 degrees and zero offsets map 2D (0.5, 0.25) to GDI (600, 200).
            double pointGDIPer2DX = (this.size.Width / 2) / this.horizontalFieldOfView;
            // Here the horizontal offset shifts the center by the full width times the offset, so
            // width 800 and offset 0.1 put 2D x = 0 at pixel 320.
            double pointGDIOffsetX = (this.size.Width / 2) - (this.size.Width * this.horizontalOffset);

            // The vertical scale also uses Width, so both axes share one pixel scale; its negative
            // sign turns upward 2D Y into downward GDI Y.
            double pointGDIPer2DY = (-this.size.Width / 2) / this.horizontalFieldOfView;
            double pointGDIOffsetY = (this.size.Height / 2) - (this.size.Height * this.verticalOffset);

            pointGDIRef.X = (outPoint3D.X * perspectiveScale) * pointGDIPer2DX + pointGDIOffsetX;
            pointGDIRef.Y = (outPoint3D.Y * perspectiveScale) * pointGDIPer2DY + pointGDIOffsetY;
            pointGDIRef.IsInView = (outPoint3D.Z > 0);
        }

        public Point2D ConvertPointGDITo2D(PointGDI pointGDI)
        {
            double pointGDIPer2DX = (this.size.Width / 2) / this.horizontalFieldOfView;
            // This inverse adds half the width times the offset to the center, as the value
            // ConvertPoint2DToGDI and ConvertMesh2DToGDI do; width 800 and offset 0.1 give 440.
            double pointGDIOffsetX = (this.size.Width / 2) + (this.size.Width * this.horizontalOffset / 2);

            double pointGDIPer2DY = (-this.size.Width / 2) / this.horizontalFieldOfView;
            double pointGDIOffsetY = (this.size.Height / 2) + (this.size.Height * this.verticalOffset / 2);

            // Subtracting the center and dividing by the scale undoes that mapping, and IsInView
            // passes through unchanged.
            return new Point2D((pointGDI.X - pointGDIOffsetX) / pointGDIPer2DX,
                                (pointGDI.Y - pointGDIOffsetY) / pointGDIPer2DY,
                                pointGDI.IsInView);
        }

        public override void ConvertPoint2DToGDI(ref Point2D point2DRef, ref PointGDI pointGDIRef)
        {
            double pointGDIPer2DX = (this.size.Width / 2) / this.horizontalFieldOfView;
            double pointGDIOffsetX = (this.size.Width / 2) - (this.size.Width * this.horizontalOffset);

            double pointGDIPer2DY = (-this.size.Width / 2) / this.horizontalFieldOfView;
            double pointGDIOffsetY = (this.size.Height / 2) - (this.size.Height * this.verticalOffset);

            pointGDIRef.X = (point2DRef.X * pointGDIPer2DX + pointGDIOffsetX);
            pointGDIRef.Y = (point2DRef.Y * pointGDIPer2DY + pointGDIOffsetY);
            pointGDIRef.IsInView = point2DRef.IsInView;
        }

        public override PointGDI ConvertPoint2DToGDI(Point2D point2D)
        {
            double pointGDIPer2DX = (this.size.Width / 2) / this.horizontalFieldOfView;
            double pointGDIOffsetX = (this.size.Width / 2) + (this.size.Width * this.horizontalOffset / 2);

            double pointGDIPer2DY = (-this.size.Width / 2) / this.horizontalFieldOfView;
            double pointGDIOffsetY = (this.size.Height / 2) + (this.size.Height * this.verticalOffset / 2);

            return new PointGDI((point2D.X * pointGDIPer2DX + pointGDIOffsetX),
                                (point2D.Y * pointGDIPer2DY + pointGDIOffsetY),
                                point2D.IsInView);
        }

        public override void ConvertMesh2DToGDI(ref Mesh2D mesh2DRef, ref MeshGDI meshGDIRef)
        {
            double GDIPer2DX = (this.size.Width / 2) / this.horizontalFieldOfView;
            double GDIOffsetX = (this.size.Width / 2) + (this.size.Width * this.horizontalOffset / 2);

            double GDIPer2DY = (-this.size.Width / 2) / this.horizontalFieldOfView;
            double GDIOffsetY = (this.size.Height / 2) + (this.size.Height * this.verticalOffset / 2);

            // Copied to locals because the lambda below cannot capture ref parameters; the Mesh
            // arrays written through them are the caller's arrays.
            Mesh2D mesh2D = mesh2DRef;
            MeshGDI meshGDI = meshGDIRef;
            int numOfMesh = mesh2D.NumOfMesh;

            Parallel.For(0, numOfMesh, (index) =>
            {
                Point2D point2D = mesh2D.Mesh[index];
                // Each index writes only its own slot, and the scale and center are computed once
                // before the loop rather than for each point.
                meshGDI.Mesh[index] = new PointGDI((point2D.X * GDIPer2DX + GDIOffsetX),
                                                            (point2D.Y * GDIPer2DY + GDIOffsetY),
                                                            point2D.IsInView);
            });
        }
    }

    /// <summary>
    /// Locationクラスは、線オブジェクトを配置する位置情報を保持する
    /// </summary>
    public sealed class LocationSetting
    {
        //----------

        private double x;
        private double y;

        /// <summary>
        /// Locationクラスのインスタンスを初期化する
        /// </summary>
        public LocationSetting()
        {

        }

        /// <summary>
        /// Locationクラスのインスタンスを初期化する
        /// </summary>
        /// <param name="x">x座標</param>
        /// <param name="y">y座標</param>
        public LocationSetting(double x, double y)
        {
            // LocationSetting is a mutable class with no validation; its parameterless constructor
            // leaves both coordinates at 0.
            this.x = x;
            this.y = y;
        }

        //----------

        /// <summary>
        /// x座標
        /// </summary>
        public double X
        {
            get { return x; }
            set { x = value; }
        }

        /// <summary>
        /// y座標
        /// </summary>
        public double Y
        {
            get { return y; }
            set { y = value; }
        }
    }
}
