/*
 * Wraps a standard CancellationToken behind ICancellationToken, so handlers can only poll
 * IsCancellationRequested, which reads the wrapped token.
 */
using System.Threading;

namespace Fennotor.WorkPlan.WebSync
{
    public class SyncCancellationToken : ICancellationToken
    {
        readonly CancellationToken cancellationToken;

        public SyncCancellationToken(CancellationToken cancellationToken)
        {
            this.cancellationToken = cancellationToken;
        }

        public bool IsCancellationRequested => cancellationToken.IsCancellationRequested;
    }
}
