/*
 * Builds outgoing packets from a type code and byte content and sends them through a P2P channel:
 * directly, through the server, or only over P2P. The setters store the message type room, the
 * contract builder and the channel, and every send reads them, so all three must be set before the
 * first send. A null device name becomes one decoded default name, and that name forces delivery
 * through the server. Queries and acknowledged sends wrap the caller's handler and tag in a
 * CallbackState, which OnAckCallback or OnQueryCallback unwraps when the response or error
 * arrives.
 */
#region using

using System;
using ESFramework;
using ESFramework.Passive;
using ESPlus.Application;
using ESPlus.Application.CustomizeInfo;
using ESPlus.Application.CustomizeInfo.Passive;
using HOk7UKbtwCy9Xcry5W;
using srpNXSLuwduLGr9VZyy;
using Lykog8Te4woMj8GT5DY;
using NHJPFS7X9t8i56nSROy;

#endregion

namespace App.Messaging
{
    #region MessageSender

    internal class MessageSender : ICustomizeOutter 
    {
        /// <summary>
        /// This is true only after SetKey. The key itself starts as an empty string and is passed
        /// into every built packet.
        /// </summary>
        bool custom = false;
        string key = "";
        CustomizeMessageTypeRoom messageTypeRoom = null;
        ContractBuilder contractBuilder = null;
        P2PChannel channel = null;
        /// <summary>
        /// Counter for blob message ids, advanced atomically in SendBlob so that concurrent blobs
        /// get distinct ids.
        /// </summary>
        int blobMessageId = 0;

        #region ICustomizeOutter 成员

        public bool IsKeyAssigned()
        {
            return custom;
        }

        public void SetKey(string key)
        {
            this.key = key;
            this.custom = true;
        }

        public CustomizeMessageTypeRoom MessageType()
        {
            return this.messageTypeRoom;
        }

        public void SetMessageType(CustomizeMessageTypeRoom room)
        {
            this.messageTypeRoom = room;
        }

        public void SetContractBuilder(ContractBuilder builder)
        {
            this.contractBuilder = builder;
        }

        public void SetSender(P2PChannel sender)
        {
            this.channel = sender;
        }

        public bool Send(string deviceName, int type, byte[] content, bool isPost, ActionTypeOnChannelIsBusy atCB)
        {
            return this.Send(deviceName, type, content, isPost, atCB, ChannelMode.P2PChannelFirst);
        }

        public bool Send(string deviceName, int type, byte[] content, bool isPost, ActionTypeOnChannelIsBusy atCB, ChannelMode cm)
        {
            // A null target is replaced by the decoded default name, which the check below routes
            // through the server.
            if (deviceName == null)
            {
                deviceName = StringDecoder.Decode("XwAwAA==");
            }

            // isPost chooses between the room's post and send information types, and the same flag
            // is passed on to the channel.
            int mType = isPost ? this.messageTypeRoom.InformationByPost : this.messageTypeRoom.InformationBySend;
            OutgoingPacket message = contractBuilder.Build<BinaryInformationContract>(key, mType, new BinaryInformationContract(type, content), deviceName);

            // The server route wins whenever the target is the default name, whatever cm says.
            // Otherwise P2PChannelFirst uses the channel's general Send, and any other mode sends
            // only over P2P, discarding the message when no P2P channel exists.
            if (deviceName == StringDecoder.Decode("XwAwAA==") || cm == ChannelMode.TransferByServer)
            {
                return this.channel.SendByServer(message, isPost, atCB);
            }
            else if (cm == ChannelMode.P2PChannelFirst)
            {
                return this.channel.Send(message, isPost, atCB);
            }
            else
            {
                return this.channel.SendByP2PChannel(message, ActionTypeOnNoP2PChannel.Discard, isPost, deviceName, atCB);
            }
        }

        /// <summary>
        /// Unlike Send, this does not replace a null device name, and the caller chooses what
        /// happens when no P2P channel exists.
        /// </summary>
        public bool SendViaP2PChannel(string deviceName,  int type, byte[] content,ActionTypeOnNoP2PChannel an, bool isPost, ActionTypeOnChannelIsBusy atCB)
        {
            int mType = isPost ? this.messageTypeRoom.InformationByPost : this.messageTypeRoom.InformationBySend;
            OutgoingPacket message = contractBuilder.Build<BinaryInformationContract>(key, mType, new BinaryInformationContract(type, content), deviceName);

            return this.channel.SendByP2PChannel(message, an, isPost, deviceName,  atCB); 
        }

