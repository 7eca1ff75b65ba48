/*
 * Holds a snapshot of one UDP peer session as a plain serializable record: the remote endpoint and
 * identity, window sizes, datagram ID high-water marks, resend and ping counters, and link tags,
 * with some local values paired with other-side fields of the same type. An instance is filled
 * either by the full constructor, which sets the first eighteen declared fields in declaration
 * order, or by the empty constructor followed by property setters. No member computes, validates
 * or locks anything. Every property reads or writes its backing field directly, so any consistency
 * between values is up to the code that fills the object.
 */
using System;
using System.Net;
using System.Net.Sockets;
using ESBasic;
using System.Windows.Forms;
namespace ESFramework.Engine.Udp.EnhancedP2P
{
	/// <summary>
	/// The attribute lets runtime serialization write every instance field, private ones included,
	/// so the nine fields the full constructor never sets are carried along with whatever values
	/// setters gave them.
	/// </summary>
	[Serializable]
	public class UdpSessionState
	{
	
		/// <summary>
		/// Stored as a byte, so an identity is limited to 0 through 255, and callers holding a
		/// wider number must cast it before passing it in.
		/// </summary>
		private byte  _DestIdentity;                            //目的地身份
		/// <summary>
		/// IPEndPoint is a reference type, so this field holds the caller's object itself, and
		/// later changes to that endpoint through another reference show up here. It stays null
		/// after the parameterless constructor.
		/// </summary>
		private IPEndPoint   _DestIPE;                          //目的地IP&Port
		/// <summary>
		/// Reads as DateTime.MinValue after the parameterless constructor until a setter runs.
		/// </summary>
		private DateTime  _OpenTime;                          //Session连接建立时间
        private int       _SlideWindowSize;                     //滑动窗口大小
        private int       _WaitAckCount;                        //等待对方确认的Datagram数目
        /// <summary>
        /// Unsigned, so it cannot hold a negative count. It has the same type as
        /// _CountInRecieveCacheOtherSide below, so the two can be compared without conversion.
        /// </summary>
        private uint      _CountInRecieveCache;                 //在接收缓存中有冗余日志数
        private ulong     _ResendCount;                         //重发次数
        private ulong     _MaxDatagramIDSended;                 //已发送最大日志ID
        private ulong     _MaxDatagramIDReceived;               //接收到最大日志的ID
        private int       _PingDelayInMSecs;                    //Ping延时，毫秒
        private int       _RequestFRSpanInMSecs;                //同步间隔
        private ulong     _MaxDatagramIDReceivedOtherSide;      //对方接收到的最大日志ID
        private ulong     _ResendCountOtherSide;                //对方重发次数
        private uint      _CountInRecieveCacheOtherSide;        //对方在接收缓存中有冗余日志数
        /// <summary>
        /// ushort caps the value at 65535. An int such as 70000 cast unchecked before assignment
        /// would arrive as 4464 (70000 minus 65536).
        /// </summary>
        private ushort    _PMTU;                                //PMTU大小
        private ulong     _pingCount;                           //收到Ping次数(非负值)
        private ulong     _pingAckCount;                        //Ping确认次数
        private ulong     _pingReceivedCount;                   //Pign接收次数
        /// <summary>
        /// This field and the eight below it are not parameters of the full constructor, so they
        /// start at 0 or false and change only through their property setters.
        /// </summary>
        private int       _PassiveLinksReceived;                //收到的被动连接数
        private int       _ActiveCreatedLinks;                  //主动创建的连接数
        private bool      _ConnectedForUsing;                   //连接是否可用
        private int       _Rw;                                  //接收窗口
        private int       _Sw;                                  //发送窗口
        private int       _LocalPublicTag;                      //本方公网标记
        private int       _LocalReservedTag;                    //本方保留标记
        private int       _RemoteRandomPublicTag;               //对方随机公网标记
        private int       _RemoteRandomReservedTag;             //对方随机保留标记

		#region --构造函数--
		
