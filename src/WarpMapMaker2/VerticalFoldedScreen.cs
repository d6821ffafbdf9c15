/*
 * Models a projection screen folded along one line that runs from a point on the top edge to a
 * point on the bottom edge, with a depth and a horizontal position stored separately for each end.
 * CalculateRawMesh3D interpolates both between top and bottom for every row and places each vertex
 * on two flat panels that meet at the fold. In four-point mode the fold ends are extra hard points
 * 4 and 5 beside the corners 0–3. Dragging any of them solves the dragged end from its 2D position
 * and then moves the other end so that the two share one projected horizontal position. CopyTo,
 * MakeClone, the reset and reduce methods and TestImplementable all work on the same four fields.
 */
using System;
using System.Threading.Tasks;

namespace WarpMapMaker2
{
	/// <summary>
	///  垂直方向の折り曲げスクリーン
	/// </summary>
	public class VerticalFoldedScreen : Screen
	{
        #region Field ------------------------------------------------------
        /// <summary>
        /// Hard-point indices of the top and bottom fold ends, matching slots 4 and 5 and the cases
        /// 4 and 5 used below.
        /// </summary>
        private const int HP_TOP_DEPRESSION = 4;
        private const int HP_BOTTOM_DEPRESSION = 5;

        /// <summary>
        /// Limits applied only in TestImplementable: depth within ±16, and fold position between
        /// 1/32 and 31/32 of the width.
        /// </summary>
        private const double DEPRESSION_MINVALUE = -16.0;
        private const double DEPRESSION_MAXVALUE = 16.0;
        private const double DEPRESSION_HORIZONTAL_PROGRESS_MIN = 0.03125;
        private const double DEPRESSION_HORIZONTAL_PROGRESS_MAX = 0.96875;

        /// <summary>
        /// Depth and horizontal position of the fold at the top edge; the bottom pair below holds
        /// the same at the bottom edge.
        /// </summary>
        private double depressionTop;
        private double depressionHorizontalProgressTop;
        private double depressionBottom;
        private double depressionHorizontalProgressBottom;
        #endregion

		#region Constructor ------------------------------------------------------
		/// <summary>
		/// コンストラクタ実パラメータなしバージョンです。
		/// </summary>
		public VerticalFoldedScreen()
		{
		}

        /// <summary>
        /// Screenのオブジェクトを生成する初期化を行うコンストラクタ
        /// サブクラスで呼び出すことはないように
        /// </summary>
        /// <param name="projector"></param>
        public VerticalFoldedScreen(ProjectorSetting projector)
            : base(projector)
        {
            // Zero depth with the fold at mid-width gives a flat screen.
            depressionTop = 0.0;
            depressionHorizontalProgressTop = 0.5;

            depressionBottom = 0.0;
            depressionHorizontalProgressBottom = 0.5;

            // The mesh is built from the fields, so they must be set before this call.
            CalculateResultMesh3D();
        }
        #endregion

        #region Clone ------------------------------------------------------
        /// <summary>
        /// 特殊化された自分自身をこのスクリーンへコピーするファクトリ
        /// </summary>
        /// <param name="screenDestinateRef"></param>
        public override void CopyTo(Screen screenDestinateRef)
        {
            // The cast throws InvalidCastException if the destination is another screen type; the
            // base part is copied before the cast.
            base.CopyTo(screenDestinateRef);
            VerticalFoldedScreen verticalFoldedScreen = (VerticalFoldedScreen)screenDestinateRef;

            verticalFoldedScreen.depressionTop = depressionTop;
            verticalFoldedScreen.depressionHorizontalProgressTop = depressionHorizontalProgressTop;

            verticalFoldedScreen.depressionBottom = depressionBottom;
            verticalFoldedScreen.depressionHorizontalProgressBottom = depressionHorizontalProgressBottom;
        }
        /// <summary>
        /// 特殊化されたSCreenのクラスを作成して返す（The Factry Method Pattern)
        /// </summary>
        /// <returns></returns>
        public override Screen MakeClone()
        {
            // The parameterless constructor leaves all four fields at 0.0 and builds no mesh;
            // CopyTo then overwrites them.
            Screen clone = new VerticalFoldedScreen();
            CopyTo(clone);
            return clone;
        }
        #endregion

