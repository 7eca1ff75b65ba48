using System;
using System.Collections.Generic;
using ESBasic;
using ESBasic.ObjectManagement.Managers;
using ESBasic.Threading.Engines;
using mReuEjgEPWDP1g5mtD;

namespace App.Networking.Management
{
    /// <summary>
    /// 后台线程观察者：关闭超时连接。
    /// </summary>
    internal sealed class ConnectionTimeoutDetector:BaseCycleEngine
    {
         
        private IObjectManager<System.Net.IPEndPoint,ContextKey> connectionManager;
        /// <summary>
        /// 连接数量变化时触发。
        /// </summary>
        public event CbSimpleInt ConnectionCountChanged;
        /// <summary>
        /// 长时间没有发送任何数据的连接。
        /// </summary>
        public event CbGeneric<ContextKey> ConnectionTimedOut;

        public ConnectionTimeoutDetector()
        {
            this.connectionManager = new ObjectManager<System.Net.IPEndPoint, ContextKey>();
            this.timeout = 0;

            this.ConnectionCountChanged += DoNothing;
            this.ConnectionTimedOut += DoNothingT;
        }

        private int timeout;
        /// <summary>
        /// 超时时间（秒）。
        /// </summary>
        public int GetTimeoutSeconds()
        {
            return timeout;
        }

        public void SetTimeoutSeconds(int value)
        {
            timeout = value;
        }

        public void StartDetection()
        {
            if (this.timeout > 0)//如果不启用超时检测，则不生成任何线程。
            {
                this.DetectSpanInSecs = 1;//检测间隔为1秒
                base.Start();
            }
        }

        protected override bool DoDetect()
        {
            this.DetectOvertimeConnections();
            return true;
        }

        /// <summary>
        /// 删除超时连接。
        /// </summary>
        private void DetectOvertimeConnections()
        {
            IList<ContextKey> list = new List<ContextKey>();
            DateTime now = DateTime.Now;
            foreach (ContextKey session in this.connectionManager.GetAll())
            {
                ContextKey uc = session;
                if (!uc.FirstMessageReceived)//从未发送过任何消息的连接
                {
                    TimeSpan span = now - uc.CreateTime;
                    if (span.TotalSeconds >= this.timeout)//超时
                    {
                        list.Add(uc);//需要移除
                    }
                }
            }

            foreach (ContextKey session in list)
            {
                ContextKey uc = session;
                this.ConnectionTimedOut(uc);
            }
        }

        /// <summary>
        /// 添加为维护对象。
        /// </summary>
        /// <param name="session"></param>
        public void AddConnection(ContextKey session)
        {
            this.connectionManager.Add(session.UserAddress, session);
            this.ConnectionCountChanged(this.GetConnectionCount());
        }

        /// <summary>
        /// 返回在线连接列表，用户名就是IPEndPoint
        /// </summary>
        public IList<System.Net.IPEndPoint> GetConnections()
        {
            return this.connectionManager.GetKeyList();
        }

        /// <summary>
        /// 关闭并移除所有连接
        /// </summary>
        public void CloseAllConnections()
        {
            foreach (ContextKey session in this.connectionManager.GetAll())
            {
                session.NetStream.Close();
                session.NetStream.Dispose(); 
            }
            this.connectionManager.Clear();
            this.ConnectionCountChanged(this.GetConnectionCount());
        }

        /// <summary>
        /// 移除指定连接。
        /// </summary>
        /// <param name="address"></param>
        public void RemoveConnection(System.Net.IPEndPoint address)
        {
            this.connectionManager.Remove(address);
            this.ConnectionCountChanged(this.GetConnectionCount());
        }

        /// <summary>
        /// 当前维护的连接数。
        /// </summary>
        public int GetConnectionCount()
        {
            return this.connectionManager .Count;
        }

        public ContextKey GetConnection(System.Net.IPEndPoint address)
        {
            return this.connectionManager.Get(address);
        }

        private static void DoNothing(int count)
        {
        }

        private static void DoNothingT(ContextKey uc)
        {
           
        }
    }
}
