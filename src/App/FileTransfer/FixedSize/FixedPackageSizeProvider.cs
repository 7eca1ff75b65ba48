/*
 * Supplies file-sending parameters with a single package size for every device name. The size is
 * 2048 unless a constructor or SetPackageSize sets another.
 */
using ESPlus.FileTransceiver;
using o3hoLVLR1r4DHpHTFf9;

namespace App.FileTransfer.FixedSize
{
    internal class FixedPackageSizeProvider : FileParasProviderBase
    {
        int packageSize = 2048;
        /// <summary>
        /// FixedPackageSizeProvider's constructor
        /// </summary>
        public FixedPackageSizeProvider()
        {

        }

        public FixedPackageSizeProvider(int packageSize)
        {
            this.packageSize = packageSize;
        }

        public int PackageSize()
        {
            return this.packageSize;
        }

        public void SetPackageSize(int value)
        {
            this.packageSize = value;
        }


        #region FileParasProviderBase 成员


        public SendingFileParas GetSendingParas(string deviceName)
        {
            // The device name is ignored, so every transfer gets the current package size. A
            // change made through SetPackageSize affects only later calls.
            return new SendingFileParas(this.packageSize, 0);
        }

        #endregion
    }
}
