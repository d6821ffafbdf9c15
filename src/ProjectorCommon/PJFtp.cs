/*
 * Drives a projector over TCP to read and change settings and to move warp and blend maps to and
 * from numbered store slots. Each private getter or setter first picks port 9720 or 23 from
 * bDeltaModelFlag. It then either goes through pjCmd, when bPreviewMode is set and pjCmd has a
 * socket, or opens a fresh socket to destIPAddress, sends a 13-byte command built by
 * HTCPJCMD_GetCommand, waits up to five seconds for one reply and closes the socket. The public
 * workflows (save, load, preview, select) store destIPAddress, chain these calls in a fixed order
 * of checks and mode changes, and report the outcome through DoWorkEventArgs.Result as well as the
 * Boolean return. File transfer uses TFTPClient to ServiceIP for delta models and the
 * WarpMapSend.dll exports otherwise. All calls on one instance share destIPAddress, portNo and
 * connTimeout, which every call overwrites.
 */
using System;
using System.Net;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.ComponentModel;
using System.Collections;
using Comzept.Genesis.NetworkTools;
using WarpMapMaker2;

namespace ProjectorCommon {
    /// <summary>
    /// Holds the target address, model flags and the shared connect event; no socket stays open
    /// between calls, since each command opens and closes its own.
    /// </summary>
    internal class PJFtp {
        /// <summary>
        /// Target of every direct socket command, written only by the public workflow methods, so
        /// the getters and setters use the address the most recent workflow stored. It has no
        /// initializer and stays null until a workflow assigns it; an empty string makes each
        /// command return false without connecting.
        /// </summary>
        private String destIPAddress;
        /// <summary>
        /// First port tried for non-delta models.
        /// </summary>
        private const int TCP_PORT_9720 = 9720;
        /// <summary>
        /// Used at once for delta models, and as the single fallback port when a non-delta connect
        /// on 9720 fails.
        /// </summary>
        private const int TCP_PORT_23 = 23;
        /// <summary>
        /// Raw operation codes that are cast to eOperationId for pjCmd and passed as plain ints to
        /// HTCPJCMD_GetCommand, so both routes carry the same code.
        /// </summary>
        private const int OPERATION_MODEL_INFO = 0x1006;
        private const int OPERATION_FTP_MODE = 0x2A00;
        private const int OPERATION_WARP_MAP_LOAD = 0x2A01;
        private const int OPERATION_MENU_NETWORK = 0x2291;
        /// <summary>
        /// Only setLastError writes it and only getLastError reads it; none of the command or
        /// workflow methods set an error code here.
        /// </summary>
        private int LastError;
        /// <summary>
        /// Signalled by ConnectCallback when an asynchronous connect completes, whether it worked
        /// or not; each connect attempt resets it first and then waits up to 1000 ms on it. One
        /// event serves every connect made through this instance.
        /// </summary>
        private ManualResetEvent connTimeout = new ManualResetEvent(false);

        /// <summary>
        /// Native builder that fills the caller's buffer with the request bytes for an action, an
        /// operation code and a setting value; the last argument is the buffer length, 13 at every
        /// call site. Its Boolean result is ignored everywhere in this class.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("HTCPJCMD.dll")]
        private static extern Boolean HTCPJCMD_GetCommand(PJDraviriaAction Act, int cmdType, int SettingCode, Byte[] buffer, int p);

        /// <summary>
        /// Native warp-map upload to the projector at ipAddr from files in the folder srcPath; the
        /// first argument carries the store number, or 0 for the preview upload, and callers treat
        /// any nonzero return as failure.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("WarpMapSend.dll")]
        private static extern int WarpMapSend_UploadFile(int flag, String ipAddr, String srcPath);
        /// <summary>
        /// Blend-map upload with the same argument pattern; only BlendMap_Save calls it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("WarpMapSend.dll")]
        private static extern int BlendMapSend_UploadFile(int flag, String ipAddr, String srcPath);
        /// <summary>
        /// Native warp-map download into the folder destPath; WarpMap_Load treats any nonzero
        /// return as Download_Error.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("WarpMapSend.dll")]
        private static extern int WarpMapSend_DownloadFile(int flag, String ipAddr, String destPath);
        /// <summary>
        /// Blend-map download used only by BlendMap_Load, with the same nonzero-is-failure rule.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("WarpMapSend.dll")]
        private static extern int BlendMapSend_DownloadFile(int flag, String ipAddr, String destPath);

        /// <summary>
        /// When true and pjCmd has a socket, every getter and setter routes through pjCmd instead
        /// of opening its own socket; WarpMap_Preview_Off also restores the saved warping mode only
        /// while it is true.
        /// </summary>
        public Boolean bPreviewMode;
        /// <summary>
        /// Command channel used in preview mode; a null reference, or one whose getSocket returns
        /// null, sends the methods down the direct-socket path.
        /// </summary>
        public PJCommand pjCmd;
        /// <summary>
        /// Expected resolution code; workflows compare it with bits 11 to 15 of the model-info word
        /// and stop with Resolution_Unmatch when they differ.
        /// </summary>
        public int currentResolution;
        /// <summary>
        /// Warping mode read by WarpMap_Preview_On before it forces mode 0; written only when that
        /// workflow succeeds and read by WarpMap_Preview_Off to put the mode back.
        /// </summary>
        public int previousWarpingMode;
        /// <summary>
        /// Consulted only by the non-delta branch of WarpMap_Load, where it adds a
        /// SetWarpMapLoad(2) step before the download.
        /// </summary>
        public Boolean bMultimediaBoardFlag;
        /// <summary>
        /// Selects the model variant: delta models use port 23 with no second port, move files by
        /// TFTP to ServiceIP, and get a true Success from BlendMap_Save and BlendMap_Load without
        /// any projector traffic.
        /// </summary>
        public Boolean bDeltaModelFlag;
        /// <summary>
        /// Port of the first connect attempt; every getter and setter rewrites it from
        /// bDeltaModelFlag on entry, so this starting value matters only until the first call.
        /// </summary>
        private int portNo = TCP_PORT_9720;
        public String ServiceIP = "";

        /// <summary>
        /// Has no setup to perform and always returns true; no other member depends on it having
        /// been called.
        /// </summary>
        public Boolean init() {

            Boolean bResult = true;

            return bResult;
        }

        /// <summary>
        /// Runs when BeginConnect finishes and only wakes the waiting caller; EndConnect is left to
        /// that caller, which then sees any connect error as an exception.
        /// </summary>
        private void ConnectCallback(IAsyncResult ar) {

          connTimeout.Set();
        }

        /// <summary>
        /// Stores a code for getLastError; no other member reads or writes LastError.
        /// </summary>
        public void setLastError(int errorCode) {
            LastError = errorCode;
        }
        public int getLastError() {
            return LastError;
        }

        /// <summary>
        /// Reads the model-info word (operation 0x1006) into value and returns true only when a
        /// well-formed reply arrives. Every getter in this class follows the same steps: a
        /// preview-mode shortcut through pjCmd, a direct connect capped at one second, one retry on
        /// port 23 for non-delta models, a 13-byte request, and decoding of the first reply packet.
        /// Most failures set value to -1, but an empty destIPAddress, a failed pjCmd call or a
        /// short send can leave it as the caller passed it.
        /// </summary>
        private Boolean GetModelInfo_1006(ref int value) {

            Boolean bResult = false;
            Boolean bConnResult = true;

            // Chosen on every call, so the port always follows the current value of
            // bDeltaModelFlag.
            if (bDeltaModelFlag) {
                portNo = TCP_PORT_23;
            } else {
                portNo = TCP_PORT_9720;
            }

            // Preview-mode shortcut: pjCmd already holds a connection, so the request goes through
            // it and this method opens no socket of its own.
            if (bPreviewMode && pjCmd != null && pjCmd.getSocket() != null) {

                UInt16 wu16Data = 0;

                if (pjCmd.OperationGet((eOperationId)OPERATION_MODEL_INFO, ref wu16Data) == eOperationResultType.Success) {
                    bResult = true;
                    // The unsigned 16-bit result widens to int without sign change, so 0xFFFF
                    // arrives as 65535, never as -1.
                    value = wu16Data;
                }

                return (bResult);
            }

            // No target to connect to; returns false without touching value.
            if (destIPAddress.Length == 0) {
                return (bResult);
            }

            // IPAddress.Parse sits outside every try block, so a malformed address string raises
            // FormatException to the caller rather than producing a false return.
            IPAddress ipAddress = IPAddress.Parse(destIPAddress);
            // AddressFamily.InterNetwork limits the direct path to IPv4 addresses.
            Socket sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try {
                // Reset before BeginConnect so a signal left over from an earlier connect cannot
                // satisfy this wait.
                connTimeout.Reset();
                // The connect runs asynchronously so the wait below can cap it at 1000 ms; the
                // socket itself is passed as the callback state.
                IAsyncResult asyncResult = sk.BeginConnect(ipAddress, portNo, new AsyncCallback(ConnectCallback), sk);
                // A false return means the connect did not complete within one second; throwing
                // moves control to the catch, which closes the socket.
                if (! connTimeout.WaitOne(1000)) {
                    throw new Exception();
                }
                // EndConnect rethrows any error from the attempt, such as a refused connection,
                // which lands in the same catch.
                sk.EndConnect(asyncResult);
                if (!sk.Connected) {
                    throw new Exception();
                }
            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());

                // Set to -1 even on non-delta models that go on to the port-23 retry, so a later
                // short send still leaves -1 in value.
                value = -1;
                bConnResult = false;

                sk.Close();
            }

            if (bConnResult == false) {
                // Delta models already connected on port 23 in the first attempt, so there is no
                // other port to fall back to.
                if (bDeltaModelFlag) {
                    value = -1;
                    bResult = false;
                    return (bResult);
                }
                // The closed socket cannot be reused, so a new one is created for the fallback
                // connect on port 23.
                sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                try {
                    connTimeout.Reset();
                    IAsyncResult asyncResult = sk.BeginConnect(ipAddress, TCP_PORT_23, new AsyncCallback(ConnectCallback), sk);
                    if (! connTimeout.WaitOne(1000)) {
                        throw new Exception();
                    }
                    sk.EndConnect(asyncResult);
                    if (!sk.Connected) {
                        throw new Exception();
                    }
                } catch (Exception ex) {

                    Console.WriteLine(ex.ToString());

                    value = -1;
                    bResult = false;

                    sk.Close();
                    return (bResult);
                }
            }

            try {

                // Requests are a fixed 13 bytes, filled by the native builder with the Get action
                // and a setting value of 0.
                const int len = 13;
                Byte[] buffer = new Byte[len];

                HTCPJCMD_GetCommand(PJDraviriaAction.Get, OPERATION_MODEL_INFO, 0, buffer, len);

                // Send must report all 13 bytes; otherwise no reply is read and bResult stays
                // false.
                if (sk.Send(buffer) == len) {

                    int size = 0;
                    const int revSize = 32;

                    do {
                        // Socket.Select removes sockets that are not readable from the list, so a
                        // fresh list is built for each wait.
                        ArrayList checkRead = new ArrayList { sk };
                        const int timeout = 5000000; // microsecond
                        Socket.Select(checkRead, null, null, timeout);

                        // An emptied list means nothing became readable within five seconds; the
                        // loop ends with failure and size still 0.
                        if (checkRead.Count <= 0) {
                            value = -1;
                            bResult = false;
                            break;
                        }

                        // Only this single Receive of up to 32 bytes is decoded; data arriving in
                        // a later packet is never read.
                        buffer = new Byte[revSize];
                        size = sk.Receive(buffer);

                    } while (size <= 0);


                    // A first byte of 0x06, 0x15, 0x1c or 0x1f is treated as failure for a read,
                    // since the value is only taken from a reply starting with 0x1d.
                    if (size <= 0 || buffer[0] == 0x06 || buffer[0] == 0x15 || buffer[0] == 0x1c || buffer[0] == 0x1f) {
                        value = -1;
                        bResult = false;

                    } else if (size > 2 && buffer[0] == 0x1d) {
                        // The value is little-endian in bytes 1 and 2 after the 0x1d marker; for
                        // example 1d 34 12 gives (0x12 << 8) + 0x34 = 0x1234, or 4660. The size >
                        // 2 test guarantees buffer[2] came from the reply.
                        value = (((int)buffer[2]) << 8) + buffer[1];
                        bResult = true;

                    } else {
                        value = -1;
                        bResult = false;
                    }
                }
                // Runs after a short send too, so both directions are shut before the socket is
                // released below.
                sk.Shutdown(SocketShutdown.Both);

            } catch (Exception ex) {

                // Any socket error during send, select or receive ends here with value -1 and
                // false.
                Console.WriteLine(ex.ToString());

                value = -1;
                bResult = false;
            }

            // Reached on every path that got past the connect stage, including after an exception
            // above.
            sk.Close();

            return (bResult);
        }
        /// <summary>
        /// Same request, retry and decoding as GetModelInfo_1006, for eOperationId.Power; the
        /// workflows treat a decoded 1 as powered on and stop on any other value.
        /// </summary>
        private Boolean GetPowerStatus(ref int value) {

            Boolean bResult = false;
            Boolean bConnResult = true;

            if (bDeltaModelFlag) {
                portNo = TCP_PORT_23;
            } else {
                portNo = TCP_PORT_9720;
            }

            // The preview shortcut passes the enum member directly here, while the model-info and
            // FTP reads cast their raw codes.
            if (bPreviewMode && pjCmd != null && pjCmd.getSocket() != null) {

                UInt16 wu16Data = 0;

                if (pjCmd.OperationGet(eOperationId.Power, ref wu16Data) == eOperationResultType.Success) {
                    bResult = true;
                    value = (int)wu16Data;
                }

                return (bResult);
            }

            if (destIPAddress.Length == 0) {
                return (bResult);
            }

            IPAddress ipAddress = IPAddress.Parse(destIPAddress);
            Socket sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try {
                connTimeout.Reset();
                IAsyncResult asyncResult = sk.BeginConnect(ipAddress, portNo, new AsyncCallback(ConnectCallback), sk);
                if (! connTimeout.WaitOne(1000)) {
                    throw new Exception();
                }
                sk.EndConnect(asyncResult);
                if (!sk.Connected) {
                    throw new Exception();
                }
            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());

                value = -1;
                bConnResult = false;

                sk.Close();
            }

            // Reached only after the first connect failed; for non-delta models the port-23 retry
            // follows, for delta models the call ends here with -1.
            if (bConnResult == false) {
                if (bDeltaModelFlag) {
                    value = -1;
                    bResult = false;
                    return (bResult);
                }
                sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                try {
                    connTimeout.Reset();
                    IAsyncResult asyncResult = sk.BeginConnect(ipAddress, TCP_PORT_23, new AsyncCallback(ConnectCallback), sk);
                    if (! connTimeout.WaitOne(1000)) {
                        throw new Exception();
                    }
                    sk.EndConnect(asyncResult);
                    if (!sk.Connected) {
                        throw new Exception();
                    }
                } catch (Exception ex) {

                    Console.WriteLine(ex.ToString());

                    value = -1;
                    bResult = false;

                    sk.Close();
                    return (bResult);
                }
            }

            try {

                const int len = 13;
                Byte[] buffer = new Byte[len];

                // The enum is cast to int for the native builder, so the pjCmd route and the
                // socket route name the same operation.
                HTCPJCMD_GetCommand(PJDraviriaAction.Get, (int)eOperationId.Power, 0, buffer, len);

                if (sk.Send(buffer) == len) {

                    int size = 0;
                    const int revSize = 32;

                    do {
                        ArrayList checkRead = new ArrayList { sk };
                        const int timeout = 5000000; // microsecond
                        Socket.Select(checkRead, null, null, timeout);

                        if (checkRead.Count <= 0) {
                            value = -1;
                            bResult = false;
                            break;
                        }

                        buffer = new Byte[revSize];
                        // A 32-byte buffer is allocated afresh on every pass, so a zero-length
                        // read cannot leave stale bytes for the checks below.
                        size = sk.Receive(buffer);
                    } while (size <= 0);

                    // Same decoding rules as the model-info read: only a reply of three or more
                    // bytes starting with 0x1d yields a value.
                    if (size <= 0 || buffer[0] == 0x06 || buffer[0] == 0x15 || buffer[0] == 0x1c || buffer[0] == 0x1f) {
                        value = -1;
                        bResult = false;

                    } else if (size > 2 && buffer[0] == 0x1d) {
                        value = (((int)buffer[2]) << 8) + buffer[1];
                        bResult = true;

                    } else {
                        value = -1;
                        bResult = false;
                    }
                }
                sk.Shutdown(SocketShutdown.Both);

            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());

