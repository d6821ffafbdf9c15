/*
 * A quadrilateral on the image plane, given by its four corners as slopes. EstimateTetragon3D
 * turns each corner into a 3D point on that corner's own viewing ray at a depth taken from
 * determinants of the corner coordinates. IsConvex tests the corner order and turn direction.
 */
using System;

namespace WarpMapMaker2
{
    /// <summary>
    /// 2次元平面上の四角形を表す。
    /// </summary>
    public struct Tetragon2D
    {
        private Point2D topLeft2D;
        private Point2D topRight2D;
        private Point2D bottomLeft2D;
        private Point2D bottomRight2D;

        public Tetragon2D(Point2D topLeft2D, Point2D topRight2D, Point2D bottomLeft2D, Point2D bottomRight2D)
        {
            this.topLeft2D = topLeft2D;
            this.topRight2D = topRight2D;
            this.bottomLeft2D = bottomLeft2D;
            this.bottomRight2D = bottomRight2D;
        }

        public Point2D TopLeft2D { get { return this.topLeft2D; } set { this.topLeft2D = value; } }

        public Point2D TopRight2D { get { return this.topRight2D; } set { this.topRight2D = value; } }

        public Point2D BottomLeft2D { get { return this.bottomLeft2D; } set { this.bottomLeft2D = value; } }

        public Point2D BottomRight2D { get { return this.bottomRight2D; } set { this.bottomRight2D = value; } }

        /// <summary>
        /// 四隅の座標を計算する
        /// </summary>
        /// <returns>3Dに拡張した四角形</returns>
        public Tetragon3D EstimateTetragon3D()
        {
            double d1;
            double d2;
            double d3;
            double d4;

            // d1 to d4 are 3x3-determinant sums built from three corners' coordinates each. They
            // are the depth weights for TL, TR, BL and BR in that order.
            d1 = this.topRight2D.X * (this.bottomRight2D.Y - this.bottomLeft2D.Y) +
                this.bottomLeft2D.X * (this.topRight2D.Y - this.bottomRight2D.Y) +
                this.bottomRight2D.X * (this.bottomLeft2D.Y - this.topRight2D.Y);

            d2 = this.topLeft2D.X * (this.bottomRight2D.Y - this.bottomLeft2D.Y) +
                this.bottomLeft2D.X * (this.topLeft2D.Y - this.bottomRight2D.Y) +
                this.bottomRight2D.X * (this.bottomLeft2D.Y - this.topLeft2D.Y);

            d3 = this.topLeft2D.X * (this.topRight2D.Y - this.bottomRight2D.Y) +
                this.topRight2D.X * (this.bottomRight2D.Y - this.topLeft2D.Y) +
                this.bottomRight2D.X * (this.topLeft2D.Y - this.topRight2D.Y);

            d4 = this.topLeft2D.X * (this.topRight2D.Y - this.bottomLeft2D.Y) +
                this.topRight2D.X * (this.bottomLeft2D.Y - this.topLeft2D.Y) +
                this.bottomRight2D.X * (this.topLeft2D.Y - this.topRight2D.Y);

            // Dividing by the mean of d1 and d4 sets the scale of all four depths. When that mean
            // is zero, the depths become infinite or NaN.
            var d5 = (d1 + d4) / 2.0;

            // 四隅座標を3Dに拡張。
            return new Tetragon3D(this.topLeft2D.ConvertToPoint3D(-d1 / d5),
                                  this.topRight2D.ConvertToPoint3D(-d2 / d5),
                                  this.bottomLeft2D.ConvertToPoint3D(-d3 / d5),
                                  this.bottomRight2D.ConvertToPoint3D(-d4 / d5));
        }

        /// <summary>
        /// Gets whether Tetragon is convex or not. 
        /// </summary>
        /// <returns>凸であればtrue</returns>
        public bool IsConvex()
        {
            // Four strict cross-product tests, one at each corner in the order TL, TR, BR, BL; the
            // results are ANDed as integers. Collinear corners fail, and only one turn direction
            // passes. Example: TL(0,1), TR(1,1), BL(0,0), BR(1,0) gives true; swapping left and
            // right gives false.
            return System.Convert.ToBoolean((((bottomLeft2D.X - this.topLeft2D.X) * (topRight2D.Y - topLeft2D.Y) > (topRight2D.X - this.topLeft2D.X) * (bottomLeft2D.Y - this.topLeft2D.Y)) ? 1 : 0)
                                           & (((topLeft2D.X - this.topRight2D.X) * (this.bottomRight2D.Y - this.topRight2D.Y) > (this.bottomRight2D.X - this.topRight2D.X) * (this.topLeft2D.Y - this.topRight2D.Y)) ? 1 : 0)
                                           & (((topRight2D.X - this.bottomRight2D.X) * (this.bottomLeft2D.Y - this.bottomRight2D.Y) > (this.bottomLeft2D.X - this.bottomRight2D.X) * (this.topRight2D.Y - this.bottomRight2D.Y)) ? 1 : 0)
                                           & (((this.bottomRight2D.X - this.bottomLeft2D.X) * (this.topLeft2D.Y - this.bottomLeft2D.Y) > (this.topLeft2D.X - this.bottomLeft2D.X) * (this.bottomRight2D.Y - this.bottomLeft2D.Y)) ? 1 : 0));
        }
    }
}
