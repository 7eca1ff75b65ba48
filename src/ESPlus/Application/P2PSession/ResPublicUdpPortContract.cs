/*
 * Holds one UDP port number that a peer reports as its public port, for the other side to send to.
 * It is a plain data holder with a settable property and no logic of its own.
 */
namespace ESPlus.Application.P2PSession
{
    /// <summary>
    /// 告知被询问端自己的公网UDP槽（接收端使用该槽给询问端发送。）。
    /// </summary>
    public class ResPublicUdpPortContract
    {
        private int publicUdpPort;

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public ResPublicUdpPortContract()
        {
        }

        /// <summary>
        ///构造函数
        /// </summary>
        /// <param name="port">发送此合同请求报文的UDP端口.</param>
        public ResPublicUdpPortContract(int port)
        {
            // No range check is made, so any int, including 0 or a negative value, is stored as
            // given.
            this.publicUdpPort = port;
        }
        #endregion

        /// <summary>
        /// 发送此合同请求报文的客户端所使用的公网UDP端口.
        /// </summary>
        public int PublicUdpPort
        {
            get { return publicUdpPort; }
            set { publicUdpPort = value; }
        }
        

    }
}
