/*
 * Holds a plane as an origin point plus two in-plane direction vectors. The axes are stored
 * exactly as given, with no normalising and no check that they are independent.
 */
namespace WarpMapMaker2
{
    /// <summary>
    /// 3次元空間上の平面を表す。
    /// </summary>
    public sealed class Plane3D
    {
        // 原点
        private Point3D origin;

        // X軸
        private Vector3D x_axis;

        // Y軸
        private Vector3D y_axis;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public Plane3D()
        {
            // The default plane has all-zero origin and axes, so its axes span no plane until they
            // are set.
            this.origin = new Point3D();
            this.x_axis = new Vector3D();
            this.y_axis = new Vector3D();
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="origin">原点</param>
        /// <param name="x_axis">X軸</param>
        /// <param name="y_axis">Y軸</param>
        public Plane3D(Point3D origin, Vector3D x_axis, Vector3D y_axis)
        {
            this.origin = origin;
            this.x_axis = x_axis;
            this.y_axis = y_axis;
        }

        /// <summary>
        /// 原点を取得。または原点を設定。
        /// </summary>
        public Point3D Origin
        {
            get { return this.origin; }
            set {this.origin = value;}
        }

        /// <summary>
        /// X軸を取得。またはX軸を設定。
        /// </summary>
        public Vector3D X_Axis
        {
            get { return this.x_axis;}
            set {this.x_axis = value;}
        }

        /// <summary>
        /// Y軸を取得。またはY軸を設定。
        /// </summary>
        public Vector3D Y_Axis
        {
            get { return this.y_axis;}
            set {this.y_axis = value;}
        }
    }
}
