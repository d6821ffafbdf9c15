/*
 * Exercises the warping geometry without a window. Each test builds a World as the main window
 * does for a 1920x1200 projector, edits its first screen through Controller or the Screen methods,
 * and checks the resulting projector mesh, the validity mesh or an XML round trip. The projector
 * mesh has 17 columns and 11 rows stored row by row, so node (column c, row r) is Mesh[r * 17 + c]
 * and the last node is 17 * 11 - 1 = 186. SwitchScreen replaces a screen the way the window does,
 * so a new shape keeps the old frame and gets a matching spare.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using WarpMapMaker2;
using Xunit;

namespace ProjectorWarpingTool.Tests
{
    public class GeometryTests
    {
        internal static World NewWorld()
        {
            // As MainWindow builds it for the default 1920x1200 projector with a 90 degree lens.
            var projector = new ProjectorSetting(1920, 1200, 0, 0, 90, -1, 0, false, -1, -1, "");
            // Four-point editing and the Geo limiter are the starting point of every test; tests
            // that need another mode change it after this call.
            return new World(projector) { EditMode = EditMode.FourPoint, LimitterMode = LimitterMode.Geo };
        }

        /// <summary>MainWindow's screen-type switch: a new screen takes the old frame.</summary>
        internal static void SwitchScreen(World world, Screen s)
        {
            // The old screen's frame is copied before the swap so the new shape covers the same
            // area; the spare clone is taken only after NormalizeAfterDeSerialize, so it copies
            // the normalised screen.
            Screen old = world.Screens[0];
            s.TopLeftVertex3D = old.TopLeftVertex3D;
            s.HorzEdge3D = old.HorzEdge3D;
            s.VertEdge3D = old.VertEdge3D;
            s.OffsetMesh3D = old.OffsetMesh3D;
            world.Screens[0] = s;
            world.Screens[0].NormalizeAfterDeSerialize(world.Projector, world.LimitterMode, 0, false);
            world.ScreensSpare[0] = world.Screens[0].MakeClone();
        }

        [Fact]
        public void EveryScreenTypeYieldsAMeshOnTheProjectorImage()
        {
            // Each of the eight screen types goes into a fresh World, so no edit carries over from
            // the previous type.
            Func<ProjectorSetting, Screen>[] makers =
            {
                p => new FlatScreen(p), p => new HorizontalCylindricalScreen(p), p => new VerticalCylindricalScreen(p),
                p => new SphericalScreen(p), p => new ToricScreen(p), p => new HorizontalFoldedScreen(p),
                p => new VerticalFoldedScreen(p), p => new CoarseGridScreen(p),
            };
            foreach (var make in makers)
            {
                World world = NewWorld();
                SwitchScreen(world, make(world.Projector));
                MeshGDI pj = world.Screens[0].ResultMeshPJ;
                // The ranges are the default corners that the drag test below relies on, 120..1800
                // by 75..1125 (1920/16 and 1200/16 in from each edge), widened by one pixel each
                // way.
                Assert.Equal(17 * 11, pj.NumOfMesh);
                Assert.All(pj.Mesh, p => Assert.InRange(p.X, 119.0, 1801.0));
                Assert.All(pj.Mesh, p => Assert.InRange(p.Y, 74.0, 1126.0));
            }
        }

        [Fact]
        public void DraggingAHardPointMovesTheMeshThere()
        {
            // Both edit modes run on a fresh world, and both grab node 0 and move it by 30, 20.
            foreach (EditMode mode in new[] { EditMode.FourPoint, EditMode.Mesh })
            {
                World world = NewWorld();
                world.EditMode = mode;
                HardPointIndex grabbed = null;
                var target = new HardPointIndex(0, 0);
                Controller.KeyBoardGrabbedHardPointIndexSet(ref world, ref grabbed, ref target);
                // The asserts expect corner 0 at 120 + 30 = 150 and 75 + 20 = 95, while node 186
                // keeps its default 1800, 1125.
                Controller.KeyBoardGrabbedHardPointMove(ref world, ref grabbed, 30, 20, 0, false);

                PointGDI corner = world.Screens[0].ResultMeshPJ.Mesh[0];
                Assert.Equal(150.0, corner.X, 6);
                Assert.Equal(95.0, corner.Y, 6);
                // In mesh mode only the node moves; in four-point mode the far corner stays.
                PointGDI far = world.Screens[0].ResultMeshPJ.Mesh[17 * 11 - 1];
                Assert.Equal(1800.0, far.X, 6);
                Assert.Equal(1125.0, far.Y, 6);
            }
        }

        [Fact]
        public void AKeyboardMoveThatFoldsTheMeshIsRefused()
        {
            World world = NewWorld();
            world.EditMode = EditMode.Mesh;
            HardPointIndex grabbed = null;
            // Node 18 is column 1 of row 1; grabbing it caches its 2D position in
            // grabbed.HardPoint2D, which a refused move must leave as it was.
            var target = new HardPointIndex(0, 17 + 1);
            Controller.KeyBoardGrabbedHardPointIndexSet(ref world, ref grabbed, ref target);
            Point2D before = grabbed.HardPoint2D;
            PointGDI node = world.Screens[0].ResultMeshPJ.Mesh[17 + 1];

            // Two cells to the left folds the mesh: the screen and the grab stay where they were.
            Controller.KeyBoardGrabbedHardPointMove(ref world, ref grabbed, -210, 0, 0, false);
            // Columns lie (1800 - 120) / 16 = 105 pixels apart, so -210 would carry node 18 one
            // column past node 17; both the projected node and the cached 2D point are expected
            // unchanged.
            Assert.Equal(node.X, world.Screens[0].ResultMeshPJ.Mesh[17 + 1].X, 6);
            Assert.Equal(before.X, grabbed.HardPoint2D.X);

            // Nothing grabbed: nothing moves.
            HardPointIndex none = null;
            Controller.KeyBoardGrabbedHardPointMove(ref world, ref none, 10, 0, 0, false);
            Assert.Equal(node.X, world.Screens[0].ResultMeshPJ.Mesh[17 + 1].X, 6);
        }

        [Fact]
        public void KeyboardIncrementWalksTheHardPointsAndStops()
        {
            World world = NewWorld();
            SwitchScreen(world, new HorizontalCylindricalScreen(world.Projector));
            HardPointIndex grabbed = null;
            // The walk ends when the increment runs past the last hard point and leaves grabbed
            // null; the limit of 10 only keeps a broken walk from looping forever.
            var seen = new System.Collections.Generic.List<int>();
            do
            {
                Controller.KeyBoardGrabbedHardPointIndexIncrement(ref world, ref grabbed, eIncrementDirection.Right);
                if (grabbed != null) seen.Add(grabbed.VertexIndex);
            } while (grabbed != null && seen.Count < 10);
            // The horizontal cylindrical screen is expected to have six hard points, visited by
            // Right in the order 0, 1, 4, 5, 2, 3 rather than by index.
            Assert.Equal(new[] { 0, 1, 4, 5, 2, 3 }, seen);

            // Left from the end walks back; the cached 2D point follows the grabbed handle.
            grabbed = new HardPointIndex(0, 5);
            Controller.KeyBoardGrabbedHardPointIndexIncrement(ref world, ref grabbed, eIncrementDirection.Left);
            Assert.Equal(4, grabbed.VertexIndex);
            // Vertex 4 is expected at the screen's CenterLeftPoint3D projected to 2D, compared to
            // nine decimals.
            Point2D expected = world.Projector.ConvertPoint3DTo2D(world.Screens[0].CenterLeftPoint3D);
            Assert.Equal(expected.X, grabbed.HardPoint2D.X, 9);
            Assert.Equal(expected.Y, grabbed.HardPoint2D.Y, 9);
        }

        [Fact]
        public void SavedWorldReadsBackWithTheSameScreenAndHardPoints()
        {
            World world = NewWorld();
            SwitchScreen(world, new ToricScreen(world.Projector));
            // Hard point 1 and the toric depression are changed so the saved world differs from a
            // fresh one; CalculateResultMesh3D then rebuilds the mesh that the round trip is
            // compared against.
            world.Screens[0].DesiredHardPoints2DSet(1, new Point2D(0.9, 0.6), EditMode.FourPoint, world.Projector, world.Projector, LimitterMode.Geo);
            ((ToricScreen)world.Screens[0]).DepressionTopBottom = 0.3;
            world.Screens[0].CalculateResultMesh3D();
            world.ViewMode = ViewMode.OneToOne;

            var serializer = new XmlSerializer(typeof(World));
            var text = new StringWriter();
            serializer.Serialize(text, world);
            var loaded = (World)serializer.Deserialize(new StringReader(text.ToString()));
            // The loaded world is normalised before any check; the asserts expect the screen's
            // subclass, the view mode, the depression, the 3D mesh and a viewport sharing the
            // loaded projector object to come back.
            loaded.NormalizeAfterDeSerialize(0, false);

            Assert.IsType<ToricScreen>(loaded.Screens[0]);
            Assert.Equal(ViewMode.OneToOne, loaded.ViewMode);
            Assert.Equal(0.3, ((ToricScreen)loaded.Screens[0]).DepressionTopBottom);
            Assert.Equal(world.Screens[0].ResultMesh3D.Mesh, loaded.Screens[0].ResultMesh3D.Mesh);
            Assert.Equal(1920, loaded.Viewport.Width);
            Assert.Same(loaded.Projector, loaded.Viewport.Projector);
        }

        [Fact]
        public void GeoClampsADepressionPastItsBoundAndDraviriaDoesNot()
        {
            // The same drag runs under each limiter, and only Geo is expected to clamp the result.
            foreach (LimitterMode mode in new[] { LimitterMode.Geo, LimitterMode.Draviria })
            {
                World world = NewWorld();
                var screen = new VerticalCylindricalScreen(world.Projector);
                // Pull the top handle back to twice the screen's depth: a depression of -1/0.875.
                Point2D top = world.Projector.ConvertPoint3DTo2D(screen.TopCenterPoint3D);
                screen.DesiredHardPoints2DSet(4, new Point2D(top.X, top.Y / 2), EditMode.FourPoint, world.Projector, world.Projector, mode);
                // Geo is expected to stop the depression just above -1 (-0.999999 to six places),
                // while Draviria keeps the raw -1/0.875, about -1.142857.
                Assert.Equal(mode == LimitterMode.Geo ? -0.999999 : -1 / 0.875, screen.Depression, 6);
            }
        }

        [Fact]
        public void LimiterMarksAMeshPushedOffTheImageAsError()
        {
            World world = NewWorld();
            Screen screen = world.Screens[0];
            // Corner 0 is dragged to (-100, -60), outside the 1920x1200 image; node 0 is expected
            // to be marked Error while the opposite corner, node 186, stays Ok.
            screen.DesiredHardPoints2DSet(0, world.Projector.ConvertPointGDITo2D(new PointGDI(-100, -60)), EditMode.FourPoint, world.Projector, world.Projector, LimitterMode.Geo);
            screen.CalculateResultMesh3D();

            ImprementableResult result = screen.TestImplementable(world.Projector, LimitterMode.Geo, 0, false);
            Assert.False(result.bAllPointIsInScreen);
            Assert.Equal(eMeshValidity.Error, screen.ValidityMesh.Mesh[0]);
            Assert.Equal(eMeshValidity.Ok, screen.ValidityMesh.Mesh[17 * 11 - 1]);
            Assert.False(screen.TestScalerImplementable(world));
        }

        [Fact]
        public void ACornerDraggedJustOffTheImageIsCorrectedUntilItCanBeSent()
        {
            World world = NewWorld();
            // The window's drag, then its mouse-up correction (geometric type 0).
            Point2D mouse = world.Viewport.ConvertPointGDITo2D(new PointGDI(-4, -3));
            Assert.True(world.SetDesiredHardPoints2DToScreen(0, 0, mouse, new int[0], new int[0], new Point2D[0], world.EditMode,
                world.Viewport, world.Projector, world.LimitterMode, 0, false));
            world.Screens[0].ReduceScreenForAllMeshIsInProjector(world.Projector, world.LimitterMode, 0, false);
            Assert.True(world.Screens[0].TestScalerImplementable(world));
        }

        [Fact]
        public void OneToOneAfterSmallDrawsOneProjectorPixelPerCanvasPixel()
        {
            World world = NewWorld();
            // Going through Small first checks that OneToOne does not keep Small's scale; with the
            // canvas at 1920x1200, projector pixel (100, 50) must land on canvas pixel (100, 50).
            world.ViewMode = ViewMode.Small;
            world.ViewMode = ViewMode.OneToOne;
            // The window sizes the 1:1 canvas to the projector's resolution.
            world.Viewport.Width = 1920;
            world.Viewport.Height = 1200;
            Point2D p = world.Projector.ConvertPointGDITo2D(new PointGDI(100, 50));
            var gdi = new PointGDI();
            world.Viewport.ConvertPoint2DToGDI(ref p, ref gdi);
            Assert.Equal(100.0, gdi.X, 6);
            Assert.Equal(50.0, gdi.Y, 6);
        }

        [Fact]
        public void GridCheckFlagsAFoldedCell()
        {
            World world = NewWorld();
            Screen screen = world.Screens[0];
            world.EditMode = EditMode.Mesh;
            // Push node (1,1) left past its neighbour (0,1): the cell folds, though on the image.
            int node = 17 + 1;
            PointGDI left = screen.ResultMeshPJ.Mesh[17];
            screen.DesiredHardPoints2DSet(node, world.Projector.ConvertPointGDITo2D(new PointGDI(left.X - 40, left.Y)), EditMode.Mesh, world.Projector, world.Projector, LimitterMode.Geo);
            screen.CalculateResultMesh3D();
            screen.TestImplementable(world.Projector, LimitterMode.Geo, 0, false);
            Assert.Equal(eMeshValidity.Error, screen.ValidityMesh.Mesh[node]);
            // Node 8 * 17 + 8 = 144, column 8 of row 8, lies away from the fold and is expected to
            // stay Ok.
            Assert.Equal(eMeshValidity.Ok, screen.ValidityMesh.Mesh[8 * 17 + 8]);
        }
    }
}
