/*
 * Declares a relay class that derives from a message processor base and implements the
 * customize-info controller contract and a configuration source. It exposes events, get/set pairs,
 * server-side message handlers, and client-side send, query, blob and chunked-send methods. Every
 * member has an empty body or returns a fixed constant, so the members share no state and the
 * order of calls never changes a result. Setters discard their argument, getters return null or 0,
 * and the boolean methods return true.
 */
using System;
using ESBasic;
using ESBasic.Loggers;
using ESFramework;
using ESFramework.Server;
using ESFramework.Server.UserManagement;
using ESPlus.Advanced;
using ESPlus.Application;
using ESPlus.Application.CustomizeInfo;

namespace CustomizeRelay
{
    /// <summary>
    /// The processor contract (CanProcess, ProcessMessage) and the controller contract (Send,
    /// QueryLocalClient, SendCertainlyToLocalClient and the events) are both answered with constant
    /// results, so a caller gets the same answer on every call.
    /// </summary>
    internal class CustomizeInfoRelay : global::Processing.MessageProcessorBase, ESPlus.Application.CustomizeInfo.Server.ICustomizeController, global::Configuration.ConfigurationSource
    {
        #region 成员变量
        private object sessionContext;
        private object requestBinder;
        private CbGeneric<Information> informationReceivedHandler;
        private CbGeneric<Information> transmitFailedHandler;
        private CbGeneric<string, int, byte[], string> localMessageSentHandler;
        private object roomMessageType;
        private object customizeHandler;
        private object userManager;
        private object platformUserManager;
        private object logger;
        private int onlineCount;
        private object channelState;
        private int pendingCount;
        protected object messageHandler;
        private object messageProcessor;
        private int handleMode;
        #endregion

        #region 事件
        /// <summary>
        /// The add and remove accessors are empty, so a subscribed handler is not stored, and
        /// removing a handler that was never added does nothing.
        /// </summary>
        public event CbGeneric<Information> InformationReceived
        {
            add
            {
            }
            remove
            {
            }
        }

        /// <summary>
        /// Same empty accessors as InformationReceived, so subscribing here has no effect.
        /// </summary>
        public event CbGeneric<Information> TransmitFailed
        {
            add
            {
            }
            remove
            {
            }
        }

        /// <summary>
        /// Empty accessors as well, so RaiseLocalSend has no handler to reach.
        /// </summary>
        internal event CbGeneric<string, int, byte[], string> LocalMessageSent
        {
            add
            {
            }
            remove
            {
            }
        }
        #endregion

        #region 属性
        public void SetSessionContext(global::Timing.ChannelStatusInfo value)
        {
        }

        public void SetRequestBinder(global::Policies.ChannelInfo value)
        {
        }

        /// <summary>
        /// Returns null even after SetRoomMessageType, because that setter keeps nothing, so
        /// callers must handle a null room type.
        /// </summary>
        public CustomizeMessageTypeRoom GetRoomMessageType()
        {
            return null;
        }

        public void SetRoomMessageType(CustomizeMessageTypeRoom value)
        {
        }

        public void SetCustomizeHandler(ICustomizeHandler value)
        {
        }

        public IUserManager GetUserManager()
        {
            return null;
        }

        public void SetUserManager(IUserManager value)
        {
        }

        /// <summary>
        /// Returns 0 whatever value was last passed to SetOnlineCount, and GetPendingCount behaves
        /// the same way.
        /// </summary>
        public int GetOnlineCount()
        {
            return 0;
        }

        public void SetOnlineCount(int value)
        {
        }

        public void SetPlatformUserManager(IPlatformUserManager value)
        {
        }

        public int GetPendingCount()
        {
            return 0;
        }

        public void SetPendingCount(int value)
        {
        }

        public void SetLogger(IAgileLogger value)
        {
        }

        /// <summary>
        /// Returns null on each call, so no channel state object is created.
        /// </summary>
        internal global::Channels.ChannelState CreateChannelState()
        {
            return null;
        }
        #endregion

