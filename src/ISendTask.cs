/*
 * Cancellable send job, advanced by repeated SendSegment calls until Finished.
 */
using KS.Reactor;

namespace VALSANO.SceneFusion
{
    internal interface ISendTask
    {
        bool Finished { get; }
        int SendSegment(int maxSize);
        void Cancel();
    }
}
