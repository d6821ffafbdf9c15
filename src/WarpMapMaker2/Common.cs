/*
 * Static geometry helpers: clamping, linear and angular interpolation, degree/radian conversion,
 * aspect fitting, and the picking math that links a 2D image-plane point to 3D lines and points.
 * Image-plane points are the slopes (-X/Z, -Y/Z) made by Point3D.ConvertToPoint2D.
 * CalcNearestPointFromPoint2DToLine3D projects a 3D segment into that plane and finds the closest
 * 2D point with CalcNearestPointFromPoint2DToLine2D. It then solves for the parameter along the 3D
 * line whose point lies nearest the viewing ray through that 2D point. The constants give Z lower
 * bounds and depression ranges for the geometric and high-temporal-frequency modes.
 */
using System;

namespace WarpMapMaker2
{
    /// <summary>
    ///  共通関数クラス。
    /// </summary>
    internal class Common
    {
        /// <summary>
        /// Epsilon
        /// </summary>
        public const double EPSILON = 0.000001;

        /// <summary>
        /// Z軸最小値(Geometric)
        /// </summary>
        public const double Z_MINIMUM_GEO = 0.125;

        /// <summary>
        /// Z軸最小値(HighTemporalFrequency)
        /// </summary>
        public const double Z_MINIMUM_HTC = 0.00125;

        /// <summary>
        /// デプレッション値の最小値(Geometric)
        /// </summary>
        public const double DEPRESSION_MINVALUE_GEO = -0.999999;

        /// <summary>
        /// デプレッション値の最小値(HighTemporalFrequency)
        /// </summary>
        public const double DEPRESSION_MINVALUE_HTC = -15.999999;

        /// <summary>
        /// デプレッション値の最大値(Geometric)
        /// </summary>
        public const double DEPRESSION_MAXVALUE_GEO = +0.999999;

        /// <summary>
        /// デプレッション値の最大値(HighTemporalFrequency)
        /// </summary>
        public const double DEPRESSION_MAXVALUE_HTC = +15.999999;

        /// <summary>
        /// アスペクト比を保ちつつ、親要素のサイズまでサイズのアスペクト比を調整する。
        /// </summary>
        /// <param name="ParentSize">親のサイズ</param>
        /// <param name="DesiredSize">アスペクト比を調整するサイズ</param>
        /// <returns>アスペクト比を調整したサイズ</returns>
        public static Size2D FillAspect(Size2D ParentSize, Size2D DesiredSize)
        {
            Size2D ret;

            // Width-to-height ratios of both sizes. A zero height gives infinity or NaN, and the
            // comparison below then picks a branch from that.
            var parentSize = (ParentSize.Width / ParentSize.Height);
            var desiredSize = (DesiredSize.Width / DesiredSize.Height);

            // Parent relatively wider: fit to its height. Example: parent 1920x1080 (1.78),
            // desired 4x3 (1.33) gives width 1080*4/3 = 1440, height 1080.
            if (parentSize > desiredSize)
            {
                ret.Width = ParentSize.Height * DesiredSize.Width / DesiredSize.Height;
                ret.Height = ParentSize.Height;
            }
            else
            {
                // Otherwise fit to the parent's width. Example: parent 800x1000, desired 4x3 gives
                // 800x600.
                ret.Width = ParentSize.Width;
                ret.Height = ParentSize.Width * DesiredSize.Height / DesiredSize.Width;
            }

            return ret;
        }

        /// <summary>
        /// 数値をクランプするメソッド。
        /// </summary>
        /// <param name="value">クランプさせたい値</param>
        /// <param name="min">クランプしたとき最小になる値</param>
        /// <param name="max">クランプしたとき最大になる値</param>
        /// <returns>クランプされた値</returns>
        public static double Clamp(double value, double min, double max)
        {
            // When min is not below max, the midpoint is returned instead of clamping. This covers
            // equal bounds, reversed bounds and a NaN bound. Example: Clamp(5, 3, 1) returns 2.
            if (!(min < max))
            {
                return (min + max) / 2;
            }

            // Math.Max and Math.Min return NaN when value is NaN, so a NaN value passes through
            // unchanged. Clamp2 exists to substitute def in that case.
            return Math.Min(Math.Max(min, value), max);
        }

