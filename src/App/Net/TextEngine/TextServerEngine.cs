/*
 * Runs a TCP server engine whose messages are text framed by start and end tokens. Each connection
 * gets a session built around a delimited reader that uses the text contract helper's tokens and
 * encoder. An asynchronous read is then started, and every completed read appends bytes, drains
 * each complete message, parses its header and passes it to HandleMessage before posting the next
 * read. The helper must be assigned before CreateContextKey runs, because both the reader and the
 * header parsing use it. Malformed headers, overfull buffers, peer closes and stream errors end
 * the session through DisconnectClient.
 */
namespace App.Net.TextEngine {
    #region 引用

    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.IO;
    using ESBasic.Loggers;
    
	using ESFramework.Core;
	using ESFramework.Engine;
	using ESFramework.Engine.ContractStyle;
	using ESFramework.Engine.ContractStyle.Text;
    using ESFramework.Server;

    #endregion

    #region 文本的服务器引擎实现
    /// <summary>
    /// 文本的服务器引擎实现
    /// </summary>
    internal class TextServerEngine : nXA2VScRn1WajegxPd.ServerEngineBase
    {
		#region 属性ContractFormatStyle  ContractHelper

		public override ContractFormatStyle ContractFormatStyle
        {
			get { return ContractFormatStyle.Text; }
        }

		/// <summary>
		/// Typed backing store for ContractHelper. It stays null until the setter accepts a value,
		/// yet CreateContextKey and ServeOverLap dereference it directly.
		/// </summary>
		private ITextContractHelper TextContractHelper
		{
			get;
			set;
		}
		public override IContractHelper ContractHelper
		{
			get
			{
				return this.TextContractHelper;
			}
			set
			{
				ITextContractHelper contractHelper = value as ITextContractHelper;
				// Only ITextContractHelper implementations pass. Any other value, null included,
				// throws ArgumentException and leaves the previous helper in place.
				if (contractHelper == null)
				{
					throw new ArgumentException(LiteralDecoder.Decode("VABoAGUAIAB0AHkAcABlACAAbwBmACAAdgBhAGwAdQBlACAAaQBzACAAbgBvAHQAIABJAFQAZQB4AHQAQwBvAG4AdAByAGEAYwB0AEgAZQBsAHAAZQByAC4A"));
				}
				this.TextContractHelper = contractHelper;
			}
		}
        #endregion

        #region 覆盖

        /// <summary>
        /// 创建上下文
        /// </summary>
        internal override mReuEjgEPWDP1g5mtD.ContextKey CreateContextKey(System.Net.Sockets.NetworkStream netStream, System.Net.IPEndPoint client)
        {
            /*接收器的创建需要对消息进行解析，而解析消息需要ContractHelper，这导致Receiever必须在ContractHelper赋值以后再创建。*/
            w9cSd5Oq226pE4bnKF.DelimitedMessageReader receiver = new w9cSd5Oq226pE4bnKF.DelimitedMessageReader(netStream, base.MaxMessageSize, this.TextContractHelper.StartToken, this.TextContractHelper.EndToken, (IStringEncoder)this.TextContractHelper);
            // Wraps the reader with the client endpoint and the base member X3sVCANoR.
            // ReceiveFirstMessage and ServeOverLap cast the returned key back to this session
            // type.
            return new hdRtQETG8g3xhH2u09.ClientSession(receiver, client, this.X3sVCANoR);
        }

