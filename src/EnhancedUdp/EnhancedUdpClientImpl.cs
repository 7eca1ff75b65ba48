using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ESBasic;
using ESBasic.Helpers;
using ESBasic.Loggers;
using ESFramework;
using ESFramework.Engine.Udp.Enhanced;
using ExpectedVacancyBody = ESFramework.Engine.Udp.EnhancedP2P.ExpectedVacancyBody;

namespace EnhancedUdp
{
    /// <summary>
    /// 增强的UDP客户端：每个对端一个会话，数据报编号、按序交付一次、未确认的重传。
    /// 数据报的前9个字节为[类型][会话ID]：
    ///   Data:    [0][发送方会话ID][发送方队首ID 8][数据报ID 8][数据]
    ///   Vacancy: [1][所确认的会话ID][ExpectedVacancyBody]（最小ID为期待的下一个ID，其前的都已收到）
    ///   Ping:    [2][发送方会话ID][发送时刻 8]
    ///   PingAck: [3][Ping的会话ID][Ping的发送时刻 8]
    ///   Close:   [4][发送方会话ID]
    /// 对端的会话ID改变，说明对端重建了会话（如重启），接收状态随之重建。
    /// </summary>
    internal class EnhancedUdpClientImpl : IEnhancedUdpClient
    {
        private const byte DataKind = 0, VacancyKind = 1, PingKind = 2, PingAckKind = 3, CloseKind = 4;
        private const int WindowSize = 128;
        private const int MaxVacancyCount = 32;

        private UdpClient udpClient;
        private volatile bool closed = false;
        private ushort mtu;
        private Dictionary<IPEndPoint, UdpSession> sessions = new Dictionary<IPEndPoint, UdpSession>();
        private Queue<KeyValuePair<IPEndPoint, byte[]>> received = new Queue<KeyValuePair<IPEndPoint, byte[]>>();
        private IAgileLogger esfLogger = new EmptyAgileLogger();
        private EventSafeTrigger eventTrigger = new EventSafeTrigger(new EmptyAgileLogger(), "EnhancedUdp.EnhancedUdpClientImpl");

        public event CbGeneric<IPEndPoint> UdpSessionOpened;
        public event CbGeneric<IPEndPoint, SessionClosedCause> UdpSessionClosed;
        public event CbGeneric<IPEndPoint, SessionResetCause> UdpSessionReset;

        public EnhancedUdpClientImpl()
        {
            this.CheckResendSpanInMSecs = 100;
            this.PingSpanInSecs = 5;
            this.PingTimeoutInSecs = 30;
        }

        #region 属性
        public int CheckResendSpanInMSecs { get; set; }

        public int PingSpanInSecs { get; set; }

        public int PingTimeoutInSecs { get; set; }

        public bool AutoDiscoveryPMTU { get; set; }

        public IAgileLogger EsfLogger
        {
            set
            {
                this.esfLogger = value;
                this.eventTrigger.AgileLogger = value;
            }
        }

        public ushort MTUOfCurrentMachine
        {
            get { return this.mtu; }
        }

        public bool Closed
        {
            get { return this.closed; }
        }
        #endregion

        public void Initialize(UdpClient client, int maxDataSize)
        {
            this.udpClient = client;
            this.mtu = NetworkHelper.GetMinMTU();
            foreach (ThreadStart loop in new ThreadStart[] { this.ReceiveLoop, this.CheckLoop })
            {
                Thread thread = new Thread(loop);
                thread.IsBackground = true;
                thread.Start();
            }
        }

        #region IUdpClient
        /// <summary>
        /// 发送窗口已满时，等到有包被确认或者会话关闭。
        /// </summary>
        public void Send(byte[] data, IPEndPoint endPoint)
        {
            UdpSession session = this.GetSession(endPoint, true);
            lock (session)
            {
                while (session.SendBuffer.GapIsFull && !session.Closed)
                {
                    Monitor.Wait(session, this.CheckResendSpanInMSecs);
                }
                if (session.Closed)
                {
                    return;
                }
                Outgoing item = new Outgoing(session.NextID++, data);
                session.SendBuffer.Add(item.ID, item);
                this.SendData(session, item);
            }
        }

