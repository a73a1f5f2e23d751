/*
 * JSON request body for a quote: broker, account, dealers to include or exclude, symbol, side,
 * quantity, dates and optional legs. QuotesLegs holds the name, quantity, settlement date and
 * tenor of each leg.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    public class QuotesRequestParameters
    {
        [JsonPropertyName("broker")] public string Broker { get; set; }

        [JsonPropertyName("brokerAccount")] public string BrokerAccount { get; set; }

        [JsonPropertyName("clientRequestId")] public string ClientRequestId { get; set; }

        /// <summary>
        /// Lists are null unless they are set, and a null list is written as JSON null.
        /// </summary>
        [JsonPropertyName("excludedDealers")] public IList<string> ExcludedDealers { get; set; }

        [JsonPropertyName("includedDealers")] public IList<string> IncludedDealers { get; set; }

        [JsonPropertyName("legs")] public IList<QuotesLegs> Legs { get; set; }

        /// <summary>
        /// Int properties default to 0 and are always written, so an unset quantity goes out as 0,
        /// not as a missing field.
        /// </summary>
        [JsonPropertyName("priceType")] public int PriceType { get; set; }

        [JsonPropertyName("quantity")] public int Quantity { get; set; }

        /// <summary>
        /// The date is a plain string, so its format is not checked here.
        /// </summary>
        [JsonPropertyName("settlementDate")] public string SettlementDate { get; set; }

        [JsonPropertyName("side")] public string Side { get; set; }

        [JsonPropertyName("symbol")] public string Symbol { get; set; }

        [JsonPropertyName("symbolType")] public string SymbolType { get; set; }

        [JsonPropertyName("tradedCCY")] public string TradedCCY { get; set; }

        [JsonPropertyName("tenor")] public string Tenor { get; set; }

        /// <summary>
        /// Uses the JsonPropertyName names, so the output is the same JSON that goes on the wire.
        /// </summary>
        public override string ToString()
        {
            return System.Text.Json.JsonSerializer.Serialize(this);
        }
    }

    /// <summary>
    /// One leg of a multi-leg quote, with its own quantity and settlement date or tenor.
    /// </summary>
    public class QuotesLegs
    {
        [JsonPropertyName("name")] public string Name { get; set; }

        [JsonPropertyName("quantity")] public int Quantity { get; set; }

        [JsonPropertyName("settlementDate")] public string SettlementDate { get; set; }

        [JsonPropertyName("tenor")] public string Tenor { get; set; }

        /// <summary>
        /// Serializes the leg alone, with its attribute names.
        /// </summary>
        public override string ToString()
        {
            return System.Text.Json.JsonSerializer.Serialize(this);
        }
    }
}
