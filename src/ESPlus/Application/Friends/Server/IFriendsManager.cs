using System.Collections.Generic;

namespace ESPlus.Application.Friends.Server
{
    /// <summary>
    /// 好友管理器
    /// </summary>
    public interface IFriendsManager
    {
        /// <summary>
        /// 获取用户的好友ID列表
        /// </summary>
        List<string> GetFriendsList(string userID, string tag);
    }
}
