/*
 * Four pixel-space corners of a quadrilateral, held by value with a setter for each corner. Since
 * both this and PointGDI are structs, changing a corner on a copy leaves the original unchanged.
 */
namespace WarpMapMaker2
{
    /// <summary>
    /// GDI座標系の四角形を表す。
    /// </summary>
    public struct TetragonGDI
    {
        private PointGDI topLeftGDI;
        private PointGDI topRightGDI;
        private PointGDI bottomLeftGDI;
        private PointGDI bottomRightGDI;

        /// <summary>
        /// Corners are given in the order TL, TR, BL, BR, not around the outline.
        /// </summary>
        public TetragonGDI(PointGDI topLeftGDI, PointGDI topRightGDI, PointGDI bottomLeftGDI, PointGDI bottomRightGDI)
        {
            this.topLeftGDI = topLeftGDI;
            this.topRightGDI = topRightGDI;
            this.bottomLeftGDI = bottomLeftGDI;
            this.bottomRightGDI = bottomRightGDI;
        }

        public PointGDI TopLeftGDI { get { return this.topLeftGDI; } set { this.topLeftGDI = value; } }

        public PointGDI TopRightGDI { get { return this.topRightGDI; } set { this.topRightGDI = value; } }

        public PointGDI BottomLeftGDI { get { return this.bottomLeftGDI; } set { this.bottomLeftGDI = value; } }

        public PointGDI BottomRightGDI { get { return this.bottomRightGDI; } set { this.bottomRightGDI = value; } }
    }
}