        /// <summary>
        /// 数値をクランプするメソッド。
        /// </summary>
        /// <param name="value">クランプさせたい値</param>
        /// <param name="min">クランプしたとき最小になる値</param>
        /// <param name="max">クランプしたとき最大になる値</param>
        /// <param name="def">値がNaNのときに代わりに使う値</param>
        /// <returns>クランプされた値</returns>
        public static double Clamp2(double value, double min, double max, double def)
        {
            if (Double.IsNaN(value))
            {
                return (Clamp(def, min, max));
            }
            else
            {
                return (Clamp(value, min, max));
            }
        }

        /// <summary>
        ///  線形補間
        /// </summary>
        /// <param name="value1">値１</param>
        /// <param name="value2">値２</param>
        /// <param name="amount">割合</param>
        /// <returns>補間した値</returns>
        public static double Lerp(double value1, double value2, double amount)
        {
            // amount 0 gives value1 and 1 gives value2. Values outside 0..1 extrapolate, e.g.
            // Lerp(2, 4, 1.5) = 5.
            return value1 + (value2 - value1) * amount;
        }

        /// <summary>
        ///  球面線形補間（単位ラジアン）
        /// </summary>
        /// <param name="value1">値１</param>
        /// <param name="value2">値２</param>
        /// <param name="amount">割合</param>
        /// <returns>補間した値</returns>
        public static double SlerpRadian(double value1, double value2, double amount)
        {
            // Both angles become unit vectors on the circle, so their difference is measured
            // without regard to wrap-around.
            var a = new Vector2D(Math.Cos(value1), Math.Sin(value1));
            var b = new Vector2D(Math.Cos(value2), Math.Sin(value2));

            // cosTheta actually holds the signed angle from a to b in radians. AngleBetween
            // returns degrees, which are converted back here, giving a value in -π..π.
            var cosTheta = Common.DegreeToRadian(Vector2D.AngleBetween(a, b));

            // Equal input angles give theta 0 and sinTheta 0, so the weights below become 0/0.
            var sinTheta = Math.Sin(cosTheta);

            // Slerp weights sin((1-t)θ)/sinθ and sin(tθ)/sinθ blend the unit vectors, and Atan2
            // turns the result back into an angle in -π..π along the shorter arc. Example: 0 and
            // π/2 with t = 0.5 gives weights 0.707 each, vector (0.707, 0.707), result π/4.
            var slerpValue = Math.Sin((1.0 - amount) * cosTheta) / sinTheta * a +
                        Math.Sin(amount * cosTheta) / sinTheta * b;

            return Math.Atan2(slerpValue.Y, slerpValue.X);
        }

        /// <summary>
        ///  球面線形補間（単位ラジアン）
        /// </summary>
        /// <param name="value1">値１</param>
        /// <param name="value2">値２</param>
        /// <param name="amount">割合</param>
        /// <returns>補間した値</returns>
        public static double SlerpRadian2(double value1, double value2, double amount, bool bIncrement)
        {
            // Each angle is wrapped into -π..π through the Atan2 of its sine and cosine.
            var value1_s = Math.Atan2(Math.Sin(value1), Math.Cos(value1));
            var value2_s = Math.Atan2(Math.Sin(value2), Math.Cos(value2));

            // The direction comes from bIncrement, not from the shorter arc. Example: 170° to
            // -170° increasing makes value2 190°, so the midpoint is 180°. Decreasing leaves -170°
            // as is, so the midpoint is 0°.
            if (bIncrement)
            {
                if (value2_s < value1_s)
                {
                    value2_s += 2.0 * Math.PI;
                }
            }
            else
            {
                if (value2_s > value1_s)
                {
                    value2_s -= 2.0 * Math.PI;
                }
            }

            var diff = value2_s - value1_s;

            // The result is not wrapped again and can lie outside -π..π, up to value1 ± 2π.
            return value1_s + diff * amount;
        }

        /// <summary>
        ///  単位度数を単位ラジアンへ変換
        /// </summary>
        /// <param name="angleInDegrees">単位度数</param>
        /// <returns>単位ラジアン</returns>
        public static double DegreeToRadian(double angleInDegrees)
        {
            return Math.PI / 180.0 * angleInDegrees;
        }

        /// <summary>
        ///  単位ラジアンを単位度数へ変換
        /// </summary>
        /// <param name="angleInRadian">単位ラジアン</param>
        /// <returns>単位度数</returns>
        public static double RadianToDegree(double angleInRadian)
        {
            return 180.0 / Math.PI * angleInRadian;
        }

