/*
 * Common base of this library's exceptions, so callers can catch all of them with one handler.
 */
using System;

namespace Taldeto.Oems.WebService.Exceptions
{
    public class OemsWebServiceException : Exception
    {
        public OemsWebServiceException(string message) : base(message)
        {
        }

        public OemsWebServiceException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
