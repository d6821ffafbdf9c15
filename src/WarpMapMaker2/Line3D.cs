namespace WarpMapMaker2
{
    /// <summary>
    /// 三次元空間上の直線を表す。
    /// </summary>
    public sealed class Line3D
    {
        // 始点
        private Point3D start;

        // 軸
        private Vector3D axis;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Line3D()
        {
            // Both members start as their default values, so a default line has a zero axis and
            // points nowhere until Axis is set.
            this.start = new Point3D();
            this.axis = new Vector3D();
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="start">始点</param>
        /// <param name="axis">軸</param>
        public Line3D(Point3D start, Vector3D axis)
        {
            // The arguments are kept as given; nothing checks that the axis is non-zero or of unit
            // length.
            this.start = start;
            this.axis = axis;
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
        /// 軸を取得。または設定。
        /// </summary>
        public Vector3D Axis
        {
            get { return this.axis; }
            set { this.axis = value; }
        }
    }
}