        /// <summary>
        /// Copies each argument into the field at the same position. No argument is checked, so a
        /// null dest, a zero window or a zero PMTU is stored exactly as given.
        /// </summary>
        public UdpSessionState(byte _destIdentity, IPEndPoint dest, DateTime _openTime, int _slideWindowSize, int _waitAckCount,
            uint _countInRecieveCache, ulong _resendCount, ulong _maxDatagramIDSended, ulong _maxDatagramIDReceived, 
            int _pingDelayInMSecs, int _requestFRSpanInMSecs, ulong _maxDatagramIDReceivedOtherSide, ulong _resendCountOtherSide, 
            uint _countInRecieveCacheOtherSide, ushort _PMTU, ulong _pingCount, ulong _pingAckCount, ulong _pingReceivedCount)
		{
			this._DestIdentity      = _destIdentity;
			this._DestIPE           = dest;
			this._OpenTime          = _openTime;
            this._SlideWindowSize   = _slideWindowSize;
            this._WaitAckCount      = _waitAckCount;
            this._CountInRecieveCache            = _countInRecieveCache;
            this._ResendCount                    = _resendCount;
            this._MaxDatagramIDSended            = _maxDatagramIDSended;
            this._MaxDatagramIDReceived          = _maxDatagramIDReceived;
            this._PingDelayInMSecs               = _pingDelayInMSecs;
            this._RequestFRSpanInMSecs           = _requestFRSpanInMSecs;            
            this._MaxDatagramIDReceivedOtherSide = _maxDatagramIDReceivedOtherSide;
            this._ResendCountOtherSide           = _resendCountOtherSide;
            this._CountInRecieveCacheOtherSide   = _countInRecieveCacheOtherSide;
            // Here the parameter has exactly the field's name, so the this qualifier is what makes
            // the left side the field. Without it the line would assign the parameter to itself
            // and the field would stay 0. The same holds for the three ping counters below.
            this._PMTU                           = _PMTU;
            this._pingCount                      = _pingCount;
            this._pingAckCount                   = _pingAckCount;
            this._pingReceivedCount              = _pingReceivedCount;
		}

		/// <summary>
		/// Leaves every field at its default (0, false, null or DateTime.MinValue), so callers that
		/// use it must fill the object afterwards through the setters.
		/// </summary>
		public UdpSessionState()
		{
			
		}
		#endregion


		#region --属性--

		/*===================================================================
			   目标接收端身份DestinationIdentity
		 =====================================================================*/
        /// <summary>
        /// 目标接收端身份DestinationIdentity
        /// </summary>
		public byte DestIdentity
		{
			get{return this._DestIdentity;}
            set{this._DestIdentity = value;}
		}

		/*===================================================================
			   目标接收端地址
		 =====================================================================*/
        /// <summary>
        /// 目标接收端地址
        /// </summary>
		public System.Net.IPEndPoint DestIPE
		{
			// Returns the stored reference, not a copy, so a caller can change this session's
			// endpoint through the returned object without calling the setter.
			get{return this._DestIPE;}
            set{this._DestIPE = value;}
		}

		/*===================================================================
			   打开时间
		 =====================================================================*/
        /// <summary>
        /// 打开时间
        /// </summary>
		public DateTime OpenTime
		{
			get{return this._OpenTime;}
			set{this._OpenTime = value;}
		}

        /*===================================================================
			   滑动窗口大小
		 =====================================================================*/
        /// <summary>
        /// 滑动窗口大小
        /// </summary>
        public int SlideWindowSize
		{
			// Accepts any int, including negatives, and nothing ties this value to WaitAckCount,
			// Rw or Sw.
			get{return this._SlideWindowSize;}
			set{this._SlideWindowSize = value;}
		}

        /*===================================================================
			   等待Ack的Datagram数
		 =====================================================================*/
        /// <summary>
        /// 等待Ack的Datagram数
        /// </summary>
        public int WaitAckCount
        {
            // Set independently of SlideWindowSize, so no check keeps the number of datagrams
            // awaiting acknowledgement within the window.
            get { return this._WaitAckCount; }
            set { this._WaitAckCount = value; }
        }

