/*
 * Models a projection screen whose surface can bow in two directions at once: depressionTopBottom
 * curves it across its width and depressionLeftRight curves it down its height. CalculateRawMesh3D
 * picks a flat, single-curve or torus-like builder from which depressions are non-zero, and the
 * builder fills each mesh vertex from its H/V progress values. In four-point mode four extra
 * handles (indices 4 to 7) sit at the edge midpoints, pushed along deep axes from
 * CalculateDeepAxises. Dragging one of them maps the pointer back to a depression, which is then
 * clamped by limiter mode. The two depressions are the shared state that the builders, handle
 * methods and segment methods all read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace WarpMapMaker2
{
    /// <summary>
    /// Screen subtype whose surface is set by two depression values, one per curve direction. The
    /// corners, edges, unit vectors and mesh sizes used here all come from the Screen base.
    /// </summary>
    public class ToricScreen : Screen
    {
        /// <summary>
        /// Four-point-mode indices of the four edge-midpoint handles. Indices 0 to 3 are the
        /// corners, which ConvertMouseGrabbedHardPointToMeshHVIndex maps to top-left, top-right,
        /// bottom-left and bottom-right.
        /// </summary>
        private const int HP_TOP_DEPRESSION = 4;
        private const int HP_BOTTOM_DEPRESSION = 5;
        private const int HP_LEFT_DEPRESSION = 6;
        private const int HP_RIGHT_DEPRESSION = 7;

        /// <summary>
        /// Signed depression of the curve that runs down the screen height, with the vertical edge
        /// as its chord. It is converted to a segment height before any geometry uses it. Its sign
        /// picks the side along DeepUnit3D and also sets the reverse flag for the angle
        /// interpolation.
        /// </summary>
        private double depressionLeftRight;
        /// <summary>
        /// Signed depression of the curve across the screen width, with the horizontal edge as its
        /// chord. The top and bottom midpoint handles both edit this one value, so they move
        /// together.
        /// </summary>
        private double depressionTopBottom;

        /// <summary>
        /// Leaves both depressions at their default of 0 and builds no mesh. MakeClone uses it, and
        /// CopyTo supplies the state afterwards.
        /// </summary>
        public ToricScreen()
            : base()
        {
        }

        /// <summary>
        /// Both depressions are zeroed before CalculateResultMesh3D, so the first mesh is built
        /// from the flat state.
        /// </summary>
        public ToricScreen(ProjectorSetting projector)
            : base(projector)
        {
            this.depressionLeftRight = 0.0;
            this.depressionTopBottom = 0.0;
            CalculateResultMesh3D();
        }

        /// <summary>
        /// The base state is copied first, then the two depressions. The cast throws
        /// InvalidCastException if the destination is not a ToricScreen.
        /// </summary>
        public override void CopyTo(Screen screenDestinateRef)
        {
            base.CopyTo(screenDestinateRef);
            ToricScreen screenDestinate = (ToricScreen)screenDestinateRef;
            screenDestinate.depressionLeftRight = this.depressionLeftRight;
            screenDestinate.depressionTopBottom = this.depressionTopBottom;
        }

        /// <summary>
        /// Creates an empty instance through the parameterless constructor and fills it with
        /// CopyTo, so the clone carries both depressions.
        /// </summary>
        public override Screen MakeClone()
        {
            Screen dest = new ToricScreen();
            this.CopyTo(dest);
            return dest;
        }

        public override eScreenType ScreenType
        {
            get { return eScreenType.ToricScreen; }
        }

        public double DepressionLeftRight
        {
            get { return this.depressionLeftRight; }
            set { this.depressionLeftRight = value; }
        }

        public double DepressionTopBottom
        {
            get { return this.depressionTopBottom; }
            set { this.depressionTopBottom = value; }
        }

        /// <summary>
        /// The left-right curve bends along the screen height, so its chord is the vertical edge.
        /// Likewise, the top-bottom chord below is the horizontal edge.
        /// </summary>
        private double ChordLengthLeftRight
        {
            get { return VertEdge3D.Length; }
        }

        private double ChordLengthTopBottom
        {
            get { return HorzEdge3D.Length; }
        }

        /// <summary>
        /// With both depressions back at 0, the next mesh build takes the flat branch of
        /// CalculateRawMesh3D.
        /// </summary>
        public override void ResetAdditionalHardPoints()
        {
            depressionLeftRight = 0;
            depressionTopBottom = 0;
        }

        /// <summary>
        /// Uses exact zero tests, while CalculateRawMesh3D treats anything within 1e-06 as flat. A
        /// depression of 1e-07 therefore renders flat yet is reported as not initial.
        /// </summary>
        public override bool IsAdditionalHardPointsIsInitial()
        {
            if (depressionLeftRight == 0 && depressionTopBottom == 0) return true;
            return false;
        }

        /// <summary>
        /// Moves each depression 0.1 toward zero without overshooting. For example, 0.25 becomes
        /// 0.15, then 0.05, then 0, and -0.05 becomes 0 through Math.Min(0, 0.05). A value already
        /// at 0 falls into the else branch and stays 0.
        /// </summary>
        public override void ReduceDepressionOfAdditionalHardPoints()
        {
            if (depressionLeftRight > 0) depressionLeftRight = Math.Max(0, depressionLeftRight - 0.1);
            else depressionLeftRight = Math.Min(0, depressionLeftRight + 0.1);
            if (depressionTopBottom > 0) depressionTopBottom = Math.Max(0, depressionTopBottom - 0.1);
            else depressionTopBottom = Math.Min(0, depressionTopBottom + 0.1);
        }

        /// <summary>
        /// Chooses a builder from which depressions exceed 1e-06 in magnitude. Neither gives the
        /// flat plane, top-bottom alone gives the vertical-cylinder builder, left-right alone gives
        /// the horizontal-cylinder one, and both give the toric one. For example,
        /// depressionLeftRight 0 with depressionTopBottom 0.3 takes the second branch. Near-zero
        /// values never reach the radius calculations.
        /// </summary>
        override public void CalculateRawMesh3D(Mesh3D rawMesh3D)
        {
            if (Math.Abs(depressionLeftRight) <= 1e-06 && Math.Abs(depressionTopBottom) <= 1e-06) CalculateRawMesh3DFlat(rawMesh3D);
            else if (Math.Abs(depressionLeftRight) <= 1e-06 && Math.Abs(depressionTopBottom) > 1e-06) CalculateRawMesh3DVerticalCylindrical(rawMesh3D);
            else if (Math.Abs(depressionLeftRight) > 1e-06 && Math.Abs(depressionTopBottom) <= 1e-06) CalculateRawMesh3DHorizontalCylindrical(rawMesh3D);
            else CalculateRawMesh3DToric(rawMesh3D);
        }

        /// <summary>
        /// Places each vertex on the flat quad at TopLeftVertex3D plus H of the horizontal edge
        /// plus V of the vertical edge, so H=0.5, V=0.5 lands on the screen centre. Each parallel
        /// iteration writes only its own slot of Mesh.
        /// </summary>
        private void CalculateRawMesh3DFlat(Mesh3D rawMesh3D)
        {
            int numVertices = rawMesh3D.Mesh.Length;
            Parallel.For(0, numVertices, vertexIndex =>
            {
                rawMesh3D.Mesh[vertexIndex] = this.TopLeftVertex3D + rawMesh3D.MeshProgresses[vertexIndex].H * HorzEdge3D + rawMesh3D.MeshProgresses[vertexIndex].V * VertEdge3D;  // position3DRef
            });
        }

        /// <summary>
        /// Bends the screen along its height only. The arc lies in the plane of VertUnit3D and
        /// DeepUnit3D, and H slides it straight across the width.
        /// </summary>
        private void CalculateRawMesh3DHorizontalCylindrical(Mesh3D rawMesh3D)
        {
            // The depression becomes a segment height over the vertical chord, then a signed
            // radius. The circle centre sits on the deep axis through the left-edge midpoint, at
            // segment height plus radius. Starting from CenterLeftPoint3D lets the later
            // H*HorzEdge3D term span the full width from the left edge.
            double depressionLengthLeftRight = Screen.ConvertDepressionToSegmentHeight(depressionLeftRight, this.ChordLengthLeftRight);
            double radiusLengthLeftRight = Screen.CalculateRadiusFromChordAndSegmentHeight(this.ChordLengthLeftRight, depressionLengthLeftRight);
            double radiusLengthAbsLeftRight = Math.Abs(radiusLengthLeftRight);
            Point3D centerOfCircle3DLeftRight = CenterLeftPoint3D + (depressionLengthLeftRight + radiusLengthLeftRight) * DeepUnit3D;
            // End angles of the chord as seen from the circle centre: plus or minus half the chord
            // length, against the screen centre's offset from the circle centre projected on
            // DeepUnit3D.
            double angleVertSt = Math.Atan2(-this.VertEdge3D.Length / 2.0, Vector3D.DotProduct((this.CenterPoint3D - centerOfCircle3DLeftRight), this.DeepUnit3D));
            double angleVertEd = Math.Atan2(this.VertEdge3D.Length / 2.0, Vector3D.DotProduct((this.CenterPoint3D - centerOfCircle3DLeftRight), this.DeepUnit3D));
            int numVertices = rawMesh3D.Mesh.Length;
            // A positive depression reverses the interpolation direction passed to
            // Common.SlerpRadian2.
            bool reveseSlerp = (depressionLeftRight > 0) ? true : false;
            Parallel.For(0, numVertices, vertexIndex =>
            {
                // V turns into an angle between the two end angles. The vertex is the circle
                // centre, plus H along the width, plus the absolute radius rotated by that angle
                // in the vertical-deep plane.
                double v = Common.SlerpRadian2(angleVertSt, angleVertEd, rawMesh3D.MeshProgresses[vertexIndex].V, reveseSlerp);
                rawMesh3D.Mesh[vertexIndex] =
                    centerOfCircle3DLeftRight +
                    rawMesh3D.MeshProgresses[vertexIndex].H * HorzEdge3D +
                    radiusLengthAbsLeftRight * (Math.Sin(v) * VertUnit3D + Math.Cos(v) * DeepUnit3D); // position3DRef
            }
            );
        }

        /// <summary>
        /// Mirrors the horizontal case with the axes swapped: the curve spans the horizontal edge
        /// and V slides the arc down the height. The circle centre is built from the top-edge
        /// midpoint, so adding V*VertEdge3D starts at the top row.
        /// </summary>
        private void CalculateRawMesh3DVerticalCylindrical(Mesh3D rawMesh3D)
        {
            //topBottom
            double chordLengthTopBottom = this.HorzEdge3D.Length;
            double depressionLengthTopBottom = Screen.ConvertDepressionToSegmentHeight(depressionTopBottom, chordLengthTopBottom);
            double radiusLengthTopBottom = Screen.CalculateRadiusFromChordAndSegmentHeight(chordLengthTopBottom, depressionLengthTopBottom);
            double radiusLengthAbsTopBottom = Math.Abs(radiusLengthTopBottom);
            Point3D centerTopLinePoint3D = TopLeftVertex3D + HorzEdge3D / 2.0;
            Point3D centerScreenPoint3D = TopLeftVertex3D + HorzEdge3D / 2.0 + VertEdge3D / 2.0;
            Point3D centerOfCircle3D = centerTopLinePoint3D + (depressionLengthTopBottom + radiusLengthTopBottom) * DeepUnit3D;
            // End angles of the horizontal chord, measured from the circle centre against the
            // screen centre's offset along DeepUnit3D.
            double angleHorzSt = Math.Atan2(-HorzEdge3D.Length / 2.0, Vector3D.DotProduct((centerScreenPoint3D - centerOfCircle3D), DeepUnit3D));
            double angleHorzEd = Math.Atan2(HorzEdge3D.Length / 2.0, Vector3D.DotProduct((centerScreenPoint3D - centerOfCircle3D), DeepUnit3D));

            bool reveseSlerp = (depressionTopBottom > 0) ? true : false;

            Parallel.For(0, rawMesh3D.Mesh.Length, vertexIndex =>
            {
                double h = rawMesh3D.MeshProgresses[vertexIndex].H;
                double v = rawMesh3D.MeshProgresses[vertexIndex].V;
                // H picks the angle across the width; its sine goes along HorzUnit3D and its
                // cosine along DeepUnit3D.
                double angleHorz = Common.SlerpRadian2(angleHorzSt, angleHorzEd, h, reveseSlerp);
                rawMesh3D.Mesh[vertexIndex] =
                    centerOfCircle3D +
                    v * VertEdge3D +
                    radiusLengthAbsTopBottom * (Math.Sin(angleHorz) * HorzUnit3D + Math.Cos(angleHorz) * DeepUnit3D);  // position3DRef
            });
        }

        /// <summary>
        /// Builds a torus-like patch. The top-bottom curve is swept across the width first, and at
        /// each point on it the left-right curve is laid out in a plane turned to follow the local
        /// deep direction. Both depressions go through the same segment-height and signed-radius
        /// conversion as in the cylinder builders.
        /// </summary>
        private void CalculateRawMesh3DToric(Mesh3D rawMesh3D)
        {
            //get segmentheight and radius
            double chordLengthTopBottom = HorzEdge3D.Length;
            double segmentHeightTopBottom = Screen.ConvertDepressionToSegmentHeight(depressionTopBottom, chordLengthTopBottom);
            double radiusLengthTopBottom = Screen.CalculateRadiusFromChordAndSegmentHeight(chordLengthTopBottom, segmentHeightTopBottom);
            double radiusLengthAbsTopBottom = Math.Abs(radiusLengthTopBottom);
            double chordLengthLeftRight = VertEdge3D.Length;
            double segmentHeightLeftRight = Screen.ConvertDepressionToSegmentHeight(depressionLeftRight, chordLengthLeftRight);
            double radiusLengthLeftRight = Screen.CalculateRadiusFromChordAndSegmentHeight(chordLengthLeftRight, segmentHeightLeftRight);
            double radiusLengthAbsLeftRight = Math.Abs(radiusLengthLeftRight);

            //apply caluculation base Rotation algorithm
            // 左右カーブの方が回転の基準なので、左右カーブの RADIUS_LEFTRIGHT を基準に
            // 上下カーブによるズラシの回転平面を決定する。

            Point3D centerOfScreen = TopLeftVertex3D + HorzEdge3D / 2.0 + VertEdge3D / 2.0;

            // (1)左右の回転を求める
            //   t(1) : 回転前の HardPoint から左右回転中心点から伸びるベクトルと左右のカーブの深さ方向の単位ベクトルの間にできる角度
            //   t(2) : 回転後の HardPoint から左右回転中心点から伸びるベクトルと左右のカーブの深さ方向の単位ベクトルの間にできる角度
            Point3D centerOfTorus3D = centerOfScreen + (segmentHeightTopBottom + radiusLengthTopBottom) * DeepUnit3D;  //トーラスの中心
            // End angles of the width curve seen from the torus centre. Because that centre lies
            // on the deep axis through the screen centre, the second Atan2 argument is the negated
            // offset of segment height plus radius.
            double angleHorzSt = Math.Atan2(-HorzEdge3D.Length / 2.0, Vector3D.DotProduct((centerOfScreen - centerOfTorus3D), DeepUnit3D));
            double angleHorzEd = Math.Atan2(HorzEdge3D.Length / 2.0, Vector3D.DotProduct((centerOfScreen - centerOfTorus3D), DeepUnit3D));

            // Centre of the left-right circle, used only to get the vertical end angles. The
            // per-vertex positions rebuild this offset along the rotated deep direction instead.
            Point3D centerOfCircleClosedRadius = centerOfScreen + (segmentHeightLeftRight + radiusLengthLeftRight) * DeepUnit3D; //コイルの円の中心
            double angleVertSt = Math.Atan2(-VertEdge3D.Length / 2.0, Vector3D.DotProduct((centerOfScreen - centerOfCircleClosedRadius), DeepUnit3D));
            double angleVertEd = Math.Atan2(VertEdge3D.Length / 2.0, Vector3D.DotProduct((centerOfScreen - centerOfCircleClosedRadius), DeepUnit3D));

            // As in the cylinder builders, each positive depression reverses its own
            // interpolation.
            bool reveseSlerpHorz = (depressionTopBottom > 0) ? true : false;
            bool reveseSlerpVert = (depressionLeftRight > 0) ? true : false;

            Parallel.For(0, rawMesh3D.Mesh.Length, vertexIndex =>
            {
                double h = rawMesh3D.MeshProgresses[vertexIndex].H;
                double v = rawMesh3D.MeshProgresses[vertexIndex].V;
                double angleHorz = Common.SlerpRadian2(angleHorzSt, angleHorzEd, h, reveseSlerpHorz);
                double angleVert = Common.SlerpRadian2(angleVertSt, angleVertEd, v, reveseSlerpVert);
                double sinHorz = Math.Sin(angleHorz);
                double cosHorz = Math.Cos(angleHorz);
                // Math.Sign(segment height plus radius) multiplies only the deep component. If
                // that sum is exactly 0, the sign is 0 and deepUnitNew keeps only its HorzUnit3D
                // part. CalculateDeepAxises uses the same expression with the end angles, so the
                // side handles move along the directions of the mesh's left and right edges.
                Vector3D deepUnitNew = -(sinHorz * HorzUnit3D + cosHorz * Math.Sign(segmentHeightTopBottom + radiusLengthTopBottom) * DeepUnit3D);  //左右の回転により元の深さの単位ベクトルが回転後ベクトルになる
                rawMesh3D.Mesh[vertexIndex] =                                                                                                          // position3DRef
                    (centerOfTorus3D + radiusLengthAbsTopBottom * (sinHorz * HorzUnit3D + cosHorz * DeepUnit3D)) +                                    //トーラス面になる
                    (segmentHeightLeftRight + radiusLengthLeftRight) * deepUnitNew +                                                                   //コイルを上下回転させた分を移動させ位置を決める
                    radiusLengthAbsLeftRight * (Math.Sin(angleVert) * VertUnit3D + Math.Cos(angleVert) * deepUnitNew);                                 //コイルにメッシュを張る
            });
        }


        /// <summary>
        /// Gives the directions along which the depression handles move. Top and bottom use
        /// DeepUnit3D. Left and right use the deep axis rotated to the start and end angles of the
        /// top-bottom curve, matching how CalculateRawMesh3DToric turns deepUnitNew at the curve's
        /// two ends.
        /// </summary>
        private void CalculateDeepAxises(out Vector3D deepAxis3DTopBottom, out Vector3D deepAxis3DLeft, out Vector3D deepAxis3DRight)
        {
            //topBottom

            deepAxis3DTopBottom = DeepUnit3D;
            double depressionLengthTopBottom = Screen.ConvertDepressionToSegmentHeight(depressionTopBottom, ChordLengthTopBottom);
            // Tests for exact zero, unlike the 1e-06 tolerance in CalculateRawMesh3D. A flat width
            // curve leaves all three axes equal to DeepUnit3D.
            if (depressionTopBottom != 0.0)
            {
                double radiusLengthTopBottom = Screen.CalculateRadiusFromChordAndSegmentHeight(ChordLengthTopBottom, depressionLengthTopBottom);
                Point3D centerOfCircleTopBottom = CenterPoint3D + (depressionLengthTopBottom + radiusLengthTopBottom) * deepAxis3DTopBottom;
                double angleHorzSt = Math.Atan2(-HorzEdge3D.Length / 2.0, Vector3D.DotProduct((CenterPoint3D - centerOfCircleTopBottom), deepAxis3DTopBottom));
                double angleHorzEd = Math.Atan2(HorzEdge3D.Length / 2.0, Vector3D.DotProduct((CenterPoint3D - centerOfCircleTopBottom), deepAxis3DTopBottom));

                Vector3D rotAxisLeft = -(Math.Sin(angleHorzSt) * HorzUnit3D + Math.Cos(angleHorzSt) * Math.Sign(depressionLengthTopBottom + radiusLengthTopBottom) * deepAxis3DTopBottom);
                Vector3D rotAxisRight = -(Math.Sin(angleHorzEd) * HorzUnit3D + Math.Cos(angleHorzEd) * Math.Sign(depressionLengthTopBottom + radiusLengthTopBottom) * deepAxis3DTopBottom);

                deepAxis3DLeft = rotAxisLeft;
                deepAxis3DRight = rotAxisRight;
            }
            else
            {
                deepAxis3DLeft = deepAxis3DTopBottom;
                deepAxis3DRight = deepAxis3DTopBottom;
            }
        } //CalculateDeepAxises

        /// <summary>
        /// Four base corners plus the four edge-midpoint depression handles.
        /// </summary>
        public override int NumOfHardPointsAtFourPointMode()
        {
            return 8;
        }

        /// <summary>
        /// The base fills the corner points first, and this override then writes indices 4 to 7, so
        /// point3DsRef must hold at least eight entries.
        /// </summary>
        protected override void CurrentHardPoints3DGetAtFourPointMode(ref Point3D[] point3DsRef)
        {
            base.CurrentHardPoints3DGetAtFourPointMode(ref point3DsRef);

            Vector3D deepAxis3DTopBottom;
            Vector3D deepAxis3DLeft;
            Vector3D deepAxis3DRight;
            CalculateDeepAxises(out deepAxis3DTopBottom, out deepAxis3DLeft, out deepAxis3DRight);

            double depressionLengthTopBottom = Screen.ConvertDepressionToSegmentHeight(depressionTopBottom, ChordLengthTopBottom);
            double depressionLengthLeftRight = Screen.ConvertDepressionToSegmentHeight(depressionLeftRight, this.ChordLengthLeftRight);
            // Each handle sits at its edge midpoint, moved by the segment height along its axis.
            // Top and bottom share the top-bottom vector, while left and right use the same length
            // on their own rotated axes.
            Vector3D depthVectorTopBottom = depressionLengthTopBottom * deepAxis3DTopBottom;
            Vector3D depthVectorLeft = depressionLengthLeftRight * deepAxis3DLeft;
            Vector3D depthVectorRight = depressionLengthLeftRight * deepAxis3DRight;

            Point3D hardPoint3DOfTopCurvePoint = TopCenterPoint3D + depthVectorTopBottom;
            Point3D hardPoint3DOfBottomCurvePoint = BottomCenterPoint3D + depthVectorTopBottom;
            Point3D hardPoint3DOfCenterLeftPoint = CenterLeftPoint3D + depthVectorLeft;
            Point3D hardPoint3DOfCenterRightPoint = CenterRightPoint3D + depthVectorRight;

            point3DsRef[4] = hardPoint3DOfTopCurvePoint;
            point3DsRef[5] = hardPoint3DOfBottomCurvePoint;
            point3DsRef[6] = hardPoint3DOfCenterLeftPoint;
            point3DsRef[7] = hardPoint3DOfCenterRightPoint;
        }

        /// <summary>
        /// Only the four depression handles are constrained to a line, one segment each; corners
        /// and unknown indices report 0.
        /// </summary>
        public override int NumOfLineSegmentsAtFourPointModeGet(int vertexIndex)
        {
            int num = 0;
            switch (vertexIndex)
            {
                case HP_TOP_DEPRESSION: num = 1; break;
                case HP_BOTTOM_DEPRESSION: num = 1; break;
                case HP_LEFT_DEPRESSION: num = 1; break;
                case HP_RIGHT_DEPRESSION: num = 1; break;
            }
            return num;
        }

        /// <summary>
        /// For a depression handle, writes into slot 0 the segment that handle may travel. The
        /// segment runs from the edge midpoint along the handle's deep axis, between the limits
        /// CalculateMinMaxDepression derives from the chord and limiter mode. Other indices leave
        /// the array untouched.
        /// </summary>
        public override void CurrentLineSegments3DAtFourPointModeGet(int vertexIndex, LimitterMode limitterMode, ref LineSegment3D[] linesegment3DsRef)
        {
            Vector3D deepAxis3DTopBottom;
            Vector3D deepAxis3DLeft;
            Vector3D deepAxis3DRight;
            CalculateDeepAxises(out deepAxis3DTopBottom, out deepAxis3DLeft, out deepAxis3DRight);

            switch (vertexIndex)
            {
                case HP_TOP_DEPRESSION:
                    {
                        Point3D basePoint3D = TopCenterPoint3D;
                        Vector3D depthVector3D = deepAxis3DTopBottom;
                        double chordLenght = ChordLengthTopBottom;
                        double depMin;
                        double depMax;
                        Screen.CalculateMinMaxDepression(basePoint3D, depthVector3D, chordLenght, out depMin, out depMax, limitterMode);
                        linesegment3DsRef[0] = new LineSegment3D(basePoint3D + depthVector3D * depMin,
                                                                 basePoint3D + depthVector3D * depMax);
                    }
                    break;

                case HP_BOTTOM_DEPRESSION:
                    {
                        Point3D basePoint3D = BottomCenterPoint3D;
                        Vector3D depthVector3D = deepAxis3DTopBottom;
                        double chordLenght = ChordLengthTopBottom;
                        double depMin;
                        double depMax;
                        Screen.CalculateMinMaxDepression(basePoint3D, depthVector3D, chordLenght, out depMin, out depMax, limitterMode);
                        linesegment3DsRef[0] = new LineSegment3D(basePoint3D + depthVector3D * depMin,
                                                                 basePoint3D + depthVector3D * depMax);
                    }
                    break;

                case HP_LEFT_DEPRESSION:
                    {
                        Point3D basePoint3D = CenterLeftPoint3D;
                        Vector3D depthVector3D = deepAxis3DLeft;
                        double chordLenght = ChordLengthLeftRight;
                        double depMin;
                        double depMax;
                        Screen.CalculateMinMaxDepression(basePoint3D, depthVector3D, chordLenght, out depMin, out depMax, limitterMode);
                        linesegment3DsRef[0] = new LineSegment3D(basePoint3D + depthVector3D * depMin,
                                                                 basePoint3D + depthVector3D * depMax);
                    }
                    break;

                case HP_RIGHT_DEPRESSION:
                    {
                        Point3D basePoint3D = CenterRightPoint3D;
                        Vector3D depthVector3D = deepAxis3DRight;
                        double chordLenght = ChordLengthLeftRight;
                        double depMin;
                        double depMax;
                        Screen.CalculateMinMaxDepression(basePoint3D, depthVector3D, chordLenght, out depMin, out depMax, limitterMode);
                        linesegment3DsRef[0] = new LineSegment3D(basePoint3D + depthVector3D * depMin,
                                                                 basePoint3D + depthVector3D * depMax);
                    }
                    break;

            }
        }

        /// <summary>
        /// The base handling of the dragged point runs first. The deep axes are computed after it,
        /// so they use whatever corner geometry it leaves.
        /// </summary>
        protected override void DesiredHardPoints2DSetAt4PointMode(int vertexIndex, Point2D hardPoint2D, ManipulatorBase manupulator, LimitterMode limitterMode)
        {
            base.DesiredHardPoints2DSetAt4PointMode(vertexIndex, hardPoint2D, manupulator, limitterMode);

            Vector3D deepAxis3DTopBottom;
            Vector3D deepAxis3DLeft;
            Vector3D deepAxis3DRight;
            CalculateDeepAxises(out deepAxis3DTopBottom, out deepAxis3DLeft, out deepAxis3DRight);
            double distMin;
            double distMax;

            switch (vertexIndex)
            {
                // The pointer is matched to a distance along the handle's line, within
                // distMin..distMax. That distance is a segment height and is turned back into a
                // depression over the same chord. Top and bottom both write depressionTopBottom.
                case HP_TOP_DEPRESSION:
                    {
                        Point3D targetPoint3D = TopCenterPoint3D;
                        Vector3D depthVector = deepAxis3DTopBottom;
                        double chordLenght = ChordLengthTopBottom;
                        Screen.CalculateMinMaxDepression(targetPoint3D, depthVector, chordLenght, out distMin, out distMax, limitterMode);
                        double desiredDepression = Common.CalcNearestPointFromPoint2DToLine3D(hardPoint2D, targetPoint3D, depthVector, distMin, distMax);
                        this.depressionTopBottom = Screen.ConvertSegmentHeightToDepression(desiredDepression, chordLenght);
                    }
                    break;

                case HP_BOTTOM_DEPRESSION:
                    {
                        Point3D targetPoint3D = BottomCenterPoint3D;
                        Vector3D depthVector = deepAxis3DTopBottom;
                        double chordLenght = ChordLengthTopBottom;
                        Screen.CalculateMinMaxDepression(targetPoint3D, depthVector, chordLenght, out distMin, out distMax, limitterMode);
                        double desiredDepression = Common.CalcNearestPointFromPoint2DToLine3D(hardPoint2D, targetPoint3D, depthVector, distMin, distMax);
                        this.depressionTopBottom = Screen.ConvertSegmentHeightToDepression(desiredDepression, chordLenght);
                    }
                    break;

                // Left and right both write depressionLeftRight, each measured along its own
                // rotated axis.
                case HP_LEFT_DEPRESSION:
                    {
                        Point3D targetPoint3D = CenterLeftPoint3D;
                        Vector3D depthVector = deepAxis3DLeft;
                        double chordLenght = ChordLengthLeftRight;
                        Screen.CalculateMinMaxDepression(targetPoint3D, depthVector, chordLenght, out distMin, out distMax, limitterMode);
                        double desiredDepression = Common.CalcNearestPointFromPoint2DToLine3D(hardPoint2D, targetPoint3D, depthVector, distMin, distMax);
                        this.depressionLeftRight = Screen.ConvertSegmentHeightToDepression(desiredDepression, chordLenght);
                    }
                    break;

                case HP_RIGHT_DEPRESSION:
                    {
                        Point3D targetPoint3D = CenterRightPoint3D;
                        Vector3D depthVector = deepAxis3DRight;
                        double chordLenght = ChordLengthLeftRight;
                        Screen.CalculateMinMaxDepression(targetPoint3D, depthVector, chordLenght, out distMin, out distMax, limitterMode);
                        double desiredDepression = Common.CalcNearestPointFromPoint2DToLine3D(hardPoint2D, targetPoint3D, depthVector, distMin, distMax);
                        this.depressionLeftRight = Screen.ConvertSegmentHeightToDepression(desiredDepression, chordLenght);
                    }
                    break;
            }

            // A second clamp is applied by limiter mode. NoLimit is a pass-through, Geo keeps the
            // value strictly inside ±1, and Draviria keeps it strictly inside ±16.
            switch (vertexIndex)
            {
                // Top and bottom clamp the shared top-bottom value, and left and right clamp the
                // left-right value. A mode not listed here leaves the value as the projection gave
                // it.
                case HP_TOP_DEPRESSION:
                case HP_BOTTOM_DEPRESSION:
                    switch (limitterMode)
                    {
                        case LimitterMode.NoLimit: this.depressionTopBottom = Common.Clamp(depressionTopBottom, double.MinValue, double.MaxValue); break;
                        case LimitterMode.Geo: this.depressionTopBottom = Common.Clamp(depressionTopBottom, -0.999999, 0.999999); break;
                        case LimitterMode.Draviria: this.depressionTopBottom = Common.Clamp(depressionTopBottom, -15.999999, 15.999999); break;
                    }
                    break;
                case HP_LEFT_DEPRESSION:
                case HP_RIGHT_DEPRESSION:
                    switch (limitterMode)
                    {
                        case LimitterMode.NoLimit: this.depressionLeftRight = Common.Clamp(depressionLeftRight, double.MinValue, double.MaxValue); break;
                        case LimitterMode.Geo: this.depressionLeftRight = Common.Clamp(depressionLeftRight, -0.999999, 0.999999); break;
                        case LimitterMode.Draviria: this.depressionLeftRight = Common.Clamp(depressionLeftRight, -15.999999, 15.999999); break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Maps a grabbed handle to the mesh vertex it sits on. Midpoint handles use (count-1)/2
        /// with integer division: 9 columns give column 4, the exact centre, while 10 also give 4,
        /// just left of centre. In Mesh mode the index is row-major, so with 10 columns, index 23
        /// gives column 3, row 2.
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
                        case 6: horizontalIndex = 0; verticalIndex = (NumOfVerticalMesh - 1) / 2; break;
                        case 7: horizontalIndex = NumOfHorizontalMesh - 1; verticalIndex = (NumOfVerticalMesh - 1) / 2; break;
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
        /// Moves keyboard focus between four-point handles. The result starts on the current screen
        /// (0 when nothing is grabbed) with vertex -1. desiredHardPointIndex must be non-null on
        /// entry, since its fields are written before any check.
        /// </summary>
        public override void KeyBoardGrabbedHardPointIndexIncrementAtFourPointMode(ref HardPointIndex currentHardPointIndex, ref HardPointIndex desiredHardPointIndex, eIncrementDirection direction)
        {
            desiredHardPointIndex.ScreenIndex = (currentHardPointIndex == null) ? 0 : currentHardPointIndex.ScreenIndex;
            desiredHardPointIndex.VertexIndex = -1;
            desiredHardPointIndex.Distance = 0.0;

            int numVertexes = NumOfHardPointsGet(EditMode.FourPoint);

            // see the following
            //  0 -> 4 -> 6 -> 5 -x
            //  1 -> 3 -> 7
            //  2
            //
            //  0 -> 6 -> 7 -> 4 -x
            //  5 -> 1
            //  2 -> 3

            int[] orderOfRight = new int[] { 0, 4, 6, 5, -1, 1, 3, 7, 2 };
            // In both tables, -1 ends the first run; the entries after it list the remaining
            // handles as drawn in the sketch above.
            int[] orderOfDown = new int[] { 0, 6, 7, 4, -1, 5, 1, 2, 3 };

            if (direction == eIncrementDirection.Right)
            {
                // With nothing grabbed, both Right and Down start at the table's first entry,
                // handle 0.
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

            // A vertex of -1 means there is no handle to move to, and the caller gets a null
            // desiredHardPointIndex.
            if (desiredHardPointIndex.VertexIndex == -1) desiredHardPointIndex = null; // not movable point
        }

    }
}
