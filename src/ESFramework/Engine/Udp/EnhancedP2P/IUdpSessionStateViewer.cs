using System.Collections.Generic;
using System.Net;

namespace ESFramework.Engine.Udp.EnhancedP2P
{
    /// <summary>
    /// 向EnhancedUdpSessionStateViewer提供要显示的UDP会话状态。
    /// </summary>
    public interface IUdpSessionStateViewer
    {
        IUdpSessionStateSource UpdateSessionStateDictionary { get; }
    }

    public interface IUdpSessionStateSource
    {
        /// <summary>
        /// 当前各会话的状态，没有时返回null。
        /// </summary>
        Dictionary<IPEndPoint, UdpSessionState> Return();
    }
}
