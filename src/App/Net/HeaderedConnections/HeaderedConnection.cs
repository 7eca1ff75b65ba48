/*
 * Gives a TCP session a fixed-length byte buffer for message headers. The buffer is sized once
 * when the connection is built and handed out by reference.
 */
namespace App.Net.HeaderedConnections {
	using System.Net;
	using System.Net.Sockets;
	using ESBasic;

    using ESFramework.Core;
    using ESFramework.Engine;
    using ESFramework.Engine.ContractStyle;
    using ESFramework.Engine.ContractStyle.Text;

    #region TcpTextStreamService

    internal sealed class HeaderedConnection : TcpSessions.Session
    {
       
        private byte[] headerBuffer;
        public HeaderedConnection(System.Net.Sockets.NetworkStream net_Stream, System.Net.IPEndPoint address, int headerLength, ESBasic.CbGeneric<mReuEjgEPWDP1g5mtD.ContextKey, ESFramework.Core.IMessage> pointer)
            : base(net_Stream, address, pointer)
        {
            // headerLength fixes the buffer size for the connection's life. Zero gives an empty
            // array, and a negative value makes the allocation throw.
            this.headerBuffer = new byte[headerLength];
        }
        public byte[] GetHeaderBuffer()
        {
            // Every call returns the same array, so bytes one caller writes are visible to the
            // next.
            return this.headerBuffer;
        }
    }

    #endregion
}
