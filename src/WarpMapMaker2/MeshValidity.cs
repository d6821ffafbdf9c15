/*
 * Holds a validity flag for each vertex of a MeshBase grid. All flags reset to eMeshValidity.Ok
 * whenever the grid is created or resized. CopyTo copies the grid shape through the base class,
 * then copies the flags.
 */
using System;
using System.Threading.Tasks;

namespace WarpMapMaker2
{
    /// <summary>
    /// メッシュオブジェクトの正当性クラス。
    /// </summary>
    public sealed class MeshValidity : MeshBase
    {
        private eMeshValidity[] mesh;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MeshValidity()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MeshValidity(int numOfHorizontalMesh, int numOfVerticalMesh)
            : base(numOfHorizontalMesh, numOfVerticalMesh)
        {
            // Every vertex starts as Ok; each parallel iteration writes only its own slot.
            this.mesh = new eMeshValidity[NumOfMesh];

            Parallel.For(0, NumOfMesh, vertexIndex =>
            {
                this.Mesh[vertexIndex] = eMeshValidity.Ok;
            });
        }

        /// <summary>
        /// コピー
        /// </summary>
        /// <param name="meshDestinationRef">Destination mesh.</param>
        public void CopyTo(ref MeshValidity meshDestinationRef)
        {
            var meshBase = (MeshBase)meshDestinationRef;
            // When the shapes differ, the base copy calls the destination's overridden setters.
            // These replace its flag array with an all-Ok one of the new size before the copy
            // below.
            base.CopyTo(ref meshBase);

            if (meshDestinationRef.mesh.Length != this.mesh.Length)
            {
                meshDestinationRef.mesh = new eMeshValidity[this.mesh.Length];
            }

            // Flags are copied in full even when the shapes already matched.
            Array.Copy(this.mesh, meshDestinationRef.mesh, this.mesh.Length);
        }

        /// <summary>
        /// メッシュの正当性を取得。またはメッシュの正当性を設定。
        /// </summary>
        public eMeshValidity[] Mesh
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
                // Resizing discards every earlier flag. The array is rebuilt and set to Ok before
                // the positions are recalculated.
                this.mesh = new eMeshValidity[NumOfMesh];

                Parallel.For(0, NumOfMesh, vertexIndex =>
                {
                    this.Mesh[vertexIndex] = eMeshValidity.Ok;
                });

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
                // Same reset as for the horizontal count: all flags return to Ok.
                this.mesh = new eMeshValidity[NumOfMesh];

                Parallel.For(0, NumOfMesh, vertexIndex =>
                {
                    this.Mesh[vertexIndex] = eMeshValidity.Ok;
                });

                RecalcMeshPositionsAndProgresses();
            }
        }
    }
}