        /// <summary>
        /// 按序取出下一个收到的数据，没有时返回null。
        /// </summary>
        public byte[] Receive(ref IPEndPoint remoteEP)
        {
            lock (this.received)
            {
                if (this.received.Count == 0)
                {
                    return null;
                }
                KeyValuePair<IPEndPoint, byte[]> item = this.received.Dequeue();
                remoteEP = item.Key;
                return item.Value;
            }
        }

        public void Close()
        {
            this.closed = true;
            this.udpClient.Close();
            foreach (UdpSession session in this.CopySessions())
            {
                session.Closed = true;
            }
        }
        #endregion

        #region 会话
        public Dictionary<IPEndPoint, UdpSessionState> GetUdpSessionState()
        {
            Dictionary<IPEndPoint, UdpSessionState> states = new Dictionary<IPEndPoint, UdpSessionState>();
            foreach (UdpSession session in this.CopySessions())
            {
                states[session.Remote] = this.GetUdpSessionState(session.Remote);
            }
            return states;
        }

        public UdpSessionState GetUdpSessionState(IPEndPoint ipe)
        {
            UdpSession session = this.GetSession(ipe, false);
            if (session == null)
            {
                return null;
            }
            lock (session)
            {
                ReceivingCircleBuffer<byte[]> receiveBuffer = session.ReceiveBuffer;
                return new UdpSessionState(0, ipe, session.OpenTime, WindowSize, session.SendBuffer.Count, receiveBuffer == null ? 0 : receiveBuffer.Count,
                    session.ResendCount, session.NextID - 1, receiveBuffer == null ? 0 : receiveBuffer.MaxID, session.PingDelayInMSecs, this.CheckResendSpanInMSecs,
                    session.AckedID, session.DuplicateCount, 0, this.mtu, session.PingCount, session.PingAckCount, session.PingReceivedCount);
            }
        }

        public bool ChannelIsBusy(IPEndPoint ipe)
        {
            UdpSession session = this.GetSession(ipe, false);
            return session != null && session.SendBuffer.GapIsFull;
        }

        public void CloseUdpSession(IPEndPoint ipe)
        {
            this.CloseSession(ipe, SessionClosedCause.ActiveClose, true);
        }

        public void CloseAllUdpSession()
        {
            foreach (UdpSession session in this.CopySessions())
            {
                this.CloseUdpSession(session.Remote);
            }
        }

        private UdpSession GetSession(IPEndPoint remote, bool create)
        {
            UdpSession session;
            lock (this.sessions)
            {
                if (this.sessions.TryGetValue(remote, out session) || !create)
                {
                    return session;
                }
                session = new UdpSession(remote, BitConverter.ToUInt64(Guid.NewGuid().ToByteArray(), 0));
                this.sessions.Add(remote, session);
            }
            this.eventTrigger.Action("UdpSessionOpened", this.UdpSessionOpened, remote);
            return session;
        }

        private List<UdpSession> CopySessions()
        {
            lock (this.sessions)
            {
                return new List<UdpSession>(this.sessions.Values);
            }
        }

        private void CloseSession(IPEndPoint remote, SessionClosedCause cause, bool tellOtherSide)
        {
            UdpSession session;
            lock (this.sessions)
            {
                if (!this.sessions.TryGetValue(remote, out session))
                {
                    return;
                }
                this.sessions.Remove(remote);
            }
            session.Closed = true;
            if (tellOtherSide)
            {
                this.SendRaw(NewDatagram(CloseKind, session.LocalID, 0), remote);
            }
            this.eventTrigger.Action("UdpSessionClosed", this.UdpSessionClosed, remote, cause);
        }
        #endregion

        #region 收发
        private static byte[] NewDatagram(byte kind, ulong sessionID, int restLength)
        {
            byte[] datagram = new byte[9 + restLength];
            datagram[0] = kind;
            Put(datagram, 1, sessionID);
            return datagram;
        }

        private static void Put(byte[] datagram, int offset, ulong val)
        {
            Array.Copy(EncodingTransfer.UInt64ToBytes(val), 0, datagram, offset, 8);
        }

