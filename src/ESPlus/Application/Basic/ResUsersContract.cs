/*
 * Carries a list of user names: the constructor keeps the caller's list reference rather than
 * copying it, and the parameterless constructor leaves it null.
 */
using System.Collections.Generic;

namespace ESPlus.Application.Basic
{
	public class ResUsersContract
	{
		#region 私有字段
		List<string> userList;
		public List<string> UserList
		{
			get { return userList; }
			set { userList = value; }
		}
		#endregion 私有字段

		#region 构造函数
		public ResUsersContract()
		{
        }
        public ResUsersContract(List<string> users)            
        {
            this.userList = users;
        }
        #endregion 构造函数
    }
}
