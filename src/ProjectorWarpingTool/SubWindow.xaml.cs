/*
 * A window that keeps showing a render of the owner's world through its sub viewport, with the
 * canvas sized to the projector's aspect ratio inside the window. Resizing the grid calls
 * RecalcViewMode, which sizes the canvas and reserves a render. A 1 ms DispatcherTimer draws on a
 * tick when a render is reserved and none is already running.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using WarpMapMaker2;

namespace ProjectorWarpingTool
{
    public partial class SubWindow : Window
    {
        public SubWindow(MainWindow owner)
        {
            InitializeComponent();
            this.owner = owner;

            // Setup uses the owner's world as it is at construction. Each later render passes
            // owner.world again.
            Initialize(owner.world);
        }

        DispatcherTimer intervalTimer = new DispatcherTimer();
        DispatcherTimer pjTimer = new DispatcherTimer();

        MainWindow owner;

        public void Initialize(WarpMapMaker2.World world)
        {
            bitmapRendered = new ExtendedBitmap((int)(world.ViewportSub.Width), (int)(world.ViewportSub.Height));

            canvasRenderedSub.Width = world.ViewportSub.Width;
            canvasRenderedSub.Height = world.ViewportSub.Height;
            canvasRenderedSub.Background = System.Windows.Media.Brushes.Black;
            canvasRenderedSub.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            canvasRenderedSub.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            canvasRenderedSub.UseLayoutRounding = true;
            canvasRenderedSub.Children.Clear();

            imageRendered = new Image();
            imageRendered.Stretch = System.Windows.Media.Stretch.None;
            canvasRenderedSub.Children.Add(imageRendered);

            bIsRendering = false;
            // Reserving a render makes the first timer tick draw without waiting for a resize.
            bIsRenderReserved = true;

            intervalTimer.Interval = TimeSpan.FromMilliseconds(1);
            intervalTimer.Tick += new EventHandler(Update3DEvent);
            intervalTimer.Start();

            // bInitializing is never set to true in this class, so this call is not skipped by
            // that check. It sizes the canvas right away.
            RecalcViewMode();

            bitmapRendered.ChangeBitmapSize(
                           (int)world.ViewportSub.Width, (int)world.ViewportSub.Height);
            renderer = new Renderer(world);
            bInitializing = false;
        }

        public bool bIsRendering;
        public bool bIsRenderReserved;

        Renderer renderer;

        bool bInitializing;

        Image imageRendered;
        ExtendedBitmap bitmapRendered;

        private void Grid_SubWindow_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            RecalcViewMode();
        }

        private void RecalcViewMode()
        {
            if (owner.world == null) { return; }
            if (bInitializing) { return; }


            Size2D sizeFull = new Size2D(grid_SubWindow.ActualWidth, grid_SubWindow.RowDefinitions[4].ActualHeight);
            Size2D sizeOriginal = new Size2D(owner.world.Projector.HorizontalResolution, owner.world.Projector.VerticalResolution);
            Size2D sizeFit = Common.FillAspect(sizeFull, sizeOriginal);

            canvasRenderedSub.Width = sizeFit.Width;
            canvasRenderedSub.Height = sizeFit.Height;

            scrollviewer_CanvasRenderedSub.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            scrollviewer_CanvasRenderedSub.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;

            bIsRenderReserved = true;
        }

        private void Update3DEvent(object sender, EventArgs e)
        {
            // The reservation is cleared before drawing, so a reservation made meanwhile causes
            // one more render on a later tick.
            if (bIsRendering == false && bIsRenderReserved == true)
            {
                bIsRenderReserved = false;
                bIsRendering = true;

                // The canvas size from RecalcViewMode is copied into the owner's sub viewport
                // whenever the two differ.
                if (owner.world.ViewportSub.Width != canvasRenderedSub.Width ||
                    owner.world.ViewportSub.Height != canvasRenderedSub.Height)
                {
                    owner.world.ViewportSub.Width = canvasRenderedSub.Width;
                    owner.world.ViewportSub.Height = canvasRenderedSub.Height;
                }
                // The bitmap is resized on every render, not only when the viewport size changed.
                bitmapRendered.ChangeBitmapSize(
                    (int)owner.world.ViewportSub.Width, (int)owner.world.ViewportSub.Height);

                WarpMapMaker2.CameraBase cameraBase = owner.world.ViewportSub;
                // Draws owner.world with the owner's sub viewport as the camera and the owner's
                // grabbed hard point indexes, using the ChangeAngleDialog render type.
                renderer.RenderAll(ref (owner.world), ref cameraBase, ref bitmapRendered,
                    ref (owner.mouseGrabbedHardPointIndex), ref (owner.subHardPointIndexes),
                    ref (owner.keyboardGrabbedHardPointIndex), eRenderType.ChangeAngleDialog);

                imageRendered.Source = bitmapRendered.Bitmap;

                bIsRendering = false;
            }
        }


    }
}
