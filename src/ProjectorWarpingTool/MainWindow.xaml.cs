/*
 * Handles mouse editing on the rendered canvas, canvas sizing for each view mode, and the File and
 * Edit menu commands for the warp map held in the world field. A plain press near a hard point
 * grabs it. A Ctrl press toggles it in subHardPointIndexes. Moves while grabbed go through
 * screenPositionRecalc, and the release adjusts the mesh, re-reads hard points and records an undo
 * step through CreateUndoRedoData. New, Open, Undo and Redo each build or load a World, map its
 * first screen's class name to a screen type number, store it in the world field, then resync the
 * view, menus and preview. Every menu handler shown returns at once while mainToolBar1 is
 * disabled.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using WarpMapMaker2;
using ProjectorCommon;
using Microsoft.Win32;

using R = ProjectorWarpingTool.Properties.Resources;

namespace ProjectorWarpingTool
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Does nothing when the model info's delta flag is set and the canvas scroll viewer is
        /// disabled. Otherwise, if no point is grabbed, it finds the hard point nearest the click
        /// after converting canvas coordinates to viewport 2D. A plain click grabs that point. A
        /// Ctrl+click only toggles its selection. Mouse capture is not taken here; it begins on the
        /// first move in canvasRendered_MouseMove.
        /// </summary>
        private void canvasRendered_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Modifiers is a flags value, so masking detects Control even when Shift or Alt are
            // held too.
            bool isControlPressed = (Keyboard.Modifiers & ModifierKeys.Control) != 0;

            if ((this.m_pjModelInfo.m_bDeltaModelFlag == true) && (this.scrollviewer_CanvasRendered.IsEnabled == false))
            {
                return;
            }
            // サブ頂点選択モードじゃない時...
            if ((this.mouseGrabbedHardPointIndex == null))
            {
                PointGDI mousePosition = this.canvasRendered_NormalizeMousePosition(e);
                // A null result means no hard point was close enough, and the click then changes
                // nothing.
                HardPointIndex hpi = hardPoints
                                                .SearchNearestHardPointIndex(
                                                        world.Viewport.ConvertPointGDITo2D(mousePosition), world);
                if (hpi != null)
                {
                    if (!isControlPressed)
                    {
                        // マウスをつかんでいる時は、ずっとHandカーソルにしておく
                        this.Cursor = Cursors.Hand;

                        // Setting this index makes later moves count as a drag and makes MouseUp
                        // finish the edit.
                        mouseGrabbedHardPointIndex = hpi;
                        // Hard points are re-read from the screens and a render is reserved, so
                        // the grab shows at once.
                        hardPoints
                            .GetHardPointFromScreens(world.Screens, world.Viewport, world.EditMode);
                        this.bIsRenderReserved = true;

                        // The keyboard-grabbed index is set to the same point through the
                        // controller, so both selections agree.
                        Controller.KeyBoardGrabbedHardPointIndexSet(ref world, ref keyboardGrabbedHardPointIndex, ref hpi);
                    }
                    else
                    {
                        bool exists = false;
                        HardPointIndex buffHPI = null;
                        // Entries are matched by ScreenIndex and VertexIndex rather than by
                        // reference. The loop does not stop at a match, so buffHPI ends up as the
                        // last equal entry.
                        foreach (HardPointIndex variabletHPI in this.subHardPointIndexes)
                        {
                            if ((variabletHPI.ScreenIndex == hpi.ScreenIndex) && (variabletHPI.VertexIndex == hpi.VertexIndex))
                            {
                                exists = true;
                                buffHPI = variabletHPI;
                            }
                        }

                        // This makes Ctrl+click a toggle: a point already in the set is removed,
                        // and a second Ctrl+click on it adds it back.
                        if (exists == true)
                        {
                            this.subHardPointIndexes.Remove(buffHPI);
                        }
                        else
                        {
                            this.subHardPointIndexes.Add(hpi);
                        }

                        this.bIsRenderReserved = true;
                    }
                }

            }
            // Runs for a fresh grab and for a grab already in progress. It converts the grabbed
            // vertex index into mesh horizontal and vertical indices, always through Screens[0]
            // whatever ScreenIndex holds.
            if (mouseGrabbedHardPointIndex != null)
            {
                world.Screens[0].ConvertMouseGrabbedHardPointToMeshHVIndex(mouseGrabbedHardPointIndex.VertexIndex,
                                                                          world.EditMode,
                                                                          out LastGrabbedHardPointIndexH,
                                                                          out LastGrabbedHardPointIndexV);
            }
        }

        // マウスボタンを離したら
        private void canvasRendered_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // マウスカーソルをArrowに...
            this.Cursor = Cursors.Arrow;
            // Records the mesh H/V indices of the point being released before the grab is cleared
            // below.
            if (mouseGrabbedHardPointIndex != null)
            {
                world.Screens[0].ConvertMouseGrabbedHardPointToMeshHVIndex(mouseGrabbedHardPointIndex.VertexIndex,
                                                                          world.EditMode,
                                                                          out LastGrabbedHardPointIndexH,
                                                                          out LastGrabbedHardPointIndexV);
            }
            // マウスをつかんでいたら...(↑で既に、つかんでいる時はメッシュは変形されている）
            if (mouseGrabbedHardPointIndex != null)
            {
                int grabbedScreenIndex = mouseGrabbedHardPointIndex.ScreenIndex;
                // The grab is cleared before the capture check, so a press and release without
                // movement still ends the grab.
                mouseGrabbedHardPointIndex = null;
                // Capture is only taken in MouseMove. A click with no drag therefore returns here
                // without mesh reduction, without an undo step and without setting bEditFlag.
                if (bCaptureMouse == false)
                {
                    return;
                }
                canvasRendered.ReleaseMouseCapture();
                bCaptureMouse = false;
                // In blend map edit mode the dragged mesh is kept as it is. Otherwise the first
                // screen is reduced with the current limiter mode and the model info's geometric
                // type.
                if (world.Projector.BlendMapEditMode == false)
                {
                    world.Screens[0].ReduceScreenForAllMeshIsInProjector(world.Projector,
                                                                   world.LimitterMode,
                                                                   m_pjModelInfo.getGeometricType(),
                                                                   world.Projector.BlendMapEditMode);
                }
                // Hard points are re-read after the reduction so their markers match the adjusted
                // mesh.
                hardPoints.GetHardPointFromScreens(world.Screens, world.Viewport, world.EditMode);
                bIsRenderReserved = true;
                // プレビューモードだったら...
                if (bPreviewMode == true)
                {
                    UpdatePreview();
                }

                // One undo snapshot is taken per completed drag. Setting bEditFlag then makes New
                // and Open ask before discarding the work.
                CreateUndoRedoData(false);
                bEditFlag = true;
            }
        }

        // ソフトポイント上でマウスがムーブしたらマウスカーソルをHandにしておく

        private void canvasRendered_MouseMove(object sender, MouseEventArgs e)
        {
            // Without a grab only the cursor changes: Hand when a hard point is near enough to
            // grab, Arrow otherwise.
            if (mouseGrabbedHardPointIndex == null)
            {
                PointGDI mousePosition = this.canvasRendered_NormalizeMousePosition(e);
                if (hardPoints.SearchNearestHardPointIndex(world.Viewport
                                                              .ConvertPointGDITo2D(mousePosition), world)
                     != null)
                {
                    this.Cursor = Cursors.Hand;
                }
                else
                {
                    this.Cursor = Cursors.Arrow;
                }
                return;
            }

            PointGDI currentMousePosition = this.canvasRendered_NormalizeMousePosition(e);
            // Capture is taken on the first move of a drag, so the canvas keeps getting moves and
            // the release outside its bounds. MouseUp relies on bCaptureMouse to tell a real drag
            // from a plain click.
            if (bCaptureMouse == false)
            {
                canvasRendered.CaptureMouse();
                bCaptureMouse = true;
            }
            // マウスがソフトポイントをつかんでいる時は...
            if (this.screenPositionRecalc(mouseGrabbedHardPointIndex, world.Viewport.ConvertPointGDITo2D(currentMousePosition), subHardPointIndexes))
            {
                // screenPositionRecalc is given the grabbed point, the new position and the
                // sub-point set. When it returns true, the keyboard selection follows the grabbed
                // point and a render is reserved.
                Controller.KeyBoardGrabbedHardPointIndexSet(ref world, ref keyboardGrabbedHardPointIndex, ref mouseGrabbedHardPointIndex);
                this.bIsRenderReserved = true;
                this.Cursor = Cursors.Hand;
            }
            else
            {
                // A false result only shows the No cursor; nothing is reserved for rendering.
                this.Cursor = Cursors.No;
            }
        }

        /// <summary>
        /// Sizes the canvas for the current view mode. OneToOne and Small derive the size from the
        /// projector resolution and use automatic scrollbars. FillWindow fits the projector aspect
        /// into the window and hides the scrollbars. The method returns early when there is no
        /// world yet or while bInitializing is set; otherwise it always reserves a render.
        /// </summary>
        private void RecalcViewMode()
        {
            if (world == null)
            {
                return;
            }
            if (bInitializing)
            {
                return;
            }
            ViewMode viewMode = world.ViewMode;
            switch (viewMode)
            {
                case ViewMode.OneToOne:
                    this.canvasRendered.Width = world.Projector.HorizontalResolution;
                    this.canvasRendered.Height = world.Projector.VerticalResolution;
                    this.scrollviewer_CanvasRendered.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                    this.scrollviewer_CanvasRendered.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    break;

                case ViewMode.FillWindow:
                    // The available area is the grid's full width by the actual height of row 4 of
                    // the main grid.
                    Size2D containerSize = new Size2D(this.grid_MainWindow.ActualWidth, this.grid_MainWindow.RowDefinitions[4].ActualHeight);
                    Size2D aspect = new Size2D((double)world.Projector.HorizontalResolution, (double)world.Projector.VerticalResolution);
                    // FillAspect's result replaces both canvas dimensions. The scrollbars are
                    // hidden because the canvas is sized from the window's own area.
                    Size2D size2d2 = WarpMapMaker2.Common.FillAspect(containerSize, aspect);
                    this.canvasRendered.Width = (double)size2d2.Width;
                    this.canvasRendered.Height = (double)size2d2.Height;
                    this.scrollviewer_CanvasRendered.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                    this.scrollviewer_CanvasRendered.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                    break;

                case ViewMode.Small:
                    // The slider value scales both axes equally. For example, a 1000 by 800
                    // projector with the slider at 0.5 gives a 500 by 400 canvas.
                    this.canvasRendered.Width = ((double)world.Projector.HorizontalResolution) * this.sliderVideModeSmallZoomFactor.Value;
                    this.canvasRendered.Height = ((double)world.Projector.VerticalResolution) * this.sliderVideModeSmallZoomFactor.Value;
                    this.scrollviewer_CanvasRendered.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                    this.scrollviewer_CanvasRendered.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    break;
            }
            bIsRenderReserved = true;
        }

        /// <summary>
        /// Every resize recomputes the canvas, although only FillWindow depends on the container
        /// size.
        /// </summary>
        private void Grid_MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RecalcViewMode();
        }

        private void Menu_File_New(object sender, RoutedEventArgs e)
        {
            if (this.mainToolBar1.IsEnabled == false)
            {
                return;
            }

            // With unsaved edits the user must confirm. Answering No leaves the current world and
            // selections untouched.
            if (bEditFlag)
            {
                if (CustomMsgBox.Show(this, R.Message1, R.MainWindow_Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }
            }
            bEditFlag = false;

            // Selections are dropped because their indices refer to the mesh being discarded.
            subHardPointIndexes.Clear();
            keyboardGrabbedHardPointIndex = null;

            // Blend map edit mode is switched off first. Edit and limiter modes carry over to the
            // new world, but the view mode is always reset to FillWindow.
            world.Projector.BlendMapEditMode = false; 

            EditMode oldEditMode = world.EditMode;
            ViewMode oldViewMode = ViewMode.FillWindow;
            LimitterMode oldLimitterMode = world.LimitterMode;
            world = null;

            int horizontalResolution;
            int verticalResolution;
            double horizontalOffset;
            double verticalOffset;
            double fieldOfView;
            double fieldOfViewWide;
            double fieldOfViewTele;
            int lensType;
            int geometricType;
            int projectorModelType;
            int warpMapVersion;

            // When model info is present, every projector parameter comes from it. The else branch
            // picks a projector database entry from fixed query arguments, chosen by geometric
            // type and model ID, and writes the values it finds back into the model info so later
            // reads agree.
            if (m_pjModelInfo != null)
            {
                horizontalResolution = m_pjModelInfo.getHorizontalResolution();
                verticalResolution = m_pjModelInfo.getVerticalResolution();
                horizontalOffset = m_pjModelInfo.getHorizontalOffset();
                verticalOffset = m_pjModelInfo.getVerticalOffset();
                fieldOfView = m_pjModelInfo.getFieldOfView();
                fieldOfViewWide = m_pjModelInfo.getFieldOfViewWide();
                fieldOfViewTele = m_pjModelInfo.getFieldOfViewTele();
                lensType = m_pjModelInfo.getLensType();
                geometricType = m_pjModelInfo.getGeometricType();
                projectorModelType = m_pjModelInfo.getProjectorModelType();
                warpMapVersion = m_pjModelInfo.getWarpMapVersion();
            }
            else
            {
                ProjectorDatabase projectorDatabase = new ProjectorDatabase();
                int ind;
                // Geometric type 1 with either of the two listed model IDs queries with first
                // argument 2 and lens type 0x13, and the second ID switches geometric type to 3.
                // Any other geometric type 1 uses first argument 1 and lens type 2. Every other
                // geometric type uses first argument 0, lens type 3 and geometric type 0.
                if (this.m_pjModelInfo.getGeometricType() == 1)
                {
                    if ((this.m_pjModelInfo.getModelID() == 32850) || (this.m_pjModelInfo.getModelID() == 0x80C9))
                    {
                        ind = projectorDatabase.ConvertQueryToDatabaseID(2, 0x780, 0x4b0, 3, this.m_pjModelInfo.getWarpMapVersion());
                        lensType = 0x13;
                        geometricType = 1;
                        if (this.m_pjModelInfo.getModelID() == 0x80C9)
                        {
                            geometricType = 3;
                        }
                    }
                    else
                    {
                        ind = projectorDatabase.ConvertQueryToDatabaseID(1, 0x780, 0x4b0, 2, this.m_pjModelInfo.getWarpMapVersion());
                        lensType = 2;
                        geometricType = 1;
                    }
                }
                else
                {
                    ind = projectorDatabase.ConvertQueryToDatabaseID(0, 0x780, 0x4b0, 3, this.m_pjModelInfo.getWarpMapVersion());
                    lensType = 3;
                    geometricType = 0;
                }
                horizontalResolution = projectorDatabase.Database[ind].HorizontalResolution;
                verticalResolution = projectorDatabase.Database[ind].VerticalResolution;
                horizontalOffset = projectorDatabase.Database[ind].HorizontalOffset;
                verticalOffset = projectorDatabase.Database[ind].VerticalOffset;
                // Only the main field of view is rounded to a whole number here; the wide and tele
                // values are used as stored.
                fieldOfView = Math.Round(projectorDatabase.Database[ind].FieldOfView);
                fieldOfViewWide = projectorDatabase.Database[ind].FieldOfViewWide;
                fieldOfViewTele = projectorDatabase.Database[ind].FieldOfViewTele;
                projectorModelType = this.m_pjModelInfo.getProjectorModelType();
                warpMapVersion = this.m_pjModelInfo.getWarpMapVersion();
                this.m_pjModelInfo.setHorizontalResolution(horizontalResolution);
                this.m_pjModelInfo.setVerticalResilution(verticalResolution);
                this.m_pjModelInfo.setHorizontalOffset(horizontalOffset);
                this.m_pjModelInfo.setVerticalOffset(verticalOffset);
                this.m_pjModelInfo.setFieldOfView(fieldOfView);
                this.m_pjModelInfo.setFieldOfViewWide(fieldOfViewWide);
                this.m_pjModelInfo.setFieldOfViewTele(fieldOfViewTele);
                this.m_pjModelInfo.setLensType(lensType);
            }

            // Offsets are passed through only for these geometric type and lens type pairs; every
            // other pair gets zero offsets. For example, geometric type 1 with lens type 6 keeps
            // both offsets, while geometric type 0 with lens type 3 builds the projector with 0.0
            // and 0.0.
            if (((geometricType == 0) && (lensType == 8)) ||
                ((geometricType == 1) && ((lensType == 6) || (lensType == 0x18))) ||
                ((geometricType == 3) && (lensType == 0x18)))
                this.projector = new WarpMapMaker2.ProjectorSetting(horizontalResolution, verticalResolution, horizontalOffset, verticalOffset, fieldOfView, lensType, geometricType, false, projectorModelType, warpMapVersion, "");
            else
                this.projector = new WarpMapMaker2.ProjectorSetting(horizontalResolution, verticalResolution, 0.0, 0.0, fieldOfView, lensType, geometricType, false, projectorModelType, warpMapVersion, "");

            // The new world is built from the projector alone, with its default screens.
            this.world = new WarpMapMaker2.World(this.projector);

            if (world != null)
            {
                world.EditMode = oldEditMode;
                world.ViewMode = oldViewMode;
                world.LimitterMode = oldLimitterMode;

                // The screen type number comes from the runtime class name of the first screen,
                // and unknown names fall back to 0. Open, Undo and Redo map the same names through
                // ScreenTypeChange, while New sets screen_type directly.
                string typeName = world.Screens[0].GetType().Name;
                if (typeName == "FlatScreen") screen_type = 0;
                else if (typeName == "HorizontalCylindricalScreen") screen_type = 1;
                else if (typeName == "VerticalCylindricalScreen") screen_type = 2;
                else if (typeName == "SphericalScreen") screen_type = 3;
                else if (typeName == "ToricScreen") screen_type = 4;
                else if (typeName == "HorizontalFoldedScreen") screen_type = 5; 
                else if (typeName == "VerticalFoldedScreen") screen_type = 6;
                else if (typeName == "CoarseGridScreen") screen_type = 7;
                else screen_type = 0;
                this.RefreshView(world);
                UpdateMenu_Undo(false);
                UpdateMenu_Redo(false);
                // Resetting the index to -1 before CreateUndoRedoData starts a fresh history from
                // the new world, with both Undo and Redo disabled.
                indexUndoRedo = -1;
                CreateUndoRedoData(false);
                UpdateMenu_SendWarpMap(world);
                UpdateMenu_ScreenType(world.Screens[0]);
                UpdateMenu_ProjectorAngle(world.Projector.HorizontalOffset,
                                          world.Projector.VerticalOffset,
                                          world.Projector.HorizontalFieldOfViewInDegree);
                UpdateMenu_ViewMode(world.ViewMode);
                UpdateMenu_BlendMapEditMode();

                if (this.bPreviewMode == true)
                {
                    this.UpdatePreview();
                }
            }
        }

        // メニュー＞ファイル＞ロード(フォワードマップ)...
        private void Menu_File_Open(object sender, RoutedEventArgs e)
        {
            if (this.mainToolBar1.IsEnabled == false)
            {
                return;
            }
            // The current limiter mode is kept so the loaded world uses it instead of the mode
            // stored in the file.
            LimitterMode oldLimitterMode = world.LimitterMode;
            Microsoft.Win32.OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = ".warp2";
            dlg.Filter = "WarpMap File|*.warp2";
            // Only a true result continues; a cancelled dialog leaves everything unchanged.
            bool? result = dlg.ShowDialog();
            string fileName = dlg.FileName;
            if (result == true)
            {
                if ((fileName != null) && (fileName != ""))
                {
                    // This local world shadows the field. Until the assignment near the end,
                    // this.world still holds the current world, and the checks below compare it
                    // against the loaded one.
                    World world = null;
                    try
                    {
                        XmlSerializer xmlSerializer = new XmlSerializer(typeof(World));
                        StreamReader streamReader = new StreamReader(fileName);
                        world = new World();
                        // The file is normalized with its own geometric type and blend map mode.
                        // XmlSerializer reports malformed content as InvalidOperationException,
                        // which is the only exception caught here.
                        world = (World)xmlSerializer.Deserialize(streamReader);
                        world.NormalizeAfterDeSerialize(world.Projector.GeometricType, world.Projector.BlendMapEditMode);
                        streamReader.Close();
                    }
                    catch (InvalidOperationException ex)
                    {
                        CustomMsgBox.Show(this, ex.Message.ToString(), R.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    // Lens types are remapped before the lock comparison: geometric type 0 with
                    // lens 4 becomes 3, and geometric type 1 or 3 with lens 0x14 becomes 0x13.
                    if ((world.Projector.GeometricType == 0) && (world.Projector.LensType == 4))
                        world.Projector.LensType = 3;
                    if ((world.Projector.GeometricType == 1) && (world.Projector.LensType == 0x14))
                        world.Projector.LensType = 0x13;
                    if ((world.Projector.GeometricType == 3) && (world.Projector.LensType == 0x14))
                        world.Projector.LensType = 0x13;

                    bool resolutionLock = m_pjModelInfo.getResolutionFlag();
                    bool lensTypeLock = m_pjModelInfo.getLensTypeFlag();

                    // When an IP address is set and the D3 flag is off, a file saved in blend map
                    // edit mode is refused.
                    if ((m_pjModelInfo.getIPaddress().Length != 0) && (m_pjModelInfo.getD3Flag() == false) && (world.Projector.BlendMapEditMode))
                    {
                        CustomMsgBox.Show(this, R.Message54, R.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    // With the resolution lock on, the file must match the current resolution on
                    // both axes. The lens type lock below works the same way for the lens type.
                    if (resolutionLock)
                        if ((this.world.Projector.HorizontalResolution != world.Projector.HorizontalResolution) || (this.world.Projector.VerticalResolution != world.Projector.VerticalResolution))
                        {
                            CustomMsgBox.Show(this, R.Message2_1, R.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                    if (lensTypeLock)
                        if (this.world.Projector.LensType != world.Projector.LensType)
                        {
                            CustomMsgBox.Show(this, R.Message2_2, R.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                    // Version checks apply only when an IP address is set. Versions 2 and 3 are
                    // accepted in either direction, except when the current projector has model
                    // type 0 at the listed resolution. Any other pair must match exactly. For
                    // example, current 2 and loaded 3 on model type 1 passes, while current 2 and
                    // loaded 4 is refused.
                    if (m_pjModelInfo.getIPaddress().Length != 0)
                    {
                        if (((this.world.Projector.WarpMapVersion == 2) && (world.Projector.WarpMapVersion == 3)) || ((this.world.Projector.WarpMapVersion == 3) && (world.Projector.WarpMapVersion == 2)))
                        {
                            if ((this.world.Projector.ProjectorModelType == 0) && (this.world.Projector.HorizontalResolution == 0x500) && (this.world.Projector.VerticalResolution == 800))
                            {
                                CustomMsgBox.Show(this, R.Message59, R.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                                return;
                            }
                        }
                        else
                        {
                            if (this.world.Projector.WarpMapVersion != world.Projector.WarpMapVersion)
                            {
                                CustomMsgBox.Show(this, R.Message59, R.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                                return;
                            }
                        }
                    }

                    // A geometric type of -1 is counted as 0, so -1 against 0 passes, while 0
                    // against 1 is refused when an IP address is set.
                    int currentGeometricType = this.world.Projector.GeometricType;
                    int loadedGeometricType = world.Projector.GeometricType;
                    if (currentGeometricType == -1) currentGeometricType = 0;
                    if (loadedGeometricType == -1) loadedGeometricType = 0;
                    if ((currentGeometricType != loadedGeometricType) && (m_pjModelInfo.getIPaddress().Length != 0))
                    {
                        CustomMsgBox.Show(this, R.Message59, R.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    // The unsaved-changes question comes after all compatibility checks, so an
                    // incompatible file is refused without asking.
                    if (this.bEditFlag == true)
                    {
                        if (CustomMsgBox.Show(this, R.Message1, R.MainWindow_Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                        {
                            return;
                        }
                    }
                    // For a blend map file with an IP address and the D3 flag set, the projector's
                    // preview must be off before loading. If preview mode is active with an open
                    // socket, that connection is reused. Otherwise a temporary PJCommand is opened
                    // and closed. Any failed read, write or connection aborts the load with a
                    // message.
                    if ((m_pjModelInfo.getIPaddress().Length != 0) && (m_pjModelInfo.getD3Flag()) && (world.Projector.BlendMapEditMode))
                    {
                        if ((this.bPreviewMode == true) && ((this.pjCommand != null) && (this.pjCommand.getSocket() != null)))
                        {
                            ushort preview = 0;
                            if (this.pjCommand.OperationGet(eOperationId.Preview, ref preview) != eOperationResultType.Success)
                            {
                                CustomMsgBox.Show(this, R.Message57, R.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                                return;
                            }
                            if (preview == 1)
                            {
                                if (this.pjCommand.OperationSet(eOperationId.Preview, 0) != eOperationResultType.Success)
                                {
                                    CustomMsgBox.Show(this, R.Message47, R.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                                    return;
                                }
                            }
                            // Preview mode ends here, so the UpdatePreview at the end of the load
                            // is skipped on this path.
                            this.pjTimer.Stop();
                            this.bPreviewMode = false;
                            this.pjCommand.CloseSocket();
                        }
                        else
                        {
                            PJCommand command = new PJCommand(this.m_pjModelInfo.getIPaddress(), 9720);
                            if (command.OpenSocket())
                            {
                                ushort preview = 0;
                                if (command.OperationGet(eOperationId.Preview, ref preview) != eOperationResultType.Success)
                                {
                                    CustomMsgBox.Show(this, R.Message57, R.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                                    command.CloseSocket();
                                    return;
                                }
                                if (preview == 1)
                                {
                                    if (command.OperationSet(eOperationId.Preview, 0) != eOperationResultType.Success)
                                    {
                                        CustomMsgBox.Show(this, R.Message47, R.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                                        command.CloseSocket();
                                        return;
                                    }
                                }
                                command.CloseSocket();
                            }
                            else
                            {
                                CustomMsgBox.Show(this, R.Message57, R.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                                return;
                            }
                        }
                    }

                    // Model info takes the loaded types before ChangeResolution and ChangeLensType
                    // run.
                    m_pjModelInfo.setGeometricType(world.Projector.GeometricType);
                    m_pjModelInfo.setProjectorModelType(world.Projector.ProjectorModelType);
                    m_pjModelInfo.setWarpMapVersion(world.Projector.WarpMapVersion);

                    // bLoadData is set only around these two calls. A locked setting is not
                    // changed because it already matched the file in the checks above.
                    bLoadData = true;
                    if (!resolutionLock)
                        ChangeResolution(world.Projector.HorizontalResolution, world.Projector.VerticalResolution, world.Projector.BlendMapEditMode);
                    if (!lensTypeLock)
                        ChangeLensType(world.Projector.LensType, world.Projector.BlendMapEditMode);
                    bLoadData = false;

                    // The screen type is changed after the resolution and lens changes, which build
                    // a flat world, so screen_type matches the loaded screen.
                    string typeName = world.Screens[0].GetType().Name;
                    if (typeName == "FlatScreen") this.ScreenTypeChange(0);
                    else if (typeName == "HorizontalCylindricalScreen") this.ScreenTypeChange(1);
                    else if (typeName == "VerticalCylindricalScreen") this.ScreenTypeChange(2);
                    else if (typeName == "SphericalScreen") this.ScreenTypeChange(3);
                    else if (typeName == "ToricScreen") this.ScreenTypeChange(4);
                    else if (typeName == "HorizontalFoldedScreen") this.ScreenTypeChange(5);
                    else if (typeName == "VerticalFoldedScreen") this.ScreenTypeChange(6);
                    else if (typeName == "CoarseGridScreen") this.ScreenTypeChange(7);
                    else this.ScreenTypeChange(0);

                    // The loaded world replaces the current one only after every check has passed
                    // and the screen type has been applied.
                    this.world = world;
                    if (world != null)
                    {
                        // The limiter mode comes from the previous world. The edit and view modes
                        // come from the file, and the menus are updated to show them.
                        world.LimitterMode = oldLimitterMode;
                        this.RefreshView(world);
                        UpdateMenu_Undo(false);
                        UpdateMenu_Redo(false);
                        // Loading restarts the undo history from the loaded world.
                        indexUndoRedo = -1;
                        CreateUndoRedoData(false);
                        UpdateMenu_SendWarpMap(world);
                        UpdateMenu_Resolution(world.Projector.HorizontalResolution, world.Projector.VerticalResolution, resolutionLock, world.Projector.GeometricType);
                        UpdateMenu_LensType(world.Projector.LensType, lensTypeLock);
                        UpdateMenu_ScreenType(world.Screens[0]);
                        UpdateMenu_ProjectorAngle(world.Projector.HorizontalOffset,
                                                  world.Projector.VerticalOffset,
                                                  world.Projector.HorizontalFieldOfViewInDegree);
                        UpdateMenu_BlendMapEditMode(); 
                        UpdateMenu_EditMode(world.EditMode);
                        UpdateMenu_ViewMode(world.ViewMode);
                        if (bPreviewMode)
                        {
                            UpdatePreview();
                        }
                    }
                }
                else
                {
                    // Reached when the dialog returned true but gave an empty file name.
                    CustomMsgBox.Show(this, R.Message3, R.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        // メニュー＞ファイル＞保存(フォワードマップ)
        private void Menu_File_Save(object sender, RoutedEventArgs e)
        {
            if (this.mainToolBar1.IsEnabled == false)
            {
                return;
            }

            // The whole world is written as XML. bEditFlag is cleared only when serialization
            // succeeds, so a failed save keeps the unsaved-changes prompt.
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.DefaultExt = ".warp2";
            dlg.Filter = "WarpMap File|*.warp2";
            Nullable<bool> result = dlg.ShowDialog();
            if (result == true)
            {
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(World));
                    StreamWriter streamWriter = new StreamWriter(dlg.FileName);
                    serializer.Serialize(streamWriter, world);
                    streamWriter.Close();
                    this.bEditFlag = false;
                }
                catch (InvalidOperationException ex)
                {
                    CustomMsgBox.Show(this, ex.Message.ToString(), R.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        // メニュー＞ファイル＞終了
        private void Menu_File_Exit(object sender, RoutedEventArgs e)
        {
            if (this.mainToolBar1.IsEnabled == false)
            {
                return;
            }

            this.Close();
        }

        // メニュー＞編集＞Undo
        private void Menu_Edit_Undo(object sender, RoutedEventArgs e)
        {
            if (this.mainToolBar1.IsEnabled == false)
            {
                return;
            }

            // These modes are kept so the restored snapshot uses the current edit, view and
            // limiter modes rather than the ones stored in the file.
            EditMode oldEditMode = this.world.EditMode;
            ViewMode oldViewMode = this.world.ViewMode;
            LimitterMode oldLimitterMode = this.world.LimitterMode;

            // Both menus are disabled first and re-enabled at the end only on success, so any
            // early return leaves both disabled.
            this.UpdateMenu_Undo(false);
            this.UpdateMenu_Redo(false);

            this.bEditFlag = true;
            // Selections are dropped because their indices may not exist in the restored mesh.
            this.subHardPointIndexes.Clear();

            this.keyboardGrabbedHardPointIndex = null;

            // For example, an index of 3 becomes 2 and forwardmap.2 is read. At index 0 it would
            // become -1, so it is clamped back to 0 and nothing is restored.
            --indexUndoRedo;
            if (indexUndoRedo < 0)
            {
                indexUndoRedo = 0;
                return;
            }
            // GetDirectoryName strips the trailing separator that GetTempPath returns, and the
            // name is then appended, giving a path ending in \forwardmap.2 for index 2.
            string fileName = System.IO.Path.GetDirectoryName(System.IO.Path.GetTempPath()) + "\\forwardmap." + indexUndoRedo.ToString();
            World world = null;
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(World));
                StreamReader streamReader = new StreamReader(fileName);
                world = new World();
                world = (World)xmlSerializer.Deserialize(streamReader);
                // Snapshots are normalized with the model info's geometric type, whereas Open uses
                // the type stored in the file.
                world.NormalizeAfterDeSerialize(m_pjModelInfo.getGeometricType(), world.Projector.BlendMapEditMode);
                streamReader.Close();
            }
            catch (InvalidOperationException ex)
            {
                CustomMsgBox.Show(this, ex.Message.ToString(), R.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The screen type is applied before the field is replaced, in the same order as Open.
            string typeName = world.Screens[0].GetType().Name;
            if (typeName == "FlatScreen") this.ScreenTypeChange(0);
            else if (typeName == "HorizontalCylindricalScreen") this.ScreenTypeChange(1);
            else if (typeName == "VerticalCylindricalScreen") this.ScreenTypeChange(2);
            else if (typeName == "SphericalScreen") this.ScreenTypeChange(3);
            else if (typeName == "ToricScreen") this.ScreenTypeChange(4);
            else if (typeName == "HorizontalFoldedScreen") this.ScreenTypeChange(5);
            else if (typeName == "VerticalFoldedScreen") this.ScreenTypeChange(6);
            else if (typeName == "CoarseGridScreen") this.ScreenTypeChange(7);
            else this.ScreenTypeChange(0);

            this.world = world;
            if (world != null)
            {
                world.EditMode = oldEditMode;
                world.ViewMode = oldViewMode;
                world.LimitterMode = oldLimitterMode;
                this.RefreshView(world);
                UpdateMenu_SendWarpMap(world);
                UpdateMenu_ProjectorAngle(world.Projector.HorizontalOffset,
                                          world.Projector.VerticalOffset,
                                          world.Projector.HorizontalFieldOfViewInDegree);
                UpdateMenu_BlendMapEditMode();

                // プレビューモードだったら...
                if (this.bPreviewMode == true)
                {
                    this.UpdatePreview();
                }

                // Undo stays available while an earlier snapshot remains. Redo is enabled because
                // the step just left is now ahead.
                if (indexUndoRedo > 0)
                {
                    this.UpdateMenu_Undo(true);
                }
                if (!this.menuRedo.IsEnabled)
                {
                    this.UpdateMenu_Redo(true);
                }
            }
        }

        // メニュー＞編集＞Redo
        private void Menu_Edit_Redo(object sender, RoutedEventArgs e)
        {
            if (this.mainToolBar1.IsEnabled == false)
            {
                return;
            }

            EditMode oldEditMode = this.world.EditMode;
            ViewMode oldViewMode = this.world.ViewMode;
            LimitterMode oldLimitterMode = this.world.LimitterMode;

            this.UpdateMenu_Undo(false);
            this.UpdateMenu_Redo(false);

            this.bEditFlag = true;
            this.subHardPointIndexes.Clear();

            this.keyboardGrabbedHardPointIndex = null;

            // The upper bound is kept through the menu state. Redo is re-enabled below only while
            // indexRedoLimit exceeds the new index. For example, index 1 with limit 3 reads
            // forwardmap.2 and keeps Redo enabled, and the next step to 3 disables it.
            ++indexUndoRedo;
            string fileName = System.IO.Path.GetDirectoryName(System.IO.Path.GetTempPath()) + "\\forwardmap." + indexUndoRedo.ToString();
            World world = null;
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(World));
                StreamReader streamReader = new StreamReader(fileName);
                world = new World();
                world = (World)xmlSerializer.Deserialize(streamReader);
                world.NormalizeAfterDeSerialize(m_pjModelInfo.getGeometricType(), world.Projector.BlendMapEditMode);
                streamReader.Close();
            }
            catch (InvalidOperationException ex)
            {
                CustomMsgBox.Show(this, ex.Message.ToString(), R.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            string typeName = world.Screens[0].GetType().Name;
            if (typeName == "FlatScreen") this.ScreenTypeChange(0);
            else if (typeName == "HorizontalCylindricalScreen") this.ScreenTypeChange(1);
            else if (typeName == "VerticalCylindricalScreen") this.ScreenTypeChange(2);
            else if (typeName == "SphericalScreen") this.ScreenTypeChange(3);
            else if (typeName == "ToricScreen") this.ScreenTypeChange(4);
            else if (typeName == "HorizontalFoldedScreen") this.ScreenTypeChange(5);
            else if (typeName == "VerticalFoldedScreen") this.ScreenTypeChange(6);
            else if (typeName == "CoarseGridScreen") this.ScreenTypeChange(7);
            else this.ScreenTypeChange(0);

            this.world = world;
            if (world != null)
            {
                world.EditMode = oldEditMode;
                world.ViewMode = oldViewMode;
                world.LimitterMode = oldLimitterMode;
                this.RefreshView(world);
                UpdateMenu_SendWarpMap(world);
                UpdateMenu_ProjectorAngle(world.Projector.HorizontalOffset,
                                          world.Projector.VerticalOffset,
                                          world.Projector.HorizontalFieldOfViewInDegree);
                UpdateMenu_BlendMapEditMode();

                // プレビューモードだったら...
                if (this.bPreviewMode == true)
                {
                    this.UpdatePreview();
                }

                // After a redo an earlier snapshot always exists, so Undo is enabled.
                if (!this.menuUndo.IsEnabled)
                {
                    this.UpdateMenu_Undo(true);
                }
                if (this.indexRedoLimit > indexUndoRedo)
                {
                    this.UpdateMenu_Redo(true);
                }
            }
        }

        // ズームイン
        private void Menu_Edit_ZoomIn(object sender, RoutedEventArgs e)
        {
            if (this.mainToolBar1.IsEnabled == false)
            {
                return;
            }

            // Moves screen 0 by 0.0, 0.0 and 0.01 through MoveScreen's three offset arguments. The
            // first screen is then reduced as a drag release does, but here whatever the blend map
            // edit mode.
            world.MoveScreen(0, 0.0, 0.0, 0.01, this.m_pjModelInfo.getGeometricType(), world.Projector.BlendMapEditMode);
            world.Screens[0].ReduceScreenForAllMeshIsInProjector(world.Projector, world.LimitterMode,
                                                                    this.m_pjModelInfo.getGeometricType(),
                                                                    world.Projector.BlendMapEditMode);
            UpdateMenu_SendWarpMap(world);
            // Hard points are re-read and the keyboard-grabbed index is refreshed, because the
            // mesh under them has moved.
            hardPoints.GetHardPointFromScreens(world.Screens, world.Viewport, world.EditMode);
            Controller.KeyBoardGrabbedHardPointIndexReflesh(ref world, ref keyboardGrabbedHardPointIndex);
            bIsRenderReserved = true;
            // The preview is refreshed through the reserved flag rather than by calling
            // UpdatePreview directly.
            bIsPreviewUpdateReserved = true;
            e.Handled = true;
            bEditFlag = true;
            // Each zoom click is a separate undo step and marks the work unsaved.
            CreateUndoRedoData(false);
        }
    }
}
