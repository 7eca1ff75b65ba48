/*
 * Identifies a client by its IP end point and the application server it came through, with a user
 * ID that only code in the same assembly can attach later. Equality, hashing and the string form
 * all rest on the end point alone. Two addresses with the same end point but different server or
 * user IDs therefore count as equal and land in the same dictionary slot.
 */
using System;
using System.Net;

namespace ESFramework.Core
{
    [Serializable]
    public class UserAddress : IEquatable<UserAddress>
    {
        private IPEndPoint ipe;
        private int serverId;
        private string userId;

        public UserAddress(IPEndPoint addr, int appServerID)
        {
            ipe = addr;
            serverId = appServerID;
        }

        internal void SetUserId(string value)
        {
            userId = value;
        }

        /// <summary>
        /// Changing Ipe while the object is a key in a hash-based collection changes its hash, so
        /// lookups no longer find it.
        /// </summary>
        public IPEndPoint Ipe
        {
            get { return ipe; }
            set { ipe = value; }
        }

        public int ServerID
        {
            get { return serverId; }
            set { serverId = value; }
        }

        public string UserID
        {
            get { return userId; }
        }

        public override bool Equals(object obj)
        {
            UserAddress other = obj as UserAddress;
            if (other == null)
            {
                return false;
            }

            return object.Equals(ipe, other.ipe);
        }

        public override int GetHashCode()
        {
            return ipe.GetHashCode();
        }

        public bool Equals(UserAddress other)
        {
            if (other == null)
            {
                return false;
            }

            return ipe.Equals(other.ipe);
        }

        public override string ToString()
        {
            return ipe.ToString();
        }
    }
}