        private void SendRaw(byte[] datagram, IPEndPoint remote)
        {
            try
            {
                this.udpClient.Send(datagram, datagram.Length, remote);
            }
            catch (Exception ee)
            {
                if (!this.closed)
                {
                    this.esfLogger.Log(ee, "EnhancedUdp.EnhancedUdpClientImpl.SendRaw", ErrorLevel.Standard);
                }
            }
        }

        // 队首ID每次发送时取当前值：对端新建接收状态时从这里开始。
        private void SendData(UdpSession session, Outgoing item)
        {
            byte[] datagram = NewDatagram(DataKind, session.LocalID, 16 + item.Data.Length);
            Put(datagram, 9, session.SendBuffer.HeadID);
            Put(datagram, 17, item.ID);
            Buffer.BlockCopy(item.Data, 0, datagram, 25, item.Data.Length);
            item.LastSent = DateTime.Now;
            this.SendRaw(datagram, session.Remote);
        }

        private void Resend(UdpSession session, Outgoing item)
        {
            session.ResendCount++;
            this.SendData(session, item);
        }

        private void ReceiveLoop()
        {
            while (!this.closed)
            {
                try
                {
                    if (this.udpClient.Client.Poll(100000, SelectMode.SelectRead))
                    {
                        IPEndPoint remote = null;
                        byte[] datagram = this.udpClient.Receive(ref remote);
                        this.HandleDatagram(remote, datagram);
                    }
                }
                catch (Exception ee)
                {
                    if (!this.closed)
                    {
                        this.esfLogger.Log(ee, "EnhancedUdp.EnhancedUdpClientImpl.ReceiveLoop", ErrorLevel.Standard);
                    }
                }
            }
        }

        private void HandleDatagram(IPEndPoint remote, byte[] datagram)
        {
            byte kind = datagram[0];
            ulong sessionID = BitConverter.ToUInt64(datagram, 1);
            if (kind == CloseKind)
            {
                this.CloseSession(remote, SessionClosedCause.ActiveClose, false);
                return;
            }

            UdpSession session = this.GetSession(remote, kind == DataKind || kind == PingKind);
            if (session == null)
            {
                return;
            }
            bool reset = false;
            lock (session)
            {
                session.LastReceived = DateTime.Now;
                if (kind == VacancyKind || kind == PingAckKind)
                {
                    //回应本方的会话，旧会话的回应丢弃
                    if (sessionID == session.LocalID)
                    {
                        this.HandleAnswer(session, kind, datagram);
                    }
                    return;
                }

                if (session.RemoteID != sessionID)
                {
                    reset = session.RemoteID != 0;
                    session.RemoteID = sessionID;
                    session.ReceiveBuffer = null;
                }
                if (kind == PingKind)
                {
                    session.PingReceivedCount++;
                    byte[] ack = NewDatagram(PingAckKind, sessionID, 8);
                    Array.Copy(datagram, 9, ack, 9, 8);
                    this.SendRaw(ack, remote);
                }
                else
                {
                    this.HandleData(session, datagram);
                }
            }
            if (reset)
            {
                this.eventTrigger.Action("UdpSessionReset", this.UdpSessionReset, remote, SessionResetCause.SessionRebuildOnOtherside);
            }
        }

        private void HandleData(UdpSession session, byte[] datagram)
        {
            ulong id = BitConverter.ToUInt64(datagram, 17);
            if (session.ReceiveBuffer == null)
            {
                session.ReceiveBuffer = new ReceivingCircleBuffer<byte[]>(WindowSize, BitConverter.ToUInt64(datagram, 9));
            }
            ReceivingCircleBuffer<byte[]> buffer = session.ReceiveBuffer;
            if (id < buffer.HeadID || buffer.Peek(id) != null)
            {
                session.DuplicateCount++;
            }
            else
            {
                byte[] data = new byte[datagram.Length - 25];
                Buffer.BlockCopy(datagram, 25, data, 0, data.Length);
                buffer.Add(id, data);
                lock (this.received)
                {
                    while (buffer.PeekHead() != null)
                    {
                        this.received.Enqueue(new KeyValuePair<IPEndPoint, byte[]>(session.Remote, buffer.PopHead()));
                    }
                }
            }

            ExpectedVacancyBody body = new ExpectedVacancyBody(buffer.HeadID, buffer.MaxID, buffer.GetVacancyIDs(MaxVacancyCount).ToArray(), true);
            byte[] ack = NewDatagram(VacancyKind, session.RemoteID, body.BodyTotalLength);
            body.ToStream(ack, 9);
            this.SendRaw(ack, session.Remote);
        }

