/*
 * Carries a list of user IDs, described as online friends, as a message payload; the list is
 * stored by reference, so later changes to the passed list show through UserList.
 */
using System.Collections.Generic;

namespace ESPlus.Application.Contacts
{
    /// <summary>
    /// 转发的好友列表协议
    /// </summary>
    public class ResContactsContract
    {
        /// <summary>
        /// 在线的好友LIST
        /// </summary>
        private List<string> onlineFriendsList; 

        public List<string> UserList
        {
            get { return onlineFriendsList; }
            set { onlineFriendsList = value; }
        }
        
        /// <summary>
        /// Leaves UserList null until it is set.
        /// </summary>
        public ResContactsContract() { }
        public ResContactsContract(List<string> users)
        {
            this.onlineFriendsList = users; 
        }
        
    }
}
