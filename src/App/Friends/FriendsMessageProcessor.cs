/*
 * Message processor for the friends feature, derived from MessageProcessorBase; it accepts every
 * message type, and its getters and ProcessMessage return null.
 */
using ESPlus.Application.Friends;
using ESBasic;


namespace App.Friends
{
    class FriendsMessageProcessor : MessageProcessorBase
    {
        #region MessageProcessorBase 成员

        public FriendsMessageTypeRoom GetMessageTypeRoom()
        {
            return null;
        }

        public void SetMessageTypeRoom(FriendsMessageTypeRoom typeRoom)
        {
        }

        public void SetStatusInfo(Timing.ChannelStatusInfo statusInfo)
        {
        }

        public void HandleFriendRequest(FriendRequest request)
        {
        }

        public bool CanProcess(int messageType)
        {
            // Returns true whatever the messageType, so no message type is refused.
            return true;
        }

        public Requests.ChannelMessage ProcessMessage(Requests.ChannelMessage message)
        {
            return null;
        }

        #endregion
    }
}
