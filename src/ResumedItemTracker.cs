/*
 * Keeps resumable-transfer records keyed by project name when added, but looks them up by a
 * project's Guid, so a lookup hits only when those values are equal. A record stays until
 * UpdateResumedItem reports it finished. Logging uses a named default logger that SetLogger can
 * replace before use.
 */
using System;
using System.Collections.Generic;
using ESBasic.Security;
using ESBasic;
using ESBasic.Loggers;
using ESPlus.FileTransceiver;

/// <summary>
/// 断点续传管理
/// </summary>
internal partial class ResumedItemTracker : IResumedFileManager, IDisposable
{
    public ResumedItemTracker()
    {
        this.Log = new Log4Logger("ResumedFileManager");
    }

    public int TTL4ResumedFileItem
    {
        get; set;
    }

    /// <summary>
    /// 未启动前调用者可以设置。不设置，则使用默认的Logger
    /// </summary>
    /// <param name="logger"></param>
    public void SetLogger(IAgileLogger logger)
    {
        this.Log = logger;
    }

    public void AddResumedItem(ResumedProjectItem item)
    {
        // Indexer assignment replaces any earlier item with the same project name.
        this.resumedProjects[item.ProjectName] = item;
    }

    public ResumedProjectItem FindResumedItem(TransferingProject project)
    {
        if (this.resumedProjects.ContainsKey(project.Guid))
        {
            return this.resumedProjects[project.Guid];
        }

        return null;
    }

    public void UpdateResumedItem(ResumedProjectItem item, bool finished)
    {
        // An unfinished update changes nothing stored.
        if (finished)
        {
            //结束释放
            this.resumedProjects.Remove(item.ProjectName);
        }
    }

    public void Reset()
    {
       
    }

    public void Dispose()
    {
        Console.WriteLine("ResumedFileManager Is Dispose~~~~~~~~~~~");
    }
}
