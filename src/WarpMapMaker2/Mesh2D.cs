using System;
namespace WarpMapMaker2
{
    /// <summary>
    /// Mesh2D.
    /// </summary>
    public sealed class Mesh2D : MeshBase
    {
        private Point2D[] mesh;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Mesh2D()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="numOfHorizontalMesh">メッシュの水平分解能</param>
        /// <param name="numOfVerticalMesh">メッシュの垂直分解能</param>
        public Mesh2D(int numOfHorizontalMesh, int numOfVerticalMesh)
            : base(numOfHorizontalMesh, numOfVerticalMesh)
        {
            // The points start at the default value of Point2D.
            this.Mesh = new Point2D[NumOfMesh];
        }

        public void CopyTo(ref Mesh2D meshDestinationRef)
        {
            var mesh = (MeshBase)meshDestinationRef;
            base.CopyTo(ref mesh);

            // The point array is reused when the lengths match.
            if (meshDestinationRef.mesh.Length != this.mesh.Length)
            {
                meshDestinationRef.mesh = new Point2D[this.mesh.Length];
            }

            Array.Copy(this.mesh, meshDestinationRef.mesh, this.mesh.Length);
        }

        /// <summary>
        /// メッシュを取得。またはメッシュを設定。
        /// </summary>
        public Point2D[] Mesh
        {
            get { return this.mesh; }
            set { this.mesh = value; }
        }

        /// <summary>
        /// Gets or sets the number of horizontal mesh.
        /// </summary>
        /// <value>The number of horizontal mesh.</value>
        public override int NumOfHorizontalMesh
        {
            get { return this.numOfHorizontalMesh; }
            set
            {
                this.numOfHorizontalMesh = value;
                // Resizing discards all point values.
                this.mesh = new Point2D[NumOfMesh];

                RecalcMeshPositionsAndProgresses();
            }
        }

        /// <summary>
        /// Gets or sets the number of vertical mesh.
        /// </summary>
        /// <value>The number of vertical mesh.</value>
        public override int NumOfVerticalMesh
        {
            get { return this.numOfVerticalMesh; }
            set
            {
                this.numOfVerticalMesh = value;
                this.mesh = new Point2D[NumOfMesh];

                RecalcMeshPositionsAndProgresses();
            }
        }
    }
}
