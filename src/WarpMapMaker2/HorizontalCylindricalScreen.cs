/*
 * Describes a screen bent into a circular arch along its vertical edge and straight along its
 * horizontal edge, controlled by one signed depression value. The hard-point handles at indices 4
 * and 5 turn a drag into a new depression, and CalculateRawMesh3D turns that depression into mesh
 * nodes on the arch. The four-point mode adds these two handles to the four corners, and the mouse
 * and keyboard members map all six onto mesh indices and a traversal order.
 */
using System;
using System.Threading.Tasks;

namespace WarpMapMaker2
{
    /// <summary>
    /// Screen curved only top-bottom, as an arch along the vertical edge: VerticalCylindricalScreen
    /// on its side. One signed depression controls the curve, and the left and right handles both
    /// edit it.
    /// </summary>
    public class HorizontalCylindricalScreen : Screen
    {
        /// <summary>
        /// Indices 4 and 5 follow the four corner handles 0 to 3, which is why
        /// NumOfHardPointsAtFourPointMode returns 6.
        /// </summary>
        private const int HP_LEFT_DEPRESSION = 4;
        private const int HP_RIGHT_DEPRESSION = 5;

        /// <summary>
        /// Signed depression; 0 means flat, and its sign sets which way the arch bows along
        /// DeepUnit3D.
        /// </summary>
        private double depression;

        /// <summary>
        /// Leaves depression at 0 and computes no mesh, because MakeClone fills every field through
        /// CopyTo right after.
        /// </summary>
        public HorizontalCylindricalScreen()
            : base()
        {
        }

        public HorizontalCylindricalScreen(ProjectorSetting projector)
            : base(projector)
        {
            // Starts flat, so the first CalculateResultMesh3D takes the flat path of
            // CalculateRawMesh3D.
            this.depression = 0.0;
            CalculateResultMesh3D();
        }

        public override void CopyTo(Screen screenDestinateRef)
        {
            // The cast throws InvalidCastException if the destination is a different screen type,
            // so callers must pass a HorizontalCylindricalScreen.
            base.CopyTo(screenDestinateRef);
            ((HorizontalCylindricalScreen)screenDestinateRef).depression = this.depression;
        }

        public override Screen MakeClone()
        {
            Screen dest = new HorizontalCylindricalScreen();
            this.CopyTo(dest);
            return dest;
        }

        public override eScreenType ScreenType
        {
            get { return eScreenType.HorizontalCylindricalScreen; }
        }

        public double Depression
        {
            get { return this.depression; }
            set { this.depression = value; }
        }

        private double ChordLength
        {
            // The arch spans the vertical edge, so its chord is the vertical edge's length.
            get { return VertEdge3D.Length; }
        }

        public override void ResetAdditionalHardPoints()
        {
            depression = 0;
        }

        public override bool IsAdditionalHardPointsIsInitial()
        {
            return depression == 0;
        }

        public override void ReduceDepressionOfAdditionalHardPoints()
        {
            // Steps the depression 0.1 toward zero without crossing it: 0.25 becomes 0.15, then
            // 0.05, then 0; -0.05 becomes 0.
            if (depression > 0) depression = Math.Max(0, depression - 0.1);
            else depression = Math.Min(0, depression + 0.1);
        }

