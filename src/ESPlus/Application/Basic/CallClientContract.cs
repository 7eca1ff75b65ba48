/*
 * Carries a single integer instance ID: the parameterless constructor leaves it at zero, and the
 * other constructor sets it directly.
 */
namespace ESPlus.Application.Basic
{
	/// <summary>
	/// CallClientContract 的摘要说明
	/// </summary>
	public class CallClientContract
	{
		#region 私有字段
		int instanceID;
		public int InstanceID
		{
			get { return instanceID; }
			set { instanceID = value; }
		}
		#endregion 私有字段

		#region 构造函数
		public CallClientContract()
		{
		}
        public CallClientContract(int id)
		{
			this.instanceID = id;
		}
		#endregion 构造函数
	}
}
