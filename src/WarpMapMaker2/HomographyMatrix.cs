/*
 * Holds a planar projective transform with eight coefficients, the ninth being fixed at 1, and
 * maps points with it. The transform can be built directly from the coefficients or from four
 * corner points, and can be inverted. CalcurateReverse tests a point by comparing the sign of the
 * transform's denominator with the signs of a and e.
 */
using System;
using System.Linq;
using System.Windows;


namespace WarpMapMaker2
{
    public struct HomographyMatrix
    {

        /// <summary>
        /// Row-major coefficients of the 3x3 matrix [[a,b,c],[d,e,f],[g,h,1]].
        /// </summary>
        private double a;
        private double b;
        private double c;
        private double d;
        private double e;
        private double f;
        private double g;
        private double h;
        /// <summary>
        /// ホモグラフィ行列を初期化します。
        /// </summary>
        /// <param name="a">a</param>
        /// <param name="b">b</param>
        /// <param name="c">c</param>
        /// <param name="d">d</param>
        /// <param name="e">e</param>
        /// <param name="f">f</param>
        /// <param name="g">g</param>
        /// <param name="h">h</param>
        public HomographyMatrix(double a, double b, double c, double d, double e, double f, double g, double h)
        {
            this.a = a;
            this.b = b;
            this.c = c;
            this.d = d;
            this.e = e;
            this.f = f;
            this.g = g;
            this.h = h;
        }
        /// <summary>
        /// ホモグラフィ行列を初期化します。
        /// </summary>
        /// <param name="topLeft">左上の点</param>
        /// <param name="topRight">右上の点</param>
        /// <param name="bottomLeft">左下の点</param>
        /// <param name="bottomRight">右下の点</param>
        public HomographyMatrix(PointGDI topLeft, PointGDI topRight, PointGDI bottomLeft, PointGDI bottomRight)
        {
            // Builds the transform that maps the unit square onto the four corners: (0,0) goes to
            // topLeft, (1,0) to topRight, (0,1) to bottomLeft and (1,1) to bottomRight. For
            // example, at (1,0) the result is (a+c)/(g+1), which reduces to topRight.X.
            double gx1 = topLeft.X - topRight.X + (bottomRight.X - bottomLeft.X);
            double gy1 = topLeft.Y - topRight.Y + (bottomRight.Y - bottomLeft.Y);
            double dx1 = topRight.X - bottomRight.X;
            double dx2 = bottomLeft.X - bottomRight.X;
            double dy1 = topRight.Y - bottomRight.Y;
            double dy2 = bottomLeft.Y - bottomRight.Y;
            // z is the cross product of the two edges meeting at bottomRight, so bottomRight and
            // its two neighbouring corners must not be collinear.
            double z = dx1 * dy2 - dy1 * dx2;

            // For a parallelogram, gx1 and gy1 are 0, so g and h are 0 and the transform is
            // affine.
            g = (gx1 * dy2 - gy1 * dx2) / z;
            h = (gy1 * dx1 - gx1 * dy1) / z;
            a = topRight.X - topLeft.X + g * topRight.X;
            b = bottomLeft.X - topLeft.X + h * bottomLeft.X;
            c = topLeft.X;
            d = topRight.Y - topLeft.Y + g * topRight.Y;
            e = bottomLeft.Y - topLeft.Y + h * bottomLeft.Y;
            f = topLeft.Y;
        }



        /// <summary>
        /// 逆ホモグラフィ行列を返します。
        /// </summary>
        /// <returns>逆ホモグラフィ行列</returns>
        public HomographyMatrix ReverseHomographyMatrix()
        {
            // Builds the adjugate of the 3x3 matrix and divides it by its bottom-right entry, a*e
            // - b*d, so the inverse again has 1 there. That entry must not be zero.
            double z = a * e - b * d;

            return new HomographyMatrix(
                (e - f * h) / z, (c * h - b) / z, (b * f - c * e) / z,
                (f * g - d) / z, (a - c * g) / z, (c * d - a * f) / z,
                (d * h - e * g) / z, (b * g - a * h) / z);
        }

        /// <summary>
        /// 入力されたポイントからこのホモグラフィ行列で変換したポイントを求めます。
        /// </summary>
        /// <param name="source">変換する点</param>
        /// <returns>変換された点</returns>
        public Point2D CalcurateMatrix(Point2D source)
        {
            // Projective mapping: x' = (a*x + b*y + c) / w and y' = (d*x + e*y + f) / w, where w =
            // g*x + h*y + 1.
            double x = a * source.X + b * source.Y + c;
            double y = d * source.X + e * source.Y + f;
            double z = (g * source.X + h * source.Y + 1);

            // A zero or negative w is replaced by the smallest positive double. Points on or past
            // the horizon therefore come out very large instead of with flipped signs.
            z = Math.Max(z, double.Epsilon);
            return new Point2D(x / z, y / z);
        }



        /// <summary>
        /// 入力されたポイントがマップ座標（RS）であるか、もしくはボール座標（アーク）からマップ座標の領域にポイントが入り込んでいるかを判定する
        /// </summary>
        /// <param name="source">判定する点</param>
        /// <returns>判定結果</returns>
        public bool CalcurateReverse(Point2D source)
        {
            // Returns true when w is zero or its sign disagrees with a or with e. For example,
            // with a = 1, g = -0.01, h = 0 and x = 200, w is -1, so the result is true.
            bool errH = false;
            bool errV = false;

            //Hに関しての比較結果
            double h_result = (g * source.X + h * source.Y + 1);

            //比較
            //プロジェクタ座標　－－＞　マップ座標
            //ボール座標　－－＞　マップ座標
            if ((a >= 0) && (h_result <= 0))
            {
                errV = true;
            }

            // If a is exactly 0, one of this pair of tests always holds, so the result is true for
            // every point. The same applies when e is 0.
            if ((a <= 0) && (h_result >= 0))
            {
                errV = true;
            }


            //Vに関しての比較結果

            //比較
            //プロジェクタ座標　－－＞　マップ座標
            //ボール座標　－－＞　マップ座標
            if ((e >= 0) && (h_result <= 0))
            {
                errH = true;
            }

            if ((e <= 0) && (h_result >= 0))
            {
                errH = true;
            }

            return (errV) || (errH);
        }





    }
}
