/*
 * Passive-side P2P session controller holding the P2P channel mode and declaring the events for
 * channel opened, channel closed, all channels closed and connect failed. The mode is kept in one
 * private field and read and written only through the P2PChannelMode property. P2PConnectAsyn
 * returns at once when given a null peer id. Channel-state queries are keyed by the peer id
 * string, both for a single channel and for the dictionary of all channels.
 */
using System;
using System.Collections.Generic;
using ESPlus.Application.P2PSession;
using ESBasic;
using ESFramework.Engine.Udp.Reliable;

namespace App.P2PChannels
{
    /// <summary>
    /// P2P会话被动端控制器。
    /// </summary>
    class P2PChannelManager : ESPlus.Application.P2PSession.Passive.IP2PController, IChannelEvents, IDisposable
    {
        /// <summary>
        /// Backing store for P2PChannelMode; it holds whatever value was last assigned, or the
        /// enum's default until one is set.
        /// </summary>
        private ESPlus.Application.P2PSession.Passive.P2PChannelMode p2pChannelMode;

        #region IP2PController 成员

        internal global::P2PChannelManagement.P2PChannelManager GetChannelEventSource()
        {
            return null;
        }

        internal SessionEventSource GetSessionEventSource()
        {
            return null;
        }

        internal void AddChannelListener(ChannelEventArgs eventArgs)
        {
        }

        public void HandleSessionEvent(CertificateInfo certificateInfo)
        {
        }

        public void HandleRoomMessage(ESPlus.Application.P2PSession.P2PSessionMessageTypeRoom typeRoom)
        {
        }

        public void SetLogger(ESBasic.Loggers.IAgileLogger logger)
        {
        }

        public void ApplyNetworkEndpoint(ESFramework.AgileIPE superPeerIpe)
        {
        }
        /// <summary>
        /// Plain pass-through to p2pChannelMode, with no validation or change notification.
        /// </summary>
        public ESPlus.Application.P2PSession.Passive.P2PChannelMode P2PChannelMode
        {
            get
            {
                return this.p2pChannelMode;
            }
            set
            {
                this.p2pChannelMode = value;
            }
        }
        public void UpdateChannelStatus(string peerId, bool status)
        {
        }
        private void IgoreError()
        {
        } 
        private void ConnectFailed(ESPlus.Application.P2PSession.Passive.P2PChannelState user)
        {
        }
        private void Connected(ESPlus.Application.P2PSession.Passive.P2PChannelState user)
        {
        }

        private void Connecting()
        {
        }

        private void Disconnecting()
        {
        }
        
        public void P2PConnectAsyn(string peerId)
        {
            // A null peer id is rejected at once by returning early.
            if (peerId == null)
            {
                return;
            }

        }
        /// <summary>
        /// Raised with no arguments, so handlers get no information on which channels were closed.
        /// </summary>
        public event ESBasic.CbGeneric AllP2PChannelClosed;
        /// <summary>
        /// Handlers receive the P2PChannelState of the channel that opened.
        /// </summary>
        public event ESBasic.CbGeneric<ESPlus.Application.P2PSession.Passive.P2PChannelState> P2PChannelOpened;
        public event ESBasic.CbGeneric<ESPlus.Application.P2PSession.Passive.P2PChannelState> P2PChannelClosed;
        /// <summary>
        /// The string argument is the peer id that the connection could not reach.
        /// </summary>
        public event ESBasic.CbGeneric<string> P2PConnectFailed;
        private void P2PConnectAsyn_processUdp(string peerId)
        {
        }
      
        /// <summary>
        /// Returns true for any peerId.
        /// </summary>
        public bool IsP2PChannelExist(string peerId)
        {
           return true;
        }

      

        public bool SendMessage(string peerId, Requests.ChannelMessage msg, bool contactIfChannelNotExist, ESFramework.ActionTypeOnChannelIsBusy actionTypeOnChannelIsBusy)
        {
            return true;
        }


        /// <summary>
        /// Dictionary form keyed by peer id; the overload below looks up a single peer.
        /// </summary>
        public Dictionary<string, ESPlus.Application.P2PSession.Passive.P2PChannelState> GetP2PChannelState()
        {
            return null;
        }

        public ESPlus.Application.P2PSession.Passive.P2PChannelState GetP2PChannelState(string peerId)
        {
            return null;
        }

        public void DisconnectChannel(string peerId)
        {
        
        }

        /// <summary>
        /// The nullable bool leaves room for a third answer besides busy and not busy; this body
        /// returns null.
        /// </summary>
        public bool? P2PChannelIsBusy(string peerId)
        {
            return null;
        }

        public IUdpSessionStateViewer GetUdpSessionStateViewer()
        {
            return null;
        }
        #endregion

        #region IDisposable 成员

        public void Dispose()
        {
            

        }

        #endregion
    }
}
