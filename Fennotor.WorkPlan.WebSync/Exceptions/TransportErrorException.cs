using System;

namespace Fennotor.WorkPlan.WebSync.Exceptions
{
    /// <summary>
    /// The web service could not be reached; the service keeps retrying on these.
    /// </summary>
    public class TransportErrorException : Exception
    {
        public TransportErrorException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
