/*
 * Holds a friend's user ID together with a connected flag, as a plain data object with read-write
 * properties and two constructors.
 */
using ESBasic;

namespace ESPlus.Application.Friends
{
    public class FriendNotifyContract
    {
        private string friendUserID;
        public string FriendUserID
        {
            get { return friendUserID; }
            set { friendUserID = value; }
        }

        private bool connected;
        public bool Connected
        {
            get { return connected; }
            set { connected = value; }
        }

        /// <summary>
        /// Leaves FriendUserID null and Connected false until the properties are set.
        /// </summary>
        public FriendNotifyContract()
        {
        }
        public FriendNotifyContract(string friendID, bool _connected)
        {
            this.friendUserID = friendID;
            this.connected = _connected;
        }
    }
}
