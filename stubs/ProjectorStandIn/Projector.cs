// Stand-in for the projector, a device that can't be had here. It answers the 13-byte requests
// that stubs/native/HTCPJCMD.c builds (0x06 for a Set, 0x1D and a 16-bit little-endian value for
// a Get, 0x15 when refused), keeps the registers that the program's workflows read and write, and
// keeps the files written to it over TFTP (RFC 1350, octet mode) so that a later load returns
// them; a blend store that nothing was sent to holds what a projector holds before any edit.
// Power and the resolution class are settable, so that the program's refusals can be seen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace ProjectorStandIn
{
    public class Projector
    {
        // The command codes, as the program's eOperationId numbers them.
        public const int POWER = 0x1000, MODEL_ID = 0x1001, LENS_TYPE = 0x1002, LENS_INDEX = 0x1003,
            GEOMETRIC_TYPE = 0x1004, MODEL_INFO = 0x1006, WARPING_MODE = 0x2000, GEOMETRIC_MODE = 0x2001,
            BLENDING_MODE = 0x2002, PREVIEW = 0x2003, CURSOR_TYPE = 0x2004, WARP_TRANSFER_MODE = 0x2100,
            BLEND_TRANSFER_MODE = 0x2101, WARP_TRANSFER_ENABLE = 0x2102, BLEND_TRANSFER_ENABLE = 0x2103,
            WARP_TRANSFER_UPDATE = 0x2104, BLEND_TRANSFER_UPDATE = 0x2105, LAST_SEND_MAP1 = 0x2111,
            MENU_NETWORK = 0x2291, FTP_MODE = 0x2A00, WARP_MAP_LOAD = 0x2A01;

        private static readonly int[] SETTABLE = { POWER, WARPING_MODE, GEOMETRIC_MODE, BLENDING_MODE, PREVIEW,
            CURSOR_TYPE, WARP_TRANSFER_MODE, BLEND_TRANSFER_MODE, MENU_NETWORK, FTP_MODE, WARP_MAP_LOAD };

        private readonly object sync = new object();
        private readonly Dictionary<int, int> registers = new Dictionary<int, int>();
        private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        private readonly List<TcpListener> commandListeners = new List<TcpListener>();
        private readonly UdpClient tftp;

        /// <summary>Answers commands on each of the ports (the command port and its fallback).</summary>
        public Projector(string address, int tftpPort, params int[] commandPorts)
        {
            foreach (int port in commandPorts) commandListeners.Add(new TcpListener(IPAddress.Parse(address), port));
            tftp = new UdpClient(new IPEndPoint(IPAddress.Parse(address), tftpPort));
            foreach (int code in SETTABLE) registers[code] = 0;
            Power = 1;
            ResolutionClass = 4;
            ModelId = 0x8051;
            LensType = 0x12;
        }

        public int Power { get { return Read(POWER).Value; } set { Write(POWER, value); } }
        /// <summary>Bits 15..11 of the model info word: 1 XGA, 2 WXGA, 4 WUXGA, 5 FHD.</summary>
        public int ResolutionClass { get; set; }
        public int ModelId { get; set; }
        public int LensType { get; set; }
        public int LensIndex { get; set; }
        public int GeometricType { get; set; }

        /// <summary>The value a Get of the code answers, or null for a code it doesn't know.</summary>
        public int? Read(int code)
        {
            lock (sync)
            {
                switch (code)
                {
                    case MODEL_INFO: return ResolutionClass << 11;
                    case MODEL_ID: return ModelId;
                    case LENS_TYPE: return LensType;
                    case LENS_INDEX: return LensIndex;
                    case GEOMETRIC_TYPE: return GeometricType;
                    // A transfer is enabled while its transfer mode is on.
                    case WARP_TRANSFER_ENABLE: return registers[WARP_TRANSFER_MODE];
                    case BLEND_TRANSFER_ENABLE: return registers[BLEND_TRANSFER_MODE];
                }
                int value;
                return registers.TryGetValue(code, out value) ? value : (int?)null;
            }
        }

        /// <summary>Applies a Set; false when refused (unknown code, or the power is off).</summary>
        public bool Write(int code, int value)
        {
            lock (sync)
            {
                if (code != POWER && registers[POWER] != 1) return false;
                if (code == WARP_TRANSFER_UPDATE) return TransferUpdate(value, 1);
                if (code == BLEND_TRANSFER_UPDATE) return TransferUpdate(value, 2);
                if (Array.IndexOf(SETTABLE, code) < 0 || (code == FTP_MODE && value > 3)) return false;
                registers[code] = value;
                return true;
            }
        }

        /// <summary>
        /// Commits what was sent to store 1..3 and records its kind (1 warp, 2 blend). A delta
        /// model sends bare file names: store+16 takes forwardmap.bin, the store reversemap.twf.
        /// 0 and 4 are the preview's updates.
        /// </summary>
        private bool TransferUpdate(int value, int kind)
        {
            int store = value >= 16 ? value - 16 : value;
            string name = value >= 16 ? "forwardmap.bin" : "reversemap.twf";
            if (files.ContainsKey(name)) files["store" + store + "/" + name] = files[name];
            if (value >= 1 && value <= 3) registers[LAST_SEND_MAP1 + value - 1] = kind;
            return true;
        }

        public byte[] File(string name)
        {
            lock (sync)
            {
                byte[] data;
                return files.TryGetValue(name, out data) ? data : null;
            }
        }

        /// <summary>
        /// A blend store's file before any edit, in the text layouts documented at the top of
        /// src/WarpMapMaker2/GeoSemi.cs: the identity forward map of this resolution on the
        /// projector's grid (65 columns, 64 * height / width + 1 rows), and full intensity; null
        /// for any other file.
        /// </summary>
        private byte[] UneditedBlendFile(string name)
        {
            int width = ResolutionClass == 1 ? 1024 : ResolutionClass == 2 ? 1280 : 1920;
            int height = ResolutionClass == 1 ? 768 : ResolutionClass == 2 ? 800 : ResolutionClass == 5 ? 1080 : 1200;
            int columns = 65, rows = 64 * height / width + 1;
            var text = new StringBuilder();
            if (!name.StartsWith("blend"))
            {
                return null;
            }
            if (name.EndsWith("/Geo-forward0.txt"))
            {
                text.Append("GeoForward\n").Append(rows).Append('\n').Append(columns).Append('\n');
                text.Append(width).Append('\n').Append(height).Append("\n\n\n\n\n\n\n");
                for (int j = 0; j < rows; j++)
                {
                    for (int i = 0; i < columns; i++)
                    {
                        text.Append(i * width / (columns - 1)).Append('\t').Append(j * height / (rows - 1)).Append('\n');
                    }
                }
            }
            else if (name.EndsWith("/Geo-intensity0.txt"))
            {
                text.Append("GeoIntensity\n").Append(rows).Append('\n').Append(columns).Append('\n');
                for (int n = 0; n < rows * columns; n++) text.Append("255\n");
            }
            else
            {
                return null;
            }
            return Encoding.ASCII.GetBytes(text.ToString());
        }

        public void Start()
        {
            for (int store = 0; store < 3; store++) registers[LAST_SEND_MAP1 + store] = 0;
            foreach (TcpListener listener in commandListeners)
            {
                listener.Start();
                Task.Run(() => AcceptCommands(listener));
            }
            Task.Run(ServeFiles);
        }

        private async Task AcceptCommands(TcpListener listener)
        {
            while (true)
            {
                TcpClient client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Answer(client));
            }
        }

        private void Answer(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                byte[] request = new byte[13];
                while (true)
                {
                    int read = 0;
                    while (read < 13)
                    {
                        int n;
                        try { n = stream.Read(request, read, 13 - read); } catch (IOException) { return; }
                        if (n <= 0) return;
                        read += n;
                    }
                    stream.Write(Reply(request));
                }
            }
        }

        public byte[] Reply(byte[] request)
        {
            byte sum = 0;
            for (int i = 0; i < 12; i++) sum += request[i];
            int code = (request[2] << 8) | request[3];
            int value = (request[4] << 8) | request[5];
            if (request[0] != 0x02 || sum != request[12]) return new byte[] { 0x15 };
            if (request[1] == 'S') return new byte[] { (byte)(Write(code, value) ? 0x06 : 0x15) };
            int? current = request[1] == 'G' ? Read(code) : null;
            return current.HasValue ? new byte[] { 0x1D, (byte)current.Value, (byte)(current.Value >> 8) } : new byte[] { 0x15 };
        }

        private async Task ServeFiles()
        {
            while (true)
            {
                UdpReceiveResult request = await tftp.ReceiveAsync();
                byte[] packet = request.Buffer;
                if (packet.Length < 4 || (packet[1] != 1 && packet[1] != 2)) continue;
                string name = Encoding.ASCII.GetString(packet, 2, packet.Length - 2).Split('\0')[0];
                _ = Task.Run(() => Transfer(packet[1] == 2, name, request.RemoteEndPoint));
            }
        }

        /// <summary>
        /// One transfer on its own port, as TFTP does. Files are served only in FTP mode; a delta
        /// model's forwardmap.bin is read from the store that CursorType (16 + store) selected.
        /// </summary>
        private void Transfer(bool write, string name, IPEndPoint peer)
        {
            using (UdpClient udp = new UdpClient(new IPEndPoint(((IPEndPoint)tftp.Client.LocalEndPoint).Address, 0)))
            {
                udp.Client.ReceiveTimeout = 5000;
                try
                {
                    if (Read(FTP_MODE) == 0) throw new IOException("Not in FTP mode");
                    if (write)
                    {
                        var data = new MemoryStream();
                        udp.Send(new byte[] { 0, 4, 0, 0 }, peer);
                        for (int block = 1; ; block++)
                        {
                            byte[] packet;
                            do { packet = udp.Receive(ref peer); } while (packet.Length < 4 || packet[1] != 3 || ((packet[2] << 8) | packet[3]) != (block & 0xFFFF));
                            data.Write(packet, 4, packet.Length - 4);
                            udp.Send(new byte[] { 0, 4, packet[2], packet[3] }, peer);
                            if (packet.Length < 516) break;
                        }
                        lock (sync) files[name] = data.ToArray();
                    }
                    else
                    {
                        byte[] data = File(name == "forwardmap.bin" ? "store" + (Read(CURSOR_TYPE) - 16) + "/" + name : name) ?? UneditedBlendFile(name);
                        if (data == null) throw new IOException("File not found");
                        for (int block = 1; ; block++)
                        {
                            int offset = (block - 1) * 512, length = Math.Max(0, Math.Min(512, data.Length - offset));
                            byte[] packet = new byte[4 + length];
                            packet[1] = 3; packet[2] = (byte)(block >> 8); packet[3] = (byte)block;
                            Array.Copy(data, offset, packet, 4, length);
                            udp.Send(packet, peer);
                            byte[] ack;
                            do { ack = udp.Receive(ref peer); } while (ack.Length < 4 || ack[1] != 4 || ((ack[2] << 8) | ack[3]) != (block & 0xFFFF));
                            if (length < 512) break;
                        }
                    }
                }
                catch (Exception e)
                {
                    byte[] message = Encoding.ASCII.GetBytes(e.Message + "\0");
                    byte[] error = new byte[4 + message.Length];
                    error[1] = 5;
                    message.CopyTo(error, 4);
                    udp.Send(error, peer);
                }
            }
        }
    }
}
