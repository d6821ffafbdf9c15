/*
 * Defines the projection contract shared by camera types. A subclass supplies the five abstract
 * conversions from 3D points to a 2D plane and to GDI coordinates, and this base builds
 * value-returning wrappers, line-segment conversions and whole-array or mesh conversions on top of
 * them. The bulk conversions spread indices over Parallel.For, so the subclass conversions may run
 * concurrently and must not rely on shared mutable state. Output arrays are filled in place, so
 * the caller sizes them to at least the input count.
 */
using System.Threading.Tasks;

namespace WarpMapMaker2
{
    public abstract class CameraBase
    {
        //----------

        public abstract void ConvertPoint3DTo2D(ref Point3D point3DRef, ref Point2D point2DRef);
        public abstract void ConvertPoint3DToGDI(ref Point3D point3DRef, ref PointGDI pointGDIRef);
        public abstract void ConvertPoint2DToGDI(ref Point2D point2DRef, ref PointGDI pointGDIRef);
        public abstract PointGDI ConvertPoint2DToGDI(Point2D point2D);
        public abstract void ConvertMesh2DToGDI(ref Mesh2D mesh2DRef, ref MeshGDI meshGDIRef);

        /// <summary>
        /// Allocates a fresh Point2D and lets the abstract ref overload fill it.
        /// </summary>
        public virtual Point2D ConvertPoint3DTo2D(Point3D point3D)
        {
            Point2D point2D = new Point2D();
            this.ConvertPoint3DTo2D(ref point3D, ref point2D);
            return point2D;
        }

        public virtual void ConvertPoint3DsTo2Ds(ref Point3D[] point3DsRef, ref Point2D[] point2DsRef)
        {
            int numOfVertices = point3DsRef.Length;
            // Lambdas cannot capture ref parameters, so the arrays are copied to locals first; the
            // locals refer to the same arrays, so writes still reach the caller's storage.
            Point3D[] point3Ds = point3DsRef;
            Point2D[] point2Ds = point2DsRef;

            // Each iteration reads and writes only its own index, so iterations need no locking.
            // Parallel.For returns only after every index is done, and a throw from any iteration
            // surfaces as an AggregateException.
            Parallel.For(0, numOfVertices, (vertexIndex) =>
            {
                this.ConvertPoint3DTo2D(ref point3Ds[vertexIndex], ref point2Ds[vertexIndex]);
            });
        }

        public virtual void ConvertPoint3DsToGDIs(ref Point3D[] point3DsRef, ref PointGDI[] pointGDIsRef)
        {
            int numOfVertices = point3DsRef.Length;
            Point3D[] point3Ds = point3DsRef;
            PointGDI[] pointGDIs = pointGDIsRef;

            Parallel.For(0, numOfVertices, (vertexIndex) =>
            {
                this.ConvertPoint3DToGDI(ref point3Ds[vertexIndex], ref pointGDIs[vertexIndex]);
            });
        }

        public virtual void ConvertLineSegment3DTo2D(ref LineSegment3D lineSegment3DRef, ref LineSegment2D lineSegment2DRef)
        {
            lineSegment2DRef.Start = this.ConvertPoint3DTo2D(lineSegment3DRef.Start);
            lineSegment2DRef.End = this.ConvertPoint3DTo2D(lineSegment3DRef.End);
        }

        public virtual void ConvertLineSegment3DToGDI(ref LineSegment3D lineSegment3DRef, ref LineSegmentGDI lineSegmentGDIRef)
        {
            lineSegmentGDIRef.Start = this.ConvertPoint3DToGDI(lineSegment3DRef.Start);
            lineSegmentGDIRef.End = this.ConvertPoint3DToGDI(lineSegment3DRef.End);
        }

        public virtual void ConvertLineSegment3DsTo2Ds(ref LineSegment3D[] lineSegment3DsRef, ref LineSegment2D[] lineSegment2DsRef)
        {
            // A null input array ends the call and leaves the output untouched.
            if (lineSegment3DsRef == null)
            {
                return;
            }

            int numOfVertices = lineSegment3DsRef.Length;
            LineSegment3D[] lineSegment3Ds = lineSegment3DsRef;
            LineSegment2D[] lineSegment2Ds = lineSegment2DsRef;

            Parallel.For(0, numOfVertices, (vertexIndex) =>
            {
                this.ConvertLineSegment3DTo2D(ref lineSegment3Ds[vertexIndex], ref lineSegment2Ds[vertexIndex]);
            });
        }

        public virtual void ConvertMesh3DTo2DAndGDI(ref Mesh3D mesh3DRef, ref Mesh2D mesh2DRef, ref MeshGDI meshGDIRef)
        {
            Point3D[] point3Ds = mesh3DRef.Mesh;
            Point2D[] point2Ds = mesh2DRef.Mesh;
            PointGDI[] pointGDIs = meshGDIRef.Mesh;
            // The loop count comes from NumOfMesh rather than the array length, so only the first
            // NumOfMesh entries are converted.
            int numOfVertices = mesh3DRef.NumOfMesh;

            Parallel.For(0, numOfVertices, (vertexIndex) =>
            {
                // The 2D point must be written before the GDI step reads it; both happen in the
                // same iteration, so this order holds for each vertex.
                this.ConvertPoint3DTo2D(ref point3Ds[vertexIndex], ref point2Ds[vertexIndex]);
                this.ConvertPoint2DToGDI(ref point2Ds[vertexIndex], ref pointGDIs[vertexIndex]);
            });
        }

        public virtual void ConvertMesh3DToGDI(ref Mesh3D mesh3DRef, ref MeshGDI meshGDIRef)
        {
            Point3D[] point3Ds = mesh3DRef.Mesh;
            PointGDI[] pointGDIs = meshGDIRef.Mesh;
            int numOfVertices = mesh3DRef.NumOfMesh;

            Parallel.For(0, numOfVertices, (vertexIndex) =>
            {
                this.ConvertPoint3DToGDI(ref point3Ds[vertexIndex], ref pointGDIs[vertexIndex]);
            });
        }

        public virtual void ConvertLineSegment2DToGDI(ref LineSegment2D lineSegment2DRef, ref LineSegmentGDI lineSegmentGDIRef)
        {
            lineSegmentGDIRef.Start = this.ConvertPoint2DToGDI(lineSegment2DRef.Start);
            lineSegmentGDIRef.End = this.ConvertPoint2DToGDI(lineSegment2DRef.End);
        }

        public virtual PointGDI ConvertPoint3DToGDI(Point3D point3D)
        {
            // Composes the two value-returning steps, so the result follows the subclass's
            // ConvertPoint3DTo2D and value ConvertPoint2DToGDI, not its ref ConvertPoint3DToGDI.
            return this.ConvertPoint2DToGDI(this.ConvertPoint3DTo2D(point3D));
        }
    }
}
