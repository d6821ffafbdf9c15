/*
 * Base for grid meshes stored row by row, with numOfHorizontalMesh columns and numOfVerticalMesh
 * rows. For each vertex it keeps its column and row (MeshPosition) and its fraction across the
 * grid (MeshProgress). Both are rebuilt whenever a dimension is set. The neighbour helpers find
 * adjacent indices by arithmetic alone, with no bounds or row-end checks. Subclasses override the
 * dimension setters to also resize their own per-vertex arrays.
 */
using System;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace WarpMapMaker2
{
    /// <summary>
    /// メッシュベースクラス
    /// </summary>
    public abstract class MeshBase
    {
        /// <summary>
        /// Protected so subclass setters can assign the fields without going through the base
        /// setters.
        /// </summary>
        protected int numOfHorizontalMesh;
        protected int numOfVerticalMesh;

        [XmlIgnore]
        private MeshPosition[] meshPositions;

        [XmlIgnore]
        private MeshProgress[] meshProgresses;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MeshBase()
        {
            // The parameterless constructor leaves the position and progress arrays null until a
            // dimension is set.
            this.numOfHorizontalMesh = 1;
            this.numOfVerticalMesh = 1;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="numOfHorizontalMesh">メッシュの水平分解能</param>
        /// <param name="numOfVerticalMesh">メッシュの垂直分解能</param>
        public MeshBase(int numOfHorizontalMesh, int numOfVerticalMesh)
        {
            this.numOfHorizontalMesh = numOfHorizontalMesh;
            this.numOfVerticalMesh = numOfVerticalMesh;

            this.meshPositions = new MeshPosition[this.NumOfMesh];
            this.meshProgresses = new MeshProgress[this.NumOfMesh];

            this.RecalcMeshPositionsAndProgresses();
        }

        /// <summary>
        /// Calculates the mesh positions and progresses.
        /// </summary>
        protected void RecalcMeshPositionsAndProgresses()
        {
            // New arrays are made on every rebuild, so arrays obtained earlier from MeshPositions
            // or MeshProgresses keep their old contents.
            this.meshPositions = new MeshPosition[this.NumOfMesh];
            this.meshProgresses = new MeshProgress[this.NumOfMesh];

            int length = this.NumOfMesh;

            // Each index writes only its own slot, so the parallel loop needs no locking.
            Parallel.For(0, length, vertexIndex =>
            {
                // Example with 4 columns: index 6 is column 6 % 4 = 2, row 6 / 4 = 1.
                this.meshPositions[vertexIndex] = new MeshPosition(vertexIndex % this.numOfHorizontalMesh, vertexIndex / this.numOfHorizontalMesh);
                // Progress is column/(columns-1) and row/(rows-1): 0 at the first column or row, 1
                // at the last. Index 6 in a 4x3 grid gives (2/3, 1/2). A dimension of 1 gives 0/0,
                // i.e. NaN, in that direction.
                this.meshProgresses[vertexIndex] = new MeshProgress((double)(vertexIndex % this.numOfHorizontalMesh) / (double)(this.numOfHorizontalMesh - 1),
                                                                    (double)(vertexIndex / this.numOfHorizontalMesh) / (double)(this.numOfVerticalMesh - 1));
            });
        }

        /// <summary>
        /// コピー
        /// </summary>
        /// <param name="meshDestinationRef">Destination mesh.</param>
        public virtual void CopyTo(ref MeshBase meshDestinationRef)
        {
            // Data is copied only when the shapes differ, since positions and progresses depend
            // only on the shape. Setting the destination's dimensions runs its own setters, which
            // may be subclass overrides; the copies below then replace the rebuilt arrays.
            if (meshDestinationRef.NumOfHorizontalMesh != this.numOfHorizontalMesh ||
                meshDestinationRef.NumOfVerticalMesh != this.numOfVerticalMesh)
            {
                meshDestinationRef.NumOfHorizontalMesh = this.numOfHorizontalMesh;
                meshDestinationRef.NumOfVerticalMesh = this.numOfVerticalMesh;

                meshDestinationRef.meshPositions = new MeshPosition[this.meshPositions.Length];
                Array.Copy(this.meshPositions, meshDestinationRef.meshPositions, this.meshPositions.Length);

                meshDestinationRef.meshProgresses = new MeshProgress[this.meshProgresses.Length];
                Array.Copy(this.meshProgresses, meshDestinationRef.meshProgresses, this.meshProgresses.Length);
            }
        }

        /// <summary>
        /// メッシュ水平分解能を取得。または設定。
        /// </summary>
        public virtual int NumOfHorizontalMesh
        {
            get { return this.numOfHorizontalMesh; }
            set
            {
                // Any assignment, even of the same value, rebuilds both arrays.
                this.numOfHorizontalMesh = value;
                RecalcMeshPositionsAndProgresses();
            }
        }

        /// <summary>
        /// メッシュ垂直分解能を取得。または設定。
        /// </summary>
        public virtual int NumOfVerticalMesh
        {
            get { return this.numOfVerticalMesh; }
            set
            {
                this.numOfVerticalMesh = value;
                RecalcMeshPositionsAndProgresses();
            }
        }

        /// <summary>
        /// メッシュ配列の要素数を取得。
        /// </summary>
        public int NumOfMesh
        {
            // Vertex count is rows times columns.
            get { return this.numOfVerticalMesh * this.numOfHorizontalMesh; }
        }

        /// <summary>
        /// メッシュの位置情報を取得。
        /// </summary>
        public MeshPosition[] MeshPositions
        {
            get { return this.meshPositions; }
        }

        public MeshProgress[] MeshProgresses
        {
            get { return this.meshProgresses; }
        }

        /// <summary>
        /// 上部メッシュのインデックスを取得。
        /// </summary>
        /// <param name="vertexIndex">メッシュのインデックス</param>
        public int Upper(int vertexIndex)
        {
            // Subtracting one row gives a negative index on the first row.
            return vertexIndex - this.numOfHorizontalMesh;
        }

        /// <summary>
        /// 左部メッシュのインデックスを取得。
        /// </summary>
        /// <param name="vertexIndex">メッシュのインデックス</param>
        public int Left(int vertexIndex)
        {
            // At a row start, Left gives the previous row's last vertex. Right likewise wraps to
            // the next row's first vertex at a row end.
            return vertexIndex - 1;
        }

        /// <summary>
        /// 中央部メッシュのインデックスを取得。
        /// </summary>
        /// <param name="vertexIndex">メッシュのインデックス</param>
        public int Current(int vertexIndex)
        {
            return vertexIndex;
        }

        /// <summary>
        /// 右部メッシュのインデックスを取得。
        /// </summary>
        /// <param name="vertexIndex">メッシュのインデックス</param>
        public int Right(int vertexIndex)
        {
            return vertexIndex + 1;
        }

        /// <summary>
        /// 下部メッシュのインデックスを取得。
        /// </summary>
        /// <param name="vertexIndex">メッシュのインデックス</param>
        public int Lower(int vertexIndex)
        {
            return vertexIndex + this.numOfHorizontalMesh;
        }

        /// <summary>
        /// 右下部メッシュのインデックスを取得。
        /// </summary>
        /// <param name="vertexIndex">メッシュのインデックス</param>
        public int RightLower(int vertexIndex)
        {
            // One row down and one column right. On the last row or column, this leaves the grid
            // or wraps.
            return vertexIndex + this.numOfHorizontalMesh + 1;
        }
    }

    /// <summary>
    /// メッシュ上の位置（水平・垂直インデックス）。
    /// </summary>
    public struct MeshPosition
    {
        /// <summary>
        /// MeshPosition is immutable, while MeshProgress below has setters.
        /// </summary>
        readonly int h;
        readonly int v;

        public MeshPosition(int h, int v)
        {
            this.h = h;
            this.v = v;
        }

        public int H { get {return this.h; }}
        public int V { get {return this.v; }}
    }

    /// <summary>
    /// メッシュ上の位置の割合（水平・垂直）。
    /// </summary>
    public struct MeshProgress
    {
        double h;
        double v;

        public MeshProgress(double h, double v)
        {
            this.h = h;
            this.v = v;
        }

        public double H { get {return this.h; } set {this.h = value;} }
        public double V { get {return this.v; } set {this.v = value;} }
    }
} // end of namespace WarpMapMaker2
