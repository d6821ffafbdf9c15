/*
 * Draws the world into a bitmap: screen meshes as wireframes through the camera, markers for hard
 * points and grab guide lines, a wire model of the projector with its rays, and each mesh pushed
 * through the origin onto the z = −1 plane inside the projector's field-of-view frame. RenderAll
 * clears the bitmap and picks which of these run for the window type, and drawing order decides
 * what lies on top. Per-screen meshes and arrays are cached in fields sized at construction and
 * reused each frame.
 */
using System;
using System.Windows.Media;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WarpMapMaker2
{
    public class Renderer
    {
        //===========Members=================
        MeshGDI[] screenMeshGDIs;
        Mesh3D[] degeneratedScreenMesh3Ds;
        MeshGDI[] degeneratedScreenMeshGDIs;
        Point3D[][] hardPoint3Dss;                  //[スクリーン番号][ハードポイント番号]
        LineSegment3D[][] lineSegmentMouse3Dss;     //線分の是非がスクリーンとハードポイントに依存しているので、スクリーンごとにまとめて返す。
        LineSegment3D[][] lineSegmentKeyboard3Dss;     //線分の是非がスクリーンとハードポイントに依存しているので、スクリーンごとにまとめて返す。
        /// <summary>
        /// Eight box corners, then two six-point rings at z = 0 and z = −cylinderRadiusHalf, with
        /// ring points k·π/3 apart for k = 0..5.
        /// </summary>
        Point3D[] projectorCube3D;
        /// <summary>
        /// Pairs of indices into projectorCube3D, one line per pair: 12 box edges and 6 edges per
        /// ring, 48 entries for 24 lines.
        /// </summary>
        int[] projectorVertexIndexes;

        //==========Getter Setter==============
        Color white = Color.FromArgb(255, 255, 255, 255);
        Color orange = Color.FromArgb(255, 255, 128, 0);
        Color green = Color.FromArgb(255, 0, 255, 0);
        Color skyblue = Color.FromArgb(255, 0, 255, 255);
        Color yellow = Color.FromArgb(255, 255, 255, 0);
        Color red = Color.FromArgb(255,255,0,0);
        public Renderer(World world)
        {
            screenMeshGDIs = new MeshGDI[world.Screens.Length];
            degeneratedScreenMesh3Ds = new Mesh3D[world.Screens.Length];
            degeneratedScreenMeshGDIs = new MeshGDI[world.Screens.Length];
            for (int screenIndex = 0; screenIndex < world.Screens.Length; screenIndex++)
            {
                this.screenMeshGDIs[screenIndex] = new MeshGDI();
                this.degeneratedScreenMesh3Ds[screenIndex] = new Mesh3D();
                this.degeneratedScreenMeshGDIs[screenIndex] = new MeshGDI();
            }

            hardPoint3Dss = new Point3D[world.Screens.Length][];
            lineSegmentMouse3Dss = new LineSegment3D[world.Screens.Length][];
            lineSegmentKeyboard3Dss = new LineSegment3D[world.Screens.Length][];

            // Model sizes are fractions of projectorRadius; with 3 the box is about 0.161 wide,
            // 0.051 high and 0.131 deep along z, and each ring has radius 0.018.
            double projectorRadius = 3;
            double cubeSideLength = 0.0537 * projectorRadius;
            double cubeDepth = 0.0170 * projectorRadius;
            double cylinderLength = 0.0438 * projectorRadius;
            double cylinderRadiusGap = 0.006 * projectorRadius;
            double cylinderRadiusHalf = 0.006 * projectorRadius;

            Point3D projectorCenter = new Point3D(0, 0, 0);
            projectorCube3D = new Point3D[]{
                //cube
                projectorCenter + new Vector3D(+ cubeSideLength/ 2, + cubeDepth / 2, 0),
                projectorCenter + new Vector3D(- cubeSideLength/ 2, + cubeDepth / 2, 0),
                projectorCenter + new Vector3D(+ cubeSideLength/ 2, - cubeDepth / 2, 0),
                projectorCenter + new Vector3D(- cubeSideLength/ 2, - cubeDepth / 2, 0),
                projectorCenter + new Vector3D(+ cubeSideLength/ 2, + cubeDepth / 2, cylinderLength),
                projectorCenter + new Vector3D(- cubeSideLength/ 2, + cubeDepth / 2, cylinderLength),
                projectorCenter + new Vector3D(+ cubeSideLength/ 2, - cubeDepth / 2, cylinderLength),
                projectorCenter + new Vector3D(- cubeSideLength/ 2, - cubeDepth / 2, cylinderLength),
                //cylinder
                projectorCenter + new Vector3D(cylinderRadiusGap * Math.Cos(0.0 / 3.0 * Math.PI), cylinderRadiusGap * Math.Sin(0.0 / 3.0 * Math.PI), 0.0),
                projectorCenter + new Vector3D(cylinderRadiusGap * Math.Cos(1.0 / 3.0 * Math.PI), cylinderRadiusGap * Math.Sin(1.0 / 3.0 * Math.PI), 0.0),
                projectorCenter + new Vector3D(cylinderRadiusGap * Math.Cos(2.0 / 3.0 * Math.PI), cylinderRadiusGap * Math.Sin(2.0 / 3.0 * Math.PI), 0.0),
                projectorCenter + new Vector3D(cylinderRadiusGap * Math.Cos(3.0 / 3.0 * Math.PI), cylinderRadiusGap * Math.Sin(3.0 / 3.0 * Math.PI), 0.0),
                projectorCenter + new Vector3D(cylinderRadiusGap * Math.Cos(4.0 / 3.0 * Math.PI), cylinderRadiusGap * Math.Sin(4.0 / 3.0 * Math.PI), 0.0),
                projectorCenter + new Vector3D(cylinderRadiusGap * Math.Cos(5.0 / 3.0 * Math.PI), cylinderRadiusGap * Math.Sin(5.0 / 3.0 * Math.PI), 0.0),
                projectorCenter + new Vector3D(cylinderRadiusGap * Math.Cos(0.0 / 3.0 * Math.PI), cylinderRadiusGap * Math.Sin(0.0 / 3.0 * Math.PI), -cylinderRadiusHalf),
                projectorCenter + new Vector3D(cylinderRadiusGap * Math.Cos(1.0 / 3.0 * Math.PI), cylinderRadiusGap * Math.Sin(1.0 / 3.0 * Math.PI), -cylinderRadiusHalf),
                projectorCenter + new Vector3D(cylinderRadiusGap * Math.Cos(2.0 / 3.0 * Math.PI), cylinderRadiusGap * Math.Sin(2.0 / 3.0 * Math.PI), -cylinderRadiusHalf),
                projectorCenter + new Vector3D(cylinderRadiusGap * Math.Cos(3.0 / 3.0 * Math.PI), cylinderRadiusGap * Math.Sin(3.0 / 3.0 * Math.PI), -cylinderRadiusHalf),
                projectorCenter + new Vector3D(cylinderRadiusGap * Math.Cos(4.0 / 3.0 * Math.PI), cylinderRadiusGap * Math.Sin(4.0 / 3.0 * Math.PI), -cylinderRadiusHalf),
                projectorCenter + new Vector3D(cylinderRadiusGap * Math.Cos(5.0 / 3.0 * Math.PI), cylinderRadiusGap * Math.Sin(5.0 / 3.0 * Math.PI), -cylinderRadiusHalf),
            };
            projectorVertexIndexes = new int[]{
                //cube
                0,1,1,3,3,2,2,0,
                0,4,1,5,2,6,3,7,
                4,5,5,7,7,6,6,4,
                //cylinder
                8,9,9,10,10,11,11,12,12,13,13,8,
                14,15,15,16,16,17,17,18,18,19,19,14
            };
        }

        /// <summary>
        /// Clamps before casting because projected coordinates can exceed the int range, where an
        /// unchecked double-to-int cast is unspecified; 1e12 becomes int.MaxValue, in-range values
        /// truncate toward zero (−2.7 → −2), and NaN fails both tests and reaches the plain cast.
        /// </summary>
        int ConvertToInt(double value)
        {
            if (value > int.MaxValue)
                return int.MaxValue;
            else if (value < int.MinValue)
                return int.MinValue;
            else
                return (int)value;
        }

        public void RenderAll(ref World world, ref CameraBase camera, ref ExtendedBitmap bitmapRendered, 
            ref HardPointIndex mouseGrabbedHardPointIndex, ref List<HardPointIndex> subHardPointIndexes, ref HardPointIndex keyboardGrabbedHardPointIndex, eRenderType renderType)
        {
            Screen[] screens = world.Screens;
            EditMode editMode = world.EditMode;
            LimitterMode limitterMode = world.LimitterMode;
            ProjectorSetting projector = world.Projector;

            // Clearing takes its own lock; the drawing routines below lock for their own drawing.
            bitmapRendered.Lock();
            bitmapRendered.Clear();
            bitmapRendered.Unlock();

            // WholeWindow draws meshes, then markers over them, then the plane view in small view
            // mode; SubWindow adds the projector model over the meshes; ChangeAngleDialog shows
            // the projector and plane view only; any other type leaves the cleared bitmap.
            if (renderType == eRenderType.WholeWindow)
            {
                RenderScreens(ref screens, ref camera, ref bitmapRendered);
                RenderOSD(ref screens, ref mouseGrabbedHardPointIndex, ref subHardPointIndexes, ref keyboardGrabbedHardPointIndex, 
                    ref camera, ref bitmapRendered, editMode, limitterMode);
                {
                    ViewMode viewMode = world.ViewMode;
                    if (viewMode == ViewMode.Small)
                        RenderLCDPanel(ref projector, ref screens, ref camera, ref bitmapRendered);
                }
            }
            else if (renderType == eRenderType.SubWindow)
            {
                RenderScreens(ref screens, ref camera, ref bitmapRendered);
                RenderProjector(ref projector, ref camera, ref bitmapRendered);
            }
            else if (renderType == eRenderType.ChangeAngleDialog)
            {
                RenderProjector(ref projector, ref camera, ref bitmapRendered);
                RenderLCDPanel(ref projector, ref screens, ref camera, ref bitmapRendered);
            }
        }

        /// <summary>
        /// The cached GDI mesh is resized to the result mesh before the camera converts into it,
        /// and one lock covers all screens because the wireframe routine writes straight into the
        /// back buffer.
        /// </summary>
        public void RenderScreens(ref Screen[] screens, ref CameraBase camera, ref ExtendedBitmap bitmapRendered)
        {
            bitmapRendered.Lock();
            for (int screenIndex = 0; screenIndex < screens.Length; screenIndex++)
            {
                Screen screen = screens[screenIndex];
                //Mesh3dを投影し、GDIのメッシュを形成
                Mesh3D resultMesh3D = screen.ResultMesh3D;
                MeshGDI screenMeshGDI = screenMeshGDIs[screenIndex];
                screenMeshGDI.NumOfHorizontalMesh = resultMesh3D.NumOfHorizontalMesh;
                screenMeshGDI.NumOfVerticalMesh = resultMesh3D.NumOfVerticalMesh;
                camera.ConvertMesh3DToGDI(ref resultMesh3D, ref screenMeshGDI);

                RenderingPoint3DMeshBySoftRender(ref screenMeshGDI, ref screen.validityMesh, ref bitmapRendered, screenIndex);
            }
            bitmapRendered.Unlock();
        }

        /// <summary>
        /// Each vertex draws the edge to its right neighbour unless in the last column and to its
        /// lower neighbour unless in the last row, so each edge is drawn once; a 3×2 grid gives 4
        /// horizontal and 3 vertical lines. Callers hold the bitmap lock, and the validity mesh
        /// must share the GDI mesh's layout since its neighbour indexes address the points array.
        /// </summary>
        private unsafe void RenderingPoint3DMeshBySoftRender(ref MeshGDI screenMeshGDIRef, ref MeshValidity screenMeshValidityRef, ref ExtendedBitmap bitmapRef, int screenIndex)
        {
            uint* pBackBuffer = (uint*)bitmapRef.Bitmap.BackBuffer;
            // The stride is in bytes; shifting by 2 turns it into 32-bit pixels for the uint
            // pointer, e.g. 4096 bytes → 1024 pixels.
            int stride = bitmapRef.Bitmap.BackBufferStride >> 2;
            int width = bitmapRef.Bitmap.PixelWidth;
            int height = bitmapRef.Bitmap.PixelHeight;
            int horizontalLength = screenMeshGDIRef.NumOfHorizontalMesh;
            int verticalLength = screenMeshGDIRef.NumOfVerticalMesh;
            MeshValidity validityMesh = screenMeshValidityRef;
            PointGDI[] points = screenMeshGDIRef.Mesh;
            eMeshValidity[] validities = validityMesh.Mesh;
            MeshPosition[] meshPositions = screenMeshGDIRef.MeshPositions;
            int size = screenMeshGDIRef.Mesh.Length;
            Parallel.For(0, size, delegate(int vertexIndex)
            {
                Color color;
                PointGDI pointFirst = points[vertexIndex];
                eMeshValidity validityFirst = validities[vertexIndex];
                if (meshPositions[vertexIndex].H < horizontalLength - 1)
                {
                    int indexRight = validityMesh.Right(vertexIndex);
                    PointGDI pointRight = points[indexRight];
                    eMeshValidity validityRight = validities[indexRight];
                    // White when both ends are Normal, orange when both are Normal or Error with
                    // at least one Error, green when either end has any other validity.
                    if (validityFirst == eMeshValidity.Normal && validityRight == eMeshValidity.Normal)
                        color = white;
                    else if ((validityFirst == eMeshValidity.Normal || validityFirst == eMeshValidity.Error)
                          && (validityRight == eMeshValidity.Normal || validityRight == eMeshValidity.Error))
                        color = orange;
                    else
                        color = green;
                    ExtendedBitmap.DrawLineFast(ConvertToInt(pointFirst.X), ConvertToInt(pointFirst.Y), ConvertToInt(pointRight.X), ConvertToInt(pointRight.Y), color, pBackBuffer, stride, width, height);
                }
                if (meshPositions[vertexIndex].V < verticalLength - 1)
                {
                    int indexLower = validityMesh.Lower(vertexIndex);
                    PointGDI pointLower = points[indexLower];
                    eMeshValidity validityLower = validities[indexLower];
                    if (validityFirst == eMeshValidity.Normal && validityLower == eMeshValidity.Normal)
                        color = white;
                    else if ((validityFirst == eMeshValidity.Normal || validityFirst == eMeshValidity.Error)
                          && (validityLower == eMeshValidity.Normal || validityLower == eMeshValidity.Error))
                        color = orange;
                    else
                        color = green;
                    ExtendedBitmap.DrawLineFast(ConvertToInt(pointFirst.X), ConvertToInt(pointFirst.Y), ConvertToInt(pointLower.X), ConvertToInt(pointLower.Y), color, pBackBuffer, stride, width, height);
                }
            });
        }

        /// <summary>
        /// Two passes: every screen first refreshes its cached hard points and the guide segments
        /// for the mouse and keyboard grabs; then, under one lock, guide lines, all hard points and
        /// finally the keyboard-grabbed point are drawn, so its larger marker lies on top.
        /// </summary>
        public void RenderOSD(ref Screen[] screens, ref HardPointIndex mouseGrabbedHardPointIndex, ref List<HardPointIndex> subHardPointIndexes, ref HardPointIndex keyboardGrabbedHardPointIndex, 
            ref CameraBase camera, ref ExtendedBitmap bitmapRendered, EditMode editMode, LimitterMode limitterMode)
        {
            for (int screenIndex = 0; screenIndex < screens.Length; screenIndex++)
            {
                Screen screen = screens[screenIndex];
                GetHardPointFromScreen(screenIndex, screen, editMode);
                // No grab, or a grab on another screen, leaves this screen's segment slot null,
                // which the drawing loops skip.
                GetLineSegmentFromScreen(screenIndex, screen, mouseGrabbedHardPointIndex, editMode, limitterMode, lineSegmentMouse3Dss);
                GetLineSegmentFromScreen(screenIndex, screen, keyboardGrabbedHardPointIndex, editMode, limitterMode, lineSegmentKeyboard3Dss);
            }

            bitmapRendered.Lock();
            //マウスによるGrab時
            for (int screenIndex = 0; screenIndex < screens.Length; screenIndex++)
            {
                LineSegment3D[] lineSegmentMouse3Ds = lineSegmentMouse3Dss[screenIndex];
                if (lineSegmentMouse3Ds == null)
                    continue;
                for (int lineSegmentIndex = 0; lineSegmentIndex < lineSegmentMouse3Ds.Length; lineSegmentIndex++)
                {
                    LineSegment2D lineSegment2D = new LineSegment2D();
                    // Segments go 3D → 2D → pixels in two camera steps, using fresh objects for
                    // each segment.
                    camera.ConvertLineSegment3DTo2D(ref lineSegmentMouse3Ds[lineSegmentIndex], ref lineSegment2D);
                    LineSegmentGDI lineSegmentGDI = new LineSegmentGDI();
                    camera.ConvertLineSegment2DToGDI(ref lineSegment2D, ref lineSegmentGDI);

                    bitmapRendered.DrawLine(ConvertToInt(lineSegmentGDI.Start.X), ConvertToInt(lineSegmentGDI.Start.Y), ConvertToInt(lineSegmentGDI.End.X), ConvertToInt(lineSegmentGDI.End.Y), skyblue);
                }
            }
            //キーボードによるGrab時
            for (int screenIndex = 0; screenIndex < screens.Length; screenIndex++)
            {
                LineSegment3D[] LineSegmentKeyboard3Ds = lineSegmentKeyboard3Dss[screenIndex];
                if (LineSegmentKeyboard3Ds == null)
                    continue;
                for (int lineSegmentIndex = 0; lineSegmentIndex < LineSegmentKeyboard3Ds.Length; lineSegmentIndex++)
                {
                    LineSegment2D lineSegment2D = new LineSegment2D();
                    camera.ConvertLineSegment3DTo2D(ref LineSegmentKeyboard3Ds[lineSegmentIndex], ref lineSegment2D);
                    LineSegmentGDI lineSegmentGDI = new LineSegmentGDI();
                    camera.ConvertLineSegment2DToGDI(ref lineSegment2D, ref lineSegmentGDI);

                    bitmapRendered.DrawLine(ConvertToInt(lineSegmentGDI.Start.X), ConvertToInt(lineSegmentGDI.Start.Y), ConvertToInt(lineSegmentGDI.End.X), ConvertToInt(lineSegmentGDI.End.Y), skyblue);
                }
            }
            //スクリーンハードポイント
            for (int screenIndex = 0; screenIndex < screens.Length; screenIndex++)
            {
                Point3D[] hardPoint3Ds = hardPoint3Dss[screenIndex];
                if (hardPoint3Ds == null)
                    continue;
                for (int hardPointIndex = 0; hardPointIndex < hardPoint3Ds.Length; hardPointIndex++)
                {
                    // A point listed in subHardPointIndexes is drawn red; the list is scanned in
                    // full for every point, so cost grows with points × selections.
                    bool isSelected = false;
                    //サブハードポイント判定
                    foreach (HardPointIndex subHardPointIndex in subHardPointIndexes)
                    {
                        if ((subHardPointIndex.ScreenIndex == screenIndex) && (subHardPointIndex.VertexIndex == hardPointIndex))
                            isSelected = true;
                    }
                    PointGDI pointGDI = camera.ConvertPoint3DToGDI(hardPoint3Ds[hardPointIndex]);
                    // Squares span ±3 pixels around the point.
                    bitmapRendered.FillRectangle(ConvertToInt(pointGDI.X - 3), ConvertToInt(pointGDI.Y - 3), ConvertToInt(pointGDI.X + 3), ConvertToInt(pointGDI.Y + 3), isSelected ? red : orange);
                }
            }
            //プライマリーハードポイント
            if (keyboardGrabbedHardPointIndex != null)
            {
                // The keyboard-grabbed index must name a screen and vertex inside the arrays
                // filled in the first pass; its ±6 pixel square covers the ±3 marker of the same
                // point.
                Point3D[] hardPoint3Ds = hardPoint3Dss[keyboardGrabbedHardPointIndex.ScreenIndex];
                PointGDI pointGDI = camera.ConvertPoint3DToGDI(hardPoint3Ds[keyboardGrabbedHardPointIndex.VertexIndex]);
                bitmapRendered.FillRectangle(ConvertToInt(pointGDI.X - 6), ConvertToInt(pointGDI.Y - 6), ConvertToInt(pointGDI.X + 6), ConvertToInt(pointGDI.Y + 6), skyblue);
            }
            bitmapRendered.Unlock();
        }

        /// <summary>
        /// Keeps the cached array when the count is unchanged, otherwise allocates one filled with
        /// new points, then lets the screen write its current points through the reference, which
        /// it can also replace. A count of 0 with no array keeps null, and RenderOSD skips it.
        /// </summary>
        void GetHardPointFromScreen(int screenIndex, Screen screen, EditMode editMode)
        {
            int numOfHardPoint = screen.NumOfHardPointsGet(editMode);
            if ((hardPoint3Dss[screenIndex] == null ? 0 : hardPoint3Dss[screenIndex].Length) != numOfHardPoint)
            {
                hardPoint3Dss[screenIndex] = new Point3D[numOfHardPoint];
                for (int hardPointIndex = 0; hardPointIndex < numOfHardPoint; hardPointIndex++)
                    hardPoint3Dss[screenIndex][hardPointIndex] = new Point3D();
            }
            screen.CurrentHardPoints3DGet(editMode, ref hardPoint3Dss[screenIndex]);
        }

        /// <summary>
        /// Otherwise the slot is sized to the count the screen reports for the grabbed vertex,
        /// reused when that count is unchanged, and filled by the screen.
        /// </summary>
        void GetLineSegmentFromScreen(int screenIndex, Screen screen, HardPointIndex hardPointIndex, EditMode editMode, LimitterMode limitterMode, LineSegment3D[][] lineSegment3Dss)
        {
            if (hardPointIndex == null)
            {
                lineSegment3Dss[screenIndex] = null;
                return;
            }
            if (hardPointIndex.ScreenIndex != screenIndex)
            {
                lineSegment3Dss[screenIndex] = null;
                return;
            }
            int numOfLineSegment = screen.NumOfLineSegmentsGet(editMode, hardPointIndex.VertexIndex);
            if ((lineSegment3Dss[screenIndex] == null ? 0 : lineSegment3Dss[screenIndex].Length) != numOfLineSegment)
            {
                lineSegment3Dss[screenIndex] = new LineSegment3D[numOfLineSegment];
                for (int lineSegmentIndex = 0; lineSegmentIndex < numOfLineSegment; lineSegmentIndex++)
                    lineSegment3Dss[screenIndex][lineSegmentIndex] = new LineSegment3D();
            }
            screen.CurrentLineSegments3DGet(editMode, hardPointIndex.VertexIndex, limitterMode, ref lineSegment3Dss[screenIndex]);
        }

        public void RenderProjector(ref ProjectorSetting projector, ref CameraBase camera, ref ExtendedBitmap bitmapRendered)
        {
            bitmapRendered.Lock();
            //投影方向光線
            double projectionDepth = -0.5;
            // Straight along −z from the origin to depth 0.5.
            LineSegment3D projectionRay = new LineSegment3D(new Point3D(0, 0, 0), new Point3D(0, 0, projectionDepth));
            LineSegmentGDI projectionRayGDI = new LineSegmentGDI(); 
            camera.ConvertLineSegment3DToGDI(ref projectionRay, ref projectionRayGDI);
            bitmapRendered.DrawLine(ConvertToInt(projectionRayGDI.Start.X), ConvertToInt(projectionRayGDI.Start.Y), ConvertToInt(projectionRayGDI.End.X), ConvertToInt(projectionRayGDI.End.Y), green);            
            //レンズ方向光線
            double projectorHOffset = projector.HorizontalOffset;
            double projectorVOffset = projector.VerticalOffset;
            // tmpScale normalises (−H, −V, 1) to length 0.5 with a negative sign, so the end is
            // 0.5·(H, V, −1) / |(H, V, 1)|: with H = 0.75, V = 0 the norm is 1.25, tmpScale = −0.4
            // and the end is (0.3, 0, −0.4); with no offset it coincides with the projection ray.
            double tmpScale = projectionDepth / Math.Sqrt(Math.Pow(projectorHOffset, 2) + Math.Pow(projectorVOffset, 2) + Math.Pow(1, 2));
            LineSegment3D projectionLensRay = new LineSegment3D(
                new Point3D(0, 0, 0),
                new Point3D(-projectorHOffset * tmpScale, -projectorVOffset * tmpScale, tmpScale)
            );
            LineSegmentGDI projectionLensRayGDI = new LineSegmentGDI();
            camera.ConvertLineSegment3DToGDI(ref projectionLensRay, ref projectionLensRayGDI);
            bitmapRendered.DrawLine(ConvertToInt(projectionLensRayGDI.Start.X), ConvertToInt(projectionLensRayGDI.Start.Y), ConvertToInt(projectionLensRayGDI.End.X), ConvertToInt(projectionLensRayGDI.End.Y), white);            
            //ノード
            bitmapRendered.FillRectangle(ConvertToInt(projectionRayGDI.Start.X - 3d), ConvertToInt(projectionRayGDI.Start.Y - 3d), ConvertToInt(projectionRayGDI.Start.X + 3d), ConvertToInt(projectionRayGDI.Start.Y + 3d), orange);
            //プロジェクタキューブ
            PointGDI[] projectorCubeGDIs = new PointGDI[projectorCube3D.Length];
            camera.ConvertPoint3DsToGDIs(ref projectorCube3D, ref projectorCubeGDIs);
            // Each index pair is one green line between two projected model points; half the array
            // length gives the 24 lines.
            for (int lineSegmentIndex = 0; lineSegmentIndex < projectorVertexIndexes.Length / 2; lineSegmentIndex++)
            {
                bitmapRendered.DrawLine(ConvertToInt(projectorCubeGDIs[projectorVertexIndexes[lineSegmentIndex * 2 + 0]].X), ConvertToInt(projectorCubeGDIs[projectorVertexIndexes[lineSegmentIndex * 2 + 0]].Y),
                    ConvertToInt(projectorCubeGDIs[projectorVertexIndexes[lineSegmentIndex * 2 + 1]].X), ConvertToInt(projectorCubeGDIs[projectorVertexIndexes[lineSegmentIndex * 2 + 1]].Y), green);
            }
            bitmapRendered.Unlock();
        }

        public void RenderLCDPanel(ref ProjectorSetting projector, ref Screen[] screens, ref CameraBase camera, ref ExtendedBitmap bitmapRendered)
        {
            double horizontalFOV = projector.HorizontalFieldOfView;
            // Vertical extent follows the resolution ratio: 0.5 at 1920×1080 gives 0.28125.
            double verticalFOV = horizontalFOV * projector.VerticalResolution / projector.HorizontalResolution;
            double projectorHOffset = projector.HorizontalOffset;
            double projectorVOffset = projector.VerticalOffset;

            //枠線の描画
            Tetragon3D tetragonLCDFrame = new Tetragon3D(
                new Point3D(-horizontalFOV + projectorHOffset, -verticalFOV + projectorVOffset, -1),
                new Point3D(+horizontalFOV + projectorHOffset, -verticalFOV + projectorVOffset, -1),
                new Point3D(-horizontalFOV + projectorHOffset, +verticalFOV + projectorVOffset, -1),
                new Point3D(+horizontalFOV + projectorHOffset, +verticalFOV + projectorVOffset, -1)
            );
            // The frame corners already lie on z = −1, so projecting them onto that plane leaves
            // them unchanged; the frame is centred on the projector offsets and spans
            // ±horizontalFOV by ±verticalFOV.
            Tetragon3D tetragonLCDDegeneracyFrame = new Tetragon3D(
                DegeneracyPoint3D(tetragonLCDFrame.TopLeft3D, -1),
                DegeneracyPoint3D(tetragonLCDFrame.TopRight3D, -1),
                DegeneracyPoint3D(tetragonLCDFrame.BottomLeft3D, -1),
                DegeneracyPoint3D(tetragonLCDFrame.BottomRight3D, -1)
            );
            TetragonGDI tetragonLCDFrameGDI = new TetragonGDI(
                camera.ConvertPoint3DToGDI(tetragonLCDDegeneracyFrame.TopLeft3D),
                camera.ConvertPoint3DToGDI(tetragonLCDDegeneracyFrame.TopRight3D),
                camera.ConvertPoint3DToGDI(tetragonLCDDegeneracyFrame.BottomLeft3D),
                camera.ConvertPoint3DToGDI(tetragonLCDDegeneracyFrame.BottomRight3D)
            );
            // Frame edges appear only where both corners are in view.
            DrawTetragon(ref tetragonLCDFrameGDI, yellow, ref bitmapRendered);

            bitmapRendered.Lock();
            //Mesh3dを縮退&投影し、GDIのメッシュを形成    
            for (int screenIndex = 0; screenIndex < screens.Length; screenIndex++)
            {
                Screen screen = screens[screenIndex];

                Mesh3D resultMesh3D = screen.ResultMesh3D;
                Mesh3D degeneratedScreenMesh3D = degeneratedScreenMesh3Ds[screenIndex];
                degeneratedScreenMesh3D.NumOfHorizontalMesh = resultMesh3D.NumOfHorizontalMesh;
                degeneratedScreenMesh3D.NumOfVerticalMesh = resultMesh3D.NumOfVerticalMesh;
                Point3D[] point3Ds = resultMesh3D.Mesh;
                Point3D[] degeneratedPoint3Ds = degeneratedScreenMesh3D.Mesh;
                int size = resultMesh3D.NumOfMesh;
                // Each result vertex is projected through the origin onto z = −1, the frame's
                // plane, so the wireframe shows the mesh as it falls within that frame; each
                // iteration writes only its own slot.
                Parallel.For(0, size, delegate(int vertexIndex)
                {
                    degeneratedPoint3Ds[vertexIndex] = DegeneracyPoint3D(point3Ds[vertexIndex], -1);
                });

                // From here the same camera projection and validity colouring as RenderScreens
                // apply.
                MeshGDI degeneratedScreenMeshGDI = degeneratedScreenMeshGDIs[screenIndex];
                degeneratedScreenMeshGDI.NumOfHorizontalMesh = degeneratedScreenMesh3D.NumOfHorizontalMesh;
                degeneratedScreenMeshGDI.NumOfVerticalMesh = degeneratedScreenMesh3D.NumOfVerticalMesh;
                camera.ConvertMesh3DToGDI(ref degeneratedScreenMesh3D, ref degeneratedScreenMeshGDI);

                RenderingPoint3DMeshBySoftRender(ref degeneratedScreenMeshGDI, ref screen.validityMesh, ref bitmapRendered, screenIndex);
            }
            bitmapRendered.Unlock();
        }

        /// <summary>
        /// Central projection through the origin onto the plane at z: X and Y scale by z / Z, so
        /// (2, 1, −4) with z = −1 gives (0.5, 0.25, −1). Z = 0 yields infinite or NaN coordinates,
        /// and a Z of the opposite sign to z lands mirrored through the origin.
        /// </summary>
        public Point3D DegeneracyPoint3D(Point3D point3D, double z)
        {
            return new Point3D(point3D.X / point3D.Z * z, point3D.Y / point3D.Z * z, z);
        }

        /// <summary>
        /// Top, bottom, left and right edges are each drawn only when both corners report IsInView;
        /// an edge with one corner out of view is dropped whole rather than clipped, and no
        /// diagonals are drawn.
        /// </summary>
        void DrawTetragon(ref TetragonGDI tetragonGDI, Color color, ref ExtendedBitmap bitmapRendered)
        {
            if (tetragonGDI.TopLeftGDI.IsInView)
            {
                if (tetragonGDI.TopRightGDI.IsInView)
                {
                    int xi = ConvertToInt(tetragonGDI.TopLeftGDI.X);
                    int yi = ConvertToInt(tetragonGDI.TopLeftGDI.Y);
                    int xj = ConvertToInt(tetragonGDI.TopRightGDI.X);
                    int yj = ConvertToInt(tetragonGDI.TopRightGDI.Y);
                    bitmapRendered.DrawLine(xi, yi, xj, yj, color);
                }
            }
            if (tetragonGDI.BottomLeftGDI.IsInView)
            {
                if (tetragonGDI.BottomRightGDI.IsInView)
                {
                    int xi = ConvertToInt(tetragonGDI.BottomLeftGDI.X);
                    int yi = ConvertToInt(tetragonGDI.BottomLeftGDI.Y);
                    int xj = ConvertToInt(tetragonGDI.BottomRightGDI.X);
                    int yj = ConvertToInt(tetragonGDI.BottomRightGDI.Y);
                    bitmapRendered.DrawLine(xi, yi, xj, yj, color);
                }
            }
            if (tetragonGDI.TopLeftGDI.IsInView)
            {
                if (tetragonGDI.BottomLeftGDI.IsInView)
                {
                    int xi = ConvertToInt(tetragonGDI.TopLeftGDI.X);
                    int yi = ConvertToInt(tetragonGDI.TopLeftGDI.Y);
                    int xj = ConvertToInt(tetragonGDI.BottomLeftGDI.X);
                    int yj = ConvertToInt(tetragonGDI.BottomLeftGDI.Y);
                    bitmapRendered.DrawLine(xi, yi, xj, yj, color);
                }
            }
            if (tetragonGDI.TopRightGDI.IsInView)
            {
                if (tetragonGDI.BottomRightGDI.IsInView)
                {
                    int xi = ConvertToInt(tetragonGDI.TopRightGDI.X);
                    int yi = ConvertToInt(tetragonGDI.TopRightGDI.Y);
                    int xj = ConvertToInt(tetragonGDI.BottomRightGDI.X);
                    int yj = ConvertToInt(tetragonGDI.BottomRightGDI.Y);
                    bitmapRendered.DrawLine(xi, yi, xj, yj, color);
                }
            }
        }
    }
}
