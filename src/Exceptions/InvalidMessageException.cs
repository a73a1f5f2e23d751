/*
 * Library exception for an invalid message, with an optional inner exception as the cause.
 */
using System;

namespace Taldeto.Oems.WebService.Exceptions
{
    public class InvalidMessageException : OemsWebServiceException
    {
        public InvalidMessageException(string message) : base(message)
        {
        }

        public InvalidMessageException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
