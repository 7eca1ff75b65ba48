/*
 * Holds the counters and peer-reported figures for one UDP session in plain fields, with getters
 * and setters that do no checking. It is marked Serializable so the whole record can be serialized
 * as one unit. Fields marked as the other side's hold values the peer reports; the rest count this
 * side's own activity. The only default that is not zero or null is requestFRSpanInMSecs, at 80
 * ms.
 */
using System;
using System.Net;

namespace ESFramework.Engine.Udp.Enhanced
{
    /// <summary>
    /// 发送端缓冲区的大小应该和队列的大小一样IEnhancedUdpClient
    /// </summary>
    [Serializable]
    public class UdpSessionState
    {
        #region 状态属性Fields

        /// <summary>
        /// 标识对端身份
        /// </summary>
        private byte destID = 0;

        /// <summary>
        /// Null until it is set through the full constructor or DestIPE.
        /// </summary>
        private IPEndPoint dest;
        /// <summary>
        /// Socket链接打开的时间
        /// </summary>
        private DateTime openTime;

        /// <summary>
        /// 滑动窗口的大小
        /// </summary>
        private int slideWindowSize = 0;

        /// <summary>
        /// 当前缓冲区内等人Ack 的数据个数，
        /// 自增ID法确定重传序列（因为发送端缓冲区的大小和队列的大小一样）
        /// </summary>
        private int waitAckCount;

        /// <summary>
        /// 当前发送端等待时间过长的个数
        /// </summary>
        private uint countInRecieveCache;

        /// <summary>
        /// 重发的次数
        /// </summary>
        private ulong resendCount = 0;

        /// <summary>
        /// 本方发送端 已发送到的最大的自增ID--对方收到的最大DatagramID
        /// </summary>
        private ulong maxDatagramIDSended = 0;

        /// <summary>
        /// 我方收到的最大的自增ID
        /// </summary>
        private ulong maxDatagramIDReceived = 0;
        #region 以下属性以对方为主体
        /// <summary>
        /// 延时
        /// Socket链接的当前延时（是根据Ping计算得来的）
        /// </summary>
        private int pingDelayInMSecs = 0;

        /// <summary>
        /// 接收端主动请求快递的最小时间间隔
        /// </summary>
        private int requestFRSpanInMSecs = 80;

        /// <summary>
        /// 在长时间接收不到对方的包的情况下，根据最后一次接受的ID，寻新的索序大于该ID的包
        /// </summary>
        private ulong maxDatagramIDReceivedOtherSide = 0;

        /// <summary>
        /// 对方重发的次数 （用户缓冲大小）
        /// </summary>
        private ulong resendCountOtherSide = 0;

        /// <summary>
        /// 已收到的包，但是还没处理（可以用来流控）
        /// </summary>
        private uint countInRecieveCacheOtherSide = 0;



        /// <summary>
        /// 对端的PMTU（对方在通讯中不断更新的，是针对对方收到的本方包的最大长度的预测）
        /// </summary>
        private ushort pmtu = 0;

        /// <summary>
        /// 发出的Ping的个数
        /// </summary>
        private ulong pingCount = 0;

        /// <summary>
        /// 已接受到Ping的个数
        /// </summary>
        private ulong pingReceivedCount = 0;

        /// <summary>
        /// 已收到对方Ping回复的个数
        /// </summary>
        private ulong pingAckCount = 0;


        #endregion

        #endregion

        /// <summary>
        /// Leaves every field at its default: 80 ms for the request span, DateTime.MinValue for the
        /// open time, null for the endpoint and zero for all the rest.
        /// </summary>
        public UdpSessionState()
        {
        }

        /// <summary>
        /// The last three parameters come in the order ping count, ping ack count, ping received
        /// count, which differs from the field order. Positional callers must follow this order or
        /// the two counters will swap.
        /// </summary>
        public UdpSessionState(byte _destIdentity, IPEndPoint dest, DateTime _openTime, int _slideWindowSize, int _waitAckCount, uint _countInRecieveCache, ulong _resendCount, ulong _maxDatagramIDSended, ulong _maxDatagramIDReceived, int _pingDelayInMSecs, int _requestFRSpanInMSecs, ulong _maxDatagramIDReceivedOtherSide, ulong _resendCountOtherSide, uint _countInRecieveCacheOtherSide, ushort _PMTU, ulong _pingCount, ulong _pingAckCount, ulong _pingReceivedCount)
        {
            this.destID = _destIdentity;
            this.dest = dest;
            this.openTime = _openTime;
            this.slideWindowSize = _slideWindowSize;
            this.waitAckCount = _waitAckCount;
            this.countInRecieveCache = _countInRecieveCache;
            this.resendCount = _resendCount;
            this.maxDatagramIDSended = _maxDatagramIDSended;
            this.maxDatagramIDReceived = _maxDatagramIDReceived;
            this.pingDelayInMSecs = _pingDelayInMSecs;
            this.requestFRSpanInMSecs = _requestFRSpanInMSecs;
            this.maxDatagramIDReceivedOtherSide = _maxDatagramIDReceivedOtherSide;
            this.resendCountOtherSide = _resendCountOtherSide;
            this.countInRecieveCacheOtherSide = _countInRecieveCacheOtherSide;
            this.pmtu = _PMTU;
            this.pingCount = _pingCount;
            this.pingAckCount = _pingAckCount;
            this.pingReceivedCount = _pingReceivedCount;
        }

