/*
 * Wraps one online flag, which the parameterless constructor leaves false until the property is
 * set.
 */
namespace ESPlus.Application.Basic
{
	public class ResOnlineContract
	{
		#region 私有字段
		bool online;
		public bool Online
		{
			get { return online; }
			set { online = value; }
		}
		#endregion 私有字段

		#region 构造函数
		public ResOnlineContract()
		{
		}
        public ResOnlineContract(bool _online)
		{
			this.online = _online;
		}
		#endregion 构造函数
	}
}