        private void HandleAnswer(UdpSession session, byte kind, byte[] datagram)
        {
            if (kind == PingAckKind)
            {
                session.PingAckCount++;
                session.PingDelayInMSecs = (int)(DateTime.Now - new DateTime(BitConverter.ToInt64(datagram, 9))).TotalMilliseconds;
                return;
            }

            ExpectedVacancyBody body = ExpectedVacancyBody.Parse(datagram, 9);
            for (ulong id = session.SendBuffer.HeadID; id < body.MinIDInReceivedCache && id <= session.SendBuffer.MaxID; id++)
            {
                session.SendBuffer.Remove(id);
            }
            session.AckedID = Math.Max(session.AckedID, body.MinIDInReceivedCache - 1);
            foreach (ulong id in body.VacancyIDArray)
            {
                Outgoing item = session.SendBuffer.Peek(id);
                if (item != null && (DateTime.Now - item.LastSent).TotalMilliseconds >= this.CheckResendSpanInMSecs / 2)
                {
                    this.Resend(session, item);
                }
            }
            Monitor.PulseAll(session);
        }

        /// <summary>
        /// 每CheckResendSpanInMSecs：关闭超时的会话，重传未确认的包，按PingSpanInSecs发送Ping。
        /// </summary>
        private void CheckLoop()
        {
            while (!this.closed)
            {
                Thread.Sleep(this.CheckResendSpanInMSecs);
                foreach (UdpSession session in this.CopySessions())
                {
                    SessionClosedCause? cause = null;
                    DateTime now = DateTime.Now;
                    lock (session)
                    {
                        Outgoing head = session.SendBuffer.GetMinObject();
                        if ((now - session.LastReceived).TotalSeconds >= this.PingTimeoutInSecs)
                        {
                            cause = SessionClosedCause.PingTimeout;
                        }
                        else if (head != null && (now - head.FirstSent).TotalSeconds >= this.PingTimeoutInSecs)
                        {
                            cause = SessionClosedCause.ResendTimeout;
                        }
                        else
                        {
                            foreach (Outgoing item in session.SendBuffer.GetObjects())
                            {
                                if ((now - item.LastSent).TotalMilliseconds >= this.CheckResendSpanInMSecs)
                                {
                                    this.Resend(session, item);
                                }
                            }
                            if ((now - session.LastPing).TotalSeconds >= this.PingSpanInSecs)
                            {
                                session.LastPing = now;
                                session.PingCount++;
                                byte[] ping = NewDatagram(PingKind, session.LocalID, 8);
                                Put(ping, 9, (ulong)now.Ticks);
                                this.SendRaw(ping, session.Remote);
                            }
                        }
                    }
                    if (cause != null)
                    {
                        this.CloseSession(session.Remote, cause.Value, false);
                    }
                }
            }
        }
        #endregion

        private class Outgoing
        {
            public Outgoing(ulong id, byte[] data)
            {
                this.ID = id;
                this.Data = data;
                this.FirstSent = DateTime.Now;
            }

            public ulong ID;
            public byte[] Data;
            public DateTime FirstSent;
            public DateTime LastSent;
        }

        private class UdpSession
        {
            public UdpSession(IPEndPoint remote, ulong localID)
            {
                this.Remote = remote;
                this.LocalID = localID;
                this.OpenTime = this.LastReceived = this.LastPing = DateTime.Now;
            }

            public IPEndPoint Remote;
            public ulong LocalID;
            public ulong RemoteID;
            public volatile bool Closed;
            public SendingCircleBuffer<Outgoing> SendBuffer = new SendingCircleBuffer<Outgoing>(WindowSize, 1);
            public ReceivingCircleBuffer<byte[]> ReceiveBuffer;
            public ulong NextID = 1;
            public DateTime OpenTime, LastReceived, LastPing;
            public ulong ResendCount, DuplicateCount, AckedID, PingCount, PingAckCount, PingReceivedCount;
            public int PingDelayInMSecs;
        }
    }
}