        /// <summary>
        /// 接收第一条消息
        /// </summary>
        internal override void ReceiveFirstMessage(mReuEjgEPWDP1g5mtD.ContextKey context)
        {
            // Posts the first read into the free part of the session buffer. Its completion runs
            // ServeOverLap, which keeps posting reads itself, so this is needed once per
            // connection.
            try
            {
                hdRtQETG8g3xhH2u09.ClientSession tcpContext = (hdRtQETG8g3xhH2u09.ClientSession)context;
                tcpContext.NetStream.BeginRead(tcpContext.GetReadBuffer(), tcpContext.GetReadOffset(), tcpContext.GetReadLength(), new AsyncCallback(this.ServeOverLap), tcpContext);
            }
            catch (Exception ex)
            {
                // I/O and disposal errors mean the stream is gone, so the client is disconnected.
                // Any other error, such as a failed cast, is only logged, and the session is left
                // with no read pending.
                if (ex is IOException || ex is ObjectDisposedException)
                {
                    this.DisconnectClient(context, DisconnectedType.NetworkInterrupted);
                }
                else
                {
                    AppLogger.Log(ex, LiteralDecoder.Decode("RQBTAEYAcgBhAG0AZQB3AG8AcgBrAC4ARQBuAGcAaQBuAGUALgBUAGMAcAAuAFMAZQByAHYAZQByAC4AVABlAHgAdABUAGMAcABFAG4AZwBpAG4AZQAuAFIAZQBjAGUAaQB2AGUARgBpAHIAcwB0AE0AZQBzAHMAYQBnAGUA"), ErrorLevel.High);
                }
            }
}	
		/// <summary>
        /// 异步接收消息的代码循环体 不能抛出异常
        /// </summary> 
        protected override void ServeOverLap(System.IAsyncResult ia)
        {
            hdRtQETG8g3xhH2u09.ClientSession tcpContext = (hdRtQETG8g3xhH2u09.ClientSession)ia.AsyncState;
            // If the stream is already disposed, the callback returns without calling EndRead,
            // which ends the loop for this session.
            if (tcpContext.NetStreamDisposed)
            {
                return;
            }
            try
            {
                int receivedLen = tcpContext.NetStream.EndRead(ia);
                if (receivedLen == 0)//客户端关闭
                {
                    DisconnectClient(tcpContext, DisconnectedType.NetworkInterrupted);
                    return;
                }
                // Advances the buffer's filled length so ReadNextMessage sees the new bytes. One
                // read may hold several messages or part of one. The loop drains every complete
                // message and keeps any trailing fragment for the next read.
                tcpContext.AddReceivedLength(receivedLen);
                string s = tcpContext.ReadNextMessage();
                while (s != null)
                {
                    IMessageHeader header = this.TextContractHelper.ParseMessageHeader(s);
                    if (header == null)
                    {
                        // One unparsable header disconnects the client at once. Any further
                        // messages already in the buffer are dropped with it.
                        DisconnectClient(tcpContext, DisconnectedType.InvalidMessage);
                        AppLogger.Log(LiteralDecoder.Decode("RQByAHIAbwByAE0AZQBzAHMAYQBnAGUA"), string.Format(LiteralDecoder.Decode("UwBvAHUAcgBjAGUAIABBAGQAZAByAGUAcwBzADoAewAwAH0AIAAsAE0AZQBzAHMAYQBnAGUASQBuAHYAYQBsAGkAZABUAHkAcABlADoAewAxAH0A"), tcpContext.UserAddress, MessageInvalidType.InvalidHeader), LiteralDecoder.Decode("RQBTAEYAcgBhAG0AZQB3AG8AcgBrAC4ARQBuAGcAaQBuAGUALgBUAGMAcAAuAFMAZQByAHYAZQByAC4AVABlAHgAdABUAGMAcABFAG4AZwBpAG4AZQAuAFMAZQByAHYAZQBPAHYAZQByAEwAYQBwAA=="), ErrorLevel.Standard);
                        RaiseInvalidMessage(tcpContext.UserAddress, MessageInvalidType.InvalidHeader);
                        return;
                    }

                    TextMessage msg = new TextMessage(header, s, tcpContext.UserAddress);
                    // HandleMessage runs on this callback thread, so the next read is not posted
                    // until every message from this read has been handled.
                    HandleMessage(tcpContext, msg);
                    s = tcpContext.ReadNextMessage();
                }

                //接收下一条消息
				if (!this.cyWRuEoAq && !tcpContext.NetStreamDisposed)
                {
					// After draining, a buffer with no free space holds a fragment too long to
					// complete within the reader's capacity, which comes from MaxMessageSize. The
					// client is disconnected as an oversize message instead of reading into zero
					// free bytes.
					if (tcpContext.BufferIsFull())
                    {
                        DisconnectClient(tcpContext, DisconnectedType.InvalidMessage);
                        AppLogger.Log(LiteralDecoder.Decode("RQByAHIAbwByAE0AZQBzAHMAYQBnAGUA"), string.Format(LiteralDecoder.Decode("UwBvAHUAcgBjAGUAIABBAGQAZAByAGUAcwBzADoAewAwAH0AIAAsAE0AZQBzAHMAYQBnAGUASQBuAHYAYQBsAGkAZABUAHkAcABlADoAewAxAH0A"), tcpContext.UserAddress, MessageInvalidType.MessageSizeOverflow), LiteralDecoder.Decode("RQBTAEYAcgBhAG0AZQB3AG8AcgBrAC4ARQBuAGcAaQBuAGUALgBUAGMAcAAuAFMAZQByAHYAZQByAC4AVABlAHgAdABUAGMAcABFAG4AZwBpAG4AZQAuAFMAZQByAHYAZQBPAHYAZQByAEwAYQBwAA=="), ErrorLevel.Standard);
                        RaiseInvalidMessage(tcpContext.UserAddress, MessageInvalidType.MessageSizeOverflow);
                        return;
                    }

                    // Posting the read from inside its own callback forms the receive loop. It is
                    // skipped when cyWRuEoAq is set or the stream is disposed, which stops the
                    // loop.
                    tcpContext.NetStream.BeginRead(tcpContext.GetReadBuffer(), tcpContext.GetReadOffset(), tcpContext.GetReadLength(), new AsyncCallback(this.ServeOverLap), tcpContext);
                }
            }
            catch (Exception ex)
            {
                // Unlike ReceiveFirstMessage, unexpected errors here also disconnect the client as
                // an invalid message. No further read was posted, so the connection would
                // otherwise stay open with nothing reading it.
                if (ex is IOException || ex is ObjectDisposedException)
                {
                    this.DisconnectClient(tcpContext, DisconnectedType.NetworkInterrupted);
                }
                else
                {
                    AppLogger.Log(ex, LiteralDecoder.Decode("RQBTAEYAcgBhAG0AZQB3AG8AcgBrAC4ARQBuAGcAaQBuAGUALgBUAGMAcAAuAFMAZQByAHYAZQByAC4AVABlAHgAdABUAGMAcABFAG4AZwBpAG4AZQAuAFMAZQByAHYAZQBPAHYAZQByAEwAYQBwAA=="), ErrorLevel.High);
                    this.DisconnectClient(tcpContext, DisconnectedType.InvalidMessage);
                }
            }
}
        #endregion
    }
    #endregion
}
