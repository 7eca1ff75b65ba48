/*
 * Friend-list provider that reports no friends: each call returns a new empty list whatever userID
 * and tag are, so callers may modify the result.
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
    public class EmptyFriendsManager : IFriendsManager
    {
        #region IFriendsManager 成员

        public List<string> GetFriendsList(string userID, string tag)
        {
            return new List<string>();
        }

        #endregion
    }
}
