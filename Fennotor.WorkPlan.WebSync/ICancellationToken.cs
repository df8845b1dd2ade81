/*
 * Exposes only whether cancellation was requested; callers must check it themselves.
 */
namespace Fennotor.WorkPlan.WebSync
{
    public interface ICancellationToken
    {
        bool IsCancellationRequested { get; }
    }
}
