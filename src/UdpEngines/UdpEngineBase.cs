using System;
using System.Net;
using System.Net.Sockets;

using ESBasic;
using ESBasic.Helpers;
using ESFramework.Core;
using ESFramework.Engine.Udp;
using ESFramework.Engine.Udp.EnhancedP2P;
using ESBasic.Loggers;

namespace UdpEngines
{
    internal abstract class UdpEngineBase : INetworkEngine, IDisposable, IUdpEngine
    {
        public const int MaxDatagramSize = 65507;

        protected IUdpClient udpClient;

        private MessageParsing.IContract contract;

        private string ipAddress;

        private IContractHelper contractHelper;

        protected abstract UdpClient BindUdpClient();
        
        protected bool hasPresetIPAddress = true;
        
        private EventSafeTrigger eventSafeTrigger = new EventSafeTrigger(new EmptyAgileLogger(), "ESFramework.Engine.Udp.BaseUdpEngine");

        //ServerID
        private int serverID = 0;

        public int ServerID
        {
            get { return serverID; }
            set { serverID = value; }
        }
        /// <summary>
        /// Protocol type of the engine.
        /// </summary>
        public ESFramework.Core.ProtocolType ProtocolType
        {
            get { return ESFramework.Core.ProtocolType.UDP; }
        }

        /// <summary>
        /// Creation time of the engine.
        /// </summary>
        private DateTime createTime = DateTime.Now;
        public DateTime CreateTime
        {
            get { return this.createTime; }
        }

        /// <summary>
        /// Server Port 
        /// </summary>
        protected int port = 8000;
        public int Port
        {
            get { return port; }
            set { port = value; }
        }
       
        public string IPAddress
        {
            get { return this.ipAddress; }
            set { this.ipAddress = value; }
        }

        /// <summary>
        /// Message Dispatcher: distribute Message to the object that is responsible for directing message.
        /// </summary>
        protected IMessageDispatcher messageDispatcher = null;
        public IMessageDispatcher MessageDispatcher
        {
            get { return this.messageDispatcher; }
            set { this.messageDispatcher = value; }
        }

        /// <summary>
        /// Logger: record the infomation of EnterpriseServerFramework.which is used to debug.
        /// </summary>
        protected IAgileLogger logger = new EmptyAgileLogger();

        public IAgileLogger EsfLogger
        {
            get { return this.logger; }
            set 
            {
                if (value != null)
                {
                    this.logger = value;
                    this.eventSafeTrigger.AgileLogger = value;
                    EnhancedUdpImpl.ManagedEnhancedUdpClient client = this.udpClient as EnhancedUdpImpl.ManagedEnhancedUdpClient;
                    if (client != null) { client.EsfLogger = value; }
                }
            }
        }

        /// <summary>
        /// Message format style.
        /// </summary>
        private ContractFormatStyle contractFormatStyle = ContractFormatStyle.Stream;
        public ContractFormatStyle ContractFormatStyle
        {
            get { return this.contractFormatStyle; }
            set { this.contractFormatStyle = value; }
        }

        /// <summary>
        /// Custom Message helper.
        /// </summary>
        public IContractHelper ContractHelper
        {
            get { return this.contractHelper; }
            set { this.contractHelper = value; }
        }
        
        // the socket buffer size that we can Send
        private int socketSendBuffSize = 8 * 1024;
        public int SocketSendBuffSize
        {
            get { return this.socketSendBuffSize; }
            set { this.socketSendBuffSize = value; }
        }

        // the socket buffer size that we can Receive
        private int socketReceiveBuffSize = 8 * 1024;
        public int SocketReceiveBuffSize
        {
            get { return this.socketReceiveBuffSize; }
            set { this.socketReceiveBuffSize = value; }
        }

        // the max number of bytes of each outgoing message.
        private int maxMessageSize = 1024;
        public int MaxMessageSize
        {
            get { return this.maxMessageSize; }
            set { this.maxMessageSize = value; }
        }

