/*
 * Caches each screen's hard points for an edit mode in 3D, together with their 2D projection
 * through a camera, and finds the one nearest a mouse position. GetHardPointFromScreens must run
 * before SearchNearestHardPointIndex, which reads only the 2D arrays. Inner arrays are reused
 * while a screen's hard-point count stays the same.
 */
using System;

namespace WarpMapMaker2
{
    /// <summary>
    /// 複数のスクリーンからハードポイントを取得または設定するクラス
    /// </summary>
    public class HardPoints
    {
        // マウスの取っ手ハードポイントの検索距離の一定値
        private const double MOUSE_GRAB_DISTANCE_THRESHOLD = 0.03;

        // ハードポイント３Ｄ座標値の２重配列
        private Point3D[][] hardPoint3Dss;

        // ハードポイント２Ｄ座標値の２重配列
        private Point2D[][] hardPoint2Dss;
        
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public HardPoints(World world)
        {
            // Outer arrays are sized to the world's screen count. The 3D outer array keeps this
            // size, so later calls must pass no more screens than this.
            this.hardPoint3Dss = new Point3D[world.Screens.Length][];
            this.hardPoint2Dss = new Point2D[world.Screens.Length][];
        }

        /// <summary>
        /// ハードポイント３Ｄ座標値の２重配列を取得または設定する
        /// </summary>
        public Point3D[][] HardPoint3Dss
        {
            get { return this.hardPoint3Dss; }
            set { this.hardPoint3Dss = value; }
        }

        /// <summary>
        /// ハードポイント２Ｄ座標値の２重配列を取得または設定する
        /// </summary>
        public Point2D[][] HardPoint2Dss
        {
            get { return this.hardPoint2Dss; }
            set { this.hardPoint2Dss = value; }
        }
        
        /// <summary>
        /// 複数のスクリーンからハードポイント２Ｄ座標を取得する
        /// </summary>
        /// <param name="screens">複数のスクリーン</param>
        /// <param name="camera">使用しているカメラインスタンス</param>
        /// <param name="editMode">使用するEditMode</param>
        public void GetHardPointFromScreens(Screen[] screens, ManipulatorBase camera, EditMode editMode)
        {
            // The 2D outer array is rebuilt on every call, so each screen's 2D inner array is
            // reallocated below. The 3D inner arrays are reused.
            hardPoint2Dss = new Point2D[screens.Length][];

            for (int i = 0; i < screens.Length; i++)
            {
                GetHardPointFromScreen(i, screens[i], camera, editMode);
            }
        }
        
        /// <summary>
        /// スクリーンからハードポイント２Ｄ座標を取得する
        /// </summary>
        /// <param name="screenIndex">スクリーンのインデックス</param>
        /// <param name="screen">スクリーン</param>
        /// <param name="camera">使用しているカメラインスタンス</param>
        /// <param name="editMode">使用するEditMode</param>
        public void GetHardPointFromScreen(int screenIndex, Screen screen, ManipulatorBase camera, EditMode editMode)
        {
            // ハードポイント分の配列を確保
            var numOfHardPoints = screen.NumOfHardPointsGet(editMode);

            // Reallocate only when the count differs, with a null array counted as 0. New slots
            // start as default points.
            if ((this.hardPoint3Dss[screenIndex] == null ? 0 : this.hardPoint3Dss[screenIndex].Length) != numOfHardPoints)
            {
                this.hardPoint3Dss[screenIndex] = new Point3D[numOfHardPoints];

                for (int i = 0; i < numOfHardPoints; i++)
                {
                    this.hardPoint3Dss[screenIndex][i] = new Point3D();
                }
            }

            if ((this.hardPoint2Dss[screenIndex] == null ? 0 : this.hardPoint2Dss[screenIndex].Length) != numOfHardPoints)
            {
                this.hardPoint2Dss[screenIndex] = new Point2D[numOfHardPoints];

                for (int i = 0; i < numOfHardPoints; i++)
                {
                    this.hardPoint2Dss[screenIndex][i] = new Point2D();
                }
            }

            // The screen writes its 3D points into the cached array, then the camera projects them
            // into the matching 2D array in the same order. Both calls take ref, so they could
            // also swap the arrays.
            screen.CurrentHardPoints3DGet(editMode, ref this.HardPoint3Dss[screenIndex]);

            camera.ConvertPoint3DsTo2Ds(ref this.HardPoint3Dss[screenIndex], ref this.hardPoint2Dss[screenIndex]);
        }
        
        /// <summary>
        /// マウス位置から、最も近い、ハードポイントインデックス情報を検索する
        /// </summary>
        /// <param name="mousePoint2D">マウス位置</param>
        /// <param name="world">Worldオブジェクト</param>
        /// <returns>ハードポイントインデックス情報</returns>
        public HardPointIndex SearchNearestHardPointIndex(Point2D mousePoint2D, World world)
        {
            var ret = new HardPointIndex();

            // The threshold scales with the tangent of half the horizontal field of view. Example:
            // 90° gives tan 45° = 1 and a threshold of 0.03; 60° gives about 0.577 and about
            // 0.0173.
            var HorzFov = Math.Tan(Common.DegreeToRadian(world.Projector.HorizontalFieldOfViewInDegree / 2.0));
            var threshold = MOUSE_GRAB_DISTANCE_THRESHOLD * HorzFov;

            for (int i = 0; i < hardPoint2Dss.Length; i++)
            {
                for (int j = 0; j < hardPoint2Dss[i].Length; j++)
                {
                    // Distance is measured in the image plane. The strict < keeps the first point
                    // found on ties: lowest screen, then lowest vertex.
                    var Distance = (mousePoint2D - hardPoint2Dss[i][j]).Length;

                    if (Distance < ret.Distance)
                    {
                        ret.ScreenIndex = i;
                        ret.VertexIndex = j;
                        ret.Distance = Distance;
                        ret.HardPoint2D = hardPoint2Dss[i][j];
                    }
                }
            }

            // Returns null when the nearest point is beyond the threshold. It also returns null
            // when there are no hard points, since the distance then stays MaxValue.
            if (ret.Distance <= threshold)
            {
                return ret;
            }

            return null;
        }
    }
}
