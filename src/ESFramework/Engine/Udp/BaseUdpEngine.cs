/*
 * Runs a UDP message loop. Initialize binds a socket through the subclass's BindUdpClient, sets
 * its buffer sizes, wraps it in an enhanced or a plain client, builds a contract session over that
 * client, and only then starts the base cycle. Each cycle, DoDetect takes one receive result from
 * the session. Valid messages go to HandleMessage, inline or on a pool thread; invalid ones are
 * logged and raised through InvalidMsgReceived. HandleMessage raises MessageReceived, asks the
 * dispatcher for a reply and sends any reply back to the sender. SendMessage pushes messages out
 * directly, and Dispose closes the client, stops the cycle and raises EngineDisposed.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Runtime.InteropServices;　

using ESBasic.Threading.Engines;
using ESFramework.Core;
using ESFramework.Engine.Udp.Enhanced;
using ESFramework.Codec;



namespace ESFramework.Engine.Udp
{
    public abstract class BaseUdpEngine : BaseCycleEngine, INetEngine, IDisposable, IUdpEngine
    {
        /// <summary>
        /// 65507 is 65535, the largest IPv4 packet, minus the 20-byte IPv4 header and the 8-byte
        /// UDP header; sends are limited by MaxMessageSize instead.
        /// </summary>
        public const int MaxUdpDatagramSize = 65507;

        /// <summary>
        /// Holds either the client given through EnhancedUdpClient or the one Initialize creates;
        /// Initialize hands it to the contract session, and SendMessage, HandleMessage and Dispose
        /// all send or close through it.
        /// </summary>
        protected IUdpClient udpClient;
        /// <summary>
        /// Stays null until Initialize builds it, which is why base.Start is the last step there:
        /// DoDetect calls Receive on it every cycle.
        /// </summary>
        private PacketQueues.ContractSession contractSession;
        private string ipAddress;


        private IContractHelper contractHelper;

        #region 属性

        /// <summary>
        /// True:服务端引擎；False:客户端引擎
        /// </summary>
        protected bool isServer = true;
        /// <summary>
        /// Read once, when Initialize passes it to the contract factory, so a later change does not
        /// reach a session that already exists.
        /// </summary>
        private int serverID = 0;
        public int ServerID
        {
            get { return this.serverID; }
            set { this.serverID = value; }
        }

        public ESFramework.Core.ProtocolType ProtocolType
        {
            get
            {
                return ESFramework.Core.ProtocolType.UDP;
            }
        }

        /// <summary>
        /// Starts with an empty logger; the EsfLogger setter swaps in the real one, so event
        /// handler failures are only recorded after a logger is set.
        /// </summary>
        private ESBasic.Helpers.EventSafeTrigger eventTrigger = new ESBasic.Helpers.EventSafeTrigger(new ESBasic.Loggers.EmptyAgileLogger(), "ESFramework.Engine.Udp.BaseUdpEngine");

        private DateTime createTime = DateTime.Now;
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime
        {
            get { return this.createTime; }
        }


        /// <summary>
        /// On a client engine, Initialize overwrites this with the port that was actually bound.
        /// </summary>
        protected int port = 8000;
        public int Port
        {
            get { return port; }
            set { this.port = value; }
        }

        public string IPAddress
        {
            get { return this.ipAddress; }
            set { this.ipAddress = value; }
        }

        protected IMessageDispatcher messageDispatcher = null;
        public IMessageDispatcher MessageDispatcher
        {
            get { return messageDispatcher; }
            set { messageDispatcher = value; }
        }

        /// <summary>
        /// When true, each valid message is handled on a pool thread without waiting, so handlers
        /// can run concurrently and finish out of arrival order.
        /// </summary>
        private bool handleMessageAsynchronismly = false;
        public bool HandleMessageAsynchronismly
        {
            get { return handleMessageAsynchronismly; }
            set { handleMessageAsynchronismly = value; }
        }

        protected ESBasic.Loggers.IAgileLogger esfLogger = new ESBasic.Loggers.EmptyAgileLogger();
        public ESBasic.Loggers.IAgileLogger EsfLogger
        {
            get { return esfLogger; }
            // A null value is ignored, so esfLogger is never null. The new logger also reaches the
            // event trigger, and reaches the enhanced client if Initialize has already created it.
            // One set before Initialize is copied into the enhanced client at creation.
            set
            {
                if (value != null)
                {
                    this.esfLogger = value;
                    this.eventTrigger.AgileLogger = value;
                    if (this.udpClient is EnhancedUdp.EnhancedUdpClientImpl)
                    {
                        (this.udpClient as EnhancedUdp.EnhancedUdpClientImpl).EsfLogger = value;
                    }
                }
            }
        }

        private ContractFormatStyle contractFormatStyle = ContractFormatStyle.Stream;
        /// <summary>
        /// Passed to the contract factory only in Initialize.
        /// </summary>
        public ContractFormatStyle ContractFormatStyle
        {
            get { return contractFormatStyle; }
            set { contractFormatStyle = value; }
        }


        public IContractHelper ContractHelper
        {
            get { return this.contractHelper; }
            set { this.contractHelper = value; }
        }

        private int socketSendBuffSize = 8192;
        /// <summary>
        /// Applied to the socket only in Initialize; a change made after that has no effect.
        /// </summary>
        public int SocketSendBuffSize
        {
            get
            {
                return socketSendBuffSize;
            }
            set
            {
                socketSendBuffSize = value;
            }
        }

        private int socketReceiveBuffSize = 8192;
        /// <summary>
        /// Applied to the socket only in Initialize; a change made after that has no effect.
        /// </summary>
        public int SocketReceiveBuffSize
        {
            get
            {
                return socketReceiveBuffSize;
            }
            set
            {
                socketReceiveBuffSize = value;
            }
        }

        /// <summary>
        /// 消息的最大长度（包括Header、Body的序列化长度）
        /// </summary>
        private int maxMessageSize = 1024;
        /// <summary>
        /// One limit serves three places: SendMessage rejects larger payloads, and the enhanced
        /// client and the contract session both receive it in Initialize.
        /// </summary>
        public int MaxMessageSize
        {
            get
            {
                return maxMessageSize;
            }
            set
            {
                maxMessageSize = value;
            }
        }

        #region Enhanced UDP
        private bool useEnhancedUdp = false;
        public bool UseEnhancedUdp
        {
            get { return useEnhancedUdp; }
            set { useEnhancedUdp = value; }
        }

        /// <summary>
        /// The getter returns null while udpClient is a DefaultUdpClient. An instance set before
        /// Initialize is kept when UseEnhancedUdp is true and replaced by a DefaultUdpClient when
        /// it is false.
        /// </summary>
        public IEnhancedUdpClient EnhancedUdpClient
        {
            get { return this.udpClient as IEnhancedUdpClient; }
            set { this.udpClient = value; }
        }
        #endregion
        #endregion

        private bool disposed = false;
        public bool Disposed
        {
            get
            {
                return disposed;
            }
        }

        #region Event

        public event ESBasic.CbGeneric<UserAddress, IMessage> MessageReceived;

        public event ESBasic.CbGeneric<UserAddress, IMessage> MessageSent;

        public event ESBasic.CbGeneric<UserAddress, MessageInvalidType> InvalidMsgReceived;

        public event ESBasic.CbGeneric<INetEngine> EngineDisposed;
        #endregion

        /// <summary>
        /// A zero span means the base cycle calls DoDetect back to back; DoDetect sleeps briefly
        /// only when nothing was received.
        /// </summary>
        public BaseUdpEngine()
        {
            //监视信道的时候，最好不要Sleep，否则容易丢失数据。
            this.DetectSpanInSecs = 0;  
        }

        /// <summary>
        /// Must run before SendMessage does anything, because SendMessage returns quietly until the
        /// cycle is running. The order matters: bind, set socket options, wrap the socket, build
        /// the session, start the cycle.
        /// </summary>
        public void Initialize()
        {
            UdpClient client = this.BindUdpClient();

            //发送缓冲的长度默认是8K
            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, socketSendBuffSize);

            //接收缓冲的长度默认是8K，UDP丢包很可能就是因为缓存不够，这和丢弃网络包是不一样的。
            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, socketReceiveBuffSize);

            //'1.屏蔽一个异常：如果远程主机的某个UDP端口不可达，但是本地向该主机端口发送数据时，本地会出现异常。'
            //'2.屏蔽一个异常：远端主机强迫关闭了一个现有的连接的问题，远端主机使用了UDP的形式，'
            //'所以没有扼制UDP的关闭命令，但是本机依然保持这UDP的监昕，'
            //SIO_UDP_CONNRESET (windows只支持这个，其他系统上IOControl会抛出SocketException)
            uint IOC_IN = 0x80000000;
            uint IOC_VENDOR = 0x18000000;
            // The control code is 0x80000000 | 0x18000000 | 12 = 0x9800000C. Passing false stops
            // Windows from reporting an ICMP port-unreachable reply as a connection reset on the
            // next receive, which would otherwise break the receive loop.
            uint SIO_UDP_CONNRESET = IOC_IN | IOC_VENDOR | 12;
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                client.Client.IOControl((int)SIO_UDP_CONNRESET, new byte[] { Convert.ToByte(false) }, null);

            // A client engine binds to a system-chosen endpoint, so its address and port are read
            // back from the socket.
            if (!isServer)
            {
                this.ipAddress = ((IPEndPoint)client.Client.LocalEndPoint).Address.ToString();
                this.port = ((IPEndPoint)client.Client.LocalEndPoint).Port;
            }

            //客户端的port设置为随机值（查看bindUdpClient方法）

            #region UDP传输方式
            if (useEnhancedUdp)
            {
                if (this.udpClient == null)//只有为空的情况才创建EnhancedUdpClient
                {
                    EnhancedUdp.EnhancedUdpClientImpl enhancedClient = new EnhancedUdp.EnhancedUdpClientImpl();
                    enhancedClient.EsfLogger = esfLogger;
                    udpClient = enhancedClient;
                }
                // Runs for both a newly created enhanced client and one supplied earlier, giving
                // it the bound socket and the size limit.
                this.EnhancedUdpClient.Initialize(client, maxMessageSize);
            }
            else
            {
                udpClient = new DefaultUdpClient(client);
            }
            #endregion
            
            contractSession = ContractFactories.ContractFactory.CreateUdpContract(this.contractFormatStyle, udpClient, this.contractHelper, this.maxMessageSize, this.serverID);

            // Started only after contractSession exists, so the first DoDetect never sees a null
            // session.
            base.Start();
        }

        /// <summary>
        /// 绑定、初始化
        /// </summary>
        protected abstract UdpClient BindUdpClient();

        /// <summary>
        /// Returns true on every path, including after a caught exception, so a single bad datagram
        /// does not end the loop.
        /// </summary>
        protected override bool DoDetect()
        {
            try
            {
                Packets.ReceiveResult result = contractSession.Receive();
                if (result == null)
                {
                    // With a detect span of zero, an empty receive would otherwise spin the CPU;
                    // the 2 ms pause bounds that.
                    System.Threading.Thread.Sleep(2);
                    return true;
                }
                if (result.IsValid())
                {
                    if (this.handleMessageAsynchronismly)
                    {
                        ESBasic.CbGeneric<UserAddress, IMessage> cb = new ESBasic.CbGeneric<UserAddress, IMessage>(this.HandleMessage);
                        // The delegate runs on the thread pool and its result is never collected,
                        // so exceptions stay inside HandleMessage's own catch.
                        cb.BeginInvoke(result.GetUserAddress(), result.GetMessage(), null, null);
                    }
                    else
                    {
                        HandleMessage(result.GetUserAddress(), result.GetMessage());
                    }
                }
                else
                {
                    // The invalid datagram is logged with its source and invalid type, then
                    // dropped; no reply is sent.
                    esfLogger.Log(ResourceStrings.Lookup("RQByAHIAbwByAE0AZQBzAHMAYQBnAGUA"), string.Format(ResourceStrings.Lookup("UwBvAHUAcgBjAGUAIABBAGQAZAByAGUAcwBzADoAewAwAH0AIAAsAE0AZQBzAHMAYQBnAGUASQBuAHYAYQBsAGkAZABUAHkAcABlADoAewAxAH0A"), result.GetUserAddress(), result.GetInvalidType()), ResourceStrings.Lookup("RQBTAEYAcgBhAG0AZQB3AG8AcgBrAC4ARQBuAGcAaQBuAGUALgBVAGQAcAAuAEIAYQBzAGUAVQBkAHAARQBuAGcAaQBuAGUALgBEAG8ARABlAHQAZQBjAHQA"), ESBasic.Loggers.ErrorLevel.Standard);
                    this.eventTrigger.Action<UserAddress, MessageInvalidType>(ResourceStrings.Lookup("SQBuAHYAYQBsAGkAZABNAHMAZwBSAGUAYwBlAGkAdgBlAGQA"), this.InvalidMsgReceived, result.GetUserAddress(), result.GetInvalidType());
                }
            }
            catch (System.Exception ex)
            {
                esfLogger.Log(ex, ResourceStrings.Lookup("RQBTAEYAcgBhAG0AZQB3AG8AcgBrAC4ARQBuAGcAaQBuAGUALgBVAGQAcAAuAEIAYQBzAGUAVQBkAHAARQBuAGcAaQBuAGUALgBEAG8ARABlAHQAZQBjAHQA"), ESBasic.Loggers.ErrorLevel.High);
            }
            return true;
        }

        /// <summary>
        /// Exceptions from the dispatcher, serialization or the send are logged at High level and
        /// not rethrown, so neither the detect loop nor a pool thread sees them.
        /// </summary>
        protected void HandleMessage(UserAddress address, IMessage msg)
        {
            try
            {
                this.eventTrigger.Action("", this.MessageReceived, address, msg);                //记录事件日志
                IMessage response = messageDispatcher.DispatchMessage(msg);
                if (response != null)
                {
                    byte[] data = response.ToStream();
                    // The reply goes to address.Ipe, the endpoint the request came from, and
                    // MessageSent is raised only after Send returns.
                    this.udpClient.Send(data, address.Ipe);
                    this.eventTrigger.Action(ResourceStrings.Lookup("TQBlAHMAcwBhAGcAZQBTAGUAbgB0AA=="), this.MessageSent, address, response);//记录事件日志
                }
            }
            catch (System.Exception ex)
            {
                esfLogger.Log(ex, ResourceStrings.Lookup("RQBTAEYAcgBhAG0AZQB3AG8AcgBrAC4ARQBuAGcAaQBuAGUALgBVAGQAcAAuAEIAYQBzAGUAVQBkAHAARQBuAGcAaQBuAGUALgBIAGEAbgBkAGwAZQBNAGUAcwBzAGEAZwBlAA=="), ESBasic.Loggers.ErrorLevel.High);
            }
        }


        /// <summary>
        /// 主动发送消息(Post类型)
        /// </summary>
        /// <param name="address"></param>
        /// <param name="message"></param>
        public void SendMessage(IMessage message, System.Net.IPEndPoint address)
        {
            // A null message, or an engine that is not running (before Initialize or after
            // Dispose), makes this return without sending or throwing.
            if (message == null || this.IsRunning == false)
            {
                return;
            }

            byte[] data = message.ToStream();
            // With the default limit of 1024, a message that serializes to 1500 bytes throws here
            // and nothing is sent.
            if (data.Length > this.maxMessageSize)
            {
                throw new System.Exception(string.Format(ResourceStrings.Lookup("UwBpAHoAZQAgAG8AZgAgAG0AZQBzAHMAYQBnAGUAIAB0AG8AIABiAGUAIABzAGUAbgB0ACAAbwB2AGUAcgBmAGwAbwB3ACEAIABNAGUAcwBzAGEAZwBlACAAdAB5AHAAZQAgAGkAcwAgAHsAMAB9AC4A"), message.Header.MessageType));
            }
            this.udpClient.Send(data, address);
        }

        /// <summary>
        /// Disposed is set first, then the socket is closed before the cycle stops. Closing first
        /// makes any receive in progress fail and be caught in DoDetect, instead of blocking the
        /// stop.
        /// </summary>
        public void Dispose()
        {
            this.disposed = true;
            //释放套节字
            this.udpClient.Close();

            base.Stop();

            if (this.EngineDisposed != null)
            {
                this.EngineDisposed(this);
            }
        }

        public void DisposeAsyn()
        {
            // Runs Dispose on a pool thread, so a caller inside a message handler does not wait
            // for the loop to stop.
            ESBasic.CbGeneric cb = new ESBasic.CbGeneric(this.Dispose);
            cb.BeginInvoke(null, null);
        }
    }
}
