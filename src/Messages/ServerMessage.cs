/*
 * Incoming message that can refer to an earlier message by id and may carry an event name, a
 * status and JSON data. ThrowIfErrorStatus turns a bad status into a ResponseErrorException.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Taldeto.Oems.WebService.Exceptions;

namespace Taldeto.Oems.WebService.Messages
{
    class ServerMessage : BaseMessage
    {
        [JsonPropertyName("messageReferenceId")]
        public string MessageReferenceId { get; set; }

        [JsonPropertyName("event")] public string Event { get; set; }

        [JsonPropertyName("status")]
        public MessageStatus Status { get; set; }

        /// <summary>
        /// If the reply has no data field, this keeps the default JsonElement, whose ValueKind is
        /// Undefined.
        /// </summary>
        [JsonPropertyName("data")] public JsonElement Data { get; set; }

        /// <summary>
        /// Returns quietly only when Status is present and its Code is 0.
        /// </summary>
        public void ThrowIfErrorStatus()
        {
            if (Status == null)
            {
                // A missing status is reported with the code -1.
                throw new ResponseErrorException(-1, $"No status is available in the message.");
            }

            if (Status.Code != 0)
            {
                // For example, status code 5 with message "x" throws with Code 5, message "x" and
                // Data attached.
                throw new ResponseErrorException(Status.Code, Status.Message, Data);
            }
        }

        public override string ToString()
        {
            return System.Text.Json.JsonSerializer.Serialize(this);
        }
    }
}
