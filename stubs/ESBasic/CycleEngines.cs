// Stand-in for the outside ESBasic library: engines that do a piece of work again and again on a background thread.
using System.Threading;

namespace ESBasic.Threading.Engines
{
    public abstract class BaseCycleEngine
    {
        private volatile bool isRunning;

        /// <summary>
        /// The pause between two runs of DoDetect, in seconds; 0 runs it again at once.
        /// </summary>
        public int DetectSpanInSecs { get; set; }

        public bool IsRunning
        {
            get { return this.isRunning; }
        }

        public void Start()
        {
            if (this.isRunning)
            {
                return;
            }
            this.isRunning = true;
            Thread thread = new Thread(this.Run);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            this.isRunning = false;
        }

        private void Run()
        {
            while (this.isRunning)
            {
                if (!this.DoDetect())
                {
                    this.isRunning = false;
                    return;
                }
                if (this.DetectSpanInSecs > 0)
                {
                    Thread.Sleep(this.DetectSpanInSecs * 1000);
                }
            }
        }

        /// <summary>
        /// One run of the work; false ends the engine.
        /// </summary>
        protected abstract bool DoDetect();
    }

    public interface IEngineActor
    {
        /// <summary>
        /// One run of the work; false ends the engine.
        /// </summary>
        bool EngineAction();
    }

    /// <summary>
    /// Calls its actor's EngineAction once a DetectSpanInSecs (1 by default).
    /// </summary>
    public class AgileCycleEngine : BaseCycleEngine
    {
        private IEngineActor actor;

        public AgileCycleEngine(IEngineActor engineActor)
        {
            this.actor = engineActor;
            this.DetectSpanInSecs = 1;
        }

        protected override bool DoDetect()
        {
            return this.actor.EngineAction();
        }
    }
}