        /*===================================================================
			   在接收缓存中的冗余数据数
		 =====================================================================*/
        /// <summary>
        /// 在接收缓存中的冗余数据数
        /// </summary>
        public uint CountInRecieveCache
        {
            get { return _CountInRecieveCache; }
            set { _CountInRecieveCache = value; }
        }

        /*===================================================================
			   重发次数
		 =====================================================================*/
        /// <summary>
        /// 重发次数
        /// </summary>
        public ulong ResendCount
        {
            // A ulong counter with no increment helper. Callers read, add and write back, and two
            // threads doing that at once can lose an update because nothing here locks.
            get { return _ResendCount; }
            set { _ResendCount = value; }
        }

        /*===================================================================
			   已发送的数据报最大ID
		 =====================================================================*/
        /// <summary>
        /// 已发送的数据报最大ID
        /// </summary>
        public ulong MaxDatagramIDSended
        {
            // Plain assignment, so a smaller ID overwrites a larger one. The value only stays a
            // maximum if callers compare before setting, for example keeping 120 when 95 arrives.
            get { return _MaxDatagramIDSended; }
            set { _MaxDatagramIDSended = value; }
        }

        /*===================================================================
			   已接收的数据报最大ID
		 =====================================================================*/
        /// <summary>
        /// 已接收的数据报最大ID
        /// </summary>
        public ulong MaxDatagramIDReceived
        {
            // Same rule as MaxDatagramIDSended: the setter stores whatever it is given, with no
            // comparison against the current value.
            get { return _MaxDatagramIDReceived; }
            set { _MaxDatagramIDReceived = value; }
        }

        /*===================================================================
			   Ping的Delay
		 =====================================================================*/
        /// <summary>
        /// Ping的Delay(毫秒)
        /// </summary>
        public int PingDelayInMSecs
        {
            get { return _PingDelayInMSecs; }
            set { _PingDelayInMSecs = value; }
        }

        /*===================================================================
			   同步请求间隔请求
		 =====================================================================*/
        /// <summary>
        /// 同步请求间隔请求（毫秒）
        /// </summary>
        public int RequestFRSpanInMSecs
        {
            get { return _RequestFRSpanInMSecs; }
            set { _RequestFRSpanInMSecs = value; }
        }

        /*===================================================================
			   对方已收到的最大日志ID
		 =====================================================================*/
        /// <summary>
        /// 对方已收到的最大日志ID
        /// </summary>
        public ulong MaxDatagramIDReceivedOtherSide
        {
            // Set independently of MaxDatagramIDSended, and no check keeps it at or below that
            // value.
            get { return _MaxDatagramIDReceivedOtherSide; }
            set { _MaxDatagramIDReceivedOtherSide = value; }
        }

        /*===================================================================
			   对方重发个数
		 =====================================================================*/
        /// <summary>
        /// 对方重发个数
        /// </summary>
        public ulong ResendCountOtherSide
        {
            get { return _ResendCountOtherSide; }
            set { _ResendCountOtherSide = value; }
        }

        /*===================================================================
			   对方缓存中冗余个数
		 =====================================================================*/
        /// <summary>
        /// 对方缓存中冗余个数
        /// </summary>
        public uint CountInRecieveCacheOtherSide
        {
            // Same unsigned type as CountInRecieveCache, so local and other-side values can be
            // subtracted directly. A larger second operand would wrap in unchecked code.
            get { return _CountInRecieveCacheOtherSide; }
            set { _CountInRecieveCacheOtherSide = value; }
        }

        /*===================================================================
			   PMTU
		 =====================================================================*/
        /// <summary>
        /// PMTU
        /// </summary>
        public ushort PMTU
        {
            // Zero after the parameterless constructor. Any code that sizes datagrams from this
            // value must set it first.
            get { return _PMTU; }
            set { _PMTU = value; }
        }

        /*===================================================================
			   PingCount
		 =====================================================================*/
        /// <summary>
        /// PingCount
        /// </summary>
        public ulong PingCount
        {
            // The ulong type is what keeps this count non-negative; the setter itself does no
            // checking.
            get { return _pingCount; }
            set { _pingCount = value; }
        }


