/*
 * Models a projection screen as a rectangle folded along a single crease that runs from its left
 * edge to its right edge, with the fold pushed out along DeepUnit3D. Each side has two values, a
 * depression and a crease height, kept next to the base Screen's corner geometry.
 * CalculateRawMesh3D reads them to place every mesh vertex, and
 * CurrentHardPoints3DGetAtFourPointMode exposes the two crease ends as hard points 4 and 5.
 * Dragging a point in DesiredHardPoints2DSetAt4PointMode writes these values back from a 2D
 * position and then re-levels the opposite crease end on screen. Validation, mouse and keyboard
 * hard-point mapping, and the reset and relax helpers read or change the same four fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace WarpMapMaker2
{
    /// <summary>
    /// Define the physical position of the desired screen in 3D space.
    /// 
    /// When interactive editing is applied (mouse drag etc.), these coordinates are sequentially updated.
    /// </summary>
    public class HorizontalFoldedScreen : Screen
    {
        /// <summary>
        /// Indices of the two crease-end hard points. They follow the corner hard points 0–3, which
        /// ConvertMouseGrabbedHardPointToMeshHVIndex maps to the mesh corners, so
        /// NumOfHardPointsAtFourPointMode returns 6.
        /// </summary>
        private const int HP_LEFT_DEPRESSION = 4;
        private const int HP_RIGHT_DEPRESSION = 5;
        
        /// <summary>
        /// These inclusive bounds are checked only in TestImplementable. The setters and drag
        /// handling store any value, and an out-of-range screen is flagged there rather than
        /// clamped. For crease heights, 1/24 ≈ 0.0417, so 0.04 is rejected and 0.05 passes.
        /// </summary>
        private const double DEPRESSION_MINVALUE = -16.0;
        private const double DEPRESSION_MAXVALUE = +16.0;

        private const double DEPRESSION_VERTICAL_PROGRESS_MIN = (1.0 / 24.0); // こんだけ小さいと誤作動しないと仮定
        private const double DEPRESSION_VERTICAL_PROGRESS_MAX = (23.0 / 24.0);// こんだけ大きいと誤作動しないと仮定

        /// <summary>
        /// Depression at the left edge. ConvertDepressionToSegmentHeight turns it, together with
        /// ChordLength, into a distance along DeepUnit3D. Zero on both sides is what
        /// IsAdditionalHardPointsIsInitial treats as initial.
        /// </summary>
        private double depressionLeft;
        /// <summary>
        /// Where the crease meets the left edge, as a fraction of VertEdge3D measured from
        /// TopLeftVertex3D (0 at the top, 1 at the bottom). The right-side pair means the same on
        /// the edge that starts at TopRightVertex3D.
        /// </summary>
        private double depressionVerticalProgressLeft;
        private double depressionRight;
        private double depressionVerticalProgressRight;
               
        /// <summary>
        /// Leaves the four fields at their default zero and builds no mesh. MakeClone uses this
        /// constructor, and CopyTo then overwrites the fields straight away.
        /// </summary>
        public HorizontalFoldedScreen()
        {
        }

        /// <summary>
        /// Starts with zero depression on both sides and both crease ends at mid-height. The fields
        /// are set before CalculateResultMesh3D runs, so it sees initialized values.
        /// </summary>
        public HorizontalFoldedScreen(ProjectorSetting projector)
            : base(projector)
        {
            this.depressionLeft = 0.0;
            this.depressionRight = 0.0;

            this.depressionVerticalProgressLeft = 0.5;
            this.depressionVerticalProgressRight = 0.5;

            this.CalculateResultMesh3D();
        }

        /// <summary>
        /// Copies the base state first, then the four fold fields. The destination must be a
        /// HorizontalFoldedScreen or the cast throws InvalidCastException.
        /// </summary>
        public override void CopyTo(Screen screenDestinateRef)
        {
            base.CopyTo(screenDestinateRef);
            HorizontalFoldedScreen screenDestinate = (HorizontalFoldedScreen)screenDestinateRef;
            screenDestinate.depressionLeft = this.depressionLeft;
            screenDestinate.depressionVerticalProgressLeft = this.depressionVerticalProgressLeft;
            screenDestinate.depressionRight = this.depressionRight;
            screenDestinate.depressionVerticalProgressRight = this.depressionVerticalProgressRight;
        }

        public override Screen MakeClone()
        {
            // Uses the parameterless constructor, so no mesh is computed while cloning.
            Screen clone = new HorizontalFoldedScreen();
            CopyTo(clone);
            return clone;
        }

        public override eScreenType ScreenType
        {
            get
            {
                return eScreenType.HorizontalFoldedScreen;
            }
        }

        /// <summary>
        /// The four fold accessors are plain field access with no range check and no mesh
        /// recalculation. Out-of-range values are only caught by TestImplementable.
        /// </summary>
        public double DepressionLeft
        {
            get { return depressionLeft; }
            set { depressionLeft = value; }
        }

        public double DepressionVerticalProgressLeft
        {
            get { return depressionVerticalProgressLeft; }
            set { depressionVerticalProgressLeft = value; }
        }

        public double DepressionRight
        {
            get { return depressionRight; }
            set { depressionRight = value; }
        }

        public double DepressionVerticalProgressRight
        {
            get { return depressionVerticalProgressRight; }
            set { depressionVerticalProgressRight = value; }
        }

        /// <summary>
        /// Length of the vertical edge, used as the chord in every depression and segment-height
        /// conversion in this class. Depression is therefore always measured relative to the
        /// current vertical edge.
        /// </summary>
        public double ChordLength
        {
            get { return VertEdge3D.Length;}
        }

        /// <summary>
        /// Restores the constructor's values but does not recompute the mesh itself.
        /// </summary>
        public override void ResetAdditionalHardPoints()
        {
            this.depressionLeft = 0.0;
            this.depressionRight = 0.0;
            this.depressionVerticalProgressLeft = 0.5;
            this.depressionVerticalProgressRight = 0.5;
        }


        /// <summary>
        /// Checks only the two depressions, using exact equality, so a moved crease with zero
        /// depression still counts as initial. ReduceDepressionOfAdditionalHardPoints clamps to
        /// exactly 0.0, so repeated calls eventually make this true.
        /// </summary>
        public override bool IsAdditionalHardPointsIsInitial()
        {
            return this.depressionLeft == 0.0 && this.depressionRight == 0.0;
        }

        /// <summary>
        /// Moves each depression 0.1 toward zero without overshooting: 0.25 becomes 0.15, then
        /// 0.05, then Max(0, -0.05) = 0. Likewise -0.05 becomes Min(0, 0.05) = 0, and a value
        /// already at 0 takes the else branch and stays 0. Crease heights are left untouched.
        /// </summary>
        public override void ReduceDepressionOfAdditionalHardPoints()
        {
            if (0.0 < this.depressionLeft)
            {
                this.depressionLeft = Math.Max(0.0, depressionLeft - 0.1);
            }
            else
            {
                this.depressionLeft = Math.Min(0.0, depressionLeft + 0.1);
            }

            if (0.0 < this.depressionRight)
            {
                this.depressionRight = Math.Max(0.0, depressionRight - 0.1);
            }
            else
            {
                this.depressionRight = Math.Min(0.0, depressionRight + 0.1);
            }
        }
        
        /// <summary>
        /// The crease row is chosen once from the centre column. The slanted upper and lower
        /// lengths, each using the crease height (or its complement) and half the depression as
        /// legs, give the share of vertical mesh above the fold. That share is rounded to a whole
        /// mesh step. Example with zero depression, both crease heights 0.3 and NumOfVerticalMesh
        /// 9: upper 0.3, lower 0.7, rate 0.3, Round(2.4) = 2, so the rounded rate is 2/8 = 0.25,
        /// and a row at V = 0.25 lands exactly on the crease.
        /// </summary>
        public override void CalculateRawMesh3D(Mesh3D rawMesh3D)
        {
            // 画面中央の凹み量
            double centerHeightDepression = Common.Lerp(depressionLeft, depressionRight, 0.5);

            // 画面中央の高さの、上端への距離
            double centerHeightDistanceToTop = Common.Lerp(depressionVerticalProgressLeft, depressionVerticalProgressRight, 0.5);

            // 画面中央付近の上端からの距離
            double centerUpperLength = Math.Sqrt(Math.Pow(centerHeightDistanceToTop, 2.0) + Math.Pow(centerHeightDepression / 2.0, 2.0));

            // 画面中央付近の下端からの距離
            double centerLowerLength = Math.Sqrt(Math.Pow(1.0 - centerHeightDistanceToTop, 2.0) + Math.Pow(centerHeightDepression / 2.0, 2.0));
            
            // centerUpperLengthとcenterLowerLengthのトータル
            double centerUpperLength_centerLowerLength_total = centerUpperLength + centerLowerLength;

            // centerUpperLengthとcenterLowerLengthのトータルに対する、centerUpperLengthの割合
            double upperLengthRate = centerUpperLength / centerUpperLength_centerLowerLength_total;

            // 切替してほしいvの値を縦メッシュの刻みにまるめる
            double roundedUpperLengthRate = Math.Round(upperLengthRate * ((double)NumOfVerticalMesh - 1.0)) / ((double)NumOfVerticalMesh - 1.0);
            
            // Each parallel iteration reads the shared fields and writes only its own Mesh slot,
            // so the fold fields must not change while this runs.
            int rawMesh3DmeshLength = rawMesh3D.Mesh.Length;

            // ★並列化
            System.Threading.Tasks.Parallel.For(0, rawMesh3DmeshLength, (vertexIndex) =>
                {
                    double horizontalProgressH = rawMesh3D.MeshProgresses[vertexIndex].H;
                    double verticalProgressV = rawMesh3D.MeshProgresses[vertexIndex].V;

                    // Depth offset at the crease for this column: the depression is interpolated
                    // linearly from left (H=0) to right (H=1), then converted using ChordLength.
                    Vector3D centerDepressionVector = ConvertDepressionToSegmentHeight(
                        Common.Lerp(depressionLeft, depressionRight,horizontalProgressH),
                        ChordLength) * DeepUnit3D;

                    // Crease height for this column, also interpolated across H, so in parameter
                    // space the fold line runs straight from the left crease end to the right one.
                    double distanceToPivotAtThisHorizontalProgress = Common.Lerp(depressionVerticalProgressLeft, depressionVerticalProgressRight,horizontalProgressH);
                    // Remaps mesh V so rows below the rounded rate spread over [0, crease) and the
                    // rest over [crease, 1]. With the example numbers, V=0.125 gives
                    // 0.125/0.25×0.3 = 0.15, and V=0.625 gives 0.3 + 0.7×0.375/0.75 = 0.65.
                    double pivotV;

                    // A vertex exactly at the rounded rate takes the else branch, gets pivotV
                    // equal to the crease height, and so receives the full depth offset.
                    if (verticalProgressV < roundedUpperLengthRate)
                    {
                        // 画面の上部にいる場合
                        pivotV = (verticalProgressV / roundedUpperLengthRate) * distanceToPivotAtThisHorizontalProgress;
                    }
                    else
                    {
                        // 画面の下部にいる場合
                        pivotV = distanceToPivotAtThisHorizontalProgress + (1.0 - distanceToPivotAtThisHorizontalProgress) * (verticalProgressV - roundedUpperLengthRate) / (1.0 - roundedUpperLengthRate);
                    }

                    // The offset grows linearly from zero at the top edge to the full crease depth
                    // at the crease, then falls linearly back to zero at the bottom, giving a
                    // V-shaped profile down each column. With crease 0.3, pivotV 0.15 gets
                    // 0.15/0.3 = half the offset, and pivotV 0.65 gets (1−0.65)/0.7 = half as
                    // well.
                    if (pivotV < distanceToPivotAtThisHorizontalProgress)
                    {
                        rawMesh3D.Mesh[vertexIndex] = TopLeftVertex3D + horizontalProgressH * HorzEdge3D + pivotV * VertEdge3D + (pivotV / distanceToPivotAtThisHorizontalProgress) * centerDepressionVector;
                    }
                    else
                    {
                        rawMesh3D.Mesh[vertexIndex] = TopLeftVertex3D + horizontalProgressH * HorzEdge3D + pivotV * VertEdge3D + ((1.0 - pivotV) / (1.0 - distanceToPivotAtThisHorizontalProgress)) * centerDepressionVector;
                    }
                }
            );                        
        }

        public override int NumOfHardPointsAtFourPointMode()
        {
            return 6;
        }

        /// <summary>
        /// Corner hard points come from the base; slots 4 and 5 are filled with the crease ends.
        /// The left one is built exactly as the mesh vertex at H=0 on the crease. The array must
        /// hold at least six entries, matching NumOfHardPointsAtFourPointMode.
        /// </summary>
        protected override void CurrentHardPoints3DGetAtFourPointMode(ref Point3D[] point3DsRef)
        {
            base.CurrentHardPoints3DGetAtFourPointMode(ref point3DsRef);

            Vector3D dL3D = ConvertDepressionToSegmentHeight(depressionLeft, ChordLength) * DeepUnit3D;
            Vector3D vL3D = depressionVerticalProgressLeft * VertEdge3D;
            Point3D dL3DPoint3D = TopLeftVertex3D + vL3D + dL3D;
            
            Vector3D dR3D = ConvertDepressionToSegmentHeight(depressionRight, ChordLength) * DeepUnit3D;
            Vector3D vR3D = depressionVerticalProgressRight * VertEdge3D;
            Point3D dR3DPoint3D = TopRightVertex3D + vR3D + dR3D;

            point3DsRef[HP_LEFT_DEPRESSION] = dL3DPoint3D;
            point3DsRef[HP_RIGHT_DEPRESSION] = dR3DPoint3D;
        }

        /// <summary>
        /// No guide line segments exist for this screen in four-point mode, so the companion getter
        /// below leaves the array untouched.
        /// </summary>
        public override int NumOfLineSegmentsAtFourPointModeGet(int vertexIndex)
        {
            return 0;
        }
        public override void CurrentLineSegments3DAtFourPointModeGet(int vertexIndex,
                                                                     LimitterMode limitterMode,
                                                                     ref LineSegment3D[] linesegment3DsRef)
        {

        }

        /// <summary>
        /// Lets the base handle the dragged point first. For a crease handle it then recovers the
        /// depression and crease height from the 2D position, and for every handled index it
        /// re-levels the opposite crease end.
        /// </summary>
        protected override void DesiredHardPoints2DSetAt4PointMode(
            int vertexIndex,
            Point2D hardPoint2D,
            ManipulatorBase manupulator,
            LimitterMode limitterMode)
        {
            base.DesiredHardPoints2DSetAt4PointMode(vertexIndex,
                                                    hardPoint2D,
                                                    manupulator,
                                                    limitterMode);

            switch (vertexIndex)
            {
                // Solves by Cramer's rule for the point TopLeftVertex3D + t·VertEdge3D +
                // s·DeepUnit3D that lies on the ray from the origin along (X, Y, −1) of the
                // dragged 2D point. The first quotient is the depth s and the second is t, stored
                // directly as the crease height. Check: with P=(1,0,−2), V=(0,−1,0) and
                // D=(0,0,−1), the formulas give s = 1/X − 2 and t = −Y/X, which matches projecting
                // (1, −t, −2−s).
                case HP_LEFT_DEPRESSION:
                    {
                        // まずスクリーン左辺の深度を解く
                        double centerLeftSegmentHeight = ((TopLeftVertex3D.X * (VertEdge3D.Z * hardPoint2D.Y + VertEdge3D.Y) - TopLeftVertex3D.Y * (VertEdge3D.Z * hardPoint2D.X + VertEdge3D.X) + TopLeftVertex3D.Z * (VertEdge3D.Y * hardPoint2D.X - VertEdge3D.X * hardPoint2D.Y)) /
                                                          (hardPoint2D.X * (DeepUnit3D.Y * VertEdge3D.Z - DeepUnit3D.Z * VertEdge3D.Y) - hardPoint2D.Y * (DeepUnit3D.X * VertEdge3D.Z - DeepUnit3D.Z * VertEdge3D.X) + DeepUnit3D.Y * VertEdge3D.X - DeepUnit3D.X * VertEdge3D.Y));

                        // s is a segment height; it is converted to a depression with the same
                        // ChordLength that the forward conversions use.
                        depressionLeft = Screen.ConvertSegmentHeightToDepression(centerLeftSegmentHeight, ChordLength);

                        depressionVerticalProgressLeft = -(TopLeftVertex3D.X * (DeepUnit3D.Z * hardPoint2D.Y + DeepUnit3D.Y) - TopLeftVertex3D.Y * (DeepUnit3D.Z * hardPoint2D.X + DeepUnit3D.X) + TopLeftVertex3D.Z * (DeepUnit3D.Y * hardPoint2D.X - DeepUnit3D.X * hardPoint2D.Y)) /
                                                      (hardPoint2D.X * (DeepUnit3D.Y * VertEdge3D.Z - DeepUnit3D.Z * VertEdge3D.Y) - hardPoint2D.Y * (DeepUnit3D.X * VertEdge3D.Z - DeepUnit3D.Z * VertEdge3D.X) + DeepUnit3D.Y * VertEdge3D.X - DeepUnit3D.X * VertEdge3D.Y);

                        break;
                    }

                // Same solution, but with TopRightVertex3D as the plane's origin.
                case HP_RIGHT_DEPRESSION:
                    {
                        // まずスクリーン右辺の深度を解く
                        double centerRightSegmentHeight = ((TopRightVertex3D.X * (VertEdge3D.Z * hardPoint2D.Y + VertEdge3D.Y) - TopRightVertex3D.Y * (VertEdge3D.Z * hardPoint2D.X + VertEdge3D.X) + TopRightVertex3D.Z * (VertEdge3D.Y * hardPoint2D.X - VertEdge3D.X * hardPoint2D.Y)) /
                                                       (hardPoint2D.X * (DeepUnit3D.Y * VertEdge3D.Z - DeepUnit3D.Z * VertEdge3D.Y) - hardPoint2D.Y * (DeepUnit3D.X * VertEdge3D.Z - DeepUnit3D.Z * VertEdge3D.X) + DeepUnit3D.Y * VertEdge3D.X - DeepUnit3D.X * VertEdge3D.Y));

                        depressionRight = Screen.ConvertSegmentHeightToDepression(centerRightSegmentHeight, ChordLength);

                        depressionVerticalProgressRight = -(TopRightVertex3D.X * (DeepUnit3D.Z * hardPoint2D.Y + DeepUnit3D.Y) - TopRightVertex3D.Y * (DeepUnit3D.Z * hardPoint2D.X + DeepUnit3D.X) + TopRightVertex3D.Z * (DeepUnit3D.Y * hardPoint2D.X - DeepUnit3D.X * hardPoint2D.Y)) /
                                                       (hardPoint2D.X * (DeepUnit3D.Y * VertEdge3D.Z - DeepUnit3D.Z * VertEdge3D.Y) - hardPoint2D.Y * (DeepUnit3D.X * VertEdge3D.Z - DeepUnit3D.Z * VertEdge3D.X) + DeepUnit3D.Y * VertEdge3D.X - DeepUnit3D.X * VertEdge3D.Y);

                        break;
                    }
            }

            // Keeps the crease level on screen. After a left-side point moves (corner 0, corner 2
            // or crease end 4), the left crease end is projected to 2D, and the right crease
            // height is moved along the right edge's depth-offset line until its 2D Y matches.
            // Right-side points 1, 3 and 5 drive the left side the same way. Only the opposite
            // crease height changes; its depression stays as it was.
            switch (vertexIndex)
            {
                case 0:
                case 2:
                case 4:
                    double leftDepression = ConvertDepressionToSegmentHeight(depressionLeft, ChordLength);
                    Point3D leftDepressionPoint = TopLeftVertex3D + depressionVerticalProgressLeft * vertEdge3D + leftDepression * DeepUnit3D;

                    double ySegmentHeight = manupulator.ConvertPoint3DTo2D(leftDepressionPoint).Y;


                    double rightDepression = ConvertDepressionToSegmentHeight(depressionRight, ChordLength);
                    Line3D rightDepressionLine = new Line3D(TopRightVertex3D + rightDepression * DeepUnit3D, vertEdge3D);

                    // The solver's result is stored as the crease height, that is, as the
                    // parameter along vertEdge3D from the line's origin at the offset top-right
                    // corner.
                    depressionVerticalProgressRight = Equation.SolveCrossPointOf3DLineAnd2DHorizontalLine(rightDepressionLine, ySegmentHeight);
                    break;

                case 1:
                case 3:
                case 5:
                    double segmentHeightRight = ConvertDepressionToSegmentHeight(this.depressionRight, ChordLength);
                    Point3D depressionPointRight = TopRightVertex3D + this.depressionVerticalProgressRight * vertEdge3D + segmentHeightRight * DeepUnit3D;

                    double ySegmentHeight2 = manupulator.ConvertPoint3DTo2D(depressionPointRight).Y;


                    double segmentHeightLeft = ConvertDepressionToSegmentHeight(this.depressionLeft, ChordLength);
                    Line3D depressionLeftLine = new Line3D(TopLeftVertex3D + segmentHeightLeft * DeepUnit3D, vertEdge3D);

                    depressionVerticalProgressLeft = Equation.SolveCrossPointOf3DLineAnd2DHorizontalLine(depressionLeftLine, ySegmentHeight2);
                    break;
            }
        }

        /// <summary>
        /// Adds the fold limits to the base result. Any depression outside [−16, 16], or any crease
        /// height outside [1/24, 23/24], sets both flags false. In-range values leave the base
        /// verdict unchanged.
        /// </summary>
        public override ImprementableResult TestImplementable(
            ProjectorSetting projector,
            LimitterMode limitterMode,
            int geometricType,
            bool blendMapEditMode)
        {
            ImprementableResult testedData = base.TestImplementable(projector,
                                                                    limitterMode,
                                                                    geometricType,
                                                                    blendMapEditMode);

            if (depressionLeft < DEPRESSION_MINVALUE ||
                DEPRESSION_MAXVALUE < depressionLeft ||
                depressionVerticalProgressLeft < DEPRESSION_VERTICAL_PROGRESS_MIN ||
                DEPRESSION_VERTICAL_PROGRESS_MAX < depressionVerticalProgressLeft ||
                depressionRight < DEPRESSION_MINVALUE ||
                DEPRESSION_MAXVALUE < depressionRight ||
                depressionVerticalProgressRight < DEPRESSION_VERTICAL_PROGRESS_MIN ||
                DEPRESSION_VERTICAL_PROGRESS_MAX < depressionVerticalProgressRight)
            {
                testedData.bAllPolygonIsValidPositionAndDirection = false;
                testedData.bImprementableByIdealScaler = false;
            }

            return testedData;
        }

        /// <summary>
        /// In four-point mode, corners map to mesh corners and crease ends 4 and 5 map to the first
        /// or last column at the crease row. That row uses the same centre-column rounding as
        /// CalculateRawMesh3D, so crease 0.3 with NumOfVerticalMesh 9 gives row 2. Mesh mode reads
        /// vertexIndex row-major: with NumOfHorizontalMesh 10, index 23 is column 3, row 2. Any
        /// other index or mode yields (0, 0).
        /// </summary>
        public override void ConvertMouseGrabbedHardPointToMeshHVIndex(
            int vertexIndex,
            EditMode hardPointMode,
            out int horizontalIndex,
            out int verticalIndex)
        {
            switch (hardPointMode)
            {
                case EditMode.FourPoint:
                {
                    double centerDepressionLeftAndRight = Common.Lerp(depressionLeft, depressionRight, 0.5);
                    double centerDistanceToTopLeftAndRight = Common.Lerp(depressionVerticalProgressLeft, depressionVerticalProgressRight, 0.5);
                    double centerUpperLength = Math.Sqrt(Math.Pow(centerDistanceToTopLeftAndRight, 2.0) + Math.Pow(centerDepressionLeftAndRight / 2.0, 2.0));
                    double centerLowerLength = Math.Sqrt(Math.Pow(1.0 - centerDistanceToTopLeftAndRight, 2.0) + Math.Pow(centerDepressionLeftAndRight / 2.0, 2.0));
            
                    double centerUpperLength_centerLowerLength_total = centerUpperLength + centerLowerLength;
                    double upperLengthRate = centerUpperLength / centerUpperLength_centerLowerLength_total;
                    int upperLengthRateInt = (int)Math.Round(upperLengthRate * ((double)NumOfVerticalMesh - 1.0));


                    switch (vertexIndex)
                    {
                        case 0:
                            horizontalIndex = 0;
                            verticalIndex = 0;
                            break;

                        case 1:
                            horizontalIndex = NumOfHorizontalMesh - 1;
                            verticalIndex = 0;
                            break;

                        case 2:
                            horizontalIndex = 0;
                            verticalIndex = NumOfVerticalMesh - 1;
                            break;

                        case 3:
                            horizontalIndex = NumOfHorizontalMesh - 1;
                            verticalIndex = NumOfVerticalMesh - 1;
                            break;

                        case 4:
                            horizontalIndex = 0;
                            verticalIndex = upperLengthRateInt;
                            break;

                        case 5:
                            horizontalIndex = NumOfHorizontalMesh - 1;
                            verticalIndex = upperLengthRateInt;
                            break;

                        default:
                            horizontalIndex = 0;
                            verticalIndex = 0;
                            break;
                    }

                    break;
                }

                case EditMode.Mesh:
                {
                    horizontalIndex = vertexIndex % NumOfHorizontalMesh;
                    verticalIndex = vertexIndex / NumOfHorizontalMesh;
                    break;
                }

                default:
                {
                    horizontalIndex = 0;
                    verticalIndex = 0;
                    break;
                }
            }
        }

        /// <summary>
        /// Steps keyboard focus through the six hard points. Right uses next =
        /// rightIncrementTable[current + 1], giving 0, 1, 4, 5, 2, 3 and then −1; Down does the
        /// same with its table, giving 0, 4, 2, 1, 5, 3. Left and Up invert this by finding i where
        /// table[i] equals the current index and taking i − 1. With nothing selected, Right and
        /// Down start at table[0] = 0, while Left and Up search for −1, find it at i = 4, and start
        /// at 3.
        /// </summary>
        public override void KeyBoardGrabbedHardPointIndexIncrementAtFourPointMode(
            ref HardPointIndex currentHardPointIndex,
            ref HardPointIndex desiredHardPointIndex,
            eIncrementDirection direction)
        {
            // desiredHardPointIndex must refer to an object on entry. The screen index carries
            // over, or is 0 when nothing is selected, and the vertex index starts at −1 so an
            // unmatched direction ends as null below.
            desiredHardPointIndex.ScreenIndex = ((currentHardPointIndex == null) ? 0 : currentHardPointIndex.ScreenIndex);
            desiredHardPointIndex.VertexIndex = -1;
            desiredHardPointIndex.Distance = 0.0;

            NumOfHardPointsGet(EditMode.FourPoint);
            // Entry 4 is −1 because 3 is last in both orders. The current VertexIndex is expected
            // to be within 0..5, so current + 1 stays inside these seven-entry tables.
            int[] rightIncrementTable = { 0, 1, 4, 3, -1, 5, 2 };
            int[] downIncrementTable = { 0, 4, 5, 1, -1, 2, 3 };

            if (direction == eIncrementDirection.Right)
            {
                if (currentHardPointIndex == null)
                {
                    desiredHardPointIndex.VertexIndex = rightIncrementTable[0];
                }
                else if (desiredHardPointIndex.VertexIndex < rightIncrementTable.Length)
                {
                    desiredHardPointIndex.VertexIndex = rightIncrementTable[currentHardPointIndex.VertexIndex + 1];
                }
            }

            else if (direction == eIncrementDirection.Left)
            {
                for (int i = 0; i < rightIncrementTable.Length; ++i)
                {
                    if (rightIncrementTable[i] == ((currentHardPointIndex == null) ? -1 : currentHardPointIndex.VertexIndex))
                    {
                        desiredHardPointIndex.VertexIndex = i - 1;
                    }
                }
            }

            else if (direction == eIncrementDirection.Up)
            {
                for (int i = 0; i < downIncrementTable.Length; ++i)
                {
                    if (downIncrementTable[i] == ((currentHardPointIndex == null) ? -1 : currentHardPointIndex.VertexIndex))
                    {
                        desiredHardPointIndex.VertexIndex = i - 1;
                    }
                }
            }

            else if (direction == eIncrementDirection.Down)
            {
                if (currentHardPointIndex == null)
                {
                    desiredHardPointIndex.VertexIndex = downIncrementTable[0];
                }
                else if (desiredHardPointIndex.VertexIndex < downIncrementTable.Length)
                {
                    desiredHardPointIndex.VertexIndex = downIncrementTable[currentHardPointIndex.VertexIndex + 1];
                }
            }

            // Reaching −1 (past 3 going Right or Down, before 0 going Left or Up) clears the
            // selection by setting the ref argument to null.
            if (desiredHardPointIndex.VertexIndex == -1)
            {
                desiredHardPointIndex = null;
            }
        }
    }    
}
