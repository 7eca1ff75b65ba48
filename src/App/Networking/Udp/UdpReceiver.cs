using System;
using System.Collections.Generic;
using ESBasic.Collections;
using ESFramework.Engine.Udp.EnhancedP2P;
using aSw44Fy4EoYvZ0qDDoh;
using e;
using f;
using j;
using k;

namespace App.Networking.Udp
{
    /// <summary>
    /// 接收端：缓存收到的数据包，组装完整消息，并向发送端报告空缺的数据包。
    /// </summary>
    internal class UdpReceiver
    {
        private static int defaultCapacity = 500;

        private IUdpSender sender;
        private ReceivingCircleBuffer<UdpPacket> buffer;
        private int minCacheSize = 0;
        /// <summary>
        /// 最近一条组装完成的消息的最后一个包ID。
        /// </summary>
        private ulong lastCompletedID = 0;
        /// <summary>
        /// 累积收到多少个包后报告一次空缺。
        /// </summary>
        private int windowSize = 80;
        private int ackCounter = 0;
        private int adjustCounter = 0;
        /// <summary>
        /// 已报告的空缺ID记录。
        /// </summary>
        private SortedArray<ulong> lossRecords = new SortedArray<ulong>();
        private int lossCount = 0;
        private int singleLossCounter = 0;
        private ulong lastSingleLossID = 0;
        private bool ascendingTurn = true;
        private IRateController rateController = null;

        public UdpReceiver(IUdpSender sender, int _minCacheSize)
        {
            this.sender = sender;
            this.minCacheSize = _minCacheSize;
            this.Reset();
        }

        /// <summary>
        /// 重置接收缓存。
        /// </summary>
        public void Reset()
        {
            this.lastCompletedID = 0;
            int capacity = defaultCapacity < this.minCacheSize ? this.minCacheSize : defaultCapacity;
            this.buffer = new ReceivingCircleBuffer<UdpPacket>(capacity, 1);
        }

        /// <summary>
        /// 缓存的容量。
        /// </summary>
        public long GetCapacity()
        {
            return this.buffer.Capacity;
        }

        /// <summary>
        /// 加入数据包，返回队头是否已有数据。
        /// </summary>
        public bool AddPacket(UdpPacket packet)
        {
            this.buffer.Add(packet.GetDatagramID(), packet);
            return this.buffer.PeekHead() != null;
        }

        /// <summary>
        /// 从队头取出一条完整的消息，消息尚不完整时返回null。
        /// </summary>
        public byte[] ReceiveMessage()
        {
            UdpPacket head = this.buffer.PeekHead();
            if (head == null)
            {
                return null;
            }

            if (head.GetPacketType() == PacketType.Single)//单包消息
            {
                this.buffer.PopHead();
                return head.GetData();
            }

            if (head.GetPacketType() != PacketType.FirstFragment)
            {
                string error = string.Format(LiteralDecoder.Decode("RABhAHQAYQBGAHIAYQBnAG0AZQBuAHQAVAB5AHAAZQAgAGkAcwAgAFcAcgBvAG4AZwAgACEAIABEAGEAdABhAGcAcgBhAG0ASQBEADoAewAwAH0AIAAsAEQAYQB0AGEARgByAGEAZwBtAGUAbgB0AFQAeQBwAGUAOgB7ADEAfQAgACwAQwBvAHUAbgB0AEkAbgBDAGEAYwBoAGUAOgB7ADIAfQA="), head.GetDatagramID(), (int)head.GetPacketType(), this.buffer.Count);
                throw new PacketFormatException(error);
            }

            bool completed = false;
            int totalLength = head.GetLength();
            uint fragmentCount = 2;
            UdpPacket fragment = this.buffer.Peek(this.buffer.HeadID + fragmentCount - 1);
            while (fragment != null)
            {
                totalLength += fragment.GetLength();
                if (fragment.GetPacketType() == PacketType.LastFragment)//最后一个分片
                {
                    completed = true;
                    break;
                }
                fragmentCount++;
                fragment = this.buffer.Peek(this.buffer.HeadID + fragmentCount - 1);
            }

            if (!completed)
            {
                return null;
            }

            byte[] message = new byte[totalLength];
            int offset = 0;
            for (uint i = 0; i < fragmentCount; i++)
            {
                fragment = this.buffer.PopHead();
                Buffer.BlockCopy(fragment.GetBuffer(), fragment.GetOffset(), message, offset, fragment.GetLength());
                offset += fragment.GetLength();
            }
            this.lastCompletedID = this.buffer.HeadID - 1;
            return message;
        }

