/*
 * State of one borrow order as delivered in a BorrowSubscriptionUpdate. It covers identity,
 * instrument, quantities, pricing, parties, notes and three timestamps. Value-typed fields cannot
 * be null, so any that are absent from the JSON keep their defaults: 0 for numbers and
 * DateTime.MinValue for times.
 */
using System;
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    public class BorrowUpdate
    {
        [JsonPropertyName("orderId")]
        public string OrderId { get; set; }

        [JsonPropertyName("symbol")]
        public string Symbol { get; set; }

        [JsonPropertyName("exchange")]
        public string Exchange { get; set; }

        [JsonPropertyName("currency")]
        public string Currency { get; set; }

        [JsonPropertyName("state")]
        public string State { get; set; }

        [JsonPropertyName("orderType")]
        public string OrderType { get; set; }

        /// <summary>
        /// RequestedQuantity and ApprovedQuantity are separate fields, so a request for 1000 can
        /// come back with a smaller approved amount.
        /// </summary>
        [JsonPropertyName("requestedQuantity")]
        public int RequestedQuantity { get; set; }

        [JsonPropertyName("approvedQuantity")]
        public int ApprovedQuantity { get; set; }

        /// <summary>
        /// Deserialized as a decimal, unlike the string Rate used when creating a borrow order.
        /// </summary>
        [JsonPropertyName("rate")]
        public decimal Rate { get; set; }

        /// <summary>
        /// No code here derives Value from Rate or the quantities; it is taken as received.
        /// </summary>
        [JsonPropertyName("value")]
        public decimal Value { get; set; }

        [JsonPropertyName("brokerAccount")]
        public string BrokerAccount { get; set; }

        [JsonPropertyName("broker")]
        public string Broker { get; set; }

        [JsonPropertyName("primeBroker")]
        public string PrimeBroker { get; set; }

        [JsonPropertyName("originator")]
        public string Originator { get; set; }

        [JsonPropertyName("brokerNote")]
        public string BrokerNote { get; set; }

        [JsonPropertyName("userNote")]
        public string UserNote { get; set; }

        /// <summary>
        /// Timestamp, ExecutionTimestamp and LastModifiedTime are non-nullable. A missing one reads
        /// as DateTime.MinValue rather than null.
        /// </summary>
        [JsonPropertyName("timestamp")]
        public DateTime Timestamp { get; set; }

        [JsonPropertyName("executionTimestamp")]
        public DateTime ExecutionTimestamp { get; set; }

        [JsonPropertyName("lastModifiedTime")]
        public DateTime LastModifiedTime { get; set; }
    }
}
