/*
 * Holds a mutable pair of WPF points, a start and an end, as public fields for line segment
 * calculations.
 */
using System.Windows;

namespace WarpMapMaker2
{
    /// <summary>
    /// 線分計算用のデータクラス
    /// </summary>
    public class LineSegment
    {
        public Point Start;
        public Point End;

        public LineSegment(Point start, Point end)
        {
            this.Start = start;
            this.End = end;
        }
    }
}
