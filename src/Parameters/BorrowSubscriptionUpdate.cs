/*
 * One message received on a borrow subscription. It holds a batch of order updates and an
 * isComplete flag.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    public class BorrowSubscriptionUpdate
    {
        [JsonPropertyName("orders")]
        public IList<BorrowUpdate> Orders { get; set; }

        /// <summary>
        /// A plain bool, so a message that lacks it deserializes as false.
        /// </summary>
        [JsonPropertyName("isComplete")]
        public bool IsComplete { get; set; }
    }
}
