/*
 * Describes one order as sent in an order subscription update, adding execution, timing and status
 * values to the registration fields. Every property is a plain auto-property filled by JSON
 * deserialization, so nothing here computes one value or checks it against another.
 */
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    public class OrderUpdate : OrderRegisterParameters
    {
        /// <summary>
        /// default! sets these non-nullable strings to null while silencing the nullable warning,
        /// so any string property here is null at runtime when the JSON leaves it out.
        /// </summary>
        [JsonPropertyName("aggregatedParentId")]
        public string AggregatedParentId { get; set; } = default!;
        
        /// <summary>
        /// Typed as object, so System.Text.Json fills it with a JsonElement holding whatever JSON
        /// shape arrives.
        /// </summary>
        [JsonPropertyName("algoFields")]
        public object AlgoFields { get; set; } = default!;
        
        [JsonPropertyName("algoStrategy")]
        public string AlgoStrategy { get; set; } = default!;
        
        [JsonPropertyName("averagePrice")]
        public decimal AveragePrice { get; set; }
        
        [JsonPropertyName("childQuantity")]
        public decimal ChildQuantity { get; set; }
        
        /// <summary>
        /// Times arrive and stay as raw strings; nothing here parses them, so their format is
        /// whatever the sender used.
        /// </summary>
        [JsonPropertyName("creationTime")]
        public string CreationTime { get; set; } = default!;
        
        [JsonPropertyName("dayAvgPx")]
        public decimal DayAvgPx { get; set; }
        
        [JsonPropertyName("errorMessage")]
        public string ErrorMessage { get; set; } = default!;
        
        [JsonPropertyName("exchangeExecutionId")]
        public string ExchangeExecutionId { get; set; } = default!;
        
        [JsonPropertyName("exchangeInternalId")]
        public string ExchangeInternalId { get; set; } = default!;
        
        /// <summary>
        /// Decimal fields read 0 when missing, so an absent quantity cannot be told apart from a
        /// real zero.
        /// </summary>
        [JsonPropertyName("executedQuantity")]
        public decimal ExecutedQuantity { get; set; }
        
        [JsonPropertyName("executedValue")]
        public decimal ExecutedValue { get; set; }
        
        [JsonPropertyName("flowType")]
        public string FlowType { get; set; } = default!;
        
        [JsonPropertyName("freezeTime")]
        public string FreezeTime { get; set; } = default!;
        
        /// <summary>
        /// Nullable, unlike the decimals, so an omitted flag stays null rather than reading as
        /// false.
        /// </summary>
        [JsonPropertyName("isDeleted")]
        public bool? IsDeleted { get; set; }

        [JsonPropertyName("isFrozen")]
        public bool? IsFrozen { get; set; }
        
        [JsonPropertyName("lastUpdateTime")]
        public string LastUpdateTime { get; set; } = default!;
        
        [JsonPropertyName("notionalValue")]
        public decimal NotionalValue { get; set; }
        
        [JsonPropertyName("orderId")]
        public string OrderId { get; set; } = default!;
        
        [JsonPropertyName("previousExecutedQuantity")]
        public decimal PreviousExecutedQuantity { get; set; }
        
        [JsonPropertyName("previousExecutedValue")]
        public decimal PreviousExecutedValue { get; set; }
        
        [JsonPropertyName("sendTime")]
        public string SendTime { get; set; } = default!;
        
        [JsonPropertyName("state")]
        public string State { get; set; } = default!;
        
        [JsonPropertyName("status")]
        public string Status { get; set; } = default!;
        
        [JsonPropertyName("strategyType")]
        public string StrategyType { get; set; } = default!;
    }
}
