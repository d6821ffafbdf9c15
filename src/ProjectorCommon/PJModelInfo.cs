/*
 * Holds one projector model's settings as private fields behind get/set method pairs, plus two
 * public fields that callers read and write directly. Fields start at fixed defaults: 1920x1200
 * resolution, zero offsets, 90 for all three field-of-view values, -1 for every integer code,
 * false for every flag and empty strings. No setter validates or converts its argument, and no
 * member derives one value from another, so each value stays exactly as last written.
 */
namespace ProjectorCommon
{
    public class PJModelInfo
    {
        private string m_IPaddress = "";
        /// <summary>
        /// Resolution defaults to 1920 by 1200 until a setter replaces either value, and the two
        /// are stored independently.
        /// </summary>
        private int m_HorizontalResolution = 1920;
        private int m_VerticalResolution = 1200;
        private double m_HorizontalOffset = 0.0;
        private double m_VerticalOffset = 0.0;
        private double m_FieldOfView = 90.0;
        private double m_FieldOfViewWide = 90.0;
        private double m_FieldOfViewTele = 90.0;
        /// <summary>
        /// The integer codes (lens type, geometric type, model ID, model type and warp map version)
        /// all start at -1 and keep it until their setter is called; nothing here maps these
        /// numbers to meanings.
        /// </summary>
        private int m_LensType = -1;
        /// <summary>
        /// The boolean flags are stored apart from the values they are named after. Setting the
        /// resolution or lens type leaves these flags untouched, so callers must set them
        /// separately.
        /// </summary>
        private bool m_bResolutionFlag = false;
        private bool m_bLensTypeFlag = false;
        private string m_ProjectorName = "";
        private int m_GeometricType = -1;
        private int m_ModelID = -1;
        private int m_ProjectorModelType = -1;
        private bool m_bMultimediaBoardFlag = false;
        /// <summary>
        /// m_bDeltaModelFlag and m_ServiceIP are public fields with no accessor methods; callers
        /// read and assign them directly.
        /// </summary>
        public bool m_bDeltaModelFlag = false;
        private int m_WarpMapVersion = -1;
        private bool m_bD3Flag = false;
        public string m_ServiceIP = "";

        public void setIPaddress(string ipAddr) { m_IPaddress = ipAddr; }
        public string getIPaddress() { return m_IPaddress; }

        public void setHorizontalResolution(int horizontalResolution) { m_HorizontalResolution = horizontalResolution; }
        public int getHorizontalResolution() { return m_HorizontalResolution; }
        /// <summary>
        /// setVerticalResilution is the setter whose value getVerticalResolution returns.
        /// </summary>
        public void setVerticalResilution(int verticalResolution) { m_VerticalResolution = verticalResolution; }
        public int getVerticalResolution() { return m_VerticalResolution; }

        public void setHorizontalOffset(double horizontalOffset) { m_HorizontalOffset = horizontalOffset; }
        public double getHorizontalOffset() { return m_HorizontalOffset; }
        public void setVerticalOffset(double verticalOffset) { m_VerticalOffset = verticalOffset; }
        public double getVerticalOffset() { return m_VerticalOffset; }

        /// <summary>
        /// standard lens field of view setting.
        /// </summary>
        public void setFieldOfView(double fieldOfView) { m_FieldOfView = fieldOfView; }
        /// <summary>
        /// standard lens field of view getting.
        /// </summary>
        public double getFieldOfView() { return m_FieldOfView; }

        /// <summary>
        /// wide lens field of view setting.
        /// </summary>
        public void setFieldOfViewWide(double fieldOfViewWide) { m_FieldOfViewWide = fieldOfViewWide; }
        /// <summary>
        /// wide lens field of view getting.
        /// </summary>
        public double getFieldOfViewWide() { return m_FieldOfViewWide; }

        /// <summary>
        /// tele lens field of view setting.
        /// </summary>
        public void setFieldOfViewTele(double fieldOfViewTele) { m_FieldOfViewTele = fieldOfViewTele; }
        /// <summary>
        /// tele lens field of view getting.
        /// </summary>
        public double getFieldOfViewTele() { return m_FieldOfViewTele; }

        public void setLensType(int lensType) { m_LensType = lensType; }
        public int getLensType() { return m_LensType; }
        public void setResolutionFlag(bool flag) { m_bResolutionFlag = flag; }
        public bool getResolutionFlag() { return m_bResolutionFlag;}
        public void setLensTypeFlag(bool flag) { m_bLensTypeFlag = flag; }
        public bool getLensTypeFlag() { return m_bLensTypeFlag;}

        public void setProjectorName(string projectorName) { m_ProjectorName = projectorName; }
        public string getProjectorName() { return m_ProjectorName;}

        public void setGeometricType(int geometricType) { m_GeometricType = geometricType; }
        public int getGeometricType() { return m_GeometricType; }

        public void setModelID(int modelID) { m_ModelID = modelID; }
        public int getModelID() { return m_ModelID;}

        public void setProjectorModelType(int projectorModelType) { m_ProjectorModelType = projectorModelType; }
        public int getProjectorModelType() { return m_ProjectorModelType; }

        public void setMultimediaBoardFlag(bool flag) { m_bMultimediaBoardFlag = flag; }
        public bool getMultimediaBoardFlag() { return m_bMultimediaBoardFlag; }

        /// <summary>
        /// The warp map version is an integer kept as given; like the other codes it starts at -1.
        /// </summary>
        public void setWarpMapVersion(int warpmapVersion) { m_WarpMapVersion = warpmapVersion; }
        public int getWarpMapVersion() { return m_WarpMapVersion; }

        public void setD3Flag(bool flag) { m_bD3Flag = flag; }
        public bool getD3Flag() { return m_bD3Flag; }
    }
}
