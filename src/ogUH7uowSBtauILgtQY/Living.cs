using System.Runtime.InteropServices;

namespace ogUH7uowSBtauILgtQY
{
    internal class Living
    {

        /// <summary>
        /// 打开智能授权卡。根据应用ID和密钥，获得一个句柄，以后对该卡的调用需要该句柄。同一时间，相同ID组合的授权卡不能被打开，需要正确关闭。
        /// </summary>
        /// <param name="appId">应用ID。</param>
        /// <param name="key">密钥区。</param>
        /// <param name="handle">返回一个句柄。以后该卡的调用需要该句柄。您需要保存该句柄。</param>
        /// <returns>返回0成功，非0失败，参见状态码。</returns>
        [DllImport("living1.dll", EntryPoint = "LIV_open")]
        internal static extern int Open(int appId, int key, ref int handle);

        /// <summary>
        /// 关闭智能授权卡。
        /// </summary>
        /// <param name="handle">句柄，由Open()返回。</param>
        /// <returns>返回0成功，非0失败，参见状态码。</returns>
        [DllImport("living1.dll", EntryPoint = "LIV_close")]
        internal static extern int Close(int handle);

        /// <summary>
        /// 进行密钥认证。
        /// </summary>
        /// <param name="handle">句柄，由Open()返回。</param>
        /// <param name="key">密钥区。</param>
        /// <param name="binData">认证数据。</param>
        /// <returns>返回0成功，非0失败，参见状态码。</returns>
        [DllImport("living1.dll", EntryPoint = "LIV_passwd")]
        internal static extern int CheckPassword(int handle, int key, byte[] binData);

        /// <summary>
        /// 读取当前应用程序空间数据。
        /// </summary>
        /// <param name="handle">句柄，由Open()返回。</param>
        /// <param name="addr">待读取数据的位置。</param>
        /// <param name="binData">待读取数据将存入该BYTE数组空间。</param>
        /// <returns>返回0成功，非0失败，参见状态码。</returns>
        [DllImport("living1.dll", EntryPoint = "LIV_read")]
        internal static extern int Read(int handle, int addr, byte[] binData);

        /// <summary>
        /// 写入当前应用程序空间。
        /// </summary>
        /// <param name="handle">句柄，由Open()返回。</param>
        /// <param name="addr">待写入数据的位置。</param>
        /// <param name="binData">用户需要写入卡内应用程序空间的数据。</param>
        /// <returns>返回0成功，非0失败，参见状态码。</returns>
        [DllImport("living1.dll", EntryPoint = "LIV_write")]
        internal static extern int Write(int handle, int addr, byte[] binData);

        /// <summary>
        /// 使用授权卡内部密钥，对输入的信息进行加密。
        /// </summary>
        /// <param name="handle">句柄，由Open()返回。</param>
        /// <param name="binIn">待加密数据。</param>
        /// <param name="binOut">密文。</param>
        /// <returns>返回0成功，非0失败，参见状态码。</returns>
        [DllImport("living1.dll", EntryPoint = "LIV_encrypt")]
        internal static extern int Encrypt(int handle, byte[] binIn, byte[] binOut);

        /// <summary>
        /// 使用授权卡内部密钥，对输入的信息进行解密。
        /// </summary>
        /// <param name="handle">句柄，由Open()返回。</param>
        /// <param name="binIn">待解密数据。</param>
        /// <param name="binOut">明文。</param>
        /// <returns>返回0成功，非0失败，参见状态码。</returns>
        [DllImport("living1.dll", EntryPoint = "LIV_decrypt")]
        internal static extern int Decrypt(int handle, byte[] binIn, byte[] binOut);