        /// <summary>
        /// 当前缓存中已经收到的数据的数量。
        /// </summary>
        public uint GetCount()
        {
            return this.buffer.Count;
        }

        /// <summary>
        /// 缓存中最大的ID。
        /// </summary>
        public ulong GetMaxId()
        {
            return this.buffer.MaxID;
        }

        public int GetWindowSize()
        {
            return this.windowSize;
        }

        /// <summary>
        /// 根据新收到的包数，向发送端报告空缺的数据包ID。
        /// </summary>
        /// <param name="receivedCount"></param>
        public void RequestRetransmission(int receivedCount)
        {
            ulong startID, maxID;
            List<ulong> vacancies = this.buffer.GetVacancyIDs(50, out startID, out maxID);
            if (vacancies.Count == 1)
            {
                if (vacancies[0] == this.lastSingleLossID)
                {
                    this.singleLossCounter += receivedCount;
                    if (this.singleLossCounter >= 2000)
                    {
                        this.sender.SendExpectedVacancy(startID, maxID, vacancies.ToArray(), true);
                        this.singleLossCounter = 0;
                    }
                }
                else
                {
                    this.lastSingleLossID = vacancies[0];
                    this.singleLossCounter = 0;
                    this.sender.SendExpectedVacancy(startID, maxID, vacancies.ToArray(), true);
                }
                return;
            }

            this.adjustCounter += receivedCount;
            this.ackCounter += receivedCount;
            if (this.ackCounter >= this.windowSize)
            {
                if (this.ascendingTurn)
                {
                    this.sender.SendExpectedVacancy(startID, maxID, vacancies.ToArray(), true);
                    this.lossRecords.Add(vacancies);
                    this.lossCount += vacancies.Count;
                    this.ackCounter = 0;
                }
                else
                {
                    List<ulong> descending = this.buffer.GetDescendingVacancyIDs(50, out startID, out maxID);
                    if (descending.Count > 0)
                    {
                        this.sender.SendExpectedVacancy(startID, maxID, descending.ToArray(), false);
                    }
                }
                this.ascendingTurn = !this.ascendingTurn;
            }

            if (this.adjustCounter >= 2000)
            {
                this.AdjustWindowSize();
                this.adjustCounter = 0;
                this.lossCount = 0;
                this.lossRecords.Clear();
            }
        }

        /// <summary>
        /// 根据丢包情况调整报告窗口的大小。
        /// </summary>
        private void AdjustWindowSize()
        {
            if (this.lossRecords.Count > 1)
            {
                int minSize = 10;
                int maxSize = 1000;
                if (this.rateController != null)
                {
                    if (this.rateController.H6V1epBXA() < IUdpSender.ov3oGarp9)
                    {
                        minSize = 40;
                    }
                    if (this.rateController.H6V1epBXA() > IUdpSender.ov3oGarp9 * 3)
                    {
                        maxSize = 100;
                    }
                }

                float factor = this.lossCount / (float)(this.lossRecords.Count * 2.5);
                if (factor < 0.9)
                {
                    factor = 0.9f;
                }
                if (factor > 1.2)
                {
                    factor = 1.2f;
                }

                this.windowSize = (int)(factor * this.windowSize);
                if (this.windowSize > maxSize)
                {
                    this.windowSize = maxSize;
                }
                if (this.windowSize < minSize)
                {
                    this.windowSize = minSize;
                }
            }
        }

        public void SetRateController(IRateController controller)
        {
            this.rateController = controller;
        }
    }
}
