/*
 * Library exception for a failed validation, with an optional inner exception as the cause.
 */
using System;

namespace Taldeto.Oems.WebService.Exceptions
{
    public class ValidationException : OemsWebServiceException
    {
        public ValidationException(string message) : base(message)
        {
        }

        public ValidationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