        private bool useEnhancedUdp = false;
        public bool UseEnhancedUdp 
        {
            get { return this.useEnhancedUdp; }
            set { this.useEnhancedUdp = value; }
        }

        public IEnhancedUdpClient EnhancedUdpClient
        {
            get { return this.udpClient as IEnhancedUdpClient; }
            set { this.udpClient = value; }
        }

        /// <summary>
        /// Is the engine disposed ?
        /// </summary>
        private bool disposed = false;
        public bool Disposed
        {
            get { return this.disposed; }
        }

        public event CbGeneric<IMessage> MessageReceived;

        public event CbGeneric<IPEndPoint, IMessage> MessageSent;

        public event CbGeneric<IPEndPoint, MessageInvalidType> InvalidMessageReceived;

        public event CbGeneric<INetworkEngine> EngineDisposed;

        public void Initialize()
        {
            UdpClient client = this.BindUdpClient();
            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, this.socketSendBuffSize);//set the socket buffer size
            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, this.socketReceiveBuffSize);
            //solve winsock unexpected bug.please refer to http://support.microsoft.com/kb/263823/en-us
            //the way to define SIO_UDP_CONNRESET constants refer to http://social.msdn.microsoft.com/forums/en-US/vbgeneral/thread/d258fb6e-0a04-4731-991e-4681aac6b4e3
            uint IOC_IN = 0x80000000;
            uint IOC_VENDOR = 0x18000000;
            uint dwControlCode = (IOC_IN | IOC_VENDOR | 12);
            client.Client.IOControl((int)dwControlCode, new byte[] { Convert.ToByte(false) }, null);
            this.port = ((IPEndPoint)client.Client.LocalEndPoint).Port;
            if (!this.hasPresetIPAddress) 
            {
                this.ipAddress = ((IPEndPoint)client.Client.LocalEndPoint).Address.ToString();
            }

            if (this.useEnhancedUdp)
            {
                if (this.udpClient == null)
                {
                    EnhancedUdpImpl.ManagedEnhancedUdpClient enhancedClient = new EnhancedUdpImpl.ManagedEnhancedUdpClient();
                    enhancedClient.EsfLogger = this.logger;
                    this.udpClient = enhancedClient;
                }
                this.EnhancedUdpClient.Initialize(client, this.maxMessageSize);
            }
            else { this.udpClient = new UdpClients.SingleUdpClient(client); }

            this.contract = EngineFactories.ContractFactory.CreateContract(this.contractFormatStyle, this.contractHelper, this.maxMessageSize, this.serverID);
           
