/*
 * Abstract base whose Handle methods each store their argument in one field: room messages in
 * Sender, status info in Receiver, transfer notices in Context, progress in Transport and requests
 * in a private field. Each call replaces the value held before, and derived classes can read the
 * four protected fields.
 */
using Requests;

using ESPlus.Application.FileTransfering;
using ESBasic;

namespace FileTransferHandlers
{
    abstract class FileMessageHandlerBase
    {
        protected object Sender;
        protected object Receiver;
        protected object Context;
        protected object Transport;
        private object fileTransfer;

        public void HandleRoomMessage(FileMessageTypeRoom room)
        {
            this.Sender = room;
        }

        public void HandleFileMessage(Timing.ChannelStatusInfo statusInfo)
        {
            this.Receiver = statusInfo;
        }

        public void HandleTransferNotice(JV17VGf2LQegoTNSJs.FileTransferBase notice)
        {
            this.Context = notice;
        }

        public void HandleProgress(Core2.FileTransferBase progress)
        {
            this.Transport = progress;
        }

        public void HandleRequest(FileTransferCore.FileTransferBase request)
        {
            this.fileTransfer = request;
        }

        protected FileMessageHandlerBase()
        {
        }

        /// <summary>
        /// Returns true for every message type, including zero and negative values.
        /// </summary>
        public bool CanProcess(int messageType)
        {
            return true;
        }

        /// <summary>
        /// Returns null whatever request is passed in.
        /// </summary>
        protected ChannelMessage ResolveResponse(ChannelMessage req)
        {
            return null;
        }
    }
}
