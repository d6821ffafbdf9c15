// Stand-in for Comzept.Genesis.NetworkTools.TFTPClient, an outside library that no registry
// serves: a small TFTP client (RFC 1350, octet mode) with the members PJFtp calls. The server's
// port is the setting PROJECTOR_TFTP_PORT (environment), 69 when unset.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Comzept.Genesis.NetworkTools
{
    public class TFTPClient
    {
        private const int BLOCK_SIZE = 512;
        private const byte RRQ = 1, WRQ = 2, DATA = 3, ACK = 4, ERROR = 5;
        private readonly string server;

        public TFTPClient(string server)
        {
            this.server = server;
        }

        /// <summary>Sends a local file as remoteName. Non-zero on success, 0 on failure.</summary>
        public int Put(string remoteName, string localPath)
        {
            try
            {
                byte[] data = File.ReadAllBytes(localPath);
                using (UdpClient udp = Open())
                {
                    IPEndPoint peer = new IPEndPoint(IPAddress.Parse(server), Port());
                    udp.Send(Request(WRQ, remoteName), peer);
                    Receive(udp, ref peer, ACK, 0);
                    // The last block is shorter than 512 bytes, empty when the size is a multiple.
                    for (int block = 1; ; block++)
                    {
                        int offset = (block - 1) * BLOCK_SIZE;
                        int length = Math.Max(0, Math.Min(BLOCK_SIZE, data.Length - offset));
                        byte[] packet = new byte[4 + length];
                        packet[1] = DATA;
                        packet[2] = (byte)(block >> 8);
                        packet[3] = (byte)block;
                        Array.Copy(data, offset, packet, 4, length);
                        udp.Send(packet, peer);
                        Receive(udp, ref peer, ACK, block);
                        if (length < BLOCK_SIZE) return 1;
                    }
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>Fetches remoteName into a local file. Non-zero on success, 0 on failure.</summary>
        public int Get(string remoteName, string localPath)
        {
            try
            {
                using (UdpClient udp = Open())
                using (MemoryStream received = new MemoryStream())
                {
                    IPEndPoint peer = new IPEndPoint(IPAddress.Parse(server), Port());
                    udp.Send(Request(RRQ, remoteName), peer);
                    for (int block = 1; ; block++)
                    {
                        byte[] packet = Receive(udp, ref peer, DATA, block);
                        received.Write(packet, 4, packet.Length - 4);
                        udp.Send(new byte[] { 0, ACK, (byte)(block >> 8), (byte)block }, peer);
                        if (packet.Length - 4 < BLOCK_SIZE) break;
                    }
                    File.WriteAllBytes(localPath, received.ToArray());
                    return 1;
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }

        private static UdpClient Open()
        {
            UdpClient udp = new UdpClient(0);
            udp.Client.ReceiveTimeout = 5000;
            return udp;
        }

        private static int Port()
        {
            string port = Environment.GetEnvironmentVariable("PROJECTOR_TFTP_PORT");
            return string.IsNullOrEmpty(port) ? 69 : int.Parse(port);
        }

        private static byte[] Request(byte opcode, string fileName)
        {
            byte[] name = Encoding.ASCII.GetBytes(fileName + "\0octet\0");
            byte[] packet = new byte[2 + name.Length];
            packet[1] = (byte)opcode;
            name.CopyTo(packet, 2);
            return packet;
        }

        /// <summary>
        /// Waits for the packet of the given opcode and block; the first reply fixes the server's
        /// transfer port. An ERROR packet or a timeout throws.
        /// </summary>
        private static byte[] Receive(UdpClient udp, ref IPEndPoint peer, byte opcode, int block)
        {
            while (true)
            {
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                byte[] packet = udp.Receive(ref from);
                if (!from.Address.Equals(peer.Address) || packet.Length < 4) continue;
                if (packet[1] == ERROR) throw new IOException(Encoding.ASCII.GetString(packet, 4, packet.Length - 4).TrimEnd('\0'));
                if (packet[1] == opcode && ((packet[2] << 8) | packet[3]) == (block & 0xFFFF))
                {
                    peer = from;
                    return packet;
                }
            }
        }
    }
}
