/*
 * Answers friend-list queries by treating every other online user as a friend: it copies the user
 * manager's online list and removes the requesting user. A user manager must be supplied through
 * the constructor or the UserManager setter before GetFriendsList is called.
 */
using System.Collections.Generic;
using ESFramework;
using ESFramework.Server.UserManagement;
using ESBasic;
using ESBasic.Loggers;
using ESPlus.Application.Friends;
using ESPlus.Application.Friends.Server;
using ESPlus.Application.Contacts;

namespace ESPlus.Application.Friends.Server
{
    /// <summary>
    /// 默认好友管理器
    /// </summary>
    public class DefaultFriendsManager : IFriendsManager
    {
        private IUserManager userManager;

        public DefaultFriendsManager()
        {
        }

        public DefaultFriendsManager(IUserManager userManager)
        {
            this.userManager = userManager;
        }

        public IUserManager UserManager
        {
            set { this.userManager = value; }
        }

        #region IFriendsManager 成员

        /// <summary>
        /// The tag argument is ignored. Example: online users [a, b, c] queried with userID b give
        /// [a, c].
        /// </summary>
        public List<string> GetFriendsList(string userID, string tag)
        {
            // Working on a copy keeps Remove from acting on the collection returned by the user
            // manager.
            List<string> friends = new List<string>(this.userManager.GetOnlineUserList());
            friends.Remove(userID);
            return friends;
        }

        
        #endregion
    }
}
