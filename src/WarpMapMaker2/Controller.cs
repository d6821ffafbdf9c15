/*
 * Keyboard handling for the grabbed hard point. Increment asks the current screen for the next
 * index. Set installs it, and Reflesh recomputes its 2D position from the screen's current 3D hard
 * points through the viewport. Move steps the point by pixels and clamps it to the viewport or the
 * projector depending on view mode. It then hands the point to World, which decides whether the
 * move is accepted. The HardPointIndex is passed by ref, may be replaced, and null means nothing
 * is grabbed.
 */
using System;

namespace WarpMapMaker2
{
    /// <summary>
    /// コントローラークラスで、キーボードとマウスを取り扱う。
    /// </summary>
    /// 
    internal static class Controller
    {
        /// <summary>
        /// キーボード操作でのグラブ点設定を現在のグラブ点に基づきインクリメントします。
        /// </summary>
        /// <param name="world">Worldオブジェクト</param>
        /// <param name="keyboardGrabbedHardPointIndex">現在のグラブ点</param>
        /// <param name="direction">インクリメントする方向。</param>
        public static void KeyBoardGrabbedHardPointIndexIncrement(ref World world, ref HardPointIndex keyboardGrabbedHardPointIndex, eIncrementDirection direction)
        {
            var desiredHardPointIndex = new HardPointIndex();
            // With nothing grabbed, the search for the next point starts on screen 0.
            var screenIndex = keyboardGrabbedHardPointIndex != null ? keyboardGrabbedHardPointIndex.ScreenIndex : 0;
            // The screen fills desiredHardPointIndex, which Set then installs, so the caller's
            // reference ends up pointing at this new object.
            world.Screens[screenIndex].KeyBoardGrabbedHardPointIndexIncrement(ref keyboardGrabbedHardPointIndex, ref desiredHardPointIndex, world.EditMode, direction);
            KeyBoardGrabbedHardPointIndexSet(ref world, ref keyboardGrabbedHardPointIndex, ref desiredHardPointIndex);
        }

        /// <summary>
        /// 現在のグラブ点を設定します。
        /// </summary>
        /// <param name="world">Worldオブジェクト</param>
        /// <param name="keyboardGrabbedHardPointIndex">現在のグラブ点</param>
        /// <param name="desiredHardPointIndex">設定するグラブ点</param>
        public static void KeyBoardGrabbedHardPointIndexSet(ref World world, ref HardPointIndex keyboardGrabbedHardPointIndex, ref HardPointIndex desiredHardPointIndex)
        {
            // The reference itself is replaced, so the caller's variable and desiredHardPointIndex
            // share one object afterwards.
            keyboardGrabbedHardPointIndex = desiredHardPointIndex;
            KeyBoardGrabbedHardPointIndexReflesh(ref world, ref keyboardGrabbedHardPointIndex);
        }

        /// <summary>
        /// グラブ点を更新します。
        /// </summary>
        /// <param name="world">Worldオブジェクト</param>
        /// <param name="keyboardGrabbedHardPointIndex">現在のグラブ点</param>
        public static void KeyBoardGrabbedHardPointIndexReflesh(ref World world, ref HardPointIndex keyboardGrabbedHardPointIndex)
        {
            if (keyboardGrabbedHardPointIndex != null)
            {
                var screenIndex = keyboardGrabbedHardPointIndex.ScreenIndex;

                // The array is sized to the current edit mode's hard-point count before the screen
                // fills it. VertexIndex must be below that count.
                var hardPoint3Ds = new Point3D[world.Screens[screenIndex].NumOfHardPointsGet(world.EditMode)];
                world.Screens[screenIndex].CurrentHardPoints3DGet(world.EditMode, ref hardPoint3Ds);

                // HardPoint2D is recomputed through the viewport, so it stays in step after the
                // view or the points change.
                keyboardGrabbedHardPointIndex.HardPoint2D = world.Viewport.ConvertPoint3DTo2D(hardPoint3Ds[keyboardGrabbedHardPointIndex.VertexIndex]);
            }
        }

