using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using WarpMapMaker2;

namespace ProjectorCommon
{
    /// <summary>
    /// Finds the projectors that answer on the command port and reads one projector's model info,
    /// with the Get requests PJFtp makes. start() asks every host of this machine's IPv4 networks,
    /// at most the /24 around each interface's address, in parallel.
    /// </summary>
    public class PJDiscovery
    {
        private const int TCP_PORT_9720 = 9720;

        /// <summary>
        /// When set, the lens types of these models (low byte 0x00 and 0x10) are listed as well.
        /// </summary>
        public bool m_enableDraviriaModel;

        /// <summary>
        /// The address of the projector last read; "0.0.0.0" until one answers.
        /// </summary>
        public string m_ServiceIP = "0.0.0.0";

        private readonly List<PJProjectorInfo> m_pjtInfoList = new List<PJProjectorInfo>();

        public bool init()
        {
            m_pjtInfoList.Clear();
            return true;
        }

        public bool start(BackgroundWorker worker, DoWorkEventArgs e)
        {
            m_pjtInfoList.Clear();
            List<IPAddress> hosts = LocalNetworkHosts();
            // One thread a host: each connect waits at most a second on either command port.
            PJProjectorInfo[] found = new PJProjectorInfo[hosts.Count];
            Thread[] threads = new Thread[hosts.Count];
            for (int i = 0; i < hosts.Count; i++)
            {
                int index = i;
                threads[i] = new Thread(() => found[index] = FindProjector(hosts[index])) { IsBackground = true };
                threads[i].Start();
            }
            foreach (Thread thread in threads)
            {
                thread.Join();
            }
            m_pjtInfoList.AddRange(found.Where(info => info != null));
            return m_pjtInfoList.Count > 0;
        }

        /// <summary>
        /// The hosts of each IPv4 network of this machine, its own addresses included; a network
        /// wider than /24 gives the 254 hosts of the /24 around the interface's address.
        /// </summary>
        private static List<IPAddress> LocalNetworkHosts()
        {
            var hosts = new SortedSet<uint>();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus == OperationalStatus.Down)
                {
                    continue;
                }
                foreach (UnicastIPAddressInformation unicast in nic.GetIPProperties().UnicastAddresses)
                {
                    if (unicast.Address.AddressFamily != AddressFamily.InterNetwork)
                    {
                        continue;
                    }
                    byte[] bytes = unicast.Address.GetAddressBytes();
                    uint address = (uint)(bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3]);
                    int prefix = Math.Max(unicast.PrefixLength, 24);
                    uint mask = prefix >= 32 ? 0xFFFFFFFF : ~(0xFFFFFFFF >> prefix);
                    uint first = address & mask, last = address | ~mask;
                    // The network's own address and its broadcast address are no hosts.
                    if (last - first > 1)
                    {
                        first++;
                        last--;
                    }
                    for (uint host = first; host <= last; host++)
                    {
                        hosts.Add(host);
                    }
                }
            }
            return hosts.Select(host => new IPAddress(new[] { (byte)(host >> 24), (byte)(host >> 16), (byte)(host >> 8), (byte)host })).ToList();
        }

        public bool startWithIPAddr(BackgroundWorker worker, DoWorkEventArgs e, string strIPAddr, string strDNSAddr)
        {
            IPAddress ipAddr;
            m_pjtInfoList.Clear();
            if (!IPAddress.TryParse(strIPAddr, out ipAddr))
            {
                try
                {
                    ipAddr = Dns.GetHostAddresses(strDNSAddr)[0];
                }
                catch (Exception)
                {
                    return false;
                }
            }
            PJProjectorInfo info = FindProjector(ipAddr);
            if (info != null)
            {
                m_pjtInfoList.Add(info);
            }
            return m_pjtInfoList.Count > 0;
        }

        public int getPjtNum()
        {
            return m_pjtInfoList.Count;
        }

        public PJProjectorInfo getPjtInfo(int idx)
        {
            return m_pjtInfoList[idx];
        }

        public void close()
        {
            m_pjtInfoList.Clear();
        }

        /// <summary>
        /// Reads the model id, the model info word (resolution in bits 15..11), the lens type, the
        /// lens index and the geometric type. A value that can't be read keeps what the caller
        /// passed; false when the projector does not answer.
        /// </summary>
        public bool ConnectTCP_GetModelInfo(IPAddress ipAddr, ref int modelID, ref int curResID, ref int lensType, ref int totalImageSize, ref int geoType)
        {
            PJCommand pjCommand = new PJCommand(ipAddr.ToString(), TCP_PORT_9720);
            if (!pjCommand.OpenSocket())
            {
                return false;
            }
            Read(pjCommand, eOperationId.ModelId, ref modelID);
            Read(pjCommand, eOperationId.ModelInfo, ref curResID);
            Read(pjCommand, eOperationId.LensType, ref lensType);
            Read(pjCommand, eOperationId.LensIndex, ref totalImageSize);
            Read(pjCommand, eOperationId.GeometricType, ref geoType);
            pjCommand.CloseSocket();
            m_ServiceIP = ipAddr.ToString();
            return true;
        }

        private static void Read(PJCommand pjCommand, eOperationId operationId, ref int value)
        {
            ushort data = 0;
            if (pjCommand.OperationGet(operationId, ref data) == eOperationResultType.Success)
            {
                value = data;
            }
        }

        /// <summary>
        /// The projector at this address, or null when none answers or its lens type is not
        /// listed.
        /// </summary>
        private PJProjectorInfo FindProjector(IPAddress ipAddr)
        {
            int modelID = -1, curResID = -1, lensType = -1, lensIndex = -1, geoType = -1;
            if (!ConnectTCP_GetModelInfo(ipAddr, ref modelID, ref curResID, ref lensType, ref lensIndex, ref geoType) || modelID == -1)
            {
                return null;
            }
            int lens = lensType & 0xFF;
            if (lens == 0x12 || lens == 0x02 || (m_enableDraviriaModel && (lens == 0x00 || lens == 0x10)))
            {
                string model = string.Format("0x{0:X4}", modelID);
                return new PJProjectorInfo("Projector " + ipAddr, ipAddr.ToString(), "", model, model, 0, 1, 1);
            }
            return null;
        }
    }
}
