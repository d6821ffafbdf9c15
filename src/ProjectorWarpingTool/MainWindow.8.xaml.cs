/*
 * Handles the finish of the background workers that send a blend map, turn warp-map preview on or
 * off, and select a warp map, and builds the temporary map files those transfers use. Each
 * completion handler clears m_ftpRunningFlg and returns early if the worker threw. Otherwise it
 * casts e.Result to that operation's result enum and either shows one error box or runs follow-up
 * projector commands through PJCommand. The handlers share preview state: bPreviewMode, the
 * pjCommand connection and pjTimer, which are set by preview-on and torn down by preview-off or by
 * a confirmed blend send. CreateTemporaryFile writes the serialized world and the encoded reverse
 * map into the temp folder, and Window_Closed_1 deletes them when the window closes.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using Microsoft.Win32;
using WarpMapMaker2;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Windows.Threading;
using ProjectorCommon;
using ProjectorWarpingTool.Properties;

namespace ProjectorWarpingTool
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>  
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Runs when the blend-map send worker finishes. The window is re-enabled and the progress
        /// dialog closed before anything else, so the UI is restored on every path, including the
        /// early return on error. On Success the user is asked whether to apply the map. A Yes
        /// sends projector commands, either over the open preview connection or over a short-lived
        /// new one. After that the view is refreshed, and the preview timer is restarted if preview
        /// is still on.
        /// </summary>
        private void ftp_RunWorkerCompleted_SendBlend3(object sender, RunWorkerCompletedEventArgs e)
        {
            this.IsEnabled = true;
            sendingMsg.Close();

            // Reading e.Result when the worker ended with an error throws, so the handler must
            // return before the switch. That early return also skips RefreshView and the timer
            // restart at the end.
            if (e.Error != null)
            {
                this.m_ftpRunningFlg = false;
                return;
            }

            // The running flag is cleared on every path that gets this far, so a new transfer can
            // be started after this handler.
            if (e.Cancelled == true)
            {
                this.m_ftpRunningFlg = false;
            }
            else
            {
                this.m_ftpRunningFlg = false;
            }
            string msgStr = "";

            // e.Result is unboxed to WarpMapSendResult, so the send worker must have stored a
            // value of that enum type or the cast throws.
            switch ((ProjectorCommon.WarpMapSendResult)e.Result)
            {
                case WarpMapSendResult.Success:
                    // Success builds a two-line Yes/No question. Only Yes leads to projector
                    // commands. No skips them and goes on to the refresh below.
                    msgStr = Properties.Resources.Message31c_1 + "\n" + Properties.Resources.Message31c_2;
                    if (CustomMsgBox.Show(this, msgStr, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.YesNo, MessageBoxImage.Question)
                                            == MessageBoxResult.Yes)
                    {
                        eOperationResultType result;
                        // Uses the existing preview connection only when preview mode is on,
                        // pjCommand exists and its socket is open. In every other case a temporary
                        // connection is opened in the else branch.
                        if ((this.bPreviewMode == true) && (null != this.pjCommand) && (this.pjCommand.getSocket() != null))
                        {
                            UInt16 preType = 0;
                            // Each command runs only if the one before it returned Success. result
                            // keeps the status of the last command tried, so the check after the
                            // chain reports a failure at any step.
                            result = this.pjCommand.OperationGet(eOperationId.GeometricMode, ref preType);
                            if (eOperationResultType.Success == result)
                            {
                                // When the mode reads 4, preview is set to 0 and blending mode is
                                // set to 0 and then to 2 before the warping mode is switched. For
                                // any other value only blending mode 2 is set. Example: preType 4
                                // and the Preview set fails, so result holds that failure, the
                                // chain stops, and Message52 is shown after the socket closes.
                                if (4 == preType)
                                {
                                    result = this.pjCommand.OperationSet(WarpMapMaker2.eOperationId.Preview, 0);
                                    if (eOperationResultType.Success == result)
                                    {
                                        result = this.pjCommand.OperationSet(WarpMapMaker2.eOperationId.BlendingMode, 0);
                                        if (eOperationResultType.Success == result)
                                        {
                                            result = this.pjCommand.OperationSet(WarpMapMaker2.eOperationId.BlendingMode, 2);
                                            if (eOperationResultType.Success == result)
                                            {
                                                ChangeWarpingMode();
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    result = this.pjCommand.OperationSet(WarpMapMaker2.eOperationId.BlendingMode, 2);
                                    if (eOperationResultType.Success == result)
                                    {
                                        ChangeWarpingMode();
                                    }
                                }
                            }
                            // Whatever the commands returned, the preview session ends here. The
                            // timer stops, bPreviewMode is cleared and the socket closes, so the
                            // timer restart at the end of this handler does not run.
                            this.pjTimer.Stop();
                            this.bPreviewMode = false;
                            this.pjCommand.CloseSocket();
                            // Reached with a non-Success result if the GeometricMode read failed
                            // or any later command in the chain failed. All of these show the same
                            // Message52 error.
                            if (eOperationResultType.Success != result)
                            {
                                CustomMsgBox.Show(this, Properties.Resources.Message52, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                        else
                        {
                            // A new connection to the model's IP address, built with the same
                            // second argument, 9720, that preview-on uses for pjCommand. It lives
                            // only inside this branch.
                            PJCommand operation = new PJCommand(this.m_pjModelInfo.getIPaddress(), 9720);
                            // If the socket cannot be opened, no command is sent and the else
                            // branch shows the same Message52 error.
                            if (true == operation.OpenSocket())
                            {
                                UInt16 preType = 0;
                                // Same command chain as the preview branch, with the same preType
                                // 4 split and the same rule that a step runs only after the
                                // previous one succeeds.
                                result = operation.OperationGet(eOperationId.GeometricMode, ref preType);
                                if (eOperationResultType.Success == result)
                                {
                                    if (4 == preType)
                                    {
                                        result = operation.OperationSet(WarpMapMaker2.eOperationId.Preview, 0);
                                        if (eOperationResultType.Success == result)
                                        {
                                            result = operation.OperationSet(WarpMapMaker2.eOperationId.BlendingMode, 0);
                                            if (eOperationResultType.Success == result)
                                            {
                                                result = operation.OperationSet(WarpMapMaker2.eOperationId.BlendingMode, 2);
                                                if (eOperationResultType.Success == result)
                                                {
                                                    ChangeWarpingMode();
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        result = operation.OperationSet(WarpMapMaker2.eOperationId.BlendingMode, 2);
                                        if (eOperationResultType.Success == result)
                                        {
                                            ChangeWarpingMode();
                                        }
                                    }
                                }
                                // The temporary connection is closed before the error check, so it
                                // is released whether or not a command failed.
                                operation.CloseSocket();
                                if(eOperationResultType.Success != result)
                                {
                                    CustomMsgBox.Show(this, Properties.Resources.Message52, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                                }
                            }
                            else
                            {
                                CustomMsgBox.Show(this, Properties.Resources.Message52, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                    }
                    break;
                // Every failure value shows exactly one error box and runs no projector command.
                // After the switch the handler still refreshes the view and may restart the
                // preview timer.
                case WarpMapSendResult.IPAddress_Invalid:
                    CustomMsgBox.Show(this, Properties.Resources.Message10, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSendResult.GetPowerStatus_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message32, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSendResult.PowerStatus_NotOn:
                    CustomMsgBox.Show(this, Properties.Resources.Message33, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSendResult.GetWarpMapTransferMode_Fail:
                    // Transfer-stage failures put the general Message39c text first, then a
                    // newline and a detail resource in parentheses. Example:
                    // WarpMapTransferMode_NotOff shows Message39c, a new line, then "(" +
                    // Message35c + ")".
                    msgStr = Properties.Resources.Message39c + "\n(" + Properties.Resources.Message34c + ")";
                    CustomMsgBox.Show(this, msgStr, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSendResult.WarpMapTransferMode_NotOff:
                    msgStr = Properties.Resources.Message39c + "\n(" + Properties.Resources.Message35c + ")";
                    CustomMsgBox.Show(this, msgStr, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSendResult.SetWarpMapTransferMode_Fail:
                    msgStr = Properties.Resources.Message39c + "\n(" + Properties.Resources.Message36c + ")";
                    CustomMsgBox.Show(this, msgStr, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSendResult.GetFtpStatus_Fail:
                    msgStr = Properties.Resources.Message39c + "\n(" + Properties.Resources.Message11 + ")";
                    CustomMsgBox.Show(this, msgStr, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSendResult.FtpMode_NotOff:
                    msgStr = Properties.Resources.Message39c + "\n(" + Properties.Resources.Message12 + ")";
                    CustomMsgBox.Show(this, msgStr, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSendResult.SetFtpMode_Fail:
                    msgStr = Properties.Resources.Message39c + "\n(" + Properties.Resources.Message13 + ")";
                    CustomMsgBox.Show(this, msgStr, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                // GetFtpStatus_Fail2 shows exactly the same text as GetFtpStatus_Fail, both using
                // Message11 as the detail.
                case WarpMapSendResult.GetFtpStatus_Fail2:
                    msgStr = Properties.Resources.Message39c + "\n(" + Properties.Resources.Message11 + ")";
                    CustomMsgBox.Show(this, msgStr, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSendResult.FtpMode_NotWarping:
                    msgStr = Properties.Resources.Message39c + "\n(" + Properties.Resources.Message25c + ")";
                    CustomMsgBox.Show(this, msgStr, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                // Upload_Error shows only the general Message39c text, with no detail line.
                case WarpMapSendResult.Upload_Error:
                    CustomMsgBox.Show(this, Properties.Resources.Message39c, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSendResult.GetWarpMapTransferEnable_Fail:
                    msgStr = Properties.Resources.Message39c + "\n(" + Properties.Resources.Message40 + ")";
                    CustomMsgBox.Show(this, msgStr, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSendResult.WarpMapTransferEnable_NotEnable:
                    msgStr = Properties.Resources.Message39c + "\n(" + Properties.Resources.Message41 + ")";
                    CustomMsgBox.Show(this, msgStr, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSendResult.WarpMapTransferUpdate_Fail:
                    msgStr = Properties.Resources.Message39c + "\n(" + Properties.Resources.Message44c + ")";
                    CustomMsgBox.Show(this, msgStr, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                // The switch has no default, so any WarpMapSendResult value not listed here shows
                // nothing and goes straight to the refresh.
                case WarpMapSendResult.GetModelInfo_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message53_1, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
            }

            // Redraws from world after every outcome that reached the switch, including a No
            // answer and every error case.
            RefreshView(this.world);
            // Restarts the preview timer only if preview is still on and the timer is stopped.
            // After a Yes on the preview-connection path bPreviewMode is already false, so the
            // timer stays stopped.
            if ((this.bPreviewMode == true) && (this.pjTimer.IsEnabled == false))
            {
                this.pjTimer.Start();
            }
        }



        /// <summary>
        /// Runs when the preview-on worker finishes. Unlike the send handler, it neither re-enables
        /// the window nor closes sendingMsg. On Success it marks preview mode on and makes sure
        /// pjCommand has a connection before UpdatePreview runs. Any other result value only shows
        /// its error box, or nothing for Resolution_Unmatch, and leaves the preview state as it
        /// was.
        /// </summary>
        private void ftp_RunWorkerCompleted_PreviewOn(object sender, RunWorkerCompletedEventArgs e)
        {
            // e.Result cannot be read after a worker error, so the handler returns before the
            // switch.
            if (e.Error != null)
            {
                this.m_ftpRunningFlg = false;
                return;
            }

            if (e.Cancelled == true)
            {
                this.m_ftpRunningFlg = false;
            }
            else
            {
                this.m_ftpRunningFlg = false;
            }
            string msgStr = "";

            // e.Result must hold a WarpMapPreviewResult value for this cast to succeed.
            switch ((ProjectorCommon.WarpMapPreviewResult)e.Result)
            {
                case WarpMapPreviewResult.Success:
                    // This check runs before bPreviewMode is set below, so it restarts a stopped
                    // timer only when preview was already on before this run.
                    if ((this.bPreviewMode == true) && (this.pjTimer.IsEnabled == false))
                    {
                        this.pjTimer.Start();
                    }
                    this.bPreviewMode = true;
                    // When the timer is stopped, a new PJCommand replaces pjCommand and its socket
                    // is opened, then UpdatePreview runs. When the timer is running, the existing
                    // connection is kept. Example: first activation, with preview off and timer
                    // stopped, opens a new connection. A resend while the timer runs only calls
                    // UpdatePreview.
                    if (this.pjTimer.IsEnabled == false)
                    {
                        this.pjCommand = new PJCommand(this.m_pjModelInfo.getIPaddress(), 9720);
                        if (this.pjCommand.getSocket() == null)
                        {
                            this.pjCommand.OpenSocket();
                        }
                        UpdatePreview();
                    } else {
                        UpdatePreview();
                    }
                    break;
                case WarpMapPreviewResult.IPAddress_Invalid:
                    CustomMsgBox.Show(this, Properties.Resources.Message10, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapPreviewResult.GetPowerStatus_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message32, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapPreviewResult.PowerStatus_NotOn:
                    CustomMsgBox.Show(this, Properties.Resources.Message33, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapPreviewResult.GetGeoMetricMode_Fail:
                    // Preview failures show the general Message47 text followed by a detail
                    // resource in parentheses. The get and set geometric-mode failures use
                    // Message45 and Message46.
                    msgStr = Properties.Resources.Message47 + "\n(" + Properties.Resources.Message45 + ")";
                    CustomMsgBox.Show(this, msgStr, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapPreviewResult.SetGeoMetricMode_Fail:
                    msgStr = Properties.Resources.Message47 + "\n(" + Properties.Resources.Message46 + ")";
                    CustomMsgBox.Show(this, msgStr, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapPreviewResult.SetWarpMapPreview_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message47, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapPreviewResult.GetWarpingMode_Fail:
                    msgStr = Properties.Resources.Message47 + "\n(" + Properties.Resources.Message51 + ")";
                    CustomMsgBox.Show(this, msgStr, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapPreviewResult.SetWarpingMode_Fail:
                    // SetWarpingMode_Fail uses Message52 as its detail, the same text the
                    // blend-send handler shows on its own when its command chain fails.
                    msgStr = Properties.Resources.Message47 + "\n(" + Properties.Resources.Message52 + ")";
                    CustomMsgBox.Show(this, msgStr, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapPreviewResult.GetModelInfo_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message53_1, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapPreviewResult.GetWarpMapPreview_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message57, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapPreviewResult.Upload_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message15, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapPreviewResult.WarpMapTransferUpdate_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message63, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                // Resolution_Unmatch ends the handler with no message and no change to the preview
                // state.
                case WarpMapPreviewResult.Resolution_Unmatch:
                    break;
            }
        }

        /// <summary>
        /// Runs when the preview-off worker finishes. On Success it closes the preview connection
        /// and clears bPreviewMode. pjTimer is not stopped here. Error results show the same texts
        /// as the preview-on handler for the values it shares.
        /// </summary>
        private void ftp_RunWorkerCompleted_PreviewOff(object sender, RunWorkerCompletedEventArgs e)
        {
            // The early return on a worker error leaves bPreviewMode and the connection unchanged,
            // so preview still counts as on.
            if (e.Error != null)
            {
                this.m_ftpRunningFlg = false;
                return;
            }

            if (e.Cancelled == true)
            {
                this.m_ftpRunningFlg = false;
            }
            else
            {
                this.m_ftpRunningFlg = false;
            }
            string msgStr = "";

            switch ((ProjectorCommon.WarpMapPreviewResult)e.Result)
            {
                case WarpMapPreviewResult.Success:
                    // pjCommand is null if preview was never turned on, and its socket may already
                    // be closed, so both are checked before CloseSocket.
                    if (null != this.pjCommand && this.pjCommand.getSocket() != null)
                    {
                        this.pjCommand.CloseSocket();
                    }
                    this.bPreviewMode = false;
                    // ここでは問い合わせMode変更しない。
                    break;
                case WarpMapPreviewResult.IPAddress_Invalid:
                    CustomMsgBox.Show(this, Properties.Resources.Message10, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapPreviewResult.GetPowerStatus_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message32, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapPreviewResult.PowerStatus_NotOn:
                    CustomMsgBox.Show(this, Properties.Resources.Message33, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapPreviewResult.GetGeoMetricMode_Fail:
                    msgStr = Properties.Resources.Message47 + "\n(" + Properties.Resources.Message45 + ")";
                    CustomMsgBox.Show(this, msgStr, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapPreviewResult.SetGeoMetricMode_Fail:
                    msgStr = Properties.Resources.Message47 + "\n(" + Properties.Resources.Message46 + ")";
                    CustomMsgBox.Show(this, msgStr, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapPreviewResult.SetWarpMapPreview_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message47, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapPreviewResult.GetWarpMapPreview_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message57, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapPreviewResult.Upload_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message15, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                // These four results end the handler without any message. Preview-on shows errors
                // for three of them.
                case WarpMapPreviewResult.GetWarpingMode_Fail:
                case WarpMapPreviewResult.SetWarpingMode_Fail:
                case WarpMapPreviewResult.GetModelInfo_Fail:
                case WarpMapPreviewResult.Resolution_Unmatch:
                    break;
            }
        }

        /// <summary>
        /// Runs when the warp-map selection worker finishes. Only Success2 causes a follow-up
        /// action: a warping-mode change when the model's geometric type is 1. Success and
        /// SetWarpMapPreview_Fail are silent, and other failures show one error box each.
        /// </summary>
        private void ftp_RunWorkerCompleted_SelectWarpMap(object sender, RunWorkerCompletedEventArgs e)
        {
            // Returns before e.Result is read, because reading it after a worker error throws.
            if (e.Error != null)
            {
                this.m_ftpRunningFlg = false;
                return;
            }

            if (e.Cancelled == true)
            {
                this.m_ftpRunningFlg = false;
            }
            else
            {
                this.m_ftpRunningFlg = false;
            }
            string msgStr = "";

            // e.Result must hold a WarpMapSelectResult value for this cast to succeed.
            switch ((ProjectorCommon.WarpMapSelectResult)e.Result)
            {
                case WarpMapSelectResult.Success2:
                    // For any geometric type other than 1, Success2 behaves exactly like Success
                    // and does nothing.
                    if (this.m_pjModelInfo.getGeometricType() == 1)
                    {
                        ChangeWarpingMode();
                    }
                    break;
                case WarpMapSelectResult.Success:
                case WarpMapSelectResult.SetWarpMapPreview_Fail:
                    break;
                case WarpMapSelectResult.IPAddress_Invalid:
                    CustomMsgBox.Show(this, Properties.Resources.Message10, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSelectResult.GetGeoMetricMode_Fail:
                    // Selection failures use Message52 as the general text, with the
                    // geometric-mode detail resources in parentheses.
                    msgStr = Properties.Resources.Message52 + "\n(" + Properties.Resources.Message45 + ")";
                    CustomMsgBox.Show(this, msgStr, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSelectResult.SetGeoMetricMode_Fail:
                    msgStr = Properties.Resources.Message52 + "\n(" + Properties.Resources.Message46 + ")";
                    CustomMsgBox.Show(this, msgStr, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSelectResult.SetWarpingMode_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message52, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSelectResult.GetPowerStatus_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message32, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSelectResult.PowerStatus_NotOn:
                    CustomMsgBox.Show(this, Properties.Resources.Message33, Properties.Resources.MainWindow_Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
            }
        }

        // forwardMap.tmp、reverseMap.tmpファイルを作成
        private void CreateTemporaryFile(int saveNumber)
        {
            //■■■これはローカルのテンポラリーフォルダに出力する　■■■ここから 
            string stringsave;
            // GetTempPath returns a path ending in a separator, and GetDirectoryName drops it.
            // Example: "C:\Temp\" becomes "C:\Temp". That is why the file names below are joined
            // with an explicit "\\".
            stringsave = Path.GetDirectoryName(Path.GetTempPath());
            //■■■これはローカルのテンポラリーフォルダに出力する　■■■ここまで。


            // 前方参照マップ保存
            try
            {
                XmlSerializer serializer2 = new XmlSerializer(typeof(World));

                // Serializes the whole world model as XML into forwardmap.tmp, replacing any
                // earlier file. If serialization throws InvalidOperationException, the method
                // returns here, so no reverse map or blend file is written on this call.
                StreamWriter sw2 = new StreamWriter(stringsave + "\\" + "forwardmap.tmp");
                serializer2.Serialize(sw2, this.world);
                sw2.Close();
            }
            catch (System.InvalidOperationException ex)
            {
                ex.Message.ToString();
                return;
            }


            // 逆引きマップ保存
            // 前方参照のメッシュを取得
            Mesh3D result = this.world.Screens[0].ResultMesh3D;

            // twf stays empty unless one of the geometric-type cases below assigns it. For a type
            // outside -1 to 3, an empty array is passed to SaveReverseMapTWFToFile.
            Byte[] twf = new byte[0];

            // Edge Blending edit master file.
            if (this.world.Projector.BlendMapEditMode == true)
            {
                // Blend-map edit mode writes its forward and intensity text files into a Geo
                // folder next to the running assembly. The folder path comes from the executing
                // assembly's location.
                string exePath = Assembly.GetExecutingAssembly().Location;
                FileInfo fi = new FileInfo(exePath);
                // 実行フォルダ下のGeoを使用する
                string string_strrootPath2save = Path.Combine(fi.Directory.FullName, "Geo");

                // Both text files use the fixed index 0. Each call overwrites the previous pair in
                // the Geo folder.
                string forwardFile = Path.Combine(string_strrootPath2save, "Geo-forward0.txt");
                string intensityFile = Path.Combine(string_strrootPath2save, "Geo-intensity0.txt");

                // ForwardMap作成
                GeoSemi.SaveToForwardMapTextFile(
                    GeoSemi.MakeForwardMapPJ(result, this.world), this.world, forwardFile, intensityFile);

                // ForwardMapをEncode
                string forwardTWFFile = Path.Combine(string_strrootPath2save, "Geo-forward0-new.twf");
                // Encodes the text files in the Geo folder into forwardTWFFile. The copy to
                // blending.tmp below needs that file to exist, because File.Copy throws when its
                // source is missing.
                GeoSemi.EncodeForwardMapTextFileToTwfByGeoTools(string_strrootPath2save, forwardTWFFile);

                // saveして終了
                string tempForwardFile = Path.Combine(stringsave, "Geo-forward0.txt");
                // Copies with overwrite set to true, so earlier copies in the temp folder are
                // replaced instead of causing an exception.
                System.IO.File.Copy(forwardFile, tempForwardFile, true);
                string tempReverseFile = Path.Combine(stringsave, "Geo-intensity0.txt");
                System.IO.File.Copy(intensityFile, tempReverseFile, true);


                string tempBlendFile = Path.Combine(stringsave, "blending.tmp");
                // The encoded TWF is stored in the temp folder as blending.tmp. The method then
                // returns, so reversemap.tmp is not rewritten in edit mode.
                System.IO.File.Copy(forwardTWFFile, tempBlendFile, true);
                return;
            }

            // The model's geometric type chooses the encoder. Types -1, 0 and 1 use GeoSemi with
            // the blend edit flag, which is always false here because edit mode has already
            // returned. Types 2 and 3 use iChips and pass saveNumber. Example: type 2 encodes with
            // saveNumber, while type 1 ignores it.
            switch (m_pjModelInfo.getGeometricType())
            {
                case -1:
                case 0:
                case 1:
                    MeshGDI warpingMesh_80s = GeoSemi.MakeForwardMapPJ(result, this.world);
                    // 逆引き作成
                    MeshGDI rvMesh_80s = GeoSemi.MakeReverseMapPJ(warpingMesh_80s, this.world.Projector, this.world,
                                                                  m_pjModelInfo.getGeometricType());
                    twf = GeoSemi.EncodeReverseMapToTWF(warpingMesh_80s, rvMesh_80s, this.world,
                                                                  m_pjModelInfo.getGeometricType(), this.world.Projector.BlendMapEditMode);
                    break;
                case 2:
                case 3:
                    // 前方参照リストのみ作成
                    MeshGDI warpingMesh = iChips.MakeForwardMapPJ(result, this.world);
                    // 逆引き作成
                    MeshGDI rvMesh = iChips.MakeReverseMapPJ(warpingMesh, this.world.Projector, this.world,
                                                                  m_pjModelInfo.getGeometricType());
                    twf = iChips.EncodeReverseMapToTWF(warpingMesh, rvMesh, this.world,
                                                                  m_pjModelInfo.getGeometricType(), saveNumber);
                    break;
            }
            // Writes the encoded reverse map into the same temp folder as forwardmap.tmp, with the
            // same "\\" join.
            GeoSemi.SaveReverseMapTWFToFile(twf, stringsave + "\\" + "reversemap.tmp");



        }
        /// <summary>
        /// On window close, deletes the three temp map files. File.Delete does not throw for a file
        /// that does not exist, so closing before any transfer or preview is fine. blending.tmp and
        /// the Geo text copies in the temp folder are not deleted here.
        /// </summary>
        private void Window_Closed_1(object sender, EventArgs e)
        {
            // 一時ファイル削除
            //■■■これはローカルのテンポラリーフォルダパスを取得する　■■■ここから 
            string path;
            // Builds the folder path the same way CreateTemporaryFile does, so the deleted names
            // match the files written there.
            path = Path.GetDirectoryName(Path.GetTempPath());
            //■■■これはローカルのテンポラリーフォルダパスを取得する　■■■ここまで。

            System.IO.File.Delete(path + "\\forwardmap.tmp");
            System.IO.File.Delete(path + "\\reversemap.tmp");
            System.IO.File.Delete(path + "\\previewmap.tmp");
            // sendingMsg is null if no send was ever started, so it is closed only when it exists.
            if(null != this.sendingMsg)
            {
                this.sendingMsg.Close();
            }

        }

    }
}