        /*===================================================================
			   PingReceivedCount
		 =====================================================================*/
        /// <summary>
        /// pingReceivedCount
        /// </summary>
        public ulong PingReceivedCount
        {
            get { return _pingReceivedCount; }
            set { _pingReceivedCount = value; }
        }

        /*===================================================================
			   PingAckCount
		 =====================================================================*/
        /// <summary>
        /// pingAckCount
        /// </summary>
        public ulong PingAckCount
        {
            // The property order here differs from the constructor, where the ack count comes
            // before the received count. Map values by name, not by position.
            get { return _pingAckCount; }
            set { _pingAckCount = value; }
        }

        /*===================================================================
			   收到的被动连接数
		 =====================================================================*/
        /// <summary>
        /// 收到的被动连接数
        /// </summary>
        public int PassiveLinksReceived
        {
            // Starts at 0 and is reachable only through this setter, because it is not part of the
            // full constructor.
            get { return _PassiveLinksReceived; }
            set { _PassiveLinksReceived = value; }
        }

        /*===================================================================
			   主动创建的连接数
		 =====================================================================*/
        /// <summary>
        /// 主动创建的连接数
        /// </summary>
        public int ActiveCreatedLinks
        {
            // Like PassiveLinksReceived, it starts at 0 after either constructor. The two counts
            // are stored separately, with no total kept.
            get { return _ActiveCreatedLinks; }
            set { _ActiveCreatedLinks = value; }
        }

        /*===================================================================
			   连接是否可用
		 =====================================================================*/
        /// <summary>
        /// 连接是否可用
        /// </summary>
        public bool ConnectedForUsing
        {
            // Reads false after either constructor, so a freshly built state reports the
            // connection as not usable until this setter runs.
            get { return _ConnectedForUsing; }
            set { _ConnectedForUsing = value; }
        }

        /*===================================================================
			   接收窗口
		 =====================================================================*/
        /// <summary>
        /// 接收窗口
        /// </summary>
        public int Rw
        {
            // Zero after either constructor, and no relation to Sw or SlideWindowSize is enforced.
            get { return _Rw; }
            set { _Rw = value; }
        }

        /*===================================================================
			   发送窗口
		 =====================================================================*/
        /// <summary>
        /// 发送窗口
        /// </summary>
        public int Sw
        {
            // Zero after either constructor. The setter accepts negative values as readily as
            // positive ones.
            get { return _Sw; }
            set { _Sw = value; }
        }

        /*===================================================================
			   本方公网标记
		 =====================================================================*/
        /// <summary>
        /// 本方公网标记
        /// </summary>
        public int LocalPublicTag
        {
            // The int tags default to 0 after either constructor, so a zero tag cannot be told
            // apart from one that was never assigned.
            get { return _LocalPublicTag; }
            set { _LocalPublicTag = value; }
        }

        /*===================================================================
			   本方保留标记
		 =====================================================================*/
        /// <summary>
        /// 本方保留标记
        /// </summary>
        public int LocalReservedTag
        {
            get { return _LocalReservedTag; }
            set { _LocalReservedTag = value; }
        }

        /*===================================================================
			   对方随机公网标记
		 =====================================================================*/
        /// <summary>
        /// 对方随机公网标记
        /// </summary>
        public int RemoteRandomPublicTag
        {
            // The remote tags are plain storage. Nothing here generates, compares or checks them
            // against the local tags.
            get { return _RemoteRandomPublicTag; }
            set { _RemoteRandomPublicTag = value; }
        }

        /*===================================================================
			   对方随机保留标记
		 =====================================================================*/
        /// <summary>
        /// 对方随机保留标记
        /// </summary>
        public int RemoteRandomReservedTag
        {
            // Last of the nine fields left out of the full constructor, so it must be set here if
            // an instance needs it.
            get { return _RemoteRandomReservedTag; }
            set { _RemoteRandomReservedTag = value; }
        }
		#endregion
	}
}
