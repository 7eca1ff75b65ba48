using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

using ESFramework;
using ESFramework.Engine;
using ESFramework.Engine.Udp.Reliable;
using Protocols;

using ESBasic;
using ESBasic.Loggers;
using ESBasic.ObjectManagement.Managers;

namespace ReliableUdp
{
    internal class UdpSessionManager : ChannelSnapshot, ConnectionContext, IUdpSessionStateViewer
    {
        private object udpChannel;
        private object agileLogger;
        private object channelManager;
        private object protocolVersion;
        private int inactivityTimeout;
        private int checkInterval;
        private object checkTimer;
        private SafeDictionary<IPEndPoint, ReliableUdpSession> inSessionDict;
        private SafeDictionary<IPEndPoint, UdpReliableSession> outSessionDict;
        private CbGeneric<IPEndPoint, byte[]> dataReceived;
        private CbGeneric<ReliableSessionBase> udpSessionOpened;
        private CbGeneric<ReliableSessionBase, SessionClosedCause> udpSessionClosed;
        private object locker;

        public event CbGeneric<IPEndPoint, byte[]> DataReceived
        {
            add { this.dataReceived += value; }
            remove { this.dataReceived -= value; }
        }

        public event CbGeneric<ReliableSessionBase> UdpSessionOpened
        {
            add { this.udpSessionOpened += value; }
            remove { this.udpSessionOpened -= value; }
        }

        public event CbGeneric<ReliableSessionBase, SessionClosedCause> UdpSessionClosed
        {
            add { this.udpSessionClosed += value; }
            remove { this.udpSessionClosed -= value; }
        }

        public string LocalName()
        {
            return null;
        }

        public UdpSessionManager(UdpChannel channel, int inactivityTimeout, IAgileLogger logger, IChannelManager channelManager)
            : this(channel, inactivityTimeout, logger, channelManager, "")
        { 
        }

        public UdpSessionManager(UdpChannel channel, int inactivityTimeout, IAgileLogger logger, IChannelManager channelManager, string version)
        {}

        private void PrepareActualHost(IPEndPoint remote, string knockResponse, ushort hostSN)
        { 
        }

        private void SendPingMessage(IPEndPoint remote)
        {
        }

        public void Initialize()
        {
        }

        private void OnDataReceived(IPEndPoint remote, byte[] raw)
        {
        }

        private void CheckResourceAndHeartbeat()
        {
        }

        private void ProcessPending()
        {
        }

        private void HandleVacancyFeedback(IPEndPoint remote, FeedbackVacancyBody fb)
        {
        }

        private void HandlePingMessage(IPEndPoint remote, string version)
        {
        }

        private void PingMessageAck(IPEndPoint remote, string version)
        {
        }

        private void AnnounceClosedForInSession(ReliableSessionBase session, SessionClosedCause cause)
        {
        }

        public void OpenSession(IPEndPoint remote)
        {
        }

        public void SendMessage(byte msgType, string text, IPEndPoint remote, AgileIPE agileIPE)
        {
        }

        private void OnSessionDataReceived(ReliableSessionBase session, byte[] data)
        {
        }

        public void SendRaw(byte[] data, IPEndPoint remote)
        {
        }

        public void Send(byte[] data, IPEndPoint remote)
        {
        }

        private void AnnounceClosedForOutSession(ReliableSessionBase session, SessionClosedCause cause)
        {
        }

        public void CloseSession(IPEndPoint remote)
        {
        }

        public void ResendAll()
        {
        }

        public bool IsSessionOpen(IPEndPoint remote)
        {
            return true;
        }

        public List<OutUdpSessionState> GetOutUdpSessionStates()
        {
            return null;
        }

        public List<InUdpSessionState> GetInUdpSessionStates()
        {
            return null;
        }

        public OutUdpSessionState GetOutUdpSessionState(IPEndPoint remote)
        {
            return null;
        }

        public void Dispose()
        {
        }

        private void SendHeartbeat(IPEndPoint remote)
        {
        }
    }
}
