/*
 * One batch for position subscribers: a nullable list of position rows and an IsComplete flag that
 * reads false when omitted.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    public class PositionSubscriptionUpdate
    {
        [JsonPropertyName("positions")]
        public IList<PositionUpdate>? Positions { get; set; }
        
        [JsonPropertyName("isComplete")]
        public bool IsComplete { get; set; }
    }
}