        /// <summary>
        /// 2D座標から線を伸ばして交差した線分の最も短い距離をdouble値で返す。
        /// </summary>
        /// <param name="gui2D">線を伸ばす2D座標</param>
        /// <param name="point3D">線分確認する線</param>
        /// <param name="vector3D">線分確認する線</param>
        /// <param name="deepMinLength">最小長</param>
        /// <param name="deepMaxLength">最大長</param>
        /// <returns>交差した線分の最も短い距離</returns>
        public static double CalcNearestPointFromPoint2DToLine3D(Point2D gui2D,
                                                                 Point3D point3D,
                                                                 Vector3D vector3D,
                                                                 double deepMinLength,
                                                                 double deepMaxLength)
        {
            // Ends of the 3D segment at parameters deepMinLength and deepMaxLength along vector3D,
            // starting from point3D.
            var point3D_1 = point3D + deepMinLength * vector3D;
            var point3D_2 = point3D + deepMaxLength * vector3D;

            // Both ends are projected by slope division, so each needs a nonzero Z for a finite 2D
            // point.
            var point2D_1 = point3D_1.ConvertToPoint2D();
            var point2D_2 = point3D_2.ConvertToPoint2D();

            // 2D線を伸ばして何処で交差するのか調査
            var nearestUI2d = CalcNearestPointFromPoint2DToLine2D(gui2D,
                                                                  point2D_1,
                                                                  point2D_2 - point2D_1);

            // With d = (u, v, -1) taken from nearestUI2d, this is -(P×d)·(V×d) / |V×d|². It is the
            // t that minimises |(P + tV)×d|², the distance from point3D + t·vector3D to the
            // viewing line through the origin along d. The value returned is therefore a parameter
            // along vector3D, not a length.
            var dp = -(
                          vector3D.X * nearestUI2d.X *
                                                   (
                                                         point3D.Z -
                                                         nearestUI2d.Y * point3D.Y
                                                    )
                           +
                          vector3D.Y *
                                                   (
                                                         nearestUI2d.Y * point3D.Z +
                                                          (
                                                            Math.Pow(nearestUI2d.X, 2) + 1
                                                          ) * point3D.Y
                                                    )
                           +
                          vector3D.Z * (
                                          (
                                             Math.Pow(nearestUI2d.X, 2) + Math.Pow(nearestUI2d.Y, 2)
                                           ) * point3D.Z +
                                            nearestUI2d.Y * point3D.Y
                                       )
                           +
                          (
                             nearestUI2d.X * (
                                               vector3D.Z - nearestUI2d.Y * vector3D.Y
                                             )
                             +
                             (Math.Pow(nearestUI2d.Y, 2) + 1) * vector3D.X
                          ) * point3D.X
                        )


                        /

                        (
                            ((Math.Pow(nearestUI2d.Y, 2) + 1) * Math.Pow(vector3D.X, 2)) +
                            ((Math.Pow(nearestUI2d.X, 2) + 1) * Math.Pow(vector3D.Y, 2)) -
                            (2.0 * nearestUI2d.X * nearestUI2d.Y * vector3D.X * vector3D.Y) +
                            ((Math.Pow(nearestUI2d.X, 2) + Math.Pow(nearestUI2d.Y, 2)) * Math.Pow(vector3D.Z, 2)) +
                            (
                                (2.0 * nearestUI2d.X * vector3D.X) +
                                (2.0 * nearestUI2d.Y * vector3D.Y)
                            ) * vector3D.Z
                        );

            // Negative parameters are returned as they are. Only NaN or infinity become 0; these
            // arise when the denominator is zero because vector3D is parallel to d. NaN fails the
            // < 0 test and reaches that check.
            if (dp < 0)
            {
                return dp;
            }

            if (double.IsNaN(dp) || double.IsInfinity(dp))
            {
                dp = 0.0;
            }

            return dp;
        }

        /// <summary>
        /// 2D座標から線を伸ばして交差した線分の最も短い2D座標をPoint2Dで返す。
        /// </summary>
        /// <param name="gui2D">線を伸ばす2D座標</param>
        /// <param name="point2D">線分確認する線</param>
        /// <param name="vector2D">線分確認する線</param>
        /// <returns>交差した線分の最も短い2D座標</returns>
        public static Point2D CalcNearestPointFromPoint2DToLine2D(Point2D gui2D, Point2D point2D, Vector2D vector2D)
        {
            // Projection parameter of gui2D onto the segment: 0 at point2D, 1 at point2D +
            // vector2D. A zero-length vector2D gives 0/0, which Clamp passes on as NaN.
            var coeff = Vector2D.Multiply(gui2D - point2D, vector2D) / vector2D.LengthSquared;

            // Clamping keeps the result on the segment. Example: a parameter of 1.4 becomes 1, the
            // far endpoint.
            coeff = Common.Clamp(coeff, 0.0, 1.0);

            return point2D + coeff * vector2D;
        }

