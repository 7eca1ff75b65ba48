/*
 * Implements IEngineActor with empty Start, Stop and Tick methods and an EngineAction that returns
 * true on every call; the second constructor only stores a ConnectionEvent and a release interval
 * in seconds.
 */
using ESBasic.Threading.Engines;
using eIsfaZalPchBIgVaqTT;

namespace EngineActors
{
    class ActorWorker : IEngineActor
    {
        private ConnectionEvent dicWaitForResponseInfos;
        private int releaseIntervalSec;

        public ActorWorker()
        {
        }

        public ActorWorker(ConnectionEvent dic, int releaseIntervalSec)
        {
            this.dicWaitForResponseInfos = dic;
            this.releaseIntervalSec = releaseIntervalSec;
        }

        public void Start()
        {
        }

        public void Stop()
        { 
        
        }

        public bool EngineAction()
        {
            return true;
        }

        public void Tick()
        {

        }
    }
}