        /// <summary>
        /// グラブ点を移動させます。移動させた結果はグラブ点へ格納されます。
        /// </summary>
        /// <param name="world">Worldオブジェクト</param>
        /// <param name="keyboardGrabbedHardPointIndex">現在のグラブ点</param>
        /// <param name="dx">X方向移動量</param>
        /// <param name="dy">Y方向移動量</param>
        /// <param name="geometricType">移動する点の幾何形状</param>
        /// <param name="blendMapEditMode">移動する点がブレンドモードかどうか</param>
        public static void KeyBoardGrabbedHardPointMove(ref World world, ref HardPointIndex keyboardGrabbedHardPointIndex, int dx, int dy, int geometricType, bool blendMapEditMode)
        {
            // Nothing grabbed: key moves do nothing.
            if (keyboardGrabbedHardPointIndex == null)
            {
                return;
            }

            var screenIndex = keyboardGrabbedHardPointIndex.ScreenIndex;
            var vertexIndex = keyboardGrabbedHardPointIndex.VertexIndex;
            var selectPoint2D = keyboardGrabbedHardPointIndex.HardPoint2D;

            // The step is applied in viewport pixels, so dx = 1 moves the point one pixel on
            // screen.
            var selectPointGDI = new PointGDI();
            world.Viewport.ConvertPoint2DToGDI(ref selectPoint2D, ref selectPointGDI);
            var modifiedPointGDI = new PointGDI(selectPointGDI.X + dx, selectPointGDI.Y + dy);

            // ビューポート制限
            switch (world.ViewMode)
            {
                // Only the Small view keeps the point inside the viewport, at 0..Width-1 and
                // 0..Height-1. Other modes are limited by the projector step below.
                case ViewMode.Small:
                    {
                        modifiedPointGDI.X = Math.Min(Math.Max(0.0, modifiedPointGDI.X), world.Viewport.Width - 1);
                        modifiedPointGDI.Y = Math.Min(Math.Max(0.0, modifiedPointGDI.Y), world.Viewport.Height - 1);
                        break;
                    }
            }

            var modifiedPoint2D = world.Viewport.ConvertPointGDITo2D(modifiedPointGDI);

            // The point is re-expressed in projector pixels for the second limit.
            var modifiedPointGDIC = world.Projector.ConvertPoint2DToGDI(modifiedPoint2D);

            // プロジェクタ制限
            switch (world.ViewMode)
            {
                // Single and Divide clamp to 0..resolution, with the resolution value itself
                // allowed. Small skips this limit.
                case ViewMode.Single:
                case ViewMode.Divide:
                    {
                        modifiedPointGDIC.X = Math.Min(Math.Max(0.0, modifiedPointGDIC.X), world.Projector.HorizontalResolution);
                        modifiedPointGDIC.Y = Math.Min(Math.Max(0.0, modifiedPointGDIC.Y), world.Projector.VerticalResolution);
                        break;
                    }
                case ViewMode.Small:
                    {
                        break;
                    }
            }

            // スクリーン制限
            var modifiedPoint2DC = world.Projector.ConvertPointGDITo2D(modifiedPointGDIC);

            // World applies the limiter mode and reports whether the screen accepted the new
            // point.
            var bIsMouseMove = world.SetDesiredHardPoint2DToScreen(screenIndex, vertexIndex, modifiedPoint2DC, world.EditMode, world.Viewport, world.Projector, world.LimitterMode, geometricType, blendMapEditMode);

            // Only an accepted move updates the stored grab position. A rejected one leaves the
            // old position.
            if (bIsMouseMove)
            {
                // 移動させた新しいグラブ点を格納
                keyboardGrabbedHardPointIndex.HardPoint2D = modifiedPoint2DC;
               
                switch (world.ViewMode)
                {
                    // After an accepted move in Single or Divide, the screen is asked to bring its
                    // meshes back inside the projector. Small skips this.
                    case ViewMode.Single:
                    case ViewMode.Divide:
                        {
                            world.Screens[screenIndex].ReduceScreenForAllMeshIsInProjector(world.Projector, world.LimitterMode, geometricType, blendMapEditMode);
                            break;
                        }
                }
            }
        }
    }
}
