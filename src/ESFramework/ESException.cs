using System;

namespace ESFramework
{
    public enum ExceptionType
    {
        /// <summary>
        /// 从Socket读数据失败（流已结束）
        /// </summary>
        ReadSocketFailure
    }

    [Serializable]
    public class ESException : Exception
    {
        private ExceptionType exceptionType;

        public ESException(ExceptionType type)
            : base(type.ToString())
        {
            this.exceptionType = type;
        }

        public ExceptionType ExceptionType
        {
            get { return this.exceptionType; }
        }
    }
}