        public void TransferByServer(string deviceName,  int type, byte[] content)
        {
            // Always uses the send information type and passes no callback, so the caller gets no
            // result.
            OutgoingPacket message = contractBuilder.Build<BinaryInformationContract>(key, this.messageTypeRoom.InformationBySend, new BinaryInformationContract(type, content), deviceName);
            channel.TransferByServer(message, null);
        }
        
        /// <summary>
        /// Builds a need-ack message and calls SendRequest with the room's Ack type; whatever
        /// SendRequest returns is discarded.
        /// </summary>
        public void SendCertainly(string deviceName,  int type, byte[] content)
        {
            if (deviceName == null)
            {
                deviceName = StringDecoder.Decode("XwAwAA==");
            }
            OutgoingPacket message = contractBuilder.Build<BinaryInformationContract>(key, this.messageTypeRoom.InformationNeedAck, new BinaryInformationContract(type, content), deviceName);
            channel.SendRequest(message, this.messageTypeRoom.Ack);
        }

        public void SendCertainly(string deviceName, int type, byte[] content, AckHandler handler, object asyncTag)
        {
            if (deviceName == null)
            {
                deviceName = StringDecoder.Decode("XwAwAA==");
            }
            OutgoingPacket message = contractBuilder.Build<BinaryInformationContract>(key, this.messageTypeRoom.InformationNeedAck, new BinaryInformationContract(type, content), deviceName);
            // The handler and tag travel as the async state, so OnAckCallback can hand the tag
            // back to the right handler.
            channel.SendRequest(message, this.messageTypeRoom.Ack, new SendCallback(this.OnAckCallback), new CallbackState<AckHandler>(handler, asyncTag));
        }

        void OnAckCallback(Exception ex, OutgoingPacket response, object asyncTag)
        {
            CallbackState<AckHandler> state = (CallbackState<AckHandler>)asyncTag;
            // Success is reported as the absence of an exception; the response packet itself is
            // not inspected.
            if (state.Handler != null)
            {
                state.Handler(ex == null, state.Tag);
            }
        }

        public void SendBlob(string deviceName, int type, byte[] complexContent, int frameSize)
        {
            this.SendBlob(deviceName, type, complexContent, frameSize, ChannelMode.P2PChannelFirst);
        }

        public void SendBlob(string deviceName, int type, byte[] complexContent, int frameSize,ChannelMode cm)
        {
            // Null or empty content sends nothing and consumes no message id.
            if (complexContent == null || complexContent.Length == 0)
                return;
            // A zero frame size is rejected before the division below would divide by zero.
            if (frameSize == 0)
                throw new ArgumentException(StringDecoder.Decode("VgBhAGwAdQBlACAAbwBmACAAZgByAGEAZwBtAGUAbgB0AFMAaQB6AGUAIABtAHUAcwB0ACAAYgBlACAAZwByAGUAYQB0AGUAcgAgAHQAaABhAG4AIAAwAC4A"));

            if (deviceName == null)
            {
                deviceName = StringDecoder.Decode("XwAwAA==");
            }
            // Every fragment of this blob carries this id, and Interlocked keeps ids distinct
            // across threads.
            int messageId = System.Threading.Interlocked.Increment(ref this.blobMessageId);
            // This is a ceiling division: 10000 bytes with frameSize 4096 gives 2 frames, plus 1
            // for the 1808-byte remainder, so 3 frames.
            int frameCount = complexContent.Length / frameSize;
            if ((complexContent.Length % frameSize) > 0)
            {
                frameCount++;
            }

            //send frame one by one;
            for (int i = 0; i < frameCount; i++)
            {
                // The connection is checked before each frame except in ByP2PChannel mode. A throw
                // here leaves the earlier frames already sent.
                if (!this.channel.Connected.Value && cm != ChannelMode.ByP2PChannel)
                {
                    throw new Exception(StringDecoder.Decode("VABoAGUAIABjAG8AbgBuAGUAYwB0AGkAbwBuACAAdABvACAAcwBlAHIAdgBlAHIAIABpAHMAIABpAG4AdABlAHIAcgB1AHAAdABlAGQAIAAhAA=="));
                }

                byte[] body = null;
                if (i < frameCount - 1)
                {
                    body = new byte[frameSize];
                }
                else
                {
                    // The last frame takes what is left; in the 10000/4096 example that is 10000 -
                    // 2*4096 = 1808 bytes.
                    body = new byte[complexContent.Length - i * frameSize];
                }
                System.Buffer.BlockCopy(complexContent, i * frameSize, body, 0, body.Length);
                // The fragment records the blob id, the type, the index i and whether this is the
                // last frame.
                BlobFragmentContract contract = new BlobFragmentContract(messageId, type, i, body, (i == frameCount - 1));
                OutgoingPacket message = contractBuilder.Build<BlobFragmentContract>(key, this.messageTypeRoom.BlobInformation, contract, deviceName);

                if (deviceName == StringDecoder.Decode("XwAwAA==") || cm == ChannelMode.TransferByServer)
                {
                    // Fragments go out as non-post, with Continue on a busy channel, and their
                    // return values are ignored. Routing matches Send.
                    this.channel.SendByServer(message, false, ActionTypeOnChannelIsBusy.Continue);
                }
                else if (cm == ChannelMode.P2PChannelFirst)
                {
                    this.channel.Send(message, false, ActionTypeOnChannelIsBusy.Continue);
                }
                else
                {
                    this.channel.SendByP2PChannel(message, ActionTypeOnNoP2PChannel.Discard, false, deviceName, ActionTypeOnChannelIsBusy.Continue);
                }    
            }
        }

