/*
 * Outgoing message that gets a new id when it is created and names the action to run.
 */
using System;
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Messages
{
    class ClientMessage : BaseMessage
    {
        public ClientMessage()
        {
            // A fresh GUID string per instance, so two messages never share an id unless one is
            // set by hand.
            MessageId = System.Guid.NewGuid().ToString();
        }

        [JsonPropertyName("action")] public string Action { get; set; }

        public override string ToString()
        {
            return System.Text.Json.JsonSerializer.Serialize(this);
        }
    }
}
