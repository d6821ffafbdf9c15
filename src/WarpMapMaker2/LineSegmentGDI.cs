/*
 * Holds a start and an end PointGDI for one line segment; the renderer creates empty ones with the
 * parameterless constructor and hands them to camera conversions to fill before it reads Start and
 * End.
 */
namespace WarpMapMaker2
{
    public class LineSegmentGDI
    {
        //===========Members=================
        PointGDI start;
        PointGDI end;

        //============Constructor==============
        public LineSegmentGDI()
        {
            this.start = new PointGDI();
            this.end = new PointGDI();
        }
        public LineSegmentGDI(PointGDI start, PointGDI end)
        {
            this.start = start;
            this.end = end;
        }

        //==========Getter Setter==============
        public PointGDI Start
        {
            get { return start; }
            set { start = value; }
        }
        public PointGDI End
        {
            get { return end; }
            set { end = value; }
        }
    }
}
