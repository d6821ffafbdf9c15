/*
 * Handles the main window's context-menu commands for editing, screen options and projector
 * settings. All of them work on the shared world model (its Projector, Screens, ScreensSpare,
 * Viewport and modes) and on the hardPoints cache derived from it. Most handlers first ignore the
 * click while mainToolBar1 is disabled, then change the world, rebuild the draggable hard points
 * with hardPoints.GetHardPointFromScreens, and raise bIsRenderReserved so drawing happens later
 * rather than inside the handler. Edits that alter geometry also set bEditFlag and call
 * CreateUndoRedoData(false) after the change. When bPreviewMode is on, UpdatePreview pushes the
 * result to the projector, which is reached through PJCommand sockets and pjTimer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WarpMapMaker2;
using System.Windows.Threading;
using ProjectorCommon;

namespace ProjectorWarpingTool
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        #region コンテキストメニュー
        #region 編集
        /// <summary>
        /// Applies one fixed step per click: MoveScreen gets -0.01 as its fourth argument with the
        /// other three at zero. The derived state (hard points, keyboard grab, render and preview
        /// flags, undo entry) is then refreshed in that order.
        /// </summary>
        private void Menu_Edit_ZoomOut(object sender, RoutedEventArgs e)
        {
            // While the toolbar is disabled the menu commands do nothing; the same guard opens
            // most handlers below.
            if (this.mainToolBar1.IsEnabled == false)
            {
                return;
            }
            world.MoveScreen(0, 0, 0, -0.01, m_pjModelInfo.getGeometricType(), world.Projector.BlendMapEditMode);
            // Runs after the move, so the reduction works on the moved geometry; only Screens[0]
            // is passed here, so other screens get no such pass.
            world.Screens[0].ReduceScreenForAllMeshIsInProjector(world.Projector, world.LimitterMode, m_pjModelInfo.getGeometricType(), world.Projector.BlendMapEditMode);
            // The send-warp-map menu is refreshed from the changed world right away, before the
            // hard points are rebuilt.
            UpdateMenu_SendWarpMap(world);

            // Hard points are recomputed from the moved screens; without this the handles would
            // still reflect the positions from before the move.
            hardPoints.GetHardPointFromScreens(world.Screens, world.Viewport, world.EditMode);

            // Both world and the keyboard-grabbed index go by ref, so Controller may replace
            // either; it runs after the hard-point rebuild so it sees the new set.
            Controller.KeyBoardGrabbedHardPointIndexReflesh(ref this.world, ref this.keyboardGrabbedHardPointIndex);
            // Rendering and preview are only reserved here; the flags are picked up later instead
            // of drawing inside the handler.
            this.bIsRenderReserved = true;
            this.bIsPreviewUpdateReserved = true;
            // Marks the routed event handled so WPF does not invoke further handlers that only
            // listen for unhandled events.
            e.Handled = true;
            this.bEditFlag = true;
            // Undo data is taken last, after every derived value is up to date.
            CreateUndoRedoData(false);
        }
        #endregion 編集

        #region オプション
        #region スクリーンタイプ
        /// <summary>
        /// Menu index 0 selects FlatScreen in ScreenTypeChange. The follow-up steps run only when
        /// the choice differs from screen_type, so a repeated click on the current type changes
        /// nothing and records no undo entry.
        /// </summary>
        private void Menu_Option_ScreenType_Flat(object sender, RoutedEventArgs e)
        {
            if (this.mainToolBar1.IsEnabled == false)
            {
                return;
            }
            if (screen_type != 0)
            {
                ScreenTypeChange(0);
                CreateUndoRedoData(false);
                bEditFlag = true;
                // The first screen has been replaced and its hard points rebuilt, so
                // sub-selections and the keyboard grab are dropped rather than left pointing at
                // indices of the old screen.
                this.subHardPointIndexes.Clear();
                keyboardGrabbedHardPointIndex = null;
            }
        }
        /// <summary>
        /// Index 1 maps to HorizontalCylindricalScreen in ScreenTypeChange; otherwise the steps
        /// match the flat handler.
        /// </summary>
        private void Menu_Option_ScreenType_HorizontalCylinder(object sender, RoutedEventArgs e)
        {
            if (this.mainToolBar1.IsEnabled == false)
            {
                return;
            }
            if (screen_type != 1)
            {
                ScreenTypeChange(1);
                CreateUndoRedoData(false);
                bEditFlag = true;
                this.subHardPointIndexes.Clear();
                keyboardGrabbedHardPointIndex = null;
            }
        }
        /// <summary>
        /// Index 2 maps to VerticalCylindricalScreen; same steps as the flat handler.
        /// </summary>
        private void Menu_Option_ScreenType_VerticalCylinder(object sender, RoutedEventArgs e)
        {
            if (this.mainToolBar1.IsEnabled == false)
            {
                return;
            }
            if (screen_type != 2)
            {
                ScreenTypeChange(2);
                CreateUndoRedoData(false);
                bEditFlag = true;
                this.subHardPointIndexes.Clear();
                keyboardGrabbedHardPointIndex = null;
            }
        }
        /// <summary>
        /// Index 3 maps to SphericalScreen; same steps as the flat handler.
        /// </summary>
        private void Menu_Option_ScreenType_Sphere(object sender, RoutedEventArgs e)
        {
            if (this.mainToolBar1.IsEnabled == false)
            {
                return;
            }
            if (screen_type != 3)
            {
                ScreenTypeChange(3);
                CreateUndoRedoData(false);
                bEditFlag = true;
                this.subHardPointIndexes.Clear();
                keyboardGrabbedHardPointIndex = null;
            }
        }
        /// <summary>
        /// Index 4 maps to ToricScreen; same steps as the flat handler.
        /// </summary>
        private void Menu_Option_ScreenType_Torus(object sender, RoutedEventArgs e)
        {
            if (this.mainToolBar1.IsEnabled == false)
            {
                return;
            }
            if (screen_type != 4)
            {
                ScreenTypeChange(4);
                CreateUndoRedoData(false);
                bEditFlag = true;
                this.subHardPointIndexes.Clear();
                keyboardGrabbedHardPointIndex = null;
            }
        }
        /// <summary>
        /// Index 5 maps to HorizontalFoldedScreen, one of the two types for which ScreenTypeChange
        /// re-places hard point 0 after the swap.
        /// </summary>
        private void Menu_Option_ScreenType_HorizontalFolded(object sender, RoutedEventArgs e)
        {
            if (this.mainToolBar1.IsEnabled == false)
            {
                return;
            }
            if (screen_type != 5)
            {
                ScreenTypeChange(5);
                CreateUndoRedoData(false);
                bEditFlag = true;
                this.subHardPointIndexes.Clear();
                keyboardGrabbedHardPointIndex = null;
            }
        }
        /// <summary>
        /// Index 6 maps to VerticalFoldedScreen, the other type that gets the extra hard-point step
        /// in ScreenTypeChange.
        /// </summary>
        private void Menu_Option_ScreenType_VerticalFolded(object sender, RoutedEventArgs e)
        {
            if (this.mainToolBar1.IsEnabled == false)
            {
                return;
            }
            if (screen_type != 6)
            {
                ScreenTypeChange(6);
                CreateUndoRedoData(false);
                bEditFlag = true;
                this.subHardPointIndexes.Clear();
                keyboardGrabbedHardPointIndex = null;
            }
        }
        /// <summary>
        /// Index 7 maps to CoarseGridScreen, the highest index the switch in ScreenTypeChange names
        /// explicitly.
        /// </summary>
        private void Menu_Option_ScreenType_CoarseGrid(object sender, RoutedEventArgs e)
        {
            if (this.mainToolBar1.IsEnabled == false)
            {
                return;
            }
            if (screen_type != 7)
            {
                ScreenTypeChange(7);
                CreateUndoRedoData(false);
                bEditFlag = true;
                this.subHardPointIndexes.Clear();
                keyboardGrabbedHardPointIndex = null;
            }
        }

        /// <summary>
        /// Replaces the first screen with a new screen object of the chosen type that inherits the
        /// old screen's placement, then normalizes it and refreshes the spare copy, the hard
        /// points, the menu and the preview. It does nothing for a null world, during
        /// initialization, or when the index already matches screen_type. Only Screens[0] is
        /// replaced; other entries of world.Screens keep their type.
        /// </summary>
        private void ScreenTypeChange(int screenTypeIndex)
        {
            if (world == null)
            {
                return;
            }
            if (bInitializing == true)
            {
                return;
            }
            if (screenTypeIndex == screen_type)
            {
                return;
            }
            // The old screen is kept only so its placement can be copied into the new one.
            Screen ss = world.Screens[0];
            Screen s;
            // Each case constructs a new screen bound to world.Projector. Any index outside 0 to
            // 7, for example 9, falls back to FlatScreen, while screen_type below still stores 9.
            switch (screenTypeIndex)
            {
                case 0:
                    s = new FlatScreen(world.Projector);
                    break;
                case 1:
                    s = new HorizontalCylindricalScreen(world.Projector);
                    break;
                case 2:
                    s = new VerticalCylindricalScreen(world.Projector);
                    break;
                case 3:
                    s = new SphericalScreen(world.Projector);
                    break;
                case 4:
                    s = new ToricScreen(world.Projector);
                    break;
                case 5:
                    s = new HorizontalFoldedScreen(world.Projector);
                    break;
                case 6:
                    s = new VerticalFoldedScreen(world.Projector);
                    break;
                case 7:
                    s = new CoarseGridScreen(world.Projector);
                    break;
                default:
                    s = new FlatScreen(world.Projector);
                    break;
            }
            screen_type = screenTypeIndex;
            // Copies the top-left vertex, both edge vectors and the offset mesh, so the new shape
            // starts on the same quadrilateral the old one occupied.
            s.TopLeftVertex3D = ss.TopLeftVertex3D;
            s.HorzEdge3D = ss.HorzEdge3D;
            s.VertEdge3D = ss.VertEdge3D;
            s.OffsetMesh3D = ss.OffsetMesh3D;
            world.Screens[0] = s;
            // The spare copy is made right after the swap and again after normalization, so
            // ScreensSpare[0] ends up matching the final state.
            world.ScreensSpare[0] = world.Screens[0].MakeClone();

            // For the two folded types, hard points are first rebuilt for the new screen so that
            // HardPoint2Dss[0][0] belongs to it. That point is then set again at its own current
            // 2D position, and a false return falls back to the screen's initial size. Other types
            // skip this step.
            switch (screenTypeIndex)
            {
                case 5:
                    hardPoints.GetHardPointFromScreens(world.Screens, world.Viewport, world.EditMode);
                    if (world.SetDesiredHardPoint2DToScreen(0, 0, hardPoints.HardPoint2Dss[0][0], world.EditMode, world.Projector, world.Projector, world.LimitterMode, m_pjModelInfo.getGeometricType(), world.Projector.BlendMapEditMode) == false)
                    {
                        world.SetInitialScreenSize(ref world.Screens[0]);
                    }
                    break;
                case 6:
                    hardPoints.GetHardPointFromScreens(world.Screens, world.Viewport, world.EditMode);
                    if (world.SetDesiredHardPoint2DToScreen(0, 0, hardPoints.HardPoint2Dss[0][0], world.EditMode, world.Projector, world.Projector, world.LimitterMode, m_pjModelInfo.getGeometricType(), world.Projector.BlendMapEditMode) == false)
                    {
                        world.SetInitialScreenSize(ref world.Screens[0]);
                    }
                    break;
            }
            // Normalizes the new screen under the current limiter mode, geometric type and
            // blend-map mode before the final clone and hard-point rebuild.
            world.Screens[0].NormalizeAfterDeSerialize(world.Projector, world.LimitterMode, m_pjModelInfo.getGeometricType(), world.Projector.BlendMapEditMode);
            world.ScreensSpare[0] = world.Screens[0].MakeClone();
            hardPoints.GetHardPointFromScreens(world.Screens, world.Viewport, world.EditMode);
            bIsRenderReserved = true;

            // The menu check marks are taken from the actual screen object, not from
            // screenTypeIndex.
            UpdateMenu_ScreenType(world.Screens[0]);
            // The preview is pushed only while preview mode is on.
            if (bPreviewMode == true)
            {
                UpdatePreview();
            }
        }
        #endregion

        #region 表示モード
        /// <summary>
        /// Sets the view mode, lets RecalcViewMode apply it, then updates the menu check marks. The
        /// handler is ignored while the toolbar is disabled, before a world exists, or during
        /// initialization.
        /// </summary>
        private void Menu_Option_Mode_FillWindow(object sender, RoutedEventArgs e)
        {
            if (this.mainToolBar1.IsEnabled == false)
            {
                return;
            }
            if (world == null)
            {
                return;
            }
            if (bInitializing == true)
            {
                return;
            }
            world.ViewMode = ViewMode.FillWindow;
            RecalcViewMode();
            UpdateMenu_ViewMode(ViewMode.FillWindow);
        }
        /// <summary>
        /// Same sequence as the fill-window handler, for ViewMode.OneToOne.
        /// </summary>
        private void Menu_Option_Mode_OneToOne(object sender, RoutedEventArgs e)
        {
            if (this.mainToolBar1.IsEnabled == false)
            {
                return;
            }
            if (world == null)
            {
                return;
            }
            if (bInitializing == true)
            {
                return;
            }
            world.ViewMode = ViewMode.OneToOne;
            RecalcViewMode();
            UpdateMenu_ViewMode(ViewMode.OneToOne);
        }
        /// <summary>
        /// Same sequence as the fill-window handler, for ViewMode.Small.
        /// </summary>
        private void Menu_Option_Mode_Small(object sender, RoutedEventArgs e)
        {
            if (this.mainToolBar1.IsEnabled == false)
            {
                return;
            }
            if (world == null)
            {
                return;
            }
            if (bInitializing == true)
            {
                return;
            }
            world.ViewMode = ViewMode.Small;
            RecalcViewMode();
            UpdateMenu_ViewMode(ViewMode.Small);
        }
        /// <summary>
        /// Reapplies the current view mode after the zoom factor changes, leaving world.ViewMode as
        /// it is. Unlike the mode handlers it has no toolbar check, so it still runs while the
        /// toolbar is disabled.
        /// </summary>
        private void Menu_Option_Mode_Small_ZoomFactorChanged(object sender, RoutedEventArgs e)
        {
            if (world == null)
            {
                return;
            }
            if (bInitializing == true)
            {
                return;
            }
            RecalcViewMode();
        }
        #endregion

        #region 編集モード
        /// <summary>
        /// Switches to four-point editing. The last-grabbed indices are reset to 0 only when the
        /// mode actually changes, so a repeated click keeps them, while sub-selections and the
        /// keyboard grab are always cleared.
        /// </summary>
        private void Menu_Option_Point_FourPoint(object sender, RoutedEventArgs e)
        {
            if (this.mainToolBar1.IsEnabled == false)
            {
                return;
            }
            if (world == null)
            {
                return;
            }
            if (bInitializing == true)
            {
                return;
            }
            if (world.EditMode != EditMode.FourPoint)
            {
                LastGrabbedHardPointIndexH = 0;
                LastGrabbedHardPointIndexV = 0;
            }
            this.subHardPointIndexes.Clear();
            keyboardGrabbedHardPointIndex = null;
            // The mode is stored before GetHardPointFromScreens runs, because that call receives
            // world.EditMode and builds the handle set for it.
            world.EditMode = EditMode.FourPoint;
            hardPoints.GetHardPointFromScreens(world.Screens, world.Viewport, world.EditMode);
            this.bIsRenderReserved = true;
            UpdateMenu_EditMode(EditMode.FourPoint);
            if (bPreviewMode == true)
            {
                UpdatePreview();
            }
        }
        /// <summary>
        /// Same sequence as the four-point handler, with EditMode.Mesh in every step.
        /// </summary>
        private void Menu_Option_Point_Mesh(object sender, RoutedEventArgs e)
        {
            if (this.mainToolBar1.IsEnabled == false)
            {
                return;
            }
            if (world == null)
            {
                return;
            }
            if (bInitializing == true)
            {
                return;
            }
            if (world.EditMode != EditMode.Mesh)
            {
                LastGrabbedHardPointIndexH = 0;
                LastGrabbedHardPointIndexV = 0;
            }
            this.subHardPointIndexes.Clear();
            keyboardGrabbedHardPointIndex = null;
            world.EditMode = EditMode.Mesh;
            hardPoints.GetHardPointFromScreens(world.Screens, world.Viewport, world.EditMode);
            this.bIsRenderReserved = true;
            UpdateMenu_EditMode(EditMode.Mesh);
            if (bPreviewMode == true)
            {
                UpdatePreview();
            }
        }
        #endregion
        #region 補正画角設定
        /// <summary>
        /// Clears App.CmdLine_DisableSendLimit; the flag is only written when it is currently set.
        /// The limit-correction menu and then the send-warp-map menu are refreshed from the current
        /// world.
        /// </summary>
        private void Menu_Option_OvertheLimitCorrection_Disable(object sender, RoutedEventArgs e)
        {
            if (this.mainToolBar1.IsEnabled == false)
            {
                return;
            }
            if (App.CmdLine_DisableSendLimit == true)
            {
                App.CmdLine_DisableSendLimit = false;
            }
            UpdateMenu_OvertheLimitCorrection();
            UpdateMenu_SendWarpMap(world);
        }

        /// <summary>
        /// Sets App.CmdLine_DisableSendLimit to true, then refreshes the same two menus in the same
        /// order as the disable handler.
        /// </summary>
        private void Menu_Option_OvertheLimitCorrection_Enable(object sender, RoutedEventArgs e)
        {
            if (this.mainToolBar1.IsEnabled == false)
            {
                return;
            }
            if (App.CmdLine_DisableSendLimit == false)
            {
                App.CmdLine_DisableSendLimit = true;
            }
            UpdateMenu_OvertheLimitCorrection();
            UpdateMenu_SendWarpMap(world);
        }
        #endregion
        #endregion

        #region プロジェクタメニュー
        /// <summary>
        /// Lets the user pick another projector model, then rebuilds the whole world for it.
        /// Preview is paused while the dialog is open and, on cancel, resumed if it was on before.
        /// On acceptance a fresh World is built from the updated model info and the saved edit,
        /// view, limiter and blend-map modes are carried over. Undo history then restarts, all
        /// menus are refreshed, and preview mode is taken from what the projector itself reports.
        /// </summary>
        private void Menu_Projector_SelectProjector(object sender, RoutedEventArgs e)
        {
            if (this.mainToolBar1.IsEnabled == false)
            {
                return;
            }

            // The dialog gets m_pjModelInfo by ref; all later code reads the chosen model's
            // resolution, lens, angles and address from it.
            SelectProjector selectProjectorDialog = new SelectProjector(ref m_pjModelInfo);
            selectProjectorDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            selectProjectorDialog.Owner = this;
            // Modes are saved before the world is replaced, because the new World object is only
            // brought back to them by the assignments after construction.
            EditMode editModeBackup = world.EditMode;
            ViewMode viewModeBackup = world.ViewMode;
            LimitterMode limitterModeBackup = world.LimitterMode;
            Boolean blendMapEditModeBackup = world.Projector.BlendMapEditMode;
            bool isPreviewModeBackup = bPreviewMode;
            // Stops the timer, clears the flag and closes the socket, so no preview traffic runs
            // while the modal dialog is open.
            if (bPreviewMode == true)
            {
                pjTimer.Stop();
                bPreviewMode = false;
                pjCommand.CloseSocket();
            }
            Boolean? showDialogResult = selectProjectorDialog.ShowDialog();
            // Only false counts as cancel. On cancel the world stays unchanged, and preview is
            // restored only if it was on before; a new PJCommand to the model's address is opened
            // and the timer is restarted only if it is not already running.
            if (showDialogResult == false)
            {
                if (isPreviewModeBackup == true)
                {
                    this.bPreviewMode = true;
                    if (pjTimer.IsEnabled == false)
                    {
                        pjCommand = new PJCommand(m_pjModelInfo.getIPaddress(), 9720);
                        if (pjCommand.getSocket() == null)
                        {
                            pjCommand.OpenSocket();
                        }
                        pjTimer.Start();
                    }
                }
                return;
            }

            // From here on the selection is treated as accepted.
            UpdateMenu_OvertheLimitCorrection();
            // With an empty address no projector communication follows below, and the warping-mode
            // timer is stopped if it is running.
            if (m_pjModelInfo.getIPaddress() == "" && changeWarpingModeTimer.IsEnabled == true)
            {
                changeWarpingModeTimer.Stop();
            }

            world = null;
            // The projector setting is built entirely from the new model info, except the
            // blend-map edit mode, which comes from the backup taken before the dialog.
            projector = new ProjectorSetting(m_pjModelInfo.getHorizontalResolution(), m_pjModelInfo.getVerticalResolution(), m_pjModelInfo.getHorizontalOffset(), m_pjModelInfo.getVerticalOffset(), m_pjModelInfo.getFieldOfView(), m_pjModelInfo.getLensType(), m_pjModelInfo.getGeometricType(), blendMapEditModeBackup, m_pjModelInfo.getProjectorModelType(), m_pjModelInfo.getWarpMapVersion(),"");
            world = new World(projector);

            if (world != null)
            {
                // Restores the saved modes onto the fresh world; the view and edit modes set here
                // also drive the menu updates below.
                world.EditMode = editModeBackup;
                world.ViewMode = viewModeBackup;
                world.LimitterMode = limitterModeBackup;

                // Maps the concrete type name of the new first screen back to a screen_type index,
                // mirroring the switch in ScreenTypeChange; an unknown name yields 0. Example: a
                // first screen of type SphericalScreen gives screen_type 3.
                string screenType = world.Screens[0].GetType().Name;
                switch (screenType)
                {
                    case "FlatScreen":
                        screen_type = 0;
                        break;
                    case "HorizontalCylindricalScreen":
                        screen_type = 1;
                        break;
                    case "VerticalCylindricalScreen":
                        screen_type = 2;
                        break;
                    case "SphericalScreen":
                        screen_type = 3;
                        break;
                    case "ToricScreen":
                        screen_type = 4;
                        break;
                    case "HorizontalFoldedScreen":
                        screen_type = 5;
                        break;
                    case "VerticalFoldedScreen":
                        screen_type = 6;
                        break;
                    case "CoarseGridScreen":
                        screen_type = 7;
                        break;
                    default:
                        screen_type = 0;
                        break;
                }
                this.RefreshView(world);
                // The undo and redo menus are disabled and indexUndoRedo is set to -1 before
                // CreateUndoRedoData runs, so the history restarts from the new world's state.
                UpdateMenu_Undo(false);
                UpdateMenu_Redo(false);
                indexUndoRedo = -1;
                CreateUndoRedoData(false);
                UpdateMenu_SendWarpMap(world);
                UpdateLabel_SelectProjector(m_pjModelInfo.getIPaddress(), m_pjModelInfo.getProjectorName());

                UpdateMenu_Resolution(m_pjModelInfo.getHorizontalResolution(), m_pjModelInfo.getVerticalResolution(), m_pjModelInfo.getResolutionFlag(), m_pjModelInfo.getGeometricType());
                UpdateMenu_LensType(m_pjModelInfo.getLensType(), m_pjModelInfo.getLensTypeFlag());
                UpdateMenu_ScreenType(world.Screens[0]);
                UpdateMenu_ProjectorAngle(world.Projector.HorizontalOffset, world.Projector.VerticalOffset, world.Projector.HorizontalFieldOfViewInDegree);
                UpdateMenu_ViewMode(world.ViewMode);
                UpdateMenu_EditMode(world.EditMode);

                // Asks the projector whether its preview is on. If the socket cannot be opened,
                // the handler returns here with all menus already updated and preview left off.
                if (m_pjModelInfo.getIPaddress() != "")
                {
                    Boolean bIsPreview = false;
                    UInt16 regValue = 0;
                    pjCommand = new PJCommand(m_pjModelInfo.getIPaddress(), 9720);
                    if (pjCommand.getSocket() == null && pjCommand.OpenSocket() == false)
                    {
                        return;
                    }
                    // Preview counts as active only for a successful read that returns 1. In that
                    // case the current warping mode is also read into
                    // m_ftpCtrl.previousWarpingMode; a failed read of the mode leaves that field
                    // as it was.
                    if (pjCommand.OperationGet(eOperationId.Preview, ref regValue) == eOperationResultType.Success && regValue == 1)
                    {
                        bIsPreview = true;
                        if (pjCommand.OperationGet(eOperationId.WarpingMode, ref regValue) == eOperationResultType.Success)
                        {
                            m_ftpCtrl.previousWarpingMode = regValue;
                        }
                    }
                    // The query socket is closed before a new PJCommand is created for the preview
                    // connection.
                    if (pjCommand.getSocket() != null)
                    {
                        pjCommand.CloseSocket();
                    }
                    // Preview resumes only if the projector reported it, whatever
                    // isPreviewModeBackup held. The timer is started and one UpdatePreview is
                    // pushed, unless the new socket fails to open.
                    if (bIsPreview == true)
                    {
                        this.bPreviewMode = true;
                        if (pjTimer.IsEnabled == false)
                        {
                            pjCommand = new PJCommand(m_pjModelInfo.getIPaddress(), 9720);
                            if (pjCommand.getSocket() == null && pjCommand.OpenSocket() == false)
                            {
                                return;
                            }
                            pjTimer.Start();
                            UpdatePreview();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Applies a new horizontal and vertical offset and horizontal field of view from the
        /// EditProjectorAngle2 dialog while keeping each screen at the same projector pixel
        /// positions. Corners, and for folded screens hard points 4 and 5, are saved as GDI pixel
        /// coordinates under the old angle. The angle is then changed, and the screens are rebuilt
        /// from those pixels under the new angle, with a bounded correction loop per screen.
        /// </summary>
        private void Menu_Projector_EditProjectorAngle(object sender, RoutedEventArgs e)
        {
            if (this.mainToolBar1.IsEnabled == false)
            {
                return;
            }

            EditMode editModeBackup = world.EditMode;
            ViewMode viewModeBackup = world.ViewMode;
            LimitterMode limitterModeBackup = world.LimitterMode;

            double dblHorizontalOffset = world.Projector.HorizontalOffset;
            double dblVerticalOffset = world.Projector.VerticalOffset;
            double dblHorizontalFieldOfViewInDegree = world.Projector.HorizontalFieldOfViewInDegree;
            // The wide and tele field-of-view values come from the model info and are handed to
            // the dialog together with the current angle values.
            double dblHorizontalFieldOfViewInDegree_Wide = m_pjModelInfo.getFieldOfViewWide();
            double dblHorizontalFieldOfViewInDegree_Tele = m_pjModelInfo.getFieldOfViewTele();
            // The new angle is read back afterwards from the dialog's dblHorizontalOffset,
            // dblVerticalOffset and dblHorizontalFieldOfViewInDegree fields, not from the local
            // variables passed by ref.
            EditProjectorAngle2 dlg = new EditProjectorAngle2(this, world, ref dblHorizontalOffset, ref dblVerticalOffset, ref dblHorizontalFieldOfViewInDegree, ref dblHorizontalFieldOfViewInDegree_Wide, ref dblHorizontalFieldOfViewInDegree_Tele);
            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dlg.Owner = this;
            dlg.ShowDialog();

            // The arrays are indexed by screen; the HL and VL entries are filled only for folded
            // screens.
            PointGDI[] PointGDI_TL = new PointGDI[world.Screens.Length];
            PointGDI[] PointGDI_TR = new PointGDI[world.Screens.Length];
            PointGDI[] PointGDI_BL = new PointGDI[world.Screens.Length];
            PointGDI[] PointGDI_BR = new PointGDI[world.Screens.Length];
            PointGDI[] PointGDI_HL = new PointGDI[world.Screens.Length];
            PointGDI[] PointGDI_VL = new PointGDI[world.Screens.Length];
            // The corners are converted with the old projector settings, because the angle is not
            // changed until after these loops.
            for (int i = 0; i < world.Screens.Length; i++)
            {
                PointGDI_TL[i] = world.Projector.ConvertPoint3DToGDI(world.Screens[i].TopLeftVertex3D);
                PointGDI_TR[i] = world.Projector.ConvertPoint3DToGDI(world.Screens[i].TopRightVertex3D);
                PointGDI_BL[i] = world.Projector.ConvertPoint3DToGDI(world.Screens[i].BottomLeftVertex3D);
                PointGDI_BR[i] = world.Projector.ConvertPoint3DToGDI(world.Screens[i].BottomRightVertex3D);
            }
            for (int i = 0; i < world.Screens.Length; i++)
            {
                String screenType = world.Screens[i].GetType().Name;
                switch (screenType)
                {
                    case "HorizontalFoldedScreen":
                        {
                            // Hard points are read in four-point mode, where indices 4 and 5 are
                            // the ones labelled HorFoldL and VerFoldL further down; their pixel
                            // positions are saved for the end of the method.
                            Point3D[] point3Ds = new Point3D[world.Screens[i].NumOfHardPointsGet(EditMode.FourPoint)];
                            world.Screens[i].CurrentHardPoints3DGet(EditMode.FourPoint, ref point3Ds);
                            PointGDI[] pointGDIs = new PointGDI[point3Ds.Length];
                            world.Projector.ConvertPoint3DsToGDIs(ref point3Ds, ref pointGDIs);
                            PointGDI_HL[i] = pointGDIs[4];
                            PointGDI_VL[i] = pointGDIs[5];
                            break;
                        }
                    case "VerticalFoldedScreen":
                        {
                            Point3D[] point3Ds = new Point3D[world.Screens[i].NumOfHardPointsGet(EditMode.FourPoint)];
                            world.Screens[i].CurrentHardPoints3DGet(EditMode.FourPoint, ref point3Ds);
                            PointGDI[] pointGDIs = new PointGDI[point3Ds.Length];
                            world.Projector.ConvertPoint3DsToGDIs(ref point3Ds, ref pointGDIs);
                            PointGDI_HL[i] = pointGDIs[4];
                            PointGDI_VL[i] = pointGDIs[5];
                            break;
                        }
                }
            }

            // From here world.Projector converts with the new angle, so the same GDI points map to
            // different 2D positions than before.
            world.Projector.HorizontalOffset = dlg.dblHorizontalOffset;
            world.Projector.VerticalOffset = dlg.dblVerticalOffset;
            world.Projector.HorizontalFieldOfViewInDegree = dlg.dblHorizontalFieldOfViewInDegree;
            // Points the viewport at the projector whose angle was just changed.
            this.world.Viewport.Projector = this.world.Projector;
            for (int i = 0; i < world.Screens.Length; i++)
            {
                // The saved corner pixels are converted to 2D under the new angle, and a 3D
                // tetragon is estimated from them. This replaces each screen's top-left vertex and
                // edge vectors; the offset mesh is not touched.
                Tetragon2D tetragon2D = new Tetragon2D(world.Projector.ConvertPointGDITo2D(PointGDI_TL[i]), world.Projector.ConvertPointGDITo2D(PointGDI_TR[i]), world.Projector.ConvertPointGDITo2D(PointGDI_BL[i]), world.Projector.ConvertPointGDITo2D(PointGDI_BR[i]));
                Tetragon3D tetragon3D = tetragon2D.EstimateTetragon3D();
                world.Screens[i].TopLeftVertex3D = tetragon3D.TopLeft3D;
                world.Screens[i].HorzEdge3D = tetragon3D.HorzEdge3D;
                world.Screens[i].VertEdge3D = tetragon3D.VertEdge3D;
            }
            for (int i = 0; i < world.Screens.Length; i++)
            {
                String screenType = world.Screens[i].GetType().Name;
                switch (screenType)
                {
                    case "HorizontalFoldedScreen":
                        {
                            // For folded screens the additional hard points are reset, and point 4
                            // is set again at its own current 2D position, so the fold is
                            // re-placed on the newly estimated corners before testing.
                            world.Screens[i].ResetAdditionalHardPoints();
                            Point3D[] point3Ds = new Point3D[world.Screens[i].NumOfHardPointsGet(EditMode.FourPoint)];
                            world.Screens[i].CurrentHardPoints3DGet(EditMode.FourPoint, ref point3Ds);
                            Point2D[] point2Ds = new Point2D[point3Ds.Length];
                            world.Projector.ConvertPoint3DsTo2Ds(ref point3Ds, ref point2Ds);
                            world.SetDesiredHardPoint2DToScreen(i, 4/*HorFoldL*/, point2Ds[4], EditMode.FourPoint, world.Projector, world.Projector, world.LimitterMode, m_pjModelInfo.getGeometricType(), world.Projector.BlendMapEditMode);
                            break;
                        }
                    case "VerticalFoldedScreen":
                        {
                            world.Screens[i].ResetAdditionalHardPoints();
                            Point3D[] point3Ds = new Point3D[world.Screens[i].NumOfHardPointsGet(EditMode.FourPoint)];
                            world.Screens[i].CurrentHardPoints3DGet(EditMode.FourPoint, ref point3Ds);
                            Point2D[] point2Ds = new Point2D[point3Ds.Length];
                            world.Projector.ConvertPoint3DsTo2Ds(ref point3Ds, ref point2Ds);
                            world.SetDesiredHardPoint2DToScreen(i, 4/*HorFoldL*/, point2Ds[4], EditMode.FourPoint, world.Projector, world.Projector, world.LimitterMode, m_pjModelInfo.getGeometricType(), world.Projector.BlendMapEditMode);
                            break;
                        }
                }
            }
            // Each screen gets up to 1000 passes: recompute the mesh and test it, then stop when
            // it is implementable by the ideal scaler with all points in the screen. The loop
            // resets and stops when the additional hard points are already initial or the passes
            // run out; otherwise it adjusts and retries.
            for (int i = 0; i < world.Screens.Length; i++)
            {
                int retryCount = 1000;
                while (true)
                {
                    world.Screens[i].CalculateResultMesh3D();
                    ImprementableResult imprementableResult = world.Screens[i].TestImplementable(world.Projector, world.LimitterMode, m_pjModelInfo.getGeometricType(), world.Projector.BlendMapEditMode);
                    Boolean bIsAdditionalHardPointsIsInitial = world.Screens[i].IsAdditionalHardPointsIsInitial();
                    if (imprementableResult.bImprementableByIdealScaler == true && imprementableResult.bAllPointIsInScreen == true)
                    {
                        break;
                    }
                    // With the additional hard points already at their initial state, the loop
                    // resets them and ends instead of adjusting further.
                    if (bIsAdditionalHardPointsIsInitial == true)
                    {
                        world.Screens[i].ResetAdditionalHardPoints();
                        break;
                    }
                    // After 1000 failed tests the additional hard points are reset and the screen
                    // is kept as it is. If polygons are valid and all points are in the screen but
                    // the ideal scaler test fails, neither branch below changes anything, so only
                    // these exits end the loop.
                    retryCount--;
                    if (retryCount <= 0)
                    {
                        world.Screens[i].ResetAdditionalHardPoints();
                        break;
                    }
                    // An invalid polygon position or direction is handled first: the depression of
                    // the additional hard points is reduced, and for folded screens point 4 is
                    // then re-placed as above.
                    if (imprementableResult.bAllPolygonIsValidPositionAndDirection == false)
                    {
                        world.Screens[i].ReduceDepressionOfAdditionalHardPoints();
                        String currentScreenType = world.Screens[i].GetType().Name;
                        switch (currentScreenType)
                        {
                            case "HorizontalFoldedScreen":
                                {
                                    Point3D[] point3Ds = new Point3D[world.Screens[i].NumOfHardPointsGet(EditMode.FourPoint)];
                                    world.Screens[i].CurrentHardPoints3DGet(EditMode.FourPoint, ref point3Ds);
                                    Point2D[] point2Ds = new Point2D[point3Ds.Length];
                                    world.Projector.ConvertPoint3DsTo2Ds(ref point3Ds, ref point2Ds);
                                    world.SetDesiredHardPoint2DToScreen(i, 4/*HorFoldL*/, point2Ds[4], EditMode.FourPoint, world.Projector, world.Projector, world.LimitterMode, m_pjModelInfo.getGeometricType(), world.Projector.BlendMapEditMode);
                                    break;
                                }
                            case "VerticalFoldedScreen":
                                {
                                    Point3D[] point3Ds = new Point3D[world.Screens[i].NumOfHardPointsGet(EditMode.FourPoint)];
                                    world.Screens[i].CurrentHardPoints3DGet(EditMode.FourPoint, ref point3Ds);
                                    Point2D[] point2Ds = new Point2D[point3Ds.Length];
                                    world.Projector.ConvertPoint3DsTo2Ds(ref point3Ds, ref point2Ds);
                                    world.SetDesiredHardPoint2DToScreen(i, 4/*HorFoldL*/, point2Ds[4], EditMode.FourPoint, world.Projector, world.Projector, world.LimitterMode, m_pjModelInfo.getGeometricType(), world.Projector.BlendMapEditMode);
                                    break;
                                }
                        }
                    }
                    else if (imprementableResult.bAllPointIsInScreen == false)
                    {
                        // Reached when polygons are valid but some points lie outside the screen.
                        // The image centre in GDI pixels, half of each resolution, is converted to
                        // 2D and then to a 3D vector with -0.001, and that vector is added to the
                        // top-left vertex before the next test.
                        PointGDI pointGDI = new PointGDI((double)(world.Projector.HorizontalResolution / 2), (double)(world.Projector.VerticalResolution / 2));
                        Point2D point2D = world.Projector.ConvertPointGDITo2D(pointGDI);
                        Vector3D vector3D = point2D.ConvertToPoint3D(-0.001);
                        world.Screens[i].TopLeftVertex3D += vector3D;
                    }
                }
                // After the loop each screen is normalized and its spare copy refreshed from the
                // normalized state.
                world.Screens[i].NormalizeAfterDeSerialize(world.Projector, world.LimitterMode, m_pjModelInfo.getGeometricType(), world.Projector.BlendMapEditMode);
                world.ScreensSpare[i] = world.Screens[i].MakeClone();
                ImprementableResult finalImprementableResult = world.Screens[i].TestImplementable(world.Projector, world.LimitterMode, m_pjModelInfo.getGeometricType(), world.Projector.BlendMapEditMode);
                Boolean bIsImplementable = finalImprementableResult.bImprementableByIdealScaler;
            }
            // The fold points 4 and 5 saved before the angle change are set again from their
            // original pixel positions, converted under the new angle, after the correction loop
            // has settled the rest of the screen.
            for (int i = 0; i < world.Screens.Length; i++)
            {
                String screenType = world.Screens[i].GetType().Name;
                switch (screenType)
                {
                    case "HorizontalFoldedScreen":
                        {
                            Point2D point2D4 = world.Projector.ConvertPointGDITo2D(PointGDI_HL[i]);
                            Point2D point2D5 = world.Projector.ConvertPointGDITo2D(PointGDI_VL[i]);
                            world.SetDesiredHardPoint2DToScreen(i, 4/*HorFoldL*/, point2D4, EditMode.FourPoint, world.Projector, world.Projector, world.LimitterMode, m_pjModelInfo.getGeometricType(), world.Projector.BlendMapEditMode);
                            world.SetDesiredHardPoint2DToScreen(i, 5/*VerFoldL*/, point2D5, EditMode.FourPoint, world.Projector, world.Projector, world.LimitterMode, m_pjModelInfo.getGeometricType(), world.Projector.BlendMapEditMode);
                            break;
                        }
                    case "VerticalFoldedScreen":
                        {
                            Point2D point2D4 = world.Projector.ConvertPointGDITo2D(PointGDI_HL[i]);
                            Point2D point2D5 = world.Projector.ConvertPointGDITo2D(PointGDI_VL[i]);
                            world.SetDesiredHardPoint2DToScreen(i, 4/*HorFoldL*/, point2D4, EditMode.FourPoint, world.Projector, world.Projector, world.LimitterMode, m_pjModelInfo.getGeometricType(), world.Projector.BlendMapEditMode);
                            world.SetDesiredHardPoint2DToScreen(i, 5/*VerFoldL*/, point2D5, EditMode.FourPoint, world.Projector, world.Projector, world.LimitterMode, m_pjModelInfo.getGeometricType(), world.Projector.BlendMapEditMode);
                            break;
                        }
                }
            }
            // Hard points, menus and the view are refreshed from the updated world; this and all
            // the geometry work above run whether or not the dialog was accepted.
            hardPoints.GetHardPointFromScreens(world.Screens, world.Viewport, world.EditMode);
            UpdateMenu_ProjectorAngle(world.Projector.HorizontalOffset, world.Projector.VerticalOffset, world.Projector.HorizontalFieldOfViewInDegree);
            UpdateMenu_SendWarpMap(world);
            RefreshView(world);
            // Only an accepted dialog pushes the preview, records undo data and sets the edit
            // flag.
            if (dlg.DialogResult == true)
            {
                if (bPreviewMode == true)
                {
                    UpdatePreview();
                }
                CreateUndoRedoData(false);
                bEditFlag = true;
            }
        }

        /// <summary>
        /// Returns the additional hard points of every screen to their initial state. Folded
        /// screens then have point 4 set again at its own current 2D position, and each screen is
        /// normalized and its spare copy refreshed. The view, preview, undo data and edit flag are
        /// updated once after all screens are done.
        /// </summary>
        private void Menu_Projector_ResetDepression(object sender, RoutedEventArgs e)
        {
            if (this.mainToolBar1.IsEnabled == false)
            {
                return;
            }

            for (int i = 0; i < world.Screens.Length; i++)
            {
                world.Screens[i].ResetAdditionalHardPoints();
                String screenType = world.Screens[i].GetType().Name;
                switch (screenType)
                {
                    case "HorizontalFoldedScreen":
                        {
                            Point3D[] point3Ds = new Point3D[world.Screens[i].NumOfHardPointsGet(EditMode.FourPoint)];
                            world.Screens[i].CurrentHardPoints3DGet(EditMode.FourPoint, ref point3Ds);
                            Point2D[] point2Ds = new Point2D[point3Ds.Length];
                            world.Projector.ConvertPoint3DsTo2Ds(ref point3Ds, ref point2Ds);
                            world.SetDesiredHardPoint2DToScreen(i, 4/*HorFoldL*/, point2Ds[4], EditMode.FourPoint, world.Projector, world.Projector, world.LimitterMode, m_pjModelInfo.getGeometricType(), world.Projector.BlendMapEditMode);
                            break;
                        }
                    case "VerticalFoldedScreen":
                        {
                            Point3D[] point3Ds = new Point3D[world.Screens[i].NumOfHardPointsGet(EditMode.FourPoint)];
                            world.Screens[i].CurrentHardPoints3DGet(EditMode.FourPoint, ref point3Ds);
                            Point2D[] point2Ds = new Point2D[point3Ds.Length];
                            world.Projector.ConvertPoint3DsTo2Ds(ref point3Ds, ref point2Ds);
                            world.SetDesiredHardPoint2DToScreen(i, 4/*HorFoldL*/, point2Ds[4], EditMode.FourPoint, world.Projector, world.Projector, world.LimitterMode, m_pjModelInfo.getGeometricType(), world.Projector.BlendMapEditMode);
                            break;
                        }
                }
                // Normalization and cloning run inside the loop for each screen, so every
                // ScreensSpare entry matches its reset screen.
                world.Screens[i].NormalizeAfterDeSerialize(world.Projector, world.LimitterMode, m_pjModelInfo.getGeometricType(), world.Projector.BlendMapEditMode);
                world.ScreensSpare[i] = world.Screens[i].MakeClone();
            }
            RefreshView(world);
            if (bPreviewMode == true)
            {
                UpdatePreview();
            }
            CreateUndoRedoData(false);
            bEditFlag = true;
        }
        #endregion
        #endregion


    }
}
