/*
 * Handles the end of a background blend-information send. Each of the two handlers re-enables the
 * window, closes the sending dialog and clears m_ftpRunningFlg, then turns the WarpMapSendResult
 * in e.Result into a message box. On success it asks a yes/no question. On Yes it drives the
 * projector through a short command sequence, either over the live preview connection in pjCommand
 * or over a fresh PJCommand opened to port 9720 of m_pjModelInfo's address, and calls
 * ChangeWarpingMode only when every command succeeds. The two handlers differ only in the resource
 * strings of the success question, and both end with RefreshView(world) and a conditional restart
 * of pjTimer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using WarpMapMaker2;
using ProjectorCommon;

namespace ProjectorWarpingTool 
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        // ブレンド情報送信用 ここから===========================================================

        private void ftp_RunWorkerCompleted_SendBlend1(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // These two steps come before any early return, so every outcome, the exception path
            // included, leaves the window enabled again and the sending dialog closed.
            this.IsEnabled = true;
            sendingMsg.Close();

            // Holds the status of the last projector command issued on the success path. Because
            // each command runs only when the one before succeeded, after the chain it holds
            // either Success or the first failure, which decides whether Message52 is shown.
            eOperationResultType result;

            // A worker that ended with an exception returns here after clearing the flag. No
            // message is shown, the view is not refreshed and pjTimer is not restarted on this
            // path.
            if (e.Error != null)
            {// 例外処理は無し
                m_ftpRunningFlg = false;
                return;
            }

            // Unlike the error path, a cancelled run does not return here; it falls through and
            // the result is still read by the switch below.
            if (e.Cancelled)
            {// キャンセル処理は無し
                m_ftpRunningFlg = false;
            }

            // Cleared on every path that reaches this point, so a new send can be started once
            // this handler has run.
            m_ftpRunningFlg = false;			// FTP転送実行中フラグをリセット

            string msg = "";
            // The worker's result is expected to be a WarpMapSendResult; each known value maps to
            // one message, and anything else reaches default and shows nothing.
            switch ((WarpMapSendResult)e.Result)
            {
                case WarpMapSendResult.Success:        // FTP転送成功
                    msg = Properties.Resources.Message31a_1 + "\n"
                        + Properties.Resources.Message31a_2;
                    // The confirmation is a Yes/No question; on No nothing is sent to the
                    // projector and control goes straight to RefreshView.
                    if(CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // The existing preview connection is reused only when preview mode is on
                        // and both pjCommand and its socket exist. Any other combination,
                        // including preview mode with no socket, opens a temporary connection in
                        // the else branch instead.
                        if (bPreviewMode && pjCommand != null && pjCommand.getSocket() != null)
                        {
                            // Filled by OperationGet through ref; the value only matters when the
                            // read returns Success, since otherwise the whole chain is skipped.
                            ushort geoMode = 0;
                            result = pjCommand.OperationGet(eOperationId.GeometricMode, ref geoMode);
                            if(result == eOperationResultType.Success)
                            {
                                // The command order depends on the geometric mode read back. For 4
                                // the chain is Preview→0, BlendingMode→0, BlendingMode→2; for any
                                // other value, for example 1, it is only BlendingMode→2.
                                if(geoMode==4)
                                {
                                    // Each step is nested in the success test of the previous one.
                                    // If Preview→0 fails, the two BlendingMode writes and
                                    // ChangeWarpingMode are skipped and result keeps that failure.
                                    result = pjCommand.OperationSet(eOperationId.Preview, 0);
                                    if(result == eOperationResultType.Success)
                                    {
                                        result = pjCommand.OperationSet(eOperationId.BlendingMode, 0);
                                        if(result == eOperationResultType.Success)
                                        {
                                            // BlendingMode is written 0 and then 2 in this branch,
                                            // whereas the other branch writes 2 directly;
                                            // ChangeWarpingMode runs only after the last write
                                            // succeeds.
                                            result = pjCommand.OperationSet(eOperationId.BlendingMode, 2);
                                            if(result == eOperationResultType.Success)
                                            {
                                                // プレビュー解除前に接続しているプロジェクタの表示位置・サイズを変更
                                                ChangeWarpingMode();
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // The single write used when the geometric mode is anything
                                    // other than 4; its status alone decides whether
                                    // ChangeWarpingMode runs and whether the error is shown.
                                    result = pjCommand.OperationSet(eOperationId.BlendingMode, 2);
                                    if(result == eOperationResultType.Success)
                                    {
                                        // プレビュー解除前に接続しているプロジェクタの表示位置・サイズを変更
                                        ChangeWarpingMode();
                                    }
                                }
                            }

                            //プレビューの解除とプロジェクタとの接続をクローズ
                            pjTimer.Stop();
                            // The timer is stopped and preview mode cleared whatever the command
                            // results were. Clearing bPreviewMode also keeps the restart check at
                            // the end of the method from starting pjTimer again.
                            bPreviewMode = false;
                            pjCommand.CloseSocket();

                            // One message, Message52, covers a failure at any step of the chain,
                            // including the initial GeometricMode read.
                            if (result != eOperationResultType.Success)
                            {
                                CustomMsgBox.Show(this, Properties.Resources.Message52, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                        else
                        {
                            // プロジェクタとの接続をオープン
                            PJCommand pjCommand1 = new PJCommand(m_pjModelInfo.getIPaddress(), 9720);
                            // The temporary PJCommand is local and is not stored in pjCommand, so
                            // the preview fields are left untouched on this path.
                            if (pjCommand1.OpenSocket())
                            {
                                ushort geoMode = 0;
                                // Same command chain as the preview branch, sent through the
                                // temporary connection.
                                result = pjCommand1.OperationGet(eOperationId.GeometricMode, ref geoMode);
                                if (result == eOperationResultType.Success)
                                {
                                    // Geometric mode 4 again selects the longer Preview→0,
                                    // BlendingMode→0, BlendingMode→2 sequence before
                                    // ChangeWarpingMode.
                                    if (geoMode == 4)
                                    {
                                        result = pjCommand1.OperationSet(eOperationId.Preview, 0);
                                        if (result == eOperationResultType.Success)
                                        {
                                            result = pjCommand1.OperationSet(eOperationId.BlendingMode, 0);
                                            if (result == eOperationResultType.Success)
                                            {
                                                result = pjCommand1.OperationSet(eOperationId.BlendingMode, 2);
                                                if (result == eOperationResultType.Success)
                                                {
                                                    // プレビュー解除前に接続しているプロジェクタの表示位置・サイズを変更
                                                    ChangeWarpingMode();
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        result = pjCommand1.OperationSet(eOperationId.BlendingMode, 2);
                                        if (result == eOperationResultType.Success)
                                        {
                                            // プレビュー解除前に接続しているプロジェクタの表示位置・サイズを変更
                                            ChangeWarpingMode();
                                        }
                                    }
                                }

                                //プロジェクタとの接続をクローズ
                                pjCommand1.CloseSocket();

                                // The socket is closed before this check, so the error box appears
                                // after the connection is already released. A failed OpenSocket in
                                // the else below shows the same Message52.
                                if (result != eOperationResultType.Success)
                                {
                                    CustomMsgBox.Show(this, Properties.Resources.Message52, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                                }
                            }
                            else
                            {
                                // プロジェクタに接続できない
                                CustomMsgBox.Show(this, Properties.Resources.Message52, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                    }
                    break;
                // The failure results below show error boxes only; none of them talks to the
                // projector, and all of them continue to RefreshView.
                case WarpMapSendResult.IPAddress_Invalid:        // IPアドレス無効
                    CustomMsgBox.Show(this, Properties.Resources.Message10, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                // The power-status results use their own message alone, without the Message39
                // prefix used by most of the later cases.
                case WarpMapSendResult.GetPowerStatus_Fail: // ワープマップ送信失敗(電源状態の取得失敗)
                    CustomMsgBox.Show(this, Properties.Resources.Message32, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSendResult.PowerStatus_NotOn: // ワープマップ送信失敗(電源が入っていない)
                    CustomMsgBox.Show(this, Properties.Resources.Message33, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSendResult.GetWarpMapTransferMode_Fail: // ワープマップ送信失敗(ワープマップ転送モードの取得失敗)
                    // Most failures are built as Message39, a newline and a parenthesised detail
                    // message. For example, GetWarpMapTransferMode_Fail yields Message39 + "\n(" +
                    // Message34 + ")".
                    msg = Properties.Resources.Message39 + "\n" + "(" + Properties.Resources.Message34 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSendResult.WarpMapTransferMode_NotOff: // ワープマップ送信失敗(ワープマップ転送モードがOFFになっていない)
                    msg = Properties.Resources.Message39 + "\n" + "(" + Properties.Resources.Message35 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSendResult.SetWarpMapTransferMode_Fail: // ワープマップ送信失敗(ワープマップ転送モードのOFFへ切り替え失敗)
                    msg = Properties.Resources.Message39 + "\n" + "(" + Properties.Resources.Message36 + ")";
                    CustomMsgBox.Show(this, msg , Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                // GetFtpStatus_Fail and GetFtpStatus_Fail2 build the identical text with
                // Message11, so the user sees no difference between the two.
                case WarpMapSendResult.GetFtpStatus_Fail: // ワープマップ送信失敗(FTPサーバー状態取得失敗)
                    msg = Properties.Resources.Message39 + "\n" + "(" + Properties.Resources.Message11 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSendResult.FtpMode_NotOff: // ワープマップ送信失敗(FTPサーバー動作モードがOFFになっていない)
                    msg = Properties.Resources.Message39 + "\n" + "(" + Properties.Resources.Message12 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSendResult.SetFtpMode_Fail: // ワープマップ送信失敗(FTPサーバー動作モードのOFFへ切り替え失敗)
                    msg = Properties.Resources.Message39 + "\n" + "(" + Properties.Resources.Message13 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSendResult.GetFtpStatus_Fail2: // ワープマップ送信失敗(FTPサーバー状態取得失敗2)
                    msg = Properties.Resources.Message39 + "\n" + "(" + Properties.Resources.Message11 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSendResult.FtpMode_NotWarping: // ワープマップ送信失敗(ワープマップ送信モードになっていない)
                    msg = Properties.Resources.Message39 + "\n" + "(" + Properties.Resources.Message25 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                // An upload failure shows Message39 alone, with no parenthesised detail.
                case WarpMapSendResult.Upload_Error: // ワープマップ送信失敗(ファイルアップロード失敗)
                    CustomMsgBox.Show(this, Properties.Resources.Message39, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSendResult.GetWarpMapTransferEnable_Fail: // ワープマップ送信失敗(ブレンド情報反映状態取得失敗)
                    msg = Properties.Resources.Message39 + "\n" + "(" + Properties.Resources.Message40 + ")";
                    CustomMsgBox.Show(this, msg , Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSendResult.WarpMapTransferEnable_NotEnable: // ワープマップ送信失敗(ブレンド情報反映状態が未反映の状態になっていない)
                    msg = Properties.Resources.Message39 + "\n" + "(" + Properties.Resources.Message41 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSendResult.WarpMapTransferUpdate_Fail: // ワープマップ送信失敗(ブレンド情報更新失敗)
                    msg = Properties.Resources.Message39 + "\n" + "(" + Properties.Resources.Message44 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                // Model-information failure uses Message53_1 on its own rather than the Message39
                // form.
                case WarpMapSendResult.GetModelInfo_Fail:   // モデル情報取得失敗
                    CustomMsgBox.Show(this, Properties.Resources.Message53_1, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                // Unlisted result values show nothing and still fall through to the refresh and
                // timer check.
                default:
                    break;
            }

            // Runs after the Yes/No flow or any error box has been dismissed, so the view is
            // redrawn for every path except the exception return.
            RefreshView(world);

            //プレビューモードならタイマー再開
            if (bPreviewMode && !pjTimer.IsEnabled)
            {
                // Restarts only when preview mode survived this handler, that is, when the success
                // path was not taken with a live preview socket, and only if the timer is not
                // already running.
                pjTimer.Start();
            }
        }

        // ブレンド情報送信スレッド処理完了イベント
        private void ftp_RunWorkerCompleted_SendBlend2(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Same entry sequence as the first handler: these steps happen before any early
            // return, so the window is usable again and the dialog closed on every path.
            this.IsEnabled = true;
            sendingMsg.Close();

            eOperationResultType result;

            // An exception in the worker ends the handler here, skipping messages, the refresh and
            // the timer restart.
            if (e.Error != null)
            {// 例外処理は無し
                m_ftpRunningFlg = false;
                return;
            }

            if (e.Cancelled)
            {// キャンセル処理は無し
                m_ftpRunningFlg = false;
            }

            m_ftpRunningFlg = false;			// FTP転送実行中フラグをリセット

            string msg = "";
            // The cases below mirror the first handler; only the success question, built from
            // Message31b_1 and Message31b_2, differs.
            switch ((WarpMapSendResult)e.Result)
            {
                case WarpMapSendResult.Success:        // FTP転送成功
                    msg = Properties.Resources.Message31b_1 + "\n"
                        + Properties.Resources.Message31b_2;
                    // Answering No skips every projector command and leaves preview mode and its
                    // connection unchanged.
                    if(CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // The open preview socket is reused when it exists; otherwise a
                        // short-lived connection is made in the else branch.
                        if(bPreviewMode && pjCommand != null && pjCommand.getSocket() != null)
                        {
                            ushort geoMode = 0;
                            result = pjCommand.OperationGet(eOperationId.GeometricMode, ref geoMode);
                            if (result == eOperationResultType.Success)
                            {
                                // For geometric mode 4 the chain is Preview→0, BlendingMode→0,
                                // then BlendingMode→2; any other mode gets only BlendingMode→2.
                                // ChangeWarpingMode follows only when the final write succeeds.
                                if (geoMode == 4)
                                {
                                    result = pjCommand.OperationSet(eOperationId.Preview, 0);
                                    if (result == eOperationResultType.Success)
                                    {
                                        result = pjCommand.OperationSet(eOperationId.BlendingMode, 0);
                                        if (result == eOperationResultType.Success)
                                        {
                                            result = pjCommand.OperationSet(eOperationId.BlendingMode, 2);
                                            if (result == eOperationResultType.Success)
                                            {
                                                // プレビュー解除前に接続しているプロジェクタの表示位置・サイズを変更
                                                ChangeWarpingMode();
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // A failure here leaves result non-Success, which triggers
                                    // Message52 after the socket is closed.
                                    result = pjCommand.OperationSet(eOperationId.BlendingMode, 2);
                                    if (result == eOperationResultType.Success)
                                    {
                                        // プレビュー解除前に接続しているプロジェクタの表示位置・サイズを変更
                                        ChangeWarpingMode();
                                    }
                                }
                            }

                            //プレビューの解除とプロジェクタとの接続をクローズ
                            pjTimer.Stop();
                            bPreviewMode = false;
                            // Preview mode is ended and the shared socket closed even when a
                            // command failed, so the final timer check will not restart pjTimer.
                            pjCommand.CloseSocket();

                            if (result != eOperationResultType.Success)
                            {
                                CustomMsgBox.Show(this, Properties.Resources.Message52, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                        else
                        {
                            // プロジェクタとの接続をオープン
                            PJCommand pjCommand1 = new PJCommand(m_pjModelInfo.getIPaddress(), 9720);
                            // The port is fixed at 9720 and the address comes from m_pjModelInfo.
                            // If the socket cannot be opened, no command is sent and only
                            // Message52 is shown.
                            if(pjCommand1.OpenSocket())
                            {
                                ushort geoMode=0;
                                result = pjCommand1.OperationGet(eOperationId.GeometricMode, ref geoMode);
                                if (result == eOperationResultType.Success)
                                {
                                    if (geoMode == 4)
                                    {
                                        // Each command is issued only when the previous one
                                        // returned Success, so a failure here skips both
                                        // BlendingMode writes and ChangeWarpingMode.
                                        result = pjCommand1.OperationSet(eOperationId.Preview, 0);
                                        if (result == eOperationResultType.Success)
                                        {
                                            result = pjCommand1.OperationSet(eOperationId.BlendingMode, 0);
                                            if (result == eOperationResultType.Success)
                                            {
                                                result = pjCommand1.OperationSet(eOperationId.BlendingMode, 2);
                                                if (result == eOperationResultType.Success)
                                                {
                                                    // プレビュー解除前に接続しているプロジェクタの表示位置・サイズを変更
                                                    ChangeWarpingMode();
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        result = pjCommand1.OperationSet(eOperationId.BlendingMode, 2);
                                        if (result == eOperationResultType.Success)
                                        {
                                            // プレビュー解除前に接続しているプロジェクタの表示位置・サイズを変更
                                            ChangeWarpingMode();
                                        }
                                    }
                                }

                                //プロジェクタとの接続をクローズ
                                pjCommand1.CloseSocket();

                                // The check comes after CloseSocket, so the temporary connection
                                // is released whether or not the chain succeeded.
                                if (result != eOperationResultType.Success)
                                {
                                    CustomMsgBox.Show(this, Properties.Resources.Message52, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                                }
                            }
                            else
                            {
                                // プロジェクタに接続できない
                                CustomMsgBox.Show(this, Properties.Resources.Message52, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                    }
                    break;
                // From here on each failure result only shows its error text and then continues to
                // the refresh.
                case WarpMapSendResult.IPAddress_Invalid:        // IPアドレス無効
                    CustomMsgBox.Show(this, Properties.Resources.Message10, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSendResult.GetPowerStatus_Fail: // ワープマップ送信失敗(電源状態の取得失敗)
                    CustomMsgBox.Show(this, Properties.Resources.Message32, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSendResult.PowerStatus_NotOn: // ワープマップ送信失敗(電源が入っていない)
                    CustomMsgBox.Show(this, Properties.Resources.Message33, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSendResult.GetWarpMapTransferMode_Fail: // ワープマップ送信失敗(ワープマップ転送モードの取得失敗)
                    msg = Properties.Resources.Message39 + "\n" + "(" + Properties.Resources.Message34 + ")";
                    CustomMsgBox.Show(this, msg , Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSendResult.WarpMapTransferMode_NotOff: // ワープマップ送信失敗(ワープマップ転送モードがOFFになっていない)
                    msg = Properties.Resources.Message39 + "\n" + "(" + Properties.Resources.Message35 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSendResult.SetWarpMapTransferMode_Fail: // ワープマップ送信失敗(ワープマップ転送モードのOFFへ切り替え失敗)
                    msg = Properties.Resources.Message39 + "\n" + "(" + Properties.Resources.Message36 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                // The detail text for both FTP status-read failures is Message11, so the two cases
                // produce the same dialog.
                case WarpMapSendResult.GetFtpStatus_Fail: // ワープマップ送信失敗(FTPサーバー状態取得失敗)
                    msg = Properties.Resources.Message39 + "\n" + "(" + Properties.Resources.Message11 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSendResult.FtpMode_NotOff: // ワープマップ送信失敗(FTPサーバー動作モードがOFFになっていない)
                    msg = Properties.Resources.Message39 + "\n" + "(" + Properties.Resources.Message12 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSendResult.SetFtpMode_Fail: // ワープマップ送信失敗(FTPサーバー動作モードのOFFへ切り替え失敗)
                    msg = Properties.Resources.Message39 + "\n" + "(" + Properties.Resources.Message13 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                // Identical message to GetFtpStatus_Fail above.
                case WarpMapSendResult.GetFtpStatus_Fail2: // ワープマップ送信失敗(FTPサーバー状態取得失敗2)
                    msg = Properties.Resources.Message39 + "\n" + "(" + Properties.Resources.Message11 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSendResult.FtpMode_NotWarping: // ワープマップ送信失敗(ワープマップ送信モードになっていない)
                    msg = Properties.Resources.Message39 + "\n" + "(" + Properties.Resources.Message25 + ")";
                    CustomMsgBox.Show(this, msg , Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                // The upload failure reports Message39 with no detail line.
                case WarpMapSendResult.Upload_Error: // ワープマップ送信失敗(ファイルアップロード失敗)
                    CustomMsgBox.Show(this, Properties.Resources.Message39, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSendResult.GetWarpMapTransferEnable_Fail: // ワープマップ送信失敗(ブレンド情報反映状態取得失敗)
                    msg = Properties.Resources.Message39 + "\n" + "(" + Properties.Resources.Message40 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSendResult.WarpMapTransferEnable_NotEnable: // ワープマップ送信失敗(ブレンド情報反映状態が未反映の状態になっていない)
                    msg = Properties.Resources.Message39 + "\n" + "(" + Properties.Resources.Message41 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSendResult.WarpMapTransferUpdate_Fail: // ワープマップ送信失敗(ブレンド情報更新失敗)
                    msg = Properties.Resources.Message39 + "\n" + "(" + Properties.Resources.Message44 + ")";
                    CustomMsgBox.Show(this, msg, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSendResult.GetModelInfo_Fail:   // モデル情報取得失敗
                    CustomMsgBox.Show(this, Properties.Resources.Message53_1, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                // An unrecognised result produces no dialog but still refreshes the view and
                // checks the timer.
                default:
                    break;
            }

            // Redraws the view with world after every non-exception outcome.
            RefreshView(world);

            //プレビューモードならタイマー再開
            if (bPreviewMode && !pjTimer.IsEnabled)
            {
                // Restarted only if preview mode is still set and the timer is stopped, which
                // cannot happen after the preview-socket success path because that path clears
                // bPreviewMode.
                pjTimer.Start();
            }
        }
        // ブレンド情報送信 ここまで===========================================================
    }
}
