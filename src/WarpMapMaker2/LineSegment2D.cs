namespace WarpMapMaker2
{
    /// <summary>
    /// 二次元平面上の線分を表す。
    /// </summary>
    public class LineSegment2D
    {
        // 始点
        private Point2D start;

        // 終点
        private Point2D end;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LineSegment2D()
        {
            // A default segment starts and ends at the same point, so its length is zero until an
            // end is set.
            this.start = new Point2D();
            this.end = new Point2D();
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="start">始点</param>
        /// <param name="end">終点</param>
        public LineSegment2D(Point2D start, Point2D end)
        {
            // The ends are stored as passed; start and end may be equal, and nothing orders them.
            this.start = start;
            this.end = end;
        }

        /// <summary>
        /// 始点を取得。または設定。
        /// </summary>
        public Point2D Start
        {
            get { return this.start; }
            set { this.start = value; }
        }

        /// <summary>
        /// 終点を取得。または設定。
        /// </summary>
        public Point2D End
        {
            get { return this.end; }
            set { this.end = value; }
        }
    }
}
