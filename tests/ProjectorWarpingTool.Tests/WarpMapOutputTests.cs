/*
 * Builds a flat screen whose corners match a 1920 by 1200 image, computes its forward and reverse
 * maps, and checks them against each other and against the bytes of the files written from them.
 * FillingWorld supplies the shared starting world. ForwardAt interpolates the forward map at any
 * pixel, so AssertReverseInvertsForward can check that each in-view reverse node maps back onto
 * its own grid position. Each test builds its own world and its own temporary file or folder, and
 * removes them after its checks.
 */
using System;
using System.IO;
using System.Text;
using WarpMapMaker2;
using Xunit;

namespace ProjectorWarpingTool.Tests
{
    public class WarpMapOutputTests
    {
        /// <summary>
        /// Node spacing in pixels for a 65 by 41 node map over 1920 by 1200: that is 64 by 40
        /// cells, and 1920/64 = 1200/40 = 30 pixels per cell.
        /// </summary>
        private const double STEP_X = 1920.0 / 64, STEP_Y = 1200.0 / 40;

        /// <summary>A flat screen whose corners are the image's corners.</summary>
        private static World FillingWorld()
        {
            // NoLimit is set on the world and also passed to every corner set below.
            World world = GeometryTests.NewWorld();
            world.LimitterMode = LimitterMode.NoLimit;
            Screen screen = world.Screens[0];
            PointGDI[] corners = { new PointGDI(0, 0), new PointGDI(1920, 0), new PointGDI(0, 1200), new PointGDI(1920, 1200) };
            // Corner indices 0 to 3 are top left, top right, bottom left and bottom right, in the
            // same order as the corners array. They are set in four-point mode.
            for (int i = 0; i < 4; i++)
            {
                screen.DesiredHardPoints2DSet(i, world.Projector.ConvertPointGDITo2D(corners[i]), EditMode.FourPoint, world.Projector, world.Projector, LimitterMode.NoLimit);
            }
            // The result mesh is recomputed only once all four corners are in place, and the map
            // builders read ResultMesh3D.
            screen.CalculateResultMesh3D();
            return world;
        }

        /// <summary>The forward map at a source pixel, linear on each half of its cell.</summary>
        private static PointGDI ForwardAt(MeshGDI forward, PointGDI source)
        {
            // Converts a pixel to fractional grid coordinates. The cell index is clamped to 63 and
            // 39, so a pixel on the right or bottom edge (x = 64) uses the last cell with fx = 1
            // instead of indexing past the mesh. For example, source (45, 75) gives x = 1.5, y =
            // 2.5, h = 1, v = 2 and fx = fy = 0.5.
            double x = source.X / STEP_X, y = source.Y / STEP_Y;
            int h = Math.Min((int)x, 63), v = Math.Min((int)y, 39);
            double fx = x - h, fy = y - v;
            // The forward mesh is row-major with 65 nodes per row.
            Func<int, int, PointGDI> at = (i, j) => forward.Mesh[(v + j) * 65 + h + i];
            // The upper left half spans corners 00, 10, 01; the lower right one 11, 01, 10.
            PointGDI o = fx + fy <= 1 ? at(0, 0) : at(1, 1), u = fx + fy <= 1 ? at(1, 0) : at(0, 1), w = fx + fy <= 1 ? at(0, 1) : at(1, 0);
            // In the lower right half, the weights are measured back from corner 11. For example,
            // fx = 0.75 and fy = 0.5 sum to 1.25, so o = 11, u = 01, w = 10, with a = 0.25 and b =
            // 0.5.
            double a = fx + fy <= 1 ? fx : 1 - fx, b = fx + fy <= 1 ? fy : 1 - fy;
            return new PointGDI(o.X + a * (u.X - o.X) + b * (w.X - o.X), o.Y + a * (u.Y - o.Y) + b * (w.Y - o.Y));
        }

