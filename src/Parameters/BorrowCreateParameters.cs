/*
 * Fields of one borrow-order create request, mapped to camelCase JSON names. Its validator
 * requires ClientOrderId, Symbol, SymbolType, Broker, PrimeBroker and BrokerAccount. The remaining
 * fields are left as sent.
 */
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    public class BorrowCreateParameters
    {
        [JsonPropertyName("broker")]
        public string Broker { get; set; }

        [JsonPropertyName("brokerAccount")]
        public string BrokerAccount { get; set; }

        [JsonPropertyName("clientOrderId")]
        public string ClientOrderId { get; set; }

        /// <summary>
        /// Nullable, so the flag can be left unset rather than forced to false.
        /// </summary>
        [JsonPropertyName("manual")]
        public bool? Manual { get; set; }

        [JsonPropertyName("internalAccount")]
        public string InternalAccount { get; set; }

        [JsonPropertyName("primeBroker")]
        public string PrimeBroker { get; set; }

        /// <summary>
        /// Held as a string here, while BorrowUpdate carries the rate as a decimal.
        /// </summary>
        [JsonPropertyName("rate")]
        public string Rate { get; set; }

        /// <summary>
        /// A plain int, so an omitted quantity deserializes as 0 and is not flagged by the
        /// validator.
        /// </summary>
        [JsonPropertyName("requestedQuantity")]
        public int RequestedQuantity { get; set; }

        [JsonPropertyName("symbol")]
        public string Symbol { get; set; }

        [JsonPropertyName("symbolType")]
        public string SymbolType { get; set; }

        [JsonPropertyName("tradeBook")]
        public string TradeBook { get; set; }

        [JsonPropertyName("userNote")]
        public string UserNote { get; set; }
    }
}
