/*
 * Adds nothing to the full logon response: both constructors forward unchanged to the base, so the
 * group argument ends up in GroupRelationEnabled.
 */
namespace ESPlus.Application.Basic
{
	public class ResLogonContract:LogonFullResponse
	{
		#region 构造函数
		public ResLogonContract()
            : base()            
		{            
        }
        public ResLogonContract(LogonResult result, string failureCause,bool P2P,bool group,bool useAsP2PServer)
            : base(result, failureCause,P2P,group,useAsP2PServer)            
        {
        }
        #endregion 构造函数


    }
}