        public override void CalculateRawMesh3D(Mesh3D rawMesh3D)
        {
            // Close to zero the radius from chord and segment height would grow without bound, so
            // the flat mesh is used instead.
            if (Math.Abs(depression) <= 1e-06)
            {
                FlatScreen.CalculateRawMesh3DFlat(this, rawMesh3D);
                return;
            }
            // The arch formula of ToricScreen's left-right curve: the angle comes from V, and H
            // moves the point straight along the horizontal edge.
            double depressionLength = Screen.ConvertDepressionToSegmentHeight(depression, ChordLength);
            double radiusLength = Screen.CalculateRadiusFromChordAndSegmentHeight(ChordLength, depressionLength);
            double radiusLengthAbs = Math.Abs(radiusLength);
            // The circle's centre lies on the deep axis through the left edge's middle, one radius
            // beyond the arch's peak, so a negative radius puts it on the other side.
            Point3D centerOfCircle3D = CenterLeftPoint3D + (depressionLength + radiusLength) * DeepUnit3D;
            // Both angles are measured from the circle's centre to the top and bottom ends of the
            // chord, half the vertical edge above and below the screen's centre.
            double angleVertSt = Math.Atan2(-VertEdge3D.Length / 2.0, Vector3D.DotProduct((CenterPoint3D - centerOfCircle3D), DeepUnit3D));
            double angleVertEd = Math.Atan2(VertEdge3D.Length / 2.0, Vector3D.DotProduct((CenterPoint3D - centerOfCircle3D), DeepUnit3D));
            bool reveseSlerp = depression > 0;
            // Each index writes only its own node from values computed before the loop, so the
            // parallel iterations share no mutable state.
            Parallel.For(0, rawMesh3D.Mesh.Length, vertexIndex =>
            {
                // V from 0 to 1 sweeps the angle across the arch; H from 0 to 1 shifts the point
                // along HorzEdge3D, so every column is the same arch moved sideways.
                double v = Common.SlerpRadian2(angleVertSt, angleVertEd, rawMesh3D.MeshProgresses[vertexIndex].V, reveseSlerp);
                rawMesh3D.Mesh[vertexIndex] =
                    centerOfCircle3D +
                    rawMesh3D.MeshProgresses[vertexIndex].H * HorzEdge3D +
                    radiusLengthAbs * (Math.Sin(v) * VertUnit3D + Math.Cos(v) * DeepUnit3D);
            });
        }

        public override int NumOfHardPointsAtFourPointMode()
        {
            return 6;
        }

        protected override void CurrentHardPoints3DGetAtFourPointMode(ref Point3D[] point3DsRef)
        {
            // The base call runs first, and then only indices 4 and 5 are overwritten here.
            base.CurrentHardPoints3DGetAtFourPointMode(ref point3DsRef);
            // Both handles sit at the arch's peak depth from the middles of the left and right
            // edges, so they always share one depth.
            Vector3D depthVector = Screen.ConvertDepressionToSegmentHeight(depression, ChordLength) * DeepUnit3D;
            point3DsRef[HP_LEFT_DEPRESSION] = CenterLeftPoint3D + depthVector;
            point3DsRef[HP_RIGHT_DEPRESSION] = CenterRightPoint3D + depthVector;
        }

        /// <summary>
        /// The base point of a depression handle, or null for any other index.
        /// </summary>
        private Point3D? HandleBasePoint3D(int vertexIndex)
        {
            switch (vertexIndex)
            {
                case HP_LEFT_DEPRESSION: return CenterLeftPoint3D;
                case HP_RIGHT_DEPRESSION: return CenterRightPoint3D;
                default: return null;
            }
        }

        public override int NumOfLineSegmentsAtFourPointModeGet(int vertexIndex)
        {
            // Only the two depression handles get a guide line; the corners get none.
            return HandleBasePoint3D(vertexIndex).HasValue ? 1 : 0;
        }

        public override void CurrentLineSegments3DAtFourPointModeGet(int vertexIndex, LimitterMode limitterMode, ref LineSegment3D[] linesegment3DsRef)
        {
            Point3D? basePoint3D = HandleBasePoint3D(vertexIndex);
            // Corner indices leave the array untouched.
            if (!basePoint3D.HasValue) return;
            double depMin;
            double depMax;
            Screen.CalculateMinMaxDepression(basePoint3D.Value, DeepUnit3D, ChordLength, out depMin, out depMax, limitterMode);
            // The guide line runs along DeepUnit3D from depMin to depMax, the range that the
            // limiter mode allows.
            linesegment3DsRef[0] = new LineSegment3D(basePoint3D.Value + DeepUnit3D * depMin, basePoint3D.Value + DeepUnit3D * depMax);
        }