        public byte[] Query(string deviceName, int type, byte[] content)
        {
            if (deviceName == null)
            {
                deviceName = StringDecoder.Decode("XwAwAA==");
            }
            OutgoingPacket message = contractBuilder.Build<BinaryInformationContract>(key, this.messageTypeRoom.Request, new BinaryInformationContract(type, content), deviceName);
            
            // Called without a callback, SendRequest returns the response packet, which is
            // expected to be of the room's Response type.
            OutgoingPacket responseMsg = channel.SendRequest(message, this.messageTypeRoom.Response);
            BinaryInformationContract response = contractBuilder.Parse<BinaryInformationContract>(responseMsg);
            // A reply that does not parse becomes a HandingException naming the device and the
            // type.
            if (response == null)
            {
                string s = string.Format(StringDecoder.Decode("VABoAGUAcgBlACAAaQBzACAAYQBuACAAZQB4AGMAZQBwAHQAaQBvAG4AIABvAGMAYwB1AHIAZQBkACAAdwBoAGUAbgAgAHsAMAB9ACAAaABhAG4AZABpAG4AZwAgAHQAaABlACAAcQB1AGUAcgB5ACAAbwBmACAAewAxAH0ALgA="), deviceName, type);
                throw new HandingException(s);
            }
            return response.Content;
        }

        public void Query(string deviceName, int type, byte[] content, CallbackHandler handler, object asyncTag)
        {
            if (deviceName == null)
            {
                deviceName = StringDecoder.Decode("XwAwAA==");
            }
            OutgoingPacket message = contractBuilder.Build<BinaryInformationContract>(key, this.messageTypeRoom.Request, new BinaryInformationContract(type, content), deviceName);

            // The result arrives in OnQueryCallback, which unwraps this state.
            channel.SendRequest(message, this.messageTypeRoom.Response, new SendCallback(this.OnQueryCallback), new CallbackState<CallbackHandler>(handler, asyncTag));
        }

        #endregion

        void OnQueryCallback(Exception ex, OutgoingPacket responseMsg, object asyncTag)
        {
            CallbackState<CallbackHandler> state = (CallbackState<CallbackHandler>)asyncTag;
            byte[] content = null;
            // Only a successful reply is parsed, and a parse failure is turned into an exception.
            // The handler therefore gets either content or an error, and content stays null on
            // error.
            if (ex == null)
            {
                BinaryInformationContract response = contractBuilder.Parse<BinaryInformationContract>(responseMsg);
                if (response == null)
                {
                    ex = new HandingException(StringDecoder.Decode("VABoAGUAcgBlACAAaQBzACAAYQBuACAAZQB4AGMAZQBwAHQAaQBvAG4AIABvAGMAYwB1AHIAZQBkACAAdwBoAGUAbgAgAHMAZQByAHYAZQByACAAaABhAG4AZABpAG4AZwAgAHQAaABlACAAcQB1AGUAcgB5AC4A"));
                }
                else
                {
                    content = response.Content;
                }
            }

            if (state.Handler != null)
            {
                state.Handler(ex, content, state.Tag);
            }
        }

        #region CustomizeOutterClient 成员
        
        /// <summary>
        /// A null device name leads to the default name and therefore to server delivery.
        /// </summary>
        public void Send(int type, byte[] content)
        {
            this.Send((string)null, type, content);
        }

        public void Send(string deviceName, int type, byte[] content)
        {
            // A plain send: not a post, continue when the channel is busy, in P2PChannelFirst
            // mode.
            this.Send(deviceName, type, content, false, ActionTypeOnChannelIsBusy.Continue);
        }

        public byte[] Query(int type, byte[] content)
        {
            return this.Query((string)null, type, content);
        }

        #endregion
    }
    #endregion
}
