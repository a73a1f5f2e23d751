/*
 * Code and text of a reply status; ServerMessage treats any code other than 0 as an error.
 */
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Messages
{
    public class MessageStatus
    {
        [JsonPropertyName("code")]
        public int Code { get; set; }

        [JsonPropertyName("message")]
        public string Message { get; set; }

        public override string ToString()
        {
            return System.Text.Json.JsonSerializer.Serialize(this);
        }
    }
}
