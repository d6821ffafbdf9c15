/*
 * An immutable quadrilateral in 3D, as produced by Tetragon2D.EstimateTetragon3D, with its two
 * edge vectors from the top-left corner.
 */
namespace WarpMapMaker2
{
    /// <summary>
    /// 3次元空間上の四角形を表す。
    /// </summary>
    public struct Tetragon3D
    {
        readonly Point3D topLeft3D;
        readonly Point3D topRight3D;
        readonly Point3D bottomLeft3D;
        readonly Point3D bottomRight3D;

        public Tetragon3D(Point3D topLeft3D, Point3D topRight3D, Point3D bottomLeft3D, Point3D bottomRight3D)
        {
            this.topLeft3D = topLeft3D;
            this.topRight3D = topRight3D;
            this.bottomLeft3D = bottomLeft3D;
            this.bottomRight3D = bottomRight3D;
        }

        public Point3D TopLeft3D { get { return this.topLeft3D; } }
        public Point3D TopRight3D { get { return this.topRight3D; } }
        public Point3D BottomLeft3D { get { return this.bottomLeft3D; } }
        public Point3D BottomRight3D { get { return this.bottomRight3D; } }

        /// <summary>
        /// The edges run TL to TR and TL to BL. They are recomputed on every read, and neither uses
        /// BottomRight3D.
        /// </summary>
        public Vector3D HorzEdge3D { get { return this.topRight3D - this.topLeft3D; } }
        public Vector3D VertEdge3D { get { return this.bottomLeft3D - this.topLeft3D; } }
    }
}
