/*
 * Records one hard point chosen for grabbing: the screen, the vertex, its 2D image-plane position
 * and its distance from the pointer. HardPoints.SearchNearestHardPointIndex fills it while
 * scanning, and Controller keeps it as the keyboard grab and updates HardPoint2D as the point
 * moves.
 */
namespace WarpMapMaker2
{
    /// <summary>
    /// ハードポイントのインデックスに関するクラス
    /// </summary>
    public class HardPointIndex
    {
        // 探索前の頂点インデックス
        public const int IDX_NOTSEARCHED = -1;

        // スクリーンのインデックス
        private int screenIndex;

        // 頂点インデックス
        private int vertexIndex;

        // 二次元座標
        private Point2D hardPoint2D;

        // 距離
        private double distance;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public HardPointIndex()
        {
            this.screenIndex = 0;
            this.vertexIndex = 0;
            // Distance starts at MaxValue so any real distance wins the first comparison in a
            // nearest-point search.
            this.distance = double.MaxValue;
            this.hardPoint2D = new Point2D();
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public HardPointIndex(int screenIndex, int vertexIndex)
        {
            this.screenIndex = screenIndex;
            this.vertexIndex = vertexIndex;
            // An index built from explicit values counts as already chosen, with distance 0.
            this.distance = 0;
            this.hardPoint2D = new Point2D();
        }

        /// <summary>
        /// スクリーンインデックスを取得。または設定。
        /// </summary>
        public int ScreenIndex
        {
            get { return this.screenIndex; }
            set { this.screenIndex = value; }
        }

        /// <summary>
        /// 頂点インデックスを取得。または設定。
        /// </summary>
        public int VertexIndex
        {
            get { return this.vertexIndex; }
            set { this.vertexIndex = value; }
        }

        /// <summary>
        /// 距離を取得。または設定。
        /// </summary>
        public double Distance
        {
            get { return this.distance; }
            set { this.distance = value; }
        }

        /// <summary>
        /// ハードポイント2Dを取得。または設定。
        /// </summary>
        public Point2D HardPoint2D
        {
            get { return this.hardPoint2D; }
            set { this.hardPoint2D = value; }
        }
    }
}