        /// <summary>
        /// 命令授权卡设置密钥区的密钥。
        /// </summary>
        /// <param name="handle">句柄，由Open()返回。</param>
        /// <param name="key">应用密钥区。</param>
        /// <param name="binKey">子密钥数据。</param>
        /// <param name="w_or_e">是否写入EEPROM。</param>
        /// <returns>返回0成功，非0失败，参见状态码。</returns>
        [DllImport("living1.dll", EntryPoint = "LIV_set_passwd")]
        internal static extern int SetPassword(int handle, int key, byte[] binKey, int w_or_e);

        /// <summary>
        /// 命令授权卡修改密钥区的密钥。
        /// </summary>
        /// <param name="handle">句柄，由Open()返回。</param>
        /// <param name="key">密钥区。</param>
        /// <param name="oldKey">旧密钥。</param>
        /// <param name="newKey">新密钥。</param>
        /// <returns>返回0成功，非0失败，参见状态码。</returns>
        [DllImport("living1.dll", EntryPoint = "LIV_change_passwd")]
        internal static extern int ChangePassword(int handle, int key, byte[] oldKey, byte[] newKey);

        /// <summary>
        /// 获取授权卡的硬件信息。
        /// </summary>
        /// <param name="handle">句柄，由Open()返回。</param>
        /// <param name="hi">硬件信息。</param>
        /// <returns>返回0成功，非0失败，参见状态码。</returns>
        [DllImport("living1.dll", EntryPoint = "LIV_get_hardware_info")]
        internal static extern int GetHardwareInfo(int handle, ref HardwareInfo hi);

        /// <summary>
        /// 获取应用程序的软件描述信息。
        /// </summary>
        /// <param name="si">软件信息。</param>
        /// <returns>返回0成功，非0失败，参见状态码。</returns>
        [DllImport("living1.dll", EntryPoint = "LIV_get_software_info")]
        internal static extern int GetSoftwareInfo(ref SoftwareInfo si);

        /// <summary>
        /// 对数据区计算HMAC值。
        /// </summary>
        /// <param name="handle">句柄，由Open()返回。</param>
        /// <param name="binData">待计算数据区。</param>
        /// <param name="tick">计数因子。用于防止攻击。</param>
        /// <param name="binHmac">消息验证值。</param>
        /// <returns>返回0成功，非0失败，参见状态码。</returns>
        [DllImport("living1.dll", EntryPoint = "LIV_hmac")]
        internal static extern int ComputeHmac(int handle, byte[] binData, int tick, byte[] binHmac);

        /// <summary>
        /// 使用软件计算HMAC值。
        /// </summary>
        /// <param name="key">来自授权卡的密钥，或者自行提供的密钥。</param>
        /// <param name="tick">计数因子。用于防止攻击。</param>
        /// <param name="binData">待计算数据区。</param>
        /// <param name="binHmac">消息验证值。</param>
        /// <returns>返回0成功，非0失败，参见状态码。</returns>
        [DllImport("living1.dll", EntryPoint = "LIV_hmac_software")]
        internal static extern int ComputeHmacSoftware(byte[] key, int tick, byte[] binData, byte[] binHmac);

        /// <summary>
        /// 更新授权卡程序，以解决软件缺陷。必须确保更新授权卡的程序是正确的（否则，授权卡将被闲置）。
        /// </summary>
        /// <param name="handle">句柄，由Open()返回。</param>
        /// <param name="b_binData">授权的程序代码。</param>
        /// <returns>返回0成功，非0失败，参见状态码。</returns>
        [DllImport("living1.dll", EntryPoint = "LIV_update")]
        internal static extern int Update(int handle, byte[] b_binData);

        /// <summary>
        /// 设置密钥区的密钥。
        /// </summary>
        /// <param name="handle">句柄，由Open()返回。</param>
        /// <param name="key">应用密钥区。</param>
        /// <param name="binKey">待设置的密钥。</param>
        /// <returns>返回0成功，非0失败，参见状态码。</returns>
        [DllImport("living1.dll", EntryPoint = "LIV_set_key")]
        internal static extern int SetKey(int handle, int key, byte[] binKey);

    }
}