        #region Attribute ------------------------------------------------------
        /// <summary>
        /// Identifies this subclass; MakeClone and CopyTo rely on the instance being a
        /// VerticalFoldedScreen.
        /// </summary>
        public override eScreenType ScreenType
		{
			get
			{
				return eScreenType.VerticalFoldedScreen;
			}
		}

        #region 保存ファイル属性値

        /// <summary>
        /// スクリーンを上下に分割してから、上側スクリーンの上辺の左側の中点と右側の中点とを結んだ
        /// 線分の中心点から見た上辺の左側端点の深度 （Unit3Dの倍数） 0より大きければ垂直方向に凸
        /// （スクリーン外部）、0より小さければ垂直方向に凹（スクリーン内部）
        /// </summary>
        public double DepressionTop
        {
            // No range check on set; out-of-range values are reported only by TestImplementable.
            get { return depressionTop; }
            set { depressionTop = value; }
        }

        /// <summary>
        /// スクリーンを上下に分割してから、上側スクリーンの上辺横方向位置比　[0.03125、 0.96875]の範囲
        /// </summary>
        public double DepressionHorizontalProgressTop
        {
            get { return depressionHorizontalProgressTop; }
            set { depressionHorizontalProgressTop = value; }
        }

        /// <summary>
        /// スクリーンを上下に分割してから、下側スクリーンの下辺の左側の中点と右側の中点とを結んだ
        /// 線分の中心点から見た下辺の右側端（左側端ではない)点の深度
        /// </summary>
        public double DepressionBottom
        {
            get { return depressionBottom; }
            set { depressionBottom = value; }
        }

        /// <summary>
        /// スクリーンを上下に分割してから、下側スクリーンの下辺横方向位置比　[0.03125、 0.96875]の範囲
        /// </summary>
        public double DepressionHorizontalProgressBottom
        {
            get { return depressionHorizontalProgressBottom; }
            set { depressionHorizontalProgressBottom = value; }
        }
        /// <summary>
        /// スクリンの横方向長さ
        /// </summary>
        public double ChordLength
        {
            // Width of the screen, used as the chord when depths are turned into segment heights
            // and back.
            get { return HorzEdge3D.Length; }
        }
        #endregion

        #region 制御属性 ------------------------------------------------------
        /// <summary>
        /// フォーカス機能用の内部ハードポイントをオブジェクトの生成時の初期値に戻す
        /// </summary>
        public override void ResetAdditionalHardPoints()
        {
            // Restores the constructor values but does not rebuild the mesh.
            depressionTop = 0.0;
            depressionHorizontalProgressTop = 0.5;

            depressionBottom = 0.0;
            depressionHorizontalProgressBottom = 0.5;
        }

