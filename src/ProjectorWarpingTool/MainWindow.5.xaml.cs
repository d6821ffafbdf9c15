/*
 * Finishes four background FTP load operations for the main window: two load a warp map and two
 * load blend data. Each handler first restores the window: it re-enables input, closes the sending
 * dialog and clears m_ftpRunningFlg. It then casts e.Result to ProjectorCommon.WarpMapLoadResult
 * and maps that value to a message box. On success, the warp handlers call ShowLoadWarpMap and the
 * blend handlers call ShowLoadGeoForward, and each confirms only when that call returns true. All
 * four then redraw through RefreshView(world) and restart pjTimer in preview mode after a
 * non-success result; the blend handlers also call ClearPreviewModeStatus for a chosen set of
 * results before that step.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using WarpMapMaker2;
using System.Xml.Serialization;

namespace ProjectorWarpingTool
{
    public partial class MainWindow
    {
        //****************************** ftp load ****************************
        private void ftp_RunWorkerCompleted_LoadWarp2(object sender, RunWorkerCompletedEventArgs e)
        {
            // Completion handler for the first warp-map load, which uses Message18 for success and
            // Message27 as the composite error header. Input is re-enabled before the error check,
            // so the window is never left disabled on any path out of this handler.
            IsEnabled = true;
            // The sending dialog is closed on every path, including the early error return, and
            // always before any result message box is shown.
            sendingMsg.Close();

            // When the worker threw, e.Result must not be read, because
            // RunWorkerCompletedEventArgs.Result rethrows the stored error. The handler therefore
            // returns after clearing the flag, with no message, no RefreshView and no timer
            // restart.
            if (e.Error != null)
            {
                m_ftpRunningFlg = false;
                return;
            }
            if (e.Cancelled)
            {
                m_ftpRunningFlg = false;
            }
            // This clears the flag for every outcome that gets this far, cancelled or not, so
            // m_ftpRunningFlg is false on every exit from the handler.
            m_ftpRunningFlg = false;

            // cp holds composite text only for the cases that join a header with a detail; the
            // other cases pass a resource string directly.
            string cp = "";
            // The worker must store a boxed WarpMapLoadResult in e.Result, since unboxing any
            // other type, or null, throws here. A result with no case below shows no message but
            // still reaches RefreshView.
            switch ((ProjectorCommon.WarpMapLoadResult)e.Result)
            {
                case ProjectorCommon.WarpMapLoadResult.Success:
                    // Message18 is shown only when ShowLoadWarpMap returns true; a false return
                    // shows nothing here.
                    if (ShowLoadWarpMap())
                        CustomMsgBox.Show(this, Properties.Resources.Message18, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Information);

                    break;

                // Power, address and model-info failures use one standalone message each, shared
                // by all four handlers, without the load-failure header.
                case ProjectorCommon.WarpMapLoadResult.GetPowerStatus_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message32, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.PowerStatus_NotOn:
                    CustomMsgBox.Show(this, Properties.Resources.Message33, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.IPAddress_Invalid:
                    CustomMsgBox.Show(this, Properties.Resources.Message10, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.GetLastSendMap_Fail:
                    // Composite text is the header Message27, a newline, then the detail in
                    // parentheses. For example, header H and detail D give "H\n(D)", which appears
                    // as two lines.
                    cp = Properties.Resources.Message27 + "\n(" + Properties.Resources.Message20 + ")";
                    CustomMsgBox.Show(this, cp, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.LastSendMap_None:
                    cp = Properties.Resources.Message27 + "\n(" + Properties.Resources.Message21 + ")";
                    CustomMsgBox.Show(this, cp, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.LastSendMap_Blending:
                    cp = Properties.Resources.Message27 + "\n(" + Properties.Resources.Message23 + ")";
                    CustomMsgBox.Show(this, cp, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.GetFtpStatus_Fail:
                    cp = Properties.Resources.Message27 + "\n(" + Properties.Resources.Message11 + ")";
                    CustomMsgBox.Show(this, cp, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.FtpMode_Other:
                    cp = Properties.Resources.Message27 + "\n(" + Properties.Resources.Message12 + ")";
                    CustomMsgBox.Show(this, cp, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.SetFtpMode_Fail:
                    cp = Properties.Resources.Message27 + "\n(" + Properties.Resources.Message13 + ")";
                    CustomMsgBox.Show(this, cp, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                // GetFtpStatus_Fail and GetFtpStatus_Fail2 both use Message11 as the detail, so
                // the two cases produce the same dialog text.
                case ProjectorCommon.WarpMapLoadResult.GetFtpStatus_Fail2:
                    cp = Properties.Resources.Message27 + "\n(" + Properties.Resources.Message11 + ")";
                    CustomMsgBox.Show(this, cp, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.FtpMode_NotWarping:
                    cp = Properties.Resources.Message27 + "\n(" + Properties.Resources.Message25 + ")";
                    CustomMsgBox.Show(this, cp, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                // A download error shows the header on its own, with no parenthesized detail.
                case ProjectorCommon.WarpMapLoadResult.Download_Error:
                    CustomMsgBox.Show(this, Properties.Resources.Message27, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.GetModelInfo_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message53_1, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                // Load_Fail has its own message, Message61, instead of the composite header form.
                case ProjectorCommon.WarpMapLoadResult.Load_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message61, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

            }
            // Runs for every non-error completion, including success and results that have no case
            // above.
            RefreshView(world);

            // Preview polling resumes only when the load did not succeed; on success pjTimer is
            // left as it is. The IsEnabled check keeps an already running timer from being started
            // again.
            if (bPreviewMode && ((ProjectorCommon.WarpMapLoadResult)e.Result) != ProjectorCommon.WarpMapLoadResult.Success)
            {
                if (!pjTimer.IsEnabled)
                    pjTimer.Start();
            }
        }

        //****************************** ftp load ****************************
        private void ftp_RunWorkerCompleted_LoadWarp3(object sender, RunWorkerCompletedEventArgs e)
        {
            // Completion handler for the second warp-map load, with the same flow as the handler
            // above but other texts: Message19 on success, Message28 as the header, Message24 for
            // the blending detail and Message62 for Load_Fail.
            IsEnabled = true;
            sendingMsg.Close();

            // The error path leaves without touching e.Result, the view or pjTimer; only the
            // window, the dialog and the flag are restored.
            if (e.Error != null)
            {
                m_ftpRunningFlg = false;
                return;
            }
            if (e.Cancelled)
            {
                m_ftpRunningFlg = false;
            }
            m_ftpRunningFlg = false;

            string cp = "";
            // Values not listed here, such as the preview results that the blend handlers report,
            // fall through with no message.
            switch ((ProjectorCommon.WarpMapLoadResult)e.Result)
            {
                case ProjectorCommon.WarpMapLoadResult.Success:
                    // ShowLoadWarpMap displays the loaded map, and its false return suppresses
                    // Message19.
                    if (ShowLoadWarpMap())
                        CustomMsgBox.Show(this, Properties.Resources.Message19, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Information);

                    break;

                case ProjectorCommon.WarpMapLoadResult.GetPowerStatus_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message32, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.PowerStatus_NotOn:
                    CustomMsgBox.Show(this, Properties.Resources.Message33, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.IPAddress_Invalid:
                    CustomMsgBox.Show(this, Properties.Resources.Message10, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.GetLastSendMap_Fail:
                    // Same composite form as before, giving "Message28\n(detail)" with Message20
                    // as the detail.
                    cp = Properties.Resources.Message28 + "\n(" + Properties.Resources.Message20 + ")";
                    CustomMsgBox.Show(this, cp, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.LastSendMap_None:
                    cp = Properties.Resources.Message28 + "\n(" + Properties.Resources.Message21 + ")";
                    CustomMsgBox.Show(this, cp, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.LastSendMap_Blending:
                    // The blending detail differs per handler: Message24 here, Message23 in the
                    // first warp and second blend handlers, and Message22 in the first blend
                    // handler.
                    cp = Properties.Resources.Message28 + "\n(" + Properties.Resources.Message24 + ")";
                    CustomMsgBox.Show(this, cp, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.GetFtpStatus_Fail:
                    cp = Properties.Resources.Message28 + "\n(" + Properties.Resources.Message11 + ")";
                    CustomMsgBox.Show(this, cp, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.FtpMode_Other:
                    cp = Properties.Resources.Message28 + "\n(" + Properties.Resources.Message12 + ")";
                    CustomMsgBox.Show(this, cp, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.SetFtpMode_Fail:
                    cp = Properties.Resources.Message28 + "\n(" + Properties.Resources.Message13 + ")";
                    CustomMsgBox.Show(this, cp, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.GetFtpStatus_Fail2:
                    cp = Properties.Resources.Message28 + "\n(" + Properties.Resources.Message11 + ")";
                    CustomMsgBox.Show(this, cp, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.FtpMode_NotWarping:
                    cp = Properties.Resources.Message28 + "\n(" + Properties.Resources.Message25 + ")";
                    CustomMsgBox.Show(this, cp, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                // The download failure uses the header alone.
                case ProjectorCommon.WarpMapLoadResult.Download_Error:
                    CustomMsgBox.Show(this, Properties.Resources.Message28, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.GetModelInfo_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message53_1, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.Load_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message62, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
            }

            // Redraws world after any handled or unhandled non-error result.
            RefreshView(world);

            // Restarts pjTimer in preview mode unless the load succeeded, and only if the timer is
            // not already enabled.
            if (bPreviewMode && ((ProjectorCommon.WarpMapLoadResult)e.Result) != ProjectorCommon.WarpMapLoadResult.Success)
            {
                if (!pjTimer.IsEnabled)
                    pjTimer.Start();
            }
        }

        //****************************** ftp load ****************************
        private void ftp_RunWorkerCompleted_LoadBlend1(object sender, RunWorkerCompletedEventArgs e)
        {
            // Completion handler for the first blend load. On success it calls ShowLoadGeoForward
            // and shows Message19a. Composite errors use the header Message26 and the blending
            // detail Message22, Load_Fail maps to Message60, and two preview results get their own
            // messages.
            IsEnabled = true;
            sendingMsg.Close();

            // As in the other handlers, the error path returns before e.Result is read, so preview
            // status is not cleared for a worker that threw.
            if (e.Error != null)
            {
                m_ftpRunningFlg = false;
                return;
            }
            if (e.Cancelled)
            {
                m_ftpRunningFlg = false;
            }
            m_ftpRunningFlg = false;

            string cp = "";
            // The result is unboxed once into loadResult and used by both the switch and the
            // preview-status test below.
            ProjectorCommon.WarpMapLoadResult loadResult = (ProjectorCommon.WarpMapLoadResult)e.Result;
            switch (loadResult)
            {
                case ProjectorCommon.WarpMapLoadResult.Success:
                    // The confirmation appears only when ShowLoadGeoForward returns true.
                    if (ShowLoadGeoForward())
                        CustomMsgBox.Show(this, Properties.Resources.Message19a, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Information);

                    break;

                case ProjectorCommon.WarpMapLoadResult.GetPowerStatus_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message32, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.PowerStatus_NotOn:
                    CustomMsgBox.Show(this, Properties.Resources.Message33, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.IPAddress_Invalid:
                    CustomMsgBox.Show(this, Properties.Resources.Message10, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.GetLastSendMap_Fail:
                    // Composite text becomes "Message26\n(Message20)" when the last sent map could
                    // not be fetched.
                    cp = Properties.Resources.Message26 + "\n(" + Properties.Resources.Message20 + ")";
                    CustomMsgBox.Show(this, cp, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.LastSendMap_None:
                    cp = Properties.Resources.Message26 + "\n(" + Properties.Resources.Message21 + ")";
                    CustomMsgBox.Show(this, cp, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.LastSendMap_Blending:
                    cp = Properties.Resources.Message26 + "\n(" + Properties.Resources.Message22 + ")";
                    CustomMsgBox.Show(this, cp, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.GetFtpStatus_Fail:
                    cp = Properties.Resources.Message26 + "\n(" + Properties.Resources.Message11 + ")";
                    CustomMsgBox.Show(this, cp, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.FtpMode_Other:
                    cp = Properties.Resources.Message26 + "\n(" + Properties.Resources.Message12 + ")";
                    CustomMsgBox.Show(this, cp, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.SetFtpMode_Fail:
                    cp = Properties.Resources.Message26 + "\n(" + Properties.Resources.Message13 + ")";
                    CustomMsgBox.Show(this, cp, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.GetFtpStatus_Fail2:
                    cp = Properties.Resources.Message26 + "\n(" + Properties.Resources.Message11 + ")";
                    CustomMsgBox.Show(this, cp, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.FtpMode_NotWarping:
                    cp = Properties.Resources.Message26 + "\n(" + Properties.Resources.Message25 + ")";
                    CustomMsgBox.Show(this, cp, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.Download_Error:
                    // The download failure shows Message26 alone, with no detail line.
                    CustomMsgBox.Show(this, Properties.Resources.Message26, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.GetModelInfo_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message53_1, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.Load_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message60, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                // Preview failures: GetWarpMapPreview_Fail shows Message57 and
                // SetWarpMapPreview_Fail shows Message47, both without the header.
                case ProjectorCommon.WarpMapLoadResult.GetWarpMapPreview_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message57, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.SetWarpMapPreview_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message47, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
            }

            // Reads the same e.Result again. The switch does not change loadResult, so the value
            // is identical.
            loadResult = (ProjectorCommon.WarpMapLoadResult)e.Result;
            // Preview status is cleared on success, on SetEsmModeOff_Fail, and on every value
            // whose numeric position lies from GetWarpMapPreview_Fail through SetEsmModeOn_Fail
            // inclusive. The range depends on the declaration order of WarpMapLoadResult, so a
            // member added or moved between those bounds joins or leaves this set. Results outside
            // the set leave preview status as it was.
            if (loadResult == ProjectorCommon.WarpMapLoadResult.Success
                || loadResult == ProjectorCommon.WarpMapLoadResult.SetEsmModeOff_Fail
                || (loadResult >= ProjectorCommon.WarpMapLoadResult.GetWarpMapPreview_Fail && loadResult <= ProjectorCommon.WarpMapLoadResult.SetEsmModeOn_Fail))
            {
                // Called before the bPreviewMode test below, so that test sees any change this
                // call makes to preview state.
                ClearPreviewModeStatus();
            }

            // Redraws world whatever the result was, once the error path has been passed.
            RefreshView(world);

            // pjTimer restarts only for a non-success result while bPreviewMode is still set after
            // the clearing step above.
            if (bPreviewMode && ((ProjectorCommon.WarpMapLoadResult)e.Result) != ProjectorCommon.WarpMapLoadResult.Success)
            {
                if (!pjTimer.IsEnabled)
                    pjTimer.Start();
            }


        }

        //****************************** ftp load ****************************
        private void ftp_RunWorkerCompleted_LoadBlend2(object sender, RunWorkerCompletedEventArgs e)
        {
            // Completion handler for the second blend load. It shares the preview handling of the
            // handler above, but its texts match the first warp handler: Message19b on success,
            // header Message27, blending detail Message23 and Load_Fail Message61.
            IsEnabled = true;
            sendingMsg.Close();

            // The worker threw, so the handler returns before reading e.Result; preview status,
            // the view and pjTimer are left untouched.
            if (e.Error != null)
            {
                m_ftpRunningFlg = false;
                return;
            }
            if (e.Cancelled)
            {
                m_ftpRunningFlg = false;
            }
            // Every path that reaches the switch has m_ftpRunningFlg cleared.
            m_ftpRunningFlg = false;

            string cp = "";
            // The unboxing cast requires a WarpMapLoadResult in e.Result.
            ProjectorCommon.WarpMapLoadResult loadResult = (ProjectorCommon.WarpMapLoadResult)e.Result;
            switch (loadResult)
            {
                case ProjectorCommon.WarpMapLoadResult.Success:
                    // A false return from ShowLoadGeoForward suppresses Message19b.
                    if (ShowLoadGeoForward())
                        CustomMsgBox.Show(this, Properties.Resources.Message19b, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Information);

                    break;

                case ProjectorCommon.WarpMapLoadResult.GetPowerStatus_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message32, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.PowerStatus_NotOn:
                    CustomMsgBox.Show(this, Properties.Resources.Message33, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.IPAddress_Invalid:
                    CustomMsgBox.Show(this, Properties.Resources.Message10, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.GetLastSendMap_Fail:
                    // Composite example: the header Message27 followed on a new line by
                    // "(Message20)".
                    cp = Properties.Resources.Message27 + "\n(" + Properties.Resources.Message20 + ")";
                    CustomMsgBox.Show(this, cp, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.LastSendMap_None:
                    cp = Properties.Resources.Message27 + "\n(" + Properties.Resources.Message21 + ")";
                    CustomMsgBox.Show(this, cp, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.LastSendMap_Blending:
                    // The blending detail here is Message23, the same as in the first warp
                    // handler.
                    cp = Properties.Resources.Message27 + "\n(" + Properties.Resources.Message23 + ")";
                    CustomMsgBox.Show(this, cp, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.GetFtpStatus_Fail:
                    cp = Properties.Resources.Message27 + "\n(" + Properties.Resources.Message11 + ")";
                    CustomMsgBox.Show(this, cp, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.FtpMode_Other:
                    cp = Properties.Resources.Message27 + "\n(" + Properties.Resources.Message12 + ")";
                    CustomMsgBox.Show(this, cp, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.SetFtpMode_Fail:
                    cp = Properties.Resources.Message27 + "\n(" + Properties.Resources.Message13 + ")";
                    CustomMsgBox.Show(this, cp, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                // Reports the same text as GetFtpStatus_Fail, with Message11 as the detail.
                case ProjectorCommon.WarpMapLoadResult.GetFtpStatus_Fail2:
                    cp = Properties.Resources.Message27 + "\n(" + Properties.Resources.Message11 + ")";
                    CustomMsgBox.Show(this, cp, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.FtpMode_NotWarping:
                    cp = Properties.Resources.Message27 + "\n(" + Properties.Resources.Message25 + ")";
                    CustomMsgBox.Show(this, cp, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                // The header appears alone for a download error.
                case ProjectorCommon.WarpMapLoadResult.Download_Error:
                    CustomMsgBox.Show(this, Properties.Resources.Message27, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.GetModelInfo_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message53_1, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.Load_Fail:
                    // Load_Fail shows Message61 here, the same as the first warp handler.
                    CustomMsgBox.Show(this, Properties.Resources.Message61, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                // The two preview failures show Message57 and Message47 as standalone messages.
                case ProjectorCommon.WarpMapLoadResult.GetWarpMapPreview_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message57, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ProjectorCommon.WarpMapLoadResult.SetWarpMapPreview_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message47, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
            }

            // Re-reads the same value already held in loadResult.
            loadResult = (ProjectorCommon.WarpMapLoadResult)e.Result;
            // The same clearing set as the first blend handler: Success, SetEsmModeOff_Fail, and
            // the ordinal range from GetWarpMapPreview_Fail to SetEsmModeOn_Fail, which depends on
            // the enum's declaration order.
            if (loadResult == ProjectorCommon.WarpMapLoadResult.Success
                || loadResult == ProjectorCommon.WarpMapLoadResult.SetEsmModeOff_Fail
                || (loadResult >= ProjectorCommon.WarpMapLoadResult.GetWarpMapPreview_Fail && loadResult <= ProjectorCommon.WarpMapLoadResult.SetEsmModeOn_Fail))
            {
                // Runs before the bPreviewMode check, so the timer decision below uses the preview
                // state as it is after clearing.
                ClearPreviewModeStatus();
            }

            // Redraws world for every non-error result, including those with no message.
            RefreshView(world);

            // Resumes pjTimer after a failed load in preview mode, and starts it only if it is not
            // already running.
            if (bPreviewMode && ((ProjectorCommon.WarpMapLoadResult)e.Result) != ProjectorCommon.WarpMapLoadResult.Success)
            {
                if (!pjTimer.IsEnabled)
                    pjTimer.Start();
            }

        }


    }
}
