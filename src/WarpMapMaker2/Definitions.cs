using System.Runtime.InteropServices;

namespace WarpMapMaker2
{
    public enum LimitterMode { Geo, Draviria, NoLimit }

    public enum EditMode { FourPoint, Mesh }

    public enum ViewMode { FillWindow, Small, ProjectorSim, Single, Divide, OneToOne }

    public enum eIncrementDirection { Up, Down, Left, Right }

    public enum eScreenType
    {
        FlatScreen,
        HorizontalCylindricalScreen,
        VerticalCylindricalScreen,
        SphericalScreen,
        ToricScreen,
        HorizontalFoldedScreen,
        VerticalFoldedScreen,
        CoarseGridScreen
    }

    public enum eContinuity { MaximumContinuity, IntermediateContinuity, PositionOnlyContinuity, NoContinuity }

    /// <summary>
    /// Normal is the name the renderer reads for a vertex that passed the checks, which write Ok.
    /// </summary>
    public enum eMeshValidity { Ok, Normal = Ok, Error, Unknown }

    public enum eRenderType { WholeWindow, SubWindow, ChangeAngleDialog }

    /// <summary>
    /// The grid check's thresholds, as fractions of one nominal cell.
    /// </summary>
    public struct LimitterParams
    {
        public double minProgressInSameAxis;
        public double maxProgressInDiffrentAxis;
    }

    public struct ImprementableResult
    {
        public bool bImprementableByIdealScaler;
        public bool bAllPointIsInScreen;
        public bool bAllPolygonIsValidPositionAndDirection;
    }

    /// <summary>
    /// A matrix as eWARP4's grid check takes it: x columns of y floats each.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct MATRIX2D
    {
        public int x;
        public int y;
        public float** ppVals;
    }
}
