namespace WarpMapMaker2
{
    /// <summary>
    /// 三次元空間上の線分を表す。
    /// </summary>
    public class LineSegment3D
    {
        // 始点
        private Point3D start;

        // 終点
        private Point3D end;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LineSegment3D()
        {
            // A default segment has both ends at the same point, so its length is zero until an
            // end is set.
            this.start = new Point3D();
            this.end = new Point3D();
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="start">始点</param>
        /// <param name="end">終点</param>
        public LineSegment3D(Point3D start, Point3D end)
        {
            // The ends are stored as passed, with no ordering or distinctness check.
            this.start = start;
            this.end = end;
        }

        /// <summary>
        /// 始点を取得。または設定。
        /// </summary>
        public Point3D Start
        {
            get { return this.start; }
            set { this.start = value; }
        }

        /// <summary>
        /// 終点を取得。または設定。
        /// </summary>
        public Point3D End
        {
            get { return this.end; }
            set { this.end = value; }
        }
    }
}
