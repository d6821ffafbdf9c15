using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace WarpMapMaker2
{
    /// <summary>
    /// Makes the warp maps that MainWindow sends to and previews on the projector.
    ///
    /// The forward map gives, for each node of the source image's grid (the projector's mesh
    /// size, NumOfHorizontalMeshGeoSemi x NumOfVerticalMeshGeoSemi, node (i, j) standing for
    /// source pixel (i * width / (columns - 1), j * height / (rows - 1))), the projector pixel
    /// where the screen's result mesh puts it. The reverse map gives, for each node of the same grid taken as a
    /// projector pixel, the source pixel shown there, or (-1, -1) out of view where the screen
    /// leaves it dark.
    ///
    /// The warp chips' own byte layouts can't be had; these plain layouts stand in for them, all
    /// little-endian, a mesh being its node count then X, Y as float32 row by row:
    /// - TWF:         "TWF1", int32 horizontal and vertical resolution, int32 geometric type,
    ///                int32 tag (GeoSemi: 1 in blend-edit mode, else 0; iChips: the store
    ///                number), int32 columns, int32 rows, the forward mesh, the reverse mesh.
    /// - preview map: "PMAP", int32 columns, int32 rows, the forward mesh; int32 columns, int32
    ///                rows and one byte per node of the validity mesh (0 Ok, 1 Error, 2
    ///                Unknown); int32 count and X, Y as float32 of each hard point.
    /// - forward-map text file: line 1 "GeoForward", line 2 rows, line 3 columns, lines 4 and 5
    ///                the resolution, lines 6 to 11 empty, from line 12 on "X\tY" per node, row
    ///                by row (the layout that MainWindow's blend-map load reads).
    /// - intensity text file: the projector's BlendMapStrings as loaded, else line 1
    ///                "GeoIntensity", line 2 rows, line 3 columns, then 255 per node.
    /// </summary>
    public static class GeoSemi
    {
        public static MeshGDI MakeForwardMapPJ(Mesh3D resultMesh3D, World world)
        {
            ProjectorSetting projector = world.Projector;
            var forward = new MeshGDI(projector.NumOfHorizontalMeshGeoSemi, projector.NumOfVerticalMeshGeoSemi);
            int columns = resultMesh3D.NumOfHorizontalMesh, rows = resultMesh3D.NumOfVerticalMesh;
            for (int index = 0; index < forward.NumOfMesh; index++)
            {
                // The screen's mesh is interpolated in 3D at the node's place, then projected.
                double x = forward.MeshProgresses[index].H * (columns - 1), y = forward.MeshProgresses[index].V * (rows - 1);
                int h = Math.Min((int)x, columns - 2), v = Math.Min((int)y, rows - 2);
                double fx = x - h, fy = y - v;
                Point3D[] mesh = resultMesh3D.Mesh;
                Vector3D top = (1 - fx) * (Vector3D)mesh[v * columns + h] + fx * (Vector3D)mesh[v * columns + h + 1];
                Vector3D bottom = (1 - fx) * (Vector3D)mesh[(v + 1) * columns + h] + fx * (Vector3D)mesh[(v + 1) * columns + h + 1];
                forward.Mesh[index] = projector.ConvertPoint3DToGDI((Point3D)((1 - fy) * top + fy * bottom));
            }
            return forward;
        }

        public static MeshGDI MakeReverseMapPJ(MeshGDI forward, ProjectorSetting projector, World world, int geometricType)
        {
            return Invert(forward, projector.HorizontalResolution, projector.VerticalResolution);
        }

        /// <summary>
        /// Each forward cell, split in two triangles, is mapped back onto the grid nodes that it
        /// covers by barycentric interpolation of the source pixels.
        /// </summary>
        internal static MeshGDI Invert(MeshGDI forward, int width, int height)
        {
            int columns = forward.NumOfHorizontalMesh, rows = forward.NumOfVerticalMesh;
            double stepX = (double)width / (columns - 1), stepY = (double)height / (rows - 1);
            var reverse = new MeshGDI(columns, rows);
            for (int index = 0; index < reverse.NumOfMesh; index++)
            {
                reverse.Mesh[index] = new PointGDI(-1, -1, false);
            }
            for (int v = 0; v < rows - 1; v++)
            {
                for (int h = 0; h < columns - 1; h++)
                {
                    int[] cell = { v * columns + h, v * columns + h + 1, (v + 1) * columns + h, (v + 1) * columns + h + 1 };
                    for (int t = 0; t < 2; t++)
                    {
                        int[] corner = t == 0 ? new[] { cell[0], cell[1], cell[2] } : new[] { cell[3], cell[2], cell[1] };
                        PointGDI a = forward.Mesh[corner[0]], b = forward.Mesh[corner[1]], c = forward.Mesh[corner[2]];
                        double det = (b.X - a.X) * (c.Y - a.Y) - (c.X - a.X) * (b.Y - a.Y);
                        if (Math.Abs(det) < 1e-12) continue;
                        int h0 = Math.Max(0, (int)Math.Ceiling(Math.Min(a.X, Math.Min(b.X, c.X)) / stepX - 1e-6));
                        int h1 = Math.Min(columns - 1, (int)Math.Floor(Math.Max(a.X, Math.Max(b.X, c.X)) / stepX + 1e-6));
                        int v0 = Math.Max(0, (int)Math.Ceiling(Math.Min(a.Y, Math.Min(b.Y, c.Y)) / stepY - 1e-6));
                        int v1 = Math.Min(rows - 1, (int)Math.Floor(Math.Max(a.Y, Math.Max(b.Y, c.Y)) / stepY + 1e-6));
                        for (int j = v0; j <= v1; j++)
                        {
                            for (int i = h0; i <= h1; i++)
                            {
                                double px = i * stepX - a.X, py = j * stepY - a.Y;
                                double wb = (px * (c.Y - a.Y) - (c.X - a.X) * py) / det;
                                double wc = ((b.X - a.X) * py - px * (b.Y - a.Y)) / det;
                                if (wb < -1e-7 || wc < -1e-7 || wb + wc > 1 + 1e-7) continue;
                                double wa = 1 - wb - wc;
                                double sx = (wa * forward.MeshPositions[corner[0]].H + wb * forward.MeshPositions[corner[1]].H + wc * forward.MeshPositions[corner[2]].H) * stepX;
                                double sy = (wa * forward.MeshPositions[corner[0]].V + wb * forward.MeshPositions[corner[1]].V + wc * forward.MeshPositions[corner[2]].V) * stepY;
                                reverse.Mesh[j * columns + i] = new PointGDI(sx, sy);
                            }
                        }
                    }
                }
            }
            return reverse;
        }

        public static byte[] EncodeReverseMapToTWF(MeshGDI forward, MeshGDI reverse, World world, int geometricType, bool blendMapEditMode)
        {
            return EncodeTWF(forward, reverse, world.Projector.HorizontalResolution, world.Projector.VerticalResolution, geometricType, blendMapEditMode ? 1 : 0);
        }

        internal static byte[] EncodeTWF(MeshGDI forward, MeshGDI reverse, int width, int height, int geometricType, int tag)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(Encoding.ASCII.GetBytes("TWF1"));
                writer.Write(width);
                writer.Write(height);
                writer.Write(geometricType);
                writer.Write(tag);
                writer.Write(forward.NumOfHorizontalMesh);
                writer.Write(forward.NumOfVerticalMesh);
                WritePoints(writer, forward.Mesh);
                WritePoints(writer, reverse.Mesh);
                writer.Flush();
                return stream.ToArray();
            }
        }

        public static byte[] EncodeForwardMapToPreviewMapBIN(MeshGDI forward, MeshValidity validity, PointGDI[] hardPoints, World world)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(Encoding.ASCII.GetBytes("PMAP"));
                writer.Write(forward.NumOfHorizontalMesh);
                writer.Write(forward.NumOfVerticalMesh);
                WritePoints(writer, forward.Mesh);
                writer.Write(validity.NumOfHorizontalMesh);
                writer.Write(validity.NumOfVerticalMesh);
                foreach (eMeshValidity value in validity.Mesh)
                {
                    writer.Write((byte)value);
                }
                hardPoints = hardPoints ?? new PointGDI[0];
                writer.Write(hardPoints.Length);
                WritePoints(writer, hardPoints);
                writer.Flush();
                return stream.ToArray();
            }
        }

        private static void WritePoints(BinaryWriter writer, PointGDI[] points)
        {
            foreach (PointGDI point in points)
            {
                writer.Write((float)point.X);
                writer.Write((float)point.Y);
            }
        }

        public static void SavePreviewMapBINToFile(byte[] data, string fileName)
        {
            File.WriteAllBytes(fileName, data);
        }

        public static void SaveReverseMapTWFToFile(byte[] data, string fileName)
        {
            File.WriteAllBytes(fileName, data);
        }

        public static void SaveToForwardMapTextFile(MeshGDI forward, World world, string forwardFile, string intensityFile)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(forwardFile));
            var text = new StringBuilder("GeoForward\n");
            text.Append(forward.NumOfVerticalMesh).Append('\n').Append(forward.NumOfHorizontalMesh).Append('\n');
            text.Append(world.Projector.HorizontalResolution).Append('\n').Append(world.Projector.VerticalResolution).Append('\n');
            text.Append("\n\n\n\n\n\n");
            foreach (PointGDI point in forward.Mesh)
            {
                text.Append(point.X.ToString("R", CultureInfo.InvariantCulture)).Append('\t').Append(point.Y.ToString("R", CultureInfo.InvariantCulture)).Append('\n');
            }
            File.WriteAllText(forwardFile, text.ToString());

            string intensity = world.Projector.BlendMapStrings;
            if (string.IsNullOrEmpty(intensity))
            {
                var lines = new StringBuilder("GeoIntensity\n");
                lines.Append(forward.NumOfVerticalMesh).Append('\n').Append(forward.NumOfHorizontalMesh).Append('\n');
                for (int index = 0; index < forward.NumOfMesh; index++)
                {
                    lines.Append("255\n");
                }
                intensity = lines.ToString();
            }
            File.WriteAllText(intensityFile, intensity);
        }

        /// <summary>
        /// Does what the chip maker's tool does with the text files in folder: reads the forward
        /// map of Geo-forward0.txt and writes it with its reverse map as a TWF.
        /// </summary>
        public static void EncodeForwardMapTextFileToTwfByGeoTools(string folder, string twfFile)
        {
            string[] lines = File.ReadAllLines(Path.Combine(folder, "Geo-forward0.txt"));
            int rows = int.Parse(lines[1]), columns = int.Parse(lines[2]);
            int width = int.Parse(lines[3]), height = int.Parse(lines[4]);
            var forward = new MeshGDI(columns, rows);
            for (int index = 0; index < forward.NumOfMesh; index++)
            {
                string[] values = lines[11 + index].Split('\t');
                forward.Mesh[index] = new PointGDI(double.Parse(values[0], CultureInfo.InvariantCulture), double.Parse(values[1], CultureInfo.InvariantCulture));
            }
            File.WriteAllBytes(twfFile, EncodeTWF(forward, Invert(forward, width, height), width, height, 0, 1));
        }
    }

    /// <summary>
    /// The maps for the other warp chip (geometric types 2 and 3): GeoSemi's, with the store
    /// number in the TWF's tag.
    /// </summary>
    public static class iChips
    {
        public static MeshGDI MakeForwardMapPJ(Mesh3D resultMesh3D, World world)
        {
            return GeoSemi.MakeForwardMapPJ(resultMesh3D, world);
        }

        public static MeshGDI MakeReverseMapPJ(MeshGDI forward, ProjectorSetting projector, World world, int geometricType)
        {
            return GeoSemi.MakeReverseMapPJ(forward, projector, world, geometricType);
        }

        public static byte[] EncodeReverseMapToTWF(MeshGDI forward, MeshGDI reverse, World world, int geometricType, int saveNumber)
        {
            return GeoSemi.EncodeTWF(forward, reverse, world.Projector.HorizontalResolution, world.Projector.VerticalResolution, geometricType, saveNumber);
        }
    }
}
