using System;

namespace ESPlus.Application
{
    /// <summary>
    /// 回调：异常（成功时为null）、回复的数据、调用者的标记。
    /// </summary>
    public delegate void CallbackHandler(Exception ex, byte[] data, object tag);

    /// <summary>
    /// 结果回调：是否成功、调用者的标记。
    /// </summary>
    public delegate void ResultHandler(bool succeed, object tag);
}