        /// <summary>
        /// The body is empty, so neither handle mode argument is checked or stored.
        /// </summary>
        public void HandleCustomizeInfo(CustomizeInfoHandleMode customizeInfoHandleMode, int channelInfoHandleMode)
        {
        }

        private void OnUserDisconnected(UserData user, DisconnectedType disconnectedType)
        {
        }

        /// <summary>
        /// Answers true for any messageType, including negative or unassigned values.
        /// </summary>
        public bool CanProcess(int messageType)
        {
            return true;
        }

        #region 服务器处理消息
        private void HandlePersonalMessage(global::Requests.ChannelMessage message)
        {
        }

        private void HandleBlobMessage(global::Requests.ChannelMessage message)
        {
        }

        private void HandleQueryReply(global::Requests.ChannelMessage message)
        {
        }

        /// <summary>
        /// Returns null for every incoming message, so a caller that expects a reply message gets
        /// none.
        /// </summary>
        public global::Requests.ChannelMessage ProcessMessage(global::Requests.ChannelMessage message)
        {
            return null;
        }

        private void TransferMessage(global::Requests.ChannelMessage message, bool succeed, ActionTypeOnChannelIsBusy actionTypeOnChannelIsBusy)
        {
        }

        internal void RaiseLocalSend(string senderUserName, int informationType, byte[] infoContent, string receiverUserName, int asynOrSyn)
        {
        }
        #endregion

        #region 客户端发送消息
        /// <summary>
        /// Returns without sending or raising LocalMessageSent, and a null receiver or null byte
        /// array passes without error.
        /// </summary>
        public void Send(string receiverUsername, int informationType, byte[] infoBytes)
        {
        }

        public void SendCertainlyToLocalClient(string receiverUsername, int informationType, byte[] infoBytes)
        {
        }

        public void SendCertainlyToLocalClient(string receiverUsername, int informationType, byte[] infoBytes, ResultHandler resultHandler, object tag)
        {
        }

        private void OnSendCertainlyFailed(Exception err, global::Requests.ChannelMessage message, object tag)
        {
        }

        /// <summary>
        /// Reports true whatever throwExceptionWhenDown and the busy action are, so a call with a
        /// null receiver and throwExceptionWhenDown set to true still returns true without
        /// throwing.
        /// </summary>
        public bool Send(string receiverUsername, int informationType, byte[] infoBytes, bool throwExceptionWhenDown, ActionTypeOnChannelIsBusy actionTypeOnChannelIsBusy)
        {
            return true;
        }

        /// <summary>
        /// Returns null for any query, so a caller cannot tell an empty reply from no reply.
        /// </summary>
        public byte[] QueryLocalClient(string localReceiver, int informationType, byte[] infoBytes)
        {
            return null;
        }

        /// <summary>
        /// resultHandler is not invoked, so code waiting on it gets no result and tag is not passed
        /// back.
        /// </summary>
        public void QueryLocalClient(string localReceiver, int informationType, byte[] infoBytes, CallbackHandler resultHandler, object tag)
        {
        }

        private void OnQueryFailed(Exception err, global::Requests.ChannelMessage message, object tag)
        {
        }
        #endregion

        /// <summary>
        /// Returns null for any user name, the same value a nullable DateTime holds when there is
        /// no record.
        /// </summary>
        public DateTime? GetLastSeen(string clientUserName)
        {
            return null;
        }

        /// <summary>
        /// originalInfoLength is not compared with informationBytes.Length, and the call returns
        /// without sending.
        /// </summary>
        public void SendBlob(string receiverName, int informationType, byte[] informationBytes, int originalInfoLength)
        {
        }

        /// <summary>
        /// actualInfoLength and totalInfoLength are not checked against each other or against the
        /// array length.
        /// </summary>
        public void SendChunked(string receiverName, int informationType, byte[] informationBytes, int actualInfoLength, int totalInfoLength)
        {
        }
    }
}
