// Stand-in for the outside ESBasic library: raises an event and logs what its handlers throw.
using System;
using ESBasic.Loggers;

namespace ESBasic.Helpers
{
    public class EventSafeTrigger
    {
        private string publisherName;

        public EventSafeTrigger(IAgileLogger logger, string publisher)
        {
            this.AgileLogger = logger;
            this.publisherName = publisher;
        }

        public IAgileLogger AgileLogger { get; set; }

        public void Action<T>(string eventName, CbGeneric<T> handler, T arg)
        {
            this.Run(eventName, handler, arg);
        }

        public void Action<T1, T2>(string eventName, CbGeneric<T1, T2> handler, T1 arg1, T2 arg2)
        {
            this.Run(eventName, handler, arg1, arg2);
        }

        // Each handler is called on its own, so one that throws does not keep the others from running.
        private void Run(string eventName, Delegate handler, params object[] args)
        {
            if (handler == null)
            {
                return;
            }
            foreach (Delegate one in handler.GetInvocationList())
            {
                try
                {
                    one.DynamicInvoke(args);
                }
                catch (Exception ee)
                {
                    this.AgileLogger.Log(ee.InnerException ?? ee, this.publisherName + "." + eventName, ErrorLevel.Standard);
                }
            }
        }
    }
}
