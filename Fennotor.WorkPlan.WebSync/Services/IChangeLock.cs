/*
 * Disposable lock on one change, ended as complete, failed or invalid.
 */
using System;

namespace Fennotor.WorkPlan.WebSync.Services
{
    public interface IChangeLock : IDisposable
    {
        void Complete();
        void Fail(string statusText);
        void Invalid(string statusText);
    }
}
