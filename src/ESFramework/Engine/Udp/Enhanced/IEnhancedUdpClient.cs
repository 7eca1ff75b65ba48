/*
 * Declares enums for why a UDP session closed or was reset, and an enhanced UDP client contract
 * that extends IUdpClient. It adds per-endpoint session events, resend, ping and path-MTU
 * settings, session-state queries, and calls to close one or all sessions.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using ESBasic.Loggers;
using ESFramework.Codec;
using ESBasic;

namespace ESFramework.Engine.Udp.Enhanced
{
    public enum SessionClosedCause
    {
        /// <summary>
        /// 主动断开
        /// </summary>
        ActiveClose,

        /// <summary>
        /// Ping超时
        /// </summary>
        PingTimeout,

        /// <summary>
        /// 重传超时
        /// </summary>
        ResendTimeout,

        /// <summary>
        /// socket异常
        /// </summary>
        SocketException,

        /// <summary>
        /// 报文ID号超出范围
        /// </summary>
        DatagramIDOutOfRange,

        /// <summary>
        /// 会话被重置
        /// </summary>
        SessionReset
    }

    public enum SessionResetCause
    {
        /// <summary>
        /// 对端的地址发生变化
        /// </summary>
        IdentityChangedOnOtherside,

        /// <summary>
        /// 对端重连(ID重新分配)
        /// </summary>
        SessionRebuildOnOtherside,

    }


    /// <summary>
    /// 为了方便移植, 不基于ESNetEngine
    /// </summary>
    public interface IEnhancedUdpClient:IUdpClient
    {
        event CbGeneric<IPEndPoint> UdpSessionOpened;
        event CbGeneric<IPEndPoint, SessionClosedCause> UdpSessionClosed;
        /// <summary>
        /// SessionClosedCause also has a SessionReset member, so a closed session can report a
        /// reset as its cause.
        /// </summary>
        event CbGeneric<IPEndPoint, SessionResetCause> UdpSessionReset;

        int CheckResendSpanInMSecs { get; set; }

        /// <summary>
        /// Both ping settings are in seconds, unlike CheckResendSpanInMSecs, which is in
        /// milliseconds.
        /// </summary>
        int PingSpanInSecs { get; set; }
        int PingTimeoutInSecs { get; set; }
      
     
        bool AutoDiscoveryPMTU { get; set; }

        IAgileLogger EsfLogger { set; }

        ushort MTUOfCurrentMachine { get; }  //当前机器连入互联网的MTU

        bool Closed { get; }

        /// <summary>
        /// Takes an existing UdpClient instead of creating one, and takes the maximum data size
        /// here rather than through a property.
        /// </summary>
        void Initialize(UdpClient client, int maxDataSize);

        /// <summary>
        /// Returns session states keyed by remote endpoint; the overload below returns one
        /// endpoint's state.
        /// </summary>
        Dictionary<IPEndPoint, UdpSessionState> GetUdpSessionState();
        UdpSessionState GetUdpSessionState(IPEndPoint ipe);

        /// <summary>
        /// 检查指定UDP通道是否"忙碌"
        /// </summary>
        bool ChannelIsBusy(IPEndPoint ipe);

        void CloseUdpSession(IPEndPoint ipe);

        void CloseAllUdpSession();
    }
}
