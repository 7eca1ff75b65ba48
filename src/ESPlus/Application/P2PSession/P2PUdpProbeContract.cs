/*
 * Holds the target endpoint of a UDP probe between peers. The parameterless constructor leaves
 * EndingIPE null until it is set. The other constructor stores the given IPEndPoint as an
 * AgileIPE.
 */
using System.Net;

namespace ESPlus.Application.P2PSession
{
    /// <summary>
    /// 用于终结点之间探测公网地址。（仅用于UDP协议）
    /// </summary>
    public class P2PUdpProbeContract
    {
        private ESFramework.AgileIPE endingIPE;

        /// <summary>
        /// 构造函数
        /// </summary>
        public P2PUdpProbeContract()
        {
 
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="_endingIPE">探测的目标终结点地址。</param>
        public P2PUdpProbeContract(System.Net.IPEndPoint _endingIPE)
        {
            // The IPEndPoint can be assigned here only because an implicit conversion to AgileIPE
            // exists.
            this.endingIPE = _endingIPE;
        }


        /// <summary>
        /// 探测的目标终结点地址。
        /// </summary>
        public ESFramework.AgileIPE EndingIPE
        {
            get { return endingIPE; }
            set { endingIPE = value; }
        }

    }
}
