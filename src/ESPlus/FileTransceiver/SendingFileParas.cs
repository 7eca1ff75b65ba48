/*
 * Carries the two tuning values for sending a file: the size of each package and the delay in
 * milliseconds between sends.
 */
using ESBasic;

namespace ESPlus.FileTransceiver
{
    public class SendingFileParas
    {
        public SendingFileParas()
        {
        }

        public SendingFileParas(int packageSize, int sendSpanInMSecs)
        {
            this.FilePackageSize = packageSize;
            this.SendingSpanInMSecs = sendSpanInMSecs;
        }

        #region Property
        public int SendingSpanInMSecs { get; set; }
        public int FilePackageSize { get; set; }
        #endregion
    }
}
