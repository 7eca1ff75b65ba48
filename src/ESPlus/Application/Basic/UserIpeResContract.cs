/*
 * Holds an IP string and a port number; the parameterless constructor leaves the IP null and the
 * port zero until they are set.
 */
namespace ESPlus.Application.Basic
{
	/// <summary>
	/// UserIpeResContract 的摘要说明。 
	/// </summary>
	public class UserIpeResContract
	{
		string ip;
		public string IP
		{
			get { return ip; }
			set { ip = value; }
		}

		int port;
		public int Port
		{
			get { return port; }
			set { port = value; }
		}

		#region 构造函数
		public UserIpeResContract()
		{
		}
        public UserIpeResContract(string theIP, int thePort)
		{
			this.ip = theIP;
			this.port = thePort;
		}
		#endregion 构造函数
	}
}
