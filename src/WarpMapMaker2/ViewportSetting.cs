/*
 * Maps between the main window's pixels and the projector's 2D plane through a linear scale about
 * the two centres. 3D and 2D points are converted by ProjectorSetting, and only the final step
 * from projector pixel to window pixel happens here, while ConvertPointGDITo2D runs the same scale
 * in reverse. Projector must be set before any conversion.
 */
using System.Xml.Serialization;

namespace WarpMapMaker2
{
    /// <summary>
    /// The main window's view of the projector's image. Its 2D plane is the projector's, so a
    /// window pixel converts to 2D here and on to a projector pixel through ProjectorSetting. The
    /// projector's image fills Width x Height, shrunk about the centre by TeleFactor.
    /// </summary>
    public sealed class ViewportSetting : ManipulatorBase
    {
        public ViewportSetting()
        {
            // A TeleFactor of 1 shows the whole image; the scales divide by it, so it must not be
            // 0.
            TeleFactor = 1;
        }

        public ViewportSetting(int horizontalResolution, int verticalResolution, ProjectorSetting projector, int numOfScreens)
            : this()
        {
            Width = horizontalResolution;
            Height = verticalResolution;
            Projector = projector;
        }

        public double Width { get; set; }
        public double Height { get; set; }
        public double TeleFactor { get; set; }

        /// <summary>
        /// Not written to XML, so after deserialization Projector is null until assigned, and the
        /// conversions would throw until then.
        /// </summary>
        [XmlIgnore]
        public ProjectorSetting Projector { get; set; }

        private double ScaleX
        {
            // Window pixels per projector pixel: a Width of 960 against 1920 columns gives 0.5, or
            // 0.25 with a TeleFactor of 2.
            get { return Width / Projector.HorizontalResolution / TeleFactor; }
        }

        private double ScaleY
        {
            get { return Height / Projector.VerticalResolution / TeleFactor; }
        }

        public override void ConvertPoint3DTo2D(ref Point3D point3DRef, ref Point2D point2DRef)
        {
            Projector.ConvertPoint3DTo2D(ref point3DRef, ref point2DRef);
        }

        public override void ConvertPoint3DToGDI(ref Point3D point3DRef, ref PointGDI pointGDIRef)
        {
            Point2D point2D = new Point2D();
            ConvertPoint3DTo2D(ref point3DRef, ref point2D);
            ConvertPoint2DToGDI(ref point2D, ref pointGDIRef);
        }

        public override void ConvertPoint2DToGDI(ref Point2D point2DRef, ref PointGDI pointGDIRef)
        {
            PointGDI pointPJ = Projector.ConvertPoint2DToGDI(point2DRef);
            // Offsets from the projector's centre are scaled about the window's centre: with 1920
            // columns, a Width of 960 and scale 0.5, projector x 1920 gives (1920 - 960) * 0.5 +
            // 480 = 960.
            pointGDIRef.X = (pointPJ.X - Projector.HorizontalResolution / 2.0) * ScaleX + Width / 2.0;
            pointGDIRef.Y = (pointPJ.Y - Projector.VerticalResolution / 2.0) * ScaleY + Height / 2.0;
            pointGDIRef.IsInView = point2DRef.IsInView;
        }

        public override PointGDI ConvertPoint2DToGDI(Point2D point2D)
        {
            PointGDI pointGDI = new PointGDI();
            ConvertPoint2DToGDI(ref point2D, ref pointGDI);
            return pointGDI;
        }

        public override void ConvertMesh2DToGDI(ref Mesh2D mesh2DRef, ref MeshGDI meshGDIRef)
        {
            for (int index = 0; index < mesh2DRef.NumOfMesh; index++)
            {
                // Writes node by node by index, so meshGDIRef needs at least as many nodes as
                // mesh2DRef.
                ConvertPoint2DToGDI(ref mesh2DRef.Mesh[index], ref meshGDIRef.Mesh[index]);
            }
        }

        public Point2D ConvertPointGDITo2D(PointGDI pointGDI)
        {
            // Inverts the scale in ConvertPoint2DToGDI, turning a window pixel back into a
            // projector pixel before ProjectorSetting converts it to 2D.
            return Projector.ConvertPointGDITo2D(new PointGDI(
                (pointGDI.X - Width / 2.0) / ScaleX + Projector.HorizontalResolution / 2.0,
                (pointGDI.Y - Height / 2.0) / ScaleY + Projector.VerticalResolution / 2.0));
        }
    }
}
