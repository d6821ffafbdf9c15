/*
 * Carries one projector's identity (name, IP and MAC address strings, model kind and model name)
 * and three option bytes. All eight values are passed to the constructor and exposed only through
 * getters, with no setters, so an instance does not change after construction.
 */
namespace ProjectorCommon
{
    public class PJProjectorInfo
    {
        /// <summary>
        /// The option bytes are returned exactly as received; nothing here interprets them, for
        /// example as on/off flags.
        /// </summary>
        private byte m_optionMyScreen = 0;
        private byte m_optionWarping = 0;
        private byte m_optionBlending = 0;
        /// <summary>
        /// These empty-string initializers run before the constructor body and are then
        /// overwritten, so a null argument is stored and later returned as null.
        /// </summary>
        private string m_pjtName = "";
        private string m_ipAddr = "";
        private string m_macAddr = "";
        private string m_modelKind = "";
        private string m_modelName = "";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PJProjectorInfo( string pjtName,
                                string ipAddr,
                                string macAddr,
                                string modelKind,
                                string modelName,
                                byte optionMyScreen,
                                byte optionWarping,
                                byte optionBlending)
        {
            // Arguments are assigned without validation or trimming, so an IP or MAC string is
            // kept in whatever format the caller used.
            m_pjtName = pjtName;
            m_ipAddr = ipAddr;
            m_macAddr = macAddr;
            m_modelKind = modelKind;
            m_modelName = modelName;
            m_optionMyScreen = optionMyScreen;
            m_optionWarping = optionWarping;
            m_optionBlending = optionBlending;
        }

        /// <summary>
        /// プロジェクター名（付加情報）
        /// </summary>
        /// <returns>プロジェクター名</returns>
        public string getPjtName()
        {
            // Each getter returns the stored value with no copying or formatting.
            return m_pjtName;
        }

        /// <summary>
        /// IPアドレス
        /// </summary>
        /// <returns>IPアドレス</returns>
        public string getIPAddr()
        {
            return m_ipAddr;
        }

        /// <summary>
        /// MACアドレス
        /// </summary>
        /// <returns>MACアドレス</returns>
        public string getMacAddr()
        {
            return m_macAddr;
        }

        /// <summary>
        /// プロダクト名を取得する
        /// </summary>
        public string getModelKind()
        {
            return m_modelKind;
        }
        
        /// <summary>
        /// モデル名
        /// </summary>
        public string getModelName()
        {
            return m_modelName;
        }

        /// <summary>
        /// オプション（MyScreen）を取得する
        /// </summary>
        public byte getOptionMyScreen()
        {
            return m_optionMyScreen;
        }

        /// <summary>
        /// オプション（幾何補正）を取得する
        /// </summary>
        public byte getOptionWarping()
        {
            return m_optionWarping;
        }

        /// <summary>
        /// オプション（ブレンディング）を取得する
        /// </summary>
        public byte getOptionBlending()
        {
            return m_optionBlending;
        }
    }
}
