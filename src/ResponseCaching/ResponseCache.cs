/*
 * Caches replies to remote calls under a key built from the remote ID and the RPC call ID, and
 * records the callbacks waiting on them. RegisterCallback makes sure an entry exists and stores
 * the callback, PushResponse fills or creates the entry, and PickupResponse reads it back without
 * removing it.
 */
using System;
using ESBasic.ObjectManagement.Managers;
using ESBasic;
using nnrkJNHaE9oifhl0EhR;
using ESBasic.Threading.Engines;
using pmE3KcxiVonwVdQ5NUn;
using CacheEntries;
using Requests;
using J025iCrOFkTcvxp03p;
using GbE7sRHNS6KNhLpVlcF;


namespace ResponseCaching
{
    sealed class ResponseCache : GHpci1HthaNbIeVYlda, IDisposable, IEngineActor
    {
        /// <summary>
        /// Callbacks waiting for a reply, keyed by GetKey.
        /// </summary>
        private SafeDictionary<string, CallbackGroup> waitForResponseActionDic;
        /// <summary>
        /// Cached replies keyed by GetKey; an entry may hold a null reply until PushResponse fills
        /// it.
        /// </summary>
        private SafeDictionary<string, CacheEntry> response_callbackDic;
        private object engineSender;

        private int responseTTL;
        private int timeoutSec;
        private object actorEngine;

        public int ResponseTTL
        {
            get
            {
                return this.responseTTL;
            }
        }
        public int TimeoutSec
        {
            get
            {
                return this.timeoutSec;
            }
        }

        public void RaiseSessionEvent(EngineSender sender)
        {
            this.engineSender = sender;
        }

        public ResponseCache(int responseTTL, int timeout)
        {
            this.waitForResponseActionDic =  new SafeDictionary<string, CallbackGroup>();
            this.response_callbackDic = new SafeDictionary<string,CacheEntry>();

            this.responseTTL = responseTTL;
            this.timeoutSec = timeout;
        }

        public void RegisterCallback(int remoteID, int rpcCallID, ReplyContext action, object node)
        {
            string key = this.GetKey(remoteID, rpcCallID);

            // With no entry yet, an empty one stamped now is added, so a later PushResponse for
            // the same IDs updates it instead of adding another.
            CacheEntry r = this.response_callbackDic.GetDicValue(key);
            if (r == null)
            {
                r = new CacheEntry(key, null, DateTime.Now);
                this.response_callbackDic.Add(key, r);
            }

            CallbackGroup callbackInfo = new CallbackGroup(action, node);
            this.waitForResponseActionDic.Add(key, callbackInfo);
        }

        private string GetKey(int remoteID, int rpcCallID)
        {
            // Example: remote 7 and call 42 give "7-42"; the dash keeps pairs such as 1/23 and
            // 12/3 apart, since both would otherwise read "123".
            return remoteID.ToString() + "-" + rpcCallID.ToString();
        }

        public void PushResponse(ChannelMessage response)
        {
            string key = this.GetKey(response.RequestRemotingID, response.RpcCallID);

            // An existing entry keeps its original timestamp; only its reply is replaced.
            CacheEntry r = this.response_callbackDic.GetDicValue(key);
            if (r == null)
            {
                r = new CacheEntry(key, response, DateTime.Now);
                this.response_callbackDic.Add(key, r);
            }
            else
            {
                r.WriteResponse(response);
            }
        }

        /// <summary>
        /// Returns null both when no entry exists and when one was registered but has no reply yet;
        /// the entry stays in the cache either way.
        /// </summary>
        public ChannelMessage PickupResponse(int remoteID, int rpcCallID)
        {
            string key = this.GetKey(remoteID, rpcCallID);
            CacheEntry r = this.response_callbackDic.GetDicValue(key);
            if (r == null)
            {
                return null;
            }

            ChannelMessage response = r.ReadResponse();

            return response;
        }

        public void Dispose()
        {
        }

        public bool EngineAction()
        {
            return true;
        }
    }
}
