/*
 * Models a screen whose fine mesh is driven by a coarse grid of control points, one on every
 * fourth mesh vertex in each direction. The control points live in hardPoints. CalculateRawMesh3D
 * fills the raw mesh by interpolating each vertex over two triangles of its control cell, and
 * CalculateResultMesh3D then adds the per-vertex offsets set in mesh mode. Four-point edits move
 * control points directly, mesh-mode edits change only offsets, and resizing the mesh rebuilds
 * hardPoints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Linq.Expressions;

namespace WarpMapMaker2
{
    public sealed class CoarseGridScreen : Screen
    {
        /// <summary>
        /// Control points in row-major order, sized (NumOfHorizontalMesh − 1) / 4 + 1 by
        /// (NumOfVerticalMesh − 1) / 4 + 1; a 17×13 mesh gives 5×4 = 20 points.
        /// </summary>
        Mesh3D hardPoints;
        public Mesh3D HardPoints
        {
            set { hardPoints = value; }
            get { return hardPoints; }
        }

        public CoarseGridScreen()
        {
            hardPoints = new Mesh3D(NumOfHorizontalMeshAtFourPointMode(), NumOfVerticalMeshAtFourPointMode());
        }

        public CoarseGridScreen(ProjectorSetting projector)
            : base(projector)
        {
            hardPoints = new Mesh3D(NumOfHorizontalMeshAtFourPointMode(), NumOfVerticalMeshAtFourPointMode());
            // Each control point starts on the flat frame, at the grid vertex it stands on.
            for (int meshIndex = 0; meshIndex < hardPoints.NumOfMesh; meshIndex++)
            {
                // H * 4 is the mesh column under this control point, turned into a 0..1 fraction
                // of the frame width; with 17 columns, H = 2 gives 8 / 16 = 0.5.
                double h = Math.Min(hardPoints.MeshPositions[meshIndex].H * 4, NumOfHorizontalMesh - 1) / (double)(NumOfHorizontalMesh - 1);
                double v = Math.Min(hardPoints.MeshPositions[meshIndex].V * 4, NumOfVerticalMesh - 1) / (double)(NumOfVerticalMesh - 1);
                hardPoints.Mesh[meshIndex] = TopLeftVertex3D + h * HorzEdge3D + v * VertEdge3D;
            }
            CalculateResultMesh3D();
        }

        //================Public Methods======================
        public override void CopyTo(Screen screenDestinateRef)
        {
            // Control points are copied after the base state, so a resize of dest through the
            // overriding size setters, which replace dest.hardPoints, cannot discard them; a
            // destination of another screen type makes the cast throw InvalidCastException.
            base.CopyTo(screenDestinateRef);
            CoarseGridScreen dest = (CoarseGridScreen)screenDestinateRef;
            hardPoints.CopyTo(ref dest.hardPoints);
        }

        public override Screen MakeClone()
        {
            Screen dest = new CoarseGridScreen();
            this.CopyTo(dest);
            return dest;
        }

        //==================Override Methods==================
        public override eScreenType ScreenType
        {
            get { return eScreenType.CoarseGridScreen; }
        }

        /// <summary>
        /// This screen type has no control points beyond the grid, so the reset and reduce hooks do
        /// nothing and the initial-state check reports true.
        /// </summary>
        public override void ResetAdditionalHardPoints() { }
        public override Boolean IsAdditionalHardPointsIsInitial()
        {
            return true;
        }
        public override void ReduceDepressionOfAdditionalHardPoints() { }

        /// <summary>
        /// Row and column are divided by 4 to find the control cell and taken mod 4 (c, r) for the
        /// place inside it. The cell is split along its TL–BR diagonal: when c &gt; r the point is
        /// TL + c/4·(TR − TL) + r/4·(BR − TR), otherwise TL + c/4·(BR − BL) + r/4·(BL − TL). For c
        /// = 3, r = 1 that is TL + 0.75·(TR − TL) + 0.25·(BR − TR); on the diagonal, c = r = 2,
        /// both forms give the midpoint of TL and BR, so there is no seam.
        /// </summary>
        public override void CalculateRawMesh3D(Mesh3D rawMesh3D)
        {
            int size = rawMesh3D.Mesh.Length;
            // Each iteration writes only its own vertex and only reads hardPoints; rawMesh3D must
            // have this screen's mesh dimensions for the cell lookup to stay inside hardPoints.
            Parallel.For(0, size, delegate(int vertexIndex)
            {
                //左から何マス目か
                int horizontalIndex = vertexIndex % rawMesh3D.NumOfHorizontalMesh;
                //上から何マス目か
                int verticalIndex = vertexIndex / rawMesh3D.NumOfHorizontalMesh;
                //左から何番目のハードポイント間にいるか
                int horizontalHardPointIndexFirst = horizontalIndex / 4;
                // The second index is clamped to the last control column, so vertices past it use
                // a zero-width cell: with 18 columns, column 17 gets cell 4 on both sides and step
                // 1, and stays on the line of the last control column; rows behave the same below.
                int horizontalHardPointIndexSecond = Math.Min(horizontalHardPointIndexFirst + 1, hardPoints.NumOfHorizontalMesh - 1);
                //上から何番目のハードポイント間にいるか
                int verticalHardPointIndexFirst = verticalIndex / 4;
                int verticalHardPointIndexSecond = Math.Min(verticalHardPointIndexFirst + 1, hardPoints.NumOfVerticalMesh - 1);
                int meshIndexTopLeft = verticalHardPointIndexFirst * hardPoints.NumOfHorizontalMesh + horizontalHardPointIndexFirst;
                int meshIndexTopRight = verticalHardPointIndexFirst * hardPoints.NumOfHorizontalMesh + horizontalHardPointIndexSecond;
                int meshIndexBottomLeft = verticalHardPointIndexSecond * hardPoints.NumOfHorizontalMesh + horizontalHardPointIndexFirst;
                int meshIndexBottomRight = verticalHardPointIndexSecond * hardPoints.NumOfHorizontalMesh + horizontalHardPointIndexSecond;
                int replativeHorizontalIndex = horizontalIndex % 4;
                int replativeVerticalIndex = verticalIndex % 4;

                Point3D pTopLeft = hardPoints.Mesh[meshIndexTopLeft];
                Point3D pTopRight = hardPoints.Mesh[meshIndexTopRight];
                Point3D pBottomLeft = hardPoints.Mesh[meshIndexBottomLeft];
                Point3D pBottomRight = hardPoints.Mesh[meshIndexBottomRight];
                Vector3D horizontalVector, verticalVector;
                if (replativeHorizontalIndex > replativeVerticalIndex)
                {
                    horizontalVector = pTopRight - pTopLeft;
                    verticalVector = pBottomRight - pTopRight;
                    rawMesh3D.Mesh[vertexIndex] = hardPoints.Mesh[meshIndexTopLeft] + replativeHorizontalIndex / 4.0 * horizontalVector + replativeVerticalIndex / 4.0 * verticalVector;
                }
                else
                {
                    // Here the column step c/4 multiplies BR − BL, held in verticalVector, and the
                    // row step r/4 multiplies BL − TL, held in horizontalVector.
                    verticalVector = pBottomRight - pBottomLeft;
                    horizontalVector = pBottomLeft - pTopLeft;
                    rawMesh3D.Mesh[vertexIndex] = hardPoints.Mesh[meshIndexTopLeft] + replativeHorizontalIndex / 4.0 * verticalVector + replativeVerticalIndex / 4.0 * horizontalVector;
                }
            });
        }

        //==================Getter Setter==================
        public override int NumOfHorizontalMesh{
            get { return base.NumOfHorizontalMesh; }
            set { 
                 base.NumOfHorizontalMesh = value;
                 // Any resize drops the old control points and allocates a grid for the new size;
                 // unlike the projector constructor, the new points are not placed on the frame
                 // and no mesh is recalculated.
                 hardPoints = new Mesh3D(NumOfHorizontalMeshAtFourPointMode(), NumOfVerticalMeshAtFourPointMode());
             }
        }
        public override int NumOfVerticalMesh
        {
            get { return base.NumOfVerticalMesh; }
            set
            {
                base.NumOfVerticalMesh = value;
                hardPoints = new Mesh3D(NumOfHorizontalMeshAtFourPointMode(), NumOfVerticalMeshAtFourPointMode());
            }
        }

        int NumOfHorizontalMeshAtFourPointMode()
        {
            // One control column per four mesh steps plus one, by integer division: 17 columns
            // give 16 / 4 + 1 = 5, 16 give 15 / 4 + 1 = 4 with three columns past the last control
            // point, and 1 gives 1.
            return (NumOfHorizontalMesh - 1) / 4 + 1;
        }

        int NumOfVerticalMeshAtFourPointMode()
        {
            return (NumOfVerticalMesh - 1) / 4 + 1;
        }       

        public override int NumOfHardPointsAtFourPointMode()
        {
            return NumOfHorizontalMeshAtFourPointMode() * NumOfVerticalMeshAtFourPointMode();
        }

        private int TopLeftIndexAtFourPointMode()
        {
            return 0;
        }

        private int BottomRightIndexAtForPointMode()
        {
            return (NumOfVerticalMeshAtFourPointMode() - 1) * NumOfHorizontalMeshAtFourPointMode() + (NumOfHorizontalMeshAtFourPointMode() - 1);
        }

        //=================非APIメソッド====================
        public override void CalculateResultMesh3D()
        {
            // Raw is rebuilt from the current control points before the offsets are added; offsets
            // are stored as Point3D and cast to Vector3D for the sum, written into the result
            // array in place.
            CalculateRawMesh3D(rawMesh3D);
            Point3D[] resultPoint3Ds = resultMesh3D.Mesh;
            int size = resultPoint3Ds.Length;
            Parallel.For(0, size, delegate(int vertexIndex)
            {
                resultPoint3Ds[vertexIndex] = rawMesh3D.Mesh[vertexIndex] + (Vector3D)offsetMesh3D.Mesh[vertexIndex];
            });
        }

        /// <summary>
        /// Mesh mode moves no control point; it stores how far the requested point lies from the
        /// current raw vertex, so after the next CalculateResultMesh3D the vertex lands on it, and
        /// later control-point moves carry it along with the same offset.
        /// </summary>
        public override void DesiredHardPoints2DSetAtMeshMode(int vertexIndex, Point2D hardPoint2D)
        {
            Point3D lowestPoint3D = hardPoint2D.ConvertToPoint3D(-1);
            Vector3D desiredOffset = lowestPoint3D - rawMesh3D.Mesh[vertexIndex];
            offsetMesh3D.Mesh[vertexIndex] = (Point3D)desiredOffset;
        }

        protected override void CurrentHardPoints3DGetAtFourPointMode(ref Point3D[] point3DsRef)
        {
            point3DsRef = new Point3D[hardPoints.NumOfMesh];
            for(int meshIndex = 0; meshIndex < hardPoints.NumOfMesh; meshIndex++)
                point3DsRef[meshIndex] = hardPoints.Mesh[meshIndex];
        }

        public override int NumOfLineSegmentsAtFourPointModeGet(int vertexIndex)
        {
            return 0;
        }

        public override void CurrentLineSegments3DAtFourPointModeGet(int vertexIndex, LimitterMode limitterMode, ref LineSegment3D[] linesegment3DsRef)
        {
            //do nothing.
        }

        //vertexIndex 0 : TopLeft 
        //            1 : TopRight
        //            2 : BottomLeft
        //            3 : BottomRight
        protected override void DesiredHardPoints2DSetAt4PointMode(int vertexIndex, Point2D hardPoint2D, ManipulatorBase manupulator, LimitterMode limitterMode)
        {
            hardPoints.Mesh[vertexIndex] = hardPoint2D.ConvertToPoint3D(-1);
        }

        public override void ConvertMouseGrabbedHardPointToMeshHVIndex(int vertexIndex, EditMode hardPointMode, out int horizontalIndex, out int verticalIndex)
        {
            // Four-point mode maps vertices 0 to 3 to the mesh corners and anything else to (0,
            // 0); mesh mode splits a row-major index, so with 17 columns index 40 gives column 6,
            // row 2.
            switch (hardPointMode)
            {
                case EditMode.FourPoint:
                    switch (vertexIndex)
                    {
                        case 0: horizontalIndex = 0; verticalIndex = 0;
                            break;
                        case 1: horizontalIndex = NumOfHorizontalMesh - 1; verticalIndex = 0;
                            break;
                        case 2: horizontalIndex = 0; verticalIndex = NumOfVerticalMesh - 1;
                            break;
                        case 3: horizontalIndex = NumOfHorizontalMesh - 1; verticalIndex = NumOfVerticalMesh - 1;
                            break;
                        default: horizontalIndex = 0; verticalIndex = 0;
                            break;
                    }
                    break;
                case EditMode.Mesh:
                    horizontalIndex = vertexIndex % NumOfHorizontalMesh;
                    verticalIndex = vertexIndex / NumOfHorizontalMesh;
                    break;
                default: horizontalIndex = 0; verticalIndex = 0;
                    break;
            }
        }

        //currentHardPointIndex      : null以外 desiredHardPointIndex : appropritao
        //
        //currentHardPointIndex      : null     desiredHardPointIndex : appropritate/null
        //                                 up to appropritao
        public override void KeyBoardGrabbedHardPointIndexIncrementAtFourPointMode(ref HardPointIndex currentHardPointIndex, ref HardPointIndex desiredHardPointIndex, eIncrementDirection direction)
        {
            // desiredHardPointIndex must be non-null on entry; it keeps the grabbed screen, or 0
            // when nothing is grabbed, and starts at vertex −1, meaning no selection.
            desiredHardPointIndex.ScreenIndex = currentHardPointIndex == null ? 0 : currentHardPointIndex.ScreenIndex;
            desiredHardPointIndex.VertexIndex = -1;
            desiredHardPointIndex.Distance = 0;
            int numOfHardPoints = NumOfHardPointsGet(EditMode.FourPoint);
            //前後はTLTRBLBRのような回り方で
            //上下左右は横配置でTLTRBLBR
            int[] tateIndex = { 0, 1, 2, 3, -1 }; //TLTRBLBR
            int[] yokoIndex = { 0, 2, 3, 1, -1 }; //TLBLBRTR
            // Right and Down read the entry after the current vertex, while Left and Up find the
            // current vertex and return the position before it, so each pair walks in opposite
            // orders: Right none→0→1→2→3→none and Left the reverse, Down none→0→2→1→3→none and Up
            // none→3→1→2→0→none. The trailing −1 ends each walk.
            if (direction == eIncrementDirection.Right)
            {
                if (currentHardPointIndex == null)
                    desiredHardPointIndex.VertexIndex = tateIndex[0];
                else
                    if (desiredHardPointIndex.VertexIndex < tateIndex.Length)
                        desiredHardPointIndex.VertexIndex = tateIndex[currentHardPointIndex.VertexIndex + 1];
            }
            else if (direction == eIncrementDirection.Left)
            {
                // With no grab the search matches the trailing −1 at position 4 and gives 3; from
                // vertex 0 it gives −1, which clears the selection below.
                for (int i = 0; i < tateIndex.Length; i++)
                    if (tateIndex[i] == (currentHardPointIndex == null ? -1 : currentHardPointIndex.VertexIndex))
                        desiredHardPointIndex.VertexIndex = i - 1;
            }
            else if (direction == eIncrementDirection.Up)
            {
                for (int i = 0; i < yokoIndex.Length; i++)
                    if (yokoIndex[i] == (currentHardPointIndex == null ? -1 : currentHardPointIndex.VertexIndex))
                        desiredHardPointIndex.VertexIndex = i - 1;
            }
            else if (direction == eIncrementDirection.Down)
            {
                if (currentHardPointIndex == null)
                    desiredHardPointIndex.VertexIndex = yokoIndex[0];
                else
                    if (desiredHardPointIndex.VertexIndex < yokoIndex.Length)
                        desiredHardPointIndex.VertexIndex = yokoIndex[currentHardPointIndex.VertexIndex + 1];
            }
            if (desiredHardPointIndex.VertexIndex == -1)
                desiredHardPointIndex = null;
        }
    }
}