        #region 属性访问器
        /// <summary>
        /// 对端身份
        /// </summary>
        public byte DestIdentity
        {
            // A byte, so identities range only from 0 to 255.
            get { return this.destID; }
            set { this.destID = value; }
        }

        public IPEndPoint DestIPE
        {
            // No check ties this endpoint to the sessions actually open.
            get { return this.dest; }
            set { this.dest = value; }
        }

        /// <summary>
        /// 链接开启的时间
        /// </summary>
        public DateTime OpenTime
        {
            // Not set automatically; the default constructor leaves it at DateTime.MinValue.
            get { return this.openTime; }
            set { this.openTime = value; }
        }

        /// <summary>
        /// 滑动窗口的大小
        /// </summary>
        public int SlideWindowSize
        {
            // Accepts any int, including zero or negative values.
            get { return this.slideWindowSize; }
            set { this.slideWindowSize = value; }
        }

        /// <summary>
        /// 发送端缓冲区内等待回复的包的个数（已发送的）
        /// </summary>
        public int WaitAckCount
        {
            // Set from outside; nothing here keeps it in step with the send buffer.
            get { return waitAckCount; }
            set { this.waitAckCount = value; }
        }

        /// <summary>
        /// 已收到但大ID不连续
        /// </summary>
        public uint CountInRecieveCache
        {
            // Plain storage; nothing here updates it as packets arrive.
            get { return this.countInRecieveCache; }
            set { this.countInRecieveCache = value; }
        }

        /// <summary>
        /// 重传次数
        /// </summary>
        public ulong ResendCount
        {
            // Plain storage; the caller increments it on each resend.
            get { return resendCount; }
            set { this.resendCount = value; }
        }

        /// <summary>
        /// 已发送到的最大的自增ID
        /// </summary>
        public ulong MaxDatagramIDSended
        {
            // Accepts any value, including one lower than before.
            get { return this.maxDatagramIDSended; }
            set { this.maxDatagramIDSended = value; }
        }

        /// <summary>
        /// 已接收到的最大的自增ID
        /// </summary>
        public ulong MaxDatagramIDReceived
        {
            // Accepts any value, including one lower than before.
            get { return this.maxDatagramIDReceived; }
            set { this.maxDatagramIDReceived = value; }
        }

        /// <summary>
        /// ping的延时（对端）
        /// </summary>
        public int PingDelayInMSecs
        {
            // Kept in milliseconds; nothing here computes it from the ping counters.
            get { return this.pingDelayInMSecs; }
            set { this.pingDelayInMSecs = value; }
        }

        /// <summary>
        /// 请求快递的最小间隔ms（对端）
        /// </summary>
        public int RequestFRSpanInMSecs
        {
            // Defaults to 80 ms unless the full constructor or this setter overrides it.
            get { return this.requestFRSpanInMSecs; }
            set { this.requestFRSpanInMSecs = value; }
        }

        /// <summary>
        /// 对方已收到的最大的自增ID（对端）
        /// </summary>
        public ulong MaxDatagramIDReceivedOtherSide
        {
            // Holds whatever the peer last reported; it can fall behind MaxDatagramIDSended.
            get { return maxDatagramIDReceivedOtherSide; }
            set { this.maxDatagramIDReceivedOtherSide = value; }
        }

        /// <summary>
        /// 对方重发次数（对端）
        /// </summary>
        public ulong ResendCountOtherSide
        {
            // Copied from what the peer reports; this class never increments it.
            get { return this.resendCountOtherSide; }
            set { this.resendCountOtherSide = value; }
        }

        /// <summary>
        /// 接受缓冲内待处理数据包个数（对端）
        /// </summary>
        public uint CountInRecieveCacheOtherSide
        {
            // Copied from what the peer reports; this class never derives it.
            get { return this.countInRecieveCacheOtherSide; }
            set { this.countInRecieveCacheOtherSide = value; }
        }

        /// <summary>
        /// 对端的PMTU
        /// </summary>
        public ushort PMTU
        {
            // A ushort, so at most 65535; 0 until the peer reports a value.
            get { return this.pmtu; }
            set { this.pmtu = value; }
        }

        /// <summary>
        /// 发出去ping的次数（本方）
        /// </summary>
        public ulong PingCount
        {
            // This side's ping counter; it is independent of PingAckCount.
            get { return this.pingCount; }
            set { this.pingCount = value; }
        }

        /// <summary>
        /// 已接收到ping消息的个数（本方）
        /// </summary>
        public ulong PingReceivedCount
        {
            // Counts pings received from the peer, separately from replies to this side's own
            // pings.
            get { return this.pingReceivedCount; }
            set { this.pingReceivedCount = value; }
        }

        /// <summary>
        /// 已发出的ping得到回复的个数（本方）
        /// </summary>
        public ulong PingAckCount
        {
            // Counts replies to this side's own pings.
            get { return pingAckCount; }
            set { this.pingAckCount = value; }
        }
        #endregion
    }
}
