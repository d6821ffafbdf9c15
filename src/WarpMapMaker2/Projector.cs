/*
 * Holds one projector's resolution, image offset, horizontal field of view and lens setting, and
 * derives mesh grid sizes from the resolution. The horizontal counts are fixed, 17 for the UI and
 * 65 for GeoSemi output. The vertical counts scale the horizontal intervals by VerticalResolution
 * / HorizontalResolution, so HorizontalResolution must be nonzero.
 */
using System;
using System.Xml.Serialization;
using System.Windows;

namespace WarpMapMaker2
{
    /// <summary>
    /// プロジェクタの情報を保有するクラス
    /// </summary>
    public class Projector
    {
        // UIでいくつメッシュを保持しているか
        private const int NUM_OF_HORIZONTAL_MESH_UI = 17;
        // GeoSemiにアウトプットするメッシュポイント数（横）
        private const int NUM_OF_HORIZONTAL_MESH_GEOSEMI = 65;

        /// <summary>プロジェクタの水平解像度 </summary>
        public int HorizontalResolution;
        /// <summary>プロジェクタの垂直解像度 </summary>
        public int VerticalResolution;
        /// <summary>投影画像のオフセット値（X方向）</summary>
        public Double HorizontalOffset;
        /// <summary>投影画像のオフセット値（Y方向）</summary>
        public Double VerticalOffset;
        /// <summary>プロジェクタの水平Fov </summary>
        public Double HorizontalFieldOfViewInDegree;
        /// <summary>プロジェクタのモデル</summary>
        public int LensType;

        /// <summary>
        /// With these defaults the UI mesh is 17 × 13 and the GeoSemi mesh is 65 × 49.
        /// </summary>
        public Projector()
        {
            HorizontalResolution = 1024;
            VerticalResolution = 768;
            HorizontalOffset = 0.0f;
            VerticalOffset = 0.0f;
            HorizontalFieldOfViewInDegree = 90;
            LensType = 3;
        }

        public int NumOfHorizontalMeshUI
        {
            get
            {
                return NUM_OF_HORIZONTAL_MESH_UI;
            }
        }

        public int NumOfVerticalMeshUI
        {
            get
            {
                // The cast applies only to the constant, so the arithmetic is integer, multiplying
                // before dividing: 1024 × 768 gives 16 * 768 / 1024 = 12, plus one = 13 rows.
                int num = (int)(NUM_OF_HORIZONTAL_MESH_UI - 1) * VerticalResolution / HorizontalResolution + 1;
                // An even count is raised to the next odd number so the grid has a middle row:
                // 1920 × 1080 gives 16 * 1080 / 1920 = 9, plus one = 10, returned as 11.
                int numOfVerticalMesh = (num % 2 == 0) ? num + 1 : num;
                return numOfVerticalMesh;
            }
        }

        public int NumOfHorizontalMeshGeoSemi
        {
            get
            {
                return NUM_OF_HORIZONTAL_MESH_GEOSEMI;
            }
        }

        public int NumOfVerticalMeshGeoSemi
        {
            get
            {
                // There is no odd adjustment here: 1024 × 768 gives 64 * 768 / 1024 = 48, plus one
                // = 49, and 1920 × 1080 gives 69120 / 1920 = 36, plus one = 37.
                return (int)(NUM_OF_HORIZONTAL_MESH_GEOSEMI - 1) * VerticalResolution / HorizontalResolution + 1;
            }
        }
    }
}
