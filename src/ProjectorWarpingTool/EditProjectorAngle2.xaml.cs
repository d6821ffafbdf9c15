/*
 * A dialog for changing the projector's horizontal and vertical offset angles and its horizontal
 * field of view. It refits every screen of the world so that the screen's corners stay on the same
 * projector pixels, and it shows a live render. Moving a slider writes whole degrees into its text
 * box. The text box handler then sets the slider, calls UpdateWorld to rewrite the projector and
 * the screens, and calls RecalcViewMode, which reserves a render. A 1 ms timer draws whenever a
 * render is reserved and none is running. bInitializing blocks these updates during setup, and the
 * Prev fields keep the starting values for Cancel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using WarpMapMaker2;

namespace ProjectorWarpingTool
{
    /// <summary>
    /// EditProjectorAngle2.xaml の相互作用ロジック
    /// </summary>
    public partial class EditProjectorAngle2 : Window
    {

        /// <summary>
        /// Once Initialize starts it, this timer fires every 1 ms and drives Update3DEvent, which
        /// draws only when a render is reserved.
        /// </summary>
        DispatcherTimer intervalTimer = new DispatcherTimer();
        DispatcherTimer pjTimer = new DispatcherTimer();
        MainWindow owner;
        /// <summary>
        /// bIsRendering is true only while Update3DEvent draws. bIsRenderReserved asks the next
        /// tick to draw. Both are public, so other code can reserve a render by setting
        /// bIsRenderReserved to true.
        /// </summary>
        public bool bIsRendering;
        public bool bIsRenderReserved;
        /// <summary>
        /// These public fields carry the dialog's result. The offsets are tangents of the offset
        /// angles, so an offset of 1.0 means 45°. The field of view is in degrees.
        /// </summary>
        public double dblHorizontalOffset, dblVerticalOffset, dblHorizontalFieldOfViewInDegree;
        /// <summary>
        /// The wide and tele limits in degrees. The constructor rounds them and uses them as the
        /// field of view slider's maximum and minimum.
        /// </summary>
        public double dblHorizontalFieldOfViewWideInDegree, dblHorizontalFieldOfViewTeleInDegree;

        /// <summary>
        /// These hold the values given to the constructor. btnCancel_Click puts them back, and
        /// Window_Closed does the same when the result is false.
        /// </summary>
        double dblHorizontalOffsetPrev, dblVerticalOffsetPrev, dblHorizontalFieldOfViewInDegreePrev;

        WarpMapMaker2.World world;
        Renderer renderer;
        /// <summary>
        /// True from just after InitializeComponent until the last line of Initialize. While it is
        /// set, UpdateWorld and RecalcViewMode return at once.
        /// </summary>
        bool bInitializing;
        Image imageRendered;
        ExtendedBitmap bitmapRendered;

        public EditProjectorAngle2(MainWindow owner, WarpMapMaker2.World world,
            ref double dblHorizontalOffset, ref double dblVerticalOffset, ref double dblHorizontalFieldOfViewInDegree,
            ref double dblHorizontalFieldOfViewWideInDegree, ref double dblHorizontalFieldOfViewTeleInDegree)
        {
            InitializeComponent();
            // The flag is set before any slider value is assigned. If those assignments raise the
            // slider and text handlers, the world and the view stay untouched during construction.
            bInitializing = true;

            this.owner = owner;
            this.world = world;
            this.dblHorizontalOffset = dblHorizontalOffset;
            this.dblVerticalOffset = dblVerticalOffset;
            this.dblHorizontalFieldOfViewInDegree = dblHorizontalFieldOfViewInDegree;
            this.dblHorizontalFieldOfViewWideInDegree = dblHorizontalFieldOfViewWideInDegree;
            this.dblHorizontalFieldOfViewTeleInDegree = dblHorizontalFieldOfViewTeleInDegree;

            // The offsets are tangents, so atan2(offset, 1) gives the angle in radians, which is
            // then turned into degrees. Example: an offset of 0.5 gives 26.565°, which rounds to
            // 27 on the slider. btnOK_Click later stores tan(27°) ≈ 0.5095, so an angle the user
            // never touched can still change the offset slightly.
            double dblHorizontalAngleInDegree = (Math.Atan2(dblHorizontalOffset, 1.0) * 360) / (Math.PI * 2);
            double dblVerticalAngleInDegree = (Math.Atan2(dblVerticalOffset, 1.0) * 360) / (Math.PI * 2);
            double dblcalcedHorizontalAngleInDegree = Math.Round(dblHorizontalAngleInDegree);
            double dblcalcedVerticalAngleInDegree = Math.Round(dblVerticalAngleInDegree);
            // The tele (narrowest) field of view is the slider's lower bound and the wide field of
            // view is its upper bound. They are set first, since each value set also fills its
            // text box, which sets the slider back.
            HorizontalFieldOfViewAngleSlider.Minimum = Math.Round(dblHorizontalFieldOfViewTeleInDegree);
            HorizontalFieldOfViewAngleSlider.Maximum = Math.Round(dblHorizontalFieldOfViewWideInDegree);
            HorizontalAngleSlider.Value = dblcalcedHorizontalAngleInDegree;
            VerticalAngleSlider.Value = dblcalcedVerticalAngleInDegree;
            HorizontalFieldOfViewAngleSlider.Value = Math.Round(dblHorizontalFieldOfViewInDegree);

            // The Prev fields keep the unrounded offsets and field of view, so Cancel restores
            // them exactly rather than the rounded slider values.
            dblHorizontalOffsetPrev = dblHorizontalOffset;
            dblVerticalOffsetPrev = dblVerticalOffset;
            dblHorizontalFieldOfViewInDegreePrev = dblHorizontalFieldOfViewInDegree;
            // Initialize runs while bInitializing is still true, so its RecalcViewMode call
            // returns early. Initialize clears the flag as its last step.
            Initialize(world);
        }

        public void Initialize(WarpMapMaker2.World world)
        {
            this.world=world;
            // The bitmap starts at the sub viewport's size. Update3DEvent resizes it whenever the
            // canvas size differs from the viewport.
            bitmapRendered = new ExtendedBitmap((int)(world.ViewportSub.Width), (int)(world.ViewportSub.Height));

            canvasRenderedSub.Width = world.ViewportSub.Width;
            canvasRenderedSub.Height = world.ViewportSub.Height;
            canvasRenderedSub.Background = Brushes.Black;
            canvasRenderedSub.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            canvasRenderedSub.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            canvasRenderedSub.UseLayoutRounding = true;
            canvasRenderedSub.Children.Clear();

            imageRendered = new Image();
            imageRendered.Stretch = Stretch.None;
            canvasRenderedSub.Children.Add(imageRendered);

            bIsRendering = false;
            // Reserving a render here makes the first timer tick draw the scene without waiting
            // for user input.
            bIsRenderReserved = true;

            intervalTimer.Interval = TimeSpan.FromMilliseconds(1);
            intervalTimer.Tick += new EventHandler(Update3DEvent);
            intervalTimer.Start();

            RecalcViewMode();

            bitmapRendered.ChangeBitmapSize((int)world.ViewportSub.Width, (int)world.ViewportSub.Height);
            // The renderer is created after the timer starts. This still works because
            // DispatcherTimer ticks run on this same dispatcher thread, so no tick can run until
            // the current call returns.
            renderer = new Renderer(world);

            bInitializing = false;
        }

        private void Grid_SubWindow_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            RecalcViewMode();
        }

        private void RecalcViewMode()
        {
            // Returns when the owner has no world, or during setup. Otherwise the canvas is sized
            // by Common.FillAspect from the grid's full width, the actual height of grid row 4,
            // and the projector's resolution.
            if (owner.world == null) { return; }
            if (bInitializing) { return; }

            Size2D sizeFull = new Size2D(grid_SubWindow.ActualWidth, grid_SubWindow.RowDefinitions[4].ActualHeight);
            Size2D sizeOriginal = new Size2D(owner.world.Projector.HorizontalResolution, owner.world.Projector.VerticalResolution);
            Size2D sizeFit = Common.FillAspect(sizeFull, sizeOriginal);

            canvasRenderedSub.Width = sizeFit.Width;
            canvasRenderedSub.Height = sizeFit.Height;

            scrollviewer_CanvasRenderedSub.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            scrollviewer_CanvasRenderedSub.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;

            // A resize only reserves a render. The drawing itself happens on a later timer tick.
            bIsRenderReserved = true;
        }

        private void Update3DEvent(object sender, EventArgs e)
        {
            // Draws only when a render is reserved and none is running. The reservation is cleared
            // before drawing, so a reservation made while this render runs stays set and causes
            // one more render on a later tick.
            if (bIsRendering == false && bIsRenderReserved == true)
            {
                bIsRenderReserved = false;
                bIsRendering = true;

                // The canvas size chosen by RecalcViewMode becomes the owner's sub viewport size.
                // The bitmap is resized only when the two differ.
                if (owner.world.ViewportSub.Width != canvasRenderedSub.Width ||
                    owner.world.ViewportSub.Height != canvasRenderedSub.Height)
                {
                    owner.world.ViewportSub.Width = canvasRenderedSub.Width;
                    owner.world.ViewportSub.Height = canvasRenderedSub.Height;
                    bitmapRendered.ChangeBitmapSize(
                        (int)owner.world.ViewportSub.Width, (int)owner.world.ViewportSub.Height);
                }

                WarpMapMaker2.CameraBase cameraBase = owner.world.ViewportSub;
                // The scene comes from this dialog's world. The camera and the grabbed hard point
                // indexes come from the owner. eRenderType.ChangeAngleDialog selects the render
                // type used for this dialog.
                renderer.RenderAll(ref (this.world), ref cameraBase, ref this.bitmapRendered, ref owner.mouseGrabbedHardPointIndex, ref owner.subHardPointIndexes, ref owner.keyboardGrabbedHardPointIndex, eRenderType.ChangeAngleDialog);

                imageRendered.Source = bitmapRendered.Bitmap;

                bIsRendering = false;
            }
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            // Resets the three result fields when the dialog ended with a false result, so code
            // that reads them afterwards sees the starting values.
            if (this.DialogResult == false)
            {
                dblHorizontalOffset = dblHorizontalOffsetPrev;
                dblVerticalOffset = dblVerticalOffsetPrev;
                dblHorizontalFieldOfViewInDegree = dblHorizontalFieldOfViewInDegreePrev;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            double dblHorizontalAngleInDegree = HorizontalAngleSlider.Value;
            double dblVerticalAngleInDegree = VerticalAngleSlider.Value;
            double dblRoundedHorizontalAngleInDegree = Math.Round(dblHorizontalAngleInDegree);
            double dblRoundedVerticalAngleInDegree = Math.Round(dblVerticalAngleInDegree);
            // The result offsets are tangents of the rounded slider angles, the same values
            // UpdateWorld applied. For example, -10° gives about -0.1763.
            this.dblHorizontalOffset = Math.Tan((dblRoundedHorizontalAngleInDegree * 2 * Math.PI) / 360);
            this.dblVerticalOffset = Math.Tan((dblRoundedVerticalAngleInDegree * 2 * Math.PI) / 360);
            this.dblHorizontalFieldOfViewInDegree = HorizontalFieldOfViewAngleSlider.Value;

            this.DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Restores the starting values and sets DialogResult to false. Window_Closed then sees
            // the false result and restores the same values again.
            this.dblHorizontalOffset = dblHorizontalOffsetPrev;
            this.dblVerticalOffset = dblVerticalOffsetPrev;
            this.dblHorizontalFieldOfViewInDegree = dblHorizontalFieldOfViewInDegreePrev;
            this.DialogResult = false;
            Close();
        }

        /// <summary>
        /// A slider shows its whole degrees in its text box; the text box's TextChanged then sets
        /// the slider and updates the world.
        /// </summary>
        private void ValueChanged_HorizontalAngle(object sender, System.Windows.RoutedEventArgs e)
        {
            HorizontalAngleValue.Text = Math.Round(HorizontalAngleSlider.Value).ToString();
        }
        private void ValueChanged_VerticalAngle(object sender, System.Windows.RoutedEventArgs e)
        {
            VerticalAngleValue.Text = Math.Round(VerticalAngleSlider.Value).ToString();
        }
        private void ValueChanged_HorizontalFieldOfViewAngle(object sender, System.Windows.RoutedEventArgs e)
        {
            HorizontalFieldOfViewValue.Text = Math.Round(HorizontalFieldOfViewAngleSlider.Value).ToString();
        }
        private void TextChanged_HorizontalAngle(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // int.Parse throws on empty or partial text such as "-", and the catch ignores it.
                // The slider therefore keeps its value until the text is a whole number.
                int spin = int.Parse(HorizontalAngleValue.Text);
                // An angle in -45..45 updates the slider, then the world, then the view.
                // RecalcViewMode also reserves a render.
                if (-45 <= spin && spin <= 45)
                {
                    HorizontalAngleSlider.Value = spin;
                    UpdateWorld();

                    RecalcViewMode();
                }
                // Out-of-range text is replaced by the nearest bound, which raises TextChanged
                // again with a value in range. Typing 60 ends with the slider at 45.
                if (spin < -45) { HorizontalAngleValue.Text = "-45"; }
                if (spin > 45) { HorizontalAngleValue.Text = "45"; }
            }
            catch (Exception ex) { ex.Message.ToString(); }
        }

        private void TextChanged_VerticalAngle(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Follows the same rules as the horizontal angle: unparsable text is ignored, and
                // values outside -45..45 snap to the nearest bound.
                int spin = int.Parse(VerticalAngleValue.Text);
                if (-45 <= spin && spin <= 45)
                {
                    VerticalAngleSlider.Value = spin;
                    UpdateWorld();

                    RecalcViewMode();
                }
                if (spin < -45) { VerticalAngleValue.Text = "-45"; }
                if (spin > 45) { VerticalAngleValue.Text = "45"; }
            }
            catch (Exception ex) { ex.Message.ToString(); }
        }

        private void TextChanged_HorizontalFieldOfView(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                int spin = int.Parse(HorizontalFieldOfViewValue.Text);
                // Only a positive whole number is applied. There is no upper check here, but the
                // slider coerces its value into the tele..wide Minimum..Maximum range set in the
                // constructor.
                if (0 < spin)
                {
                    HorizontalFieldOfViewAngleSlider.Value = spin;
                    UpdateWorld();

                    RecalcViewMode();
                }
            }
            catch (Exception ex) { ex.Message.ToString(); }
        }

        private void UpdateWorld()
        {
            if (bInitializing) return;

            #region Temporary

            // Offsets are computed from the rounded slider angles the same way btnOK_Click
            // computes them. The field of view is rounded to whole degrees.
            double dblHorizontalAngleInDegree = HorizontalAngleSlider.Value;
            double dblVerticalAngleInDegree = VerticalAngleSlider.Value;
            double dblRoundedHorizontalAngleInDegree = Math.Round(dblHorizontalAngleInDegree);
            double dblRoundedVerticalAngleInDegree = Math.Round(dblVerticalAngleInDegree);
            double dblHorizontalOffset = Math.Tan((dblRoundedHorizontalAngleInDegree * 2 * Math.PI) / 360);
            double dblVerticalOffset = Math.Tan((dblRoundedVerticalAngleInDegree * 2 * Math.PI) / 360) ;

            double dblWideAngle = Math.Round(HorizontalFieldOfViewAngleSlider.Value);
            
            // The pixel positions of each screen's four corners are recorded with the projector as
            // it is now, before its parameters change. For folded screens, hard points 4 and 5 are
            // recorded too. Each array has one slot per screen, and screens that are not folded
            // leave their hard point slots at the default value.
            PointGDI[] posref_TopLeft = new PointGDI[world.Screens.Length];
            PointGDI[] posref_TopRight = new PointGDI[world.Screens.Length];
            PointGDI[] posref_BottomLeft = new PointGDI[world.Screens.Length];
            PointGDI[] posref_BottomRight = new PointGDI[world.Screens.Length];

            PointGDI[] posref_PintelOfAngleViewModeToHardEdge1 = new PointGDI[world.Screens.Length];
            PointGDI[] posref_PintelOfAngleViewModeToHardEdge2 = new PointGDI[world.Screens.Length];

            for (int i = 0; i < world.Screens.Length; i++)
            {
                posref_TopLeft[i] = world.Projector.ConvertPoint3DToGDI(world.Screens[i].TopLeftVertex3D);
                posref_TopRight[i] = world.Projector.ConvertPoint3DToGDI(world.Screens[i].TopRightVertex3D);
                posref_BottomLeft[i] = world.Projector.ConvertPoint3DToGDI(world.Screens[i].BottomLeftVertex3D);
                posref_BottomRight[i] = world.Projector.ConvertPoint3DToGDI(world.Screens[i].BottomRightVertex3D);

                // The screen kind is chosen by runtime class name, so only classes named exactly
                // HorizontalFoldedScreen or VerticalFoldedScreen take the hard point steps.
                string strScreenClassName = world.Screens[i].GetType().Name;
                if (strScreenClassName == "HorizontalFoldedScreen")
                {
                    // The FourPoint hard point list is read and projected to pixels, and entries 4
                    // and 5 are kept. These screen types must therefore report at least six hard
                    // points.
                    Point3D[] hardPoint3DTemp = new Point3D[world.Screens[i].NumOfHardPointsGet(EditMode.FourPoint)];
                    world.Screens[i].CurrentHardPoints3DGet(EditMode.FourPoint, ref hardPoint3DTemp);
                    PointGDI[] hardPointGDITemp = new PointGDI[hardPoint3DTemp.Length];
                    world.Projector.ConvertPoint3DsToGDIs(ref (hardPoint3DTemp), ref (hardPointGDITemp));
                    int indexMouse = 4;
                    int indexKeyboard = 5;
                    posref_PintelOfAngleViewModeToHardEdge1[i] = hardPointGDITemp[indexMouse];
                    posref_PintelOfAngleViewModeToHardEdge2[i] = hardPointGDITemp[indexKeyboard];
                }
                else if (strScreenClassName == "VerticalFoldedScreen")
                {
                    Point3D[] hardPoint3DTemp = new Point3D[world.Screens[i].NumOfHardPointsGet(EditMode.FourPoint)];
                    world.Screens[i].CurrentHardPoints3DGet(EditMode.FourPoint, ref hardPoint3DTemp);
                    PointGDI[] hardPointGDITemp = new PointGDI[hardPoint3DTemp.Length];
                    world.Projector.ConvertPoint3DsToGDIs(ref (hardPoint3DTemp), ref (hardPointGDITemp));
                    int indexMouse = 4;
                    int indexKeyboard = 5;
                    posref_PintelOfAngleViewModeToHardEdge1[i] = hardPointGDITemp[indexMouse];
                    posref_PintelOfAngleViewModeToHardEdge2[i] = hardPointGDITemp[indexKeyboard];
                }
            }
            // From here on, every conversion uses the new offsets and field of view.
            world.Projector.HorizontalOffset = dblHorizontalOffset;
            world.Projector.VerticalOffset = dblVerticalOffset;
            world.Projector.HorizontalFieldOfViewInDegree = dblWideAngle;

            for (int i = 0; i < world.Screens.Length; i++)
            {
                // Each screen's recorded corner pixels are turned back into 2D points with the new
                // projector, and a 3D tetragon is estimated from them. The screen keeps its place
                // in the projected image while its 3D pose changes. Only the top-left vertex and
                // the two edge vectors are written back.
                Tetragon2D tetraCurrent = new Tetragon2D(
                    world.Projector.ConvertPointGDITo2D(posref_TopLeft[i]),
                    world.Projector.ConvertPointGDITo2D(posref_TopRight[i]),
                    world.Projector.ConvertPointGDITo2D(posref_BottomLeft[i]),
                    world.Projector.ConvertPointGDITo2D(posref_BottomRight[i]));
                Tetragon3D tetra = tetraCurrent.EstimateTetragon3D();

                world.Screens[i].TopLeftVertex3D = tetra.TopLeft3D;
                world.Screens[i].HorzEdge3D = tetra.HorzEdge3D;
                world.Screens[i].VertEdge3D = tetra.VertEdge3D;
            }

            for (int i = 0; i < world.Screens.Length; i++)
            {
                string strScreenClassName = world.Screens[i].GetType().Name;
                if (strScreenClassName == "HorizontalFoldedScreen")
                {
                    // For folded screens, the additional hard points are reset. Hard point 4 is
                    // then requested through SetDesiredHardPoint2DToScreen at its current 2D
                    // position under the new projector.
                    world.Screens[i].ResetAdditionalHardPoints();

                    Point3D[] hardPoint3DTemp = new Point3D[world.Screens[i].NumOfHardPointsGet(EditMode.FourPoint)];
                    world.Screens[i].CurrentHardPoints3DGet(EditMode.FourPoint, ref hardPoint3DTemp);
                    Point2D[] hardPoint2DTemp = new Point2D[hardPoint3DTemp.Length];
                    world.Projector.ConvertPoint3DsTo2Ds(ref (hardPoint3DTemp), ref (hardPoint2DTemp));
                    int indexMouse = 4;
                    world.SetDesiredHardPoint2DToScreen(i, indexMouse, hardPoint2DTemp[indexMouse],
                        EditMode.FourPoint, world.Projector, world.Projector, world.LimitterMode, owner.m_pjModelInfo.getGeometricType(),
                        world.Projector.BlendMapEditMode);
                }
                else if (strScreenClassName == "VerticalFoldedScreen")
                {
                    world.Screens[i].ResetAdditionalHardPoints();

                    Point3D[] hardPoint3DTemp = new Point3D[world.Screens[i].NumOfHardPointsGet(EditMode.FourPoint)];
                    world.Screens[i].CurrentHardPoints3DGet(EditMode.FourPoint, ref hardPoint3DTemp);
                    Point2D[] hardPoint2DTemp = new Point2D[hardPoint3DTemp.Length];
                    world.Projector.ConvertPoint3DsTo2Ds(ref (hardPoint3DTemp), ref (hardPoint2DTemp));
                    int indexMouse = 4;
                    world.SetDesiredHardPoint2DToScreen(i, indexMouse, hardPoint2DTemp[indexMouse],
                        EditMode.FourPoint, world.Projector, world.Projector, world.LimitterMode, owner.m_pjModelInfo.getGeometricType(),
                        world.Projector.BlendMapEditMode);
                }
            }


            #endregion
            #region Original
            // Each screen is then adjusted until TestImplementable reports
            // bImprementableByIdealScaler, with at most 1000 passes. A pass stops early if the
            // additional hard points are at their initial state. Running out of passes resets
            // those points.
            for (int i = 0; i < world.Screens.Length; i++)
            {
                int num = 1000;
                while (true)
                {
                    
                    // The mesh is recomputed at the start of each pass because the previous pass
                    // may have moved hard points or the top-left vertex.
                    world.Screens[i].CalculateResultMesh3D();
                    ImprementableResult resultTest = world.Screens[i].TestImplementable(world.Projector, world.LimitterMode,
                        owner.m_pjModelInfo.getGeometricType(), world.Projector.BlendMapEditMode);
                    bool bIsAdditionalHardPointsIsInitial = world.Screens[i].IsAdditionalHardPointsIsInitial();
                    // If the test fails while both bAllPolygonIsValidPositionAndDirection and
                    // bAllPointIsInScreen are true, the pass changes nothing and only uses up one
                    // of the 1000 tries.
                    if (resultTest.bImprementableByIdealScaler == true)
                    {
                        break;
                    }
                    else if (bIsAdditionalHardPointsIsInitial == true)
                    {
                        world.Screens[i].ResetAdditionalHardPoints();
                        break;
                    }
                    else
                    {
                        num--;
                        if (num <= 0)
                        {
                            world.Screens[i].ResetAdditionalHardPoints();
                            break;
                        }
                        if (resultTest.bAllPolygonIsValidPositionAndDirection == false)
                        {
                            // When some polygon has an invalid position or direction, the
                            // depression of the additional hard points is reduced. Folded screens
                            // then request hard point 4 again at its projected position, as done
                            // before the loop.
                            world.Screens[i].ReduceDepressionOfAdditionalHardPoints();
                            string strScreenClassName = world.Screens[i].GetType().Name;
                            if (strScreenClassName == "HorizontalFoldedScreen")
                            {
                                Point3D[] hardPoint3DTemp = new Point3D[world.Screens[i].NumOfHardPointsGet(EditMode.FourPoint)];
                                world.Screens[i].CurrentHardPoints3DGet(EditMode.FourPoint, ref hardPoint3DTemp);
                                Point2D[] hardPoint2DTemp = new Point2D[hardPoint3DTemp.Length];
                                world.Projector.ConvertPoint3DsTo2Ds(ref (hardPoint3DTemp), ref (hardPoint2DTemp));
                                int indexMouse = 4;
                                world.SetDesiredHardPoint2DToScreen(i, indexMouse, hardPoint2DTemp[indexMouse],
                                    EditMode.FourPoint, world.Projector, world.Projector, world.LimitterMode, owner.m_pjModelInfo.getGeometricType(),
                                    world.Projector.BlendMapEditMode);
                            }
                            else if (strScreenClassName == "VerticalFoldedScreen")
                            {
                                Point3D[] hardPoint3DTemp = new Point3D[world.Screens[i].NumOfHardPointsGet(EditMode.FourPoint)];
                                world.Screens[i].CurrentHardPoints3DGet(EditMode.FourPoint, ref hardPoint3DTemp);
                                Point2D[] hardPoint2DTemp = new Point2D[hardPoint3DTemp.Length];
                                world.Projector.ConvertPoint3DsTo2Ds(ref (hardPoint3DTemp), ref (hardPoint2DTemp));
                                int indexMouse = 4;
                                world.SetDesiredHardPoint2DToScreen(i, indexMouse, hardPoint2DTemp[indexMouse],
                                    EditMode.FourPoint, world.Projector, world.Projector, world.LimitterMode, owner.m_pjModelInfo.getGeometricType(),
                                    world.Projector.BlendMapEditMode);
                            }
                        }
                        else if (resultTest.bAllPointIsInScreen == false)
                        {
                            // When the polygons are valid but some point lies outside the screen,
                            // the centre pixel of the projector image is converted to 2D and then
                            // to a 3D vector with argument -0.001. That vector is added to the
                            // top-left vertex, so each such pass moves the vertex by the same
                            // amount.
                            PointGDI p = new PointGDI(
                                world.Projector.HorizontalResolution / 2,
                                world.Projector.VerticalResolution / 2);
                            Point2D p2 = world.Projector.ConvertPointGDITo2D(p);
                            Vector3D vc = (Vector3D)p2.ConvertToPoint3D(-0.001);

                            world.Screens[i].TopLeftVertex3D += vc;
                        }
                    }
                }
                
                // After the loop, the screen is normalized against the current projector and
                // settings. A clone is stored in ScreensSpare at the same index, and the
                // implementability test runs once more on the final state.
                world.Screens[i].NormalizeAfterDeSerialize(world.Projector, world.LimitterMode, owner.m_pjModelInfo.getGeometricType(),
                    world.Projector.BlendMapEditMode);

                world.ScreensSpare[i] = world.Screens[i].MakeClone();        // ばっくあっぷ
                world.Screens[i].TestImplementable(world.Projector, world.LimitterMode, owner.m_pjModelInfo.getGeometricType(),
                    world.Projector.BlendMapEditMode);
            }
            #endregion
            #region Temporary
            for (int i = 0; i < world.Screens.Length; i++)
            {
                string strScreenClassName = world.Screens[i].GetType().Name;
                if (strScreenClassName == "HorizontalFoldedScreen")
                {
                    // Folded screens get hard points 4 and 5 back at the pixel positions recorded
                    // before the projector changed, converted with the new projector. Their fold
                    // points therefore stay at the same place in the projected image as the
                    // corners do.
                    Point2D hardPoint2DTempMouse = world.Projector.ConvertPointGDITo2D(posref_PintelOfAngleViewModeToHardEdge1[i]);
                    Point2D hardPoint2DTempKeyboard = world.Projector.ConvertPointGDITo2D(posref_PintelOfAngleViewModeToHardEdge2[i]);
                    world.SetDesiredHardPoint2DToScreen(i, 4, hardPoint2DTempMouse,
                        EditMode.FourPoint, world.Projector, world.Projector, world.LimitterMode, owner.m_pjModelInfo.getGeometricType(),
                        world.Projector.BlendMapEditMode);
                    world.SetDesiredHardPoint2DToScreen(i, 5, hardPoint2DTempKeyboard,
                        EditMode.FourPoint, world.Projector, world.Projector, world.LimitterMode, owner.m_pjModelInfo.getGeometricType(),
                        world.Projector.BlendMapEditMode);
                }
                else if (strScreenClassName == "VerticalFoldedScreen")
                {
                    Point2D hardPoint2DTempMouse = world.Projector.ConvertPointGDITo2D(posref_PintelOfAngleViewModeToHardEdge1[i]);
                    Point2D hardPoint2DTempKeyboard = world.Projector.ConvertPointGDITo2D(posref_PintelOfAngleViewModeToHardEdge2[i]);
                    world.SetDesiredHardPoint2DToScreen(i, 4, hardPoint2DTempMouse,
                        EditMode.FourPoint, world.Projector, world.Projector, world.LimitterMode, owner.m_pjModelInfo.getGeometricType(),
                        world.Projector.BlendMapEditMode);
                    world.SetDesiredHardPoint2DToScreen(i, 5, hardPoint2DTempKeyboard,
                        EditMode.FourPoint, world.Projector, world.Projector, world.LimitterMode, owner.m_pjModelInfo.getGeometricType(),
                        world.Projector.BlendMapEditMode);
                }
            }
            #endregion
        }
    }
}
