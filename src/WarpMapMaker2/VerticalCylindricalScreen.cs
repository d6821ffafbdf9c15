/*
 * Models a screen that can bow across its width only, controlled by one signed depression with the
 * horizontal edge as its chord. CalculateRawMesh3D builds a flat plane while the depression is
 * within 1e-06 of zero, and a vertical-axis cylinder otherwise. In four-point mode two extra
 * handles, indices 4 and 5, sit at the top and bottom edge midpoints, offset along DeepUnit3D by
 * the segment height. Dragging either one rewrites the shared depression, which is then clamped by
 * limiter mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace WarpMapMaker2
{
    /// <summary>
    /// Screen subtype with one curve parameter; corners, edges, unit vectors and mesh sizes all
    /// come from the Screen base.
    /// </summary>
    public class VerticalCylindricalScreen : Screen
    {
        private const int HP_TOP_DEPRESSION = 4;
        private const int HP_BOTTOM_DEPRESSION = 5;

        /// <summary>
        /// Signed depression over the horizontal chord, converted to a segment height before use.
        /// Its sign picks the side along DeepUnit3D and the interpolation direction, and both
        /// handles edit it.
        /// </summary>
        private double depression;

        /// <summary>
        /// Builds no mesh and leaves the depression at 0; MakeClone uses it and CopyTo supplies the
        /// state afterwards.
        /// </summary>
        public VerticalCylindricalScreen()
            : base()
        {
        }

        /// <summary>
        /// Zeroes the depression before building the first mesh, so a new screen starts flat.
        /// </summary>
        public VerticalCylindricalScreen(ProjectorSetting projector)
            : base(projector)
        {
            this.depression = 0.0;
            CalculateResultMesh3D();
        }

        /// <summary>
        /// Copies the base state first, then the depression. The cast throws InvalidCastException
        /// for any other screen type.
        /// </summary>
        public override void CopyTo(Screen screenDestinateRef)
        {
            base.CopyTo(screenDestinateRef);
            VerticalCylindricalScreen screenDestinate = (VerticalCylindricalScreen)screenDestinateRef;
            screenDestinate.depression = this.depression;
        }

        public override Screen MakeClone()
        {
            Screen dest = new VerticalCylindricalScreen();
            this.CopyTo(dest);
            return dest;
        }

        public override eScreenType ScreenType
        {
            get { return eScreenType.VerticalCylindricalScreen; }
        }

        public double Depression
        {
            get { return this.depression; }
            set { this.depression = value; }
        }

        /// <summary>
        /// The curve bends across the width, so its chord is the horizontal edge.
        /// </summary>
        private double ChordLength
        {
            get { return HorzEdge3D.Length; }
        }

        /// <summary>
        /// With the depression back at 0, the next mesh build takes the flat branch.
        /// </summary>
        public override void ResetAdditionalHardPoints()
        {
            depression = 0;
        }

        /// <summary>
        /// Uses an exact zero test, while CalculateRawMesh3D treats anything up to 1e-06 as flat.
        /// </summary>
        public override bool IsAdditionalHardPointsIsInitial()
        {
            if (depression == 0) return true;
            return false;
        }

        /// <summary>
        /// Steps 0.1 toward zero without overshoot: 0.25 goes to 0.15, then 0.05, then 0, and -0.05
        /// goes straight to 0. A value of 0 stays 0.
        /// </summary>
        public override void ReduceDepressionOfAdditionalHardPoints()
        {
            if (depression > 0) depression = Math.Max(0, depression - 0.1);
            else depression = Math.Min(0, depression + 0.1);
        }

        /// <summary>
        /// The tolerance keeps near-zero depressions out of the radius calculation. For example,
        /// 0.3 or -0.3 take the cylinder builder, while 5e-07 takes the flat one.
        /// </summary>
        override public void CalculateRawMesh3D(Mesh3D rawMesh3D)
        {
            if (Math.Abs(depression) <= 1e-06) CalculateRawMesh3DFlat(rawMesh3D);
            else CalculateRawMesh3DVerticalCylindrical(rawMesh3D);
        }

        /// <summary>
        /// Each vertex is TopLeftVertex3D plus H of the horizontal edge plus V of the vertical
        /// edge, so H=0.5, V=0.5 gives the centre. Each parallel iteration writes only its own
        /// slot.
        /// </summary>
        private void CalculateRawMesh3DFlat(Mesh3D rawMesh3D)
        {
            int numVertices = rawMesh3D.Mesh.Length;

            Parallel.For(0, numVertices, vertexIndex =>
            {
                double h = rawMesh3D.MeshProgresses[vertexIndex].H;
                double v = rawMesh3D.MeshProgresses[vertexIndex].V;
                rawMesh3D.Mesh[vertexIndex] =
                    this.TopLeftVertex3D + h * HorzEdge3D + v * VertEdge3D;  // position3DRef
            });
        }

        private void CalculateRawMesh3DVerticalCylindrical(Mesh3D rawMesh3D)
        {
            //アーチの条件を作成する
            //実測距離から頂点から弦への垂線の足と円の中心点を作成
            double depressionLength = Screen.ConvertDepressionToSegmentHeight(this.Depression, this.ChordLength);
            // Gets a signed radius from the chord and segment height. The circle centre lies on
            // the deep axis through the top-edge midpoint at segment height plus radius, so adding
            // V*VertEdge3D below walks down from the top row.
            double radiusLength = Screen.CalculateRadiusFromChordAndSegmentHeight(this.ChordLength, depressionLength);
            double radiusLengthAbs = Math.Abs(radiusLength);
            Point3D centerOfCircle3D = TopCenterPoint3D + (depressionLength + radiusLength) * this.DeepUnit3D;
            // End angles of the chord seen from the circle centre: plus or minus half the chord,
            // against the screen centre's offset from that centre along DeepUnit3D.
            double angleHorzSt = Math.Atan2(-this.HorzEdge3D.Length / 2.0, Vector3D.DotProduct((this.CenterPoint3D - centerOfCircle3D), DeepUnit3D));
            double angleHorzEd = Math.Atan2(this.HorzEdge3D.Length / 2.0, Vector3D.DotProduct((this.CenterPoint3D - centerOfCircle3D), this.DeepUnit3D));
            int numVertices = rawMesh3D.Mesh.Length;
            // A positive depression reverses the interpolation direction given to
            // Common.SlerpRadian2.
            bool reveseSlerp = (depression > 0) ? true : false;

            Parallel.For(0, numVertices, vertexIndex =>
            {
                // The angle here comes from H, the width progress, while V only slides the arc
                // down the height. The sine goes along HorzUnit3D and the cosine along DeepUnit3D,
                // scaled by the absolute radius.
                double v = Common.SlerpRadian2(angleHorzSt, angleHorzEd, rawMesh3D.MeshProgresses[vertexIndex].H, reveseSlerp);
                rawMesh3D.Mesh[vertexIndex] =
                    centerOfCircle3D +
                    rawMesh3D.MeshProgresses[vertexIndex].V * VertEdge3D +
                    radiusLengthAbs * (Math.Sin(v) * HorzUnit3D + Math.Cos(v) * DeepUnit3D);  // position3DRef
            }
            );
        }

        /// <summary>
        /// Four base corners plus the top and bottom depression handles.
        /// </summary>
        public override int NumOfHardPointsAtFourPointMode()
        {
            return 6;
        }

        /// <summary>
        /// The base writes the corners. Indices 4 and 5 are both midpoints moved by the same
        /// segment-height vector, so point3DsRef needs at least six entries.
        /// </summary>
        protected override void CurrentHardPoints3DGetAtFourPointMode(ref Point3D[] point3DsRef)
        {
            base.CurrentHardPoints3DGetAtFourPointMode(ref point3DsRef);

            double depressionLength = Screen.ConvertDepressionToSegmentHeight(depression, ChordLength);
            Vector3D depthVector = depressionLength * DeepUnit3D;
            Point3D hardPoint3DOfTopCurvePoint = TopCenterPoint3D + depthVector;
            Point3D hardPoint3DOfBottomCurvePoint = BottomCenterPoint3D + depthVector;

            point3DsRef[4] = hardPoint3DOfTopCurvePoint;
            point3DsRef[5] = hardPoint3DOfBottomCurvePoint;
        }

        /// <summary>
        /// Only handles 4 and 5 are limited to a line, one segment each; all other indices report
        /// 0.
        /// </summary>
        public override int NumOfLineSegmentsAtFourPointModeGet(int vertexIndex)
        {
            int num = 0;
            switch (vertexIndex)
            {
                case HP_TOP_DEPRESSION: num = 1; break;
                case HP_BOTTOM_DEPRESSION: num = 1; break;
            }
            return num;
        }

        /// <summary>
        /// Slot 0 gets the chosen handle's travel range along DeepUnit3D, between the bounds
        /// CalculateMinMaxDepression gives for the chord and limiter mode. Other indices leave the
        /// array alone.
        /// </summary>
        public override void CurrentLineSegments3DAtFourPointModeGet(int vertexIndex, LimitterMode limitterMode, ref LineSegment3D[] linesegment3DsRef)
        {
            double depMin;
            double depMax;
            switch (vertexIndex)
            {
                case HP_TOP_DEPRESSION:
                    Screen.CalculateMinMaxDepression(TopCenterPoint3D, DeepUnit3D, ChordLength, out depMin, out depMax, limitterMode);
                    linesegment3DsRef[0] = new LineSegment3D(TopCenterPoint3D + DeepUnit3D * depMin, TopCenterPoint3D + DeepUnit3D * depMax);
                    break;

                case HP_BOTTOM_DEPRESSION:
                    Screen.CalculateMinMaxDepression(BottomCenterPoint3D, DeepUnit3D, ChordLength, out depMin, out depMax, limitterMode);
                    linesegment3DsRef[0] = new LineSegment3D(BottomCenterPoint3D + DeepUnit3D * depMin, BottomCenterPoint3D + DeepUnit3D * depMax);
                    break;
            }
        }

        /// <summary>
        /// After the base handling, the pointer is matched to a distance on the handle's deep line
        /// within distMin..distMax. That distance is read as a segment height and turned back into
        /// the one depression, so dragging either top or bottom bends the whole screen.
        /// </summary>
        protected override void DesiredHardPoints2DSetAt4PointMode(int vertexIndex, Point2D hardPoint2D, ManipulatorBase manupulator, LimitterMode limitterMode)
        {
            base.DesiredHardPoints2DSetAt4PointMode(vertexIndex, hardPoint2D, manupulator, limitterMode);
            double distMin;
            double distMax;

            switch (vertexIndex)
            {
                case HP_TOP_DEPRESSION:
                    Screen.CalculateMinMaxDepression(TopCenterPoint3D, DeepUnit3D, ChordLength, out distMin, out distMax, limitterMode);
                    double desiredDepression = Common.CalcNearestPointFromPoint2DToLine3D(hardPoint2D, TopCenterPoint3D, DeepUnit3D, distMin, distMax);
                    this.depression = Screen.ConvertSegmentHeightToDepression(desiredDepression, ChordLength);
                    break;

                case HP_BOTTOM_DEPRESSION:
                    Screen.CalculateMinMaxDepression(BottomCenterPoint3D, DeepUnit3D, ChordLength, out distMin, out distMax, limitterMode);
                    double desiredDepression2 = Common.CalcNearestPointFromPoint2DToLine3D(hardPoint2D, BottomCenterPoint3D, DeepUnit3D, distMin, distMax);
                    this.depression = Screen.ConvertSegmentHeightToDepression(desiredDepression2, ChordLength);
                    break;
            }

            // Geo keeps the depression strictly inside ±1, Draviria strictly inside ±16, and
            // NoLimit leaves it unchanged.
            switch (vertexIndex)
            {
                case HP_TOP_DEPRESSION:
                case HP_BOTTOM_DEPRESSION:
                    switch (limitterMode)
                    {
                        case LimitterMode.NoLimit: this.depression = Common.Clamp(depression, double.MinValue, double.MaxValue); break;
                        case LimitterMode.Geo: this.depression = Common.Clamp(depression, -0.999999, 0.999999); break;
                        case LimitterMode.Draviria: this.depression = Common.Clamp(depression, -15.999999, 15.999999); break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Uses the same corner mapping as before. Handles 4 and 5 map to column (count-1)/2 on the
        /// top and bottom rows, so 9 columns give column 4. Mesh mode is row-major, so index 23
        /// with 10 columns is column 3, row 2.
        /// </summary>
        public override void ConvertMouseGrabbedHardPointToMeshHVIndex(int vertexIndex, EditMode hardPointMode, out int horizontalIndex, out int verticalIndex)
        {
            switch (hardPointMode)
            {
                case EditMode.FourPoint:
                    switch (vertexIndex)
                    {
                        case 0: horizontalIndex = 0; verticalIndex = 0; break;
                        case 1: horizontalIndex = NumOfHorizontalMesh - 1; verticalIndex = 0; break;
                        case 2: horizontalIndex = 0; verticalIndex = NumOfVerticalMesh - 1; break;
                        case 3: horizontalIndex = NumOfHorizontalMesh - 1; verticalIndex = NumOfVerticalMesh - 1; break;
                        case 4: horizontalIndex = (NumOfHorizontalMesh - 1) / 2; verticalIndex = 0; break;
                        case 5: horizontalIndex = (NumOfHorizontalMesh - 1) / 2; verticalIndex = NumOfVerticalMesh - 1; break;
                        default: horizontalIndex = 0; verticalIndex = 0; break;
                    }
                    break;

                case EditMode.Mesh:
                    horizontalIndex = vertexIndex % NumOfHorizontalMesh;
                    verticalIndex = vertexIndex / NumOfHorizontalMesh;
                    break;

                default:
                    horizontalIndex = 0; verticalIndex = 0;
                    break;
            }

        }

        /// <summary>
        /// Starts the result on the current screen, or screen 0 with nothing grabbed, with vertex
        /// -1. desiredHardPointIndex must be non-null, since it is written first. A vertex still at
        /// -1 at the end turns the result into null.
        /// </summary>
        public override void KeyBoardGrabbedHardPointIndexIncrementAtFourPointMode(ref HardPointIndex currentHardPointIndex, ref HardPointIndex desiredHardPointIndex, eIncrementDirection direction)
        {
            desiredHardPointIndex.ScreenIndex = (currentHardPointIndex == null) ? 0 : currentHardPointIndex.ScreenIndex;
            desiredHardPointIndex.VertexIndex = -1;
            desiredHardPointIndex.Distance = 0.0;

            int numVertexes = NumOfHardPointsGet(EditMode.FourPoint);

            // see the following
            //  0 -> 4 -> 2 -> 5 -x
            //  1 -> 3
            //
            //  0 -> 2 -> 3 -> 4 -x
            //  5 -> 1

            int[] orderOfRight = new int[] { 0, 4, 2, 5, -1, 1, 3 };
            // In each table, -1 separates the first run from the handles listed after it, as
            // sketched above.
            int[] orderOfDown = new int[] { 0, 2, 3, 4, -1, 5, 1 };

            if (direction == eIncrementDirection.Right)
            {
                // With nothing grabbed, both Right and Down start at handle 0.
                if (currentHardPointIndex == null)
                {
                    desiredHardPointIndex.VertexIndex = orderOfRight[0];
                }
                else
                {
                    if (desiredHardPointIndex.VertexIndex < orderOfRight.Length)
                        desiredHardPointIndex.VertexIndex = orderOfRight[currentHardPointIndex.VertexIndex + 1];
                }
            }
            else if (direction == eIncrementDirection.Left)
            {
                for (int i = 0; i < orderOfRight.Length; i++)
                {
                    if (orderOfRight[i] == ((currentHardPointIndex == null) ? -1 : currentHardPointIndex.VertexIndex))
                    {
                        desiredHardPointIndex.VertexIndex = (i - 1);
                    }
                }
            }
            else if (direction == eIncrementDirection.Up)
            {
                for (int i = 0; i < orderOfDown.Length; i++)
                {
                    if (orderOfDown[i] == ((currentHardPointIndex == null) ? -1 : currentHardPointIndex.VertexIndex))
                    {
                        desiredHardPointIndex.VertexIndex = (i - 1);
                    }
                }
            }
            else if (direction == eIncrementDirection.Down)
            {
                if (currentHardPointIndex == null)
                {
                    desiredHardPointIndex.VertexIndex = orderOfDown[0];
                }
                else
                {
                    if (desiredHardPointIndex.VertexIndex < orderOfDown.Length)
                        desiredHardPointIndex.VertexIndex = orderOfDown[currentHardPointIndex.VertexIndex + 1];
                }
            }

            if (desiredHardPointIndex.VertexIndex == -1) desiredHardPointIndex = null; // not movable point
        }

    }
}