        /// <summary>
        /// フォーカス機能用の内部ハードポイントがオブジェクトの生成時の初期値と同じかを返す
        /// </summary>
        public override bool IsAdditionalHardPointsIsInitial()
        {
            // Only the two depths are checked, so a moved fold position with zero depth still
            // counts as initial.
            if (depressionTop == 0.0 && depressionBottom == 0.0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// フォーカス機能用の内部ハードポイントをオブジェクトの初期値方向に10％近づける
        /// </summary>
        public override void ReduceDepressionOfAdditionalHardPoints()
        {
            // Each call moves a depth a fixed 0.1 toward zero, clamped so it never crosses zero:
            // 0.25 → 0.15 → 0.05 → 0, and -0.05 → 0; a depth of 0 stays 0.
            if (depressionTop > 0)
            {
                depressionTop = Math.Max(0, depressionTop - 0.1);
            }
            else
            {
                depressionTop = Math.Min(0, depressionTop + 0.1);
            }

            if (depressionBottom > 0)
            {
                depressionBottom = Math.Max(0, depressionBottom - 0.1);
            }
            else
            {
                depressionBottom = Math.Min(0, depressionBottom + 0.1);
            }
        }
        #endregion
        #endregion

        #region Method -------------------------------------------------------------
        /// <summary>
        /// 内部属性から決まる現在のメッシュ
        /// </summary>
        public override void CalculateRawMesh3D(Mesh3D rawMesh3D)
        {
            // メッシュの垂直進度方向に行ける横幅比理論値を求める
            double depression = Common.Lerp(depressionTop, depressionBottom, 0.5);
            // The column split uses the mean of top and bottom, so every row shares one fold
            // column.
            double depressionHorizontalProgress = Common.Lerp(depressionHorizontalProgressTop, depressionHorizontalProgressBottom, 0.5);
            // Panel lengths in units of the width, each the hypotenuse of its horizontal share and
            // half the depth: with depth 1 and position 0.25, up ≈ 0.559, down ≈ 0.901.
            double upPartsLength = Math.Sqrt(Math.Pow(depressionHorizontalProgress, 2) + Math.Pow(depression / 2.0, 2));
            double downPartsLength = Math.Sqrt(Math.Pow(1.0 - depressionHorizontalProgress, 2) + Math.Pow(depression / 2.0, 2));
            double totalLength = upPartsLength + downPartsLength;
            // Continuing, the rate is ≈ 0.383; with 9 columns it is then snapped to 3/8 = 0.375,
            // so the fold falls exactly on a mesh column.
            double leftLengthRate = upPartsLength / totalLength;

            // 離散化された点のうち，一番近い物の位置を求める
            double roundedLeftLengthRate = Math.Round(leftLengthRate * (NumOfHorizontalMesh - 1)) / (NumOfHorizontalMesh - 1);

            // Each iteration writes only its own Mesh slot, so the vertices can be computed in
            // parallel.
            int len = rawMesh3D.Mesh.Length;
            Parallel.For(0, len, (vertexIndex) =>
            {
                //メッシュ水平進度
                double horizontalProgress = rawMesh3D.MeshProgresses[vertexIndex].H;
                //メッシュ垂直進度
                double verticalProgress = rawMesh3D.MeshProgresses[vertexIndex].V;

                // 垂直進度に応じて現在の屈折点深度を求める
                double depression2 = Common.Lerp(depressionTop, depressionBottom, verticalProgress);
                // The row's depth is interpolated from top (progress 0) to bottom (progress 1),
                // converted to a height against ChordLength and scaled along DeepUnit3D, giving
                // the full offset at the fold point.
                Vector3D hardPointNormalizedUnit3D = ConvertDepressionToSegmentHeight(depression2, ChordLength) * DeepUnit3D;
                // 垂直進度に応じて現在の屈折点横位置比を求める
                double currenthardPointHorizontalProgress = Common.Lerp(depressionHorizontalProgressTop, depressionHorizontalProgressBottom, verticalProgress);

                // Columns left of the snapped rate are stretched onto [0, fold], the rest onto
                // [fold, 1]; with rate 0.375, fold 0.25 and progress 0.75 the result is 0.25 + 0.6
                // × 0.75 = 0.7. The fold column itself lands exactly on the fold.
                double horizontalProgressRatio;
                // メッシュから屈折点より左側にある場合
                if (horizontalProgress < roundedLeftLengthRate)
                {
                    horizontalProgressRatio = horizontalProgress / roundedLeftLengthRate * currenthardPointHorizontalProgress;
                }
                // メッシュから屈折点より右側にある場合
                else
                {
                    horizontalProgressRatio = currenthardPointHorizontalProgress + (horizontalProgress - roundedLeftLengthRate) / (1.0 - roundedLeftLengthRate) * (1.0 - currenthardPointHorizontalProgress);
                }

                // The depth offset is a tent: zero at both side edges and full at the fold; at
                // ratio 0.7 with fold 0.25 the vertex gets 0.3 / 0.75 = 0.4 of it.
                if (horizontalProgressRatio < currenthardPointHorizontalProgress)
                {
                    rawMesh3D.Mesh[vertexIndex] = TopLeftVertex3D + horizontalProgressRatio * HorzEdge3D + verticalProgress * VertEdge3D
                        + (horizontalProgressRatio / currenthardPointHorizontalProgress) * hardPointNormalizedUnit3D;
                }
                else
                {
                    rawMesh3D.Mesh[vertexIndex] = TopLeftVertex3D + horizontalProgressRatio * HorzEdge3D + verticalProgress * VertEdge3D
                        + ((1.0 - horizontalProgressRatio) / (1.0 - currenthardPointHorizontalProgress)) * hardPointNormalizedUnit3D;
                }
            }
            );
        }

        /// <summary>
        /// プロジェクター上でハードポイントとしてグラブできる4点の制約を実現するための
        /// ポイントの数
        /// </summary>
        /// <returns></returns>
        public override int NumOfHardPointsAtFourPointMode()
        {
            // The four corners plus the two fold ends.
            return 6;
        }

        /// <summary>
        /// 引数のスクリーン内で移動可能なハードポイントを3D座標で返す
        /// </summary>
        /// <param name="point3DsRef"></param>
        protected override void CurrentHardPoints3DGetAtFourPointMode(ref Point3D[] point3DsRef)
        {
            // After the base call, slots 4 and 5 take the top and bottom fold points at their full
            // depth, so the array needs at least six entries.
            base.CurrentHardPoints3DGetAtFourPointMode(ref point3DsRef);

            // Top fold point: top-left corner plus the fold position along the width plus the
            // depth offset.
            Vector3D positiveUnit3D1 = ConvertDepressionToSegmentHeight(depressionTop, ChordLength) * DeepUnit3D;
            Vector3D currentHardPointHorizontalVector1 = depressionHorizontalProgressTop * HorzEdge3D;
            Point3D currentHardPoint1 = TopLeftVertex3D + currentHardPointHorizontalVector1 + positiveUnit3D1;

            Vector3D negativeUnit3D2 = ConvertDepressionToSegmentHeight(depressionBottom, ChordLength) * DeepUnit3D;
            Vector3D currentHardPointHorizontalVector2 = depressionHorizontalProgressBottom * HorzEdge3D;
            Point3D currentHardPoint2 = BottomLeftVertex3D + currentHardPointHorizontalVector2 + negativeUnit3D2;

            point3DsRef[4] = currentHardPoint1;
            point3DsRef[5] = currentHardPoint2;
        }

        /// <summary>
        /// ドットのベクトルで示した矩形に描く4点の制約の正確なワーピング用ベクトルの数を返す   
        /// </summary>
        /// <param name="vertexIndex"></param>
        /// <returns></returns>
        public override int NumOfLineSegmentsAtFourPointModeGet(int vertexIndex)
        {
            // No guide segments for any vertex; CurrentLineSegments3DAtFourPointModeGet likewise
            // leaves the array unchanged.
            return 0;
        }

        public override void CurrentLineSegments3DAtFourPointModeGet(int vertexIndex, LimitterMode limitterMode, ref LineSegment3D[] linesegment3DsRef)
        {
        }
        /// <summary>
        /// プロジェクター上でグラブした３Dハードポイントが移動した時、ハードポイントの位置を
        /// 矯正する処理
        /// </summary>
        /// <param name="vertexIndex"></param>
        /// <param name="hardPoint2D">2Dハードポイント</param>
        /// <param name="manupulator">3Dから2Dへ材料</param>
        /// <param name="limitterMode">リミッタのタイプ</param>
        protected override void DesiredHardPoints2DSetAt4PointMode(int vertexIndex, Point2D hardPoint2D, ManipulatorBase manupulator, LimitterMode limitterMode)
        {
            // The base update runs first; cases 4 and 5 then solve the dragged fold end directly
            // from the 2D point.
            base.DesiredHardPoints2DSetAt4PointMode(vertexIndex, hardPoint2D, manupulator, limitterMode);

            // 三平方の定理を使用し，プロジェクタ視点からのハードポイントと，
            // スクリーン上のハードポイントとは外積が0であることの２つの式を連立して解く
            switch (vertexIndex)
            {
                // Two Cramer's-rule quotients with one shared determinant denominator give the
                // segment height z and the horizontal ratio t that put TopLeftVertex3D +
                // t·HorzEdge3D + z·DeepUnit3D on the view of hardPoint2D; z is converted back to a
                // depth.
                case 4:
                    {
                        double z1 = (TopLeftVertex3D.X * (HorzEdge3D.Z * hardPoint2D.Y + HorzEdge3D.Y) - TopLeftVertex3D.Y * (HorzEdge3D.Z * hardPoint2D.X + HorzEdge3D.X) + TopLeftVertex3D.Z * (HorzEdge3D.Y * hardPoint2D.X - HorzEdge3D.X * hardPoint2D.Y))
                            / (hardPoint2D.X * (DeepUnit3D.Y * HorzEdge3D.Z - DeepUnit3D.Z * HorzEdge3D.Y) - hardPoint2D.Y * (DeepUnit3D.X * HorzEdge3D.Z - DeepUnit3D.Z * HorzEdge3D.X) + DeepUnit3D.Y * HorzEdge3D.X - DeepUnit3D.X * HorzEdge3D.Y);
                        depressionTop = ConvertSegmentHeightToDepression(z1, ChordLength);

                        depressionHorizontalProgressTop = -(TopLeftVertex3D.X * (DeepUnit3D.Z * hardPoint2D.Y + DeepUnit3D.Y) - TopLeftVertex3D.Y * (DeepUnit3D.Z * hardPoint2D.X + DeepUnit3D.X) + TopLeftVertex3D.Z * (DeepUnit3D.Y * hardPoint2D.X - DeepUnit3D.X * hardPoint2D.Y))
                            / (hardPoint2D.X * (DeepUnit3D.Y * HorzEdge3D.Z - DeepUnit3D.Z * HorzEdge3D.Y) - hardPoint2D.Y * (DeepUnit3D.X * HorzEdge3D.Z - DeepUnit3D.Z * HorzEdge3D.X) + DeepUnit3D.Y * HorzEdge3D.X - DeepUnit3D.X * HorzEdge3D.Y);
                        break;
                    }
                // Same solution for the bottom fold end, based on BottomLeftVertex3D.
                case 5:
                    {
                        double z2 = (BottomLeftVertex3D.X * (HorzEdge3D.Z * hardPoint2D.Y + HorzEdge3D.Y) - BottomLeftVertex3D.Y * (HorzEdge3D.Z * hardPoint2D.X + HorzEdge3D.X) + BottomLeftVertex3D.Z * (HorzEdge3D.Y * hardPoint2D.X - HorzEdge3D.X * hardPoint2D.Y))
                            / (hardPoint2D.X * (DeepUnit3D.Y * HorzEdge3D.Z - DeepUnit3D.Z * HorzEdge3D.Y) - hardPoint2D.Y * (DeepUnit3D.X * HorzEdge3D.Z - DeepUnit3D.Z * HorzEdge3D.X) + DeepUnit3D.Y * HorzEdge3D.X - DeepUnit3D.X * HorzEdge3D.Y);
                        depressionBottom = ConvertSegmentHeightToDepression(z2, ChordLength);

                        depressionHorizontalProgressBottom = -(BottomLeftVertex3D.X * (DeepUnit3D.Z * hardPoint2D.Y + DeepUnit3D.Y) - BottomLeftVertex3D.Y * (DeepUnit3D.Z * hardPoint2D.X + DeepUnit3D.X) + BottomLeftVertex3D.Z * (DeepUnit3D.Y * hardPoint2D.X - DeepUnit3D.X * hardPoint2D.Y))
                            / (hardPoint2D.X * (DeepUnit3D.Y * HorzEdge3D.Z - DeepUnit3D.Z * HorzEdge3D.Y) - hardPoint2D.Y * (DeepUnit3D.X * HorzEdge3D.Z - DeepUnit3D.Z * HorzEdge3D.X) + DeepUnit3D.Y * HorzEdge3D.X - DeepUnit3D.X * HorzEdge3D.Y);
                        break;
                    }
            }
            // After a top-side point moves (corners 0, 1 or fold 4), the bottom fold is re-placed
            // to match the top fold's projected horizontal position, and the reverse for
            // bottom-side points; other indices change neither position here.
            switch (vertexIndex)
            {
                case 0:
                case 1:
                case 4:
                    {
                        double depressionHeight = ConvertDepressionToSegmentHeight(depressionTop, ChordLength);
                        Point3D hardPointOfTop = TopLeftVertex3D + depressionHorizontalProgressTop * horzEdge3D + depressionHeight * DeepUnit3D;
                        // Only the x of the projected top fold point is kept as the target.
                        double desiredHardPointOfTopHorizontalPosition = manupulator.ConvertPoint3DTo2D(hardPointOfTop).X;

                        // U字状に折り曲がっている線分の座標
                        Vector3D normalizedUnit3DOf2 = ConvertDepressionToSegmentHeight(depressionBottom, ChordLength) * DeepUnit3D;
                        // Line through the bottom fold's depth-offset left end, running parallel
                        // to the width; the value solved for it becomes the bottom horizontal
                        // position.
                        Line3D line3D = new Line3D(BottomLeftVertex3D + normalizedUnit3DOf2, horzEdge3D);
                        depressionHorizontalProgressBottom = Equation.SolveCrossPointOf3DLineAnd2DVerticalLine(line3D, desiredHardPointOfTopHorizontalPosition);

                        break;
                    }
                case 2:
                case 3:
                case 5:
                    {
                        // Mirror of the case above: the bottom fold's projected x fixes the top
                        // fold's horizontal position.
                        double depressionHeight = ConvertDepressionToSegmentHeight(depressionBottom, ChordLength);
                        Point3D hardPointOfBottom = BottomLeftVertex3D + depressionHorizontalProgressBottom * horzEdge3D + depressionHeight * DeepUnit3D;
                        double desiredHardPointOfBottomHorizontalPosition = manupulator.ConvertPoint3DTo2D(hardPointOfBottom).X;
                        // U字状に折り曲がっている線分の座標，下の水平位置をDesiredHardPointOfBottom.Xにする
                        Vector3D normalizedUnit3DOf2 = ConvertDepressionToSegmentHeight(depressionTop, ChordLength) * DeepUnit3D;
                        Line3D line3D = new Line3D(TopLeftVertex3D + normalizedUnit3DOf2, horzEdge3D);
                        depressionHorizontalProgressTop = Equation.SolveCrossPointOf3DLineAnd2DVerticalLine(line3D, desiredHardPointOfBottomHorizontalPosition);
                        break;
                    }
            }
        }

        /// <summary>
        /// 指定したハードポイントが下限値と上限値からはみ出ていないかを判定する
        /// </summary>
        /// <param name="projector"></param>
        /// <param name="limitterMode">リミッタのモード</param>
        /// <param name="geometricType"></param>
        /// <param name="blendMapEditMode"></param>
        public override ImprementableResult TestImplementable(ProjectorSetting projector, LimitterMode limitterMode, int geometricType, bool blendMapEditMode)
        {
            // The base result is kept and only made stricter: the checks below can clear its flags
            // but never set them back.
            ImprementableResult retImprementableResult = base.TestImplementable(projector, limitterMode, geometricType, blendMapEditMode);

            // Fails if the top depth is outside ±16 or the top fold is within 1/32 of either side,
            // e.g. depth 20 or position 0.99; the bottom pair is tested the same way.
            if (depressionTop < DEPRESSION_MINVALUE || DEPRESSION_MAXVALUE < depressionTop
                || depressionHorizontalProgressTop < DEPRESSION_HORIZONTAL_PROGRESS_MIN || DEPRESSION_HORIZONTAL_PROGRESS_MAX < depressionHorizontalProgressTop)
            {
                retImprementableResult.bAllPolygonIsValidPositionAndDirection = false;
                retImprementableResult.bImprementableByIdealScaler = false;
            }

            if (depressionBottom < DEPRESSION_MINVALUE || DEPRESSION_MAXVALUE < depressionBottom
                || depressionHorizontalProgressBottom < DEPRESSION_HORIZONTAL_PROGRESS_MIN || DEPRESSION_HORIZONTAL_PROGRESS_MAX < depressionHorizontalProgressBottom)
            {
                retImprementableResult.bAllPolygonIsValidPositionAndDirection = false;
                retImprementableResult.bImprementableByIdealScaler = false;
            }

            return retImprementableResult;
        }
        /// <summary>
        /// ユーザーのマウスがメラスコード座標上でグラブしたハードポイントのメッシュ座標番号を返す
        /// </summary>
        /// <param name="vertexIndex"></param>
        /// <param name="hardPointMode"></param>
        /// <param name="horizontalIndex"></param>
        /// <param name="verticalIndex"></param>
        public override void ConvertMouseGrabbedHardPointToMeshHVIndex(int vertexIndex, EditMode hardPointMode, out int horizontalIndex, out int verticalIndex)
        {
            switch (hardPointMode)
            {
                case EditMode.FourPoint:
                    {
                        // Repeats the column split of CalculateRawMesh3D so that fold points 4 and
                        // 5 map to the mesh column holding the fold, e.g. rate 0.383 with 9
                        // columns gives column 3.
                        double depression = Common.Lerp(depressionTop, depressionBottom, 0.5);
                        double depressionHorizontalProgress = Common.Lerp(depressionHorizontalProgressTop, depressionHorizontalProgressBottom, 0.5);
                        double upPartsLength = Math.Sqrt(Math.Pow(depressionHorizontalProgress, 2) + Math.Pow(depression / 2.0, 2));
                        double downPartsLength = Math.Sqrt(Math.Pow(1.0 - depressionHorizontalProgress, 2) + Math.Pow(depression / 2.0, 2));
                        double totalLength = upPartsLength + downPartsLength;
                        int LeftLength = (int)Math.Round(upPartsLength / totalLength * (NumOfHorizontalMesh - 1));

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
                                horizontalIndex = LeftLength;
                                verticalIndex = 0;
                                break;
                            case 5:
                                horizontalIndex = LeftLength;
                                verticalIndex = NumOfVerticalMesh - 1;
                                break;
                            // Unknown four-point indices fall back to the top-left vertex.
                            default:
                                horizontalIndex = 0;
                                verticalIndex = 0;
                                break;
                        }
                        break;
                    }
                case EditMode.Mesh:
                    // Mesh mode numbers vertices row by row: with 9 columns, index 20 gives column
                    // 2, row 2.
                    horizontalIndex = vertexIndex % NumOfHorizontalMesh;
                    verticalIndex = vertexIndex / NumOfHorizontalMesh;
                    break;
                default:
                    horizontalIndex = 0;
                    verticalIndex = 0;
                    break;
            }
        }

        /// <summary>
        /// キーボード操作を使って隣のハードポイントにグラブの位置を移動させたい。
        /// CurrentHardPointIndexのハードポイントの横方向、縦方向の順で
        /// 一番近いハードポイントをDesiredHardPointIndexへ移動させる
        /// 4点の制約で頂点の数が減る時の処理
        /// </summary>
        /// <param name="currentHardPointIndex"></param>
        /// <param name="desiredHardPointIndex"></param>
        /// <param name="direction"></param>
        public override void KeyBoardGrabbedHardPointIndexIncrementAtFourPointMode(ref HardPointIndex currentHardPointIndex, ref HardPointIndex desiredHardPointIndex, eIncrementDirection direction)
        {
            // The screen is carried over, or 0 when nothing is grabbed; VertexIndex -1 stands for
            // no target until a direction sets one.
            desiredHardPointIndex.ScreenIndex = currentHardPointIndex == null ? 0 : currentHardPointIndex.ScreenIndex;
            desiredHardPointIndex.VertexIndex = -1;
            desiredHardPointIndex.Distance = 0;

            // The return value is not used.
            NumOfHardPointsGet(EditMode.FourPoint);

            // Right and Down read the entry at the current vertex index plus one: Right from 0
            // gives 4, from 4 gives 1 and from 3 gives -1. Left and Up find the current vertex in
            // the array and take its position minus one: Left from 4 gives 0, and with nothing
            // grabbed the -1 entry at position 4 gives 3.
            int[] horizontalArray = { 0, 4, 2, 5, -1, 1, 3 };
            int[] verticalArray = { 0, 2, 3, 4, -1, 5, 1 };

            if (direction == eIncrementDirection.Right)
            {
                if (currentHardPointIndex == null)
                {
                    desiredHardPointIndex.VertexIndex = horizontalArray[0];
                }
                else if (desiredHardPointIndex.VertexIndex < horizontalArray.Length)
                {
                    desiredHardPointIndex.VertexIndex = horizontalArray[currentHardPointIndex.VertexIndex + 1];
                }
            }
            else if (direction == eIncrementDirection.Left)
            {
                for (int cnt = 0; cnt < horizontalArray.Length; cnt++)
                {
                    if (horizontalArray[cnt] == (currentHardPointIndex == null ? -1 : currentHardPointIndex.VertexIndex))
                    {
                        desiredHardPointIndex.VertexIndex = cnt - 1;
                    }
                }
            }
            else if (direction == eIncrementDirection.Up)
            {
                for (int cnt = 0; cnt < verticalArray.Length; cnt++)
                {
                    if (verticalArray[cnt] == (currentHardPointIndex == null ? -1 : currentHardPointIndex.VertexIndex))
                    {
                        desiredHardPointIndex.VertexIndex = cnt - 1;
                    }
                }
            }
            else if (direction == eIncrementDirection.Down)
            {
                if (currentHardPointIndex == null)
                {
                    desiredHardPointIndex.VertexIndex = verticalArray[0];
                }
                else if (desiredHardPointIndex.VertexIndex < verticalArray.Length)
                {
                    desiredHardPointIndex.VertexIndex = verticalArray[currentHardPointIndex.VertexIndex + 1];
                }
            }

            // Any -1 result, including one read from the arrays, turns into null, which the caller
            // sees through the ref parameter.
            if (desiredHardPointIndex.VertexIndex == -1)
            {
                desiredHardPointIndex = null;
            }
        }

        #endregion
    }
}