                value = -1;
                bResult = false;
            }

            sk.Close();

            return (bResult);
        }
        /// <summary>
        /// Reads the FTP-mode word (operation 0x2A00). The workflows compare it with 0 for off and
        /// with the mode they need: 1 in the delta and preview paths, 2 for non-delta warp
        /// transfers and 3 for blend transfers.
        /// </summary>
        private Boolean GetFtpStatus(ref int value) {

            Boolean bResult = false;
            Boolean bConnResult = true;

            if (bDeltaModelFlag) {
                portNo = TCP_PORT_23;
            } else {
                portNo = TCP_PORT_9720;
            }

            if (bPreviewMode && pjCmd != null && pjCmd.getSocket() != null) {

                UInt16 wu16Data = 0;

                // The raw 0x2A00 code is cast to eOperationId for pjCmd, the same cast used by
                // SetFtpStatus.
                if (pjCmd.OperationGet((eOperationId)OPERATION_FTP_MODE, ref wu16Data) == eOperationResultType.Success) {
                    bResult = true;
                    value = (int)wu16Data;
                }

                return (bResult);
            }

            if (destIPAddress.Length == 0) {
                return (bResult);
            }

            IPAddress ipAddress = IPAddress.Parse(destIPAddress);
            Socket sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try {
                connTimeout.Reset();
                IAsyncResult asyncResult = sk.BeginConnect(ipAddress, portNo, new AsyncCallback(ConnectCallback), sk);
                if (! connTimeout.WaitOne(1000)) {
                    throw new Exception();
                }
                sk.EndConnect(asyncResult);
                if (!sk.Connected) {
                    throw new Exception();
                }
            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());

                value = -1;
                bConnResult = false;

                sk.Close();
            }

            // As in the other getters, a failed first connect means -1 for delta models and a
            // single retry on port 23 otherwise.
            if (bConnResult == false) {
                if (bDeltaModelFlag) {
                    value = -1;
                    bResult = false;
                    return (bResult);
                }
                sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                try {
                    connTimeout.Reset();
                    IAsyncResult asyncResult = sk.BeginConnect(ipAddress, TCP_PORT_23, new AsyncCallback(ConnectCallback), sk);
                    if (! connTimeout.WaitOne(1000)) {
                        throw new Exception();
                    }
                    sk.EndConnect(asyncResult);
                    if (!sk.Connected) {
                        throw new Exception();
                    }
                } catch (Exception ex) {

                    Console.WriteLine(ex.ToString());

                    value = -1;
                    bResult = false;

                    sk.Close();
                    return (bResult);
                }
            }

            try {

                const int len = 13;
                Byte[] buffer = new Byte[len];

                // Get action with setting 0; the mode being asked about is named only by the
                // operation code.
                HTCPJCMD_GetCommand(PJDraviriaAction.Get, OPERATION_FTP_MODE, 0, buffer, len);

                if (sk.Send(buffer) == len) {

                    int size = 0;
                    const int revSize = 32;

                    // Repeats only while Receive returns 0 bytes and Select keeps reporting the
                    // socket as readable; a five-second silence ends it.
                    do {
                        ArrayList checkRead = new ArrayList { sk };
                        const int timeout = 5000000; // microsecond
                        Socket.Select(checkRead, null, null, timeout);

                        if (checkRead.Count <= 0) {
                            value = -1;
                            bResult = false;
                            break;
                        }

                        buffer = new Byte[revSize];
                        size = sk.Receive(buffer);
                    } while (size <= 0);

                    if (size <= 0 || buffer[0] == 0x06 || buffer[0] == 0x15 || buffer[0] == 0x1c || buffer[0] == 0x1f) {
                        value = -1;
                        bResult = false;

                    } else if (size > 2 && buffer[0] == 0x1d) {
                        value = (((int)buffer[2]) << 8) + buffer[1];
                        bResult = true;

                    } else {
                        value = -1;
                        bResult = false;
                    }
                }
                sk.Shutdown(SocketShutdown.Both);

            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());

                value = -1;
                bResult = false;
            }

            sk.Close();

            return (bResult);
        }
        /// <summary>
        /// Writes param as the FTP-mode setting. Unlike the getters, success depends only on the
        /// first reply byte being 0x06; any other first byte, an empty reply or five seconds of
        /// silence returns false. There is no out value, so the failure paths only set bResult.
        /// </summary>
        private Boolean SetFtpStatus(int param) {

            Boolean bResult = false;
            Boolean bConnResult = true;

            if (bDeltaModelFlag) {
                portNo = TCP_PORT_23;
            } else {
                portNo = TCP_PORT_9720;
            }

            if (bPreviewMode && pjCmd != null && pjCmd.getSocket() != null) {

                // param is narrowed to UInt16 in an unchecked cast, so values outside 0 to 65535
                // wrap; 65537, for example, is sent as 1.
                if (pjCmd.OperationSet((eOperationId)OPERATION_FTP_MODE, (UInt16)param) == eOperationResultType.Success) {
                    bResult = true;
                }

                return (bResult);
            }

            if (destIPAddress.Length == 0) {
                return (bResult);
            }

            IPAddress ipAddress = IPAddress.Parse(destIPAddress);
            Socket sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try {
                connTimeout.Reset();
                IAsyncResult asyncResult = sk.BeginConnect(ipAddress, portNo, new AsyncCallback(ConnectCallback), sk);
                if (! connTimeout.WaitOne(1000)) {
                    throw new Exception();
                }
                sk.EndConnect(asyncResult);
                if (!sk.Connected) {
                    throw new Exception();
                }
            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());

                // No value to clear here; only the connect outcome is recorded for the fallback
                // decision below.
                bConnResult = false;

                sk.Close();
            }

            // Delta models stop after one failed connect; non-delta models try port 23 once before
            // giving up.
            if (bConnResult == false) {
                if (bDeltaModelFlag) {
                    bResult = false;
                    return (bResult);
                }
                sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                try {
                    connTimeout.Reset();
                    IAsyncResult asyncResult = sk.BeginConnect(ipAddress, TCP_PORT_23, new AsyncCallback(ConnectCallback), sk);
                    if (! connTimeout.WaitOne(1000)) {
                        throw new Exception();
                    }
                    sk.EndConnect(asyncResult);
                    if (!sk.Connected) {
                        throw new Exception();
                    }
                } catch (Exception ex) {

                    Console.WriteLine(ex.ToString());
                    bResult = false;

                    sk.Close();
                    return (bResult);
                }
            }

            try {

                const int len = 13;
                Byte[] buffer = new Byte[len];

                // The Set action carries param as the setting value inside the 13-byte request.
                HTCPJCMD_GetCommand(PJDraviriaAction.Set, OPERATION_FTP_MODE, param, buffer, len);

                if (sk.Send(buffer) == len) {

                    int size = 0;
                    const int revSize = 32;

                    // Same wait-and-receive loop as the getters: at most five seconds per wait,
                    // repeated only while reads return nothing.
                    do {
                        ArrayList checkRead = new ArrayList { sk };
                        const int timeout = 5000000; // microsecond
                        Socket.Select(checkRead, null, null, timeout);

                        // A timeout leaves size at 0, which the 0x06 test below also turns into
                        // false.
                        if (checkRead.Count <= 0) {
                            bResult = false;
                            break;
                        }

                        buffer = new Byte[revSize];
                        size = sk.Receive(buffer);
                    } while (size <= 0);

                    // Only 0x06 as first byte counts as accepted; a 0x1d value reply, which a
                    // getter would decode, is a failure here.
                    if (size > 0 && buffer[0] == 0x06) {
                        bResult = true;

                    } else {
                        bResult = false;
                    }
                }
                // Shut down and closed on every completed exchange, so each set uses its own
                // short-lived connection.
                sk.Shutdown(SocketShutdown.Both);

            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());
                bResult = false;
            }

            sk.Close();

            return (bResult);
        }
        /// <summary>
        /// Writes param to operation 0x2A01 with the common set pattern; only WarpMap_Load calls
        /// it, passing 2 on non-delta models with bMultimediaBoardFlag set.
        /// </summary>
        private Boolean SetWarpMapLoad(int param) {

            Boolean bResult = false;
            Boolean bConnResult = true;

            if (bDeltaModelFlag) {
                portNo = TCP_PORT_23;
            } else {
                portNo = TCP_PORT_9720;
            }

            // With pjCmd connected in preview mode the request goes through it and destIPAddress
            // is never read.
            if (bPreviewMode && pjCmd != null && pjCmd.getSocket() != null) {

                if (pjCmd.OperationSet((eOperationId)OPERATION_WARP_MAP_LOAD, (UInt16)param) == eOperationResultType.Success) {
                    bResult = true;
                }

                return (bResult);
            }

            if (destIPAddress.Length == 0) {
                return (bResult);
            }

            IPAddress ipAddress = IPAddress.Parse(destIPAddress);
            Socket sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try {
                connTimeout.Reset();
                IAsyncResult asyncResult = sk.BeginConnect(ipAddress, portNo, new AsyncCallback(ConnectCallback), sk);
                if (! connTimeout.WaitOne(1000)) {
                    throw new Exception();
                }
                sk.EndConnect(asyncResult);
                if (!sk.Connected) {
                    throw new Exception();
                }
            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());

                bConnResult = false;

                sk.Close();
            }

            if (bConnResult == false) {
                if (bDeltaModelFlag) {
                    bResult = false;
                    return (bResult);
                }
                sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                try {
                    connTimeout.Reset();
                    IAsyncResult asyncResult = sk.BeginConnect(ipAddress, TCP_PORT_23, new AsyncCallback(ConnectCallback), sk);
                    if (! connTimeout.WaitOne(1000)) {
                        throw new Exception();
                    }
                    sk.EndConnect(asyncResult);
                    if (!sk.Connected) {
                        throw new Exception();
                    }
                } catch (Exception ex) {

                    Console.WriteLine(ex.ToString());
                    bResult = false;

                    sk.Close();
                    return (bResult);
                }
            }

            try {

                const int len = 13;
                Byte[] buffer = new Byte[len];

                // Carries param as the setting of operation 0x2A01 in the 13-byte request.
                HTCPJCMD_GetCommand(PJDraviriaAction.Set, OPERATION_WARP_MAP_LOAD, param, buffer, len);

                if (sk.Send(buffer) == len) {

                    int size = 0;
                    const int revSize = 32;

                    do {
                        ArrayList checkRead = new ArrayList { sk };
                        const int timeout = 5000000; // microsecond
                        Socket.Select(checkRead, null, null, timeout);

                        if (checkRead.Count <= 0) {
                            bResult = false;
                            break;
                        }

                        buffer = new Byte[revSize];
                        size = sk.Receive(buffer);
                    } while (size <= 0);

                    // Acceptance means a first reply byte of 0x06; anything else, including no
                    // reply, fails the load step.
                    if (size > 0 && buffer[0] == 0x06) {
                        bResult = true;

                    } else {
                        bResult = false;
                    }
                }
                sk.Shutdown(SocketShutdown.Both);

            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());
                bResult = false;
            }

            sk.Close();

            return (bResult);
        }
        /// <summary>
        /// Reads the warp-map transfer mode; the non-delta branch of WarpMap_Save requires it to be
        /// 0 before switching it to 1.
        /// </summary>
        private Boolean GetWarpMapTransferMode(ref int value) {

            Boolean bResult = false;
            Boolean bConnResult = true;

            if (bDeltaModelFlag) {
                portNo = TCP_PORT_23;
            } else {
                portNo = TCP_PORT_9720;
            }

            if (bPreviewMode && pjCmd != null && pjCmd.getSocket() != null) {

                UInt16 wu16Data = 0;

                // Preview-mode route; a failed pjCmd read returns false and leaves value
                // unchanged.
                if (pjCmd.OperationGet(eOperationId.WarpMapTransferMode, ref wu16Data) == eOperationResultType.Success) {
                    bResult = true;
                    value = (int)wu16Data;
                }

                return (bResult);
            }

            if (destIPAddress.Length == 0) {
                return (bResult);
            }

            IPAddress ipAddress = IPAddress.Parse(destIPAddress);
            Socket sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try {
                connTimeout.Reset();
                IAsyncResult asyncResult = sk.BeginConnect(ipAddress, portNo, new AsyncCallback(ConnectCallback), sk);
                if (! connTimeout.WaitOne(1000)) {
                    throw new Exception();
                }
                sk.EndConnect(asyncResult);
                if (!sk.Connected) {
                    throw new Exception();
                }
            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());

                value = -1;
                bConnResult = false;

                sk.Close();
            }

            if (bConnResult == false) {
                if (bDeltaModelFlag) {
                    value = -1;
                    bResult = false;
                    return (bResult);
                }
                sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                try {
                    connTimeout.Reset();
                    IAsyncResult asyncResult = sk.BeginConnect(ipAddress, TCP_PORT_23, new AsyncCallback(ConnectCallback), sk);
                    if (! connTimeout.WaitOne(1000)) {
                        throw new Exception();
                    }
                    sk.EndConnect(asyncResult);
                    if (!sk.Connected) {
                        throw new Exception();
                    }
                } catch (Exception ex) {

                    Console.WriteLine(ex.ToString());

                    value = -1;
                    bResult = false;

                    sk.Close();
                    return (bResult);
                }
            }

            try {

                const int len = 13;
                Byte[] buffer = new Byte[len];

                // Request built with eOperationId.WarpMapTransferMode cast to int and setting 0.
                HTCPJCMD_GetCommand(PJDraviriaAction.Get, (int)eOperationId.WarpMapTransferMode, 0, buffer, len);

                if (sk.Send(buffer) == len) {
                    int size = 0;
                    const int revSize = 32;

                    do {
                        ArrayList checkRead = new ArrayList { sk };
                        const int timeout = 5000000; // microsecond
                        Socket.Select(checkRead, null, null, timeout);

                        if (checkRead.Count <= 0) {
                            value = -1;
                            bResult = false;
                            break;
                        }

                        buffer = new Byte[revSize];
                        size = sk.Receive(buffer);
                    } while (size <= 0);

                    if (size <= 0 || buffer[0] == 0x06 || buffer[0] == 0x15 || buffer[0] == 0x1c || buffer[0] == 0x1f) {
                        value = -1;
                        bResult = false;

                    } else if (size > 2 && buffer[0] == 0x1d) {
                        // Decoded value is little-endian from bytes 1 and 2, so a reply of 1d 00
                        // 00 yields 0, the state the save path requires.
                        value = (((int)buffer[2]) << 8) + buffer[1];
                        bResult = true;

                    } else {
                        value = -1;
                        bResult = false;
                    }
                }
                sk.Shutdown(SocketShutdown.Both);

            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());

                value = -1;
                bResult = false;
            }

            sk.Close();

            return (bResult);
        }
        /// <summary>
        /// Blend counterpart read by BlendMap_Save, which also requires it to be 0 before setting
        /// 1.
        /// </summary>
        private Boolean GetBlendMapTransferMode(ref int value) {

            Boolean bResult = false;
            Boolean bConnResult = true;

            if (bDeltaModelFlag) {
                portNo = TCP_PORT_23;
            } else {
                portNo = TCP_PORT_9720;
            }

            if (bPreviewMode && pjCmd != null && pjCmd.getSocket() != null) {

                UInt16 wu16Data = 0;

                // Uses eOperationId.BlendMapTransferMode; the socket route below sends the same
                // member cast to int.
                if (pjCmd.OperationGet(eOperationId.BlendMapTransferMode, ref wu16Data) == eOperationResultType.Success) {
                    bResult = true;
                    value = (int)wu16Data;
                }

                return (bResult);
            }

            if (destIPAddress.Length == 0) {
                return (bResult);
            }

            IPAddress ipAddress = IPAddress.Parse(destIPAddress);
            Socket sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try {
                connTimeout.Reset();
                IAsyncResult asyncResult = sk.BeginConnect(ipAddress, portNo, new AsyncCallback(ConnectCallback), sk);
                if (! connTimeout.WaitOne(1000)) {
                    throw new Exception();
                }
                sk.EndConnect(asyncResult);
                if (!sk.Connected) {
                    throw new Exception();
                }
            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());

                value = -1;
                bConnResult = false;

                sk.Close();
            }

            if (bConnResult == false) {
                if (bDeltaModelFlag) {
                    value = -1;
                    bResult = false;
                    return (bResult);
                }
                sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                try {
                    connTimeout.Reset();
                    IAsyncResult asyncResult = sk.BeginConnect(ipAddress, TCP_PORT_23, new AsyncCallback(ConnectCallback), sk);
                    if (! connTimeout.WaitOne(1000)) {
                        throw new Exception();
                    }
                    sk.EndConnect(asyncResult);
                    if (!sk.Connected) {
                        throw new Exception();
                    }
                } catch (Exception ex) {

                    Console.WriteLine(ex.ToString());

                    value = -1;
                    bResult = false;

                    sk.Close();
                    return (bResult);
                }
            }

            try {

                const int len = 13;
                Byte[] buffer = new Byte[len];

                // Get action, setting 0, for the blend transfer mode.
                HTCPJCMD_GetCommand(PJDraviriaAction.Get, (int)eOperationId.BlendMapTransferMode, 0, buffer, len);

                if (sk.Send(buffer) == len) {

                    int size = 0;
                    const int revSize = 32;

                    do {
                        ArrayList checkRead = new ArrayList { sk };
                        const int timeout = 5000000; // microsecond
                        Socket.Select(checkRead, null, null, timeout);

                        if (checkRead.Count <= 0) {
                            value = -1;
                            bResult = false;
                            break;
                        }

                        buffer = new Byte[revSize];
                        size = sk.Receive(buffer);
                    } while (size <= 0);

                    if (size <= 0 || buffer[0] == 0x06 || buffer[0] == 0x15 || buffer[0] == 0x1c || buffer[0] == 0x1f) {
                        value = -1;
                        bResult = false;

                    } else if (size > 2 && buffer[0] == 0x1d) {
                        value = (((int)buffer[2]) << 8) + buffer[1];
                        bResult = true;

                    } else {
                        value = -1;
                        bResult = false;
                    }
                }
                sk.Shutdown(SocketShutdown.Both);

            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());

                value = -1;
                bResult = false;
            }

            sk.Close();

            return (bResult);
        }
        /// <summary>
        /// Writes the warp-map transfer mode. WarpMap_Save sets 1 before the upload and 0
        /// afterwards, and also sets 0 on every failure once the 1 has been accepted, ignoring the
        /// result of that reset.
        /// </summary>
        private Boolean SetWarpMapTransferMode(int param) {

            Boolean bResult = false;
            Boolean bConnResult = true;

            if (bDeltaModelFlag) {
                portNo = TCP_PORT_23;
            } else {
                portNo = TCP_PORT_9720;
            }

            if (bPreviewMode && pjCmd != null && pjCmd.getSocket() != null) {

                // Preview-mode route, with param narrowed to UInt16.
                if (pjCmd.OperationSet(eOperationId.WarpMapTransferMode, (UInt16)param) == eOperationResultType.Success) {
                    bResult = true;
                }

                return (bResult);
            }

            if (destIPAddress.Length == 0) {
                return (bResult);
            }

            IPAddress ipAddress = IPAddress.Parse(destIPAddress);
            Socket sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try {
                connTimeout.Reset();
                IAsyncResult asyncResult = sk.BeginConnect(ipAddress, portNo, new AsyncCallback(ConnectCallback), sk);
                if (! connTimeout.WaitOne(1000)) {
                    throw new Exception();
                }
                sk.EndConnect(asyncResult);
                if (!sk.Connected) {
                    throw new Exception();
                }
            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());

                bConnResult = false;

                sk.Close();
            }

            if (bConnResult == false) {
                if (bDeltaModelFlag) {
                    bResult = false;
                    return (bResult);
                }
                sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                try {
                    connTimeout.Reset();
                    IAsyncResult asyncResult = sk.BeginConnect(ipAddress, TCP_PORT_23, new AsyncCallback(ConnectCallback), sk);
                    if (! connTimeout.WaitOne(1000)) {
                        throw new Exception();
                    }
                    sk.EndConnect(asyncResult);
                    if (!sk.Connected) {
                        throw new Exception();
                    }
                } catch (Exception ex) {

                    Console.WriteLine(ex.ToString());
                    bResult = false;

                    sk.Close();
                    return (bResult);
                }
            }

            try {

                const int len = 13;
                Byte[] buffer = new Byte[len];

                // Set action with param as the value; the save path passes only 0 or 1.
                HTCPJCMD_GetCommand(PJDraviriaAction.Set, (int)eOperationId.WarpMapTransferMode, param, buffer, len);

                if (sk.Send(buffer) == len) {

                    int size = 0;
                    const int revSize = 32;

                    do {
                        ArrayList checkRead = new ArrayList { sk };
                        const int timeout = 5000000; // microsecond
                        Socket.Select(checkRead, null, null, timeout);

                        if (checkRead.Count <= 0) {
                            bResult = false;
                            break;
                        }

                        buffer = new Byte[revSize];
                        size = sk.Receive(buffer);
                    } while (size <= 0);

                    // Only a first reply byte of 0x06 counts as the mode being taken.
                    if (size > 0 && buffer[0] == 0x06) {
                        bResult = true;

                    } else {
                        bResult = false;
                    }
                }
                sk.Shutdown(SocketShutdown.Both);

            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());
                bResult = false;
            }

            sk.Close();

            return (bResult);
        }
        /// <summary>
        /// Blend counterpart of SetWarpMapTransferMode; BlendMap_Save sets 1 before uploading and 0
        /// afterwards or on failure.
        /// </summary>
        private Boolean SetBlendMapTransferMode(int param) {

            Boolean bResult = false;
            Boolean bConnResult = true;

            if (bDeltaModelFlag) {
                portNo = TCP_PORT_23;
            } else {
                portNo = TCP_PORT_9720;
            }

            if (bPreviewMode && pjCmd != null && pjCmd.getSocket() != null) {

                // Preview-mode route for eOperationId.BlendMapTransferMode.
                if (pjCmd.OperationSet(eOperationId.BlendMapTransferMode, (UInt16)param) == eOperationResultType.Success) {
                    bResult = true;
                }

                return (bResult);
            }

            if (destIPAddress.Length == 0) {
                return (bResult);
            }

            IPAddress ipAddress = IPAddress.Parse(destIPAddress);
            Socket sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try {
                connTimeout.Reset();
                IAsyncResult asyncResult = sk.BeginConnect(ipAddress, portNo, new AsyncCallback(ConnectCallback), sk);
                if (! connTimeout.WaitOne(1000)) {
                    throw new Exception();
                }
                sk.EndConnect(asyncResult);
                if (!sk.Connected) {
                    throw new Exception();
                }
            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());

                bConnResult = false;

                sk.Close();
            }

            if (bConnResult == false) {
                if (bDeltaModelFlag) {
                    bResult = false;
                    return (bResult);
                }
                sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                try {
                    connTimeout.Reset();
                    IAsyncResult asyncResult = sk.BeginConnect(ipAddress, TCP_PORT_23, new AsyncCallback(ConnectCallback), sk);
                    if (! connTimeout.WaitOne(1000)) {
                        throw new Exception();
                    }
                    sk.EndConnect(asyncResult);
                    if (!sk.Connected) {
                        throw new Exception();
                    }
                } catch (Exception ex) {

                    Console.WriteLine(ex.ToString());
                    bResult = false;

                    sk.Close();
                    return (bResult);
                }
            }

            try {

                const int len = 13;
                Byte[] buffer = new Byte[len];

                // Set action with param for the blend transfer mode.
                HTCPJCMD_GetCommand(PJDraviriaAction.Set, (int)eOperationId.BlendMapTransferMode, param, buffer, len);

                if (sk.Send(buffer) == len) {

                    int size = 0;
                    const int revSize = 32;

                    do {
                        ArrayList checkRead = new ArrayList { sk };
                        const int timeout = 5000000; // microsecond
                        Socket.Select(checkRead, null, null, timeout);

                        if (checkRead.Count <= 0) {
                            bResult = false;
                            break;
                        }

                        buffer = new Byte[revSize];
                        size = sk.Receive(buffer);
                    } while (size <= 0);


                    if (size > 0 && buffer[0] == 0x06) {
                        bResult = true;

                    } else {
                        bResult = false;
                    }
                }
                sk.Shutdown(SocketShutdown.Both);

            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());
                bResult = false;
            }

            sk.Close();

            return (bResult);
        }
        /// <summary>
        /// Reads the warp-map transfer-enable flag; WarpMap_Save requires it to be 1 after the
        /// upload and polls it again after the update.
        /// </summary>
        private Boolean GetWarpMapTransferEnable(ref int value) {

            Boolean bResult = false;
            Boolean bConnResult = true;

            if (bDeltaModelFlag) {
                portNo = TCP_PORT_23;
            } else {
                portNo = TCP_PORT_9720;
            }

            if (bPreviewMode && pjCmd != null && pjCmd.getSocket() != null) {

                UInt16 wu16Data = 0;

                // Preview-mode route for eOperationId.WarpMapTransferEnable.
                if (pjCmd.OperationGet(eOperationId.WarpMapTransferEnable, ref wu16Data) == eOperationResultType.Success) {
                    bResult = true;
                    value = (int)wu16Data;
                }

                return (bResult);
            }

            if (destIPAddress.Length == 0) {
                return (bResult);
            }

            IPAddress ipAddress = IPAddress.Parse(destIPAddress);
            Socket sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try {
                connTimeout.Reset();
                IAsyncResult asyncResult = sk.BeginConnect(ipAddress, portNo, new AsyncCallback(ConnectCallback), sk);
                if (! connTimeout.WaitOne(1000)) {
                    throw new Exception();
                }
                sk.EndConnect(asyncResult);
                if (!sk.Connected) {
                    throw new Exception();
                }
            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());

                value = -1;
                bConnResult = false;

                sk.Close();
            }

            if (bConnResult == false) {
                if (bDeltaModelFlag) {
                    value = -1;
                    bResult = false;
                    return (bResult);
                }
                sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                try {
                    connTimeout.Reset();
                    IAsyncResult asyncResult = sk.BeginConnect(ipAddress, TCP_PORT_23, new AsyncCallback(ConnectCallback), sk);
                    if (! connTimeout.WaitOne(1000)) {
                        throw new Exception();
                    }
                    sk.EndConnect(asyncResult);
                    if (!sk.Connected) {
                        throw new Exception();
                    }
                } catch (Exception ex) {

                    Console.WriteLine(ex.ToString());
                    value = -1;
                    bResult = false;

                    sk.Close();
                    return (bResult);
                }
            }

            try {

                const int len = 13;
                Byte[] buffer = new Byte[len];

                // Get action with setting 0 for the enable flag.
                HTCPJCMD_GetCommand(PJDraviriaAction.Get, (int)eOperationId.WarpMapTransferEnable, 0, buffer, len);

                if (sk.Send(buffer) == len) {

                    int size = 0;
                    const int revSize = 32;

                    do {
                        ArrayList checkRead = new ArrayList { sk };
                        const int timeout = 5000000; // microsecond
                        Socket.Select(checkRead, null, null, timeout);

                        if (checkRead.Count <= 0) {
                            value = -1;
                            bResult = false;
                            break;
                        }

                        buffer = new Byte[revSize];
                        size = sk.Receive(buffer);
                    } while (size <= 0);

                    if (size <= 0 || buffer[0] == 0x06 || buffer[0] == 0x15 || buffer[0] == 0x1c || buffer[0] == 0x1f) {
                        value = -1;
                        bResult = false;

                    } else if (size > 2 && buffer[0] == 0x1d) {
                        value = (((int)buffer[2]) << 8) + buffer[1];
                        bResult = true;

                    } else {
                        value = -1;
                        bResult = false;
                    }
                }
                sk.Shutdown(SocketShutdown.Both);

            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());

                value = -1;
                bResult = false;
            }

            sk.Close();

            return (bResult);
        }
        /// <summary>
        /// Reads eOperationId.BlendingTransferEnable, whose name differs from the blend
        /// transfer-mode member; BlendMap_Save uses it as the warp save uses its enable flag.
        /// </summary>
        private Boolean GetBlendMapTransferEnable(ref int value) {

            Boolean bResult = false;
            Boolean bConnResult = true;

            if (bDeltaModelFlag) {
                portNo = TCP_PORT_23;
            } else {
                portNo = TCP_PORT_9720;
            }

            if (bPreviewMode && pjCmd != null && pjCmd.getSocket() != null) {

                UInt16 wu16Data = 0;

                // Preview-mode route; on failure value keeps what the caller passed.
                if (pjCmd.OperationGet(eOperationId.BlendingTransferEnable, ref wu16Data) == eOperationResultType.Success) {
                    bResult = true;
                    value = (int)wu16Data;
                }

                return (bResult);
            }

            if (destIPAddress.Length == 0) {
                return (bResult);
            }

            IPAddress ipAddress = IPAddress.Parse(destIPAddress);
            Socket sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try {
                connTimeout.Reset();
                IAsyncResult asyncResult = sk.BeginConnect(ipAddress, portNo, new AsyncCallback(ConnectCallback), sk);
                if (! connTimeout.WaitOne(1000)) {
                    throw new Exception();
                }
                sk.EndConnect(asyncResult);
                if (!sk.Connected) {
                    throw new Exception();
                }
            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());

                value = -1;
                bConnResult = false;

                sk.Close();
            }

            if (bConnResult == false) {
                if (bDeltaModelFlag) {
                    value = -1;
                    bResult = false;
                    return (bResult);
                }
                sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                try {
                    connTimeout.Reset();
                    IAsyncResult asyncResult = sk.BeginConnect(ipAddress, TCP_PORT_23, new AsyncCallback(ConnectCallback), sk);
                    if (! connTimeout.WaitOne(1000)) {
                        throw new Exception();
                    }
                    sk.EndConnect(asyncResult);
                    if (!sk.Connected) {
                        throw new Exception();
                    }
                } catch (Exception ex) {

                    Console.WriteLine(ex.ToString());
                    value = -1;
                    bResult = false;

                    sk.Close();
                    return (bResult);
                }
            }

            try {

                const int len = 13;
                Byte[] buffer = new Byte[len];

                // Get action with setting 0 for the blending enable flag.
                HTCPJCMD_GetCommand(PJDraviriaAction.Get, (int)eOperationId.BlendingTransferEnable, 0, buffer, len);

                if (sk.Send(buffer) == len) {

                    int size = 0;
                    const int revSize = 32;

                    do {
                        ArrayList checkRead = new ArrayList { sk };
                        const int timeout = 5000000; // microsecond
                        Socket.Select(checkRead, null, null, timeout);

                        if (checkRead.Count <= 0) {
                            value = -1;
                            bResult = false;
                            break;
                        }

                        buffer = new Byte[revSize];
                        size = sk.Receive(buffer);
                    } while (size <= 0);

                    if (size <= 0 || buffer[0] == 0x06 || buffer[0] == 0x15 || buffer[0] == 0x1c || buffer[0] == 0x1f) {
                        value = -1;
                        bResult = false;

                    } else if (size > 2 && buffer[0] == 0x1d) {
                        value = (((int)buffer[2]) << 8) + buffer[1];
                        bResult = true;

                    } else {
                        value = -1;
                        bResult = false;
                    }
                }
                sk.Shutdown(SocketShutdown.Both);

            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());

                value = -1;
                bResult = false;
            }

            sk.Close();

            return (bResult);
        }
        /// <summary>
        /// Sends value as the warp-map update setting. Callers pass a store number, the store
        /// number plus 16 for the first delta upload, 4 after a delta preview upload, or 0 after a
        /// non-delta preview upload.
        /// </summary>
        private Boolean WarpMapTransferUpdate(int value) {

            Boolean bResult = false;
            Boolean bConnResult = true;

            if (bDeltaModelFlag) {
                portNo = TCP_PORT_23;
            } else {
                portNo = TCP_PORT_9720;
            }

            if (bPreviewMode && pjCmd != null && pjCmd.getSocket() != null) {

                // Preview-mode route; the value is narrowed to UInt16 like every set here.
                if (pjCmd.OperationSet(eOperationId.WarpMapTransferUpdate, (UInt16)value) == eOperationResultType.Success) {
                    bResult = true;
                }

                return (bResult);
            }

            if (destIPAddress.Length == 0) {
                return (bResult);
            }

            IPAddress ipAddress = IPAddress.Parse(destIPAddress);
            Socket sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try {
                connTimeout.Reset();
                IAsyncResult asyncResult = sk.BeginConnect(ipAddress, portNo, new AsyncCallback(ConnectCallback), sk);
                if (! connTimeout.WaitOne(1000)) {
                    throw new Exception();
                }
                sk.EndConnect(asyncResult);
                if (!sk.Connected) {
                    throw new Exception();
                }
            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());

                bConnResult = false;

                sk.Close();
            }

            if (bConnResult == false) {
                if (bDeltaModelFlag) {
                    bResult = false;
                    return (bResult);
                }
                sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                try {
                    connTimeout.Reset();
                    IAsyncResult asyncResult = sk.BeginConnect(ipAddress, TCP_PORT_23, new AsyncCallback(ConnectCallback), sk);
                    if (! connTimeout.WaitOne(1000)) {
                        throw new Exception();
                    }
                    sk.EndConnect(asyncResult);
                    if (!sk.Connected) {
                        throw new Exception();
                    }
                } catch (Exception ex) {

                    Console.WriteLine(ex.ToString());
                    bResult = false;

                    sk.Close();
                    return (bResult);
                }
            }

            try {

                const int len = 13;
                Byte[] buffer = new Byte[len];

                // Set action with the update value; the reply decides success through the 0x06
                // test.
                HTCPJCMD_GetCommand(PJDraviriaAction.Set, (int)eOperationId.WarpMapTransferUpdate, value, buffer, len);

                if (sk.Send(buffer) == len) {

                    int size = 0;
                    const int revSize = 32;

                    do {
                        ArrayList checkRead = new ArrayList { sk };
                        const int timeout = 5000000; // microsecond
                        Socket.Select(checkRead, null, null, timeout);

                        if (checkRead.Count <= 0) {
                            bResult = false;
                            break;
                        }

                        buffer = new Byte[revSize];
                        size = sk.Receive(buffer);
                    } while (size <= 0);


                    if (size > 0 && buffer[0] == 0x06) {
                        bResult = true;

                    } else {
                        bResult = false;
                    }
                }
                sk.Shutdown(SocketShutdown.Both);

            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());
                bResult = false;
            }

            sk.Close();

            return (bResult);
        }
        /// <summary>
        /// Blend counterpart with eOperationId.BlendingTransferUpdate; only BlendMap_Save calls it,
        /// with the store number.
        /// </summary>
        private Boolean BlendMapTransferUpdate(int value) {

            Boolean bResult = false;
            Boolean bConnResult = true;

            if (bDeltaModelFlag) {
                portNo = TCP_PORT_23;
            } else {
                portNo = TCP_PORT_9720;
            }

            if (bPreviewMode && pjCmd != null && pjCmd.getSocket() != null) {

                // Preview-mode route for the blending update.
                if (pjCmd.OperationSet(eOperationId.BlendingTransferUpdate, (UInt16)value) == eOperationResultType.Success) {
                    bResult = true;
                }

                return (bResult);
            }

            if (destIPAddress.Length == 0) {
                return (bResult);
            }

            IPAddress ipAddress = IPAddress.Parse(destIPAddress);
            Socket sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try {
                connTimeout.Reset();
                IAsyncResult asyncResult = sk.BeginConnect(ipAddress, portNo, new AsyncCallback(ConnectCallback), sk);
                if (! connTimeout.WaitOne(1000)) {
                    throw new Exception();
                }
                sk.EndConnect(asyncResult);
                if (!sk.Connected) {
                    throw new Exception();
                }
            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());

                bConnResult = false;

                sk.Close();
            }

            if (bConnResult == false) {
                if (bDeltaModelFlag) {
                    bResult = false;
                    return (bResult);
                }
                sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                try {
                    connTimeout.Reset();
                    IAsyncResult asyncResult = sk.BeginConnect(ipAddress, TCP_PORT_23, new AsyncCallback(ConnectCallback), sk);
                    if (! connTimeout.WaitOne(1000)) {
                        throw new Exception();
                    }
                    sk.EndConnect(asyncResult);
                    if (!sk.Connected) {
                        throw new Exception();
                    }
                } catch (Exception ex) {

                    Console.WriteLine(ex.ToString());
                    bResult = false;

                    sk.Close();
                    return (bResult);
                }
            }

            try {

                const int len = 13;
                Byte[] buffer = new Byte[len];

                // Set action carrying the store number for the blending update.
                HTCPJCMD_GetCommand(PJDraviriaAction.Set, (int)eOperationId.BlendingTransferUpdate, value, buffer, len);

                if (sk.Send(buffer) == len) {

                    int size = 0;
                    const int revSize = 32;

                    do {
                        ArrayList checkRead = new ArrayList { sk };
                        const int timeout = 5000000; // microsecond
                        Socket.Select(checkRead, null, null, timeout);

                        if (checkRead.Count <= 0) {
                            bResult = false;
                            break;
                        }

                        buffer = new Byte[revSize];
                        size = sk.Receive(buffer);
                    } while (size <= 0);


                    if (size > 0 && buffer[0] == 0x06) {
                        bResult = true;

                    } else {
                        bResult = false;
                    }
                }
                sk.Shutdown(SocketShutdown.Both);

            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());
                bResult = false;
            }

            sk.Close();

            return (bResult);
        }
        /// <summary>
        /// Reads the last-sent-map word of store slot id, where ids 1, 2 and 3 select LastSendMap1
        /// to LastSendMap3. WarpMap_Load stops when it reads 0 or 2 and goes on for other values.
        /// </summary>
        private Boolean GetLastSendMap(int id, ref int value) {

            Boolean bResult = false;
            Boolean bConnResult = true;

            if (bDeltaModelFlag) {
                portNo = TCP_PORT_23;
            } else {
                portNo = TCP_PORT_9720;
            }

            if (bPreviewMode && pjCmd != null && pjCmd.getSocket() != null) {

                UInt16 wu16Data = 0;
                eOperationResultType opResult;

                // The slot id chooses which operation is queried; this mapping is repeated for the
                // socket route below.
                if (id == 1) {
                    opResult = pjCmd.OperationGet(eOperationId.LastSendMap1, ref wu16Data);
                } else if (id == 2) {
                    opResult = pjCmd.OperationGet(eOperationId.LastSendMap2, ref wu16Data);
                } else if (id == 3) {
                    opResult = pjCmd.OperationGet(eOperationId.LastSendMap3, ref wu16Data);
                } else {
                    // In preview mode an id outside 1 to 3 fails at once, with value -1 and no
                    // request sent.
                    opResult = eOperationResultType.Error;
                    value = -1;
                }

                // value is written only on success, so a failed pjCmd read for a valid id leaves
                // the caller's value.
                if (opResult == eOperationResultType.Success) {
                    bResult = true;
                    value = (int)wu16Data;
                }

                return (bResult);
            }

            if (destIPAddress.Length == 0) {
                return (bResult);
            }

            IPAddress ipAddress = IPAddress.Parse(destIPAddress);
            Socket sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try {
                connTimeout.Reset();
                IAsyncResult asyncResult = sk.BeginConnect(ipAddress, portNo, new AsyncCallback(ConnectCallback), sk);
                if (! connTimeout.WaitOne(1000)) {
                    throw new Exception();
                }
                sk.EndConnect(asyncResult);
                if (!sk.Connected) {
                    throw new Exception();
                }
            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());

                value = -1;
                bConnResult = false;

                sk.Close();
            }

            if (bConnResult == false) {
                if (bDeltaModelFlag) {
                    value = -1;
                    bResult = false;
                    return (bResult);
                }
                sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                try {
                    connTimeout.Reset();
                    IAsyncResult asyncResult = sk.BeginConnect(ipAddress, TCP_PORT_23, new AsyncCallback(ConnectCallback), sk);
                    if (! connTimeout.WaitOne(1000)) {
                        throw new Exception();
                    }
                    sk.EndConnect(asyncResult);
                    if (!sk.Connected) {
                        throw new Exception();
                    }
                } catch (Exception ex) {

                    Console.WriteLine(ex.ToString());
                    value = -1;
                    bResult = false;

                    sk.Close();
                    return (bResult);
                }
            }

            try {

                const int len = 13;
                Byte[] buffer = new Byte[len];

                // On the socket route the id picks which operation the 13-byte request carries.
                if (id == 1) {
                    HTCPJCMD_GetCommand(PJDraviriaAction.Get, (int)eOperationId.LastSendMap1, 0, buffer, len);
                } else if (id == 2) {
                    HTCPJCMD_GetCommand(PJDraviriaAction.Get, (int)eOperationId.LastSendMap2, 0, buffer, len);
                } else if (id == 3) {
                    HTCPJCMD_GetCommand(PJDraviriaAction.Get, (int)eOperationId.LastSendMap3, 0, buffer, len);
                }

                if (sk.Send(buffer) == len) {

                    int size = 0;
                    const int revSize = 32;

                    do {
                        ArrayList checkRead = new ArrayList { sk };
                        const int timeout = 5000000; // microsecond
                        Socket.Select(checkRead, null, null, timeout);

                        if (checkRead.Count <= 0) {
                            value = -1;
                            bResult = false;
                            break;
                        }

                        buffer = new Byte[revSize];
                        size = sk.Receive(buffer);
                    } while (size <= 0);


                    if (size <= 0 || buffer[0] == 0x06 || buffer[0] == 0x15 || buffer[0] == 0x1c || buffer[0] == 0x1f) {
                        value = -1;
                        bResult = false;

                    } else if (size > 2 && buffer[0] == 0x1d) {
                        // Same little-endian decode as the other reads; for example 1d 01 00
                        // yields 1.
                        value = (((int)buffer[2]) << 8) + buffer[1];
                        bResult = true;

                    } else {
                        value = -1;
                        bResult = false;
                    }
                }
                sk.Shutdown(SocketShutdown.Both);

            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());

                value = -1;
                bResult = false;
            }

            sk.Close();

            return (bResult);
        }
        /// <summary>
        /// Reads the warping mode; WarpMap_Preview_On saves it before forcing 0, and
        /// WarpMap_Preview_Off compares it with previousWarpingMode.
        /// </summary>
        private Boolean GetWarpingMode(ref int value) {

            Boolean bResult = false;
            Boolean bConnResult = true;

            if (bDeltaModelFlag) {
                portNo = TCP_PORT_23;
            } else {
                portNo = TCP_PORT_9720;
            }

            if (bPreviewMode && pjCmd != null && pjCmd.getSocket() != null) {

                UInt16 wu16Data = 0;

                // Preview-mode route for eOperationId.WarpingMode.
                if (pjCmd.OperationGet(eOperationId.WarpingMode, ref wu16Data) == eOperationResultType.Success) {
                    bResult = true;
                    value = (int)wu16Data;
                }

                return (bResult);
            }

            if (destIPAddress.Length == 0) {
                return (bResult);
            }

            IPAddress ipAddress = IPAddress.Parse(destIPAddress);
            Socket sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try {
                connTimeout.Reset();
                IAsyncResult asyncResult = sk.BeginConnect(ipAddress, portNo, new AsyncCallback(ConnectCallback), sk);
                if (! connTimeout.WaitOne(1000)) {
                    throw new Exception();
                }
                sk.EndConnect(asyncResult);
                if (!sk.Connected) {
                    throw new Exception();
                }
            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());

                value = -1;
                bConnResult = false;

                sk.Close();
            }

            if (bConnResult == false) {
                if (bDeltaModelFlag) {
                    value = -1;
                    bResult = false;
                    return (bResult);
                }
                sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                try {
                    connTimeout.Reset();
                    IAsyncResult asyncResult = sk.BeginConnect(ipAddress, TCP_PORT_23, new AsyncCallback(ConnectCallback), sk);
                    if (! connTimeout.WaitOne(1000)) {
                        throw new Exception();
                    }
                    sk.EndConnect(asyncResult);
                    if (!sk.Connected) {
                        throw new Exception();
                    }
                } catch (Exception ex) {

                    Console.WriteLine(ex.ToString());
                    value = -1;
                    bResult = false;

                    sk.Close();
                    return (bResult);
                }
            }

            try {

                const int len = 13;
                Byte[] buffer = new Byte[len];

                // Get action with setting 0 for the warping mode.
                HTCPJCMD_GetCommand(PJDraviriaAction.Get, (int)eOperationId.WarpingMode, 0, buffer, len);

                if (sk.Send(buffer) == len) {

                    int size = 0;
                    const int revSize = 32;

                    do {
                        ArrayList checkRead = new ArrayList { sk };
                        const int timeout = 5000000; // microsecond
                        Socket.Select(checkRead, null, null, timeout);

                        if (checkRead.Count <= 0) {
                            value = -1;
                            bResult = false;
                            break;
                        }

                        buffer = new Byte[revSize];
                        size = sk.Receive(buffer);
                    } while (size <= 0);

                    if (size <= 0 || buffer[0] == 0x06 || buffer[0] == 0x15 || buffer[0] == 0x1c || buffer[0] == 0x1f) {
                        value = -1;
                        bResult = false;

                    } else if (size > 2 && buffer[0] == 0x1d) {
                        value = (((int)buffer[2]) << 8) + buffer[1];
                        bResult = true;

                    } else {
                        value = -1;
                        bResult = false;
                    }
                }
                sk.Shutdown(SocketShutdown.Both);

            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());

                value = -1;
                bResult = false;
            }

            sk.Close();

            return (bResult);
        }
        /// <summary>
        /// Writes the warping mode: WarpMap_Preview_On forces 0, WarpMap_Preview_Off restores the
        /// saved value and WarpMap_Select applies the caller's choice.
        /// </summary>
        private Boolean SetWarpingMode(int param) {

            Boolean bResult = false;
            Boolean bConnResult = true;

            if (bDeltaModelFlag) {
                portNo = TCP_PORT_23;
            } else {
                portNo = TCP_PORT_9720;
            }

            if (bPreviewMode && pjCmd != null && pjCmd.getSocket() != null) {

                // Preview-mode route; WarpMap_Preview_Off only reaches this method while preview
                // mode is on.
                if (pjCmd.OperationSet(eOperationId.WarpingMode, (UInt16)param) == eOperationResultType.Success) {
                    bResult = true;
                }

                return (bResult);
            }

            if (destIPAddress.Length == 0) {
                return (bResult);
            }

            IPAddress ipAddress = IPAddress.Parse(destIPAddress);
            Socket sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try {
                connTimeout.Reset();
                IAsyncResult asyncResult = sk.BeginConnect(ipAddress, portNo, new AsyncCallback(ConnectCallback), sk);
                if (! connTimeout.WaitOne(1000)) {
                    throw new Exception();
                }
                sk.EndConnect(asyncResult);
                if (!sk.Connected) {
                    throw new Exception();
                }
            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());

                bConnResult = false;

                sk.Close();
            }

            if (bConnResult == false) {
                if (bDeltaModelFlag) {
                    bResult = false;
                    return (bResult);
                }
                sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                try {
                    connTimeout.Reset();
                    IAsyncResult asyncResult = sk.BeginConnect(ipAddress, TCP_PORT_23, new AsyncCallback(ConnectCallback), sk);
                    if (! connTimeout.WaitOne(1000)) {
                        throw new Exception();
                    }
                    sk.EndConnect(asyncResult);
                    if (!sk.Connected) {
                        throw new Exception();
                    }
                } catch (Exception ex) {

                    Console.WriteLine(ex.ToString());
                    bResult = false;

                    sk.Close();
                    return (bResult);
                }
            }

            try {

                const int len = 13;
                Byte[] buffer = new Byte[len];

                // Set action with param as the warping mode value.
                HTCPJCMD_GetCommand(PJDraviriaAction.Set, (int)eOperationId.WarpingMode, param, buffer, len);

                if (sk.Send(buffer) == len) {

                    int size = 0;
                    const int revSize = 32;

                    do {
                        ArrayList checkRead = new ArrayList { sk };
                        const int timeout = 5000000; // microsecond
                        Socket.Select(checkRead, null, null, timeout);

                        if (checkRead.Count <= 0) {
                            bResult = false;
                            break;
                        }

                        buffer = new Byte[revSize];
                        size = sk.Receive(buffer);
                    } while (size <= 0);

                    if (size > 0 && buffer[0] == 0x06) {
                        bResult = true;

                    } else {
                        bResult = false;
                    }
                }
                sk.Shutdown(SocketShutdown.Both);

            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());
                bResult = false;
            }

            sk.Close();

            return (bResult);
        }
        /// <summary>
        /// Writes eOperationId.BlendingMode with the common set pattern; only BlendingMode_Select
        /// calls it.
        /// </summary>
        private Boolean SetBlendingMode(int param) {

            Boolean bResult = false;
            Boolean bConnResult = true;

            if (bDeltaModelFlag) {
                portNo = TCP_PORT_23;
            } else {
                portNo = TCP_PORT_9720;
            }

            if (bPreviewMode && pjCmd != null && pjCmd.getSocket() != null) {

                // Preview-mode route for the blending mode.
                if (pjCmd.OperationSet(eOperationId.BlendingMode, (UInt16)param) == eOperationResultType.Success) {
                    bResult = true;
                }

                return (bResult);
            }

            if (destIPAddress.Length == 0) {
                return (bResult);
            }

            IPAddress ipAddress = IPAddress.Parse(destIPAddress);
            Socket sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try {
                connTimeout.Reset();
                IAsyncResult asyncResult = sk.BeginConnect(ipAddress, portNo, new AsyncCallback(ConnectCallback), sk);
                if (! connTimeout.WaitOne(1000)) {
                    throw new Exception();
                }
                sk.EndConnect(asyncResult);
                if (!sk.Connected) {
                    throw new Exception();
                }
            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());

                bConnResult = false;

                sk.Close();
            }

            if (bConnResult == false) {
                if (bDeltaModelFlag) {
                    bResult = false;
                    return (bResult);
                }
                sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                try {
                    connTimeout.Reset();
                    IAsyncResult asyncResult = sk.BeginConnect(ipAddress, TCP_PORT_23, new AsyncCallback(ConnectCallback), sk);
                    if (! connTimeout.WaitOne(1000)) {
                        throw new Exception();
                    }
                    sk.EndConnect(asyncResult);
                    if (!sk.Connected) {
                        throw new Exception();
                    }
                } catch (Exception ex) {

                    Console.WriteLine(ex.ToString());
                    bResult = false;

                    sk.Close();
                    return (bResult);
                }
            }

            try {

                const int len = 13;
                Byte[] buffer = new Byte[len];

                // Set action with param as the blending mode value.
                HTCPJCMD_GetCommand(PJDraviriaAction.Set, (int)eOperationId.BlendingMode, param, buffer, len);

                if (sk.Send(buffer) == len) {

                    int size = 0;
                    const int revSize = 32;

                    do {
                        ArrayList checkRead = new ArrayList { sk };
                        const int timeout = 5000000; // microsecond
                        Socket.Select(checkRead, null, null, timeout);

                        if (checkRead.Count <= 0) {
                            bResult = false;
                            break;
                        }

                        buffer = new Byte[revSize];
                        size = sk.Receive(buffer);
                    } while (size <= 0);

                    if (size > 0 && buffer[0] == 0x06) {
                        bResult = true;

                    } else {
                        bResult = false;
                    }
                }
                sk.Shutdown(SocketShutdown.Both);

            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());
                bResult = false;
            }

            sk.Close();

            return (bResult);
        }
        /// <summary>
        /// Writes param to operation 0x2291 with the common set pattern; no method in this class
        /// calls it.
        /// </summary>
        private Boolean SetNetworkMode(int param) {

            Boolean bResult = false;
            Boolean bConnResult = true;

            if (bDeltaModelFlag) {
                portNo = TCP_PORT_23;
            } else {
                portNo = TCP_PORT_9720;
            }

            if (bPreviewMode && pjCmd != null && pjCmd.getSocket() != null) {

                // The raw 0x2291 code is cast to eOperationId for pjCmd.
                if (pjCmd.OperationSet((eOperationId)OPERATION_MENU_NETWORK, (UInt16)param) == eOperationResultType.Success) {
                    bResult = true;
                }

                return (bResult);
            }

            if (destIPAddress.Length == 0) {
                return (bResult);
            }

            IPAddress ipAddress = IPAddress.Parse(destIPAddress);
            Socket sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try {
                connTimeout.Reset();
                IAsyncResult asyncResult = sk.BeginConnect(ipAddress, portNo, new AsyncCallback(ConnectCallback), sk);
                if (! connTimeout.WaitOne(1000)) {
                    throw new Exception();
                }
                sk.EndConnect(asyncResult);
                if (!sk.Connected) {
                    throw new Exception();
                }
            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());

                bConnResult = false;

                sk.Close();
            }

            if (bConnResult == false) {
                if (bDeltaModelFlag) {
                    bResult = false;
                    return (bResult);
                }
                sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                try {
                    connTimeout.Reset();
                    IAsyncResult asyncResult = sk.BeginConnect(ipAddress, TCP_PORT_23, new AsyncCallback(ConnectCallback), sk);
                    if (! connTimeout.WaitOne(1000)) {
                        throw new Exception();
                    }
                    sk.EndConnect(asyncResult);
                    if (!sk.Connected) {
                        throw new Exception();
                    }
                } catch (Exception ex) {

                    Console.WriteLine(ex.ToString());
                    bResult = false;

                    sk.Close();
                    return (bResult);
                }
            }

            try {

                const int len = 13;
                Byte[] buffer = new Byte[len];

                // Passed to the native builder as the plain int constant.
                HTCPJCMD_GetCommand(PJDraviriaAction.Set, OPERATION_MENU_NETWORK, param, buffer, len);

                if (sk.Send(buffer) == len) {

                    int size = 0;
                    const int revSize = 32;

                    do {
                        ArrayList checkRead = new ArrayList { sk };
                        const int timeout = 5000000; // microsecond
                        Socket.Select(checkRead, null, null, timeout);

                        if (checkRead.Count <= 0) {
                            bResult = false;
                            break;
                        }

                        buffer = new Byte[revSize];
                        size = sk.Receive(buffer);
                    } while (size <= 0);

                    if (size > 0 && buffer[0] == 0x06) {
                        bResult = true;

                    } else {
                        bResult = false;
                    }
                }
                sk.Shutdown(SocketShutdown.Both);

            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());
                bResult = false;
            }

            sk.Close();

            return (bResult);
        }
        /// <summary>
        /// Writes param to eOperationId.CursorType; WarpMap_Load calls it with 17, 18 or 19 for
        /// store slots 1 to 3, that is storeNo + 16, and ignores the result.
        /// </summary>
        private Boolean SelectLoadData(int param) {

            Boolean bResult = false;
            Boolean bConnResult = true;

            if (bDeltaModelFlag) {
                portNo = TCP_PORT_23;
            } else {
                portNo = TCP_PORT_9720;
            }

            if (bPreviewMode && pjCmd != null && pjCmd.getSocket() != null) {

                // Preview-mode route for eOperationId.CursorType.
                if (pjCmd.OperationSet(eOperationId.CursorType, (UInt16)param) == eOperationResultType.Success) {
                    bResult = true;
                }

                return (bResult);
            }

            if (destIPAddress.Length == 0) {
                return (bResult);
            }

            IPAddress ipAddress = IPAddress.Parse(destIPAddress);
            Socket sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try {
                connTimeout.Reset();
                IAsyncResult asyncResult = sk.BeginConnect(ipAddress, portNo, new AsyncCallback(ConnectCallback), sk);
                if (! connTimeout.WaitOne(1000)) {
                    throw new Exception();
                }
                sk.EndConnect(asyncResult);
                if (!sk.Connected) {
                    throw new Exception();
                }
            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());

                bConnResult = false;

                sk.Close();
            }

            if (bConnResult == false) {
                if (bDeltaModelFlag) {
                    bResult = false;
                    return (bResult);
                }
                sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                try {
                    connTimeout.Reset();
                    IAsyncResult asyncResult = sk.BeginConnect(ipAddress, TCP_PORT_23, new AsyncCallback(ConnectCallback), sk);
                    if (! connTimeout.WaitOne(1000)) {
                        throw new Exception();
                    }
                    sk.EndConnect(asyncResult);
                    if (!sk.Connected) {
                        throw new Exception();
                    }
                } catch (Exception ex) {

                    Console.WriteLine(ex.ToString());
                    bResult = false;

                    sk.Close();
                    return (bResult);
                }
            }

            try {

                const int len = 13;
                Byte[] buffer = new Byte[len];

                // Set action with param; the same operation member goes to both routes.
                HTCPJCMD_GetCommand(PJDraviriaAction.Set, (int)eOperationId.CursorType, param, buffer, len);

                if (sk.Send(buffer) == len) {

                    int size = 0;
                    const int revSize = 32;

                    do {
                        ArrayList checkRead = new ArrayList { sk };
                        const int timeout = 5000000; // microsecond
                        Socket.Select(checkRead, null, null, timeout);

                        if (checkRead.Count <= 0) {
                            bResult = false;
                            break;
                        }

                        buffer = new Byte[revSize];
                        size = sk.Receive(buffer);
                    } while (size <= 0);


                    if (size > 0 && buffer[0] == 0x06) {
                        bResult = true;

                    } else {
                        bResult = false;
                    }
                }
                sk.Shutdown(SocketShutdown.Both);

            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());
                bResult = false;
            }

            sk.Close();

            return (bResult);
        }

        /// <summary>
        /// Sends the warp-map files from the temp folder to store slot storeNo and reports a
        /// WarpMapSendResult in event_arg.Result; the Boolean is true only alongside Success. Both
        /// branches first check the address, the resolution and the power state. The delta branch
        /// ensures FTP mode 1 and puts the forward and reverse maps by TFTP with an update after
        /// each. The non-delta branch reserves the transfer mode, switches FTP to 2, uploads
        /// through the native call, stops FTP, checks the enable flag, sends the update and polls
        /// the flag for up to about a minute. worker is not used.
        /// </summary>
        public Boolean WarpMap_Save(BackgroundWorker worker, DoWorkEventArgs event_arg, String destIP, int storeNo) {

            Boolean bResult = false;
            int currentWarpingMode = 0;
            int wRes;
            int wStatus = 0;
            int ftpMode;
            String strPath;

            // Stored first so every getter and setter called below talks to this address.
            destIPAddress = destIP;

            // GetDirectoryName drops the trailing separator of the temp path, for example C:\Temp\
            // becomes C:\Temp, which is why file names below are appended with a leading
            // backslash.
            strPath = Path.GetDirectoryName(Path.GetTempPath());

            // Delta branch: the address and ServiceIP checks, then the same model and power checks
            // as the non-delta branch, then the TFTP transfers.
            if (bDeltaModelFlag) {

                if (destIP.Length == 0) {
                    event_arg.Result = WarpMapSendResult.IPAddress_Invalid;
                    return (bResult);
                }
                // Only this exact text is rejected as a TFTP target here.
                if (this.ServiceIP == "0.0.0.0") {
                    event_arg.Result = WarpMapSendResult.IPAddress_Invalid;
                    return (bResult);
                }

                // X[8:8]=1
                if (GetModelInfo_1006(ref currentWarpingMode) == false) {
                    event_arg.Result = WarpMapSendResult.GetModelInfo_Fail;
                    return (bResult);
                }

                // The resolution code sits in bits 11 to 15 of the model-info word: for 0x1806,
                // 0x1806 & 0xF800 = 0x1800, and shifting right by 11 gives 3.
                wRes = (currentWarpingMode & 0xF800) >> 11;
                if (currentResolution != wRes) {                   
                    event_arg.Result = WarpMapSendResult.Resolution_Unmatch;
                    return (bResult);
                }

                // X[0:0]=1
                if (GetPowerStatus(ref currentWarpingMode) == false) {
                    event_arg.Result = WarpMapSendResult.GetPowerStatus_Fail;
                    return (bResult);
                }
                // currentWarpingMode is reused as scratch for the power reply; only exactly 1 lets
                // the save continue.
                if (currentWarpingMode != 1) {
                    event_arg.Result = WarpMapSendResult.PowerStatus_NotOn;
                    return (bResult);
                }

                // ftpMode is 1 on this branch; the non-delta warp save uses 2.
                ftpMode = 1;    // Only support warping mode

                // X[16:15]=WARPING
                if (GetFtpStatus(ref currentWarpingMode) == false) {
                    event_arg.Result = WarpMapSendResult.GetFtpStatus_Fail;
                    return (bResult);
                }
                // FTP mode is switched only when it is not already 1 and then read back once; this
                // branch has no retry loop.
                if (currentWarpingMode != 1) {
                    if (SetFtpStatus(ftpMode) == false) {
                        event_arg.Result = WarpMapSendResult.SetFtpMode_Fail;
                        return (bResult);
                    }
                    if (GetFtpStatus(ref currentWarpingMode) == false) {
                        event_arg.Result = WarpMapSendResult.GetFtpStatus_Fail2;
                        return (bResult);
                    }
                    if (currentWarpingMode != ftpMode) {
                        event_arg.Result = WarpMapSendResult.FtpMode_NotWarping;
                        return (bResult);
                    }
                }

                // The TFTP client targets ServiceIP, while destIP is used only for the control
                // commands.
                TFTPClient tftpc = new TFTPClient(this.ServiceIP);

                // send WarpMap
                string strPath2 = strPath + "\\forwardmap.tmp";
                // A Put result of 0 counts as failure; FTP is set back to 0 without checking that
                // result before Upload_Error is reported.
                if (tftpc.Put("forwardmap.bin", strPath2) == 0) {
            
                    SetFtpStatus(0);

                    event_arg.Result = WarpMapSendResult.Upload_Error;
                    return (bResult);
                }
            
                SetFtpStatus(0);                    // Stop Ftp
            
                // The forward-map update uses storeNo + 16, so slot 2 is sent as 18, while the
                // reverse-map update below uses storeNo itself.
                if (WarpMapTransferUpdate(storeNo + 16) == false) {
                    event_arg.Result = WarpMapSendResult.WarpMapTransferUpdate_Fail;
                    return (bResult);
                }
            
                // The sequence per file is put, FTP off, update; FTP is switched back to 1 here
                // for the second file and the result is not checked.
                SetFtpStatus(1);                    // Restart Ftp in warping mode

                // send reverse map
                string strPath3 = strPath + "\\reversemap.tmp";
                // The reverse map goes second, paired as reversemap.twf with the temp file
                // reversemap.tmp.
                if (tftpc.Put("reversemap.twf", strPath3) == 0) {
                
                    SetFtpStatus(0);

                    event_arg.Result = WarpMapSendResult.Upload_Error;
                    return (bResult);
                }
                
                SetFtpStatus(0);                    // Stop ftp

                // After this update the delta branch falls through to the shared Success exit
                // without polling any enable flag.
                if (WarpMapTransferUpdate(storeNo) == false) {
                    event_arg.Result = WarpMapSendResult.WarpMapTransferUpdate_Fail;
                    return (bResult);
                }

            } else {

                if (destIP.Length == 0) {
                    event_arg.Result = WarpMapSendResult.IPAddress_Invalid;
                    return (bResult);
                }
                
                // X[8:8]=1
                if (GetModelInfo_1006(ref currentWarpingMode) == false) {
                    event_arg.Result = WarpMapSendResult.GetModelInfo_Fail;
                    return (bResult);
                }

                wRes = (currentWarpingMode & 0xF800) >> 11;
                if (currentResolution != wRes) {                   
                    event_arg.Result = WarpMapSendResult.Resolution_Unmatch;
                    return (bResult);
                }

                // X[0:0]=1
                if (GetPowerStatus(ref currentWarpingMode) == false) {
                    event_arg.Result = WarpMapSendResult.GetPowerStatus_Fail;
                    return (bResult);
                }
                if (currentWarpingMode != 1) {
                    event_arg.Result = WarpMapSendResult.PowerStatus_NotOn;
                    return (bResult);
                }

                // Non-delta warp transfers use FTP mode 2; blend transfers use 3.
                ftpMode = 2;

                // X[273:1]=OFF
                if (GetWarpMapTransferMode(ref currentWarpingMode) == false) {
                    event_arg.Result = WarpMapSendResult.GetWarpMapTransferMode_Fail;
                    return (bResult);
                }
                
                // A nonzero transfer mode stops the save with WarpMapTransferMode_NotOff, without
                // any attempt to change it.
                if (currentWarpingMode != 0) {
                    event_arg.Result = WarpMapSendResult.WarpMapTransferMode_NotOff;
                    return (bResult);
                }

                // From here on every failure sets the transfer mode back to 0 before returning,
                // ignoring whether that reset works.
                if (SetWarpMapTransferMode(1) == false) {
                    event_arg.Result = WarpMapSendResult.SetWarpMapTransferMode_Fail;
                    return (bResult);
                }
                
                // X[16:15]=OFF
                if (GetFtpStatus(ref wStatus) == false) {

                    event_arg.Result = WarpMapSendResult.GetFtpStatus_Fail;
                    SetWarpMapTransferMode(0);  // re-set to off
                    return (bResult);
                }
                // FTP must already read 0; unlike the delta branch, this one does not switch away
                // from an active FTP mode.
                if (wStatus != 0) {
                    event_arg.Result = WarpMapSendResult.FtpMode_NotOff;
                    SetWarpMapTransferMode(0);  // re-set to off
                    return (bResult);
                }

                // Up to three set-then-verify attempts; a failure on attempt 0 or 1 just moves on,
                // and only attempt 2 reports it. For example, a set that fails once and then reads
                // back 2 breaks out on attempt 1.
                for (int tryCount = 0; tryCount < 3; tryCount++) {
                    if (SetFtpStatus(ftpMode) == false) {
                        if (tryCount >= 2) {
                            event_arg.Result = WarpMapSendResult.SetFtpMode_Fail;
                            SetWarpMapTransferMode(0);  // re-set to off
                            return (bResult);
                        }
                    } else {
                        if (GetFtpStatus(ref wStatus) == false) {
                            if (tryCount >= 2) {
                                event_arg.Result = WarpMapSendResult.GetFtpStatus_Fail2;
                                SetWarpMapTransferMode(0);  // re-set to off
                                return (bResult);
                            }
                        } else {
                            if (wStatus == ftpMode) {
                                break;
                            } else {
                                if (tryCount >= 2) {
                                    event_arg.Result = WarpMapSendResult.FtpMode_NotWarping;
                                    SetWarpMapTransferMode(0);  // re-set to off
                                    return (bResult);
                                }
                            }
                        }
                    }
                }


                // send WarpMap
                if (WarpMapSend_UploadFile(storeNo, destIPAddress, strPath) != 0) {
                    
                    // Upload failure: FTP is switched off and the transfer mode reset before
                    // Upload_Error is reported; neither result is checked.
                    SetFtpStatus(0);

                    event_arg.Result = WarpMapSendResult.Upload_Error;
                    SetWarpMapTransferMode(0);  // re-set to off
                    return (bResult);
                }
                
                // Stopping FTP is tried up to three times and its failure is not reported; the
                // loop ends on the first success or after the third attempt.
                for (int tryCount = 0; tryCount < 3; tryCount++) {
                    if (SetFtpStatus(0) || tryCount >= 2) {                     // stop FTP mode 
                        break;
                    }
                }
                
                // X[274:1]=ENABLE
                if (GetWarpMapTransferEnable(ref currentWarpingMode) == false) {
                    event_arg.Result = WarpMapSendResult.GetWarpMapTransferEnable_Fail;
                    SetWarpMapTransferMode(0);  // re-set to off
                    return (bResult);
                }
                // The enable flag must read exactly 1 before the update is sent.
                if (currentWarpingMode != 1) {
                    event_arg.Result = WarpMapSendResult.WarpMapTransferEnable_NotEnable;
                    SetWarpMapTransferMode(0);  // re-set to off
                    return (bResult);
                }

                // The update carries the plain store number on this branch; there is no +16
                // variant.
                if (WarpMapTransferUpdate(storeNo) == false) {
                    event_arg.Result = WarpMapSendResult.WarpMapTransferUpdate_Fail;
                    SetWarpMapTransferMode(0);  // re-set to off
                    return (bResult);
                }
                
                // X[274:1]=DISABLE 
                DateTime da = DateTime.Now;
                TimeSpan calc;
                // Polls once a second until the enable flag reads 1 or a read fails; elapsed time
                // is measured from the start, so the loop gives up after about 60 seconds. None of
                // these exits changes the outcome, which stays Success.
                do {
                    if (GetWarpMapTransferEnable(ref currentWarpingMode) == false) {
                        // ERROR
                        break;
                    }
                    if (currentWarpingMode == 1) {
                        break;
                    }
                    Thread.Sleep(1000);
                    calc = DateTime.Now - da;
                } while (calc.TotalSeconds <= 60);

                // Releases the transfer mode; the result is not checked.
                SetWarpMapTransferMode(0);

            }

            // Shared exit for both branches once every checked step has passed.
            bResult = true;
            event_arg.Result = WarpMapSendResult.Success;
            return (bResult);
        }

        /// <summary>
        /// Blend-map counterpart of the non-delta warp save, using FTP mode 3, the blend
        /// transfer-mode, enable and update operations, and BlendMapSend_UploadFile. It reports
        /// WarpMapSendResult codes, including the warp-named ones for the blend steps. For delta
        /// models the whole body is skipped and the method returns true with Success without
        /// contacting the projector.
        /// </summary>
        public Boolean BlendMap_Save(BackgroundWorker worker, DoWorkEventArgs event_arg, String destIP, int storeNo) {

            Boolean bResult = false;
            int currentWarpingMode = 0;
            int wRes;
            int wStatus = 0;
            int ftpMode;
            string strPath;

            destIPAddress = destIP;

            strPath = Path.GetDirectoryName(Path.GetTempPath());

            if (bDeltaModelFlag == false) {

                if (destIP.Length == 0) {
                    event_arg.Result = WarpMapSendResult.IPAddress_Invalid;
                    return (bResult);
                }
                
                // X[8:8]=1
                if (GetModelInfo_1006(ref currentWarpingMode) == false) {
                    event_arg.Result = WarpMapSendResult.GetModelInfo_Fail;
                    return (bResult);
                }

                // Same resolution extraction as the warp save: bits 11 to 15 of the model-info
                // word.
                wRes = (currentWarpingMode & 0xF800) >> 11;
                if (currentResolution != wRes) {                   
                    event_arg.Result = WarpMapSendResult.Resolution_Unmatch;
                    return (bResult);
                }

                // X[0:0]=1
                if (GetPowerStatus(ref currentWarpingMode) == false) {
                    event_arg.Result = WarpMapSendResult.GetPowerStatus_Fail;
                    return (bResult);
                }
                if (currentWarpingMode != 1) {
                    event_arg.Result = WarpMapSendResult.PowerStatus_NotOn;
                    return (bResult);
                }

                // Mode 3 marks a blend transfer; the read-back in the retry loop must return
                // exactly 3.
                ftpMode = 3;

                // X[274:1]=OFF
                if (GetBlendMapTransferMode(ref currentWarpingMode) == false) {
                    event_arg.Result = WarpMapSendResult.GetWarpMapTransferMode_Fail;
                    return (bResult);
                }
                
                // A nonzero blend transfer mode stops the save, reported with the warp-named
                // WarpMapTransferMode_NotOff.
                if (currentWarpingMode != 0) {
                    event_arg.Result = WarpMapSendResult.WarpMapTransferMode_NotOff;
                    return (bResult);
                }

                if (SetBlendMapTransferMode(1) == false) {
                    event_arg.Result = WarpMapSendResult.SetWarpMapTransferMode_Fail;
                    return (bResult);
                }
                
                // X[16:15]=OFF
                if (GetFtpStatus(ref wStatus) == false) {

                    event_arg.Result = WarpMapSendResult.GetFtpStatus_Fail;
                    SetBlendMapTransferMode(0);  // re-set to off
                    return (bResult);
                }
                if (wStatus != 0) {
                    event_arg.Result = WarpMapSendResult.FtpMode_NotOff;
                    SetBlendMapTransferMode(0);  // re-set to off
                    return (bResult);
                }

                // Same three-attempt set-and-verify as the warp save, here for mode 3; each final
                // failure sets the blend transfer mode back to 0.
                for (int tryCount = 0; tryCount < 3; tryCount++) {
                    if (SetFtpStatus(ftpMode) == false) {
                        if (tryCount >= 2) {
                            event_arg.Result = WarpMapSendResult.SetFtpMode_Fail;
                            SetBlendMapTransferMode(0);  // re-set to off
                            return (bResult);
                        }
                    } else {
                        if (GetFtpStatus(ref wStatus) == false) {
                            if (tryCount >= 2) {
                                event_arg.Result = WarpMapSendResult.GetFtpStatus_Fail2;
                                SetBlendMapTransferMode(0);  // re-set to off
                                return (bResult);
                            }
                        } else {
                            if (wStatus == ftpMode) {
                                break;
                            } else {
                                if (tryCount >= 2) {
                                    event_arg.Result = WarpMapSendResult.FtpMode_NotWarping;
                                    SetBlendMapTransferMode(0);  // re-set to off
                                    return (bResult);
                                }
                            }
                        }
                    }
                }


                // send BlendMap
                if (BlendMapSend_UploadFile(storeNo, destIPAddress, strPath) != 0) {
                    
                    // Upload failure: FTP off, then Upload_Error and the blend transfer mode
                    // reset, with no result checked.
                    SetFtpStatus(0);

                    event_arg.Result = WarpMapSendResult.Upload_Error;
                    SetBlendMapTransferMode(0);  // re-set to off
                    return (bResult);
                }
                
                // Best-effort FTP stop, as in the warp save.
                for (int tryCount = 0; tryCount < 3; tryCount++) {
                    if (SetFtpStatus(0) || tryCount >= 2) {                     // stop FTP mode 
                        break;
                    }
                }
                
                // X[274:1]=ENABLE
                if (GetBlendMapTransferEnable(ref currentWarpingMode) == false) {
                    event_arg.Result = WarpMapSendResult.GetWarpMapTransferEnable_Fail;
                    SetBlendMapTransferMode(0);  // re-set to off
                    return (bResult);
                }
                if (currentWarpingMode != 1) {
                    event_arg.Result = WarpMapSendResult.WarpMapTransferEnable_NotEnable;
                    SetBlendMapTransferMode(0);  // re-set to off
                    return (bResult);
                }

                // The blend update carries the plain store number.
                if (BlendMapTransferUpdate(storeNo) == false) {
                    event_arg.Result = WarpMapSendResult.WarpMapTransferUpdate_Fail;
                    SetBlendMapTransferMode(0);  // re-set to off
                    return (bResult);
                }
                
                // X[274:1]=DISABLE 
                DateTime da = DateTime.Now;
                TimeSpan calc;
                // Same one-minute poll as the warp save, on the blending enable flag; its outcome
                // does not change the Success result.
                do {
                    if (GetBlendMapTransferEnable(ref currentWarpingMode) == false) {
                        // ERROR
                        break;
                    }
                    if (currentWarpingMode == 1) {
                        break;
                    }
                    Thread.Sleep(1000);
                    calc = DateTime.Now - da;
                } while (calc.TotalSeconds <= 60);

                // Releases the blend transfer mode without checking the result.
                SetBlendMapTransferMode(0);
            }

            bResult = true;
            event_arg.Result = WarpMapSendResult.Success;
            return (bResult);
        }

        /// <summary>
        /// Uploads the reverse map as a preview without a store slot, checking neither resolution
        /// nor power. Delta models switch FTP to 1 without checking, put reversemap by TFTP, update
        /// with 4 and switch preview on. Non-delta models switch FTP to 1 with up to three verified
        /// attempts, upload with store number 0, stop FTP and update with 0.
        /// </summary>
        public Boolean WarpMap_Preview(BackgroundWorker worker, DoWorkEventArgs event_arg, String destIP) {

            Boolean bResult = false;
            int wStatus = 0;
            String strPath;

            destIPAddress = destIP;

            if (bDeltaModelFlag) {

                if (destIP.Length == 0) {
                    event_arg.Result = WarpMapSendResult.IPAddress_Invalid;
                    return (bResult);
                }

                // Temp folder without trailing separator, as in the save path.
                strPath = Path.GetDirectoryName(Path.GetTempPath());

                // OFF => Warping/BlendingBoth, WARPING=>Warping/BlendingBoth
                SetFtpStatus(1);

                // The FTP switch above is not checked; the first checked step is the TFTP Put.
                TFTPClient tftpc = new TFTPClient(this.ServiceIP);

                string strPath2 = strPath + "\\reversemap.tmp";
                if (tftpc.Put("reversemap.twf", strPath2) == 0) {
                
                    SetFtpStatus(0);

                    event_arg.Result = WarpMapSendResult.Upload_Error;
                    return (bResult);
                }
                
                SetFtpStatus(0);                    // Stop ftp

                // Update value 4 stands in for a store number on the delta preview;
                // WarpMap_Preview_On sends the same value.
                if (WarpMapTransferUpdate(4) == false) {
                    event_arg.Result = WarpMapSendResult.WarpMapTransferUpdate_Fail;
                    return (bResult);
                }

                // Preview is switched on only after the update has been accepted.
                if (SetWarpMapPreview(1) == false) {
                    event_arg.Result = WarpMapSendResult.SetWarpMapPreview_Fail;
                    return(bResult);
                }

            } else {

                if (destIP.Length == 0) {
                    event_arg.Result = WarpMapSendResult.IPAddress_Invalid;
                    return (bResult);
                }

                // The non-delta preview also uses FTP mode 1, not the 2 used by the saves, and
                // verifies it by reading it back.
                for (int tryCount = 0; tryCount < 3; tryCount++) {
                    // OFF => Warping/BlendingBoth, WARPING=>Warping/BlendingBoth
                    if (SetFtpStatus(1) == false) {
                        if (tryCount >= 2) {
                            event_arg.Result = WarpMapSendResult.SetFtpMode_Fail;
                            return (bResult);
                        }
                    } else {
                        if (GetFtpStatus(ref wStatus) == false) {
                            if (tryCount >= 2) {
                                event_arg.Result = WarpMapSendResult.GetFtpStatus_Fail2;
                                return (bResult);
                            }
                        } else {
                            if (wStatus == 1) {
                                break;
                            }  else {
                                if (tryCount >= 2) {
                                    event_arg.Result = WarpMapSendResult.FtpMode_NotWarping;
                                    return (bResult);
                                }
                            }
                        }
                    }
                }


                strPath = Path.GetDirectoryName(Path.GetTempPath());
            
                // Store number 0 selects the preview upload in the native call; any nonzero return
                // is failure.
                if (WarpMapSend_UploadFile(0, destIPAddress, strPath) != 0) {
                    
                    SetFtpStatus(0);

                    event_arg.Result = WarpMapSendResult.Upload_Error;
                    return (bResult);
                }

                for (int tryCount = 0; tryCount < 3; tryCount++) {
                    if (SetFtpStatus(0) || tryCount >= 2) {                     // stop FTP mode 
                        break;
                    }
                }

                // No preview switch follows on this branch; the update with 0 is the final step.
                if (WarpMapTransferUpdate(0) == false) {
                    event_arg.Result = WarpMapSendResult.WarpMapTransferUpdate_Fail;
                    return (bResult);
                }
            }

            bResult = true;
            event_arg.Result = WarpMapSendResult.Success;
            return (bResult);
        }
        /// <summary>
        /// Downloads a warp map from store slot storeNo into the temp folder and reports a
        /// WarpMapLoadResult. Both branches check the address, resolution and power. The delta
        /// branch selects the slot with SelectLoadData, ensures FTP mode 1 and fetches
        /// forwardmap.bin by TFTP into forwardmap.tmp. The non-delta branch checks the slot's
        /// last-sent-map value, switches FTP to 2 with verification, optionally sends
        /// SetWarpMapLoad(2), downloads through the native call and stops FTP.
        /// </summary>
        public Boolean WarpMap_Load(BackgroundWorker worker, DoWorkEventArgs event_arg, String destIP, int storeNo) {

            Boolean bResult = false;
            int currentWarpingMode = 0;
            int wRes;
            int ftpMode;
            String filePath, strPath;

            destIPAddress = destIP;

            strPath = Path.GetDirectoryName(Path.GetTempPath());

            if (bDeltaModelFlag) {

                if (destIP.Length == 0) {
                    event_arg.Result = WarpMapLoadResult.IPAddress_Invalid;
                    return (bResult);
                }
                if (this.ServiceIP == "0.0.0.0") {
                    event_arg.Result = WarpMapLoadResult.IPAddress_Invalid;
                    return (bResult);
                }

                // X[8:8]=1
                if (GetModelInfo_1006(ref currentWarpingMode) == false) {
                    event_arg.Result = WarpMapLoadResult.GetModelInfo_Fail;
                    return (bResult);
                }

                // Same bits 11 to 15 extraction as in WarpMap_Save.
                wRes = (currentWarpingMode & 0xF800) >> 11;
                if (currentResolution != wRes) {                   
                    event_arg.Result = WarpMapLoadResult.Resolution_Unmatch;
                    return (bResult);
                }

                // X[0:0]=1
                if (GetPowerStatus(ref currentWarpingMode) == false) {
                    event_arg.Result = WarpMapLoadResult.GetPowerStatus_Fail;
                    return (bResult);
                }
                if (currentWarpingMode != 1) {
                    event_arg.Result = WarpMapLoadResult.PowerStatus_NotOn;
                    return (bResult);
                }

                ftpMode = 1;
                filePath = "forwardmap.bin";

                // X[279:1]=255
                switch (storeNo) {
                    // Slots 1 to 3 become settings 17 to 19; any other storeNo skips the selection
                    // and the download still runs. SelectLoadData results are not checked.
                    case 1:
                        SelectLoadData(17);
                        break;
                    case 2:
                        SelectLoadData(18);
                        break;
                    case 3:
                        SelectLoadData(19);
                        break;
                }

                // X[16:15]=WARPING
                if (GetFtpStatus(ref currentWarpingMode) == false) {
                    event_arg.Result = WarpMapLoadResult.GetFtpStatus_Fail;
                    return (bResult);
                }
                // Same check, set and single read-back as the delta save, with no retries.
                if (currentWarpingMode != ftpMode) {
                    if (SetFtpStatus(ftpMode) == false) {
                        event_arg.Result = WarpMapLoadResult.SetFtpMode_Fail;
                        return (bResult);
                    }
                    if (GetFtpStatus(ref currentWarpingMode) == false) {
                        event_arg.Result = WarpMapLoadResult.GetFtpStatus_Fail2;
                        return (bResult);
                    }
                    if (currentWarpingMode != ftpMode) {
                        event_arg.Result = WarpMapLoadResult.FtpMode_NotWarping;
                        return (bResult);
                    }
                }

                // WarpMap
                TFTPClient tftpc = new TFTPClient(this.ServiceIP);

                string strPath2 = strPath + "\\forwardmap.tmp";
                // A Get result of 0 is failure, matching the Put rule in the save path.
                if (tftpc.Get(filePath, strPath2) == 0) {
                
                    SetFtpStatus(0);

                    event_arg.Result = WarpMapLoadResult.Download_Error;
                    return (bResult);
                }
                
                // The delta load ends after the Get with FTP off; no update command follows.
                SetFtpStatus(0);                    // Stop Ftp

            } else {

                if (destIP.Length == 0) {
                    event_arg.Result = WarpMapLoadResult.IPAddress_Invalid;
                    return (bResult);
                }

                // 1. TGDMW Get Modelinfo X[8:8]
                if (GetModelInfo_1006(ref currentWarpingMode) == false) {
                    event_arg.Result = WarpMapLoadResult.GetModelInfo_Fail;
                    return (bResult);
                }
                // Resolution check as in the delta branch above.
                wRes = (currentWarpingMode & 0xF800) >> 11;
                if (currentResolution != wRes) {
                    event_arg.Result = WarpMapLoadResult.Resolution_Unmatch;
                    return (bResult);
                }

                // 2. TGDMW Get Power Status X[0:0]
                if (GetPowerStatus(ref currentWarpingMode) == false) {
                    event_arg.Result = WarpMapLoadResult.GetPowerStatus_Fail;
                    return (bResult);
                }

                if (currentWarpingMode != 1) {
                    event_arg.Result = WarpMapLoadResult.PowerStatus_NotOn;
                    return (bResult);
                }

                ftpMode = 2;

                // 3. TGDMW Get X[283]
                if (GetLastSendMap(storeNo, ref currentWarpingMode) == false) {
                    event_arg.Result = WarpMapLoadResult.GetLastSendMap_Fail;
                    return (bResult);
                }

                // A last-sent value of 0 stops with LastSendMap_None and 2 with
                // LastSendMap_Blending; any other value, such as 1, lets the warp download go on.
                if (currentWarpingMode == 0) {
                    event_arg.Result = WarpMapLoadResult.LastSendMap_None;
                    return (bResult);
                }
                if (currentWarpingMode == 2) {
                    event_arg.Result = WarpMapLoadResult.LastSendMap_Blending;
                    return (bResult);
                }

                // 4. TGDMW Get Ftp mode X[16:15]
                if (GetFtpStatus(ref currentWarpingMode) == false) {
                    event_arg.Result = WarpMapLoadResult.GetFtpStatus_Fail;
                    return (bResult);
                }
                // FTP may be off or already in mode 2; any other mode, such as 3, stops the load
                // with FtpMode_Other. Mode 2 is still set again in the loop below.
                if (currentWarpingMode != 0 && currentWarpingMode != ftpMode) {
                    event_arg.Result = WarpMapLoadResult.FtpMode_Other;
                    return (bResult);
                }

                // Three set-then-verify attempts, reporting only the failure of the last one.
                for (int tryCount = 0; tryCount < 3; tryCount++) {
                    if (SetFtpStatus(ftpMode) == false) {
                        if (tryCount >= 2) {
                            event_arg.Result = WarpMapLoadResult.SetFtpMode_Fail;
                            return (bResult);
                        }
                    } else {
                        if (GetFtpStatus(ref currentWarpingMode) == false) {
                            if (tryCount >= 2) {
                                event_arg.Result = WarpMapLoadResult.GetFtpStatus_Fail2;
                                return (bResult);
                            }
                        } else {
                            if (currentWarpingMode == ftpMode) {
                                break;
                            }  else {
                                if (tryCount >= 2) {
                                    event_arg.Result = WarpMapLoadResult.FtpMode_NotWarping;
                                    return (bResult);
                                }
                            }
                        }
                    }
                }

                // 5.1 TGDMW Set X[279:1]=D2
                if (bMultimediaBoardFlag) {
                    // Only boards flagged as multimedia get this step; its failure switches FTP
                    // off and reports Load_Fail.
                    if (SetWarpMapLoad(2) == false) {
                        SetFtpStatus(0);
                        event_arg.Result = WarpMapLoadResult.Load_Fail;
                        return (bResult);
                    }
                }


                // 5.2
                if (WarpMapSend_DownloadFile(storeNo, destIPAddress, strPath) != 0) {
                    
                    // Download failure: FTP off without checking, then Download_Error.
                    SetFtpStatus(0);

                    event_arg.Result = WarpMapLoadResult.Download_Error;
                    return (bResult);
                }

                // Best-effort FTP stop; the load reports Success even if all three attempts fail.
                for (int tryCount = 0; tryCount < 3; tryCount++) {
                    if (SetFtpStatus(0) || tryCount >= 2) {                     // stop FTP mode 
                        break;
                    }
                }
            }

            bResult = true;
            event_arg.Result = WarpMapLoadResult.Success;
            return (bResult);
        }
        /// <summary>
        /// Downloads a blend map from store slot storeNo on non-delta models; for delta models it
        /// does nothing and returns true with Success. Before switching FTP to 3 it turns warp
        /// preview off if it is on, and it accepts FTP modes 0 or 3 as the starting state. It
        /// reports WarpMapLoadResult codes and downloads with BlendMapSend_DownloadFile into the
        /// temp folder.
        /// </summary>
        public Boolean BlendMap_Load(BackgroundWorker worker, DoWorkEventArgs event_arg, String destIP, int storeNo) {

            Boolean bResult = false;
            int currentWarpingMode = 0;
            int wRes;
            int ftpMode;
            string strPath;

            destIPAddress = destIP;

            if (bDeltaModelFlag == false) {

                if (destIP.Length == 0) {
                    event_arg.Result = WarpMapLoadResult.IPAddress_Invalid;
                    return (bResult);
                }

                // 1. X[8:8]
                if (GetModelInfo_1006(ref currentWarpingMode) == false) {
                    event_arg.Result = WarpMapLoadResult.GetModelInfo_Fail;
                    return (bResult);
                }
                // Resolution check shared with the other workflows.
                wRes = (currentWarpingMode & 0xF800) >> 11;
                if (currentResolution != wRes) {
                    event_arg.Result = WarpMapLoadResult.Resolution_Unmatch;
                    return (bResult);
                }

                // 2. X[0:0]
                if (GetPowerStatus(ref currentWarpingMode) == false) {
                    event_arg.Result = WarpMapLoadResult.GetPowerStatus_Fail;
                    return (bResult);
                }
                if (currentWarpingMode != 1) {
                    event_arg.Result = WarpMapLoadResult.PowerStatus_NotOn;
                    return (bResult);
                }

                ftpMode = 3;

                if (GetWarpMapPreview(ref currentWarpingMode) == false) {
                    event_arg.Result = WarpMapLoadResult.GetWarpMapPreview_Fail;
                    return (bResult);
                }
                // Preview is turned off only when it reads nonzero; a failure to turn it off stops
                // the load.
                if (currentWarpingMode != 0) {
                    if (SetWarpMapPreview(0) == false) {
                        event_arg.Result = WarpMapLoadResult.SetWarpMapPreview_Fail;
                        return (bResult);
                    }
                }

                // X[16:15] 0=OFF 
                if (GetFtpStatus(ref currentWarpingMode) == false) {
                    event_arg.Result = WarpMapLoadResult.GetFtpStatus_Fail;
                    return (bResult);
                }

                // Same starting-state rule as the warp load, with 3 as the accepted active mode.
                if (currentWarpingMode != 0 && currentWarpingMode != ftpMode) {
                    event_arg.Result = WarpMapLoadResult.FtpMode_Other;
                    return (bResult);
                }

                // Same three-attempt pattern for mode 3.
                for (int tryCount = 0; tryCount < 3; tryCount++) {
                    if (SetFtpStatus(ftpMode) == false) {
                        if (tryCount >= 2) {
                            event_arg.Result = WarpMapLoadResult.SetFtpMode_Fail;
                            return (bResult);
                        }
                    } else {
                        if (GetFtpStatus(ref currentWarpingMode) == false) {
                            if (tryCount >= 2) {
                                event_arg.Result = WarpMapLoadResult.GetFtpStatus_Fail2;
                                return (bResult);
                            }
                        } else {
                            if (currentWarpingMode == ftpMode) {
                                break;
                            }  else {
                                if (tryCount >= 2) {
                                    event_arg.Result = WarpMapLoadResult.FtpMode_NotWarping;
                                    return (bResult);
                                }
                            }
                        }
                    }
                }

                strPath = Path.GetDirectoryName(Path.GetTempPath());

                // Any nonzero return is failure; FTP is then switched off without checking.
                if (BlendMapSend_DownloadFile(storeNo, destIPAddress, strPath) != 0) {
                    
                    SetFtpStatus(0);

                    event_arg.Result = WarpMapLoadResult.Download_Error;
                    return (bResult);
                }
                
                // Best-effort stop, as in the other transfers.
                for (int tryCount = 0; tryCount < 3; tryCount++) {
                    if (SetFtpStatus(0) || tryCount >= 2) {                     // stop FTP mode 
                        break;
                    }
                }
            }

            bResult = true;
            event_arg.Result = WarpMapLoadResult.Success;
            return (bResult);
        }
        /// <summary>
        /// Switches warp preview off and puts back the warping mode saved by WarpMap_Preview_On. It
        /// needs power on and does nothing further unless the geometric mode reads 4; then preview
        /// is turned off if it is on. The warping mode is restored only in preview mode, only when
        /// it differs from previousWarpingMode and only when geometricType is not "1", and the
        /// result of that restore is ignored. Model info and resolution are not checked.
        /// </summary>
        public Boolean WarpMap_Preview_Off(BackgroundWorker worker, DoWorkEventArgs event_arg, String destIP, String geometricType) {

            Boolean bResult = false;
            int currentWarpingMode = 0;
            int PreviewMode = 0;
            int GeometricMode = 0;

            destIPAddress = destIP;

            if (destIP.Length == 0) {
                event_arg.Result = WarpMapPreviewResult.IPAddress_Invalid;
                return (bResult);
            }

            // 1. GET_POWER_STATUS
            if (GetPowerStatus(ref currentWarpingMode) == false) {
                event_arg.Result = WarpMapPreviewResult.GetPowerStatus_Fail;
                return (bResult);
            }
            if (currentWarpingMode != 1) {
                event_arg.Result = WarpMapPreviewResult.PowerStatus_NotOn;
                return (bResult);
            }

            // 2. GET_GEOMETRIC_MODE
            if (GetGeoMetricMode(ref GeometricMode) == false) {
                event_arg.Result = WarpMapPreviewResult.GetGeoMetricMode_Fail;
                return (bResult);
            }
            // Geometric mode 4 is the value WarpMap_Preview_On and WarpMap_Select set; any other
            // value skips straight to Success.
            if (GeometricMode == 4) {
                // 3. WARP_MAP_PREVIEW
                if (GetWarpMapPreview(ref PreviewMode) == false) {
                    event_arg.Result = WarpMapPreviewResult.GetWarpMapPreview_Fail;
                    return (bResult);
                }
                if (PreviewMode != 0) {
                    if (SetWarpMapPreview(0) == false) {
                        event_arg.Result = WarpMapPreviewResult.SetWarpMapPreview_Fail;
                        return (bResult);
                    }
                    // The restore reads the warping mode again; a failed read skips the restore
                    // silently.
                    if (bPreviewMode) {
                        if (GetWarpingMode(ref currentWarpingMode)) {
                            if (currentWarpingMode != previousWarpingMode) {
                                // geometricType is compared as text; only the exact string "1"
                                // skips the restore.
                                if (geometricType != "1") {
                                    SetWarpingMode(previousWarpingMode);
                                }
                            }
                        }
                    }
                }
            }

            bResult = true;
            event_arg.Result = WarpMapPreviewResult.Success;
            return (bResult);
        }
        /// <summary>
        /// Prepares the projector for preview and switches it on: checks resolution and power,
        /// saves the warping mode and forces it to 0, forces geometric mode 4, then either uploads
        /// the reverse map by TFTP and enables preview (delta) or only enables preview if it is off
        /// (non-delta). previousWarpingMode is written only at the very end, so a failed attempt
        /// keeps the value from the last successful one.
        /// </summary>
        public Boolean WarpMap_Preview_On(BackgroundWorker worker, DoWorkEventArgs event_arg, String destIP) {

            Boolean bResult = false;
            int currentWarpingMode = 0;
            int savedWarpingMode;
            int GeometricMode = 0;
            int wRes;

            destIPAddress = destIP;

            if (destIP.Length == 0) {
                event_arg.Result = WarpMapPreviewResult.IPAddress_Invalid;
                return (bResult);
            }

            // 1.GET_MODEL_INFO
            if (GetModelInfo_1006(ref currentWarpingMode) == false) {
                event_arg.Result = WarpMapPreviewResult.GetModelInfo_Fail;
                return (bResult);
            }
            // Resolution in bits 11 to 15, as in the save and load workflows.
            wRes = (currentWarpingMode & 0xF800) >> 11;
            if (currentResolution != wRes) {
                event_arg.Result = WarpMapPreviewResult.Resolution_Unmatch;
                return (bResult);
            }

            // 2. GET_POWER_STATUS
            if (GetPowerStatus(ref currentWarpingMode) == false) {
                event_arg.Result = WarpMapPreviewResult.GetPowerStatus_Fail;
                return (bResult);
            }
            if (currentWarpingMode != 1) {
                event_arg.Result = WarpMapPreviewResult.PowerStatus_NotOn;
                return (bResult);
            }

            // 3. GET_WARPPING_MODE
            if (GetWarpingMode(ref currentWarpingMode) == false) {
                event_arg.Result = WarpMapPreviewResult.GetWarpingMode_Fail;
                return (bResult);
            }
            // Captured before the mode is forced to 0 so WarpMap_Preview_Off can restore it.
            savedWarpingMode = currentWarpingMode;
            if (currentWarpingMode != 0) {
                // 4. SET WARPPING_MODE
                if (SetWarpingMode(0) == false) {
                    event_arg.Result = WarpMapPreviewResult.SetWarpingMode_Fail;
                    return (bResult);
                }
            }

            // 5. GET_GEOMETRIC_MODE
            if (GetGeoMetricMode(ref GeometricMode) == false) {
                event_arg.Result = WarpMapPreviewResult.GetGeoMetricMode_Fail;
                return (bResult);
            }
            // Geometric mode is set to 4 only when another value is read.
            if (GeometricMode != 4) {
                if (SetGeoMetricMode(4) == false) {
                    event_arg.Result = WarpMapPreviewResult.SetGeoMetricMode_Fail;
                    return (bResult);
                }
            }

            // 6.WARP_MAP_PREVIEW
            if (bDeltaModelFlag) {

                // OFF => Warping/BlendingBoth
                string strTempPath = Path.GetDirectoryName(Path.GetTempPath());
                // FTP is switched to 1 without checking; the steps below repeat the delta branch
                // of WarpMap_Preview with WarpMapPreviewResult codes.
                SetFtpStatus(1);

                TFTPClient tftpc = new TFTPClient(this.ServiceIP);

                string strPath2 = strTempPath + "\\reversemap.tmp";
                if (tftpc.Put("reversemap.twf", strPath2) == 0) {
                
                    SetFtpStatus(0);

                    event_arg.Result = WarpMapPreviewResult.Upload_Fail;
                    return (bResult);
                }
                
                SetFtpStatus(0);                    // Stop ftp

                // Update value 4, the same as in WarpMap_Preview.
                if (WarpMapTransferUpdate(4) == false) {
                    event_arg.Result = WarpMapPreviewResult.WarpMapTransferUpdate_Fail;
                    return (bResult);
                }

                if (SetWarpMapPreview(1) == false) {
                    event_arg.Result = WarpMapPreviewResult.SetWarpMapPreview_Fail;
                    return (bResult);
                }

            } else {
                if (GetWarpMapPreview(ref currentWarpingMode) == false) {
                    event_arg.Result = WarpMapPreviewResult.GetWarpMapPreview_Fail;
                    return (bResult);
                }
                // Non-delta models upload nothing here; preview is switched on only if it reads 0.
                if (currentWarpingMode == 0) {
                    if (SetWarpMapPreview(1) == false) {
                        event_arg.Result = WarpMapPreviewResult.SetWarpMapPreview_Fail;
                        return (bResult);
                    }
                }
            }

            // Stored only after every step succeeded.
            previousWarpingMode = savedWarpingMode;

            bResult = true;
            event_arg.Result = WarpMapPreviewResult.Success;
            return (bResult);
        }
        /// <summary>
        /// Reads the preview state (eOperationId.Preview) with the common get pattern. It is
        /// public, like the set and geometric-mode methods below, and uses destIPAddress and portNo
        /// as left by the last workflow or call.
        /// </summary>
        public Boolean GetWarpMapPreview(ref int value) {

            Boolean bResult = false;
            Boolean bConnResult = true;

            if (bDeltaModelFlag) {
                portNo = TCP_PORT_23;
            } else {
                portNo = TCP_PORT_9720;
            }

            if (bPreviewMode && pjCmd != null && pjCmd.getSocket() != null) {

                UInt16 wu16Data = 0;

                // Preview-mode route for eOperationId.Preview.
                if (pjCmd.OperationGet(eOperationId.Preview, ref wu16Data) == eOperationResultType.Success) {
                    bResult = true;
                    value = (int)wu16Data;
                }

                return (bResult);
            }

            if (destIPAddress.Length == 0) {
                return (bResult);
            }

            IPAddress ipAddress = IPAddress.Parse(destIPAddress);
            Socket sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try {
                connTimeout.Reset();
                IAsyncResult asyncResult = sk.BeginConnect(ipAddress, portNo, new AsyncCallback(ConnectCallback), sk);
                if (! connTimeout.WaitOne(1000)) {
                    throw new Exception();
                }
                sk.EndConnect(asyncResult);
                if (!sk.Connected) {
                    throw new Exception();
                }
            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());

                value = -1;
                bConnResult = false;

                sk.Close();
            }

            if (bConnResult == false) {
                if (bDeltaModelFlag) {
                    value = -1;
                    bResult = false;
                    return (bResult);
                }
                sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                try {
                    connTimeout.Reset();
                    IAsyncResult asyncResult = sk.BeginConnect(ipAddress, TCP_PORT_23, new AsyncCallback(ConnectCallback), sk);
                    if (! connTimeout.WaitOne(1000)) {
                        throw new Exception();
                    }
                    sk.EndConnect(asyncResult);
                    if (!sk.Connected) {
                        throw new Exception();
                    }
                } catch (Exception ex) {

                    Console.WriteLine(ex.ToString());
                    value = -1;
                    bResult = false;

                    sk.Close();
                    return (bResult);
                }
            }

            try {

                const int len = 13;
                Byte[] buffer = new Byte[len];

                // Get action with setting 0 for the preview state.
                HTCPJCMD_GetCommand(PJDraviriaAction.Get, (int)eOperationId.Preview, 0, buffer, len);

                if (sk.Send(buffer) == len) {

                    int size = 0;
                    const int revSize = 32;

                    do {
                        ArrayList checkRead = new ArrayList { sk };
                        const int timeout = 5000000; // microsecond
                        Socket.Select(checkRead, null, null, timeout);

                        if (checkRead.Count <= 0 ) {
                            value = -1;
                            bResult = false;
                            break;
                        }

                        buffer = new Byte[revSize];
                        size = sk.Receive(buffer);
                    } while (size <= 0);


                    if (size <= 0 || buffer[0] == 0x06 || buffer[0] == 0x15 || buffer[0] == 0x1c || buffer[0] == 0x1f) {
                        value = -1;
                        bResult = false;

                    } else if (size > 2 && buffer[0] == 0x1d) {
                        // Decoded little-endian; a reply of 1d 00 00 means preview reads 0, which
                        // the callers treat as off.
                        value = (((int)buffer[2]) << 8) + buffer[1];
                        bResult = true;

                    } else {
                        value = -1;
                        bResult = false;
                    }
                }
                sk.Shutdown(SocketShutdown.Both);

            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());

                value = -1;
                bResult = false;
            }

            sk.Close();

            return (bResult);
        }
        /// <summary>
        /// Writes the preview setting with the common set pattern; the workflows here pass 0 to
        /// turn it off and 1 to turn it on.
        /// </summary>
        public Boolean SetWarpMapPreview(int param) {

            Boolean bResult = false;
            Boolean bConnResult = true;

            if (bDeltaModelFlag) {
                portNo = TCP_PORT_23;
            } else {
                portNo = TCP_PORT_9720;
            }

            if (bPreviewMode && pjCmd != null && pjCmd.getSocket() != null) {

                if (pjCmd.OperationSet(eOperationId.Preview, (UInt16)param) == eOperationResultType.Success) {
                    bResult = true;
                    // X[12340:1]=0 OFF
                    // X[12340:1]=1 ON
                    // X[12340:1]=2 OSD-TST0
                    // X[12340:1]=3 OSD-TST1
                    // X[12340:1]=4 OSD-TST2 
                    // X[12340:1]=5 DEBUG-OFF
                    // X[12340:1]=6 DEBUG-RED
                    // X[12340:1]=7 DEBUG-GREEN
                    // X[12340:1]=8 DEBUG-BLUE
                }

                return (bResult);
            }

            if (destIPAddress.Length == 0) {
                return (bResult);
            }

            IPAddress ipAddress = IPAddress.Parse(destIPAddress);
            Socket sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try {
                connTimeout.Reset();
                IAsyncResult asyncResult = sk.BeginConnect(ipAddress, portNo, new AsyncCallback(ConnectCallback), sk);
                if (! connTimeout.WaitOne(1000)) {
                    throw new Exception();
                }
                sk.EndConnect(asyncResult);
                if (!sk.Connected) {
                    throw new Exception();
                }
            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());

                bConnResult = false;

                sk.Close();
            }

            if (bConnResult == false) {
                if (bDeltaModelFlag) {
                    bResult = false;
                    return (bResult);
                }
                sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                try {
                    connTimeout.Reset();
                    IAsyncResult asyncResult = sk.BeginConnect(ipAddress, TCP_PORT_23, new AsyncCallback(ConnectCallback), sk);
                    if (! connTimeout.WaitOne(1000)) {
                        throw new Exception();
                    }
                    sk.EndConnect(asyncResult);
                    if (!sk.Connected) {
                        throw new Exception();
                    }
                } catch (Exception ex) {

                    Console.WriteLine(ex.ToString());
                    bResult = false;

                    sk.Close();
                    return (bResult);
                }
            }

            try {

                const int len = 13;
                Byte[] buffer = new Byte[len];

                // Set action with param as the preview value.
                HTCPJCMD_GetCommand(PJDraviriaAction.Set, (int)eOperationId.Preview, param, buffer, len);

                if (sk.Send(buffer) == len) {

                    int size = 0;
                    const int revSize = 32;

                    do {
                        ArrayList checkRead = new ArrayList { sk };
                        const int timeout = 5000000; // microsecond
                        Socket.Select(checkRead, null, null, timeout);

                        if (checkRead.Count <= 0) {
                            bResult = false;
                            break;
                        }

                        buffer = new Byte[revSize];
                        size = sk.Receive(buffer);
                    } while (size <= 0);


                    // Only a first reply byte of 0x06 counts as accepted.
                    if (size > 0 && buffer[0] == 0x06) {
                        bResult = true;

                    } else {
                        bResult = false;
                    }
                }
                sk.Shutdown(SocketShutdown.Both);

            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());
                bResult = false;
            }

            sk.Close();

            return (bResult);
        }
        /// <summary>
        /// Reads the geometric mode; the preview and select workflows treat 4 as the mode they
        /// need.
        /// </summary>
        public Boolean GetGeoMetricMode(ref int value) {

            Boolean bResult = false;
            Boolean bConnResult = true;

            if (bDeltaModelFlag) {
                portNo = TCP_PORT_23;
            } else {
                portNo = TCP_PORT_9720;
            }

            if (bPreviewMode && pjCmd != null && pjCmd.getSocket() != null) {

                UInt16 wu16Data = 0;

                // Preview-mode route for eOperationId.GeometricMode.
                if (pjCmd.OperationGet(eOperationId.GeometricMode, ref wu16Data) == eOperationResultType.Success) {
                    bResult = true;
                    value = (int)wu16Data;
                }

                return (bResult);
            }

            if (destIPAddress.Length == 0) {
                return (bResult);
            }

            IPAddress ipAddress = IPAddress.Parse(destIPAddress);
            Socket sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try {
                connTimeout.Reset();
                IAsyncResult asyncResult = sk.BeginConnect(ipAddress, portNo, new AsyncCallback(ConnectCallback), sk);
                if (! connTimeout.WaitOne(1000)) {
                    throw new Exception();
                }
                sk.EndConnect(asyncResult);
                if (!sk.Connected) {
                    throw new Exception();
                }
            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());

                value = -1;
                bConnResult = false;

                sk.Close();
            }

            if (bConnResult == false) {
                if (bDeltaModelFlag) {
                    value = -1;
                    bResult = false;
                    return (bResult);
                }
                sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                try {
                    connTimeout.Reset();
                    IAsyncResult asyncResult = sk.BeginConnect(ipAddress, TCP_PORT_23, new AsyncCallback(ConnectCallback), sk);
                    if (! connTimeout.WaitOne(1000)) {
                        throw new Exception();
                    }
                    sk.EndConnect(asyncResult);
                    if (!sk.Connected) {
                        throw new Exception();
                    }
                } catch (Exception ex) {

                    Console.WriteLine(ex.ToString());
                    value = -1;
                    bResult = false;

                    sk.Close();
                    return (bResult);
                }
            }

            try {

                const int len = 13;
                Byte[] buffer = new Byte[len];

                // Get action with setting 0 for the geometric mode.
                HTCPJCMD_GetCommand(PJDraviriaAction.Get, (int)eOperationId.GeometricMode, 0, buffer, len);

                if (sk.Send(buffer) == len) {

                    int size = 0;
                    const int revSize = 32;

                    do {
                        ArrayList checkRead = new ArrayList { sk };
                        const int timeout = 5000000; // microsecond
                        Socket.Select(checkRead, null, null, timeout);

                        if (checkRead.Count <= 0) {
                            value = -1;
                            bResult = false;
                            break;
                        }

                        buffer = new Byte[revSize];
                        size = sk.Receive(buffer);
                    } while (size <= 0);

                    if (size <= 0 || buffer[0] == 0x06 || buffer[0] == 0x15 || buffer[0] == 0x1c || buffer[0] == 0x1f) {
                        value = -1;
                        bResult = false;

                    } else if (size > 2 && buffer[0] == 0x1d) {
                        value = (((int)buffer[2]) << 8) + buffer[1];
                        bResult = true;

                    } else {
                        value = -1;
                        bResult = false;
                    }
                }
                sk.Shutdown(SocketShutdown.Both);

            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());

                value = -1;
                bResult = false;
            }

            sk.Close();

            return (bResult);
        }
        /// <summary>
        /// Writes the geometric mode with the common set pattern; every caller in this class passes
        /// 4.
        /// </summary>
        public Boolean SetGeoMetricMode(int param) {

            Boolean bResult = false;
            Boolean bConnResult = true;

            if (bDeltaModelFlag) {
                portNo = TCP_PORT_23;
            } else {
                portNo = TCP_PORT_9720;
            }

            if (bPreviewMode && pjCmd != null && pjCmd.getSocket() != null) {

                // Preview-mode route for eOperationId.GeometricMode.
                if (pjCmd.OperationSet(eOperationId.GeometricMode, (UInt16)param) == eOperationResultType.Success) {
                    bResult = true;
                }

                return (bResult);
            }

            if (destIPAddress.Length == 0) {
                return (bResult);
            }

            IPAddress ipAddress = IPAddress.Parse(destIPAddress);
            Socket sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try {
                connTimeout.Reset();
                IAsyncResult asyncResult = sk.BeginConnect(ipAddress, portNo, new AsyncCallback(ConnectCallback), sk);
                if (! connTimeout.WaitOne(1000)) {
                    throw new Exception();
                }
                sk.EndConnect(asyncResult);
                if (!sk.Connected) {
                    throw new Exception();
                }
            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());

                bConnResult = false;

                sk.Close();
            }

            if (bConnResult == false) {
                if (bDeltaModelFlag) {
                    bResult = false;
                    return (bResult);
                }
                sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                try {
                    connTimeout.Reset();
                    IAsyncResult asyncResult = sk.BeginConnect(ipAddress, TCP_PORT_23, new AsyncCallback(ConnectCallback), sk);
                    if (! connTimeout.WaitOne(1000)) {
                        throw new Exception();
                    }
                    sk.EndConnect(asyncResult);
                    if (!sk.Connected) {
                        throw new Exception();
                    }
                } catch (Exception ex) {

                    Console.WriteLine(ex.ToString());
                    bResult = false;

                    sk.Close();
                    return (bResult);
                }
            }

            try {

                const int len = 13;
                Byte[] buffer = new Byte[len];

                // Set action with param as the geometric mode value.
                HTCPJCMD_GetCommand(PJDraviriaAction.Set, (int)eOperationId.GeometricMode, param, buffer, len);

                if (sk.Send(buffer) == len) {

                    int size = 0;
                    const int revSize = 32;

                    do {
                        ArrayList checkRead = new ArrayList { sk };
                        const int timeout = 5000000; // microsecond
                        Socket.Select(checkRead, null, null, timeout);

                        if (checkRead.Count <= 0) {
                            bResult = false;
                            break;
                        }

                        buffer = new Byte[revSize];
                        size = sk.Receive(buffer);
                    } while (size <= 0);


                    if (size > 0 && buffer[0] == 0x06) {
                        bResult = true;

                    } else {
                        bResult = false;
                    }
                }
                sk.Shutdown(SocketShutdown.Both);

            } catch (Exception ex) {

                Console.WriteLine(ex.ToString());
                bResult = false;
            }

            sk.Close();

            return (bResult);
        }

        /// <summary>
        /// Applies warpingMode on a powered-on projector and then makes sure the geometric mode is
        /// 4, reporting a WarpMapSelectResult. Success is reported for mode 0 and Success2 for any
        /// other mode, with a true Boolean in both cases. Unlike the preview workflows it does not
        /// touch previousWarpingMode. worker is not used.
        /// </summary>
        public Boolean WarpMap_Select(BackgroundWorker worker, DoWorkEventArgs event_arg, String destIP, int warpingMode) {

            Boolean bResult = false;
            int wSts = 0;

            destIPAddress = destIP;

            if (destIP.Length == 0) {
                event_arg.Result = WarpMapSelectResult.IPAddress_Invalid;
                return (bResult);
            }

            // X[0:0]=1
            if (GetPowerStatus(ref wSts) == false) {
                event_arg.Result = WarpMapSelectResult.GetPowerStatus_Fail;
                return (bResult);
            }
            // wSts holds the power reply; only exactly 1 continues.
            if (wSts != 1) {
                event_arg.Result = WarpMapSelectResult.PowerStatus_NotOn;
                return (bResult);
            }

            // X[11:10]
            if (SetWarpingMode(warpingMode) == false) {
                event_arg.Result = WarpMapSelectResult.SetWarpingMode_Fail;
                return (bResult);
            }

            // X[12:11]
            if (GetGeoMetricMode(ref wSts) == false) {
                event_arg.Result = WarpMapSelectResult.GetGeoMetricMode_Fail;
                return (bResult);
            }
            // wSts is reused for the geometric mode read; mode 4 is set only when another value is
            // read.
            if (wSts != 4) {
                if (SetGeoMetricMode(4) == false) {
                    event_arg.Result = WarpMapSelectResult.SetGeoMetricMode_Fail;
                    return (bResult);
                }
            }

            bResult = true;
            // The two success codes tell a switch to mode 0 apart from a switch to any other mode.
            if (warpingMode == 0) {
                event_arg.Result = WarpMapSelectResult.Success;
            } else {
                event_arg.Result = WarpMapSelectResult.Success2;
            }

            return (bResult);
        }
        /// <summary>
        /// Applies blendingMode on a powered-on projector through SetBlendingMode and reports
        /// WarpMapSelectResult codes; a failed set is reported as SetWarpingMode_Fail. The
        /// geometric mode is left as it is and only Success is used on success.
        /// </summary>
        public Boolean BlendingMode_Select(BackgroundWorker worker, DoWorkEventArgs event_arg, String destIP, int blendingMode) {

            Boolean bResult = false;
            int wSts = 0;

            destIPAddress = destIP;

            if (destIP.Length == 0) {
                event_arg.Result = WarpMapSelectResult.IPAddress_Invalid;
                return (bResult);
            }

            // X[0:0]=1
            if (GetPowerStatus(ref wSts) == false) {
                event_arg.Result = WarpMapSelectResult.GetPowerStatus_Fail;
                return (bResult);
            }
            // Only a power reply of exactly 1 continues to the blending set.
            if (wSts != 1) {
                event_arg.Result = WarpMapSelectResult.PowerStatus_NotOn;
                return (bResult);
            }

            // X[11:10]
            if (SetBlendingMode(blendingMode) == false) {
                event_arg.Result = WarpMapSelectResult.SetWarpingMode_Fail;
                return (bResult);
            }

            bResult = true;
            event_arg.Result = WarpMapSelectResult.Success;

            return (bResult);
        }
    }
}
