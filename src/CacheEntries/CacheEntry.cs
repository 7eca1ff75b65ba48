/*
 * Holds one cached ChannelMessage reply under a string key together with a DateTime stamp. The
 * constructor sets all three values, and the read/write methods and the Key property get or
 * replace each one without checks, so a null reply or key is stored as given.
 */
using System;
using Requests;

namespace CacheEntries
{
    class CacheEntry
    {
        private ChannelMessage response;
        private DateTime createdTime;
        private string key;

        public ChannelMessage ReadResponse()
        {
            return this.response;
        }

        public void WriteResponse(ChannelMessage value)
        {
            this.response = value;
        }

        /// <summary>
        /// Returns the stamp set by the constructor or by the latest WriteExpiry call.
        /// </summary>
        public DateTime ReadExpiry()
        {
            return this.createdTime;
        }

        public void WriteExpiry(DateTime value)
        {
            this.createdTime = value;
        }

        public string Key
        {
            get
            {
                return this.key;
            }
            set
            {
                this.key = value;
            }
        }

        public CacheEntry(string key, ChannelMessage response, DateTime createdTime)
        {
            this.key = key;
            this.response = response;
            this.createdTime = createdTime;
        }
    }
}
