/*
 * Reports a server reply whose status code is not zero, or whose status is missing, along with any
 * data that came with it.
 */
using System.Text.Json;

namespace Taldeto.Oems.WebService.Exceptions
{
    public class ResponseErrorException : OemsWebServiceException
    {
        public ResponseErrorException(int code, string message) : base(message)
        {
            Code = code;
        }

        public ResponseErrorException(int code, string message, JsonElement messageData) : this(code, message)
        {
            MessageData = messageData;
        }

        public int Code { get; }

        /// <summary>
        /// Null only when the two-argument constructor was used.
        /// </summary>
        public JsonElement? MessageData { get; }
    }
}
