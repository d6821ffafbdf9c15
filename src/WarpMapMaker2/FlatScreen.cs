using System.Threading.Tasks;

namespace WarpMapMaker2
{
    /// <summary>
    /// A plane screen: the parallelogram of the four corner hard points, with no additional hard
    /// points.
    /// </summary>
    public class FlatScreen : Screen
    {
        public FlatScreen()
            : base()
        {
        }

        public FlatScreen(ProjectorSetting projector)
            : base(projector)
        {
            CalculateResultMesh3D();
        }

        public override Screen MakeClone()
        {
            Screen dest = new FlatScreen();
            this.CopyTo(dest);
            return dest;
        }

        public override eScreenType ScreenType
        {
            get { return eScreenType.FlatScreen; }
        }

        public override void ResetAdditionalHardPoints() { }

        public override bool IsAdditionalHardPointsIsInitial()
        {
            return true;
        }

        public override void ReduceDepressionOfAdditionalHardPoints() { }

        public override void CalculateRawMesh3D(Mesh3D rawMesh3D)
        {
            CalculateRawMesh3DFlat(this, rawMesh3D);
        }

        /// <summary>
        /// The screen's parallelogram: top left + H * horizontal edge + V * vertical edge.
        /// </summary>
        internal static void CalculateRawMesh3DFlat(Screen screen, Mesh3D rawMesh3D)
        {
            Parallel.For(0, rawMesh3D.Mesh.Length, vertexIndex =>
            {
                rawMesh3D.Mesh[vertexIndex] = screen.TopLeftVertex3D + rawMesh3D.MeshProgresses[vertexIndex].H * screen.HorzEdge3D + rawMesh3D.MeshProgresses[vertexIndex].V * screen.VertEdge3D;
            });
        }

        public override int NumOfLineSegmentsAtFourPointModeGet(int vertexIndex)
        {
            return 0;
        }

        public override void CurrentLineSegments3DAtFourPointModeGet(int vertexIndex, LimitterMode limitterMode, ref LineSegment3D[] linesegment3DsRef) { }

        public override void ConvertMouseGrabbedHardPointToMeshHVIndex(int vertexIndex, EditMode hardPointMode, out int horizontalIndex, out int verticalIndex)
        {
            horizontalIndex = 0;
            verticalIndex = 0;
            if (hardPointMode == EditMode.Mesh)
            {
                horizontalIndex = vertexIndex % NumOfHorizontalMesh;
                verticalIndex = vertexIndex / NumOfHorizontalMesh;
            }
            else if (hardPointMode == EditMode.FourPoint && vertexIndex >= 0 && vertexIndex <= 3)
            {
                horizontalIndex = (vertexIndex % 2) * (NumOfHorizontalMesh - 1);
                verticalIndex = (vertexIndex / 2) * (NumOfVerticalMesh - 1);
            }
        }

        public override void KeyBoardGrabbedHardPointIndexIncrementAtFourPointMode(ref HardPointIndex currentHardPointIndex, ref HardPointIndex desiredHardPointIndex, eIncrementDirection direction)
        {
            // Right and Left run TL, TR, BL, BR; Down and Up run TL, BL, BR, TR. Each table gives
            // the next point at [current + 1], and -1 ends the run.
            IncrementByOrder(new int[] { 0, 1, 2, 3, -1 }, new int[] { 0, 2, 3, 1, -1 }, ref currentHardPointIndex, ref desiredHardPointIndex, direction);
        }

        /// <summary>
        /// Moves the keyboard grab along the order tables, as the other screens do: [0] is the
        /// first point, [i + 1] the one after point i; a -1 result gives null.
        /// </summary>
        internal static void IncrementByOrder(int[] orderOfRight, int[] orderOfDown, ref HardPointIndex currentHardPointIndex, ref HardPointIndex desiredHardPointIndex, eIncrementDirection direction)
        {
            desiredHardPointIndex.ScreenIndex = currentHardPointIndex == null ? 0 : currentHardPointIndex.ScreenIndex;
            desiredHardPointIndex.VertexIndex = -1;
            desiredHardPointIndex.Distance = 0.0;
            int[] order = (direction == eIncrementDirection.Right || direction == eIncrementDirection.Left) ? orderOfRight : orderOfDown;
            int current = currentHardPointIndex == null ? -1 : currentHardPointIndex.VertexIndex;
            if (direction == eIncrementDirection.Right || direction == eIncrementDirection.Down)
            {
                desiredHardPointIndex.VertexIndex = order[current + 1];
            }
            else
            {
                for (int i = 0; i < order.Length; i++)
                {
                    if (order[i] == current)
                    {
                        desiredHardPointIndex.VertexIndex = i - 1;
                    }
                }
            }
            if (desiredHardPointIndex.VertexIndex == -1) desiredHardPointIndex = null;
        }
    }
}