        protected override void DesiredHardPoints2DSetAt4PointMode(int vertexIndex, Point2D hardPoint2D, ManipulatorBase manupulator, LimitterMode limitterMode)
        {
            // The base call handles the corners; for indices 4 and 5 the depression is worked out
            // afterwards.
            base.DesiredHardPoints2DSetAt4PointMode(vertexIndex, hardPoint2D, manupulator, limitterMode);
            Point3D? basePoint3D = HandleBasePoint3D(vertexIndex);
            if (!basePoint3D.HasValue) return;
            double distMin;
            double distMax;
            Screen.CalculateMinMaxDepression(basePoint3D.Value, DeepUnit3D, ChordLength, out distMin, out distMax, limitterMode);
            // Projects the 2D drag onto the deep axis through the handle's base and limits the
            // result to distMin and distMax, giving a segment height, not yet a depression.
            double desiredDepression = Common.CalcNearestPointFromPoint2DToLine3D(hardPoint2D, basePoint3D.Value, DeepUnit3D, distMin, distMax);
            // Both handles write this one field, so dragging either handle moves both.
            this.depression = Screen.ConvertSegmentHeightToDepression(desiredDepression, ChordLength);

            // Geo keeps the depression strictly inside ±1, Draviria strictly inside ±16, and
            // NoLimit leaves it unchanged.
            switch (limitterMode)
            {
                case LimitterMode.Geo: this.depression = Common.Clamp(depression, -0.999999, 0.999999); break;
                case LimitterMode.Draviria: this.depression = Common.Clamp(depression, -15.999999, 15.999999); break;
            }
        }

        public override void ConvertMouseGrabbedHardPointToMeshHVIndex(int vertexIndex, EditMode hardPointMode, out int horizontalIndex, out int verticalIndex)
        {
            // Any mode other than Mesh or FourPoint leaves both indices at 0.
            horizontalIndex = 0;
            verticalIndex = 0;
            if (hardPointMode == EditMode.Mesh)
            {
                // Row-major split: with 5 columns, vertex 12 gives column 2, row 2.
                horizontalIndex = vertexIndex % NumOfHorizontalMesh;
                verticalIndex = vertexIndex / NumOfHorizontalMesh;
            }
            else if (hardPointMode == EditMode.FourPoint)
            {
                switch (vertexIndex)
                {
                    case 0: case 1: case 2: case 3:
                        // Corner 0 maps to (0, 0), 1 to (last column, 0), 2 to (0, last row), and
                        // 3 to both last indices.
                        horizontalIndex = (vertexIndex % 2) * (NumOfHorizontalMesh - 1);
                        verticalIndex = (vertexIndex / 2) * (NumOfVerticalMesh - 1);
                        break;
                    // The middle row by integer division: 9 rows give row 4, and 10 rows also give
                    // row 4.
                    case HP_LEFT_DEPRESSION: verticalIndex = (NumOfVerticalMesh - 1) / 2; break;
                    case HP_RIGHT_DEPRESSION: horizontalIndex = NumOfHorizontalMesh - 1; verticalIndex = (NumOfVerticalMesh - 1) / 2; break;
                }
            }
        }

        public override void KeyBoardGrabbedHardPointIndexIncrementAtFourPointMode(ref HardPointIndex currentHardPointIndex, ref HardPointIndex desiredHardPointIndex, eIncrementDirection direction)
        {
            // Right runs row by row: 0 -> 1 -> 4 -> 5 -> 2 -> 3 -x
            // Down runs column by column: 0 -> 4 -> 2 -> 1 -> 5 -> 3 -x
            FlatScreen.IncrementByOrder(new int[] { 0, 1, 4, 3, -1, 5, 2 }, new int[] { 0, 4, 5, 1, -1, 2, 3 }, ref currentHardPointIndex, ref desiredHardPointIndex, direction);
        }
    }
}