            this.udpClient.DataReceived += new CbGeneric<IPEndPoint, byte[]>(this.OnDataReceived);
        }

        //process receiving data.
        private void OnDataReceived(IPEndPoint source, byte[] data) 
        {
            try
            {
                ParsingResults.ParseResult re = this.contract.Parse(source, data);
                if (re != null && re.IsSucceed()) { this.HandleMessage(re.GetSourceEndPoint(), re.GetMessage()); }
                else
                {
                    this.logger.Log(LiteralDecoder.Decode("RQByAHIAbwByAE0AZQBzAHMAYQBnAGUA"), 
                        string.Format(
                        LiteralDecoder.Decode("UwBvAHUAcgBjAGUAIABBAGQAZAByAGUAcwBzADoAewAwAH0AIAAsAE0AZQBzAHMAYQBnAGUASQBuAHYAYQBsAGkAZABUAHkAcABlADoAewAxAH0A"), 
                        re.GetSourceEndPoint(), 
                        re.GetInvalidType()), 
                        LiteralDecoder.Decode("RQBTAEYAcgBhAG0AZQB3AG8AcgBrAC4ARQBuAGcAaQBuAGUALgBVAGQAcAAuAEIAYQBzAGUAVQBkAHAARQBuAGcAaQBuAGUALgBEAG8ARABlAHQAZQBjAHQA"), 
                        ErrorLevel.High);
                    eventSafeTrigger.Action<IPEndPoint, MessageInvalidType>(
                        LiteralDecoder.Decode("SQBuAHYAYQBsAGkAZABNAGUAcwBzAGEAZwBlAFIAZQBjAGUAaQB2AGUAZAA="), 
                        this.InvalidMessageReceived, 
                        re.GetSourceEndPoint(), 
                        re.GetInvalidType());
                }
                
            }
            catch (Exception ex) { this.logger.Log(ex, LiteralDecoder.Decode("RQBTAEYAcgBhAG0AZQB3AG8AcgBrAC4ARQBuAGcAaQBuAGUALgBVAGQAcAAuAEIAYQBzAGUAVQBkAHAARQBuAGcAaQBuAGUALgBEAG8ARABlAHQAZQBjAHQA"), ErrorLevel.Middle); }
        }

        protected void HandleMessage(IPEndPoint source, IMessage message)
        {
            try
            {
                eventSafeTrigger.Action<IMessage>(LiteralDecoder.Decode(""), this.MessageReceived, message);
                IMessage re = this.messageDispatcher.DispatchMessage(message);//得到需要回复的消息
                if (re != null)
                {
                    byte[] c = re.ToStream();
                    udpClient.Post(c, source);
                    eventSafeTrigger.Action<IPEndPoint, IMessage>(
                        LiteralDecoder.Decode("TQBlAHMAcwBhAGcAZQBTAGUAbgB0AA=="), 
                        this.MessageSent, 
                        source, re); 
                }
            }
            catch (Exception ex) { this.logger.Log(ex, LiteralDecoder.Decode("RQBTAEYAcgBhAG0AZQB3AG8AcgBrAC4ARQBuAGcAaQBuAGUALgBVAGQAcAAuAEIAYQBzAGUAVQBkAHAARQBuAGcAaQBuAGUALgBIAGEAbgBkAGwAZQBNAGUAcwBzAGEAZwBlAA=="), ErrorLevel.Middle); }
        }

        public void SendMessage(IMessage msg, IPEndPoint ep)
        {
            if (msg == null) { return; }
            byte[] data = msg.ToStream();
            if (data.Length > this.maxMessageSize) { throw new Exception(string.Format(LiteralDecoder.Decode("UwBpAHoAZQAgAG8AZgAgAG0AZQBzAHMAYQBnAGUAIAB0AG8AIABiAGUAIABzAGUAbgB0ACAAbwB2AGUAcgBmAGwAbwB3ACEAIABNAGUAcwBzAGEAZwBlACAAdAB5AHAAZQAgAGkAcwAgAHsAMAB9AC4A"), msg.Header.MessageType)); }
            this.udpClient.Send(data, ep);
        }

        public void PostMessage(IMessage msg, IPEndPoint ep)
        {
            if (msg == null) { return; }
            byte[] data = msg.ToStream();
            if (data.Length > this.maxMessageSize) { throw new Exception(string.Format(LiteralDecoder.Decode("UwBpAHoAZQAgAG8AZgAgAG0AZQBzAHMAYQBnAGUAIAB0AG8AIABiAGUAIABzAGUAbgB0ACAAbwB2AGUAcgBmAGwAbwB3ACEAIABNAGUAcwBzAGEAZwBlACAAdAB5AHAAZQAgAGkAcwAgAHsAMAB9AC4A"), msg.Header.MessageType)); }
            this.udpClient.Post(data, ep);
        }

        public void Dispose()
        {
            this.disposed = true;
            this.udpClient.Close();
            if (this.EngineDisposed != null) { this.EngineDisposed(this); }
        }

        public void DisposeAsyn() { new CbGeneric(this.Dispose).BeginInvoke(null, null); }

    }
}
