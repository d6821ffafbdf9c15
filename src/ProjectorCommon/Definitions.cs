/*
 * Result codes for the projector jobs that send, load, preview and select warp maps, one enum per
 * job. A completion handler casts the worker's result back to its enum and picks a message for
 * each value. Members take implicit values counting up from zero in the order written, so adding
 * or moving a member renumbers every member after it.
 */
namespace ProjectorCommon
{
    /// <summary>
    /// The action of a projector request; HTCPJCMD.dll builds the request from it.
    /// </summary>
    public enum PJDraviriaAction { Get, Set }

    /// <summary>
    /// Result of sending a warp map; Success is 0 and each failure names the step that stopped the
    /// job.
    /// </summary>
    public enum WarpMapSendResult
    {
        Success,
        IPAddress_Invalid,
        GetModelInfo_Fail,
        Resolution_Unmatch,
        GetPowerStatus_Fail,
        PowerStatus_NotOn,
        GetFtpStatus_Fail,
        SetFtpMode_Fail,
        GetFtpStatus_Fail2,
        FtpMode_NotOff,
        FtpMode_NotWarping,
        Upload_Error,
        GetWarpMapTransferMode_Fail,
        WarpMapTransferMode_NotOff,
        SetWarpMapTransferMode_Fail,
        GetWarpMapTransferEnable_Fail,
        WarpMapTransferEnable_NotEnable,
        WarpMapTransferUpdate_Fail,
        SetWarpMapPreview_Fail,
    }

    /// <summary>
    /// MainWindow tests GetWarpMapPreview_Fail..SetEsmModeOn_Fail as a range: keep them together.
    /// </summary>
    public enum WarpMapLoadResult
    {
        Success,
        IPAddress_Invalid,
        GetModelInfo_Fail,
        Resolution_Unmatch,
        GetPowerStatus_Fail,
        PowerStatus_NotOn,
        GetLastSendMap_Fail,
        LastSendMap_None,
        LastSendMap_Blending,
        GetFtpStatus_Fail,
        FtpMode_Other,
        SetFtpMode_Fail,
        GetFtpStatus_Fail2,
        FtpMode_NotWarping,
        Load_Fail,
        Download_Error,
        DecompError,
        FileRead_Error,
        Extract_Error,
        FileConvert_Error,
        GetWarpMapPreview_Fail,
        SetWarpMapPreview_Fail,
        SetEsmModeOn_Fail,
        SetEsmModeOff_Fail,
    }

    public enum WarpMapPreviewResult
    {
        Success,
        IPAddress_Invalid,
        GetModelInfo_Fail,
        Resolution_Unmatch,
        GetPowerStatus_Fail,
        PowerStatus_NotOn,
        GetWarpingMode_Fail,
        SetWarpingMode_Fail,
        GetGeoMetricMode_Fail,
        SetGeoMetricMode_Fail,
        GetWarpMapPreview_Fail,
        SetWarpMapPreview_Fail,
        Upload_Fail,
        WarpMapTransferUpdate_Fail,
    }

    /// <summary>
    /// Result of selecting a warp map or blending mode. The blending-mode completion handler shows
    /// a message only for IPAddress_Invalid, GetPowerStatus_Fail, PowerStatus_NotOn and
    /// SetWarpingMode_Fail, so both Success values and the other failures pass without a message
    /// there.
    /// </summary>
    public enum WarpMapSelectResult
    {
        Success,
        Success2,
        IPAddress_Invalid,
        GetPowerStatus_Fail,
        PowerStatus_NotOn,
        SetWarpingMode_Fail,
        GetGeoMetricMode_Fail,
        SetGeoMetricMode_Fail,
        SetWarpMapPreview_Fail,
    }
}
