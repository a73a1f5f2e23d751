/*
 * Register (new order) request type, the fields it adds to the shared parameters, and its
 * validator. Validate first runs the shared order checks. It then requires the core fields, checks
 * SymbolType and Side, and applies the short-sale locate rules and the parent/child rules,
 * stopping at the first failure. ValidateBatch applies Validate to each order and then requires
 * distinct ClientOrderIds across the batch.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters;

public class OrderRegister : OrderAction<OrderRegisterParameters>
{
}

/// <summary>
/// Extra fields accepted on registration only; as with the base type, null means the field was not
/// sent.
/// </summary>
public class OrderRegisterParameters : OrderActionParameters
{

    [JsonPropertyName("caspianCode")]
    public string? CaspianCode { get; set; }

    [JsonPropertyName("clientAlias")]
    public string? ClientAlias { get; set; }

    [JsonPropertyName("creatorComponent")]
    public string? CreatorComponent { get; set; }

    [JsonPropertyName("evaluateRelativePrice")]
    public bool? EvaluateRelativePrice { get; set; }

    [JsonPropertyName("exchange")]
    public string? Exchange { get; set; }

    [JsonPropertyName("exchangeOrderID")]
    public string? ExchangeOrderID { get; set; }

    [JsonPropertyName("externalId")]
    public string? ExternalId { get; set; }

    [JsonPropertyName("fixBrokerOrderId")]
    public string? FixBrokerOrderId { get; set; }

    [JsonPropertyName("fixExecId")]
    public string? FixExecId { get; set; }

    [JsonPropertyName("fixExecRefId")]
    public string? FixExecRefId { get; set; }

    [JsonPropertyName("fixOrderId")]
    public string? FixOrderId { get; set; }

    [JsonPropertyName("instrumentType")]
    public string? InstrumentType { get; set; }

    [JsonPropertyName("isCrossing")]
    public bool? IsCrossing { get; set; }

    /// <summary>
    /// Read together with ParentId: a child sends false with a ParentId, and ParentId is rejected
    /// otherwise.
    /// </summary>
    [JsonPropertyName("isParent")]
    public bool? IsParent { get; set; }

    [JsonPropertyName("limitRequestId")]
    public string? LimitRequestId { get; set; }

    [JsonPropertyName("limitRequestIdTime")]
    public string? LimitRequestIdTime { get; set; }

    [JsonPropertyName("liquiditySection")]
    public string? LiquiditySection { get; set; }

    [JsonPropertyName("liquidityTransactionId")]
    public string? LiquidityTransactionId { get; set; }

    [JsonPropertyName("locateBroker")]
    public string? LocateBroker { get; set; }

    [JsonPropertyName("manualExecution")]
    public string? ManualExecution { get; set; }

    [JsonPropertyName("matchId")]
    public string? MatchId { get; set; }

    [JsonPropertyName("originator")]
    public string? Originator { get; set; }

    [JsonPropertyName("parentId")]
    public string? ParentId { get; set; }

    [JsonPropertyName("pendingQuantity")]
    public decimal? PendingQuantity { get; set; }

    [JsonPropertyName("positionMultiplier")]
    public decimal? PositionMultiplier { get; set; }

    [JsonPropertyName("primaryExchangeBloombergCode")]
    public string? PrimaryExchangeBloombergCode { get; set; }

    [JsonPropertyName("primaryExchangeReutersCode")]
    public string? PrimaryExchangeReutersCode { get; set; }

    [JsonPropertyName("productExpireDate")]
    public string? ProductExpireDate { get; set; }

    [JsonPropertyName("productNativeCode")]
    public string? ProductNativeCode { get; set; }

    [JsonPropertyName("relativeTimeout")]
    public int? RelativeTimeout { get; set; }

    [JsonPropertyName("sender")]
    public string? Sender { get; set; }

    [JsonPropertyName("settlementCCY")]
    public string? SettlementCCY { get; set; }

    /// <summary>
    /// Consulted only when Side is SHORT, and must then be exactly Y or N.
    /// </summary>
    [JsonPropertyName("shortLocate")]
    public string? ShortLocate { get; set; }

    /// <summary>
    /// Required; compared case-sensitively with BUY, SELL, BTC, SHORT, SSE and MARGIN.
    /// </summary>
    [JsonPropertyName("side")]
    public string? Side { get; set; }

    [JsonPropertyName("strategyId")]
    public string? StrategyId { get; set; }

    [JsonPropertyName("suspended")]
    public string? Suspended { get; set; }

    [JsonPropertyName("symbol")]
    public string? Symbol { get; set; }

    /// <summary>
    /// Optional; accepted values are matched after upper-casing, so "isin" passes.
    /// </summary>
    [JsonPropertyName("symbolType")]
    public string? SymbolType { get; set; }

    [JsonPropertyName("timeout")]
    public int? Timeout { get; set; }

    [JsonPropertyName("transferFromId")]
    public string? TransferFromId { get; set; }

    [JsonPropertyName("transferToId")]
    public string? TransferToId { get; set; }
}

internal class OrderRegisterValidator : OrderActionValidator<OrderRegisterParameters>
{
    /// <summary>
    /// Overload picked when called with an OrderRegister; through the base type or the IValidator
    /// interface, only the shared checks run. Required fields are tested after the shared rules, so
    /// an invalid Condition is reported before any missing field.
    /// </summary>
    public new (bool isValid, string message) Validate(OrderRegister t)
    {
        var (isValid, message) = base.Validate(t);
        if (!isValid)
        {
            return (isValid, message);
        }

        // Returns true when a field is missing, the opposite sense of the other helpers.
        if (HasMissingRequiredFields(t.Order, out var msg))
        {
            return (false, msg!);
        }

        if (!IsValidSymbolType(t.Order.SymbolType))
        {
            return (false, "SymbolType is not valid.");
        }

        // HasMissingRequiredFields has already rejected a null Side, so this only tests
        // membership.
        if (!IsValidSide(t.Order.Side))
        {
            return (false, "Side is not valid.");
        }

        if (t.Order.Side == "SHORT")
        {
            var (shortValid, shortMsg) = ValidateShortOrder(t.Order);
            if (!shortValid)
            {
                return (false, shortMsg!);
            }
        }

        if (!ValidateParentChild(t.Order, out string? parentChildMsg))
        {
            return (false, parentChildMsg!);
        }

        return (true, string.Empty);
    }

    /// <summary>
    /// If any one of the seven fields is null, the message lists all seven rather than the missing
    /// one.
    /// </summary>
    private bool HasMissingRequiredFields(OrderRegisterParameters o, out string? msg)
    {
        if (o.ClientOrderId == null || o.Broker == null || o.BrokerAccount == null || o.Condition == null || o.Symbol == null || o.Side == null || o.OrderType == null)
        {
            msg = "One or more required parameters are missing. " +
                "Required parameters: [ClientOrderId, Broker, BrokerAccount, Condition, Symbol, Side, OrderType]";
            return true;
        }

        msg = null;
        return false;
    }

    private bool IsValidSymbolType(string? symbolType)
    {
        if (symbolType == null)
        {
            return true;
        }

        var symbolTypes = new HashSet<string>
        {
            "TALDETO", "REUTERS", "CASPIAN", "BLOOMBERG", "ISIN", "SEDOL", "FOREX"
        };

        // Upper-casing applies only here; Side and Condition must already be upper case.
        return symbolTypes.Contains(symbolType.ToUpper());
    }

    private bool IsValidSide(string? side)
    {
        var validSides = new HashSet<string>
        {
            "BUY", "SELL", "BTC", "SHORT", "SSE", "MARGIN"
        };

        return validSides.Contains(side);
    }

    /// <summary>
    /// Returns a tuple instead of using an out parameter; the success result carries a null
    /// message.
    /// </summary>
    private (bool isValid, string message) ValidateShortOrder(OrderRegisterParameters o)
    {
        if (o.ShortLocate == null)
        {
            return (false, "ShortLocate must be set for SHORT orders");
        }

        if (o.ShortLocate != "Y" && o.ShortLocate != "N")
        {
            return (false, "Invalid value for ShortLocate. Valid are 'Y' or 'N'");
        }

        // N requires LocateBroker and Y forbids it. ShortLocate Y with LocateBroker set fails, and
        // N without LocateBroker fails.
        if (o.ShortLocate == "N" && o.LocateBroker == null)
        {
            return (false, "LocateBroker must be set when ShortLocate is 'N'");
        }

        if (o.ShortLocate != "N" && o.LocateBroker != null)
        {
            return (false, "ShortLocate should be N when LocateBroker is provided");
        }

        return (true, null);
    }

    /// <summary>
    /// Traced cases: IsParent null or true with a ParentId fails, and IsParent false without a
    /// ParentId fails. False with a ParentId passes, and null or true without a ParentId passes.
    /// </summary>
    private bool ValidateParentChild(OrderRegisterParameters o, out string? msg)
    {
        if (o.IsParent != false && o.ParentId != null)
        {
            msg = "IsParent must be false when ParentId is set";
            return false;
        }

        if (o.IsParent == false && o.ParentId == null)
        {
            msg = "ParentId must be set when IsParent is false";
            return false;
        }

        msg = null;
        return true;
    }

    /// <summary>
    /// Validates orders in list order and returns the first failure as is, without naming which
    /// order failed. Uniqueness is checked only after every order passes, and an empty list passes.
    /// </summary>
    public (bool isValid, string message) ValidateBatch(IList<OrderRegister> orders)
    {
        var clientOrders = new HashSet<string>();
        foreach (var t in orders)
        {
            var (isValid, message) = Validate(t);
            if (!isValid)
            {
                return (isValid, message);
            }

            // ClientOrderId is non-null here because Validate required it; HashSet.Add ignores a
            // repeat.
            clientOrders.Add(t.Order.ClientOrderId!);
        }

        // A repeated id makes the set smaller than the list: ids A, B, A give 2 against 3 and
        // fail. The comparison is exact, so "a" and "A" count as different ids.
        if (orders.Count != clientOrders.Count)
        {
            return (false, "ClientOrderId must be unique");
        }

        return (true, string.Empty);
    }
}
