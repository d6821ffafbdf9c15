/*
 * Holds one row of ProjectorDatabase: the keys that ConvertQueryToDatabaseID matches (geometric
 * type, both resolutions, lens type), plus the wide and tele viewing angles, offsets and display
 * name.
 */
namespace WarpMapMaker2
{
    public class ProjectorDefinition
    {
        /// <summary>
        /// Stores each argument unchanged, with no validation.
        /// </summary>
        public ProjectorDefinition( int geometricType, int horizontalResolution, int verticalResolution, int lensType, double fieldOfViewWide, double fieldOfViewTele, double horizontalOffset, double verticalOffset, string name)
        {
            this.GeometricType = geometricType;
            this.HorizontalResolution = horizontalResolution;
            this.VerticalResolution = verticalResolution;
            this.LensType = lensType;
            this.FieldOfViewWide = fieldOfViewWide;
            this.FieldOfViewTele = fieldOfViewTele;
            this.HorizontalOffset = horizontalOffset;
            this.VerticalOffset = verticalOffset;
            this.Name = name;
        }

        public int GeometricType; // 0:DD1, 1:D2, 2:DD1', 3:F1, 4:F1'
        public int HorizontalResolution;
        public int VerticalResolution;
        public int LensType;
        public double FieldOfViewWide;
        public double FieldOfViewTele;
        public double HorizontalOffset;
        public double VerticalOffset;
        public string Name;

        /// <summary>
        /// Alias for FieldOfViewWide: reading or setting it affects only the wide angle and never
        /// touches FieldOfViewTele.
        /// </summary>
        public double FieldOfView
        {
            get
            {
                return this.FieldOfViewWide;
            }
            set
            {
                this.FieldOfViewWide = value;
            }
        }
    }
}
