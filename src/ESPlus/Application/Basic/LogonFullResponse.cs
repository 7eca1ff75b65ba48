/*
 * Extends the logon response with three flags (P2P enabled, group relation enabled and use as P2P
 * server), each settable by constructor or property.
 */
namespace ESPlus.Application.Basic
{
    public class LogonFullResponse : LogonResponse
    {
        #region 构造函数
        public LogonFullResponse()
            : base()
        {
        }

        /// <summary>
        /// Passes the result and failure cause to the base class, then stores the flags; note that
        /// the group flag comes before the server flag in the argument order.
        /// </summary>
        public LogonFullResponse(LogonResult result, string _failureCause,bool _P2P,bool _groupRelationEnabled,bool _useAsP2PServer)
            : base(result, _failureCause)
        {
            this.p2pEnabled = _P2P;
            this.groupRelationEnabled = _groupRelationEnabled;
            this.useAsP2PServer = _useAsP2PServer;
        }
        #endregion 构造函数

        private bool p2pEnabled;
        public bool P2PEnabled
        {
            get { return p2pEnabled; }
            set { p2pEnabled = value; }
        }

        private bool useAsP2PServer;
        public bool UseAsP2PServer
        {
            get { return useAsP2PServer; }
            set { useAsP2PServer = value; }
        }

        private bool groupRelationEnabled;
        public bool GroupRelationEnabled
        {
            get { return groupRelationEnabled; }
            set { groupRelationEnabled = value; }
        }

    }
}
