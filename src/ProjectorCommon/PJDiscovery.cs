using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using WarpMapMaker2;

namespace ProjectorCommon
{
    /// <summary>
    /// Finds the projectors that answer on the command port and reads one projector's model info,
    /// with the Get requests PJFtp makes. start() searches the addresses of the setting
    /// PROJECTOR_DISCOVERY_ADDRESS (environment, comma-separated), 127.0.0.1 when unset.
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
            string setting = Environment.GetEnvironmentVariable("PROJECTOR_DISCOVERY_ADDRESS");
            m_pjtInfoList.Clear();
            foreach (string address in (string.IsNullOrEmpty(setting) ? "127.0.0.1" : setting).Split(','))
            {
                IPAddress ipAddr;
                if (IPAddress.TryParse(address.Trim(), out ipAddr))
                {
                    AddProjector(ipAddr);
                }
            }
            return m_pjtInfoList.Count > 0;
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
            AddProjector(ipAddr);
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

        private void AddProjector(IPAddress ipAddr)
        {
            int modelID = -1, curResID = -1, lensType = -1, lensIndex = -1, geoType = -1;
            if (!ConnectTCP_GetModelInfo(ipAddr, ref modelID, ref curResID, ref lensType, ref lensIndex, ref geoType) || modelID == -1)
            {
                return;
            }
            int lens = lensType & 0xFF;
            if (lens == 0x12 || lens == 0x02 || (m_enableDraviriaModel && (lens == 0x00 || lens == 0x10)))
            {
                string model = string.Format("0x{0:X4}", modelID);
                m_pjtInfoList.Add(new PJProjectorInfo("Projector " + ipAddr, ipAddr.ToString(), "", model, model, 0, 1, 1));
            }
        }
    }
}
