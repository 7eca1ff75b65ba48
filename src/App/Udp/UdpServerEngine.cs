/*
 * Runs the server side of a UDP engine: it binds a socket to the configured port, optionally on
 * one address, and sends messages to client endpoints. Both send paths first check whether the
 * channel to the destination is busy. They drop the message only when it is busy and the caller
 * chose Discard.
 */
namespace App.Udp {
    using global::System;
    using global::System.Net;
    using global::ESFramework;
    using global::ESFramework.Core;
    using global::ESFramework.Server;
    using global::ESFramework.Engine.Udp;
    using global::ESFramework.Engine.Udp.Server;

    internal class UdpServerEngine : UdpEngineBase, INetworkEngine, IDisposable, IUdpEngine, IUdpServerEngine, IServerEngine {
        public UdpServerEngine() {
            // Marks the inherited engine state as server side.
            this.isServerSide = true;
        }

        #region IServerEngine 成员
        public bool ChannelIsBusy(IPEndPoint dest) {
            // With no client bound yet, the channel is reported as not busy, so no send is
            // discarded on that account.
            if (this.EnhancedUdpClient == null) {
                return false;
            } else {
                return this.EnhancedUdpClient.ChannelIsBusy(dest);
            }
        }

        #endregion

        protected override BoundUdpClient BindUdpClient() {
            // A null address binds only the port rather than one specific local address.
            if (this.IPAddress == null)
                return new BoundUdpClient(this.LocalPort);
            else
                return new BoundUdpClient(this.IPAddress, this.LocalPort);
        }



        /// <summary>
        /// 与PostMessageToClient 的区别在于：SendMessageToClient直接发送。
        /// </summary>
        /// <param name="dest"></param>
        /// <param name="msg"></param>
        /// <param name="actionTypeOnChannelIsBusy"></param>
        public void SendMessageToClient(IPEndPoint dest, IMessage msg, ActionTypeOnChannelIsBusy actionTypeOnChannelIsBusy) {
            if (this.ChannelIsBusy(dest)) {
                if (actionTypeOnChannelIsBusy == ActionTypeOnChannelIsBusy.Discard) {
                    return; //直接丢弃之                                  
                }
            }
            
            // Every case except busy-with-Discard reaches here, so other busy actions still send.
            this.SendMessage(msg, dest);
        }

        public void PostMessageToClient(IPEndPoint dest, IMessage msg, ActionTypeOnChannelIsBusy actionTypeOnChannelIsBusy) {
            if (this.ChannelIsBusy(dest)) {
                if (actionTypeOnChannelIsBusy == ActionTypeOnChannelIsBusy.Discard) {
                    return; //直接丢弃之                
                }
            }
            
            // Same gate as SendMessageToClient. Only the final call differs: PostMessage instead
            // of SendMessage.
            this.PostMessage(msg, dest);
        }
    }
}
