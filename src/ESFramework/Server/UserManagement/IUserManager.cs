using System.Collections.Generic;

namespace ESFramework.Server.UserManagement
{
    /// <summary>
    /// 用户管理器：由使用者提供。
    /// </summary>
    public interface IUserManager
    {
        /// <summary>
        /// 在线用户的ID列表
        /// </summary>
        List<string> GetOnlineUserList();
    }
}
