/*
 * Static helpers that find the parameter u at which a 3D line, taken as Start + u·Axis, meets a
 * vertical or horizontal 2D line.
 */
namespace WarpMapMaker2
{
    /// <summary>
    /// EquationクラスはWarpMapMaker2内部で使用される方程式の計算メソッドが格納されている
    /// </summary>
    public static class Equation
    {
        /// <summary>
        /// 指定された3D直線と2D垂直線が交差する位置のu座標を算出する
        /// </summary>
        /// <param name="line3D">3D直線</param>
        /// <param name="line2DX">2D垂直線のx座標</param>
        /// <returns>交差位置のu座標</returns>
        public static double SolveCrossPointOf3DLineAnd2DVerticalLine(Line3D line3D, double line2DX)
        {
            // Solves Start.X + u·Axis.X = −line2DX·(Start.Z + u·Axis.Z) for u. For example, Start
            // (2,0,−1), Axis (1,0,0) and line2DX 1 give u = −1. A zero denominator yields infinity
            // or NaN rather than an exception.
            return -(line3D.Start.Z * line2DX + line3D.Start.X) / (line3D.Axis.Z * line2DX + line3D.Axis.X);
        }

        /// <summary>
        /// 指定された3D直線と2D水平線が交差する位置のu座標を算出する
        /// </summary>
        /// <param name="line3D">3D直線</param>
        /// <param name="line2DY">2D水平線のy座標</param>
        /// <returns>交差位置のu座標</returns>
        public static double SolveCrossPointOf3DLineAnd2DHorizontalLine(Line3D line3D, double line2DY)
        {
            return -(line3D.Start.Z * line2DY + line3D.Start.Y) / (line3D.Axis.Z * line2DY + line3D.Axis.Y);
        }
    }
}