        /// <summary>
        /// Each in-view reverse node holds a source pixel. That pixel, pushed through the forward
        /// map, must land on the node's own position (30H, 30V) within 0.001.
        /// </summary>
        private static void AssertReverseInvertsForward(MeshGDI forward, MeshGDI reverse)
        {
            for (int index = 0; index < reverse.NumOfMesh; index++)
            {
                // A node that is out of view carries no source pixel to check.
                if (!reverse.Mesh[index].IsInView) continue;
                PointGDI back = ForwardAt(forward, reverse.Mesh[index]);
                Assert.Equal(reverse.MeshPositions[index].H * STEP_X, back.X, 1e-3);
                Assert.Equal(reverse.MeshPositions[index].V * STEP_Y, back.Y, 1e-3);
            }
        }

        [Fact]
        public void AFlatScreenFillingTheImageGivesTheIdentityMaps()
        {
            World world = FillingWorld();
            MeshGDI forward = GeoSemi.MakeForwardMapPJ(world.Screens[0].ResultMesh3D, world);
            MeshGDI reverse = GeoSemi.MakeReverseMapPJ(forward, world.Projector, world, 0);

            Assert.Equal(65, forward.NumOfHorizontalMesh);
            Assert.Equal(41, forward.NumOfVerticalMesh);
            // With the screen corners on the image corners, both maps must be the identity, so
            // node (H, V) sits at (30H, 30V). For example, the last node is at (1920, 1200).
            for (int index = 0; index < forward.NumOfMesh; index++)
            {
                Assert.Equal(forward.MeshPositions[index].H * STEP_X, forward.Mesh[index].X, 6);
                Assert.Equal(forward.MeshPositions[index].V * STEP_Y, forward.Mesh[index].Y, 6);
                Assert.True(reverse.Mesh[index].IsInView);
                Assert.Equal(forward.MeshPositions[index].H * STEP_X, reverse.Mesh[index].X, 4);
                Assert.Equal(forward.MeshPositions[index].V * STEP_Y, reverse.Mesh[index].Y, 4);
            }
        }

        [Fact]
        public void MovingACornerMovesItsForwardNodeAndTheReverseMapFollows()
        {
            World world = FillingWorld();
            Screen screen = world.Screens[0];
            // The bottom right node of the screen's mesh, in mesh mode.
            screen.DesiredHardPoints2DSet(17 * 11 - 1, world.Projector.ConvertPointGDITo2D(new PointGDI(1700, 1000)), EditMode.Mesh, world.Projector, world.Projector, LimitterMode.NoLimit);
            screen.CalculateResultMesh3D();

            MeshGDI forward = iChips.MakeForwardMapPJ(screen.ResultMesh3D, world);
            MeshGDI reverse = iChips.MakeReverseMapPJ(forward, world.Projector, world, 2);
            // The last forward node follows the moved corner, while the first node stays at 0.
            Assert.Equal(1700, forward.Mesh[forward.NumOfMesh - 1].X, 6);
            Assert.Equal(1000, forward.Mesh[forward.NumOfMesh - 1].Y, 6);
            Assert.Equal(0, forward.Mesh[0].X, 6);
            // The image's bottom right corner now shows nothing; its top left still shows (0, 0).
            Assert.False(reverse.Mesh[reverse.NumOfMesh - 1].IsInView);
            Assert.Equal(0, reverse.Mesh[0].X, 6);
            AssertReverseInvertsForward(forward, reverse);
        }

