/*
 * Holds two integers, Num1 and Num2, which the two-argument constructor sets together or the
 * properties set one at a time; both default to zero.
 */
namespace ESPlus.Application.Basic
{
	public class NotifyContract
	{
		#region 私有字段
		int num1;
		public int Num1
		{
			get { return num1; }
			set { num1 = value; }
		}

		int num2;
		public int Num2
		{
			get { return num2; }
			set { num2 = value; }
		}

		#endregion 私有字段

		#region 构造函数
		public NotifyContract()
		{
        }
        public NotifyContract(int n1, int n2)
        {
			this.num1 = n1;
			this.num2 = n2;
		}
        #endregion 构造函数
    }
}
