/*
 * Handles the end of the background warp-map transfers for two menu actions, one that projects the
 * map and one that saves it, through the RunWorkerCompleted event. Each handler re-enables the
 * window, closes the sending dialog and clears m_ftpRunningFlg. It then turns the
 * WarpMapSendResult carried in e.Result into either a follow-up question or an error box. On
 * success and a Yes answer it sends a chain of OperationGet/OperationSet calls to the projector
 * through PJCommand, in which each step runs only after the previous one returned Success; it
 * reuses the preview connection when preview mode has an open socket and otherwise opens a one-off
 * connection. Unless the worker raised an error, both handlers finish by calling
 * RefreshView(world) and restarting pjTimer if preview mode is still on; the two differ in the
 * prompt text, the error prefix, one detail message and the WarpingMode value sent (2 versus 3).
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Security.AccessControl;
using System.Windows.Threading;
using ProjectorCommon;

namespace ProjectorWarpingTool
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        #region メインメニュー「プロジェクタに投影する」選択時の送信エラー なんらかのメッセージ表示・GUI操作OFF ON処理
        /// <summary>
        /// Completion handler for the project-to-projector transfer; e.Result is expected to hold
        /// the WarpMapSendResult produced by the worker.
        /// </summary>
        private void ftp_RunWorkerCompleted_SendWarp2(object sender, RunWorkerCompletedEventArgs e)
        {
            // The window is re-enabled and the dialog closed before any branch is taken, so even
            // the early return on e.Error leaves the UI usable.
            this.IsEnabled = true;

            //送信中のダイアログを閉じる
            sendingMsg.Close();

            // When the worker threw, the exception is not reported: the flag is cleared and the
            // handler returns with no message box, no RefreshView and no restart of pjTimer.
            if (e.Error != null)
            {
                m_ftpRunningFlg = false;
                return;
            }
            if (e.Cancelled)
            {
                m_ftpRunningFlg = false;
            }

            // m_ftpRunningFlg is cleared on every path that gets past the error check, so the flag
            // no longer reads as a transfer in progress once the handler has run.
            m_ftpRunningFlg = false;


            // The cast unboxes the result set by the worker; a value with no case in the switch
            // below shows no message but still reaches RefreshView.
            WarpMapSendResult result = (WarpMapSendResult)e.Result;
            String strMsg = "";

            switch (result)
            {
                // Success shows a Yes/No question built from two message lines; only Yes sends the
                // projector commands below, and No leaves the projector untouched.
                case WarpMapSendResult.Success:
                    

                    strMsg = Properties.Resources.Message30_1 + "\n" + Properties.Resources.Message30_2;
                    MessageBoxResult resultF;
                    resultF = CustomMsgBox.Show(this, strMsg, Properties.Resources.MainWindow_Title, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (resultF == MessageBoxResult.Yes)
                    {
                        // The field pjCommand is reused only when preview mode is on and it still
                        // has a socket; otherwise the else branch opens its own connection.
                        if (bPreviewMode && pjCommand != null && pjCommand.getSocket() != null)
                        {
                            // Preview OFFを行う
                            ushort nowGeometricMode = 0;
                            // Reads the current GeometricMode first; if this read fails none of
                            // the set commands run, and opResult keeps the failure so the
                            // Message52 error appears below.
                            WarpMapMaker2.eOperationResultType opResult = pjCommand.OperationGet(WarpMapMaker2.eOperationId.GeometricMode, ref nowGeometricMode);
                            if (opResult == WarpMapMaker2.eOperationResultType.Success)
                            {
                                // Two orders of commands depending on the mode just read: when it
                                // is 4, preview is switched off and then the warping mode is
                                // changed; for any other value the warping mode is set first and
                                // GeometricMode is set to 4 afterwards.
                                if (nowGeometricMode == 4)
                                {
                                    // Preview is set to 0 before any warping-mode change; if it
                                    // fails, the remaining steps are skipped.
                                    opResult = pjCommand.OperationSet(WarpMapMaker2.eOperationId.Preview, (ushort)0x00);
                                    if (opResult == WarpMapMaker2.eOperationResultType.Success)
                                    {
                                        // For geometric type -1 or 0 an extra WarpingMode 0
                                        // command runs and its result replaces opResult; any other
                                        // type hits the empty default, leaving opResult at the
                                        // preview step's Success. Example: type 1 goes straight to
                                        // WarpingMode 2, while type 0 sends 0 and then 2.
                                        int warpingType = m_pjModelInfo.getGeometricType();
                                        switch (warpingType)
                                        {
                                            default:
                                                break;
                                            case -1:
                                            case 0:
                                                opResult = pjCommand.OperationSet(WarpMapMaker2.eOperationId.WarpingMode, (ushort)0x00);
                                                break;
                                        }
                                        // Continues only if the optional WarpingMode 0 step
                                        // succeeded or was skipped.
                                        if (opResult == WarpMapMaker2.eOperationResultType.Success)
                                        {
                                            // Warping Mode to Default
                                            opResult = pjCommand.OperationSet(WarpMapMaker2.eOperationId.WarpingMode, 2);
                                            // ChangeWarpingMode is reached only when every command
                                            // in this chain returned Success.
                                            if (opResult == WarpMapMaker2.eOperationResultType.Success)
                                            {
                                                ChangeWarpingMode();
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Warping Mode to Default
                                    opResult = pjCommand.OperationSet(WarpMapMaker2.eOperationId.WarpingMode, 2);
                                    // Order here is reversed relative to the branch above:
                                    // WarpingMode 2 is sent before GeometricMode 4, and
                                    // GeometricMode is sent only if the warping mode was accepted.
                                    if (opResult == WarpMapMaker2.eOperationResultType.Success)
                                    {
                                        opResult = pjCommand.OperationSet(WarpMapMaker2.eOperationId.GeometricMode, 4);
                                        if (opResult == WarpMapMaker2.eOperationResultType.Success)
                                        {
                                            ChangeWarpingMode();
                                        }
                                    }
                                }
                            }

                            // Whatever the commands returned, preview mode ends here: the timer
                            // stops, the flag drops and the shared socket is closed, so the timer
                            // restart at the end of the handler is skipped.
                            pjTimer.Stop();
                            bPreviewMode = false;

                            pjCommand.CloseSocket();

                            // opResult holds the result of the last command attempted, so a
                            // failure anywhere in the chain, including the first GeometricMode
                            // read, produces this single error box.
                            if (opResult != WarpMapMaker2.eOperationResultType.Success)
                            {
                                CustomMsgBox.Show(this, Properties.Resources.Message52, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                        else
                        {
                            // This pjCommand is a new local that hides the field of the same name;
                            // it connects to the address from m_pjModelInfo on port 9720 and
                            // serves only this one sequence.
                            PJCommand pjCommand = new PJCommand(m_pjModelInfo.getIPaddress(), 9720);
                            // If the socket cannot be opened no command is sent and the same
                            // Message52 error is shown.
                            if (pjCommand.OpenSocket() == true)
                            {
                                ushort nowGeometricMode = 0;
                                // Same read-then-set chain as the preview branch, over the
                                // temporary connection; bPreviewMode and pjTimer are not touched
                                // on this path.
                                WarpMapMaker2.eOperationResultType opResult = pjCommand.OperationGet(WarpMapMaker2.eOperationId.GeometricMode, ref nowGeometricMode);
                                if (opResult == WarpMapMaker2.eOperationResultType.Success)
                                {
                                    if (nowGeometricMode == 4)
                                    {
                                        opResult = pjCommand.OperationSet(WarpMapMaker2.eOperationId.Preview, (ushort)0x00);
                                        if (opResult == WarpMapMaker2.eOperationResultType.Success)
                                        {
                                            // Geometric types -1 and 0 again get the extra
                                            // WarpingMode 0 step before the mode-2 command.
                                            int warpingType = m_pjModelInfo.getGeometricType();
                                            switch (warpingType)
                                            {
                                                default:
                                                    break;
                                                case -1:
                                                case 0:
                                                    opResult = pjCommand.OperationSet(WarpMapMaker2.eOperationId.WarpingMode, (ushort)0x00);
                                                    break;
                                            }
                                            if (opResult == WarpMapMaker2.eOperationResultType.Success)
                                            {
                                                // Warping Mode to Default
                                                opResult = pjCommand.OperationSet(WarpMapMaker2.eOperationId.WarpingMode, 2);
                                                if (opResult == WarpMapMaker2.eOperationResultType.Success)
                                                {
                                                    ChangeWarpingMode();
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Warping Mode to Default
                                        opResult = pjCommand.OperationSet(WarpMapMaker2.eOperationId.WarpingMode, 2);
                                        // Same reversed order as in the preview branch:
                                        // WarpingMode 2 first, then GeometricMode 4.
                                        if (opResult == WarpMapMaker2.eOperationResultType.Success)
                                        {
                                            opResult = pjCommand.OperationSet(WarpMapMaker2.eOperationId.GeometricMode, 4);
                                            if (opResult == WarpMapMaker2.eOperationResultType.Success)
                                            {
                                                ChangeWarpingMode();
                                            }
                                        }
                                    }
                                }

                                // The temporary connection is closed before the result is checked,
                                // so the socket is released whether the chain succeeded or failed.
                                pjCommand.CloseSocket();

                                // Any failed command in the chain, including the initial read,
                                // leads to this one error box.
                                if (opResult != WarpMapMaker2.eOperationResultType.Success)
                                {
                                    CustomMsgBox.Show(this, Properties.Resources.Message52, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                                }
                            }
                            else
                            {
                                CustomMsgBox.Show(this, Properties.Resources.Message52, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                    }


                    break;
                // Errors from the address check, the power status and the model-info query are
                // shown alone; most transfer failures further down combine the Message38 prefix
                // with a parenthesised detail on a second line.
                case WarpMapSendResult.IPAddress_Invalid:
                    strMsg = Properties.Resources.Message10;
                    CustomMsgBox.Show(this, strMsg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);

                    break;

                case WarpMapSendResult.GetPowerStatus_Fail:
                    strMsg = Properties.Resources.Message32;
                    CustomMsgBox.Show(this, strMsg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);

                    break;
                case WarpMapSendResult.PowerStatus_NotOn:
                    strMsg = Properties.Resources.Message33;
                    CustomMsgBox.Show(this, strMsg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);

                    break;
                case WarpMapSendResult.GetWarpMapTransferMode_Fail:
                    // Example: GetWarpMapTransferMode_Fail shows Message38, a line break, then
                    // Message34 inside parentheses.
                    strMsg = Properties.Resources.Message38 + "\n(" + Properties.Resources.Message34 + ")";
                    CustomMsgBox.Show(this, strMsg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);

                    break;
                case WarpMapSendResult.WarpMapTransferMode_NotOff:
                    strMsg = Properties.Resources.Message38 + "\n(" + Properties.Resources.Message35 + ")";
                    CustomMsgBox.Show(this, strMsg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);

                    break;
                case WarpMapSendResult.SetWarpMapTransferMode_Fail:
                    strMsg = Properties.Resources.Message38 + "\n(" + Properties.Resources.Message36 + ")";
                    CustomMsgBox.Show(this, strMsg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);

                    break;
                case WarpMapSendResult.GetFtpStatus_Fail:
                    strMsg = Properties.Resources.Message38 + "\n(" + Properties.Resources.Message11 + ")";
                    CustomMsgBox.Show(this, strMsg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);

                    break;
                case WarpMapSendResult.FtpMode_NotOff:
                    strMsg = Properties.Resources.Message38 + "\n(" + Properties.Resources.Message12 + ")";
                    CustomMsgBox.Show(this, strMsg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);

                    break;
                case WarpMapSendResult.SetFtpMode_Fail:
                    strMsg = Properties.Resources.Message38 + "\n(" + Properties.Resources.Message13 + ")";
                    CustomMsgBox.Show(this, strMsg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);

                    break;
                // GetFtpStatus_Fail2 reuses the detail of GetFtpStatus_Fail, so the two results
                // look the same to the user.
                case WarpMapSendResult.GetFtpStatus_Fail2:
                    strMsg = Properties.Resources.Message38 + "\n(" + Properties.Resources.Message11 + ")";
                    CustomMsgBox.Show(this, strMsg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);

                    break;
                case WarpMapSendResult.FtpMode_NotWarping:
                    strMsg = Properties.Resources.Message38 + "\n(" + Properties.Resources.Message25 + ")";
                    CustomMsgBox.Show(this, strMsg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);

                    break;
                // Upload_Error has no detail line; only the Message38 prefix is shown.
                case WarpMapSendResult.Upload_Error:
                    strMsg = Properties.Resources.Message38;
                    CustomMsgBox.Show(this, strMsg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);

                    break;
                case WarpMapSendResult.GetWarpMapTransferEnable_Fail:
                    strMsg = Properties.Resources.Message38 + "\n(" + Properties.Resources.Message40 + ")";
                    CustomMsgBox.Show(this, strMsg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);

                    break;
                case WarpMapSendResult.WarpMapTransferEnable_NotEnable:
                    strMsg = Properties.Resources.Message38 + "\n(" + Properties.Resources.Message41 + ")";
                    CustomMsgBox.Show(this, strMsg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);

                    break;
                // The detail for this case is Message43; the save handler uses Message44 for the
                // same result.
                case WarpMapSendResult.WarpMapTransferUpdate_Fail:
                    strMsg = Properties.Resources.Message38 + "\n(" + Properties.Resources.Message43 + ")";
                    CustomMsgBox.Show(this, strMsg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);

                    break;
                // GetModelInfo_Fail uses its own message instead of the Message38 prefix.
                case WarpMapSendResult.GetModelInfo_Fail:
                    strMsg = Properties.Resources.Message53_1;
                    CustomMsgBox.Show(this, strMsg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);

                    break;
            }

            // Runs on every path except the e.Error return, including Success with either answer
            // and all error results.
            RefreshView(world);

            // Restarts the preview timer when preview mode survived this handler, for example
            // after a No answer or an error result; after Yes on the preview path bPreviewMode is
            // already false, so the timer stays stopped.
            if (bPreviewMode && pjTimer.IsEnabled == false)
            {
                pjTimer.Start();
            }
        }
        #endregion

        #region 「ワープマップのセーブ」選択時の送信エラー なんらかのメッセージ表示・GUI操作OFF ON処理
        /// <summary>
        /// Completion handler for the save transfer; it mirrors the project handler above but asks
        /// with Message31, prefixes errors with Message39 and sets WarpingMode 3 instead of 2.
        /// </summary>
        private void ftp_RunWorkerCompleted_SendWarp3(object sender, RunWorkerCompletedEventArgs e)
        {
            // Restoring the window and closing the dialog first keeps the UI usable on every exit
            // path, including the early error return.
            this.IsEnabled = true;

            //送信中のダイアログを閉じる
            sendingMsg.Close();

            // A worker exception ends the handler silently after clearing the flag; no message, no
            // RefreshView and no timer restart follow.
            if (e.Error != null)
            {
                m_ftpRunningFlg = false;
                return;
            }
            if (e.Cancelled)
            {
                m_ftpRunningFlg = false;
            }

            // Cleared on every path past the error check, as in the project handler.
            m_ftpRunningFlg = false;


            // The boxed WarpMapSendResult from the worker is unboxed here; results without a case
            // below produce no message.
            WarpMapSendResult result = (WarpMapSendResult)e.Result;
            String strMsg = "";

            switch (result)
            {
                // Success asks a Yes/No question from Message31_1 and Message31_2; only Yes sends
                // commands to the projector.
                case WarpMapSendResult.Success:


                    strMsg = Properties.Resources.Message31_1 + "\n" + Properties.Resources.Message31_2;
                    MessageBoxResult resultF;
                    resultF = CustomMsgBox.Show(this, strMsg, Properties.Resources.MainWindow_Title, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (resultF == MessageBoxResult.Yes)
                    {
                        // Reuses the preview connection only when preview mode is on and the field
                        // pjCommand still holds a socket.
                        if (bPreviewMode && pjCommand != null && pjCommand.getSocket() != null)
                        {
                            // Preview OFFを行う
                            ushort nowGeometricMode = 0;
                            // A failed GeometricMode read skips every set command and leaves the
                            // failure in opResult for the Message52 check.
                            WarpMapMaker2.eOperationResultType opResult = pjCommand.OperationGet(WarpMapMaker2.eOperationId.GeometricMode, ref nowGeometricMode);
                            if (opResult == WarpMapMaker2.eOperationResultType.Success)
                            {
                                // When GeometricMode already reads 4, preview is turned off and
                                // the warping mode changed; otherwise WarpingMode is set before
                                // GeometricMode is set to 4.
                                if (nowGeometricMode == 4)
                                {
                                    opResult = pjCommand.OperationSet(WarpMapMaker2.eOperationId.Preview, (ushort)0x00);
                                    if (opResult == WarpMapMaker2.eOperationResultType.Success)
                                    {
                                        // Types -1 and 0 send WarpingMode 0 before the mode-3
                                        // command; other types skip it with opResult still Success
                                        // from the preview step. Example: type 0 sends 0 then 3,
                                        // type 2 sends only 3.
                                        int warpingType = m_pjModelInfo.getGeometricType();
                                        switch (warpingType)
                                        {
                                            default:
                                                break;
                                            case -1:
                                            case 0:
                                                opResult = pjCommand.OperationSet(WarpMapMaker2.eOperationId.WarpingMode, (ushort)0x00);
                                                break;
                                        }
                                        if (opResult == WarpMapMaker2.eOperationResultType.Success)
                                        {
                                            // Warping Mode to Memory
                                            opResult = pjCommand.OperationSet(WarpMapMaker2.eOperationId.WarpingMode, 3);
                                            // ChangeWarpingMode runs only after every command in
                                            // the chain succeeded.
                                            if (opResult == WarpMapMaker2.eOperationResultType.Success)
                                            {
                                                ChangeWarpingMode();
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Warping Mode to Memory
                                    opResult = pjCommand.OperationSet(WarpMapMaker2.eOperationId.WarpingMode, 3);
                                    // WarpingMode 3 is sent before GeometricMode 4, and
                                    // GeometricMode only if the first was accepted.
                                    if (opResult == WarpMapMaker2.eOperationResultType.Success)
                                    {
                                        opResult = pjCommand.OperationSet(WarpMapMaker2.eOperationId.GeometricMode, 4);
                                        if (opResult == WarpMapMaker2.eOperationResultType.Success)
                                        {
                                            ChangeWarpingMode();
                                        }
                                    }
                                }
                            }

                            // Preview mode ends here regardless of the outcome, and the shared
                            // socket is closed, which also keeps the final timer restart from
                            // running.
                            pjTimer.Stop();
                            bPreviewMode = false;

                            pjCommand.CloseSocket();

                            // opResult reflects the last command attempted, so any failure in the
                            // chain shows Message52.
                            if (opResult != WarpMapMaker2.eOperationResultType.Success)
                            {
                                CustomMsgBox.Show(this, Properties.Resources.Message52, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                        else
                        {
                            // A new local PJCommand, hiding the field, opens a one-off connection
                            // to the address from m_pjModelInfo on port 9720.
                            PJCommand pjCommand = new PJCommand(m_pjModelInfo.getIPaddress(), 9720);
                            if (pjCommand.OpenSocket() == true)
                            {
                                ushort nowGeometricMode = 0;
                                // Same chain as the preview branch, without touching bPreviewMode
                                // or pjTimer.
                                WarpMapMaker2.eOperationResultType opResult = pjCommand.OperationGet(WarpMapMaker2.eOperationId.GeometricMode, ref nowGeometricMode);
                                if (opResult == WarpMapMaker2.eOperationResultType.Success)
                                {
                                    if (nowGeometricMode == 4)
                                    {
                                        opResult = pjCommand.OperationSet(WarpMapMaker2.eOperationId.Preview, (ushort)0x00);
                                        if (opResult == WarpMapMaker2.eOperationResultType.Success)
                                        {
                                            // Extra WarpingMode 0 step for geometric types -1 and
                                            // 0, as above.
                                            int warpingType = m_pjModelInfo.getGeometricType();
                                            switch (warpingType)
                                            {
                                                default:
                                                    break;
                                                case -1:
                                                case 0:
                                                    opResult = pjCommand.OperationSet(WarpMapMaker2.eOperationId.WarpingMode, (ushort)0x00);
                                                    break;
                                            }
                                            if (opResult == WarpMapMaker2.eOperationResultType.Success)
                                            {
                                                // Warping Mode to Memory
                                                opResult = pjCommand.OperationSet(WarpMapMaker2.eOperationId.WarpingMode, 3);
                                                if (opResult == WarpMapMaker2.eOperationResultType.Success)
                                                {
                                                    ChangeWarpingMode();
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Warping Mode to Memory
                                        opResult = pjCommand.OperationSet(WarpMapMaker2.eOperationId.WarpingMode, 3);
                                        // Reversed order again: WarpingMode 3, then GeometricMode
                                        // 4.
                                        if (opResult == WarpMapMaker2.eOperationResultType.Success)
                                        {
                                            opResult = pjCommand.OperationSet(WarpMapMaker2.eOperationId.GeometricMode, 4);
                                            if (opResult == WarpMapMaker2.eOperationResultType.Success)
                                            {
                                                ChangeWarpingMode();
                                            }
                                        }
                                    }
                                }

                                // The socket is closed before checking opResult, so it is released
                                // on success and failure alike.
                                pjCommand.CloseSocket();

                                if (opResult != WarpMapMaker2.eOperationResultType.Success)
                                {
                                    CustomMsgBox.Show(this, Properties.Resources.Message52, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                                }
                            }
                            else
                            {
                                // Failure to open the connection shows the same Message52 error as
                                // a failed command.
                                CustomMsgBox.Show(this, Properties.Resources.Message52, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                    }


                    break;
                // Address, power-status and model-info errors use their own messages; the transfer
                // errors below are built from the Message39 prefix plus a parenthesised detail.
                case WarpMapSendResult.IPAddress_Invalid:
                    strMsg = Properties.Resources.Message10;
                    CustomMsgBox.Show(this, strMsg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);

                    break;

                case WarpMapSendResult.GetPowerStatus_Fail:
                    strMsg = Properties.Resources.Message32;
                    CustomMsgBox.Show(this, strMsg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);

                    break;
                case WarpMapSendResult.PowerStatus_NotOn:
                    strMsg = Properties.Resources.Message33;
                    CustomMsgBox.Show(this, strMsg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);

                    break;
                // Example: GetWarpMapTransferMode_Fail shows Message39, a line break, then
                // Message34 in parentheses.
                case WarpMapSendResult.GetWarpMapTransferMode_Fail:
                    strMsg = Properties.Resources.Message39 + "\n(" + Properties.Resources.Message34 + ")";
                    CustomMsgBox.Show(this, strMsg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);

                    break;
                case WarpMapSendResult.WarpMapTransferMode_NotOff:
                    strMsg = Properties.Resources.Message39 + "\n(" + Properties.Resources.Message35 + ")";
                    CustomMsgBox.Show(this, strMsg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);

                    break;
                case WarpMapSendResult.SetWarpMapTransferMode_Fail:
                    strMsg = Properties.Resources.Message39 + "\n(" + Properties.Resources.Message36 + ")";
                    CustomMsgBox.Show(this, strMsg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);

                    break;
                case WarpMapSendResult.GetFtpStatus_Fail:
                    strMsg = Properties.Resources.Message39 + "\n(" + Properties.Resources.Message11 + ")";
                    CustomMsgBox.Show(this, strMsg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);

                    break;
                case WarpMapSendResult.FtpMode_NotOff:
                    strMsg = Properties.Resources.Message39 + "\n(" + Properties.Resources.Message12 + ")";
                    CustomMsgBox.Show(this, strMsg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);

                    break;
                case WarpMapSendResult.SetFtpMode_Fail:
                    strMsg = Properties.Resources.Message39 + "\n(" + Properties.Resources.Message13 + ")";
                    CustomMsgBox.Show(this, strMsg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);

                    break;
                // Same detail as GetFtpStatus_Fail, so both results read alike.
                case WarpMapSendResult.GetFtpStatus_Fail2:
                    strMsg = Properties.Resources.Message39 + "\n(" + Properties.Resources.Message11 + ")";
                    CustomMsgBox.Show(this, strMsg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);

                    break;
                case WarpMapSendResult.FtpMode_NotWarping:
                    strMsg = Properties.Resources.Message39 + "\n(" + Properties.Resources.Message25 + ")";
                    CustomMsgBox.Show(this, strMsg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);

                    break;
                // Upload_Error shows only the Message39 prefix, with no detail line.
                case WarpMapSendResult.Upload_Error:
                    strMsg = Properties.Resources.Message39;
                    CustomMsgBox.Show(this, strMsg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);

                    break;
                case WarpMapSendResult.GetWarpMapTransferEnable_Fail:
                    strMsg = Properties.Resources.Message39 + "\n(" + Properties.Resources.Message40 + ")";
                    CustomMsgBox.Show(this, strMsg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);

                    break;
                case WarpMapSendResult.WarpMapTransferEnable_NotEnable:
                    strMsg = Properties.Resources.Message39 + "\n(" + Properties.Resources.Message41 + ")";
                    CustomMsgBox.Show(this, strMsg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);

                    break;
                // The detail here is Message44, where the project handler uses Message43 for the
                // same result.
                case WarpMapSendResult.WarpMapTransferUpdate_Fail:
                    strMsg = Properties.Resources.Message39 + "\n(" + Properties.Resources.Message44 + ")";
                    CustomMsgBox.Show(this, strMsg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);

                    break;
                // GetModelInfo_Fail uses its own message rather than the Message39 prefix.
                case WarpMapSendResult.GetModelInfo_Fail:
                    strMsg = Properties.Resources.Message53_1;
                    CustomMsgBox.Show(this, strMsg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);

                    break;
            }

            // Reached on every path except the e.Error return.
            RefreshView(world);

            // Restarts the timer only when preview mode is still on and the timer is not running,
            // so after Yes on the preview path it stays stopped.
            if (bPreviewMode && pjTimer.IsEnabled == false)
            {
                pjTimer.Start();
            }
        }
        #endregion

    }
}
