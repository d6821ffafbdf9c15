/*
 * Models a projection screen that is either a flat rectangle or a patch of a sphere, with one
 * signed depression value controlling curvature on top of the base Screen geometry.
 * CalculateRawMesh3D chooses the flat or spherical path by whether the magnitude of depression
 * exceeds 0.000001, and both paths fill every raw mesh vertex in parallel from its H and V
 * progress values. In four-point edit mode the screen has seven hard points: indices 0 to 3 map to
 * the mesh corners and 4 to 6 are center, top and bottom curvature handles, each given one line
 * segment along DeepUnit3D. Dragging a handle rewrites depression, which the next mesh calculation
 * reads, and keyboard navigation steps between hard points through fixed tab-order tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WarpMapMaker2
{
    public class SphericalScreen : Screen
    {
        /// <summary>
        /// Slots for the three curvature handles in the seven-entry hard point array, placed after
        /// the corner indices 0 to 3 that the switches below leave to the base class.
        /// </summary>
        private const int HP_CENTER_DEPRESSION = 4;
        private const int HP_TOP_DEPRESSION = 5;
        private const int HP_BOTTOM_DEPRESSION = 6;

        public SphericalScreen()
        : base()
        {

        }

        /// <summary>
        /// Depression is set before CalculateResultMesh3D because the mesh calculation reads it to
        /// choose the flat or spherical path.
        /// </summary>
        public SphericalScreen(ProjectorSetting projector)
        : base(projector)
        {
            this.depression = 0.0;
            this.CalculateResultMesh3D();
        }

        /// <summary>
        /// Throws InvalidCastException if the destination is not a SphericalScreen, since the cast
        /// after base.CopyTo is unchecked.
        /// </summary>
        public override void CopyTo(Screen screenDestinateRef)
        {
            base.CopyTo(screenDestinateRef);
            ((SphericalScreen)screenDestinateRef).depression = this.depression;

            return;
        }

        /// <summary>
        /// Builds an empty instance with the parameterless constructor and lets CopyTo fill in both
        /// base state and depression.
        /// </summary>
        public override Screen MakeClone()
        {
            Screen ret = new SphericalScreen();
            this.CopyTo(ret);

            return ret;
        }

        public override eScreenType ScreenType
        {
            get
            {
                return eScreenType.SphericalScreen;
            }
        }

        private double depression;
        /// <summary>
        /// The setter stores any value as given; clamping to the limiter range happens only when a
        /// curvature handle is dragged.
        /// </summary>
        public double Depression
        {
            get
            {
                return this.depression;
            }

            set
            {
                this.depression = value;
            }
        }

        /// <summary>
        /// Diagonal of the rectangle spanned by the two edges, e.g. edges of length 3 and 4 give 5;
        /// this is the chord passed to every depression, segment-height and radius conversion.
        /// </summary>
        private double ChordLength
        {
            get
            {
                return Math.Sqrt(this.HorzEdge3D.LengthSquared + this.VertEdge3D.LengthSquared);
            }
        }

        public override void ResetAdditionalHardPoints()
        {
            this.depression = 0;
            return;
        }

        /// <summary>
        /// Compares with exact zero, whereas CalculateRawMesh3D treats any magnitude up to 0.000001
        /// as flat, so a tiny nonzero depression renders flat yet is not reported as initial.
        /// </summary>
        public override bool IsAdditionalHardPointsIsInitial()
        {
            if (this.depression == 0)
                return true;

            return false;
        }

        /// <summary>
        /// Steps depression 0.1 toward zero without crossing it: 0.25 becomes 0.15, -0.05 becomes
        /// 0, and 0 stays 0.
        /// </summary>
        public override void ReduceDepressionOfAdditionalHardPoints()
        {
            if (this.depression > 0)
                this.depression = Math.Max(0, this.depression - 0.1);
            else
                this.depression = Math.Min(0, this.depression + 0.1);

            return;
        }

        public override void CalculateRawMesh3D(Mesh3D rawMesh3D)
        {
            if (Math.Abs(this.depression) > 0.000001)
                this.CalculateRawMesh3DSpherical(rawMesh3D);
            else
                this.CalculateRawMesh3DFlat(rawMesh3D);

            return;
        }

        /// <summary>
        /// Places each vertex on the plane of the rectangle as the top-left corner plus H times the
        /// horizontal edge plus V times the vertical edge, so H = V = 0.5 lands on the center.
        /// </summary>
        private void CalculateRawMesh3DFlat(Mesh3D rawMesh3D)
        {
            int vertexCount = rawMesh3D.Mesh.Length;

            // Each iteration writes only its own index of Mesh, so the parallel loop needs no
            // locking.
            System.Threading.Tasks.Parallel.For(0, vertexCount, delegate(int vertexIndex)
            {
                rawMesh3D.Mesh[vertexIndex] = this.topLeftVertex3D + rawMesh3D.MeshProgresses[vertexIndex].H * this.horzEdge3D
                                             + rawMesh3D.MeshProgresses[vertexIndex].V * this.vertEdge3D;
            });

            return;
        }

        /// <summary>
        /// Converts depression to a segment height and radius, puts the sphere center on the
        /// DeepUnit3D axis through CenterPoint3D, then maps each vertex's H and V progress to a
        /// pair of angles on that sphere.
        /// </summary>
        private void CalculateRawMesh3DSpherical(Mesh3D rawMesh3D)
        {
            double segmentHeight = Screen.ConvertDepressionToSegmentHeight(this.depression, this.ChordLength);
            double radius = Screen.CalculateRadiusFromChordAndSegmentHeight(this.ChordLength, segmentHeight);
            double radiusLengthAbs = Math.Abs(radius);

            // The sphere center sits segmentHeight + radius along DeepUnit3D from the screen
            // center; the sign of radius decides which side of the screen it lies on.
            Point3D centerOfSphere3D = this.CenterPoint3D + (segmentHeight + radius) * this.DeepUnit3D;

            // The horizontal angle span is measured from the sphere center, using half the
            // horizontal edge against the depth component of CenterPoint3D, so the left and right
            // edges get opposite angles.
            double angleHorzSt = Math.Atan2(-this.HorzEdge3D.Length / 2, Vector3D.DotProduct(this.CenterPoint3D - centerOfSphere3D, this.DeepUnit3D));
            double angleHorzEd = Math.Atan2(this.HorzEdge3D.Length / 2, Vector3D.DotProduct(this.CenterPoint3D - centerOfSphere3D, this.DeepUnit3D));
            // The vertical span uses the straight distance to CenterLeftPoint3D rather than a
            // depth component, so top and bottom get angles of equal size and opposite sign.
            double angleVertSt = Math.Atan2(-this.VertEdge3D.Length / 2, (this.CenterLeftPoint3D - centerOfSphere3D).Length);
            double angleVertEd = Math.Atan2(this.VertEdge3D.Length / 2, (this.CenterLeftPoint3D - centerOfSphere3D).Length);

            int vertexCount = rawMesh3D.Mesh.Length;

            System.Threading.Tasks.Parallel.For(0, vertexCount, delegate(int vertexIndex)
            {
                //現在のMeshのh,v値から球表面座標を算出
                double angleH = Common.SlerpRadian2(angleHorzSt, angleHorzEd, rawMesh3D.MeshProgresses[vertexIndex].H, this.depression > 0.0);
                // The final point uses a spherical-coordinate form: V tilts toward VertUnit3D and
                // H turns between HorzUnit3D and DeepUnit3D, scaled by the absolute radius so the
                // sign of radius never flips the direction.
                double angleV = Common.SlerpRadian(angleVertSt, angleVertEd, rawMesh3D.MeshProgresses[vertexIndex].V);

                rawMesh3D.Mesh[vertexIndex] = centerOfSphere3D + radiusLengthAbs * (Math.Sin(angleV) * this.VertUnit3D + Math.Cos(angleV) * (Math.Sin(angleH) * this.HorzUnit3D + Math.Cos(angleH) * this.DeepUnit3D));
            });

            return;
        }

        /// <summary>
        /// Four corner points plus the center, top and bottom curvature handles.
        /// </summary>
        public override int NumOfHardPointsAtFourPointMode()
        {
            return 7;
        }

        /// <summary>
        /// The array must hold at least seven entries because indices 4 to 6 are written after the
        /// base class fills its part.
        /// </summary>
        protected override void CurrentHardPoints3DGetAtFourPointMode(ref Point3D[] point3DsRef)
        {
            base.CurrentHardPoints3DGetAtFourPointMode(ref point3DsRef);

            double segmentHeight = Screen.ConvertDepressionToSegmentHeight(this.depression, this.ChordLength);
            Vector3D offsetVecSegment = segmentHeight * this.DeepUnit3D;

            double radius = Screen.CalculateRadiusFromChordAndSegmentHeight(this.ChordLength, segmentHeight);

            // Worked case: if segmentHeight + radius is -3 and half the horizontal edge is 4,
            // vecLengthFromV is 5, and a positive depression gives a top and bottom offset of 2
            // along DeepUnit3D.
            double segmentHeightFromV = segmentHeight + radius; //vertical方向での加算segmentHeight
            double vecLengthFromV = Math.Sqrt(Math.Pow(this.HorzEdge3D.Length / 2, 2) + Math.Pow(segmentHeightFromV, 2));
            double segmentHeightFromVAll = segmentHeightFromV + Math.Sign(this.depression) * vecLengthFromV;
            if (Math.Abs(this.depression) < 0.000001) //平面の場合はゼロベクトルにする
                segmentHeightFromVAll = 0;
            Vector3D offsetVecVerticalTotal = segmentHeightFromVAll * this.DeepUnit3D;

            //後ろに凹またはの頂点を出す滅茶苦茶なオフセットにしているので注意せよ
            Point3D centerPoint = this.CenterPoint3D + offsetVecSegment;
            Point3D topPoint = this.TopCenterPoint3D + offsetVecVerticalTotal;
            Point3D bottomPoint = this.BottomCenterPoint3D + offsetVecVerticalTotal;

            // The center handle sits at the segment height while the top and bottom handles share
            // the offset computed above.
            point3DsRef[HP_CENTER_DEPRESSION] = centerPoint;
            point3DsRef[HP_TOP_DEPRESSION] = topPoint;
            point3DsRef[HP_BOTTOM_DEPRESSION] = bottomPoint;

            return;
        }

        /// <summary>
        /// Only the three curvature handles are offered a constraint segment; corners and any
        /// unknown index get none.
        /// </summary>
        public override int NumOfLineSegmentsAtFourPointModeGet(int vertexIndex)
        {
            int ret = 0;

            switch (vertexIndex)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    break;

                case 4:
                case 5:
                case 6:
                    ret = 1;
                    break;

                default:
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Each handle's segment runs along DeepUnit3D from its base point, between the minimum and
        /// maximum offsets the limiter mode allows for the chord length; the caller's array must
        /// have room at index 0.
        /// </summary>
        public override void CurrentLineSegments3DAtFourPointModeGet(int vertexIndex, LimitterMode limitterMode, ref LineSegment3D[] linesegment3DsRef)
        {
            double dDepLimitMin, dDepLimitMax;

            switch (vertexIndex)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    break;

                //*******spherical curtain hardpoint edit***********************
                //中央のdepression用ハンドル
                case HP_CENTER_DEPRESSION:
                    Point3D point3DCenter = this.CenterPoint3D;
                    Screen.CalculateMinMaxDepression(point3DCenter, this.DeepUnit3D, this.ChordLength, out dDepLimitMin, out dDepLimitMax, limitterMode);
                    linesegment3DsRef[0] = new LineSegment3D(point3DCenter + this.DeepUnit3D * dDepLimitMin, point3DCenter + this.DeepUnit3D * dDepLimitMax);
                    break;

                case HP_TOP_DEPRESSION:
                    Point3D point3DTop = this.TopCenterPoint3D;
                    Screen.CalculateMinMaxDepression(point3DTop, this.DeepUnit3D, this.ChordLength, out dDepLimitMin, out dDepLimitMax, limitterMode);
                    linesegment3DsRef[0] = new LineSegment3D(point3DTop + this.DeepUnit3D * dDepLimitMin, point3DTop + this.DeepUnit3D * dDepLimitMax);
                    break;

                case HP_BOTTOM_DEPRESSION:
                    Point3D point3DBottom = this.BottomCenterPoint3D;
                    Screen.CalculateMinMaxDepression(point3DBottom, this.DeepUnit3D, this.ChordLength, out dDepLimitMin, out dDepLimitMax, limitterMode);
                    linesegment3DsRef[0] = new LineSegment3D(point3DBottom + this.DeepUnit3D * dDepLimitMin, point3DBottom + this.DeepUnit3D * dDepLimitMax);
                    break;

                default:
                    break;
            }

            return;
        }

        /// <summary>
        /// The base class handles the corner indices first; for handles 4 to 6 the 2D mouse point
        /// is projected onto the handle's DeepUnit3D line and the resulting depth is turned into a
        /// new depression.
        /// </summary>
        protected override void DesiredHardPoints2DSetAt4PointMode(int vertexIndex, Point2D hardPoint2D, ManipulatorBase manupulator, LimitterMode limitterMode)
        {
            base.DesiredHardPoints2DSetAt4PointMode(vertexIndex, hardPoint2D, manupulator, limitterMode);

            double dDepLimitMin, dDepLimitMax;
            
            switch (vertexIndex)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    break;

                //*******spherical curtain hardpoint edit***********************
                //中央depression
                case HP_CENTER_DEPRESSION:
                    // The projected depth is treated directly as a segment height and converted to
                    // depression using ChordLength.
                    Screen.CalculateMinMaxDepression(this.CenterPoint3D, this.DeepUnit3D, this.ChordLength, out dDepLimitMin, out dDepLimitMax, limitterMode);
                    double segmentHeightCenterModified = Common.CalcNearestPointFromPoint2DToLine3D(hardPoint2D, this.CenterPoint3D, this.DeepUnit3D, dDepLimitMin, dDepLimitMax);
                    this.depression = Screen.ConvertSegmentHeightToDepression(segmentHeightCenterModified, this.ChordLength);
                    break;

                //上depression 三角形が潰れないように特殊制限してある
                case HP_TOP_DEPRESSION:
                    // Top limits are computed from half the horizontal edge, not ChordLength as
                    // the displayed segment uses, so the accepted drag range may differ from the
                    // drawn line.
                    Screen.CalculateMinMaxDepression(this.TopCenterPoint3D, this.DeepUnit3D, this.HorzEdge3D.Length / 2, out dDepLimitMin, out dDepLimitMax, limitterMode);
                    double dDepthManoeuvreTop = Common.CalcNearestPointFromPoint2DToLine3D(hardPoint2D, this.TopCenterPoint3D, this.DeepUnit3D, dDepLimitMin, dDepLimitMax);

                    //ゼロ斬り
                    if (Math.Abs(dDepthManoeuvreTop) < 0.000001)
                    {
                        this.depression = 0;
                        break;
                    }

                    //dDepthManoeuvreTopとhorizのEdge3D.Lengthの比較なので、ChordLengthとは別
                    //座標で比較したほうがイージー,面倒くさくても
                    if (2 * Math.Abs(dDepthManoeuvreTop) > this.HorzEdge3D.Length)
                        break;
                    //幾何的に半径を割り出し
                    //r^2=((l^2+4(dExtend)^2)/8dExtend)^2+(l'/2)^2
                    //l:HorzEdge3Dの直線距離,l':VertEdge3Dの直線距離
                    double dRadiusTop = System.Math.Sqrt(Math.Pow((Math.Pow(this.HorzEdge3D.Length, 2) + 4 * Math.Pow(dDepthManoeuvreTop, 2)) / (8 * dDepthManoeuvreTop), 2) + System.Math.Pow(this.VertEdge3D.Length / 2, 2));

                    //半径からsegmentHeightに変換(半径のプラマイは向きの反転のみを意味し、sphereのセグメント高さは絶対値をとればOK! 後で向きで調整)
                    double hTop = Screen.CalculateSegmentHeightFromChordAndRadius(this.ChordLength, dRadiusTop);
                    //depressionに増え幅と減り幅の向きをつける
                    this.depression = System.Math.Sign(dDepthManoeuvreTop) * Screen.ConvertSegmentHeightToDepression(hTop, this.ChordLength);

                    //算出不能ならマウスを離して手出し無用,マウス移動で作業再開
                    if (Double.IsNaN(this.depression))
                        this.depression = 0;
                    break;

                //下depression 上depressionのコピーだが上下逆に反転する
                case HP_BOTTOM_DEPRESSION:
                    // Same computation as the top handle around BottomCenterPoint3D, with the same
                    // sign rule, so a depth of the same sign gives a depression of the same sign;
                    // a NaN here is caught by the shared check below.
                    Screen.CalculateMinMaxDepression(this.BottomCenterPoint3D, this.DeepUnit3D, this.HorzEdge3D.Length / 2, out dDepLimitMin, out dDepLimitMax, limitterMode);
                    double dDepthManoeuvreBottom = Common.CalcNearestPointFromPoint2DToLine3D(hardPoint2D, this.BottomCenterPoint3D, this.DeepUnit3D, dDepLimitMin, dDepLimitMax);

                    //ゼロ斬り
                    if (Math.Abs(dDepthManoeuvreBottom) < 0.000001)
                    {
                        this.depression = 0;
                        break;
                    }

                    //dDepthManoeuvreBottomとhorizのEdge3D.Lengthの比較なので、ChordLengthとは別
                    //座標で比較したほうがイージー,面倒くさくても
                    if (2 * Math.Abs(dDepthManoeuvreBottom) > this.HorzEdge3D.Length)
                        break;
                    //幾何的に半径を割り出し
                    //r^2=((l^2+4(dExtend)^2)/8dExtend)^2+(l'/2)^2
                    //l:HorzEdge3Dの直線距離,l':VertEdge3Dの直線距離
                    double dRadiusBottom = System.Math.Sqrt(Math.Pow((Math.Pow(this.HorzEdge3D.Length, 2) + 4 * Math.Pow(dDepthManoeuvreBottom, 2)) / (8 * dDepthManoeuvreBottom), 2) + System.Math.Pow(this.VertEdge3D.Length / 2, 2));

                    //半径からsegmentHeightに変換(半径のプラマイは向きの反転のみを意味し、sphereのセグメント高さは絶対値をとればOK! 後で向きで調整)
                    double hBottom = Screen.CalculateSegmentHeightFromChordAndRadius(this.ChordLength, dRadiusBottom);
                    //depressionに増え幅と減り幅の向きをつける
                    this.depression = System.Math.Sign(dDepthManoeuvreBottom) * Screen.ConvertSegmentHeightToDepression(hBottom, this.ChordLength);
                    break;

                default:
                    break;
            }

            // This runs only for the three curvature handles. A NaN from any branch falls back to
            // flat, then depression is clamped by limiter mode: Geo to just inside ±1, Draviria to
            // just inside ±16. NoLimit only keeps the value within the finite double range.
            if (vertexIndex >= 4 && vertexIndex <= 6)
            {
                if (Double.IsNaN(this.depression))
                    this.depression = 0;
                switch (limitterMode)
                {
                    case LimitterMode.Geo:
                        this.depression = Common.Clamp(this.depression, -0.999999, 0.999999);
                        break;

                    case LimitterMode.Draviria:
                        this.depression = Common.Clamp(this.depression, -15.999999, 15.999999);
                        break;

                    case LimitterMode.NoLimit:
                        this.depression = Common.Clamp(this.depression, Double.MinValue, Double.MaxValue);
                        break;
                }
            }

            return;
        }

        /// <summary>
        /// Maps a grabbed hard point to a grid cell. In four-point mode the handles use the middle
        /// column by integer division, e.g. 9 or 10 columns both give column 4. In mesh mode the
        /// index is row-major, so index 23 with 10 columns is column 3, row 2.
        /// </summary>
        public override void ConvertMouseGrabbedHardPointToMeshHVIndex(int vertexIndex, EditMode hardPointMode, out int horizontalIndex, out int verticalIndex)
        {
            switch (hardPointMode)
            {
                case EditMode.FourPoint:
                    switch (vertexIndex)
                    {
                        case 0:
                            horizontalIndex = 0;
                            verticalIndex = 0;
                            break;
                        case 1:
                            horizontalIndex = this.NumOfHorizontalMesh - 1;
                            verticalIndex = 0;
                            break;
                        case 2:
                            horizontalIndex = 0;
                            verticalIndex = this.NumOfVerticalMesh - 1;
                            break;
                        case 3:
                            horizontalIndex = this.NumOfHorizontalMesh - 1;
                            verticalIndex = this.NumOfVerticalMesh - 1;
                            break;

                        case 4:
                            horizontalIndex = (this.NumOfHorizontalMesh - 1) / 2;
                            verticalIndex = (this.NumOfVerticalMesh - 1) / 2;
                            break;

                        case 5:
                            horizontalIndex = (this.NumOfHorizontalMesh - 1) / 2;
                            verticalIndex = 0;
                            break;

                        case 6:
                            horizontalIndex = (this.NumOfHorizontalMesh - 1) / 2;
                            verticalIndex = this.NumOfVerticalMesh - 1;
                            break;

                        default:
                            horizontalIndex = 0;
                            verticalIndex = 0;
                            break;
                    }
                    break;

                case EditMode.Mesh:
                    horizontalIndex = vertexIndex % this.NumOfHorizontalMesh;
                    verticalIndex = vertexIndex / this.NumOfHorizontalMesh;
                    break;

                default:
                    horizontalIndex = 0;
                    verticalIndex = 0;
                    break;
            }
        }

        /// <summary>
        /// Resets the target to IDX_NOTSEARCHED on the current screen (0 when nothing is grabbed),
        /// then picks the next vertex from a tab-order table; a result of IDX_NOTSEARCHED turns the
        /// target into null for the caller.
        /// </summary>
        public override void KeyBoardGrabbedHardPointIndexIncrementAtFourPointMode(ref HardPointIndex currentHardPointIndex, ref HardPointIndex desiredHardPointIndex, eIncrementDirection direction)
        {
            desiredHardPointIndex.ScreenIndex = currentHardPointIndex == null ? 0 : currentHardPointIndex.ScreenIndex;
            desiredHardPointIndex.VertexIndex = HardPointIndex.IDX_NOTSEARCHED;
            desiredHardPointIndex.Distance = 0.0;

            // The returned count is not used.
            this.NumOfHardPointsGet(EditMode.FourPoint);

            // Both tables hold IDX_NOTSEARCHED at position 4, which is the stopping entry for
            // Right and Down.
            int[] tabOrderLR = { 0, 5, 4, 6, HardPointIndex.IDX_NOTSEARCHED, 2, 1, 3 };
            int[] tabOrderUD = { 0, 2, 3, 5, HardPointIndex.IDX_NOTSEARCHED, 6, 4, 1 };
            if (direction == eIncrementDirection.Right)
            {
                if (currentHardPointIndex == null)
                    desiredHardPointIndex.VertexIndex = tabOrderLR[0];
                else
                {
                    // Right and Down use the current vertex index as a table position: from vertex
                    // 0, Right gives tabOrderLR[1] = 5 and Down gives tabOrderUD[1] = 2; from
                    // vertex 3 both reach position 4 and end as null.
                    if (desiredHardPointIndex.VertexIndex < tabOrderLR.Length)
                        desiredHardPointIndex.VertexIndex = tabOrderLR[currentHardPointIndex.VertexIndex + 1];
                }
            }
            else if (direction == eIncrementDirection.Left)
            {
                // Left and Up search the table for the current vertex and store the position
                // before the match, not the entry there: vertex 4 sits at position 2 in
                // tabOrderLR, giving 1. With nothing grabbed the search finds IDX_NOTSEARCHED at
                // position 4 and gives 3.
                for (int i = 0; i < tabOrderLR.Length; i++)
                {
                    if (tabOrderLR[i] == (currentHardPointIndex == null ? HardPointIndex.IDX_NOTSEARCHED : currentHardPointIndex.VertexIndex))
                        desiredHardPointIndex.VertexIndex = i - 1;
                }
            }
            else if (direction == eIncrementDirection.Up)
            {
                for (int i = 0; i < tabOrderUD.Length; i++)
                {
                    if (tabOrderUD[i] == (currentHardPointIndex == null ? HardPointIndex.IDX_NOTSEARCHED : currentHardPointIndex.VertexIndex))
                        desiredHardPointIndex.VertexIndex = i - 1;
                }
            }
            else if (direction == eIncrementDirection.Down)
            {
                if (currentHardPointIndex == null)
                    desiredHardPointIndex.VertexIndex = tabOrderUD[0];
                else
                {
                    if (desiredHardPointIndex.VertexIndex < tabOrderUD.Length)
                        desiredHardPointIndex.VertexIndex = tabOrderUD[currentHardPointIndex.VertexIndex + 1];
                }
            }

            // Because the parameter is passed by ref, the caller sees null when no next hard point
            // was found.
            if (desiredHardPointIndex.VertexIndex == HardPointIndex.IDX_NOTSEARCHED)
                desiredHardPointIndex = null;
            return;
        }
    }
}
