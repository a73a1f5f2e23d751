/*
 * Holds one row of position figures sent to position subscribers: quantities, values, profit and
 * loss, borrow and pending amounts for a symbol and internal account. Every member is an
 * independent auto-property set by JSON deserialization, so no figure is derived from another
 * here; NetPosition, for instance, is not checked against LongPosition and ShortPosition. The
 * JsonPropertyName attributes fix the wire names, so a C# property can be renamed without changing
 * the JSON, while editing an attribute string changes what clients send and receive.
 */
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    /// <summary>
    /// Plain data holder with no constructor logic, so a new instance has null strings and zero
    /// figures until populated.
    /// </summary>
    public class PositionUpdate
    {
        /// <summary>
        /// Non-nullable strings with no initializer stay null when the JSON omits them.
        /// </summary>
        [JsonPropertyName("symbol")]
        public string Symbol { get; set; }
        
        [JsonPropertyName("internalAccount")]
        public string InternalAccount { get; set; }
        
        /// <summary>
        /// Every decimal reads 0 when its JSON field is missing, so an absent figure looks the same
        /// as a true zero to any reader of this object.
        /// </summary>
        [JsonPropertyName("startOfDayPosition")]
        public decimal StartOfDayPosition { get; set; }
        
        [JsonPropertyName("longPosition")]
        public decimal LongPosition { get; set; }
        
        [JsonPropertyName("shortPosition")]
        public decimal ShortPosition { get; set; }
        
        [JsonPropertyName("netPosition")]
        public decimal NetPosition { get; set; }
        
        [JsonPropertyName("shortSellQuantity")]
        public decimal ShortSellQuantity { get; set; }
        
        [JsonPropertyName("btcQuantity")]
        public decimal BtcQuantity { get; set; }
        
        /// <summary>
        /// The wire name is "eodOfDayPosition" exactly; a client sending any other spelling leaves
        /// this at 0 without an error, since unmatched JSON fields are ignored under default
        /// options.
        /// </summary>
        [JsonPropertyName("eodOfDayPosition")]
        public decimal EodOfDayPosition { get; set; }
        
        [JsonPropertyName("netValue")]
        public decimal NetValue { get; set; }
        
        [JsonPropertyName("longNotional")]
        public decimal LongNotional { get; set; }
        
        [JsonPropertyName("shortNotional")]
        public decimal ShortNotional { get; set; }
        
        /// <summary>
        /// Under default System.Text.Json options these decimals accept only JSON numbers; a quoted
        /// number such as "1.5" makes deserialization throw.
        /// </summary>
        [JsonPropertyName("realizedPL")]
        public decimal RealizedPL { get; set; }
        
        [JsonPropertyName("unrealizedPL")]
        public decimal UnrealizedPL { get; set; }
        
        [JsonPropertyName("totalPL")]
        public decimal TotalPL { get; set; }
        
        [JsonPropertyName("startOfDayPrice")]
        public decimal StartOfDayPrice { get; set; }
        
        [JsonPropertyName("borrowExecuted")]
        public decimal BorrowExecuted { get; set; }
        
        [JsonPropertyName("borrowSod")]
        public decimal BorrowSod { get; set; }
        
        [JsonPropertyName("borrowPending")]
        public decimal BorrowPending { get; set; }
        
        [JsonPropertyName("borrowEod")]
        public decimal BorrowEod { get; set; }
        
        [JsonPropertyName("closePrice")]
        public decimal ClosePrice { get; set; }
        
        [JsonPropertyName("intraDayPL")]
        public decimal IntraDayPL { get; set; }
        
        [JsonPropertyName("buyPosition")]
        public decimal BuyPosition { get; set; }
        
        [JsonPropertyName("buyPendingPosition")]
        public decimal BuyPendingPosition { get; set; }
        
        [JsonPropertyName("buyPendingValue")]
        public decimal BuyPendingValue { get; set; }
        
        [JsonPropertyName("sellPosition")]
        public decimal SellPosition { get; set; }
        
        [JsonPropertyName("sellPendingPosition")]
        public decimal SellPendingPosition { get; set; }
        
        [JsonPropertyName("sellPendingValue")]
        public decimal SellPendingValue { get; set; }
        
        /// <summary>
        /// Decimal keeps base-10 digits exactly, so a percentage like 12.35 round-trips without
        /// binary rounding.
        /// </summary>
        [JsonPropertyName("navPercent")]
        public decimal NavPercent { get; set; }
        
        [JsonPropertyName("navPercentRaw")]
        public decimal NavPercentRaw { get; set; }
        
        /// <summary>
        /// Each field ending in Complete is its own value, separate from the matching field without
        /// the suffix; nothing here links or sums them.
        /// </summary>
        [JsonPropertyName("longPendingPosition")]
        public decimal LongPendingPosition { get; set; }
        
        [JsonPropertyName("shortPendingPosition")]
        public decimal ShortPendingPosition { get; set; }
        
        [JsonPropertyName("boughtAmount")]
        public decimal BoughtAmount { get; set; }
        
        [JsonPropertyName("soldAmount")]
        public decimal SoldAmount { get; set; }
        
        [JsonPropertyName("longCostValue")]
        public decimal LongCostValue { get; set; }
        
        [JsonPropertyName("shortCostValue")]
        public decimal ShortCostValue { get; set; }
        
        [JsonPropertyName("multiplier")]
        public decimal Multiplier { get; set; }
        
        /// <summary>
        /// Multiplier and UsdValue, like every figure here, are carried as sent; no conversion or
        /// scaling happens in this class.
        /// </summary>
        [JsonPropertyName("usdValue")]
        public decimal UsdValue { get; set; }
        
        [JsonPropertyName("cfdSod")]
        public decimal CfdSod { get; set; }
        
        [JsonPropertyName("cfdEod")]
        public decimal CfdEod { get; set; }
        
        [JsonPropertyName("shortPendingValue")]
        public decimal ShortPendingValue { get; set; }
        
        [JsonPropertyName("longPendingValue")]
        public decimal LongPendingValue { get; set; }
        
        [JsonPropertyName("shortSellPendingPosition")]
        public decimal ShortSellPendingPosition { get; set; }
        
        [JsonPropertyName("settledQty")]
        public decimal SettledQty { get; set; }
        
        [JsonPropertyName("longPendingPositionComplete")]
        public decimal LongPendingPositionComplete { get; set; }
        
        [JsonPropertyName("shortPendingPositionComplete")]
        public decimal ShortPendingPositionComplete { get; set; }
        
        [JsonPropertyName("shortSellPendingPositionComplete")]
        public decimal ShortSellPendingPositionComplete { get; set; }
        
        [JsonPropertyName("longPendingValueComplete")]
        public decimal LongPendingValueComplete { get; set; }
        
        [JsonPropertyName("shortPendingValueComplete")]
        public decimal ShortPendingValueComplete { get; set; }
        
        [JsonPropertyName("lastPrice")]
        public decimal LastPrice { get; set; }
        
        [JsonPropertyName("dayNotionalLongUsd")]
        public decimal DayNotionalLongUsd { get; set; }
        
        [JsonPropertyName("dayNotionalShortUsd")]
        public decimal DayNotionalShortUsd { get; set; }
        
        /// <summary>
        /// Suffixes such as Redg and WoRedg are part of the wire names and must stay exactly as
        /// spelled for the JSON to bind.
        /// </summary>
        [JsonPropertyName("dayNotionalLongUsdPendingRedg")]
        public decimal DayNotionalLongUsdPendingRedg { get; set; }
        
        [JsonPropertyName("dayNotionalLongUsdPendingWoRedg")]
        public decimal DayNotionalLongUsdPendingWoRedg { get; set; }
        
        [JsonPropertyName("dayNotionalShortUsdPendingRedg")]
        public decimal DayNotionalShortUsdPendingRedg { get; set; }
        
        [JsonPropertyName("dayNotionalShortUsdPendingWoRedg")]
        public decimal DayNotionalShortUsdPendingWoRedg { get; set; }
        
        [JsonPropertyName("startOfDayNotionalUsd")]
        public decimal StartOfDayNotionalUsd { get; set; }
        
        [JsonPropertyName("pendingBtcPosition")]
        public decimal PendingBtcPosition { get; set; }
        
        [JsonPropertyName("pendingBtcPositionComplete")]
        public decimal PendingBtcPositionComplete { get; set; }
        
        /// <summary>
        /// The PlH fields sit beside RealizedPL, UnrealizedPL and TotalPL as separate values, not
        /// copies of them.
        /// </summary>
        [JsonPropertyName("realizedPlH")]
        public decimal RealizedPlH { get; set; }
        
        [JsonPropertyName("unrealizedPlH")]
        public decimal UnrealizedPlH { get; set; }
        
        [JsonPropertyName("totalPlH")]
        public decimal TotalPlH { get; set; }
        
        [JsonPropertyName("btcValue")]
        public decimal BtcValue { get; set; }

        /// <summary>
        /// A JSON number outside decimal range makes deserialization throw rather than clamp.
        /// </summary>
        [JsonPropertyName("shortSellValue")]
        public decimal ShortSellValue { get; set; }
    }
}
