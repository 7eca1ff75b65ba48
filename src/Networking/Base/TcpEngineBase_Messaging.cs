/*
 * Handles the inbound side of the engine. OnDataReceived is the completion callback of an
 * asynchronous read. It copies the bytes read and validates head and source ID when
 * InvalidMessageReceived has handlers. It passes valid data on and re-arms the read with the same
 * buffer. A zero-length read or a read exception counts as the peer closing and goes to
 * CloseConnection. RaiseInvalidMessage logs a rejected message and forwards it to subscribers.
 */
using System;
using System.Net;
using System.Net.Sockets;
using ESFramework;
using ESFramework.Core;
using ESBasic.Loggers;
using ESBasic;
using Requests;

namespace Networking.Base
{
    internal abstract partial class TcpEngineBase 
    {
        protected void RaiseInvalidMessage(IPEndPoint remoteIPEndPoint, MessageInvalidType invalidType)
        {
            if (this.GetLogger() != null)
            {
                this.GetLogger().Log("Received aN invalid message , invalid type = " + invalidType.ToString(), "TcpEngineBase.RaiseInvalidMessage", ErrorLevel.Standard);
            }
            if (this._invalidMessageReceived != null)
            {
                this._invalidMessageReceived(remoteIPEndPoint,invalidType);
            }
        }

        protected void HandleMessage(ChannelMessage body)
        {
            if (this._messageSent != null)
            {
                // Reports the body to MessageSent subscribers with ServerIPE as the endpoint.
                this._messageSent(ServerIPE,body);
            }
        }


        //对方关闭会产生一个异步接收异常.
        private void OnDataReceived(IAsyncResult iResult)
        {
            // A null stream means Dispose has already run, so a late callback ends the read loop
            // here.
            if (this._ntwStm == null)
            {
                return;
            }

            int num = 0;
            try
            {
                lock (_ntwStmLocker)
                {
                    num = this._ntwStm.EndRead(iResult);      //用该方式读有一个好处：如果客户端没有监听到服务器时的通知RST，那么客户端一直不知道断开链接了。
                }

                if (num == 0)
                {
                    this.GetLogger().Log(this.GetType().ToString() + " received remote CLOSE notify,read length=0", "TcpEngineBase.OnDataReceived", ErrorLevel.Low);
                }
            }
            catch (Exception ex)
            {
                this.GetLogger().Log(this.GetType().ToString() + " may be interrupted by network when( remote close or no network) receiving,msg:" + ex.Message, "TcpEngineBase.OnDataReceived", ErrorLevel.Low);
            }

            // A failed EndRead leaves num at 0, so both an orderly close and a network error end
            // in CloseConnection and stop this read loop.
            if (num <= 0)
            {
                //表示对端关闭连接
                this.GetLogger().Log(this.GetType().ToString() + " offline!", "TcpEngineBase.OnDataReceived", ErrorLevel.Low);
                this.CloseConnection(false);
                return;
            }

            byte[] buffer = (byte[])iResult.AsyncState;
            byte[] received = new byte[num];
            // The buffer is reused by the next read, so exactly num bytes are copied out. If 37
            // bytes arrive, received is a 37-byte array.
            Buffer.BlockCopy(buffer, 0, received, 0, num);
            // Validation runs only when something listens for invalid messages. Without a
            // listener, every read goes straight to CallReceivedMethod.
            if (this._invalidMessageReceived != null)
            {
                MessageInvalidType invalidType = MessageInvalidType.DecodeError;
                bool validated = ESFramework.Core.ValidationHelper.ValidateHeadAndSourceID(this._coderDecoder, received, this._sourceID, out invalidType);
                if (!validated)
                {
                    this.GetLogger().Log("F New  ignoring : " + invalidType.ToString(), "TcpEngineBase.OnDataReceived", ErrorLevel.Fatal);
                    this.RaiseInvalidMessage(this.IPE_present, invalidType);
                }
                else
                {
                    this.CallReceivedMethod(received);
                }
            }
            else
            {
                this.CallReceivedMethod(received);
            }
              
            // A passive engine waits here for its link to come back before the next read is
            // started.
            this.ReconnectNow();
            try
            {
                // The same buffer goes in as state, so the next callback finds it in AsyncState.
                // If this call throws, the read loop stops after logging.
                this._ntwStm.BeginRead(buffer, 0, buffer.Length, this.OnDataReceived, buffer);
            }
            catch (Exception ex)
            {
                this.GetLogger().Log(this.GetType().ToString() + " can not read any more,msg:" + ex.Message, "TcpEngineBase.OnDataReceived", ErrorLevel.Low);
            }
        }
    }
}
