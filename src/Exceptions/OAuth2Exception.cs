/*
 * Carries an OAuth2 failure: the HTTP status as an int and, when available, the parsed error body.
 * OAuth2ResponseBase maps the standard error fields of an OAuth2 error reply.
 */
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Exceptions
{
    public class OAuth2Exception : OemsWebServiceException
    {
        public OAuth2Exception(int code, string message) : base(message)
        {
            Code = code;
        }
        public OAuth2Exception(int code, string message, OAuth2ResponseBase body) : this(code, message)
        {
            Body = body;
        }
        public int Code { get; }    

        /// <summary>
        /// Null when the two-argument constructor was used.
        /// </summary>
        public OAuth2ResponseBase Body { get; }
    }

    public class OAuth2ResponseBase
    {
        [JsonPropertyName("error")]
        public string Error { get; set; }

        [JsonPropertyName("suberror")]
        public string SubError { get; set; }

        [JsonPropertyName("error_description")]
        public string ErrorDescription { get; set; }
    }
}
