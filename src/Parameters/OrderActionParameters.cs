/*
 * Defines the JSON request body shared by order register and amend actions, and the rule set that
 * checks it. OrderActionParameters holds optional fields bound by System.Text.Json. A null value
 * means the client left the field out, and the validator depends on telling that apart from a real
 * value such as 0. OrderActionValidator.Validate runs its checks in a fixed sequence and returns
 * the first failure as a (false, message) pair, or (true, empty string) when every check passes.
 * The checks only read Condition, OrderType, the limit and stop prices, the broker strategy
 * fields, TimeInForce and CarriedFlag; none of them changes the parameters.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters;

/// <summary>
/// Base for the register and amend parameter types. Every property is nullable, so a field missing
/// from the request body stays null, and the validators below treat null as "not supplied" rather
/// than as a default value.
/// </summary>
public abstract class OrderActionParameters
{
    [JsonPropertyName("allocationMethod")]
    public string? AllocationMethod { get; set; }

    [JsonPropertyName("broker")]
    public string? Broker { get; set; }

    [JsonPropertyName("brokerAccount")]
    public string? BrokerAccount { get; set; }

    [JsonPropertyName("brokerDestinationParameters")]
    public string? BrokerDestinationParameters { get; set; }

    [JsonPropertyName("brokerOrdTypeFlag")]
    public string? BrokerOrdTypeFlag { get; set; }

    [JsonPropertyName("capacity")]
    public string? Capacity { get; set; }

    /// <summary>
    /// Must be present when TimeInForce is GTC or GTD, and must be absent for the OPEN, CLOSE, IOC
    /// and FOK conditions; the validator never inspects its content.
    /// </summary>
    [JsonPropertyName("carriedFlag")]
    public string? CarriedFlag { get; set; }

    [JsonPropertyName("clientOrderId")]
    public string? ClientOrderId { get; set; }

    /// <summary>
    /// Accepted values are NORMAL, WORKED, OPEN, CLOSE, FUNARI, FOK and IOC, matched
    /// case-sensitively. NORMAL selects the DMA order-type rules and WORKED selects the worked and
    /// algo rules.
    /// </summary>
    [JsonPropertyName("condition")]
    public string? Condition { get; set; }

    /// <summary>
    /// Declared as object, so System.Text.Json stores whatever JSON value arrives as a JsonElement
    /// without checking its shape; the same holds for Legs and MifidFields.
    /// </summary>
    [JsonPropertyName("commissionMethod")]
    public object? CommissionMethod { get; set; }

    [JsonPropertyName("confirmation")]
    public string? Confirmation { get; set; }

    [JsonPropertyName("crossingParameters")]
    public string? CrossingParameters { get; set; }

    [JsonPropertyName("excludedDealers")]
    public string? ExcludedDealers { get; set; }

    [JsonPropertyName("externalOwner")]
    public string? ExternalOwner { get; set; }

    [JsonPropertyName("fixingDate")]
    public string? FixingDate { get; set; }

    [JsonPropertyName("groupingId")]
    public string? GroupingId { get; set; }

    [JsonPropertyName("groupingType")]
    public string? GroupingType { get; set; }

    [JsonPropertyName("includedDealers")]
    public string? IncludedDealers { get; set; }

    [JsonPropertyName("internalAccount")]
    public string? InternalAccount { get; set; }

    [JsonPropertyName("internalComment")]
    public string? InternalComment { get; set; }

    [JsonPropertyName("internalNote")]
    public string? InternalNote { get; set; }

    [JsonPropertyName("lastTradingDate")]
    public string? LastTradingDate { get; set; }

    [JsonPropertyName("lastUpdateOwner")]
    public string? LastUpdateOwner { get; set; }

    [JsonPropertyName("legs")]
    public object? Legs { get; set; }

    /// <summary>
    /// Null and 0 mean different things to the validator. Some order types require a value here,
    /// and others require exactly 0. An omitted price fails the "must be 0" tests, because null !=
    /// 0 is true for a nullable decimal.
    /// </summary>
    [JsonPropertyName("limitPrice")]
    public decimal? LimitPrice { get; set; }

    [JsonPropertyName("limitStatus")]
    public string? LimitStatus { get; set; }

    [JsonPropertyName("locateId")]
    public string? LocateId { get; set; }

    [JsonPropertyName("mifidFields")]
    public object? MifidFields { get; set; }

    [JsonPropertyName("note")]
    public string? Note { get; set; }

    [JsonPropertyName("notionalPrice")]
    public decimal? NotionalPrice { get; set; }

    [JsonPropertyName("openClose")]
    public string? OpenClose { get; set; }

    /// <summary>
    /// A value ending in _ATDL marks an algo order, which must use the WORKED condition. Other
    /// values are checked against the worked list or the NORMAL list, depending on Condition.
    /// </summary>
    [JsonPropertyName("orderType")]
    public string? OrderType { get; set; }

    [JsonPropertyName("owner")]
    public string? Owner { get; set; }

    [JsonPropertyName("panicMode")]
    public string? PanicMode { get; set; }

    [JsonPropertyName("quantity")]
    public decimal? Quantity { get; set; }

    [JsonPropertyName("quoteId")]
    public string? QuoteId { get; set; }

    [JsonPropertyName("quoteRequestId")]
    public string? QuoteRequestId { get; set; }

    [JsonPropertyName("referencePrice")]
    public decimal? ReferencePrice { get; set; }

    [JsonPropertyName("relativePrice")]
    public string? RelativePrice { get; set; }

    [JsonPropertyName("settlementDate")]
    public string? SettlementDate { get; set; }

    /// <summary>
    /// Required for the stop-style types (STOP, STOPCD, STOPLMT) and rejected when non-null for the
    /// types that forbid it.
    /// </summary>
    [JsonPropertyName("stopPrice")]
    public decimal? StopPrice { get; set; }

    [JsonPropertyName("strategy")]
    public string? Strategy { get; set; }

    [JsonPropertyName("subscriptionType")]
    public string? SubscriptionType { get; set; }

    [JsonPropertyName("synthType")]
    public string? SynthType { get; set; }

    [JsonPropertyName("tag")]
    public string? Tag { get; set; }

    [JsonPropertyName("timeInForce")]
    public string? TimeInForce { get; set; }

    [JsonPropertyName("tradeBook")]
    public string? TradeBook { get; set; }

    [JsonPropertyName("tradedCCY")]
    public string? TradedCCY { get; set; }

    [JsonPropertyName("unsolicitedTouch")]
    public string? UnsolicitedTouch { get; set; }

    [JsonPropertyName("waveId")]
    public string? WaveId { get; set; }

    [JsonPropertyName("workAMPM")]
    public string? WorkAMPM { get; set; }

    [JsonPropertyName("workATDLDescription")]
    public string? WorkATDLDescription { get; set; }

    [JsonPropertyName("workATDLGUI")]
    public string? WorkATDLGUI { get; set; }

    [JsonPropertyName("workAutomate")]
    public string? WorkAutomate { get; set; }

    [JsonPropertyName("workBrkSpec")]
    public string? WorkBrkSpec { get; set; }

    [JsonPropertyName("workBrkSpecATDL")]
    public string? WorkBrkSpecATDL { get; set; }

    /// <summary>
    /// For _ATDL orders under WORKED, this field and WorkBrkSpecATDL must be both set or both null.
    /// </summary>
    [JsonPropertyName("workBrkSpecStrategy")]
    public string? WorkBrkSpecStrategy { get; set; }

    [JsonPropertyName("workTimeBegin")]
    public string? WorkTimeBegin { get; set; }

    [JsonPropertyName("workTimeEnd")]
    public string? WorkTimeEnd { get; set; }

    [JsonPropertyName("workType")]
    public string? WorkType { get; set; }

    [JsonPropertyName("workVolume")]
    public string? WorkVolume { get; set; }
}

/// <summary>
/// Shared rules for any action whose payload derives from OrderActionParameters. The register and
/// amend validators call Validate first and then add their own checks.
/// </summary>
internal class OrderActionValidator<T> : IValidator<OrderAction<T>> where T : OrderActionParameters
{
    /// <summary>
    /// Stops at the first failure, so the message names one problem only. A request with an invalid
    /// Condition and missing prices reports just the Condition. The pairing of _ATDL with WORKED is
    /// tested before ValidateDmaFlow. An _ATDL type under NORMAL therefore gets "Condition must be
    /// WORKED" rather than "OrderType is not valid."
    /// </summary>
    public (bool isValid, string message) Validate(OrderAction<T> t)
    {
        if (!IsValidCondition(t.Order.Condition))
        {
            return (false, "Condition is not valid.");
        }

        if (!ValidateOrderTypeAndCondition(t.Order, out var msg))
        {
            return (false, msg!);
        }

        if (!ValidateAlgoFields(t.Order, out msg!))
        {
            return (false, msg!);
        }

        if (!ValidateWorkedFlow(t.Order, out msg!))
        {
            return (false, msg!);
        }

        if (!ValidateDmaFlow(t.Order, out msg!))
        {
            return (false, msg!);
        }

        if (!ValidateTimeInForceCarriedFlag(t.Order, out msg!))
        {
            return (false, msg!);
        }

        return (true, string.Empty);
    }

    /// <summary>
    /// Applies only to _ATDL types under WORKED. The strategy and its ATDL definition must arrive
    /// as a pair, and leaving both null passes. For example, WorkBrkSpecStrategy set with
    /// WorkBrkSpecATDL null fails with the ATDL message.
    /// </summary>
    private bool ValidateAlgoFields(OrderActionParameters o, out string? msg)
    {
        if (o.OrderType != null && o.OrderType.EndsWith("_ATDL") && o.Condition == "WORKED")
        {
            if (o.WorkBrkSpecStrategy != null && o.WorkBrkSpecATDL == null)
            {
                msg = "WorkBrkSpecATDL is required for algo order";
                return false;
            }

            if (o.WorkBrkSpecStrategy == null && o.WorkBrkSpecATDL != null)
            {
                msg = "WorkBrkSpecStrategy is required for algo order";
                return false;
            }
        }

        msg = null!;
        return true;
    }

    /// <summary>
    /// Covers WORKED orders whose type does not end in _ATDL. Each listed type fixes which prices
    /// may or must appear, and any type not listed fails. A null Condition or OrderType skips the
    /// check entirely.
    /// </summary>
    private bool ValidateWorkedFlow(OrderActionParameters o, out string? msg)
    {
        if (o.OrderType != null && !o.OrderType.EndsWith("_ATDL") && o.Condition == "WORKED")
        {
            switch (o.OrderType)
            {
                case "LOB":
                case "STLMT":
                    {
                        if (o.StopPrice != null)
                        {
                            msg = "StopPrice is not allowed";
                            return false;
                        }

                        if (o.LimitPrice == null)
                        {
                            msg = "LimitPrice is required";
                            return false;
                        }

                        break;
                    }

                // Stop types need an explicit LimitPrice of 0. LimitPrice 0 with StopPrice 95
                // passes, while an omitted LimitPrice fails the first test because null != 0.
                case "STOP":
                case "STOPCD":
                    {
                        if (o.LimitPrice != 0)
                        {
                            msg = "LimitPrice must be 0";
                            return false;
                        }

                        if (o.StopPrice == null)
                        {
                            msg = "StopPrice is required";
                            return false;
                        }


                        break;
                    }

                // The only worked type that needs both prices.
                case "STOPLMT":
                    {
                        if (o.StopPrice == null)
                        {
                            msg = "StopPrice is required";
                            return false;
                        }

                        if (o.LimitPrice == null)
                        {
                            msg = "LimitPrice is required";
                            return false;
                        }

                        break;
                    }

                // Market-like worked types: LimitPrice must be exactly 0 and no stop price may be
                // sent.
                case "CD":
                case "MKT":
                case "VWAP":
                    {
                        if (o.LimitPrice != 0)
                        {
                            msg = "LimitPrice must be 0";
                            return false;
                        }

                        if (o.StopPrice != null)
                        {
                            msg = "StopPrice is not allowed";
                            return false;
                        }
                        break;
                    }

                default:
                    msg = "OrderType is not valid.";
                    return false;
            }
        }

        msg = null;
        return true;
    }

    /// <summary>
    /// Same idea as the worked check, but for NORMAL orders and with a separate set of type codes.
    /// MARKET, LIMIT and STOP are the only ones accepted, so a worked code such as MKT fails here.
    /// The other conditions (OPEN, CLOSE, FUNARI, FOK, IOC) skip both type checks.
    /// </summary>
    private bool ValidateDmaFlow(OrderActionParameters o, out string? msg)
    {
        if (o.OrderType != null && o.Condition == "NORMAL")
        {
            switch (o.OrderType)
            {
                case "MARKET":
                    {
                        if (o.LimitPrice != 0)
                        {
                            msg = "LimitPrice must be 0 for MARKET OrderType";
                            return false;
                        }

                        if (o.StopPrice != null)
                        {
                            msg = "StopPrice is not allowed for MARKET OrderType";
                            return false;
                        }
                        break;
                    }

                case "LIMIT":
                    {
                        if (o.LimitPrice == null)
                        {
                            msg = "LimitPrice is required for LIMIT OrderType";
                            return false;
                        }

                        if (o.StopPrice != null)
                        {
                            msg = "StopPrice is not allowed for LIMIT OrderType";
                            return false;
                        }

                        break;
                    }

                case "STOP":
                    {
                        if (o.LimitPrice != 0)
                        {
                            msg = "LimitPrice must be 0 for STOP OrderType";
                            return false;
                        }

                        if (o.StopPrice == null)
                        {
                            msg = "StopPrice is required for STOP OrderType";
                            return false;
                        }
                        break;
                    }

                default:
                    msg = "OrderType is not valid.";
                    return false;
            }
        }

        msg = null;
        return true;
    }

    /// <summary>
    /// A missing Condition passes here. The register validator separately requires one, while an
    /// amend may omit it. The set is rebuilt on each call and compared case-sensitively, so
    /// "worked" is rejected.
    /// </summary>
    private bool IsValidCondition(string? condition)
    {
        if (condition == null)
        {
            return true;
        }

        var conditions = new HashSet<string>
        {
            "NORMAL", "WORKED", "OPEN", "CLOSE", "FUNARI", "FOK", "IOC"
        };

        return conditions.Contains(condition);
    }

    /// <summary>
    /// Any _ATDL type needs Condition WORKED; a null Condition also fails, because null differs
    /// from "WORKED".
    /// </summary>
    private bool ValidateOrderTypeAndCondition(OrderActionParameters o, out string? msg)
    {
        if (o.OrderType != null && o.OrderType.EndsWith("_ATDL") && o.Condition != "WORKED")
        {
            msg = "Condition must be WORKED";
            return false;
        }

        msg = null;
        return true;
    }

    /// <summary>
    /// GTC and GTD each require a CarriedFlag, and OPEN, CLOSE, IOC and FOK must carry neither
    /// TimeInForce nor CarriedFlag. NORMAL, WORKED, FUNARI or a null Condition may set both,
    /// subject to the first two tests. The GTD test compares with "GTD" exactly.
    /// </summary>
    private bool ValidateTimeInForceCarriedFlag(OrderActionParameters o, out string? msg)
    {
        if (o.TimeInForce == "GTC" && o.CarriedFlag == null)
        {
            msg = "CarriedFlag must be included for GTC orders";
            return false;
        }

        if (o.TimeInForce == "GTD" && o.CarriedFlag == null)
        {
            msg = "CarriedFlag must be included for GTD/SynthGTD orders";
            return false;
        }

        if (o.Condition == "OPEN" || o.Condition == "CLOSE" || o.Condition == "IOC" || o.Condition == "FOK")
        {
            if (o.TimeInForce != null || o.CarriedFlag != null)
            {
                msg = "TimeInForce and CarriedFlag must not be set for OPEN, CLOSE, IOC or FOK orders";
                return false;
            }
        }

        msg = null;
        return true;
    }
}
