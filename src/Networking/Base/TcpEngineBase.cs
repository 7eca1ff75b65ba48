/*
 * Keeps one TCP link to a server and sends messages over it. Initialize connects the link. In
 * passive mode it retries without limit and rebuilds the listener between attempts; in active mode
 * it gives up after _maxRebuildCount attempts by throwing. On success it wraps the socket in
 * _ntwStm and sends the authentication string. TrySendMessage first waits in ReconnectNow, then
 * encodes under _sendingLocker, counts the write in _uncompletedSendingCount and starts an
 * asynchronous write. Send and receive failures go to CloseConnection, which re-runs Initialize
 * for a live passive heartbeat link and otherwise disposes the engine. ResetConnection is the
 * rebuild path: it retries with pauses and raises the success or failure callback on the thread
 * pool.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ESFramework;
using ESFramework.Core;
using ESFramework.Engine;
using ESFramework.Engine.Tcp.Passive;
using ESBasic;
using ESBasic.Loggers;
using ChannelHelpers;
using Contracts;
using Requests;
namespace Networking.Base
{
    internal abstract partial class TcpEngineBase : CertificateInfo, BroadcastMessage, EngineSender, IDisposable
    {
        internal static bool isInitialized = false;

        protected int _port;
        /// <summary>
        /// After a successful ConnectServer, Initialize and ResetConnection build _ntwStm over this
        /// client's Client socket, so the client must be set by then.
        /// </summary>
        protected TcpClient _tcpClient = null;   //用于Active模式
        protected object _addressListLocker = new object();
        protected List<IPAddress> _hostAddressList = new List<IPAddress>();           //主机地址列表。一个主机名可能有多个IP(DNS轮询)。
        /// <summary>
        /// Picks the Initialize branch: true retries forever, false caps the attempts and throws.
        /// ReconnectNow's wait and CloseConnection's re-initialize also check it.
        /// </summary>
        private bool _passive = false;
        /// <summary>
        /// Volatile because ReconnectNow polls it in a sleep loop on sending and receiving threads,
        /// while the connect paths assign it on another thread.
        /// </summary>
        private volatile bool _connected = false;
        /// <summary>
        /// Reset before every connect attempt, so GetLastActivityTime reports when the latest link
        /// attempt began rather than when data last moved.
        /// </summary>
        private DateTime _lastLinkTime = DateTime.Now;
        /// <summary>
        /// Grows by one for every retry in ResetConnection and is never reset, unlike the
        /// per-rebuild counter below.
        /// </summary>
        private int _firedReconnectCount = 0;
        /// <summary>
        /// Despite its name, this counts retries, successful or not, in the current
        /// ResetConnection. It is zeroed at its start and bounded by _maxRebuildCount.
        /// </summary>
        private int _successfullyReconnectCount = 0;
        /// <summary>
        /// Milliseconds to sleep between connect attempts in Initialize and ResetConnection.
        /// </summary>
        private int _rebuildInterval = 100;      //链接重建时，检查新Address之间的间隔。
        /// <summary>
        /// With the default 5, active Initialize calls ConnectServer 5 times with 4 sleeps and then
        /// throws. ResetConnection makes one call plus up to 5 retries.
        /// </summary>
        protected int _maxRebuildCount = 5;      //当说明用户一次心跳过程中，不能让它一直重连。因为心跳的周期要小于MaxRebuildCount*RebuildInterval
        protected int _tickCount = 0;
        private int _autoRebulidInterval = 0;     //自动重建的时间间隔

        /// <summary>
        /// Only when this, _passive and _connected are all true does CloseConnection reconnect
        /// instead of disposing.
        /// </summary>
        private bool _passiveIsHearbeat = false;  

        /// <summary>
        /// Built with ownsSocket false, so closing the stream in Dispose leaves the socket itself
        /// to DestroyClient.
        /// </summary>
        protected NetworkStream _ntwStm = null;
        /// <summary>
        /// Serializes the stream calls in SendAndWait, SendDirectly and OnDataReceived's EndRead.
        /// </summary>
        private object _ntwStmLocker = new object();
        /// <summary>
        /// Goes up by one per encoded message in TrySendMessage and down when a write ends or fails
        /// to start. ChannelIsBusy compares it with the threshold below.
        /// </summary>
        private int _uncompletedSendingCount = 0;
        private int _uncompletedSendingCount4Busy = 100;
        protected object _sendingLocker = new object();

        /// <summary>
        /// Starts as an EmptyAgileLogger, and SetLogger rejects null, so the shown code never
        /// leaves this null.
        /// </summary>
        private IAgileLogger _logger = new EmptyAgileLogger();
        /// <summary>
        /// Volatile because ReconnectNow reads it from other threads to stop waiting once teardown
        /// begins.
        /// </summary>
        private volatile bool _disposing = false;
       
        private AgileIPE _agileIPE = null;
        /// <summary>
        /// Encodes outgoing messages in TrySendMessage and is handed to header validation in
        /// OnDataReceived.
        /// </summary>
        private ComponentBase _coderDecoder = null;
        private Sock5ProxyInfo _sock5ProxyInfo = null;   //只使用于建立与Proxy的数据连接
        private IConnectionHandler _connectionHandler = null;

        /// <summary>
        /// Backing delegates for the events below. The accessors chain handlers with
        /// Delegate.Combine and Delegate.Remove, and each raise site checks the field for null
        /// first.
        /// </summary>
        private CbGeneric<ChannelMessage> _messageReceived = null;
        private CbGeneric<IPEndPoint, ChannelMessage> _messageSent = null;
        private CbGeneric<IPEndPoint, MessageInvalidType> _invalidMessageReceived;
        private CbGeneric _connectionInterrupted;  
        public event CbGeneric<ChannelMessage> MessageReceived
        {
            add { this._messageReceived = (CbGeneric<ChannelMessage>)CbGeneric<ChannelMessage>.Combine(this._messageReceived, value); }
            remove { this._messageReceived = (CbGeneric<ChannelMessage>)CbGeneric<ChannelMessage>.Remove(this._messageReceived, value); }
        }
        public event CbGeneric<IPEndPoint, ChannelMessage> MessageSent
        {
            add { this._messageSent = (CbGeneric<IPEndPoint, ChannelMessage>)CbGeneric<IPEndPoint, ChannelMessage>.Combine(this._messageSent, value); }
            remove { this._messageSent = (CbGeneric<IPEndPoint, ChannelMessage>)CbGeneric<IPEndPoint, ChannelMessage>.Remove(this._messageSent, value); }
        }
        public event CbGeneric<IPEndPoint, MessageInvalidType> InvalidMessageReceived
        {
            add { this._invalidMessageReceived = (CbGeneric<IPEndPoint, MessageInvalidType>)CbGeneric<IPEndPoint, MessageInvalidType>.Combine(this._invalidMessageReceived, value); }
            remove { this._invalidMessageReceived = (CbGeneric<IPEndPoint, MessageInvalidType>)CbGeneric<IPEndPoint, MessageInvalidType>.Remove(this._invalidMessageReceived, value); }
        }
        public event CbGeneric ConnectionInterrupted
        {
            add { this._connectionInterrupted = (CbGeneric)CbGeneric.Combine(this._connectionInterrupted, value); }
            remove { this._connectionInterrupted = (CbGeneric)CbGeneric.Remove(this._connectionInterrupted, value); }
        }

        //EventHanler VS CbGeneric(对象方式 VS 静态方式)；按照API的规范：动作的发起方一般用EventHandler,信息的接收方用CbGeneric.
        //重连失效不用EventHandler的原因：避免与EngineDisposed重复。
        private CbGeneric _ConnectionRebuildStart;
        private CbGeneric _ConnectionRebuildFailure;
        private CbGeneric _ConnectionRebuildSucceed;
        private CbGeneric<EngineSender> _engineDisposed = null;
        public event CbGeneric ConnectionRebuildStart
        {
            add { this._ConnectionRebuildStart = (CbGeneric)CbGeneric.Combine(this._ConnectionRebuildStart, value); }
            remove { this._ConnectionRebuildStart = (CbGeneric)CbGeneric.Remove(this._ConnectionRebuildStart , value); }
        }
        public event CbGeneric ConnectionRebuildFailure
        {
            add { this._ConnectionRebuildFailure = (CbGeneric)CbGeneric.Combine(this._ConnectionRebuildFailure, value); }
            remove { this._ConnectionRebuildFailure = (CbGeneric)CbGeneric.Remove(this._ConnectionRebuildFailure, value); }
        }
        public event CbGeneric ConnectionRebuildSucceed
        {
            add { this._ConnectionRebuildSucceed = (CbGeneric)CbGeneric.Combine(this._ConnectionRebuildSucceed, value); }
            remove { this._ConnectionRebuildSucceed = (CbGeneric)CbGeneric.Remove(this._ConnectionRebuildSucceed, value); }
        }
        /// <summary>
        /// Raised synchronously at the end of Dispose with this engine as argument, unlike the
        /// rebuild callbacks, which go to the thread pool.
        /// </summary>
        public event CbGeneric<EngineSender> EngineDisposed
        {
            add { this._engineDisposed = (CbGeneric<EngineSender>)CbGeneric<EngineSender>.Combine(this._engineDisposed, value); }
            remove { this._engineDisposed = (CbGeneric<EngineSender>)CbGeneric<EngineSender>.Remove(this._engineDisposed, value); }
        }

        public bool CanSend()
        {
            return true;
        }

        public ESFramework.Core.ProtocolType GetProtocolType()
        {
            return ESFramework.Core.ProtocolType.Tcp;
        }

        public DateTime GetLastActivityTime()
        {
            return this._lastLinkTime;
        }

        /// <summary>
        /// Holds the result of the latest ConnectServer attempt made by Initialize or
        /// ResetConnection.
        /// </summary>
        public bool Connected
        {
            get { return _connected; }  
        }

        public IConnectionHandler GetSocketHandle()
        {
            return this._connectionHandler;
        }

        public void SetSocketHandle(IConnectionHandler handler)
        {
            this._connectionHandler = handler;
        }
     
        public AgileIPE GetRemoteEndPoint()
        {
            return _agileIPE;
        }

        public void SetRemoteEndPoint(AgileIPE agileIPE)
        {
            _agileIPE  = agileIPE;
        }

        public int Port
        {
            get { return _port; }  
        }

        public void SetPortNumber(int port)
        {
            this._port = port;
        }

        public ComponentBase GetSendChannel()
        {
            return this._coderDecoder;
        }

        public void SetSendChannel(ComponentBase channel)
        {
            this._coderDecoder = channel;
        }

        public void ReleaseChannel(ComponentBase channel)
        {
        }

        public IAgileLogger GetLogger()
        {
            return this._logger;
        }

        public void SetLogger(IAgileLogger logger)
        {
            if (logger == null)
            {
                throw new Exception("AgileLogger不可以为Null");
            }

            this._logger = logger;
        }

        private bool _autoReconnect = false;  
        public bool AutoReconnect
        {
            get { return _autoReconnect; }
            set { _autoReconnect = value; }
        }

        public int GetReconnectAttempts()
        {
            return this._maxRebuildCount;
        }

        /// <summary>
        /// The same value bounds both active Initialize and ResetConnection. At 0 or less,
        /// Initialize throws after its first failed attempt and ResetConnection makes no retries
        /// after its first call.
        /// </summary>
        public void SetReconnectAttempts(int count)
        {
            this._maxRebuildCount = count;
        }

        private int _socketSendBuffSize = SocketConnection.BUFF_SIZE_DEFAULT;     
        public int SocketSendBuffSize
        {
            get { return _socketSendBuffSize; }
            set {  _socketSendBuffSize = value;  }
        }

        public int GetSocketSendBufferSize()
        {
            return this._rebuildInterval;
        }

        public void SetRetryCount(int value)
        {
            this._rebuildInterval = value;
        }

        public int GetBusyCount()
        {
            return this._uncompletedSendingCount;
        }

        public void SetBusyCount(int count)
        {
            this._uncompletedSendingCount = count;
        }

        public int UncompletedSendingCount4Busy
        {
            get { return _uncompletedSendingCount4Busy; }
            set {  _uncompletedSendingCount4Busy = value;  }
        }
        /// <summary>
        /// With the default threshold of 100, the channel reads as busy once 100 encoded messages
        /// are still waiting for their write to finish.
        /// </summary>
        public bool ChannelIsBusy
        {
             get { return this._uncompletedSendingCount >= this._uncompletedSendingCount4Busy;  }
        }

        public Sock5ProxyInfo Sock5ProxyInfo
        {
            get { return _sock5ProxyInfo; }
            set { _sock5ProxyInfo = value; }
        }

        /// <summary>
        /// Proxy use is signalled only by Sock5ProxyInfo being set.
        /// </summary>
        public bool IsProxyEnabled()
        {
            return this._sock5ProxyInfo != null;
        }

        private string _authenticationString = "";           //连接建立之前验证字符串。会重建 
        private CbGeneric _authenticationStringRequest = null;
        public string GetEndpointLabel()
        {
            return this._authenticationString;
        }
        public void SetEndpointLabel(string value)
        {
            this._authenticationString = value;
        }
        public CbGeneric GetMessageHandler()
        {
            return this._authenticationStringRequest;
        }
        public void SetMessageHandler(CbGeneric handler)
        {
            this._authenticationStringRequest = handler;
        }

        /// <summary>
        /// Blocks the caller until a link exists: forever in passive mode, or until the attempt cap
        /// throws in active mode. It then opens the stream and sends the authentication string.
        /// </summary>
        public void Initialize()
        {
            // Dropping the old client first lets CloseConnection call Initialize again on an
            // engine that already had a link.
            this.DestroyClient();

            if (this._passive)
            {
                this._lastLinkTime = DateTime.Now;
                this._connected = this.ConnectServer();   
                // A first-try success gives 0, but the loop below is skipped anyway. After a
                // failure, each retry waits _rebuildInterval first.
                int rebuildInterval = this._connected ? 0 : this._rebuildInterval;   //准备重连 

                //如果是Passive模式下第一次建立链接，那么处于重建状态而非重连。所用于处理重连的代码均要处理好Connected为False的情况。 
                while (!this._connected)
                {
                    Thread.Sleep(rebuildInterval);
                  
                    //如果需要重新监听
                    if (!this._connected)
                    {
                        // The listener is torn down and rebuilt before every passive retry. With
                        // no counter in this loop, passive Initialize returns only once
                        // ConnectServer succeeds.
                        this.DestroyListener(); 
                        this.BuildListener();
                    }

                    //得到数据链接
                    this._lastLinkTime = DateTime.Now;
                    this._connected = this.ConnectServer();
                }
            }
            else
            {
                //如果有多个IP，那么轮询建立链接
                this._lastLinkTime = DateTime.Now;
                // Snapshot of Environment.TickCount marking the start of this connect sequence;
                // ResetConnection takes the same snapshot.
                this._tickCount = Environment.TickCount;
                int rebuildCount = 0;
                // The assignment inside the condition stores each attempt's result, so _connected
                // is current when the loop ends.
                while (!(this._connected = this.ConnectServer()))
                {
                    // The pre-increment means the attempt that reaches the cap throws before
                    // sleeping. With a cap of 3: attempts 1 and 2 sleep, and a failed attempt 3
                    // throws.
                    if (++rebuildCount >= this._maxRebuildCount)
                    {
                        throw new Exception(this.GetType().ToString() + " can not connect to the server after " + rebuildCount + " tries.");
                    }
                    Thread.Sleep(this._rebuildInterval);
                }
                this._connected = true;
            }
            
            // Opened only after the loops, once _tcpClient holds a connected socket.
            this._ntwStm = new NetworkStream(this._tcpClient.Client, false);

            // Only active mode raises the rebuild-succeeded callback here. It is queued on the
            // thread pool so handlers cannot delay the first send.
            if (!this._passive && this._ConnectionRebuildSucceed != null)
            {
                ThreadPool.QueueUserWorkItem((a)=>{this._ConnectionRebuildSucceed();});
            }

            //如果有验证字符串，那么先发送验证字符串
            this.SendAuthenticationString();
        }

        protected void StartReceiving(NetworkStream stream, bool restart)
        {
        }

        /// <summary>
        /// The send and receive failure paths call this; the argument is not read. A passive
        /// heartbeat link that still counts as connected is re-initialized, which blocks until it
        /// reconnects; any other case tears the engine down.
        /// </summary>
        public void CloseConnection(bool a)
        {
            //如果是Passive的客户链接关闭了，那么等待
            if (this._passive && this._passiveIsHearbeat  && this._connected)
            {
                this.Initialize(); 
            }
            else
            {
                this.Dispose();
            }
        }

        public void ApplyRetryDelay(int interval)  
        {
            this._autoRebulidInterval = interval;
        }

        /// <summary>
        /// Order matters here. Pending work runs while the stream is still open, then the stream
        /// closes, then the client is destroyed, and EngineDisposed fires last. Clearing the flag
        /// at the end means the guard blocks only re-entry during a running Dispose, not a later
        /// call.
        /// </summary>
        public void Dispose()
        {
            if (this._disposing) return;
            this._disposing = true;
            // Abstract hook that runs before the stream is closed.
            this.ProcessPendingWork();

            if (this._ntwStm != null)
            {
                this._ntwStm.Close();
                // Clearing the field makes late receive callbacks return at their null check
                // instead of reading a closed stream.
                this._ntwStm = null;
            }
          
            this.DestroyClient();

            if (this._engineDisposed != null)
            {
                this._engineDisposed(this);
            }

            this._disposing = false;
        }

        public abstract ChannelHandle GetIoChannel();

        protected abstract void ProcessPendingWork();


        #region  发送信息
        /// <summary>
        /// Passive mode only: polls every 100 ms until the link is up again or a Dispose starts.
        /// Active engines and connected passive engines return at once.
        /// </summary>
        public void ReconnectNow()
        {
            //如果是Passive的客户链接关闭了，那么等待;如果是正在拆除中，那么不检查
            bool shouldRebuild = this._passive && !this._disposing && !this._connected;
            while (shouldRebuild)
            {
                Thread.Sleep(100);
                // _passive is not rechecked because it only needs to hold to enter the loop.
                shouldRebuild = !this._disposing && !this._connected;   //Rebuild立即会重建
            }
            
        }

        /// <summary>
        /// Returns false for a null body or an empty encoding. Returns true once the asynchronous
        /// write has started, with completion going to OnSendCompleted and the body as its state.
        /// Returns false and closes the connection if starting the write throws.
        /// </summary>
        public bool TrySendMessage(ChannelMessage body, bool notify, ESFramework.ActionTypeOnChannelIsBusy ifBusy)
        {
            this.ReconnectNow();

            byte[] sendingData = null;             
            if (body != null)   //如果类型正确，那么编码后发送。
            {
                // Holding _sendingLocker makes concurrent senders encode and count one at a time.
                lock (this._sendingLocker)
                {
                    sendingData = this._coderDecoder.Encode(body);
                    int tmpCount = Interlocked.Increment(ref this._uncompletedSendingCount);

                    // The busy check only logs; the message is still sent. With the threshold at
                    // 100, the send that raises the counter to 100 or more writes a low-level log
                    // line, unless heartbeating is on.
                    if (ifBusy == ActionTypeOnChannelIsBusy.DirectlySend && !this.AutoSendHeartbeating)
                    {
                        if (tmpCount >= this._uncompletedSendingCount4Busy)
                        {
                            this.GetLogger().Log(this.GetType().ToString() + " is busy when sending : " + body.ToString(), "TcpEngineBase.TrySendMessage", ErrorLevel.Low);
                        }
                    }
                }
            }

            if (body == null || sendingData == null) return false;

            bool succeed = true;
            try
            {
                this._ntwStm.BeginWrite(sendingData, 0, sendingData.Length, this.OnSendCompleted, body);
            }
            catch (Exception ex)
            {
                this.GetLogger().Log("Exception occurred when sending "+body.ToString() + " msg:" + ex.Message, "TcpEngineBase.TrySendMessage", ErrorLevel.Fatal);

                // Undoes this message's increment, because its write never started.
                Interlocked.Decrement(ref this._uncompletedSendingCount);

                //客户端的接受链接关闭了?
                this.CloseConnection(false);

                succeed = false;
            }
         
            return succeed;
        }

        //开始异步发送
        private bool SendAndWait(byte[] bytes, ChannelMessage requestBody)
        {
            IAsyncResult iAsync = null;
            lock (_ntwStmLocker)
            {
                iAsync = this._ntwStm.BeginWrite(bytes, 0, bytes.Length, null, null);
            }
            if (iAsync == null) return false;

            bool succeed = false;
            while (true)
            {
                // WaitOne(1) returns true only once the write has completed. Until then the loop
                // spins with a 1 ms wait.
                if (iAsync.AsyncWaitHandle.WaitOne(1))
                {
                    // The counter drops when the write completes, whether or not EndWrite later
                    // throws.
                    Interlocked.Decrement(ref this._uncompletedSendingCount);

                    try
                    {
                        lock (_ntwStmLocker)
                        {
                            this._ntwStm.EndWrite(iAsync);
                            succeed = true;
                        }
                    }
                    catch(Exception ex)
                    {
                        this.GetLogger().Log("Exception occurred when sending " + requestBody.ToString() + " msg:" + ex.Message, "TcpEngineBase.SendAndWait", ErrorLevel.Fatal);
                        
                        //链接关闭!
                        this.CloseConnection(false);
                        break;
                    }   
                    return succeed;
                }
            }
            return false;
        }

        //同步发送
        private bool SendDirectly(byte[] bytes, ChannelMessage requestBody)
        {
            bool succeed = false;
            Interlocked.Decrement(ref this._uncompletedSendingCount);
            try
            {
                lock (_ntwStmLocker)
                {
                    this._ntwStm.Write(bytes, 0, bytes.Length);
                    succeed = true;
                }
            }
            catch (Exception ex)
            {
                this.GetLogger().Log("Exception occurred when sending " + requestBody.ToString() + " msg:" + ex.Message, "TcpEngineBase.SendDirectly", ErrorLevel.Fatal);
                
                //链接关闭!
                this.CloseConnection(false);
            }   

            return succeed;
        }
        #endregion


        #region    重建
        // 轮询重建连接
        public void ResetConnection()
        {
            //如果重连，那么重置链接建立时间点
            this._lastLinkTime = DateTime.Now;
            this._tickCount = Environment.TickCount;
            // Zeroed so each rebuild gets the full retry budget, while _firedReconnectCount keeps
            // its running total.
            this._successfullyReconnectCount =0;
            this._connected = this.ConnectServer();

            //失败了，那么开始重试。
            if (!this._connected)
            {
                bool connected = false;
                this.GetLogger().Log(this.GetType().ToString() + " rebuilding!", "TcpEngineBase.ResetConnection", ErrorLevel.Low);
                while (this._successfullyReconnectCount < this._maxRebuildCount)     //在此RebuildCount次机会中若还Connect失败，那么不再等了
                {
                    this._firedReconnectCount++;
                    this._successfullyReconnectCount++;

                    this._connected = this.ConnectServer();
                    if (this._connected)
                    {
                        connected = true;
                        break;
                    }

                    Thread.Sleep(this._rebuildInterval);
                }
                
                if (!connected)
                {
                    this.GetLogger().Log(this.GetType().ToString() +" rebuilding failed!", "TcpEngineBase.ResetConnection", ErrorLevel.Standard);
                    this._connected = false;
                    if (this._ConnectionRebuildFailure != null)  //信息接收方用CbGeneric.
                    {
                        // Queued on the thread pool so failure handlers do not run on the
                        // rebuilding thread.
                        ThreadPool.QueueUserWorkItem((a)=>{this._ConnectionRebuildFailure(); });
                    }
                }
            }

            if (this._connected)
            {
                // The reconnected socket needs a fresh stream. The authentication string is sent
                // again on it because the server sees a new link.
                this._ntwStm = new NetworkStream(this._tcpClient.Client, false);

                if (this._ConnectionRebuildSucceed != null)
                {
                    ThreadPool.QueueUserWorkItem((a)=>{this._ConnectionRebuildSucceed();});
                }

                //发送认证字符串
                this.SendAuthenticationString();
            }
        }

        #endregion

    }
}