        [Fact]
        public void TwfAndPreviewMapReadBackToTheComputedMeshes()
        {
            World world = FillingWorld();
            MeshGDI forward = GeoSemi.MakeForwardMapPJ(world.Screens[0].ResultMesh3D, world);
            MeshGDI reverse = GeoSemi.MakeReverseMapPJ(forward, world.Projector, world, 0);
            string file = Path.GetTempFileName();

            // Expected layout: "TWF1", the image size, the two trailing encode arguments 2 and 3,
            // and the 65 by 41 grid size. Then come the forward nodes followed by the reverse
            // nodes, each as a float X then a float Y.
            GeoSemi.SaveReverseMapTWFToFile(iChips.EncodeReverseMapToTWF(forward, reverse, world, 2, 3), file);
            using (var reader = new BinaryReader(File.OpenRead(file)))
            {
                Assert.Equal("TWF1", Encoding.ASCII.GetString(reader.ReadBytes(4)));
                Assert.Equal(new[] { 1920, 1200, 2, 3, 65, 41 }, new[] { reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32() });
                foreach (MeshGDI mesh in new[] { forward, reverse })
                {
                    foreach (PointGDI point in mesh.Mesh)
                    {
                        Assert.Equal((float)point.X, reader.ReadSingle());
                        Assert.Equal((float)point.Y, reader.ReadSingle());
                    }
                }
                // The read position equaling the stream length shows that nothing follows the two
                // meshes.
                Assert.Equal(reader.BaseStream.Length, reader.BaseStream.Position);
            }

            Screen screen = world.Screens[0];
            // Marking one cell as an error makes its encoded byte read 1 while its neighbour stays
            // 0.
            screen.ValidityMesh.Mesh[5] = eMeshValidity.Error;
            PointGDI[] hardPoints = { new PointGDI(1, 2), new PointGDI(3, 4) };
            // Expected layout: "PMAP", the forward grid size, the forward nodes as floats, the 17
            // by 11 validity grid at one byte per cell, the hard point count, and then the hard
            // point coordinates.
            GeoSemi.SavePreviewMapBINToFile(GeoSemi.EncodeForwardMapToPreviewMapBIN(forward, screen.ValidityMesh, hardPoints, world), file);
            using (var reader = new BinaryReader(File.OpenRead(file)))
            {
                Assert.Equal("PMAP", Encoding.ASCII.GetString(reader.ReadBytes(4)));
                Assert.Equal(65, reader.ReadInt32());
                Assert.Equal(41, reader.ReadInt32());
                foreach (PointGDI point in forward.Mesh)
                {
                    Assert.Equal((float)point.X, reader.ReadSingle());
                    Assert.Equal((float)point.Y, reader.ReadSingle());
                }
                Assert.Equal(17, reader.ReadInt32());
                Assert.Equal(11, reader.ReadInt32());
                byte[] validity = reader.ReadBytes(17 * 11);
                Assert.Equal(1, validity[5]);
                Assert.Equal(0, validity[6]);
                Assert.Equal(2, reader.ReadInt32());
                Assert.Equal(new float[] { 1, 2, 3, 4 }, new[] { reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle() });
            }
            File.Delete(file);
        }

        [Fact]
        public void ForwardTextFileConvertsToTheSameTwf()
        {
            World world = FillingWorld();
            MeshGDI forward = GeoSemi.MakeForwardMapPJ(world.Screens[0].ResultMesh3D, world);
            // A Guid makes the folder unique to each run.
            string folder = Path.Combine(Path.GetTempPath(), "Geo-" + Guid.NewGuid());
            GeoSemi.SaveToForwardMapTextFile(forward, world, Path.Combine(folder, "Geo-forward0.txt"), Path.Combine(folder, "Geo-intensity0.txt"));
            GeoSemi.EncodeForwardMapTextFileToTwfByGeoTools(folder, Path.Combine(folder, "out.twf"));

            MeshGDI reverse = GeoSemi.MakeReverseMapPJ(forward, world.Projector, world, 0);
            // The twf converted from the text files must equal, byte for byte, the one encoded
            // directly from the in-memory maps.
            Assert.Equal(GeoSemi.EncodeReverseMapToTWF(forward, reverse, world, 0, true), File.ReadAllBytes(Path.Combine(folder, "out.twf")));
            string[] intensity = File.ReadAllLines(Path.Combine(folder, "Geo-intensity0.txt"));
            // The intensity header gives its name, then 41 before 65 (vertical count first), then
            // 255.
            Assert.Equal(new[] { "GeoIntensity", "41", "65", "255" }, intensity[0..4]);
            // The recursive delete removes the folder together with every file written into it.
            Directory.Delete(folder, true);
        }
    }
}
