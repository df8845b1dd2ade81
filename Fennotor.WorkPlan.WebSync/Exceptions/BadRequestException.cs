/*
 * Exception carrying only a message, with no inner exception.
 */
using System;

namespace Fennotor.WorkPlan.WebSync.Exceptions
{
    public class BadRequestException : Exception
    {
        public BadRequestException(string message) : base(message)
        {
        }
    }
}
