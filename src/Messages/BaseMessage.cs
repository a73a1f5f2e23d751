/*
 * JSON fields shared by client and server messages: an id, the service name and the parameters.
 */
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Messages
{
    class BaseMessage
    {
        [JsonPropertyName("messageId")] public string MessageId { get; set; }

        [JsonPropertyName("service")]
        public string Service { get; set; }

        /// <summary>
        /// Typed object, so the serializer writes the runtime type's properties.
        /// </summary>
        [JsonPropertyName("params")] public object Params { get; set; }
    }
}
