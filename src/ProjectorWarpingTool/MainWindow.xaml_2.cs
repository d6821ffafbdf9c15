/*
 * Handles the end of two background FTP jobs on the main window: loading a warp/blend map from the
 * projector and sending a warp map to it. Each handler re-enables the window, closes the progress
 * dialog, clears m_ftpRunningFlg and turns the worker's result enum into a localized message box.
 * The handlers share the preview-mode state: bPreviewMode, the pjCommand socket and pjTimer. After
 * a load, ClearPreviewModeStatus ends preview for success and for several file errors. After a
 * successful send that the user confirms, commands go over a socket to switch the projector's
 * warping and geometric modes, and then ChangeWarpingMode is called. After any completion without
 * an error, both handlers refresh the view of world and may restart pjTimer while preview mode is
 * still on.
 */
using System.Linq.Expressions;


using System.Xml.Serialization;

using WarpMapMaker2;

using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Threading;


using System.Net.Sockets;

using ProjectorCommon;


namespace ProjectorWarpingTool
{
    public partial class MainWindow : Window
    {
        // event handler is called when async processing is finished.  RunWorkerCompletedEvent event.
        private void ftp_RunWorkerCompleted_LoadBlend3(object sender, RunWorkerCompletedEventArgs e)
        {
            // These two steps run for every outcome, errors included, and they sit before the
            // early return. That order means the window is never left disabled and the progress
            // dialog never stays open.
            this.IsEnabled = true;
            sendingMsg.Close();

            // When the DoWork handler threw, reading e.Result would throw as well. So the handler
            // only clears the running flag and leaves, with no message, no view refresh and no
            // timer restart.
            if (e.Error != null)
            {
                // context : unhandled exception processing request.
                m_ftpRunningFlg = false;
                return;
            }

            // task is cancelled case...
            if (e.Cancelled == true)
            {
                m_ftpRunningFlg = false;
            }

            // task completed
            m_ftpRunningFlg = false;

            // send completion processing.
            string msg = "";
            // The worker hands back its outcome boxed as a WarpMapLoadResult, and this cast
            // unboxes it. The same value is cast again further down for the preview checks.
            ProjectorCommon.WarpMapLoadResult rtn = (ProjectorCommon.WarpMapLoadResult)e.Result;
            switch (rtn)
            {
                // On Success the geometric forward conversion step runs first. The completion box
                // appears only when ShowLoadGeoForward returns true, so a false return ends the
                // case silently.
                case ProjectorCommon.WarpMapLoadResult.Success:
                    // Subtask Meds00 load geometric forward conversion ------>
                    if (ShowLoadGeoForward())
                    {
                          CustomMsgBox.Show(this, Properties.Resources.Message19c, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }

                    // Subtask Meds00 load geometric forward conversion <------
                    break;
                // The power-status checks show standalone messages. They use the same resource
                // strings as the matching cases in the send handler.
                case ProjectorCommon.WarpMapLoadResult.GetPowerStatus_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message32, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                case ProjectorCommon.WarpMapLoadResult.PowerStatus_NotOn:
                    CustomMsgBox.Show(this, Properties.Resources.Message33, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                // Add GetModelInfo Start ---------------------->
                case ProjectorCommon.WarpMapLoadResult.IPAddress_Invalid:
                    CustomMsgBox.Show(this, Properties.Resources.Message10, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                // Add GetModelInfo End <----------------------
                case ProjectorCommon.WarpMapLoadResult.GetLastSendMap_Fail:
                    // Failures in the checks before the transfer join the general load-failure
                    // text and a reason in brackets on a second line. For example,
                    // GetLastSendMap_Fail gives "Message28c\n(Message20)".
                    msg = Properties.Resources.Message28c + "\n(" + Properties.Resources.Message20 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                case ProjectorCommon.WarpMapLoadResult.LastSendMap_None:
                    msg = Properties.Resources.Message28c + "\n(" + Properties.Resources.Message21 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                case ProjectorCommon.WarpMapLoadResult.LastSendMap_Blending:
                    msg = Properties.Resources.Message28c + "\n(" + Properties.Resources.Message24 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                // GetFtpStatus_Fail and GetFtpStatus_Fail2 show the same reason text, Message11.
                // The box alone does not tell the user which check failed.
                case ProjectorCommon.WarpMapLoadResult.GetFtpStatus_Fail:
                    msg = Properties.Resources.Message28c + "\n(" + Properties.Resources.Message11 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                case ProjectorCommon.WarpMapLoadResult.FtpMode_Other:
                    msg = Properties.Resources.Message28c + "\n(" + Properties.Resources.Message12 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                case ProjectorCommon.WarpMapLoadResult.SetFtpMode_Fail:
                    msg = Properties.Resources.Message28c + "\n(" + Properties.Resources.Message13 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                case ProjectorCommon.WarpMapLoadResult.GetFtpStatus_Fail2:
                    msg = Properties.Resources.Message28c + "\n(" + Properties.Resources.Message11 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                case ProjectorCommon.WarpMapLoadResult.FtpMode_NotWarping:
                    msg = Properties.Resources.Message28c + "\n(" + Properties.Resources.Message25c + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                // Download_Error shows only the general failure text, with no reason line.
                case ProjectorCommon.WarpMapLoadResult.Download_Error:
                    CustomMsgBox.Show(this, Properties.Resources.Message28c, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                // The remaining load failures each have their own standalone message and the hand
                // icon.
                case ProjectorCommon.WarpMapLoadResult.GetModelInfo_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message53_1, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                case ProjectorCommon.WarpMapLoadResult.Load_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message62c, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                case ProjectorCommon.WarpMapLoadResult.GetWarpMapPreview_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message57, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                case ProjectorCommon.WarpMapLoadResult.SetWarpMapPreview_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message47, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                // Results not listed above show no message here. DecompError, FileRead_Error,
                // Extract_Error and FileConvert_Error are among them, yet they still end preview
                // mode below.
                default:
                    break;
            }
            // Mod2.8 プレビューモードOFF ----->
            WarpMapLoadResult resultLoad = (WarpMapLoadResult)e.Result;
            // Preview mode is ended for Success and for the download and file errors listed here.
            // For the other results, such as GetPowerStatus_Fail, the preview flag is left as it
            // was, and the timer restart further down can apply.
            if (resultLoad == WarpMapLoadResult.Success
                || resultLoad == WarpMapLoadResult.Download_Error
                || resultLoad == WarpMapLoadResult.Load_Fail
                || resultLoad == WarpMapLoadResult.DecompError
                || resultLoad == WarpMapLoadResult.FileRead_Error
                || resultLoad == WarpMapLoadResult.Extract_Error
                || resultLoad == WarpMapLoadResult.FileConvert_Error)
            {
                // This clears preview only when a preview socket exists. If bPreviewMode is true
                // but the socket is null, the flag stays true.
                ClearPreviewModeStatus();
            }

            // Mod2.8 プレビューモードOFF <-----

            RefreshView(world);

            //Add Ver2.0.0.0 -----------
            if (bPreviewMode == true && (WarpMapLoadResult)e.Result != WarpMapLoadResult.Success)
            {
                // The timer is restarted only while preview mode is still on and the load did not
                // succeed. Example: GetPowerStatus_Fail with preview on skips the clearing above,
                // so a stopped pjTimer is started here. A timer that is already running is left
                // alone.
                if (pjTimer.IsEnabled != true)
                {
                    pjTimer.Start();
                }
            }
            //Add Ver2.0.0.0 ***********

        }
        //Add Ver2.0.0.0 ----->
        private void ClearPreviewModeStatus()
        {
            // All three conditions must hold: the preview flag, a command object and a non-null
            // socket. Otherwise the method changes nothing.
            if (bPreviewMode == true && pjCommand != null && pjCommand.getSocket() != null)
            {
                // The timer is stopped before the flag is cleared and the socket closed. The
                // pjCommand field itself is not set to null here.
                pjTimer.Stop();
                bPreviewMode = false;

                pjCommand.CloseSocket();
            }
        }
        //Add Ver2.0.0.0 <-----

        // event handler is called when async processing is finished.  RunWorkerCompletedEvent event.

        private void ftp_RunWorkerCompleted_SendWarp1(object sender, RunWorkerCompletedEventArgs e)
        {
            // As in the load handler, the window and progress dialog are restored before any early
            // return.
            this.IsEnabled = true;
            sendingMsg.Close();

            // A thrown DoWork error ends the handler here, before e.Result is read. The projector
            // mode is not touched and the timer is not restarted.
            if (e.Error != null)
            {
                // context : unhandled exception processing request.
                m_ftpRunningFlg = false;

                return;
            }

            // task is cancelled case...
            if (e.Cancelled == true)
            {
                m_ftpRunningFlg = false;
            }

            // task completed
            m_ftpRunningFlg = false;

            // send completion processing.
            string msg = "";
            // The worker's outcome arrives boxed as a WarpMapSendResult and selects the message
            // shown.
            switch ((ProjectorCommon.WarpMapSendResult)e.Result)
            {
                // On Success the user is asked a Yes/No question built from two resource strings
                // joined by a newline. Only Yes starts the mode switch; No leaves the projector as
                // it is.
                case ProjectorCommon.WarpMapSendResult.Success: // ----->
                    msg = Properties.Resources.Message29_1 + "\n" + Properties.Resources.Message29_2;
                    if (CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.YesNo,
                        MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        //Add for Ver.2.0.0.0 ----->
                        eOperationResultType result;
                        // status is filled in through ref by OperationGet, and geomType is read
                        // from m_pjModelInfo before it is tested.
                        ushort status = 0;
                        int geomType = 0;
                        // If a preview session already holds a socket, that connection is reused.
                        // Otherwise the else branch opens a separate one. Both branches send the
                        // same command sequence.
                        if (bPreviewMode == true && pjCommand != null && pjCommand.getSocket() != null)
                        {

                            status = (ushort)0;
                            // This reads the projector's current geometric mode into status. If
                            // the read fails, no set command is sent, and the failed result leads
                            // to the error box below.
                            result = pjCommand.OperationGet(eOperationId.GeometricMode, ref status);
                            if (result == eOperationResultType.Success)
                            {
                                // The value 4 is the same mode value that the else branch sets,
                                // marked Temporary. Trace for geomType 0: Preview 0, then
                                // WarpingMode 0, then WarpingMode 1, then ChangeWarpingMode.
                                if (status == (ushort)4)//TemporaryModeの時
                                {
                                    result = pjCommand.OperationSet(eOperationId.Preview, 0);
                                    if (result == eOperationResultType.Success)
                                    {
                                        // Only geomType 0 or -1 sends WarpingMode 0. Any other
                                        // value, not just 1, skips that command; result then still
                                        // holds the Preview command's success, so WarpingMode 1
                                        // follows directly.
                                        geomType = m_pjModelInfo.getGeometricType();
                                        //VBタイプは別コマンド
                                        if (geomType == 0 || geomType == -1)
                                        {
                                            result = pjCommand.OperationSet(eOperationId.WarpingMode, 0);

                                        }
                                        else if (geomType == 1)//WUなどは無視
                                        {

                                        }
                                        // Each command runs only if the one before it succeeded.
                                        // The first failure stops the chain, and its code stays in
                                        // result.
                                        if (result == eOperationResultType.Success)
                                        {
                                            result = pjCommand.OperationSet(eOperationId.WarpingMode, 1);
                                            if (result == eOperationResultType.Success)
                                            {
                                                // ChangeWarpingMode is called only after the
                                                // projector has accepted every command in the chain.
                                                this.ChangeWarpingMode();
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // For any other current mode the order is reversed: warping
                                    // mode is enabled first, and then geometric mode is set to 4.
                                    result = pjCommand.OperationSet(eOperationId.WarpingMode, 1);
                                    if (result == eOperationResultType.Success)
                                    {
                                        result = pjCommand.OperationSet(eOperationId.GeometricMode, 4);//Temporary
                                        if (result == eOperationResultType.Success)
                                        {
                                            this.ChangeWarpingMode();
                                        }
                                    }
                                }
                            }

                            // Whether the sequence succeeded or not, preview mode ends and its
                            // socket is closed. So for this path the timer restart at the end of
                            // the method does not fire.
                            pjTimer.Stop();
                            bPreviewMode = false;

                            pjCommand.CloseSocket();

                            // One Message52 box covers any failed step, including a failed initial
                            // read of the geometric mode.
                            if (result != eOperationResultType.Success)
                            {
                                CustomMsgBox.Show(this, Properties.Resources.Message52, Properties.Resources.MainWindow_Title,
                                                                    MessageBoxButton.OK, MessageBoxImage.Hand);

                            }
                        }
                        else
                        {
                            // With no preview socket, a local PJCommand is built for the model's
                            // IP address and port 9720. It is used only for this sequence, so the
                            // pjCommand field and the preview state are not changed.
                            ProjectorCommon.PJCommand pjCommand = new ProjectorCommon.PJCommand(m_pjModelInfo.getIPaddress(), (int)9720);
                            // If OpenSocket returns false, no commands are sent, and Message52 is
                            // shown directly.
                            bool connection = pjCommand.OpenSocket();

                            if (connection == true)
                            {
                                status = (ushort)0;
                                // The command sequence here matches the preview branch step for
                                // step, with the same status checks and success chaining.
                                result = pjCommand.OperationGet(eOperationId.GeometricMode, ref status);
                                if (result == eOperationResultType.Success)
                                {
                                    if (status == (ushort)4)//TemporaryModeの時
                                    {
                                        // From the temporary mode, preview is switched off before
                                        // warping mode is reset. The reset is the off-then-on pair
                                        // for geomType 0 or -1, or only the on command for other
                                        // types.
                                        result = pjCommand.OperationSet(eOperationId.Preview, 0);
                                        if (result == eOperationResultType.Success)
                                        {
                                            geomType = m_pjModelInfo.getGeometricType();
                                            //VBタイプは別コマンド
                                            if (geomType == 0 || geomType == -1)
                                            {
                                                result = pjCommand.OperationSet(eOperationId.WarpingMode, 0);

                                            }
                                            else if (geomType == 1)//WUなどは無視
                                            {

                                            }
                                            if (result == eOperationResultType.Success)
                                            {
                                                result = pjCommand.OperationSet(eOperationId.WarpingMode, 1);
                                                if (result == eOperationResultType.Success)
                                                {
                                                    this.ChangeWarpingMode();
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // From any other mode, warping mode is enabled before the
                                        // temporary geometric mode is set.
                                        result = pjCommand.OperationSet(eOperationId.WarpingMode, 1);
                                        if (result == eOperationResultType.Success)
                                        {
                                            result = pjCommand.OperationSet(eOperationId.GeometricMode, 4);//Temporary
                                            if (result == eOperationResultType.Success)
                                            {
                                                this.ChangeWarpingMode();

                                            }
                                        }
                                    }
                                }


                                // The local connection is closed after the sequence, whatever the
                                // result.
                                pjCommand.CloseSocket();


                                // A failed command on this connection shows the same message as a
                                // failed connection.
                                if (result != eOperationResultType.Success)
                                {
                                    CustomMsgBox.Show(this, Properties.Resources.Message52, Properties.Resources.MainWindow_Title,
                                                                        MessageBoxButton.OK, MessageBoxImage.Hand);

                                }
                            }
                            else
                            {
                                // A failed connection gives the same Message52 box as a failed
                                // command, so the user sees one message for both.
                                CustomMsgBox.Show(this, Properties.Resources.Message52, Properties.Resources.MainWindow_Title,
                                                                    MessageBoxButton.OK, MessageBoxImage.Hand);

                            }
                        }
                    }
                    break;
                // Add GetModelInfo Start ---------------------->
                case ProjectorCommon.WarpMapSendResult.IPAddress_Invalid:
                    // These results show standalone messages and match the load handler's wording
                    // for the same conditions.
                    CustomMsgBox.Show(this, Properties.Resources.Message10, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                // Add GetModelInfo End <----------------------
                case ProjectorCommon.WarpMapSendResult.GetPowerStatus_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message32, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                case ProjectorCommon.WarpMapSendResult.PowerStatus_NotOn:
                    CustomMsgBox.Show(this, Properties.Resources.Message33, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                case ProjectorCommon.WarpMapSendResult.GetWarpMapTransferMode_Fail:
                    // Failures in the checks before the upload join the general send-failure text
                    // Message37 and a reason in brackets. For example, WarpMapTransferMode_NotOff
                    // gives "Message37\n(Message35)".
                    msg = Properties.Resources.Message37 + "\n(" + Properties.Resources.Message34 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                case ProjectorCommon.WarpMapSendResult.WarpMapTransferMode_NotOff:
                    msg = Properties.Resources.Message37 + "\n(" + Properties.Resources.Message35 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                case ProjectorCommon.WarpMapSendResult.SetWarpMapTransferMode_Fail:
                    msg = Properties.Resources.Message37 + "\n(" + Properties.Resources.Message36 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                // GetFtpStatus_Fail and GetFtpStatus_Fail2 both show reason Message11, as they do
                // in the load handler.
                case ProjectorCommon.WarpMapSendResult.GetFtpStatus_Fail:
                    msg = Properties.Resources.Message37 + "\n(" + Properties.Resources.Message11 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                case ProjectorCommon.WarpMapSendResult.FtpMode_NotOff:
                    msg = Properties.Resources.Message37 + "\n(" + Properties.Resources.Message12 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                case ProjectorCommon.WarpMapSendResult.SetFtpMode_Fail:
                    msg = Properties.Resources.Message37 + "\n(" + Properties.Resources.Message13 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                case ProjectorCommon.WarpMapSendResult.GetFtpStatus_Fail2:
                    msg = Properties.Resources.Message37 + "\n(" + Properties.Resources.Message11 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                // The send path uses Message25 as the reason here, while the load path uses
                // Message25c.
                case ProjectorCommon.WarpMapSendResult.FtpMode_NotWarping:
                    msg = Properties.Resources.Message37 + "\n(" + Properties.Resources.Message25 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                // Upload_Error shows only the general send-failure text, with no reason line.
                case ProjectorCommon.WarpMapSendResult.Upload_Error:
                    CustomMsgBox.Show(this, Properties.Resources.Message37, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                // The transfer-enable and transfer-update checks use the same combined format,
                // with Message40 to Message42 as reasons.
                case ProjectorCommon.WarpMapSendResult.GetWarpMapTransferEnable_Fail:
                    msg = Properties.Resources.Message37 + "\n(" + Properties.Resources.Message40 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                case ProjectorCommon.WarpMapSendResult.WarpMapTransferEnable_NotEnable:
                    msg = Properties.Resources.Message37 + "\n(" + Properties.Resources.Message41 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                case ProjectorCommon.WarpMapSendResult.WarpMapTransferUpdate_Fail:
                    msg = Properties.Resources.Message37 + "\n(" + Properties.Resources.Message42 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                case ProjectorCommon.WarpMapSendResult.GetModelInfo_Fail:
                    // GetModelInfo_Fail shows the same standalone message as in the load handler.
                    CustomMsgBox.Show(this, Properties.Resources.Message53_1, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                // Results not listed show no message, but they still reach the view refresh and
                // the timer check below.
                default:
                    break;
            }

//Add Ver2.0.0.0 ----->
        RefreshView(world);
            // Unlike the load handler, the restart here does not depend on the result. It happens
            // whenever bPreviewMode is still true: for example, any failure, a Success answered
            // No, or a Yes handled through the separate-connection branch while the flag was set.
            if (bPreviewMode == true)
            {
                if (pjTimer.IsEnabled != true)
                {
                    // The timer is started only when it is stopped, so a running timer is left
                    // alone.
                    pjTimer.Start();
                }
            }
  //Add Ver2.0.0.0 <-----
        }
    }
}
