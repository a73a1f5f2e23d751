/*
 * Base for subscription requests. Each new instance gets a fresh GUID string as its subscriptionId
 * unless a caller overwrites it.
 */
using System;
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    public abstract class BaseSubscriptionParameters : ISubscriptionParameters
    {
        [JsonPropertyName("subscriptionId")]
        public string SubscriptionId { get; set; } = Guid.NewGuid().ToString();
    }
}
