using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ESBasic;
using ESFramework.Core;
using ESFramework.Engine.Tcp.Server;
using loFMOGktOPXDhlhfXu;
using mReuEjgEPWDP1g5mtD;
namespace TcpSessions
{
    /// <summary>
    /// 连接会话。
    /// </summary>
    internal abstract class Session : ContextKey
    {
        private CbGeneric<ContextKey, IMessage> mServerLogicActionPointer;
        private AsyncMessageExecutor asynMessageExecutor;//异步的模式下，该对象负责异步的向上提交消息。

        public Session(NetworkStream stream, IPEndPoint addr, CbGeneric<ContextKey, IMessage> pointer)
        {
            this.NetStream = stream;
            this.UserAddress = addr;
            this.mServerLogicActionPointer = pointer;
            this.asynMessageExecutor = new AsyncMessageExecutor(AsynHandlerMessage);
        }

        private void AsynHandlerMessage(IMessage msg)
        {
            this.mServerLogicActionPointer(this, msg);
        }

        /// <summary>
        /// 负责异步消息的提交。
        /// </summary>
        public AsyncMessageExecutor AsynMessageExecutor
        {
            get { return asynMessageExecutor; }
        }

        private long messageCounter = 0;
        /// <summary>
        /// 是否已经收到了第一条消息。
        /// </summary>
        public bool FirstMessageReceived
        {
            get
            {
                return this.messageCounter > 0;
            }
        }

        /// <summary>
        /// 收到了消息。
        /// </summary>
        public void MarkFirstMessageReceived()
        {
            Interlocked.Increment(ref this.messageCounter); 
        }

        private DateTime createTime = DateTime.Now;
        /// <summary>
        /// 创建时间。
        /// </summary>
        public DateTime CreateTime
        {
            get { return createTime; }
        }

        private bool netStreamDisposed = false;
        /// <summary>
        /// 已经销毁了底层的流。
        /// </summary>
        public bool NetStreamDisposed
        {
            get { return netStreamDisposed; }
            set { netStreamDisposed = value; }
        }

        /// <summary>
        /// 底层的流对象。
        /// </summary>
        public NetworkStream NetStream { get; private set; }

        private ConnectionBoundState boundState = ConnectionBoundState.NotBound;
        /// <summary>
        /// 绑定状态。
        /// </summary>
        public ConnectionBoundState BoundState
        {
            get { return boundState; }
            set { boundState = value; }
        }
 
        /// <summary>
        /// 用户地址。
        /// </summary>
        public IPEndPoint UserAddress { get;private set; }

        private string userID;
        /// <summary>
        /// 用户标识。
        /// </summary>
        public string UserID
        {
            get { return userID; }
        }

        /// <summary>
        /// 设置用户标识。同时将状态修改为已绑定。
        /// </summary>
        /// <param name="userID"></param>
        public void BindUser(string userID)
        {
            this.userID = userID;
            this.BoundState = ConnectionBoundState.Bound; 
        }

        /// <summary>
        /// 检查用户标识。
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public bool MatchesUserId(string userID)
        {
            if (this.userID == null)
            {
                return true;
            }
            return this.userID == userID;
        }

        /// <summary>
        /// 得到对象统计信息。
        /// </summary>
        /// <param name="channelKey"></param>
        /// <param name="receiveCount"></param>
        /// <param name="sendCount"></param>
        public void GetChannelInfo(out string channelKey, out int receiveCount, out int sendCount)
        {
            channelKey = this.GetChannelKey();
            receiveCount = this.GetReceiveCount();
            sendCount = this.GetSendCount();
        }

        private string channelKey = "";
        /// <summary>
        /// 获取通道标识。
        /// </summary>
        public string GetChannelKey()
        {
            return this.channelKey;
        }

        /// <summary>
        /// 设置通道标识。
        /// </summary>
        public void SetChannelKey(string key)
        {
            this.channelKey = key;
        }

        private int sendCounter = 0;
        /// <summary>
        /// 发送数。
        /// </summary>
        public int GetSendCount()
        {
            return this.sendCounter;
        }

        public void IncrementSendCount()
        {
            Interlocked.Increment(ref sendCounter);
        }

        public void DecrementSendCount()
        {
            Interlocked.Decrement(ref sendCounter);
            if (this.sendCounter < 0)
            {
                this.sendCounter = 0;
            }
        }

        private int receiveCounter = 0;
        /// <summary>
        /// 接收数。
        /// </summary>
        public int GetReceiveCount()
        {
            return this.receiveCounter;
        }

        public void IncrementReceiveCount()
        {
            Interlocked.Increment(ref receiveCounter);
        }

        public void DecrementReceiveCount()
        {
            Interlocked.Decrement(ref receiveCounter);
            if (this.receiveCounter < 0)
            {
                this.receiveCounter = 0;
            }
        }

        /// <summary>
        /// 当前占用通信通道的发送与接收数量之和。
        /// </summary>
        public int GetTotalCount()
        {
            return this.sendCounter + this.receiveCounter;
        }

        /// <summary>
        /// 通信通道是否正被占用。
        /// </summary>
        public bool ChannelIsBusy
        {
            get { return this.sendCounter > 0 || this.receiveCounter > 0; }
        }

    }
}
