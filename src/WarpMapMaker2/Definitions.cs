using System.Runtime.InteropServices;

namespace WarpMapMaker2
{
    public enum LimitterMode { Geo, Draviria, NoLimit }

    public enum EditMode { FourPoint, Mesh }

    public enum ViewMode { FillWindow, Small, ProjectorSim, OneToOne = ProjectorSim, Single, Divide }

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

namespace WarpMapMaker2
{
    /// <summary>
    /// The projector's command codes, sent as the 16-bit command of a Get or Set request.
    /// </summary>
    public enum eOperationId
    {
        Power = 0x1000,
        ModelId = 0x1001,
        LensType = 0x1002,
        LensIndex = 0x1003,
        GeometricType = 0x1004,
        ModelInfo = 0x1006,
        WarpingMode = 0x2000,
        GeometricMode = 0x2001,
        BlendingMode = 0x2002,
        Preview = 0x2003,
        CursorType = 0x2004,
        WarpMapTransferMode = 0x2100,
        BlendMapTransferMode = 0x2101,
        WarpMapTransferEnable = 0x2102,
        BlendingTransferEnable = 0x2103,
        WarpMapTransferUpdate = 0x2104,
        BlendingTransferUpdate = 0x2105,
        LastSendMap1 = 0x2111,
        LastSendMap2 = 0x2112,
        LastSendMap3 = 0x2113,
        MenuNetwork = 0x2291,
        FtpMode = 0x2A00,
        WarpMapLoad = 0x2A01,
    }

    public enum eOperationResultType { Success, Error, Timeout }
}