        /// <summary>
        /// 2D座標から距離が近い点から2Dに投影した距離値に倍率がはいったdouble値を返す。
        /// </summary>
        /// <param name="gui2D">2D座標</param>
        /// <param name="point3D">座標</param>
        /// <returns>順投影した距離値</returns>
        public static double CalcNearestPointFromPoint2DToPoint3D(Point2D gui2D, Point3D point3D)
        {
            // (x, y, -1) is the viewing direction of the image-plane point. The return is the
            // factor s for which s·(x, y, -1) is the foot of the perpendicular from point3D.
            // Example: gui (0,0) and point (1, 2, -5) give 5/1 = 5, i.e. (0, 0, -5).
            var point = new Vector3D(gui2D.X, gui2D.Y, -1);
            return Vector3D.DotProduct(point, (Vector3D)point3D) / point.LengthSquared;
        }

        /// <summary>
        /// 3Dの指定した座標のから最も近いカメラの視点を通る線上のPoint3Dを返す。
        /// </summary>
        /// <param name="vector3D">ユニフォームカメラの座標系の基準にするカメラの座標系Ｖｅｃｔｏｒ（Mouse2D=Mouse3Dにしないと駄目ですよ）</param>
        /// <param name="xAxisVector3D">基準カメラのＸ軸Ｖｅｃｔｏｒ</param>
        /// <param name="yAxisVector3D">基準カメラのＹ軸Ｖｅｃｔｏｒ</param>
        /// <param name="zAxisVector3D">基準カメラのＺ軸Ｖｅｃｔｏｒ</param>
        /// <returns>基準カメラの座標系での座標</returns>
        public static Point3D CalcNearestPointFromPoint2DToPoint3D(Vector3D vector3D,
                                                                   Vector3D xAxisVector3D,
                                                                   Vector3D yAxisVector3D,
                                                                   Vector3D zAxisVector3D)
        {
            // Solves vector3D = x·xAxis + y·yAxis + z·zAxis by Cramer's rule. dx and each
            // numerator carry the same sign, so the quotients are the coordinates in that basis.
            // Coplanar axes make dx zero and the result infinite or NaN.
            var dx = ((xAxisVector3D.X) * (yAxisVector3D.Z * zAxisVector3D.Y - yAxisVector3D.Y * zAxisVector3D.Z) +
                (yAxisVector3D.X) * (xAxisVector3D.Y * zAxisVector3D.Z - xAxisVector3D.Z * zAxisVector3D.Y) +
                (zAxisVector3D.X) * (xAxisVector3D.Z * yAxisVector3D.Y - xAxisVector3D.Y * yAxisVector3D.Z));

            var x = ((vector3D.X) * (yAxisVector3D.Z * zAxisVector3D.Y - yAxisVector3D.Y * zAxisVector3D.Z) +
                (vector3D.Y) * (yAxisVector3D.X * zAxisVector3D.Z - yAxisVector3D.Z * zAxisVector3D.X) +
                (vector3D.Z) * (yAxisVector3D.Y * zAxisVector3D.X - yAxisVector3D.X * zAxisVector3D.Y)) / dx;

            var y = ((vector3D.X) * (zAxisVector3D.Z * xAxisVector3D.Y - zAxisVector3D.Y * xAxisVector3D.Z) +
                (vector3D.Y) * (zAxisVector3D.X * xAxisVector3D.Z - zAxisVector3D.Z * xAxisVector3D.X) +
                (vector3D.Z) * (zAxisVector3D.Y * xAxisVector3D.X - zAxisVector3D.X * xAxisVector3D.Y)) / dx;

            var z = ((vector3D.X) * (xAxisVector3D.Z * yAxisVector3D.Y - xAxisVector3D.Y * yAxisVector3D.Z) +
                (vector3D.Y) * (xAxisVector3D.X * yAxisVector3D.Z - xAxisVector3D.Z * yAxisVector3D.X) +
                (vector3D.Z) * (xAxisVector3D.Y * yAxisVector3D.X - xAxisVector3D.X * yAxisVector3D.Y)) / dx;

            return new Point3D(x, y, z);
        }
    } // end of class Common
}
