/*
 * Models a projection screen as a parallelogram in 3D (a top-left corner plus horizontal and
 * vertical edge vectors). Concrete subclasses bend that parallelogram into a raw vertex grid, and
 * this class turns the grid into the meshes the rest of the program uses. CalculateResultMesh3D
 * adds each vertex's user offset to the raw grid, with the offset expressed in that vertex's local
 * grid-step frame. TestImplementable then projects the result into 2D and projector-pixel meshes,
 * checks depth, cell convexity and image bounds, and fills the validity mesh. Editing works either
 * by dragging corners, which re-estimates the whole frame, or by rewriting one vertex offset. All
 * six meshes share one grid size, and CalculateResultMesh3D must run before TestImplementable so
 * that the checks see the current geometry.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Media.Media3D;
using System.Collections.Generic;

namespace WarpMapMaker2
{
    /// <summary>
    /// XmlInclude lets XmlSerializer write and read each listed subclass through a reference typed
    /// as Screen; a subclass missing from this list cannot be serialized that way.
    /// </summary>
    [XmlInclude(typeof(FlatScreen))]
    [XmlInclude(typeof(HorizontalCylindricalScreen))]
    [XmlInclude(typeof(VerticalCylindricalScreen))]
    [XmlInclude(typeof(SphericalScreen))]
    [XmlInclude(typeof(ToricScreen))]
    [XmlInclude(typeof(HorizontalFoldedScreen))]
    [XmlInclude(typeof(VerticalFoldedScreen))]
    [XmlInclude(typeof(CoarseGridScreen))]
    public abstract class Screen
    {
        /// <summary>
        /// Subclasses return a new instance of their own type, which can then be filled through
        /// CopyTo.
        /// </summary>
        public abstract Screen MakeClone();
        public abstract eScreenType ScreenType { get; }
        /// <summary>
        /// Four-point hard-point indices in top-left, top-right, bottom-left, bottom-right order;
        /// CurrentHardPoints3DGetAtFourPointMode fills its array in this order, and the Tetragon2D
        /// constructor arguments in this file follow it too.
        /// </summary>
        protected const int HP_TOP_LEFT = 0;
        protected const int HP_TOP_RIGHT = 1;
        protected const int HP_BOTTOM_LEFT = 2;
        protected const int HP_BOTTOM_RIGHT = 3;
        /// <summary>
        /// Fraction of the projector image, per axis, that a newly created screen covers, centred
        /// in the image.
        /// </summary>
        private const double INITIAL_SCREEN_SIZE = 0.875;
        /// <summary>
        /// Hooks for a subclass's extra hard points beyond the four corners.
        /// ReduceScreenForAllMeshIsInProjector calls the reduce hook while cells are invalid, and
        /// calls the reset hook after its pass limit runs out.
        /// </summary>
        public abstract void ResetAdditionalHardPoints();
        public abstract bool IsAdditionalHardPointsIsInitial();
        public abstract void ReduceDepressionOfAdditionalHardPoints();
        /// <summary>
        /// Fills the given mesh with the undeformed surface for the current frame and grid size;
        /// CalculateResultMesh3D calls it first, on rawMesh3D.
        /// </summary>
        public abstract void CalculateRawMesh3D(Mesh3D rawMesh3D);
        public abstract int NumOfLineSegmentsAtFourPointModeGet(int vertexIndex);
        public abstract void CurrentLineSegments3DAtFourPointModeGet(int vertexIndex, LimitterMode limitterMode, ref LineSegment3D[] linesegment3DsRef);
        public abstract void ConvertMouseGrabbedHardPointToMeshHVIndex(int vertexIndex, EditMode hardPointMode, out int horizontalIndex, out int verticalIndex);
        public abstract void KeyBoardGrabbedHardPointIndexIncrementAtFourPointMode(ref HardPointIndex currentHardPointIndex, ref HardPointIndex desiredHardPointIndex, eIncrementDirection direction);

        /// <summary>
        /// The screen frame: every corner and centre property below is derived from these three
        /// values, so moving or rotating the screen only rewrites them.
        /// </summary>
        protected Point3D topLeftVertex3D;
        protected Vector3D horzEdge3D;
        protected Vector3D vertEdge3D;

        /// <summary>
        /// Grid columns and rows. The size setters push these to all six meshes, which keeps every
        /// per-vertex array the same length so one vertex index addresses them all.
        /// </summary>
        protected int numOfHorizontalMesh;
        protected int numOfVerticalMesh;

        /// <summary>
        /// Surface before user offsets, regenerated by CalculateRawMesh3D on every
        /// CalculateResultMesh3D call.
        /// </summary>
        protected Mesh3D rawMesh3D;
        /// <summary>
        /// Per-vertex offset in the local grid frame (X and Y in grid steps along the row and
        /// column, Z along the surface normal). This is the serialized user edit.
        /// </summary>
        protected Mesh3D offsetMesh3D;

        /// <summary>
        /// Raw plus offset in world space; the three result meshes and the validity mesh are
        /// XmlIgnore, so they are rebuilt after load by NormalizeAfterDeSerialize.
        /// </summary>
        protected Mesh3D resultMesh3D;
        /// <summary>
        /// Result mesh projected to the projector's 2D plane and to pixel coordinates; both are
        /// written only by TestImplementable outside NoLimit mode.
        /// </summary>
        private Mesh2D resultMesh2D;
        private MeshGDI resultMeshPJ;

        /// <summary>
        /// Per-vertex verdicts filled by GridLimitter.CheckPJGrid and read by
        /// TestScalerImplementable.
        /// </summary>
        [XmlIgnore]
        public MeshValidity validityMesh;

        /// <summary>
        /// Parameterless constructor, as XmlSerializer requires: all meshes start with a
        /// zero-by-zero grid, and the deserializer then sets the sizes and frame through the public
        /// properties.
        /// </summary>
        public Screen()
        {
            this.numOfHorizontalMesh = 0;
            this.numOfVerticalMesh = 0;

            this.rawMesh3D = new Mesh3D(this.numOfHorizontalMesh, this.numOfVerticalMesh);
            this.offsetMesh3D = new Mesh3D(this.numOfHorizontalMesh, this.numOfVerticalMesh);
            this.resultMesh3D = new Mesh3D(this.numOfHorizontalMesh, this.numOfVerticalMesh);
            this.resultMesh2D = new Mesh2D(this.numOfHorizontalMesh, this.numOfVerticalMesh);
            this.resultMeshPJ = new MeshGDI(this.numOfHorizontalMesh, this.numOfVerticalMesh);
            this.validityMesh = new MeshValidity(this.numOfHorizontalMesh, this.numOfVerticalMesh);

            this.topLeftVertex3D = new Point3D();
            this.horzEdge3D = new Vector3D();
            this.vertEdge3D = new Vector3D();
        }

        /// <summary>
        /// Sizes every mesh from the projector's grid settings and places the screen so that it
        /// covers the central 87.5 percent of the image.
        /// </summary>
        public Screen(ProjectorSetting projector)
        {
            this.numOfHorizontalMesh = projector.NumOfHorizontalMeshUI;
            this.numOfVerticalMesh = projector.NumOfVerticalMeshUI;

            this.rawMesh3D = new Mesh3D(this.numOfHorizontalMesh, this.numOfVerticalMesh);
            this.offsetMesh3D = new Mesh3D(this.numOfHorizontalMesh, this.numOfVerticalMesh);
            this.resultMesh3D = new Mesh3D(this.numOfHorizontalMesh, this.numOfVerticalMesh);
            this.resultMesh2D = new Mesh2D(this.numOfHorizontalMesh, this.numOfVerticalMesh);
            this.resultMeshPJ = new MeshGDI(this.numOfHorizontalMesh, this.numOfVerticalMesh);
            this.validityMesh = new MeshValidity(this.numOfHorizontalMesh, this.numOfVerticalMesh);

            {
                // Example with 1920 by 1080 pixels: left = 1920 * 0.5 * 0.125 = 120, right = 1800,
                // top = 67.5, bottom = 1012.5.
                double left = projector.HorizontalResolution * 0.5 * (1.0 - INITIAL_SCREEN_SIZE);
                double right = projector.HorizontalResolution * 0.5 * (1.0 + INITIAL_SCREEN_SIZE);
                double top = projector.VerticalResolution * 0.5 * (1.0 - INITIAL_SCREEN_SIZE);
                double bottom = projector.VerticalResolution * 0.5 * (1.0 + INITIAL_SCREEN_SIZE);

                // The four pixel corners are converted to the projector's 2D plane in corner-index
                // order, and a 3D parallelogram is estimated from that tetragon.
                Tetragon2D tetragon2d = new Tetragon2D(projector.ConvertPointGDITo2D(new PointGDI(left, top)),
                                                       projector.ConvertPointGDITo2D(new PointGDI(right, top)),
                                                       projector.ConvertPointGDITo2D(new PointGDI(left, bottom)),
                                                       projector.ConvertPointGDITo2D(new PointGDI(right, bottom)));
                Tetragon3D tetragon3d = tetragon2d.EstimateTetragon3D();

                topLeftVertex3D = tetragon3d.TopLeft3D;
                horzEdge3D = tetragon3d.HorzEdge3D;
                vertEdge3D = tetragon3d.VertEdge3D;
            }
        }

        /// <summary>
        /// Frame vectors and points are structs and are assigned by value. Each mesh copies into
        /// the destination's own mesh through its CopyTo, so the source and destination do not
        /// share mesh fields. Subclasses override this to copy their extra state.
        /// </summary>
        public virtual void CopyTo(Screen screenDestinate)
        {
            screenDestinate.topLeftVertex3D = this.topLeftVertex3D;
            screenDestinate.horzEdge3D = this.horzEdge3D;
            screenDestinate.vertEdge3D = this.vertEdge3D;

            screenDestinate.numOfHorizontalMesh = this.numOfHorizontalMesh;
            screenDestinate.numOfVerticalMesh = this.numOfVerticalMesh;

            this.rawMesh3D.CopyTo(ref screenDestinate.rawMesh3D);
            this.offsetMesh3D.CopyTo(ref screenDestinate.offsetMesh3D);
            this.resultMesh3D.CopyTo(ref screenDestinate.resultMesh3D);
            this.resultMesh2D.CopyTo(ref screenDestinate.resultMesh2D);
            this.resultMeshPJ.CopyTo(ref screenDestinate.resultMeshPJ);
            validityMesh.CopyTo(ref screenDestinate.validityMesh);
        }

        /// <summary>
        /// Rebuilds the XmlIgnore meshes in the required order: result geometry first, then
        /// projection and validity from it.
        /// </summary>
        public void NormalizeAfterDeSerialize(ProjectorSetting projector, LimitterMode limitterMode, int geometricType, bool blendMapEditMode)
        {
            CalculateResultMesh3D();
            TestImplementable(projector, limitterMode, geometricType, blendMapEditMode);
        }

        public Point3D TopLeftVertex3D
        {
            get { return topLeftVertex3D; }
            set { topLeftVertex3D = value; }
        }

        public Vector3D HorzEdge3D
        {
            get { return horzEdge3D; }
            set { horzEdge3D = value; }
        }

        public Vector3D VertEdge3D
        {
            get { return vertEdge3D; }
            set { vertEdge3D = value; }
        }

        /// <summary>
        /// The screen is a parallelogram, so each corner is the top-left corner plus one or both
        /// edge vectors.
        /// </summary>
        public Point3D TopRightVertex3D
        {
            get { return (topLeftVertex3D + horzEdge3D); }
        }

        public Point3D BottomLeftVertex3D
        {
            get { return topLeftVertex3D + vertEdge3D; }
        }

        public Point3D BottomRightVertex3D
        {
            get { return (topLeftVertex3D + horzEdge3D + vertEdge3D); }
        }

        /// <summary>
        /// Edge midpoints and the centre use half edges; the centre is the point that RotateScreen
        /// keeps fixed.
        /// </summary>
        public Point3D TopCenterPoint3D
        {
            get { return (topLeftVertex3D + horzEdge3D / 2.0); }
        }

        public Point3D BottomCenterPoint3D
        {
            get { return (topLeftVertex3D + horzEdge3D / 2.0 + vertEdge3D); }
        }

        public Point3D CenterLeftPoint3D
        {
            get { return (topLeftVertex3D + vertEdge3D / 2.0); }
        }

        public Point3D CenterRightPoint3D
        {
            get { return (topLeftVertex3D + horzEdge3D + vertEdge3D / 2.0); }
        }

        public Point3D CenterPoint3D
        {
            get { return (topLeftVertex3D + horzEdge3D / 2.0 + vertEdge3D / 2.0); }
        }

        /// <summary>
        /// Vector3D is a struct, so Normalize acts on the local copy and the stored edge keeps its
        /// length.
        /// </summary>
        public Vector3D HorzUnit3D
        {
            get
            {
                Vector3D vectorUnit3D = this.horzEdge3D;
                vectorUnit3D.Normalize();
                return vectorUnit3D;
            }
        }

        public Vector3D VertUnit3D
        {
            get
            {
                Vector3D vectorUnit3D = vertEdge3D;
                vectorUnit3D.Normalize();
                return vectorUnit3D;
            }
        }

        /// <summary>
        /// Normal to the screen from vertical cross horizontal; swapping the operands would flip
        /// its direction.
        /// </summary>
        public Vector3D DeepUnit3D
        {
            get
            {
                Vector3D vectorUnit3D = Vector3D.CrossProduct(vertEdge3D, horzEdge3D);
                vectorUnit3D.Normalize();
                return vectorUnit3D;
            }
        }

        /// <summary>
        /// Resizing goes to all six meshes together so that their per-vertex arrays stay equal in
        /// length for the shared-index loops below.
        /// </summary>
        public virtual int NumOfHorizontalMesh
        {
            get { return numOfHorizontalMesh; }
            set
            {
                this.numOfHorizontalMesh = value;
                this.rawMesh3D.NumOfHorizontalMesh = this.numOfHorizontalMesh;
                this.offsetMesh3D.NumOfHorizontalMesh = this.numOfHorizontalMesh;
                this.resultMesh3D.NumOfHorizontalMesh = this.numOfHorizontalMesh;
                this.resultMesh2D.NumOfHorizontalMesh = this.numOfHorizontalMesh;
                this.resultMeshPJ.NumOfHorizontalMesh = this.numOfHorizontalMesh;
                this.validityMesh.NumOfHorizontalMesh = this.numOfHorizontalMesh;
            }
        }

        public virtual int NumOfVerticalMesh
        {
            get { return numOfVerticalMesh; }
            set
            {
                this.numOfVerticalMesh = value;
                this.rawMesh3D.NumOfVerticalMesh = this.numOfVerticalMesh;
                this.offsetMesh3D.NumOfVerticalMesh = this.numOfVerticalMesh;
                this.resultMesh3D.NumOfVerticalMesh = this.numOfVerticalMesh;
                this.resultMesh2D.NumOfVerticalMesh = this.numOfVerticalMesh;
                this.resultMeshPJ.NumOfVerticalMesh = this.numOfVerticalMesh;
                this.validityMesh.NumOfVerticalMesh = this.numOfVerticalMesh;
            }
        }

        /// <summary>
        /// Total vertex count, for example 17 by 9 gives 153; this is the hard-point count in mesh
        /// mode.
        /// </summary>
        public int NumOfScreenMesh
        {
            get { return numOfHorizontalMesh * numOfVerticalMesh; }
        }

        public Mesh3D OffsetMesh3D
        {
            get { return offsetMesh3D; }
            set { offsetMesh3D = value; }
        }

        [XmlIgnore]
        public Mesh3D ResultMesh3D
        {
            get { return resultMesh3D; }
            set { resultMesh3D = value; }
        }

        [XmlIgnore]
        public Mesh2D ResultMesh2D
        {
            get { return resultMesh2D; }
            set { resultMesh2D = value; }
        }

        [XmlIgnore]
        public MeshGDI ResultMeshPJ
        {
            get { return resultMeshPJ; }
            set { resultMeshPJ = value; }
        }

        [XmlIgnore]
        public MeshValidity ValidityMesh
        {
            get { return validityMesh; }
            set { validityMesh = value; }
        }

        /// <summary>
        /// Depression is segment height relative to half the chord: a chord of 2 with depression
        /// 0.5 gives height 0.5, and depression 1 gives height equal to half the chord, a
        /// semicircle.
        /// </summary>
        protected static double ConvertDepressionToSegmentHeight(double depression, double chordLength)
        {
            return depression * chordLength / 2.0;
        }

        protected static double ConvertSegmentHeightToDepression(double segmentHeight, double chordLength)
        {
            return segmentHeight / (chordLength / 2.0);
        }

        /// <summary>
        /// Circle radius for a chord and segment height, returned with the opposite sign to the
        /// height: chord 2 with height 1 gives -(4 + 4) / 8 / 1 = -1.
        /// </summary>
        protected static double CalculateRadiusFromChordAndSegmentHeight(double chordLength, double segmentHeight)
        {
            return -(Math.Pow(chordLength, 2.0) + 4.0 * Math.Pow(segmentHeight, 2.0)) / 8.0 / segmentHeight;
        }

        /// <summary>
        /// Uses radius minus the distance from the centre to the chord. For chord 6 and radius 5:
        /// 25 - 9 = 16, and 5 - 4 = 1. When the chord is too long for the radius (or exactly the
        /// diameter), it returns half the chord, which is the semicircle height.
        /// </summary>
        protected static double CalculateSegmentHeightFromChordAndRadius(double chordLength, double radius)
        {
            double powerLength = Math.Pow(radius, 2.0) - Math.Pow(chordLength / 2.0, 2.0);
            if (powerLength > 0.0)
            {
                return (radius - Math.Sqrt(powerLength));
            }
            else
            {
                return chordLength / 2.0;
            }
        }

        /// <summary>
        /// Rebuilds the raw surface, then adds to each vertex its offset mapped through local
        /// tangent vectors taken from neighbouring raw vertices; the result is world geometry that
        /// TestImplementable reads next.
        /// </summary>
        public virtual void CalculateResultMesh3D()
        {
            this.CalculateRawMesh3D(this.rawMesh3D);

            MeshPosition[] meshPositions = resultMesh3D.MeshPositions;
            Point3D[] rawPoint3Ds = rawMesh3D.Mesh;
            Point3D[] resultPoint3Ds = resultMesh3D.Mesh;

            int nMeshMax = resultPoint3Ds.Length;

            // Iterations write only their own resultPoint3Ds slot and read raw and offset arrays,
            // so the vertices can be computed in parallel.
            System.Threading.Tasks.Parallel.For(0, nMeshMax, (vertexIndex) => {
                MeshPosition meshPosition = meshPositions[vertexIndex];
                // Forward difference to the right neighbour, or a backward difference to the left
                // neighbour in the last column. Offset X = 1 therefore moves the vertex one full
                // raw grid step along its row.
                Vector3D vectorRawHorzUnit = meshPosition.H < rawMesh3D.NumOfHorizontalMesh - 1 ?
                                                      rawPoint3Ds[rawMesh3D.Right(vertexIndex)] - rawPoint3Ds[vertexIndex] :
                                                      rawPoint3Ds[vertexIndex] - rawPoint3Ds[rawMesh3D.Left(vertexIndex)];
                // Same scheme down the column, with a backward difference in the last row.
                Vector3D vectorRawVertUnit = meshPosition.V < rawMesh3D.NumOfVerticalMesh - 1 ?
                                                      rawPoint3Ds[rawMesh3D.Lower(vertexIndex)] - rawPoint3Ds[vertexIndex] :
                                                      rawPoint3Ds[vertexIndex] - rawPoint3Ds[rawMesh3D.Upper(vertexIndex)];
                // Normal from vertical cross horizontal, divided by the square root of its length.
                // For perpendicular steps of lengths a and b the cross product has length ab, so
                // the vector used has length sqrt(ab), which scales with the grid spacing like the
                // two tangents.
                Vector3D vectorRawDeepUnit = Vector3D.CrossProduct(vectorRawVertUnit, vectorRawHorzUnit);
                vectorRawDeepUnit /= Math.Sqrt(vectorRawDeepUnit.Length);

                Vector3D vectorOffset = (offsetMesh3D.Mesh[vertexIndex].X * vectorRawHorzUnit +
                                         offsetMesh3D.Mesh[vertexIndex].Y * vectorRawVertUnit +
                                         offsetMesh3D.Mesh[vertexIndex].Z * vectorRawDeepUnit);

                resultPoint3Ds[vertexIndex] = rawMesh3D.Mesh[vertexIndex] + vectorOffset;
            });
        }

        /// <summary>
        /// Corner count used for four-point editing; subclasses with extra handles override this to
        /// report more.
        /// </summary>
        public virtual int NumOfHardPointsAtFourPointMode()
        {
            return 4;
        }

        protected virtual void CurrentHardPoints3DGetAtFourPointMode(ref Point3D[] point3DsRef)
        {
            point3DsRef[0] = this.topLeftVertex3D;
            point3DsRef[1] = this.TopRightVertex3D;
            point3DsRef[2] = this.BottomLeftVertex3D;
            point3DsRef[3] = this.BottomRightVertex3D;
        }

        /// <summary>
        /// A ref parameter cannot be captured by a lambda, so the array is aliased into a local
        /// first. Mesh-mode handles show result positions, so they include the offsets.
        /// </summary>
        protected void CurrentHardPoints3DGetAtMeshMode(ref Point3D[] point3DsRef)
        {
            Point3D[] point3Ds = point3DsRef;
            int nMax = resultMesh3D.Mesh.Length;
            System.Threading.Tasks.Parallel.For(0, nMax, vertexIndex => {
                point3Ds[vertexIndex] = resultMesh3D.Mesh[vertexIndex];
            });
        }

        /// <summary>
        /// Callers size their arrays with this before calling CurrentHardPoints3DGet, as
        /// ReduceScreenForAllMeshIsInProjector does; an unknown mode gives 0.
        /// </summary>
        public int NumOfHardPointsGet(EditMode editMode)
        {
            int numOfLineSegments = 0;
            switch (editMode)
            {
                case EditMode.FourPoint:
                    numOfLineSegments = NumOfHardPointsAtFourPointMode();
                    break;
                case EditMode.Mesh:
                    numOfLineSegments = NumOfScreenMesh;
                    break;
                default:
                    break;
            }

            return numOfLineSegments;
        }

        public void CurrentHardPoints3DGet(EditMode editMode, ref Point3D[] point3DsRef)
        {
            switch (editMode)
            {
                case EditMode.FourPoint:
                    CurrentHardPoints3DGetAtFourPointMode(ref point3DsRef);
                    break;
                case EditMode.Mesh:
                    CurrentHardPoints3DGetAtMeshMode(ref point3DsRef);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Mesh mode has no guide segments, so only four-point mode asks the subclass.
        /// </summary>
        public virtual int NumOfLineSegmentsGet(EditMode editMode, int vertexIndex)
        {
            int numOfLineSegments = 0;
            switch (editMode)
            {
                case EditMode.FourPoint:
                    numOfLineSegments = NumOfLineSegmentsAtFourPointModeGet(vertexIndex);
                    break;
                case EditMode.Mesh:
                    numOfLineSegments = 0;
                    break;
                default:
                    break;
            }

            return numOfLineSegments;
        }

        public virtual void CurrentLineSegments3DGet(EditMode editMode, int vertexIndex, LimitterMode limitterMode, ref LineSegment3D[] linesegment3DsRef)
        {
            switch (editMode)
            {
                case EditMode.FourPoint:
                    CurrentLineSegments3DAtFourPointModeGet(vertexIndex, limitterMode, ref linesegment3DsRef);
                    break;
                case EditMode.Mesh:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Gives the allowed range of segment height along depressionAxis3D. Geo starts from
        /// depression +/-0.999999, Draviria from +/-15.999999, and each is then pulled in so that
        /// the displaced centre stays in front of a depth plane. NoLimit scales the extreme double
        /// values, which effectively means no bound. Any other mode pins both limits to 0.
        /// </summary>
        protected static void CalculateMinMaxDepression(Point3D centerPoint3D, Vector3D depressionAxis3D, double chordLength, out double minLength, out double maxLength, LimitterMode limitterMode)
        {
            switch (limitterMode)
            {
                case LimitterMode.Geo:
                    {
                        minLength = ConvertDepressionToSegmentHeight(-0.999999, chordLength);
                        maxLength = ConvertDepressionToSegmentHeight(+0.999999, chordLength);

                        // If the moved point would reach Z >= -0.125, the length is solved from
                        // the centre's Z so that the point lands exactly on Z = -0.125. This is
                        // the same plane that TestImplementable rejects at.
                        if (-0.125 <= (centerPoint3D + depressionAxis3D * minLength).Z)
                        {
                            minLength = (-0.125 - centerPoint3D.Z) / depressionAxis3D.Z;
                        }
                        if (-0.125 <= (centerPoint3D + depressionAxis3D * maxLength).Z)
                        {
                            maxLength = (-0.125 - centerPoint3D.Z) / depressionAxis3D.Z;
                        }
                    }
                    break;
                case LimitterMode.Draviria:
                    {
                        minLength = ConvertDepressionToSegmentHeight(-15.999999, chordLength);
                        maxLength = ConvertDepressionToSegmentHeight(+15.999999, chordLength);

                        // Draviria uses the shallower plane Z = -0.00125, which matches its check
                        // in TestImplementable.
                        if (-0.00125 <= (centerPoint3D + depressionAxis3D * minLength).Z)
                        {
                            minLength = (-0.00125 - centerPoint3D.Z) / depressionAxis3D.Z;
                        }

                        if (-0.00125 <= (centerPoint3D + depressionAxis3D * maxLength).Z)
                        {
                            maxLength = (-0.00125 - centerPoint3D.Z) / depressionAxis3D.Z;
                        }
                    }
                    break;
                case LimitterMode.NoLimit:
                    minLength = ConvertDepressionToSegmentHeight(double.MinValue, chordLength);
                    maxLength = ConvertDepressionToSegmentHeight(double.MaxValue, chordLength);
                    break;
                default:
                    minLength = 0.0;
                    maxLength = 0.0;
                    break;
            }
        }

        /// <summary>
        /// Projects the current four corners to 2D, replaces the dragged one, and re-estimates the
        /// whole 3D parallelogram from the new tetragon. This can change all three frame values,
        /// not just one corner.
        /// </summary>
        protected virtual void DesiredHardPoints2DSetAt4PointMode(int vertexIndex, Point2D hardPoint2D, ManipulatorBase manupulator, LimitterMode limitterMode)
        {
            Tetragon2D tetragon2d = new Tetragon2D(manupulator.ConvertPoint3DTo2D(topLeftVertex3D),
                                                   manupulator.ConvertPoint3DTo2D(TopRightVertex3D),
                                                   manupulator.ConvertPoint3DTo2D(BottomLeftVertex3D),
                                                   manupulator.ConvertPoint3DTo2D(BottomRightVertex3D));
            switch (vertexIndex)
            {
                case HP_TOP_LEFT:
                    tetragon2d.TopLeft2D = hardPoint2D;
                    break;
                case HP_TOP_RIGHT:
                    tetragon2d.TopRight2D = hardPoint2D;
                    break;
                case HP_BOTTOM_LEFT:
                    tetragon2d.BottomLeft2D = hardPoint2D;
                    break;
                case HP_BOTTOM_RIGHT:
                    tetragon2d.BottomRight2D = hardPoint2D;
                    break;
                default:
                    break;
            }

            // An index outside 0..3 leaves the frame untouched, because the estimate would
            // otherwise come from an unchanged tetragon.
            if (vertexIndex >= 0 && vertexIndex <= 3)
            {
                Tetragon3D tetragon3d = tetragon2d.EstimateTetragon3D();

                topLeftVertex3D = tetragon3d.TopLeft3D;
                horzEdge3D = tetragon3d.HorzEdge3D;
                vertEdge3D = tetragon3d.VertEdge3D;
            }
        }

        /// <summary>
        /// Inverse of CalculateResultMesh3D for one vertex. It takes the point on the clicked 2D
        /// ray nearest the raw vertex, then re-expresses its displacement from that raw vertex in
        /// the same local tangent and normal vectors. The stored value is then used as the offset
        /// coefficients, and result meshes refresh only on the next CalculateResultMesh3D.
        /// </summary>
        public virtual void DesiredHardPoints2DSetAtMeshMode(int vertexIndex, Point2D hardPoint2D)
        {
            // Depth along the ray of the point closest to the raw vertex; it is negated to match
            // the depth sign that ConvertToPoint3D expects.
            double nearestLength = Common.CalcNearestPointFromPoint2DToPoint3D(hardPoint2D, rawMesh3D.Mesh[vertexIndex]);

            Vector3D vectorDesiredRaw = hardPoint2D.ConvertToPoint3D(-nearestLength) - rawMesh3D.Mesh[vertexIndex];

            int vertexH = rawMesh3D.MeshPositions[vertexIndex].H;
            int vertexV = rawMesh3D.MeshPositions[vertexIndex].V;

            // Built exactly as in CalculateResultMesh3D (same differences, same square-root
            // scaling of the normal), so that a written offset reproduces the desired position
            // when the result is recomputed.
            Vector3D vectorRawHorzUnit = vertexH < rawMesh3D.NumOfHorizontalMesh - 1 ?
                                                 rawMesh3D.Mesh[rawMesh3D.Right(vertexIndex)] - rawMesh3D.Mesh[vertexIndex] :
                                                 rawMesh3D.Mesh[vertexIndex] - rawMesh3D.Mesh[rawMesh3D.Left(vertexIndex)];
            Vector3D vectorRawVertUnit = vertexV < rawMesh3D.NumOfVerticalMesh - 1 ?
                                                 rawMesh3D.Mesh[rawMesh3D.Lower(vertexIndex)] - rawMesh3D.Mesh[vertexIndex] :
                                                 rawMesh3D.Mesh[vertexIndex] - rawMesh3D.Mesh[rawMesh3D.Upper(vertexIndex)];
            Vector3D vectorRawDeepUnit = Vector3D.CrossProduct(vectorRawVertUnit, vectorRawHorzUnit);
            vectorRawDeepUnit /= Math.Sqrt(vectorRawDeepUnit.Length);

            offsetMesh3D.Mesh[vertexIndex] = Common.CalcNearestPointFromPoint2DToPoint3D(vectorDesiredRaw, vectorRawHorzUnit, vectorRawVertUnit, vectorRawDeepUnit);
        }

        /// <summary>
        /// Routes a dragged 2D handle to corner editing or per-vertex offset editing; projector and
        /// limitterMode are not used by the base implementations.
        /// </summary>
        public void DesiredHardPoints2DSet(int vertexIndex, Point2D hardPoint2D, EditMode hardPointMode, ManipulatorBase manupulator, ProjectorSetting projector, LimitterMode limitterMode)
        {
            switch (hardPointMode)
            {
                case EditMode.FourPoint:
                    DesiredHardPoints2DSetAt4PointMode(vertexIndex, hardPoint2D, manupulator, limitterMode);
                    break;
                case EditMode.Mesh:
                    DesiredHardPoints2DSetAtMeshMode(vertexIndex, hardPoint2D);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs checks on the current resultMesh3D, so CalculateResultMesh3D must come first. The
        /// flags only ever go from true to false, so parallel iterations can set them without
        /// coordinating.
        /// </summary>
        public virtual ImprementableResult TestImplementable(ProjectorSetting projector, LimitterMode limitterMode, int geometricType, bool blendMapEditMode)
        {
            ImprementableResult imprementableResult;
            imprementableResult.bImprementableByIdealScaler = true;
            imprementableResult.bAllPointIsInScreen = true;
            imprementableResult.bAllPolygonIsValidPositionAndDirection = true;

            // NoLimit skips every check and also the projection, leaving the 2D, pixel and
            // validity meshes as they were.
            if (limitterMode == LimitterMode.NoLimit)
            {
                return imprementableResult;
            }
            System.Threading.Tasks.Parallel.For(0, resultMesh3D.Mesh.Length, (vertexIndex) =>
            {
                Point3D resultPoint3D = this.resultMesh3D.Mesh[vertexIndex];
                switch (limitterMode)
                {
                    case LimitterMode.Draviria:
                        // A vertex fails if any coordinate is infinite or NaN, or if it is not
                        // strictly behind the depth plane (Z must be below -0.00125 here, and
                        // below -0.125 in other modes).
                        if (double.IsInfinity(resultPoint3D.X) || double.IsNaN(resultPoint3D.X) ||
                            double.IsInfinity(resultPoint3D.Y) || double.IsNaN(resultPoint3D.Y) ||
                            double.IsInfinity(resultPoint3D.Z) || double.IsNaN(resultPoint3D.Z) ||
                            -0.00125 <= resultPoint3D.Z)
                        {
                            imprementableResult.bAllPolygonIsValidPositionAndDirection = false;
                        }
                        break;
                    default:
                        if (double.IsInfinity(resultPoint3D.X) || double.IsNaN(resultPoint3D.X) ||
                            double.IsInfinity(resultPoint3D.Y) || double.IsNaN(resultPoint3D.Y) ||
                            double.IsInfinity(resultPoint3D.Z) || double.IsNaN(resultPoint3D.Z) ||
                            -0.125 <= resultPoint3D.Z)
                        {
                            imprementableResult.bAllPolygonIsValidPositionAndDirection = false;
                        }
                        break;
                }
            });

            {
                // Projects the result into the 2D and pixel meshes that the next two checks and
                // GridLimitter read.
                projector.ConvertMesh3DTo2DAndGDI(ref resultMesh3D, ref resultMesh2D, ref resultMeshPJ);

                Point2D[] resultMesh2DValuePerMesh = resultMesh2D.Mesh;

                System.Threading.Tasks.Parallel.For(0, resultMesh2D.Mesh.Length, (vertexIndex) =>
                {
                    int vertexH = this.resultMesh2D.MeshPositions[vertexIndex].H;
                    int vertexV = this.resultMesh2D.MeshPositions[vertexIndex].V;
                    // Each vertex not in the last row or column anchors one cell with its right,
                    // lower and lower-right neighbours; a non-convex cell means the grid folds
                    // over in the image.
                    if (vertexH < this.resultMesh2D.NumOfHorizontalMesh - 1 && vertexV < this.resultMesh2D.NumOfVerticalMesh - 1)
                    {
                        int rightOfVertexIndex = this.resultMesh2D.Right(vertexIndex);
                        int lowerOfVertexIndex = this.resultMesh2D.Lower(vertexIndex);
                        int rightLowerOfVertexIndex = this.resultMesh2D.RightLower(vertexIndex);
                        Tetragon2D tetragon2D = new Tetragon2D(resultMesh2DValuePerMesh[vertexIndex],
                                                                resultMesh2DValuePerMesh[rightOfVertexIndex],
                                                                resultMesh2DValuePerMesh[lowerOfVertexIndex],
                                                                resultMesh2DValuePerMesh[rightLowerOfVertexIndex]);
                        if (!tetragon2D.IsConvex())
                        {
                            imprementableResult.bAllPolygonIsValidPositionAndDirection = false;
                        }
                    }
                });

                System.Threading.Tasks.Parallel.For(0, resultMesh2D.Mesh.Length, (vertexIndex) =>
                {
                    PointGDI meshPointGDI = this.resultMeshPJ.Mesh[vertexIndex];

                    // Allows one pixel of slack on each side: with width 1920, X = -1.0 passes and
                    // X = 1921 fails.
                    if (meshPointGDI.X < -1.0 || projector.HorizontalResolution + 1 <= meshPointGDI.X ||
                        meshPointGDI.Y < -1.0 || projector.VerticalResolution + 1 <= meshPointGDI.Y)
                    {
                        imprementableResult.bAllPointIsInScreen = false;
                    }
                });
            }

            // Ideal-scaler feasibility depends only on depth and cell validity; points outside the
            // image are reported separately.
            if (!imprementableResult.bAllPolygonIsValidPositionAndDirection)
            {
                imprementableResult.bImprementableByIdealScaler = false;
            }

            // Writes per-vertex verdicts into validityMesh from the pixel mesh for the given mode
            // and options.
            GridLimitter.CheckPJGrid(resultMeshPJ, projector, ref this.validityMesh, limitterMode, geometricType, blendMapEditMode);

            return imprementableResult;
        }

        /// <summary>
        /// True only if every entry of the validity mesh from the last TestImplementable call is
        /// Ok; an empty mesh yields true.
        /// </summary>
        public bool TestScalerImplementable(World world)
        {
            bool bImplementable = true;
            System.Threading.Tasks.Parallel.For(0, this.validityMesh.NumOfMesh, (vertexIndex) =>
            {
                if (this.validityMesh.Mesh[vertexIndex] != eMeshValidity.Ok)
                {
                    bImplementable = false;
                }
            });
            return bImplementable;
        }

        /// <summary>
        /// Repeatedly recomputes and tests the screen, adjusting it after each failed pass, until
        /// it is feasible and fully inside the image or 1000 passes have run. After 1000 passes the
        /// extra hard points are reset. The last step rebuilds the derived meshes for the final
        /// state.
        /// </summary>
        public void ReduceScreenForAllMeshIsInProjector(ProjectorSetting projector, LimitterMode limitterMode, int geometricType, bool blendMapEditMode)
        {
            int loopCnt = 1000;
            while (true)
            {
                CalculateResultMesh3D();

                ImprementableResult imprementableResult = TestImplementable(projector, limitterMode, geometricType, blendMapEditMode);

                IsAdditionalHardPointsIsInitial();
                if (imprementableResult.bImprementableByIdealScaler == true && imprementableResult.bAllPointIsInScreen == true)
                {
                    break;
                }

                if (--loopCnt <= 0)
                {
                    ResetAdditionalHardPoints();
                    break;
                }

                // Invalid cells are handled before out-of-image points: extra handles are
                // flattened, and the screen is moved only once cells are valid.
                if (imprementableResult.bAllPolygonIsValidPositionAndDirection == false)
                {
                    ReduceDepressionOfAdditionalHardPoints();
                    string className = this.GetType().Name;
                    // Folded screens re-apply handle index 4 at its current projected position,
                    // which runs their four-point setter on the reduced geometry. This relies on
                    // those types reporting at least five four-point hard points, and the
                    // projector itself serves as the manipulator.
                    if (className == "HorizontalFoldedScreen")
                    {
                        Point3D[] currentPoint3Ds;
                        Point2D[] currentPoint2Ds;
                        currentPoint3Ds = new Point3D[NumOfHardPointsGet(EditMode.FourPoint)];
                        CurrentHardPoints3DGet(EditMode.FourPoint, ref currentPoint3Ds);
                        currentPoint2Ds = new Point2D[currentPoint3Ds.Length];
                        projector.ConvertPoint3DsTo2Ds(ref currentPoint3Ds, ref currentPoint2Ds);
                        DesiredHardPoints2DSet(4, currentPoint2Ds[4], EditMode.FourPoint, projector, projector, limitterMode);
                    }
                    else if (className == "VerticalFoldedScreen")
                    {
                        Point3D[] currentPoint3Ds;
                        Point2D[] currentPoint2Ds;
                        currentPoint3Ds = new Point3D[NumOfHardPointsGet(EditMode.FourPoint)];
                        CurrentHardPoints3DGet(EditMode.FourPoint, ref currentPoint3Ds);
                        currentPoint2Ds = new Point2D[currentPoint3Ds.Length];
                        projector.ConvertPoint3DsTo2Ds(ref currentPoint3Ds, ref currentPoint2Ds);
                        DesiredHardPoints2DSet(4, currentPoint2Ds[4], EditMode.FourPoint, projector, projector, limitterMode);
                    }
                }
                else if (imprementableResult.bAllPointIsInScreen == false)
                {
                    // Points outside the image: the whole screen is shifted by the point at depth
                    // -0.001 on the ray through the image centre. Only the top-left moves, so the
                    // shape and size are unchanged.
                    PointGDI centerPointGDI = new PointGDI(projector.HorizontalResolution / 2, projector.VerticalResolution / 2);
                    Point2D centerPoint2D = projector.ConvertPointGDITo2D(centerPointGDI);
                    Vector3D vector = (Vector3D)centerPoint2D.ConvertToPoint3D(-0.001);
                    TopLeftVertex3D = TopLeftVertex3D + vector;
                }
            }

            NormalizeAfterDeSerialize(projector, limitterMode, geometricType, blendMapEditMode);
            TestImplementable(projector, limitterMode, geometricType, blendMapEditMode);
        }

        /// <summary>
        /// The z step runs along the ray through the projector's image centre (the point at depth
        /// dz on that ray), while dx and dy are added directly in world X and Y. Only the top-left
        /// moves, so this is a pure translation.
        /// </summary>
        public void MoveScreen(ProjectorSetting projector, double dx, double dy, double dz)
        {
            PointGDI centerPointGDI = new PointGDI(projector.HorizontalResolution / 2, projector.VerticalResolution / 2);
            Point2D centerPoint2D = projector.ConvertPointGDITo2D(centerPointGDI);
            Vector3D distance3D = (Vector3D)centerPoint2D.ConvertToPoint3D(dz);
            distance3D.X += dx;
            distance3D.Y += dy;
            TopLeftVertex3D = TopLeftVertex3D + distance3D;
        }

        /// <summary>
        /// Rotations about the world X, then Y, then Z axes are composed into one matrix and
        /// applied about the screen centre.
        /// </summary>
        public void RotateScreen(double rx, double ry, double rz)
        {
            Matrix3D matrix = new Matrix3D();
            matrix.SetIdentity();
            Quaternion3D qx = new Quaternion3D(new Vector3D(1, 0, 0), rx);
            matrix.Rotate(qx);
            Quaternion3D qy = new Quaternion3D(new Vector3D(0, 1, 0), ry);
            matrix.Rotate(qy);
            Quaternion3D qz = new Quaternion3D(new Vector3D(0, 0, 1), rz);
            matrix.Rotate(qz);

            // The right-hand side of the next assignment is computed from the old corner and
            // edges, so the edges must be rotated afterwards. That order keeps the centre fixed:
            // the new centre is the old centre plus R of zero.
            Vector3D newTopLeft = Vector3D.Multiply((Vector3D)TopLeftVertex3D - (Vector3D)CenterPoint3D, matrix);
            TopLeftVertex3D = CenterPoint3D + newTopLeft;
            HorzEdge3D = Vector3D.Multiply(HorzEdge3D, matrix);
            VertEdge3D = Vector3D.Multiply(VertEdge3D, matrix);
        }

        public void KeyBoardGrabbedHardPointIndexIncrement(ref HardPointIndex currentHardPointIndex, ref HardPointIndex desiredHardPointIndex, EditMode hardPointMode, eIncrementDirection direction)
        {
            switch (hardPointMode)
            {
                case EditMode.FourPoint:
                    KeyBoardGrabbedHardPointIndexIncrementAtFourPointMode(ref currentHardPointIndex, ref desiredHardPointIndex, direction);
                    break;
                case EditMode.Mesh:
                    KeyBoardGrabbedHardPointIndexIncrementAtMeshMode(ref currentHardPointIndex, ref desiredHardPointIndex, direction);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Moves the keyboard selection through the grid in row-major order. desiredHardPointIndex
        /// must be non-null on entry, and becomes null when the move would leave the grid. With no
        /// current selection, Right and Down start at 0, and Left and Up start at the last vertex.
        /// </summary>
        public void KeyBoardGrabbedHardPointIndexIncrementAtMeshMode(ref HardPointIndex currentHardPointIndex, ref HardPointIndex desiredHardPointIndex, eIncrementDirection direction)
        {
            desiredHardPointIndex.ScreenIndex = currentHardPointIndex == null ? 0 : currentHardPointIndex.ScreenIndex;
            desiredHardPointIndex.VertexIndex = -1;
            desiredHardPointIndex.Distance = 0.0;
            int nMaxHP = NumOfHardPointsGet(EditMode.Mesh);
            switch (direction)
            {
                case eIncrementDirection.Right:
                    desiredHardPointIndex.VertexIndex = currentHardPointIndex == null ? 0 : currentHardPointIndex.VertexIndex + 1;
                    if (desiredHardPointIndex.VertexIndex >= nMaxHP)
                    {
                        desiredHardPointIndex = null;
                    }
                    break;
                case eIncrementDirection.Left:
                    desiredHardPointIndex.VertexIndex = currentHardPointIndex == null ? nMaxHP - 1 : currentHardPointIndex.VertexIndex - 1;
                    if (desiredHardPointIndex.VertexIndex < 0)
                    {
                        desiredHardPointIndex = null;
                    }
                    break;
                case eIncrementDirection.Down:
                    if (currentHardPointIndex == null)
                    {
                        desiredHardPointIndex.VertexIndex = 0;
                    }
                    else
                    {
                        // Down steps one row width and, past the bottom, wraps to the top of the
                        // next column. With a 4-wide, 12-vertex grid: 9 + 4 = 13, then 13 - 11 =
                        // 2. Only the last vertex has no successor.
                        if (currentHardPointIndex.VertexIndex != nMaxHP - 1)
                        {
                            desiredHardPointIndex.VertexIndex = currentHardPointIndex.VertexIndex + this.numOfHorizontalMesh;
                            if (desiredHardPointIndex.VertexIndex >= nMaxHP)
                            {
                                desiredHardPointIndex.VertexIndex += -nMaxHP + 1;
                            }
                        }
                        else
                        {
                            desiredHardPointIndex = null;
                        }
                    }
                    break;
                case eIncrementDirection.Up:
                    if (currentHardPointIndex == null)
                    {
                        desiredHardPointIndex.VertexIndex = nMaxHP - 1;
                    }
                    else
                    {
                        // Up is the reverse: with a 4-wide, 12-vertex grid, 2 - 4 = -2, then -2 +
                        // 11 = 9. Only vertex 0 has no predecessor.
                        if (currentHardPointIndex.VertexIndex != 0)
                        {
                            desiredHardPointIndex.VertexIndex = currentHardPointIndex.VertexIndex - this.numOfHorizontalMesh;
                            if (desiredHardPointIndex.VertexIndex < 0)
                            {
                                desiredHardPointIndex.VertexIndex += nMaxHP - 1;
                            }
                        }
                        else
                        {
                            desiredHardPointIndex = null;
                        }
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
