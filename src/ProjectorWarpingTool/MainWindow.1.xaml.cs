/*
 * Holds MainWindow's shared state and builds it: model info, a projector setting from the model's
 * defaults, the world, the FTP control, three dispatcher timers, and a bitmap shown through an
 * image on canvasRendered. Drawing is deferred: a change sets bIsRenderReserved, and the next
 * renderTimer tick runs Update3DEvent, which draws once at the canvas's size. pjTimer sends a
 * reserved preview update only while previewing with no transfer running. ChangeWarpingMode and
 * its timer hold the warp-map menu disabled for five seconds. screenPositionRecalc moves the
 * dragged hard points through the world and its limiter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ProjectorCommon;
using WarpMapMaker2;

namespace ProjectorWarpingTool
{
    /// <summary>
    /// MainWindow's state, its construction and the drawing of the world on canvasRendered.
    /// </summary>
    public partial class MainWindow : Window
    {
        internal World world;
        private ProjectorSetting projector;
        internal PJModelInfo m_pjModelInfo;
        private PJFtp m_ftpCtrl;
        /// <summary>
        /// True while a transfer worker runs; RunTransfer sets it and the completion handlers clear
        /// it. CanStartTransfer and pjTimer_Tick both wait on it.
        /// </summary>
        private bool m_ftpRunningFlg;
        private BackgroundWorker m_backgroundWorker;
        private PJCommand pjCommand;
        private SendingMsg sendingMsg;

        // pjTimer runs while the projector previews: it sends the edits that wait for it.
        private DispatcherTimer pjTimer;
        // Runs while the projector changes its warping mode; the warp map can't be selected then.
        private DispatcherTimer changeWarpingModeTimer;
        /// <summary>
        /// Ticks every millisecond, but Update3DEvent draws only when a render is reserved, so idle
        /// ticks cost little.
        /// </summary>
        private DispatcherTimer renderTimer;

        private Renderer renderer;
        private ExtendedBitmap bitmapRendered;
        private Image imageRendered;

        private HardPoints hardPoints;
        /// <summary>
        /// Reset to null by RefreshView, since an index into the old world's screens may not exist
        /// in a new one.
        /// </summary>
        internal HardPointIndex mouseGrabbedHardPointIndex;
        internal HardPointIndex keyboardGrabbedHardPointIndex;
        internal List<HardPointIndex> subHardPointIndexes;
        private int LastGrabbedHardPointIndexH;
        private int LastGrabbedHardPointIndexV;

        private int indexUndoRedo;
        private int indexRedoLimit;
        private int screen_type;

        private bool bEditFlag;
        private bool bInitializing;
        /// <summary>
        /// Blocks a tick that would start a second draw while one is running.
        /// </summary>
        private bool bIsRendering;
        private bool bIsRenderReserved;
        private bool bIsPreviewUpdateReserved;
        private bool bPreviewMode;
        private bool bLoadData;
        private bool bCaptureMouse;

        private bool bKeyDown_Up;
        private bool bKeyDown_Down;
        private bool bKeyDown_Left;
        private bool bKeyDown_Right;
        private bool bKeyDown_ZoomIn;
        private bool bKeyDown_ZoomOut;
        private string prevoiusKeyName;
        private bool previousBShift;
        private bool previousBAlt;
        private bool previousBControl;
        private bool previousBWindows;

        public MainWindow()
        {
            // CanStartTransfer refuses while this is true, so no transfer starts during
            // construction.
            bInitializing = true;
            InitializeComponent();

            m_pjModelInfo = new PJModelInfo();
            projector = new ProjectorSetting(m_pjModelInfo.getHorizontalResolution(), m_pjModelInfo.getVerticalResolution(), m_pjModelInfo.getHorizontalOffset(), m_pjModelInfo.getVerticalOffset(), m_pjModelInfo.getFieldOfView(), m_pjModelInfo.getLensType(), m_pjModelInfo.getGeometricType(), false, m_pjModelInfo.getProjectorModelType(), m_pjModelInfo.getWarpMapVersion(), "");
            world = new World(projector);
            world.EditMode = EditMode.FourPoint;
            world.ViewMode = ViewMode.FillWindow;
            // -DraviriaLimitter chooses the Draviria limiter.
            world.LimitterMode = App.CmdLine_DraviriaLimitter ? LimitterMode.Draviria : LimitterMode.Geo;
            screen_type = 0;
            subHardPointIndexes = new List<HardPointIndex>();

            m_ftpCtrl = new PJFtp();
            m_ftpCtrl.init();

            pjTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
            pjTimer.Tick += new EventHandler(pjTimer_Tick);
            changeWarpingModeTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
            changeWarpingModeTimer.Tick += new EventHandler(changeWarpingModeTimer_Tick);
            renderTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1) };
            renderTimer.Tick += new EventHandler(Update3DEvent);

            // Starts at the projector's resolution; Update3DEvent resizes it to the canvas before
            // each draw.
            bitmapRendered = new ExtendedBitmap(projector.HorizontalResolution, projector.VerticalResolution);
            // Stretch None shows the bitmap at its pixel size, which matches the canvas, so canvas
            // coordinates are viewport pixels.
            imageRendered = new Image { Stretch = System.Windows.Media.Stretch.None };
            canvasRendered.Children.Add(imageRendered);
            RefreshView(world);

            indexUndoRedo = -1;
            CreateUndoRedoData(false);
            UpdateMenu_Undo(false);
            UpdateMenu_Redo(false);
            UpdateLabel_SelectProjector(m_pjModelInfo.getIPaddress(), m_pjModelInfo.getProjectorName());
            UpdateMenu_Resolution(m_pjModelInfo.getHorizontalResolution(), m_pjModelInfo.getVerticalResolution(), m_pjModelInfo.getResolutionFlag(), m_pjModelInfo.getGeometricType());
            UpdateMenu_LensType(m_pjModelInfo.getLensType(), m_pjModelInfo.getLensTypeFlag());
            UpdateMenu_ScreenType(world.Screens[0]);
            UpdateMenu_ProjectorAngle(world.Projector.HorizontalOffset, world.Projector.VerticalOffset, world.Projector.HorizontalFieldOfViewInDegree);
            UpdateMenu_ViewMode(world.ViewMode);
            UpdateMenu_EditMode(world.EditMode);
            UpdateMenu_OvertheLimitCorrection();
            UpdateMenu_BlendMapEditMode();
            UpdateMenu_SendWarpMap(world);

            // Cleared before RecalcViewMode and the render timer start; the first draw waits for a
            // tick where the canvas has a size.
            bInitializing = false;
            RecalcViewMode();
            renderTimer.Start();
        }

        /// <summary>
        /// Starts drawing a world that replaced the last one: a renderer and hard points of its
        /// own, the canvas sized for its view mode.
        /// </summary>
        private void RefreshView(World world)
        {
            // The renderer and hard points are bound to the world passed in, so both are rebuilt
            // for each new world.
            renderer = new Renderer(world);
            hardPoints = new HardPoints(world);
            hardPoints.GetHardPointFromScreens(world.Screens, world.Viewport, world.EditMode);
            mouseGrabbedHardPointIndex = null;
            RecalcViewMode();
            bIsRenderReserved = true;
        }

        /// <summary>
        /// Draws the world when a render is reserved, at the canvas's size.
        /// </summary>
        private void Update3DEvent(object sender, EventArgs e)
        {
            // WPF leaves Width as NaN until it is set; a canvas narrower than one pixel, say 0.5
            // wide, is skipped too. The reservation stays set, so a later tick draws once the
            // canvas has a size.
            if (bIsRendering || !bIsRenderReserved || double.IsNaN(canvasRendered.Width) || canvasRendered.Width < 1 || canvasRendered.Height < 1)
            {
                return;
            }
            bIsRenderReserved = false;
            bIsRendering = true;

            // The viewport takes the canvas size and the bitmap follows it; the hard points are
            // then recomputed so their 2D positions match this viewport.
            world.Viewport.Width = canvasRendered.Width;
            world.Viewport.Height = canvasRendered.Height;
            bitmapRendered.ChangeBitmapSize((int)world.Viewport.Width, (int)world.Viewport.Height);
            hardPoints.GetHardPointFromScreens(world.Screens, world.Viewport, world.EditMode);

            // A local is needed because RenderAll takes the camera by ref.
            CameraBase camera = world.Viewport;
            renderer.RenderAll(ref world, ref camera, ref bitmapRendered, ref mouseGrabbedHardPointIndex, ref subHardPointIndexes, ref keyboardGrabbedHardPointIndex, eRenderType.WholeWindow);
            imageRendered.Source = bitmapRendered.Bitmap;

            bIsRendering = false;
        }

        private void pjTimer_Tick(object sender, EventArgs e)
        {
            // If a transfer runs, the reservation stays and the next tick, 500 ms later, tries
            // again.
            if (bPreviewMode && bIsPreviewUpdateReserved && !m_ftpRunningFlg)
            {
                bIsPreviewUpdateReserved = false;
                UpdatePreview();
            }
        }

        /// <summary>
        /// The projector changes its warping mode: selecting a warp map waits until it is done.
        /// </summary>
        private void ChangeWarpingMode()
        {
            // Stop then Start restarts the countdown: changes at 0 s and 3 s enable the menu at 8
            // s, not 5 s.
            menuSelectWarpMap.IsEnabled = false;
            changeWarpingModeTimer.Stop();
            changeWarpingModeTimer.Start();
        }

        private void changeWarpingModeTimer_Tick(object sender, EventArgs e)
        {
            // Stopping here makes the timer fire only once per ChangeWarpingMode.
            changeWarpingModeTimer.Stop();
            // Blend-map editing keeps the menu disabled.
            if (!world.Projector.BlendMapEditMode)
            {
                UpdateMenu_WarpingMode();
            }
        }

        /// <summary>
        /// The mouse's place on the canvas, in the viewport's pixels.
        /// </summary>
        private PointGDI canvasRendered_NormalizeMousePosition(MouseEventArgs e)
        {
            // No scaling is needed, since the image is drawn one-to-one on the canvas.
            Point position = e.GetPosition(canvasRendered);
            return new PointGDI(position.X, position.Y);
        }

        /// <summary>
        /// Moves the grabbed hard point to the mouse and the sub-selected ones by as much; false
        /// when the limiter refuses the result.
        /// </summary>
        private bool screenPositionRecalc(HardPointIndex grabbedHardPointIndex, Point2D mousePosition2D, List<HardPointIndex> subHardPointIndexes)
        {
            // The grabbed point's current 2D place; each sub point moves by the mouse's offset
            // from it.
            Point2D grabbed2D = hardPoints.HardPoint2Dss[grabbedHardPointIndex.ScreenIndex][grabbedHardPointIndex.VertexIndex];
            int[] subScreenIndexes = new int[subHardPointIndexes.Count];
            int[] subVertexIndexes = new int[subHardPointIndexes.Count];
            Point2D[] subHardPoint2Ds = new Point2D[subHardPointIndexes.Count];
            for (int index = 0; index < subHardPointIndexes.Count; index++)
            {
                subScreenIndexes[index] = subHardPointIndexes[index].ScreenIndex;
                subVertexIndexes[index] = subHardPointIndexes[index].VertexIndex;
                Point2D sub2D = hardPoints.HardPoint2Dss[subScreenIndexes[index]][subVertexIndexes[index]];
                // For example, grabbed at (100, 50), mouse at (110, 45) and sub point at (200, 80)
                // give (210, 75).
                subHardPoint2Ds[index] = new Point2D(sub2D.X + mousePosition2D.X - grabbed2D.X, sub2D.Y + mousePosition2D.Y - grabbed2D.Y);
            }
            // The world applies the move only if the limiter allows it; on false the screens are
            // left as they were.
            bool moved = world.SetDesiredHardPoints2DToScreen(grabbedHardPointIndex.ScreenIndex, grabbedHardPointIndex.VertexIndex, mousePosition2D,
                                                              subScreenIndexes, subVertexIndexes, subHardPoint2Ds, world.EditMode, world.Viewport, world.Projector,
                                                              world.LimitterMode, m_pjModelInfo.getGeometricType(), world.Projector.BlendMapEditMode);
            if (moved)
            {
                // Hard points are recomputed only after a move, so their 2D places follow the
                // changed screens.
                hardPoints.GetHardPointFromScreens(world.Screens, world.Viewport, world.EditMode);
            }
            return moved;
        }
    }
}
