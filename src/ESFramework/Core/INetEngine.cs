/*
 * Declares the contract for a network engine. It exposes read-only identity (protocol, contract
 * format, creation time), settable endpoint, socket buffer and message-size settings, and
 * Initialize, DisposeAsyn and Dispose lifecycle calls. It also holds a settable message dispatcher
 * and raises events for disposal and for sent, received and invalid messages.
 */
using System;
using ESBasic.Loggers;
using ESBasic;
namespace ESFramework.Core
{
    public interface INetEngine:IDisposable
    {
        ProtocolType ProtocolType { get; }
        ContractFormatStyle ContractFormatStyle { get; }
        DateTime CreateTime { get; } 

        int ServerID { get; set; }
        int Port { get; set; }
        string IPAddress { get; set; }
        IAgileLogger EsfLogger { get; set; }
        int SocketSendBuffSize { get; set; }
        int SocketReceiveBuffSize { get; set; }
        int MaxMessageSize { get; set; }
        bool Disposed { get; }


        void Initialize();
       
        void DisposeAsyn();

        IMessageDispatcher MessageDispatcher { get; set; }
      
  
        /// <summary>
        /// The handler receives the engine itself, so one handler can serve several engines.
        /// </summary>
        event CbGeneric<INetEngine> EngineDisposed;

        /// <summary>
        /// 收到完整消息的事件
        /// </summary>
        event CbGeneric<UserAddress, IMessage> MessageReceived;

        event CbGeneric<UserAddress, IMessage> MessageSent;
        /// <summary>
        /// 收到完整的用户数据,但未通过验证,即,非法的数据. 
        /// 只有这种情况下,才会触发此事件:非法服务标识, 消息体解码失败, 消息内容验证失败
        /// </summary>
        event CbGeneric<UserAddress, MessageInvalidType> InvalidMsgReceived;

    }


}
