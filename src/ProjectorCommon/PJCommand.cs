/*
 * Opens a TCP connection to a projector and exchanges fixed 13-byte command frames with it, built
 * by a native library, to set or read one operation value at a time. OpenSocket must succeed
 * before OperationSet or OperationGet, which return Error while the socket field is null;
 * CloseSocket shuts the socket down and clears that field. Connecting tries the configured port
 * and then a fallback port, and each attempt waits up to one second on a shared event. Both
 * operations send one frame, wait up to five seconds per read for a reply, and map the reply's
 * first byte to Success, Error or Timeout.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

using ProjectorCommon;

namespace ProjectorCommon
{
    // 外部DLLのインポート
    class PJCommand
    {
        /// <summary>
        /// Native helper that writes a command frame into buffer; callers here pass a 13-byte array
        /// with 13 as the last argument and don't read its bool result.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("HTCPJCMD.dll")]
        static extern bool HTCPJCMD_GetCommand(PJDraviriaAction Act, int cmdType, int SettingCode, Byte[] buffer, int p);

        // Construct
        public PJCommand(string ipAddr, int port)
        {
            this.destIPAddress = ipAddr;
            // Replaces the 9720 initializer; OpenSocket may later overwrite it with portNo_Sub.
            this.portNo = port;
            return;
        }

        // Define
        private string destIPAddress;                                   // 送信先IPｱﾄﾞﾚｽ

        private int portNo = 9720;                                       // ﾎﾟｰﾄ番号
        /// <summary>
        /// Fallback port that OpenSocket tries when the main port can't be reached within one
        /// second.
        /// </summary>
        private int portNo_Sub = 23;                                     // ﾎﾟｰﾄ番号

        private Socket sd;
        /// <summary>
        /// Signalled by ConnectCallback when a connect attempt completes, whether or not it
        /// succeeded; OpenSocket resets it before each attempt so a signal left from the first
        /// attempt can't satisfy the second wait.
        /// </summary>
        private ManualResetEvent connTimeout = new ManualResetEvent(false);

        // Method ソケット取得
        public Socket getSocket()
        {
            // Returns null before the first OpenSocket and after CloseSocket; after a failed
            // OpenSocket it returns the closed socket.
            return sd;
        }

        // ソケット接続処理
        private void ConnectCallback(IAsyncResult ar)
        {
            // Only wakes the waiting OpenSocket, which then calls EndConnect itself so that any
            // connect error surfaces there.
            connTimeout.Set();
        }

        // ソケットオープン処理
        public bool OpenSocket()
        {
            bool ret = false;
            bool bCheck = true;

            // 設定値が不正
            if ((destIPAddress.Length == 0) || (portNo <= 0))
            {
                // An empty address or a non-positive port fails at once, without creating a
                // socket.
                return ret;
            }

            // ソケット作成
            sd = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try
            {
                // ソケット接続
                connTimeout.Reset();
                IAsyncResult ar = sd.BeginConnect(System.Net.IPAddress.Parse(destIPAddress), portNo, new AsyncCallback(ConnectCallback), sd);

                // Waits at most 1000 ms; on expiry the thrown exception reaches the catch, which
                // closes the socket and leads to the fallback port.
                if (connTimeout.WaitOne(1000) == false)
                {
                    throw new System.Exception();
                }
                // EndConnect rethrows a refused or failed connection, so a quick refusal also
                // falls through to the fallback port.
                sd.EndConnect(ar);

                if (sd.Connected == false)
                {
                    throw new System.Exception();
                }
            }
            catch (System.Exception e)
            {
                e.Message.ToString();
                bCheck = false;
                // The closed socket can't be reused, so a fresh one is created for the fallback
                // attempt.
                sd.Close();
            }

            // サブポートチェック
            if (bCheck == false)
            {
                // ソケット作成
                sd = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                try
                {
                    // ソケット接続
                    connTimeout.Reset();
                    IAsyncResult ar = sd.BeginConnect(System.Net.IPAddress.Parse(destIPAddress), portNo_Sub, new AsyncCallback(ConnectCallback), sd);

                    if (connTimeout.WaitOne(1000) == false)
                    {
                        throw new System.Exception();
                    }
                    sd.EndConnect(ar);

                    if (sd.Connected == false)
                    {
                        throw new System.Exception();
                    }
                }
                catch (System.Exception e)
                {
                    e.Message.ToString();
                    ret = false;
                    sd.Close();
                    // Both ports failed: returns false and leaves sd set to the closed socket
                    // rather than null.
                    return ret;
                }

                // 一時的に変更
                portNo = portNo_Sub;
            }

            // True
            ret = true;

            // True after a connection on either port; after a fallback success portNo holds 23, so
            // later OpenSocket calls try 23 on both attempts.
            return ret;
        }

        // ソケットクローズ処理
        public bool CloseSocket()
        {
            // ソケットクローズ
            if (sd != null)
            {
                // Ends both directions before closing; nulling sd makes OperationSet and
                // OperationGet return Error until the next OpenSocket.
                sd.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                sd.Close();
                sd = null;
            }

            return true;
        }

        // 設定操作
        public WarpMapMaker2.eOperationResultType OperationSet(WarpMapMaker2.eOperationId OperationId, ushort Value)
        {
            WarpMapMaker2.eOperationResultType ret = WarpMapMaker2.eOperationResultType.Error;

            // ソケットが取れていなければ、エラーを返して抜ける
            if (sd == null)
            {
                return ret; //異常終了
            }

            // コマンド取得
            Byte[] cmd = new byte[13];
            // The OperationId, cast to ushort, becomes the command type, and Value widens to the
            // int setting code; the frame must fill all 13 bytes sent below.
            HTCPJCMD_GetCommand(PJDraviriaAction.Set, (ushort)OperationId, Value, cmd, 13);

            try
            {
                // コマンド送信
                if (sd.Send(cmd) == 13)
                {
                    // レスポンス受信
                    byte[] response;
                    // Each pass waits for the socket to become readable; a zero-byte read goes
                    // back to waiting, and any nonzero read ends the loop.
                    for (; ; )
                    {
                        // 読み取れるSocketが1つも存在しないためにSelect()メソッドがブロックした場合
                        // 5000000マイクロ秒(5秒)経過後に処理が解除される
                        ArrayList AL_sd = new ArrayList();
                        AL_sd.Add(sd);
                        // Select removes the socket from AL_sd if nothing is readable within
                        // 5,000,000 microseconds, so an empty list means the wait timed out.
                        Socket.Select(AL_sd, null, null, 5000000);

                        // 受信有無をチェック
                        if (AL_sd.Count <= 0)
                        {
                            ret = WarpMapMaker2.eOperationResultType.Timeout;
                            break;
                        }

                        // 読み込み用byte配列
                        response = new byte[32];

                        // 非ブロッキングモードでレスポンスを受信
                        if (sd.Receive(response) > 0)
                        {
                            // 成功
                            if (response[0] == 6)
                            {
                                // Only a first byte of 6 counts as success; any other first byte
                                // ends as Error, and the rest of the 32-byte buffer is not
                                // inspected.
                                ret = WarpMapMaker2.eOperationResultType.Success;
                                break;
                            }
                            // 無効な設定
                            else
                            {
                                ret = WarpMapMaker2.eOperationResultType.Error;
                                break;
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                e.Message.ToString();
                // Any socket exception, including use of a socket already closed by a failed
                // OpenSocket, is reported as Timeout rather than Error.
                ret = WarpMapMaker2.eOperationResultType.Timeout;
            }

            // If Send reports fewer than 13 bytes, ret stays Error and no reply is read.
            return ret;
        }

        // 設定値取得
        public WarpMapMaker2.eOperationResultType OperationGet(WarpMapMaker2.eOperationId OperationId, ref ushort Value)
        {
            WarpMapMaker2.eOperationResultType ret = WarpMapMaker2.eOperationResultType.Error;

            // ソケットが取れていなければ、エラーを返して抜ける
            if (sd == null)
            {
                return ret; //異常終了
            }

            // コマンド取得
            Byte[] cmd = new byte[13];
            // Get frames carry 0 as the setting code.
            HTCPJCMD_GetCommand(PJDraviriaAction.Get, (ushort)OperationId, 0, cmd, 13);

            try
            {
                // コマンド送信
                if (sd.Send(cmd) == 13)
                {
                    // レスポンス受信
                    byte[] response;
                    int RecvSize;
                    for (; ; )
                    {
                        // 読み取れるSocketが1つも存在しないためにSelect()メソッドがブロックした場合
                        // 5000000マイクロ秒(5秒)経過後に処理が解除される
                        ArrayList AL_sd = new ArrayList();
                        AL_sd.Add(sd);
                        Socket.Select(AL_sd, null, null, 5000000);

                        // 受信有無をチェック
                        if (AL_sd.Count <= 0)
                        {
                            // 0xFFFF marks Value as invalid on every path that is not a success.
                            Value = 0xFFFF;
                            ret = WarpMapMaker2.eOperationResultType.Timeout;
                            break;
                        }

                        // 読み込み用byte配列
                        response = new byte[32];

                        // 非ブロッキングモードでレスポンスを受信
                        RecvSize = sd.Receive(response);
                        // The reply's first byte decides the result: 0x06, 0x15, 0x1C and 0x1F are
                        // treated as refusal, 0x1D with at least three bytes carries a value, and
                        // anything else is an error.
                        if (RecvSize > 0)
                        {
                            // 要求拒否
                            if ((response[0] == (char)0x06) || (response[0] == (char)0x15) || (response[0] == (char)0x1C) || (response[0] == (char)0x1F))
                            {
                                Value = 0xFFFF;
                                ret = WarpMapMaker2.eOperationResultType.Error;
                                break;
                            }
                            // 成功
                            else if ((RecvSize >= 3) && (response[0] == (char)0x1D))
                            {
                                // Little-endian: response[1] is the low byte and response[2] the
                                // high byte, so the bytes 0x1D 0x34 0x12 give 0x12*0x100 + 0x34 =
                                // 0x1234 (4660).
                                Value = (ushort)(response[2] * 0x100 + response[1]);
                                ret = WarpMapMaker2.eOperationResultType.Success;
                                break;
                            }
                            // 異常
                            else
                            {
                                Value = 0xFFFF;
                                ret = WarpMapMaker2.eOperationResultType.Error;
                                break;
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                e.Message.ToString();
                Value = 0xFFFF;
                // An exception also sets Value to 0xFFFF and reports Timeout.
                ret = WarpMapMaker2.eOperationResultType.Timeout;
            }

            return ret;
        }
    }


}
